/// <summary>
/// Claims a quest's reward by id; the reply returns a QuestData as reward.
/// </summary>
public class ToS_episodequestreward : ToS_UBase
{
	public int questId;
}

public class ToC_episodequestreward : ToC_UBase
{
	public QuestData reward;
}
