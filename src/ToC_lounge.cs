/*
 * Asks for the lounge of an episode; the reply is a large state snapshot: progress limits, current
 * character, ruby and coin each split into charged and free, stages and quests, banner and event
 * lists, counters for pending rewards and mail, sale cooldowns, messages and packages.
 */
using System.Collections.Generic;

public class ToS_lounge : ToS_UBase
{
	public int episode;
}

public class ToC_lounge : ToC_UBase
{
	public int maxStage;
	public int maxEpisode;
	public string curCharCode;
	public int chargedRuby;
	public int freeRuby;
	public int chargedCoin;
	public int freeCoin;
	public int maxEpOfGame;
	public int mapType;
	public List<StageData> stages;
	public List<QuestData> quest;
	public List<int> sysBannerEvents;
	public List<int> bannerEvents;
	public List<EventInfoData> eventList;
	public int epQuestRwdCount;
	public int newCharCount;
	public int setCompRwdConut;
	public LoginEvent loginEvent;
	public List<EventStageClearData> stageClearEvent;
	public ChallengeEvent challengeEvent;
	public int mailCount;
	public EventSpecialGacha specialGachaEvent;
	public List<SellInfoCoolTime> sellInfo;
	public MysteryBoxEvent mysteryBoxEvent;
	public List<MassMessage> massMessage;
	public long setRmnTime;
	public string setId;
	public List<PackageInfo> packageInfo;
}

/// <summary>
/// Login event part of the lounge reply: remaining time, cooldown and completion flag.
/// </summary>
public class LoginEvent
{
	public int rmnTime;
	public long cooltime;
	public int completeFlag;
}

/// <summary>
/// Challenge event part of the lounge reply: rank and remaining time.
/// </summary>
public class ChallengeEvent
{
	public int rank;
	public long rmnTime;
}
