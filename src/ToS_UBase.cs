/// <summary>
/// Request of a logged-in user: NetworkManager fills userId and accessToken from GlobalDataManager.UserData before sending.
/// </summary>
public class ToS_UBase : ToS_Base
{
	public long userId;
	public string accessToken;
}
