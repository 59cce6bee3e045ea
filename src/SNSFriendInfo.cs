/// <summary>
/// An SNS id with a user type; ToS_friendlist sends a list of these.
/// </summary>
public class SNSFriendInfo
{
	public string snsId;
	public int userType;
}
