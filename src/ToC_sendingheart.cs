/// <summary>
/// Sends a heart to a friend by id; the reply returns a RankFriendData.
/// </summary>
public class ToS_sendingheart : ToS_UBase
{
	public long friendId;
}

public class ToC_sendingheart : ToC_UBase
{
	public RankFriendData friend;
}
