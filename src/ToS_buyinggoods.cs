/// <summary>
/// Buys one product; receipt and devPayload are sent only for cash products.
/// </summary>
public class ToS_buyinggoods : ToS_UBase
{
	public string productCode;
	public string receipt;
	public string devPayload;
}
