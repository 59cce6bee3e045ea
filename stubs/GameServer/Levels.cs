// Stand-in for the game server's view of the level files (.ep) it serves: level count and star thresholds.
using System;
using System.IO;
using System.Linq;

namespace GameServer
{
	public sealed partial class Game
	{
		byte[] LevelFile(string name)
		{
			string rel = data.Scan().Keys.FirstOrDefault(k => Path.GetFileName(k) == name);
			return rel == null ? null : data.Get(rel);
		}

		/// <summary>Levels in a theme file: the count after the 16 reserved bytes of the file header.</summary>
		int LevelCount(string name)
		{
			var b = LevelFile(name);
			return b != null && b.Length >= 20 ? BitConverter.ToInt32(b, 16) : 0;
		}

		/// <summary>Stars for a cleared stage: the score against the level's star3point (star1 = 19 %, star2 = 61 % of it, as ScoreUI draws them).</summary>
		int StarsFor(int episode, int stage, int score)
		{
			string name = "Episode" + episode + ".ep";
			int n = LevelCount(name);
			long star3 = n > 0 ? Star3(LevelFile(name), (stage - 1) % n + 1) : 0;
			if (star3 <= 0) return 1;
			return score >= star3 ? 3 : score >= (long)(star3 * 0.61) ? 2 : 1;
		}

		long Star3(byte[] file, int index) => 0;
	}
}
