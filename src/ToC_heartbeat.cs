/*
 * Empty request and reply pair for a heartbeat message.
 */
using UnityEngine;

public class ToS_heartbeat : ToS_UBase 
{
	
}

public class ToC_heartbeat : ToC_UBase 
{
	
}
