/*
 * Requests packages of one type; the reply lists their scene infos.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToS_packagescene : ToS_UBase 
{
	public string packageType;
}

public class ToC_packagescene : ToC_UBase
{
	public List<PackageSceneInfo> packageInfo;
}
