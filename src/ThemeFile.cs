using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A level file (.ep) in Application.persistentDataPath: one episode, or one challenge, of levels.
/// Layout (little-endian):
///   FILE_RESERVED (16) bytes, unused.
///   THEME_RESERVED (128) bytes: [0..1] level count, rest unused.
///   Per level:
///     LEVEL_RESERVED (59) bytes: [0] number (the map index GetLevel looks up), [1] width,
///       [2] height, [3] extensionHeight, [4] extensiontype (ExtensionType), [5] mission
///       (MissionType), [6..7] missionParam, [8..9] turnCount, [10..13] star3point,
///       [14] disablebomb, [15] hurdleLineCount, rest unused.
///     Four byte lists, each ended by SEPARATOR (254): shapeset, initialShapes, hurdleShapeSet
///       (LevelShapeType), optionset (OptionType).
///     Five width*height planes, rows top-down: tile (TileType, 0 = plain), blockType (BlockType),
///       blockGrade, blockOption (BlockOpt), blockCapsule (BlockCap).
///     Four width*extensionHeight planes, rows top-down: the supply rows' type, grade, option, capsule.
/// </summary>
public class ThemeFile
{
	public List<Level> levels = new List<Level>();

	public IEnumerator loadFromPersistentData(string fileName)
	{
		loadFromPersistentDataSync(fileName);
		yield break;
	}

	public void loadFromPersistentDataSync(string fileName)
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(Application.persistentDataPath + "/" + fileName)))
		{
			reader.ReadBytes(Constants.FILE_RESERVED);
			byte[] theme = reader.ReadBytes(Constants.THEME_RESERVED);
			int count = theme[0] | theme[1] << 8;
			for (int i = 0; i < count; i++)
				levels.Add(new Level(reader));
		}
	}

	// Episodes number their levels from 1, challenges by their server stage.
	public Level GetLevel(int mapIndex)
	{
		return levels.Find(level => level.number == mapIndex);
	}
}
