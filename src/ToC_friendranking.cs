/*
 * Empty request; the reply gives the player's row and the friends' RankFriendData.
 */
using System.Collections.Generic;

public class ToS_friendranking : ToS_UBase
{
}

public class ToC_friendranking : ToC_UBase
{
	public RankFriendData me;
	public List<RankFriendData> friends;
}
