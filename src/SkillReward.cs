/// <summary>
/// An item code and count; ToC_login carries one as skillReward.
/// </summary>
public class SkillReward
{
	public string itemCode;
	public int itemCount;
}
