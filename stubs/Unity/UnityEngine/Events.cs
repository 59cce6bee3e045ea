// Stand-in for UnityEngine.Events: UnityEvent<T0> with runtime listeners (no persistent/serialized listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> m_calls = new List<Delegate>();
		public void RemoveAllListeners() => m_calls.Clear();
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in m_calls.ToArray()) c(arg0); }
	}
}
