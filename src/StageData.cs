/*
 * A stage number with its stars and friends, listed in ToC_lounge.stages.
 */
using System.Collections.Generic;

public class StageData
{
	public int stage;
	public int star;
	public List<StageFriendData> friends;
}
