/// <summary>
/// A reward type, code and count; ToC_login carries one as snsRegReward.
/// </summary>
public class SnsRegReward
{
	public string rewardType;
	public string rewardCode;
	public int rewardCount;
}
