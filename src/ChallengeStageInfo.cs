/// <summary>
/// Plain data holder pairing an event template id, stage and score.
/// </summary>
public class ChallengeStageInfo
{
	public int eventTplId;
	public int stage;
	public int score;
}
