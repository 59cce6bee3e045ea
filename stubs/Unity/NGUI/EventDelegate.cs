// Stand-in for NGUI's EventDelegate: a callback kept in onClick/onFinished/onChange lists.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	public void Execute()
	{
		if (mCallback != null) mCallback();
	}

	// Runs every delegate of the list; a copy is walked so callbacks may add to the list.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}
}
