/*
 * Empty request; the reply gives remaining time and ChallengeInfo, which holds the stages, the
 * player's rank and the ranking.
 */
using System.Collections.Generic;

public class ToS_challengescene : ToS_UBase
{
}

public class ToC_challengescene : ToC_UBase
{
	public ChallengeInfo challenge;
	public long rmnTime;
}

public class ChallengeInfo
{
	public List<ChallengeStageInfo> stages;
	public StageRankData myRank;
	public List<StageRankData> ranking;
}
