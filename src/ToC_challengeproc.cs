/// <summary>
/// Reports one item for a challenge stage; the reply has no fields of its own.
/// </summary>
public class ToS_challengeproc : ToS_UBase
{
	public int eventTplId;
	public int stage;
	public ItemInfo item;
}

public class ToC_challengeproc : ToC_UBase
{
}
