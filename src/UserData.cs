/// <summary>
/// The logged-in user (GlobalDataManager.UserData). Episode and stage numbers are 0-based here. The currency, heart and ticket
/// fields are copied by NetworkManager from every ToC_UBase reply, with packetUpdTime the unix time (seconds) it arrived.
/// </summary>
public class UserData
{
	// Free (infinite) heart time is not added beyond this many seconds in all.
	const int maxInfHeartTime = 24 * 60 * 60;

	public long userID;
	public string mid;
	public long gameId;
	public string accessToken;
	public string userSnsID;

	public string userCharCode;
	public CharacterData playChaData;
	public int userCurEpisode;
	public int userCurStage;
	public int userMaxEpisode;
	public int userMaxStage;

	public int userCoin;
	public int userRuby;
	public int userChargedRuby;
	public int userFreeRuby;
	public int userChargedCoin;
	public int userFreeCoin;
	public int userGachaTicket;
	public int userCoinGachaTicket;
	public int userHeart;
	public int userHeartCoolTime;
	public int userinfHeartTime;
	public long packetUpdTime;

	/// <summary>
	/// Whether free heart time (rewardCode such as HEART_30M, HEART_2H) may be added to what is left of it now.
	/// </summary>
	public bool checkAddUserInfHeartTime(string rewardCode)
	{
		long left = userinfHeartTime - (System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - packetUpdTime);
		return left < maxInfHeartTime;
	}
}
