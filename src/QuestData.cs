/// <summary>
/// A quest's type, progress against its maximum, completion flag and reward.
/// </summary>
public class QuestData
{
	public int questId;
	public string questType;
	public int curValue;
	public int maxValue;
	public int completeFlag;
	public string rewardType;
	public string rewardCode;
	public int rewardCount;
}
