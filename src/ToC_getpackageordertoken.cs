/*
 * Request and reply for a package order token by product code.
 */
using UnityEngine;

public class ToS_getpackageordertoken : ToS_UBase
{
	public string productCode;
}

public class ToC_getpackageordertoken : ToC_UBase 
{
	public string productCode;
	public string devPayload;
}
