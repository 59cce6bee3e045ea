/// <summary>
/// Box grade, key and remaining time, carried by ToC_lounge as mysteryBoxEvent.
/// </summary>
public class MysteryBoxEvent
{
	public int boxGrade;
	public int key;
	public long rmnTime;
}
