/// <summary>
/// Plain record of one character's tier, level, current and previous experience, flags and set.
/// </summary>
public class CharacterData
{
	public string charCode;
	public int tierNo;
	public int exp;
	public int prevExp;
	public int level;
	public int breakCount;
	public int newFlag;
	public int newCoin;
	public int newBreakFlag;
	public long acqTime;
	public string action;
	public int setQty;
	public string setId;
}
