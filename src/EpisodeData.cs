/*
 * Plain record of an episode number, star count and StageFriendData list.
 */
using System.Collections.Generic;

public class EpisodeData
{
	public int episode;
	public int star;
	public List<StageFriendData> friends;
}
