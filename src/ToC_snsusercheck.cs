/// <summary>
/// Checks an SNS id and user type; the reply gives existFlag and progress.
/// </summary>
public class ToS_snsusercheck : ToS_UBase
{
	public string snsId;
	public int userType;
}

public class ToC_snsusercheck : ToC_UBase
{
	public int existFlag;
	public int maxEpisode;
	public int maxStage;
}
