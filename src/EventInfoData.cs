/// <summary>
/// Plain record of one event: id, type, two image URLs and timing.
/// </summary>
public class EventInfoData
{
	public int eventId;
	public string eventType;
	public string imgUrl;
	public string imgUrl2;
	public int rmnTime;
	public long updTime;
}
