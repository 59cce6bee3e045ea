/*
 * Sends a list of set ids; the reply returns a list of CollectionData.
 */
using System.Collections.Generic;

public class ToS_buddysetreward : ToS_UBase
{
	public List<string> sets;
}

public class ToC_buddysetreward : ToC_UBase
{
	public List<CollectionData> sets;
}
