/*
 * Login event messages: loading the scene, spinning the roulette and claiming the reward. Each
 * reply carries a cooldown, the remaining time and the event progress. The scene reply also lists
 * the roulette slots, and the spin reply adds the spin result.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToS_logineventscene : ToS_UBase
{
}

public class ToC_logineventscene : ToC_UBase 
{
	public long cooltime;
	public long rmnTime;
	public List<Roulette> roulette;
	public EventProc eventProc;
}

public class ToS_logineventproc : ToS_UBase
{
}

public class ToC_logineventproc : ToC_UBase 
{
	public long cooltime;
	public long rmnTime;
	public int resultOfRoulette;
	public EventProc eventProc;
}


public class ToS_logineventreward : ToS_UBase
{
}

public class ToC_logineventreward : ToC_UBase 
{
	public long cooltime;
	public long rmnTime;
	public EventProc eventProc;
}

public class Roulette
{
	public string resultCode;
	public int resultCount;
	public string icon;
}

public class EventProc
{
	public int procCount;
	public int max;
	public string rewardType;
	public int rewardCount;
	public int completeFlag;
}
