/*
 * Request and reply for a box reward; the reply holds the updated box state and the single reward
 * granted.
 */
using UnityEngine;

public class ToS_btboxreward : ToS_UBase
{
	
}

public class ToC_btboxreward : ToC_UBase 
{
	public MysteryBoxEvent 	box;
	public BTBoxReward		reward;
}

public class BTBoxReward
{
	public string   gachaCode;
	public string	resultType;		//CHAR, BOOST, HEART, ITEM, TICKET, COIN
	public string	resultCode;
	public int		resultCount;
}
