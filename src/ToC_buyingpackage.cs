/*
 * Package purchase request with product code, payload and store receipt; the reply returns the
 * products granted and the packages still for sale.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToS_buyingpackage : ToS_UBase 
{
	public string productCode;
	public string devPayload;
	public string receipt;
}

public class ToC_buyingpackage : ToC_UBase
{
	public List<BT21Product> components;
	public List<PackageSceneInfo> packageInfo;
}

public class PackageSceneInfo {
	public string 	code;
	public string	group;
	public string	imgUrl;
	public long		rmnTime;
}
