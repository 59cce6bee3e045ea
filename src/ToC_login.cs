/// <summary>
/// Login request, built on ToS_Base like ToS_guestlogin, with SNS id and token, user type, guest
/// info, OS type, region and language. The reply has the guest-login fields plus isFlistExpired and
/// two rewards.
/// </summary>
public class ToS_login : ToS_Base
{
	public string snsId;
	public string snsAccessToken;
	public int userType;
	public GuestInfo guestInfo;
	public int osType;
	public string region;
	public string language;
}

public class ToC_login : ToC_UBase
{
	public long userId;
	public string accessToken;
	public long gameId;
	public string mid;
	public string hmacKey;
	public int prologFlag;
	public int isFlistExpired;
	public SkillReward skillReward;
	public SnsRegReward snsRegReward;
}
