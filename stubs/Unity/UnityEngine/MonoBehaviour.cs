// Stand-in for Unity's Behaviour, MonoBehaviour (life cycle, coroutines, Invoke) and yield instructions; the host's frame loop drives them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled { get => m_enabled; set { if (m_enabled == value) return; m_enabled = value; UnityHost.RefreshComponent(this); } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;
		public Coroutine StartCoroutine(IEnumerator routine) => UnityHost.StartCoroutine(this, routine, null);
		public void StopCoroutine(Coroutine routine) => UnityHost.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(string methodName) => UnityHost.StopCoroutines(this, c => c.m_method == methodName);
		public void StopAllCoroutines() => UnityHost.StopCoroutines(this, c => true);
		public void Invoke(string methodName, float time) => UnityHost.AddInvoke(this, methodName, time);
		public void CancelInvoke(string methodName) => UnityHost.CancelInvoke(this, methodName);
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float end;
		public WaitForSecondsRealtime(float time) { end = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < end;
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_p;
		public WaitUntil(Func<bool> predicate) { m_p = predicate; }
		public override bool keepWaiting => !m_p();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal string m_method;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal Func<bool> m_wait;
		internal bool m_endOfFrame, m_done;
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal float m_progress;
		public bool isDone => m_done;
		public float progress => m_done ? 1 : m_progress;
		internal void Finish() { m_done = true; m_progress = 1; }
	}
}
