/// <summary>
/// An item code with an amount; ToC_mailbox lists these as items.
/// </summary>
public class ItemStateData
{
	public string itemCode;
	public int itemAmount;
}
