/// <summary>
/// Reply to a user: every one carries the user's current state, which NetworkManager copies into GlobalDataManager.UserData.
/// Heart times are remaining seconds at the time of the reply.
/// </summary>
public class ToC_UBase : ToC_Base
{
	public int userCoin;
	public int userRuby;
	public int userHeart;
	public int userHeartCoolTime;
	public int userinfHeartTime;
	public int userGachaTicket;
	public int userCoinGachaTicket;
}
