/// <summary>
/// An item code, amount and useFlag; ItemSetting reads amounts from UIManager.list_Item entries of
/// this type.
/// </summary>
public class ItemInfoPopup
{
	public string itemCode;
	public int itemAmount;
	public int useFlag;
}
