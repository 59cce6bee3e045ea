/// <summary>
/// Base of every request; NetworkManager sends it as RequestPacketFrame.data under the code named by its class (ToS_lounge → "lounge").
/// </summary>
public class ToS_Base
{
}
