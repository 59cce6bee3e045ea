// Stand-in for NGUI's EventDelegate: a callback kept in onClick/onFinished/onChange lists; a method of a component is kept as target + name, so copies made by Instantiate call the copy's method.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	MonoBehaviour mTarget;
	string mMethodName;
	[NonSerialized] Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
		if (call != null && call.Target is MonoBehaviour mb && !call.Method.IsStatic) { mTarget = mb; mMethodName = call.Method.Name; }
	}

	// A parameterless method of target, by name, as a prefab wires a button.
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public void Execute()
	{
		if (mCallback != null) { mCallback(); return; }
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			try { m.Invoke(mTarget, null); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			return;
		}
	}

	// Runs every delegate of the list; a copy is walked so callbacks may add to the list.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}
}
