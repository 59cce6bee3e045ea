/// <summary>
/// The device clipboard; with no device the copied text is kept here.
/// </summary>
public static class Clipboard
{
	public static string text;

	public static void copyTextToClipboard(string text)
	{
		Clipboard.text = text;
	}
}
