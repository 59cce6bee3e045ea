/*
 * Sends the player's SNS friends; the reply carries no fields of its own.
 */
using System.Collections.Generic;

public class ToS_friendlist : ToS_UBase
{
	public List<SNSFriendInfo> friends;
}

public class ToC_friendlist : ToC_UBase
{
}
