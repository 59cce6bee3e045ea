/// <summary>
/// A package type with its characters and remaining time; ToC_lounge lists these.
/// </summary>
public class PackageInfo
{
	public string packageType;
	public string[] characters;
	public long rmnTime;
}
