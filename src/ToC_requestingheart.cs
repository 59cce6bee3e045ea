/// <summary>
/// Asks a friend by id for a heart; the reply returns a RankFriendData.
/// </summary>
public class ToS_requestingheart : ToS_UBase
{
	public long friendId;
}

public class ToC_requestingheart : ToC_UBase
{
	public RankFriendData friend;
}
