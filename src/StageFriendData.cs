/// <summary>
/// A friend shown on a stage: user id, type, SNS id and current character.
/// </summary>
public class StageFriendData
{
	public long userId;
	public int userType;
	public string snsId;
	public string curCharCode;
}
