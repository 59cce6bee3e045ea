/// <summary>
/// Holds a mail id and its rmnCount, as listed by ToC_gettingmailall.
/// </summary>
public class GiftRemainCount
{
	public long mailId;
	public int rmnCount;
}
