/*
 * Reports a finished challenge stage: turns, line crushes, score, stop flag, failure cause and
 * items used; the reply adds no fields.
 */
using System.Collections.Generic;

public class ToS_challengeend : ToS_UBase
{
	public int eventTplId;
	public int stage;
	public int usedTurns;
	public int lineCrushes;
	public int score;
	public int stopFlag;
	public int causeOfFail;
	public List<ItemInfo> items;
}

public class ToC_challengeend : ToC_UBase
{
}
