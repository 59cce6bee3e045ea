using System;
using System.Collections.Generic;

/// <summary>
/// Tutorial state. Type 1 is the prologue, walked one step at a time (the step number is also the
/// PrologueUI page). Type 2 are the stage tutorials that ToC_stageinfo lists; each is shown once,
/// at its appear point, with the objects named in its master-data row highlighted.
/// </summary>
public static class TutorialManager
{
	public enum Type1Step
	{
		noNeed = -1,
		COMPLETE = -1,
		FINISH = -1,

		stageFirst = 0,
		PROLOGUE = 0,
		ZERO = 0,
		ingameBlockFocusFirst,
		ingameDrawFirst,
		ingameExplainBurstFirst,
		ingameBlockFocusSecond,
		ingameDrawSecond,
		ingameExplainBurstSecond,
		ingameBlockFocusThird,
		ingameDrawThird,
		ingameExplainBurstThird,
		ingameGift,
		episodeLast,
	}

	// Names equal TutorialData.appeartype.
	public enum Type2AppearType
	{
		ENTERANCE_OPEN,
		BEFORE_START,
		AFTER_START,
		USE_IT_SGLBLOCK,
		USE_IT_MINIHAM,
		USE_IT_CTPWR,
		USE_IT_CHANGE,
		FAIL_OPEN,
		SUCCESS_OPEN,
	}

	public static Type1Step type1Step = Type1Step.noNeed;
	public static bool forceDimmed;
	public static int missionCount;
	public static List<int> type2Tutorials = new List<int>();
	public static List<int> showCompleteTutorials = new List<int>();

	public static void advancedType1Step()
	{
		type1Step++;
	}

	public static string[] getHighlightObjects(TutorialData data)
	{
		if (string.IsNullOrEmpty(data.hilightobject))
			return new string[0];
		string[] names = data.hilightobject.Split(',');
		for (int i = 0; i < names.Length; i++)
			names[i] = names[i].Trim();
		return names;
	}

	static List<TutorialData> getTutorials(Type2AppearType type)
	{
		List<TutorialData> result = new List<TutorialData>();
		if (type2Tutorials == null)
			return result;
		foreach (int id in type2Tutorials)
		{
			TutorialData data = MasterData.instance.getTutorialData(id);
			if (data != null && data.appeartype == type.ToString())
				result.Add(data);
		}
		return result;
	}

	public static bool existHighlightObject(Type2AppearType type, string itemCode)
	{
		foreach (TutorialData data in getTutorials(type))
		{
			if (Array.IndexOf(getHighlightObjects(data), itemCode) >= 0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Opens the first tutorial of this appear point not shown yet, or returns null.
	/// </summary>
	public static TutorType2 showTutorialPopup(Type2AppearType type, Action<string, bool> highlight)
	{
		foreach (TutorialData data in getTutorials(type))
		{
			if (showCompleteTutorials.Contains(data.tutornumber))
				continue;

			showCompleteTutorials.Add(data.tutornumber);
			TutorType2 popup = Singleton<PopupManager>.instance.Open<TutorType2>();
			popup.Init(data, highlight);
			return popup;
		}
		return null;
	}
}
