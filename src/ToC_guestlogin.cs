/// <summary>
/// Guest login request, built on ToS_Base rather than ToS_UBase, with mid, OS type, region and
/// language; the reply returns user and game ids, access token, hmacKey and prologFlag.
/// </summary>
public class ToS_guestlogin : ToS_Base
{
	public string mid;
	public int osType;
	public string region;
	public string language;
}

public class ToC_guestlogin : ToC_UBase
{
	public long userId;
	public string accessToken;
	public long gameId;
	public string mid;
	public string hmacKey;
	public int prologFlag;
}
