/*
 * Reports a finished stage: result flags, key, failure cause, turns, line crushes, score, hearts
 * and coins gained, skill failures, tutorials and items. The reply gives stars, score, flags for a
 * newly opened stage and episode, coin balances, buddy, ranking and an event reward.
 */
using System.Collections.Generic;

public class ToS_stageresult : ToS_UBase
{
	public int episode;
	public int stage;
	public int stopFlag;
	public int missionFlag;
	public int key;
	public int causeOfFail;
	public int usedTurns;
	public int lineCrushes;
	public int score;
	public int acqHeart;
	public int acqCoin;
	public int skillFailCount;
	public List<int> tutorial;
	public List<ItemInfo> items;
}

public class ToC_stageresult : ToC_UBase
{
	public int star;
	public int score;
	public int nextStOpFlag;
	public int fstEpOpFlag;
	public int chargedCoin;
	public int freeCoin;
	public CharacterData myBuddy;
	public List<StageRankData> ranking;
	public EventReward eventReward;
}

/// <summary>
/// One event reward: the event type and stage with a reward type, code and count.
/// </summary>
public class EventReward
{
	public string eventType;
	public int stage;
	public string rewardType;
	public string rewardCode;
	public int rewardCount;
}
