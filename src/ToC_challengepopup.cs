/*
 * Asks for a challenge stage by event template and stage; the reply gives its type, time limit,
 * items, current character, buddy and score.
 */
using System.Collections.Generic;

public class ToS_challengepopup : ToS_UBase
{
	public int eventTplId;
	public int stage;
}

public class ToC_challengepopup : ToC_UBase
{
	public int eventTplId;
	public int stage;
	public string stageType;
	public int timeLimit;
	public List<ItemInfoPopup> items;
	public string curCharCode;
	public CharacterData myBuddy;
	public int score;
}
