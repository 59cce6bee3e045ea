/*
 * Empty request; the reply lists EpisodeData for the episode map.
 */
using System.Collections.Generic;

public class ToS_episodemap : ToS_UBase
{
}

public class ToC_episodemap : ToC_UBase
{
	public List<EpisodeData> episodes;
}
