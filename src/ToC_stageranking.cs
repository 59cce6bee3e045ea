/*
 * Asks for a stage's ranking; the reply lists StageRankData rows.
 */
using System.Collections.Generic;

public class ToS_stageranking : ToS_UBase
{
	public int episode;
	public int stage;
}

public class ToC_stageranking : ToC_UBase
{
	public List<StageRankData> ranking;
}
