/*
 * Goods purchase messages: the purchase reply with the bought product's type, count and cooldown,
 * and an order token request by product code with its reply carrying a payload.
 */
using UnityEngine;


public class ToC_buyinggoods : ToC_UBase 
{
	public BT21Product product;
}

public class ToS_getordertoken : ToS_UBase
{
	public string productCode;
}

public class ToC_getordertoken : ToC_UBase 
{
	public string productCode;
	public string devPayload;
}

public class BT21Product
{
	// Basic info
	public string	productCode;
	public string	productType;
	public int        count;
	public int		limitCooltime;
}
