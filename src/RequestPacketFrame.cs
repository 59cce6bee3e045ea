/// <summary>
/// Pairs a request code string with its ToS_Base payload.
/// </summary>
class RequestPacketFrame
{
	public string	code;
	public ToS_Base	data;
};
