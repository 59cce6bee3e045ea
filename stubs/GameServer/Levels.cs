// Stand-in for the game server's view of the level files (.ep) it serves, read with the game's own Level class.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
	public sealed partial class Game
	{
		/// <summary>The levels of a served level file (layout in ThemeFile.cs), empty when there is none.</summary>
		List<Level> Levels(string name)
		{
			var list = new List<Level>();
			string rel = data.Scan().Keys.FirstOrDefault(k => Path.GetFileName(k) == name);
			byte[] b = rel == null ? null : data.Get(rel);
			if (b == null) return list;
			using var r = new BinaryReader(new MemoryStream(b));
			r.ReadBytes(Constants.FILE_RESERVED);
			byte[] theme = r.ReadBytes(Constants.THEME_RESERVED);
			int count = theme[0] | theme[1] << 8;
			for (int i = 0; i < count; i++) list.Add(new Level(r));
			return list;
		}

		/// <summary>Stars for a cleared stage: the score against its level's star3point (star1 = 19 %, star2 = 61 %, as ScoreUI draws them).</summary>
		int StarsFor(int episode, int stage, int score)
		{
			var levels = Levels("Episode" + episode + ".ep");
			long star3 = levels.Count == 0 ? 0 : levels.FirstOrDefault(l => l.number == (stage - 1) % levels.Count + 1)?.star3point ?? 0;
			if (star3 <= 0) return 1;
			return score >= star3 ? 3 : score >= (long)(star3 * 0.61) ? 2 : 1;
		}
	}
}
