/*
 * Asks for an episode's quests; the reply lists them with a questState.
 */
using System.Collections.Generic;

public class ToS_episodequest : ToS_UBase
{
	public int episode;
}

public class ToC_episodequest : ToC_UBase
{
	public List<QuestData> quest;
	public QuestData questState;
}
