/*
 * Empty request; the reply lists the player's buddies and collections.
 */
using System.Collections.Generic;

public class ToS_mybuddyscene : ToS_UBase
{
}

public class ToC_mybuddyscene : ToC_UBase
{
	public List<CharacterData> myBuddy;
	public List<CollectionData> collection;
}
