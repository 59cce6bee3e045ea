/// <summary>
/// A product code with its limit cooldown and packet time; ToC_lounge lists these.
/// </summary>
public class SellInfoCoolTime
{
	public string productCode;
	public int limitCooltime;
	public long packetTime;
}
