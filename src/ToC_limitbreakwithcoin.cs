/// <summary>
/// Sends a charCode; the reply returns myBuddy as CharacterData.
/// </summary>
public class ToS_limitbreakwithcoin : ToS_UBase
{
	public string charCode;
}

public class ToC_limitbreakwithcoin : ToC_UBase
{
	public CharacterData myBuddy;
}
