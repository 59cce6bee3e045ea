/// <summary>
/// Request and reply for the packet code "episodeopen": the request sends one flag, and the reply
/// returns maxEpisode and maxStage along with the user's state.
/// </summary>
public class ToS_episodeopen : ToS_UBase
{
	public int rubyOpenFlag;
}

public class ToC_episodeopen : ToC_UBase
{
	public int maxEpisode;
	public int maxStage;
}
