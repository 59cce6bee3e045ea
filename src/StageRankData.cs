/// <summary>
/// One ranking row: user, character, score and rank, as stage and challenge replies list them.
/// </summary>
public class StageRankData
{
	public long userId;
	public string userName;
	public int userType;
	public string snsId;
	public string charCode;
	public int score;
	public int rank;
}
