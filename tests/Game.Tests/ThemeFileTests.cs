/*
 * Loads level files from the test data folder through ThemeFile and checks every level against the
 * same playable-board rules. Load resets the host, gives it a fresh data path, copies the named
 * file into the persistent data folder and reads it synchronously.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class ThemeFileTests
{
	static ThemeFile Load(string name)
	{
		UnityHost.Reset();
		UnityHost.DataPath = DataFolder.NewDir();
		File.Copy(Path.Combine(DataFolder.Path, name), Path.Combine(Application.persistentDataPath, name));
		var file = new ThemeFile();
		file.loadFromPersistentDataSync(name);
		return file;
	}

	static void AssertPlayable(Level level)
	{
		// Every level is an 8 by 12 board with no extension rows and no tile values; cells hold
		// only type 0, counted as empty, or type 2, and grade, option and capsule add to zero.
		Assert.Equal(8, level.width);
		Assert.Equal(12, level.height);
		Assert.InRange(level.mission, 1, 18);
		Assert.True(level.missionParam > 0);
		Assert.True(level.star3point > 0);
		Assert.NotEmpty(level.shapeset);
		foreach (byte shape in level.shapeset)
			Assert.InRange(shape, 0, 39);
		Assert.Equal(0, level.extensionHeight);
		int blocks = 0;
		for (int y = 0; y < level.height; y++)
			for (int x = 0; x < level.width; x++)
			{
				Assert.Equal(0, level.tileValue(x, y));
				Assert.Contains(level.blockType(x, y), new byte[] { 0, 2 });
				Assert.Equal(0, level.blockGrade(x, y) + level.blockOption(x, y) + level.blockCapsule(x, y));
				if (level.blockType(x, y) != 0) blocks++;
			}
		// Starting blocks sit in the bottom rows (file rows are stored top-down) and no row is full.
		Assert.True(blocks > 0);
		// Given the top-down storage, cell (0,0) is the top-left corner, so it must be empty.
		Assert.Equal(0, level.blockType(0, 0));
		for (int y = 0; y < level.height; y++)
		{
			int inRow = 0;
			for (int x = 0; x < level.width; x++)
				if (level.blockType(x, y) != 0) inRow++;
			Assert.True(inRow < level.width);
		}
	}

	[Fact]
	public void EpisodeFilesHoldOneLevelPerStageNumberedFromOne()
	{
		foreach (string name in new[] { "Episode1.ep", "Episode2.ep" })
		{
			ThemeFile file = Load(name);
			Assert.Equal(17, file.levels.Count);
			for (int i = 1; i <= 17; i++)
			{
				Level level = file.GetLevel(i);
				// Episode files are numbered from one, so stage i is levels[i - 1] and stage 0
				// gives null.
				Assert.Same(file.levels[i - 1], level);
				AssertPlayable(level);
				Assert.True(level.turnCount > 0);
				Assert.Null(level.optionset);
			}
			Assert.Null(file.GetLevel(0));
		}
	}

	[Fact]
	public void PrologueStageLeavesATwoColumnGapForItsSquares()
	{
		Level level = Load("Episode0.ep").GetLevel(1);
		AssertPlayable(level);
		Assert.Equal(new byte[] { 3, 3, 3 }, level.initialShapes);
		// Rows 8 to 11 are the bottom four: type 2 everywhere except columns 3 and 4.
		for (int y = 8; y < 12; y++)
			for (int x = 0; x < 8; x++)
				Assert.Equal(x == 3 || x == 4 ? 0 : 2, level.blockType(x, y));
	}

	[Fact]
	public void ChallengeFileIsNumberedByServerStage()
	{
		ThemeFile file = Load("Challenge1.ep");
		Assert.Equal(3, file.levels.Count);
		for (int stage = 0; stage < 3; stage++)
		{
			// Challenge stages start at 0 and carry no turn count.
			AssertPlayable(file.GetLevel(stage));
			Assert.Equal(0, file.GetLevel(stage).turnCount);
		}
	}

	[Fact]
	public void CoroutineLoadFillsTheLevels()
	{
		// This Load only resets the host and stages the file; its result is discarded, and a new
		// ThemeFile loads through the coroutine, stepped with MoveNext and no frames between
		// steps.
		Load("Episode1.ep");
		var file = new ThemeFile();
		IEnumerator load = file.loadFromPersistentData("Episode1.ep");
		while (load.MoveNext()) { }
		Assert.Equal(17, file.levels.Count);
	}
}
