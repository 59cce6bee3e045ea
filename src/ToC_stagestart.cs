/*
 * Starts or restarts an episode stage with boosters; the reply gives skill failures, the
 * mystery-box flag, coins and boosters.
 */
using System.Collections.Generic;

public class ToS_stagestart : ToS_UBase
{
	public int restartFlag;
	public int episode;
	public int stage;
	public List<ItemInfo> boosters;
}

public class ToC_stagestart : ToC_UBase
{
	public int skillFailCount;
	public int inMysteryBoxEvent;
	public int chargedCoin;
	public int freeCoin;
	public List<ItemInfo> boosters;
}
