/// <summary>
/// A friend's ranking row: profile, best stage and stars, heart flag and cooldowns.
/// </summary>
public class RankFriendData
{
	public long userId;
	public string userName;
	public int userType;
	public string snsId;
	public string charCode;
	public int maxStage;
	public int star;
	public int heartFlag;
	public int cooltime;
	public int reqCooltime;
	public long updtime;
}
