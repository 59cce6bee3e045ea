/// <summary>
/// Plain record holding a remaining-time integer and a long packet time.
/// </summary>
public class EventSpecialGacha
{
	public int rmnTime;
	public long packetTime;
}
