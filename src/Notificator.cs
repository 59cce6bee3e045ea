using System.Collections.Generic;

/// <summary>
/// Local notifications. When the app goes to the background it schedules the reminder that the
/// collection set's reward is ready; coming back, or a new start, clears the schedule. With no
/// device the schedule is kept in memory.
/// </summary>
public class Notificator : Singleton<Notificator>
{
	public class Notification
	{
		public long fireTime;
		public string title;
		public string text;
	}

	public long updTime;
	public long charSetCompTime;
	public string charSetId;

	public List<Notification> scheduled = new List<Notification>();
	bool initialized;

	public void InitNotificator()
	{
		initialized = true;
	}

	public void ClearNotificator()
	{
		scheduled.Clear();
	}

	void OnApplicationPause(bool pause)
	{
		if (!initialized)
			return;
		ClearNotificator();
		if (pause)
			schedule();
	}

	void schedule()
	{
		SetEffectData setData;
		if (string.IsNullOrEmpty(charSetId) || charSetCompTime <= 0 || MasterData.instance.setEffectData == null
			|| !MasterData.instance.setEffectData.TryGetValue(charSetId, out setData))
			return;

		Notification n = new Notification();
		n.fireTime = updTime + charSetCompTime;
		n.title = string.Format(MasterData.instance.getString("PUSH_COLLECTION_TITLE"), MasterData.instance.getString(setData.stringkey));
		n.text = MasterData.instance.getString("PUSH_COLLECTION_DESC");
		scheduled.Add(n);
	}
}
