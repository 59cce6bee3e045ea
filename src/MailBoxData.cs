/// <summary>
/// One mailbox gift: id, attachment code and count, message, remaining time and sender.
/// </summary>
public class MailBoxData
{
	public long mailId;
	public int mailType;
	public int attachType;
	public string attachCode;
	public int attachCount;
	public string message;
	public string messageKey;
	public int rmnTime;
	public long updTime;
	public string snsId;
	public string userName;
}
