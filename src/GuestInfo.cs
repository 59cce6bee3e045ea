/// <summary>
/// Holds a user id and trType; ToS_login sends one as guestInfo.
/// </summary>
public class GuestInfo
{
	public long userId;
	public int trType;
}
