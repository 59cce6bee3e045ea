/*
 * Gacha request by purchase type; the reply returns character data.
 */
using UnityEngine;

using System.Collections.Generic;

public class ToS_gettinggacha : ToS_UBase 
{
	public int purchaseType;
}

public class ToC_gettinggacha : ToC_UBase
{
	public List<CharacterData> myBuddy;
}
