/// <summary>
/// Error reply of the game server; PopupManager.onRequestError reads it from the reply text.
/// </summary>
public class ToC_Error : ToC_Base
{
	public int errCode;
	public string errMsg;
	public string errMsgEx;
}
