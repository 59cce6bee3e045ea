/// <summary>
/// An item code with an amount; requests and replies carry lists of these.
/// </summary>
public class ItemInfo
{
	public string itemCode;
	public int itemAmount;
}
