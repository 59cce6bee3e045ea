/// <summary>
/// Reports one item for an episode stage; the reply has no fields of its own.
/// </summary>
public class ToS_stageproc : ToS_UBase
{
	public int episode;
	public int stage;
	public ItemInfo item;
}

public class ToC_stageproc : ToC_UBase
{
}
