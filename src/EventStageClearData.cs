/// <summary>
/// Plain record of a stage's clear flag plus reward type, code and count.
/// </summary>
public class EventStageClearData
{
	public int stage;
	public int clearFlag;
	public string rewardType;
	public string rewardCode;
	public int rewardCount;
}
