/*
 * Asks about an episode stage; the reply gives score, tutorials, type, popup items, buddy and
 * ranking.
 */
using System.Collections.Generic;

public class ToS_stageinfo : ToS_UBase
{
	public int episode;
	public int stage;
}

public class ToC_stageinfo : ToC_UBase
{
	public int score;
	public List<int> tutorial;
	public int charMatching;
	public string stageType;
	public List<ItemInfoPopup> items;
	public CharacterData myBuddy;
	public List<StageRankData> ranking;
}
