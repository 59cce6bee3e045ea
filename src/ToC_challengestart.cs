/*
 * Starts a challenge stage with chosen boosters; the reply returns boosters and both coin
 * balances.
 */
using System.Collections.Generic;

public class ToS_challengestart : ToS_UBase
{
	public List<ItemInfo> boosters;
	public int eventTplId;
	public int stage;
}

public class ToC_challengestart : ToC_UBase
{
	public List<ItemInfo> boosters;
	public int chargedCoin;
	public int freeCoin;
}
