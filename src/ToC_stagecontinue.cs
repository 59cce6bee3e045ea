/// <summary>
/// Reports a continue with failure cause, stage, key and progress; the reply is empty.
/// </summary>
public class ToS_stagecontinue : ToS_UBase
{
	public int causeOfFail;
	public int episode;
	public int stage;
	public int key;
	public int lineCrushes;
	public int usedTurns;
}

public class ToC_stagecontinue : ToC_UBase
{
}
