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
		public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;
		public bool useGUILayout { get; set; }
		public Coroutine StartCoroutine(IEnumerator routine) => UnityHost.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var r = UnityHost.CallMethod(this, methodName, value, out bool found) as IEnumerator;
			if (!found) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return r == null ? null : UnityHost.StartCoroutine(this, r, methodName);
		}
		public void StopCoroutine(Coroutine routine) => UnityHost.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => UnityHost.StopCoroutines(this, c => c.m_root == routine);
		public void StopCoroutine(string methodName) => UnityHost.StopCoroutines(this, c => c.m_method == methodName);
		public void StopAllCoroutines() => UnityHost.StopCoroutines(this, c => true);
		public void Invoke(string methodName, float time) => UnityHost.AddInvoke(this, methodName, time, -1);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => UnityHost.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => UnityHost.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => UnityHost.CancelInvoke(this, methodName);
		public bool IsInvoking() => UnityHost.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => UnityHost.IsInvoking(this, methodName);
		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_p;
		public WaitUntil(Func<bool> predicate) { m_p = predicate; }
		public override bool keepWaiting => !m_p();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_p;
		public WaitWhile(Func<bool> predicate) { m_p = predicate; }
		public override bool keepWaiting => m_p();
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_until) return true;
				m_until = -1;
				return false;
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal string m_method;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal Func<bool> m_wait;
		internal bool m_endOfFrame, m_done;
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal float m_progress;
		internal Action m_onActivate;
		public bool isDone => m_done;
		public float progress => m_done ? 1 : m_progress;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;
		internal void Finish() { if (m_done) return; m_done = true; m_progress = 1; completed?.Invoke(this); }
	}
}
