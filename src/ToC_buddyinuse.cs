/// <summary>
/// Request naming a charCode; the reply returns myBuddy as CharacterData.
/// </summary>
public class ToS_buddyinuse : ToS_UBase
{
	public string charCode;
}

public class ToC_buddyinuse : ToC_UBase
{
	public CharacterData myBuddy;
}
