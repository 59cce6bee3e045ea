/// <summary>
/// Takes one mail by id with delFlag; the reply gives rmnCount, the gift, buddy and noMoreHeartMsg.
/// </summary>
public class ToS_gettingmailitem : ToS_UBase
{
	public long mailId;
	public int delFlag;
}

public class ToC_gettingmailitem : ToC_UBase
{
	public int rmnCount;
	public MailBoxData gift;
	public CharacterData myBuddy;
	public string noMoreHeartMsg;
}
