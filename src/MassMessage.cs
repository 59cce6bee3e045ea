/// <summary>
/// A message type, key and input text with a reward; ToC_lounge lists these.
/// </summary>
public class MassMessage
{
	public string msgType;
	public string msgKey;
	public string msgInput;
	public string rewardType;
	public string rewardCode;
	public int rewardCount;
}
