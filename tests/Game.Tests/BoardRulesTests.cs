/*
 * Drives GameManager's board rules directly on the running stage 1 that IngameTests.StartStage
 * gives, without playing turns. Call and Field reach members by reflection, so a renamed or
 * removed private member fails at run time with a null reference rather than at compile time. Put,
 * Row and Current shape the board and the current piece before each check. Tests that start
 * coroutines advance time with UnityHost.Run, so their waits count simulated seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the stage rests on, on the board of a running stage 1 (GameManager's own methods; the private ones by name).
/// </summary>
public class BoardRulesTests
{
	/// <summary>
	/// Looks the method up by name, public or private. An overloaded name would make GetMethod
	/// throw, so each name used here must be declared once.
	/// </summary>
	static object Call(GameManager gm, string name, params object[] args) =>
		typeof(GameManager).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(gm, args);

	static T Field<T>(GameManager gm, string name) =>
		(T)typeof(GameManager).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(gm);

	// A settled block of this kind in cell (x, y).
	static void Put(GameManager gm, int x, int y, EN_DOL dol) =>
		gm.board.cells[x, y].setBlock(gm.board.createBlock(dol, 0, 0, 0, 0, false), 500 + y * 8 + x, dol, true);

	/// <summary>
	/// Settles a piece of one kind in every cell of row y, from x 0 to xSize - 1.
	/// </summary>
	static void Row(GameManager gm, int y, EN_DOL dol)
	{
		for (int x = 0; x < IngameDefines.xSize; x++) Put(gm, x, y, dol);
	}

	/// <summary>
	/// Puts the shape in window 0, then applies the windows so that shapeManager takes it as the
	/// piece in play.
	/// </summary>
	static void Current(GameManager gm, EN_CNST shape)
	{
		gm.shapeManager.InsertCnstToWindow(0, shape, true);
		gm.shapeManager.ApplyCnstWindows();
	}

	[Fact]
	public void ARowClearsOnlyWhenEveryCellIsSettledWithAPieceAndNoUranium()
	{
		var gm = IngameTests.StartStage();
		// Runs the row test on its own, without bursting or scoring anything.
		bool Clears(int y) => (bool)Call(gm, "TestBurstOneLine", y);
		Row(gm, 3, EN_DOL.I2);
		Assert.True(Clears(3));
		Row(gm, 4, EN_DOL.V3);
		// One empty cell is enough to keep row 4 from clearing.
		gm.board.cells[5, 4].makeEmptyBlock();
		Assert.False(Clears(4));
		Row(gm, 5, EN_DOL.O4);
		Put(gm, 6, 5, EN_DOL.URANIUM);
		Assert.False(Clears(5));
		// A row made only of junk does not clear, but row 6 clears once cell 0 holds a piece.
		Row(gm, 6, EN_DOL.JUNK);
		Assert.False(Clears(6));
		Put(gm, 0, 6, EN_DOL.D1);
		Assert.True(Clears(6));
		Assert.False(Clears(0)); // the level's own bottom row has holes at 2 and 4
	}

	[Fact]
	public void BombsComeFromTheLineCountAndSplashTheirAreas()
	{
		var gm = IngameTests.StartStage();
		// A skill's two row bombs while every block lies in the bottom row, as at stage 1's start: one bomb, as no other row has one.
		gm.ProcessSkillBomb(EN_DOL.BOMB_HORZ, 2);
		Assert.Single(gm.board.cells.Cast<CellInfo>(), c => c.dolKind == EN_DOL.BOMB_HORZ);
		// Two, three and four lines give a cube bomb, a super bomb and a three-row vertical bomb,
		// in that order.
		foreach (var (lines, bomb) in new[] { (2, EN_CNST.BOMB_CUBE), (3, EN_CNST.BOMB_SUPER), (4, EN_CNST.BOMB_THREEVERT) })
		{
			gm.StartCoroutine((IEnumerator)Call(gm, "processBombGen", lines, new ArrayList()));
			// Gives processBombGen 1.5 simulated seconds to finish before cnst1 is read.
			UnityHost.Run(1.5f);
			Assert.Equal(bomb, gm.shapeManager.cnst1);
		}
		var at = new Vector2(3, 5);
		List<Vector2> Splash(string how, Vector2 pos)
		{
			gm.mBurstSplashPos.Clear();
			Call(gm, how, pos);
			return gm.mBurstSplashPos.OrderBy(p => p.x).ThenBy(p => p.y).ToList();
		}
		var cube = new List<Vector2>();
		// The 3×3 square around (3, 5) without its centre gives x 2 to 4 and y 4 to 6, eight
		// cells.
		for (int x = 2; x <= 4; x++) for (int y = 4; y <= 6; y++) if (x != 3 || y != 5) cube.Add(new Vector2(x, y));
		Assert.Equal(cube, Splash("SplashCube", at));
		// A vertical splash covers the whole column x = 3 except the bomb's own row, and a
		// horizontal splash covers the whole row except its own column.
		Assert.Equal(Enumerable.Range(0, IngameDefines.ySize).Where(y => y != 5).Select(y => new Vector2(3, y)), Splash("SplashVert", at));
		Assert.Equal(Enumerable.Range(0, IngameDefines.xSize).Where(x => x != 3).Select(x => new Vector2(x, 5)), Splash("SplashHorz", at));
		// At x = xSize the column lies outside the board, and the splash adds nothing.
		Assert.Empty(Splash("SplashVert", new Vector2(IngameDefines.xSize, 5)));
		// A bomb in a splash is queued to go off next.
		Put(gm, 4, 5, EN_DOL.BOMB_VERT);
		Splash("SplashCube", at);
		Assert.Contains(new Vector2(4, 5), Field<ArrayList>(gm, "mBombNextPos").Cast<Vector2>());
	}

	[Fact]
	public void LineScoreGrowsWithTheLinesAndCombosAddScoreAndBonusTurns()
	{
		var gm = IngameTests.StartStage();
		var lines = Field<ArrayList>(gm, "mBurstLine");
		float Score(int n)
		{
			lines.Clear();
			for (int i = 0; i < n; i++) lines.Add(i);
			float before = gm.statistics.lastScore;
			// The 50 passed in is the base. Scores go 50, 150, 250 and 350, that is 50 + 100 ×
			// (lines − 1).
			Call(gm, "computeScoreByLineCount", 50);
			return gm.statistics.lastScore - before;
		}
		Assert.Equal(new float[] { 50, 150, 250, 350 }, new[] { Score(1), Score(2), Score(3), Score(4) });
		int turns = gm.statistics.RemainTurnCount;
		float score = gm.statistics.lastScore;
		// processCombo(2, 1) adds two turns and no score. processCombo(1, 3) then adds one more
		// turn and 100 points.
		Call(gm, "processCombo", 2, 1);
		Assert.Equal(turns + 2, gm.statistics.RemainTurnCount);
		Assert.Equal(score, gm.statistics.lastScore);
		Call(gm, "processCombo", 1, 3);
		Assert.Equal(turns + 3, gm.statistics.RemainTurnCount);
		Assert.Equal(score + 2 * 50, gm.statistics.lastScore);
	}

	[Fact]
	public void MissionCountsItsBlocksAndTheStageClearsWhenMetOrEndsWithoutTurns()
	{
		var gm = IngameTests.StartStage();
		Assert.Equal(EN_CND.DOLS, gm.goal);
		int count = gm.statistics.MissionCurCount;
		// Of these three calls only the first counts: the DOLS goal with a real piece. Junk and
		// the uranium goal add nothing.
		Call(gm, "computeMissionCountByBlockBurst", EN_CND.DOLS, EN_DOL.I3, EN_BSTSQ.SINGLE);
		Call(gm, "computeMissionCountByBlockBurst", EN_CND.DOLS, EN_DOL.JUNK, EN_BSTSQ.SINGLE);
		Call(gm, "computeMissionCountByBlockBurst", EN_CND.URANIUM, EN_DOL.I3, EN_BSTSQ.SINGLE);
		Assert.Equal(count + 1, gm.statistics.MissionCurCount);
		Assert.Equal("NotClear", Call(gm, "checkGameClear").ToString());
		// Tops the count up to exactly the goal.
		gm.statistics.addCurrentMissionCount(gm.statistics.MissionGoalCount - gm.statistics.MissionCurCount);
		Assert.Equal("Clear", Call(gm, "checkGameClear").ToString());
		Assert.False(gm.statistics.isTurnEnd());
		gm.statistics.RemainTurnCount = 0;
		Assert.True(gm.statistics.isTurnEnd());
	}

	[Fact]
	public void NoRoomOnlyWhenTheCurrentShapeFitsNowhere()
	{
		var gm = IngameTests.StartStage();
		Current(gm, EN_CNST.I3);
		Assert.False(gm.CheckNoRoom());
		// Every other cell settled: no two empty cells touch, so no I3 fits; a single block still does.
		for (int y = 0; y < IngameDefines.ySize; y++)
			for (int x = 0; x < IngameDefines.xSize; x++)
				if ((x + y) % 2 == 0) Put(gm, x, y, EN_DOL.JUNK); else gm.board.cells[x, y].makeEmptyBlock();
		// The windows are applied again after the board changes, so that CheckNoRoom sees the same
		// I3.
		gm.shapeManager.ApplyCnstWindows();
		Assert.True(gm.CheckNoRoom());
		Current(gm, EN_CNST.D1);
		Assert.False(gm.CheckNoRoom());
	}

	[Fact]
	public void ATraceIsTakenOnlyInTheCurrentShape()
	{
		var gm = IngameTests.StartStage();
		Current(gm, EN_CNST.I3);
		int turns = gm.statistics.RemainTurnCount;
		IngameTests.Trace(new Vector2(2, 3), new Vector2(2, 2), new Vector2(3, 2)); // bent: not an I3
		IngameTests.Settle(gm);
		// A rejected trace takes no turn and leaves all three cells unset.
		Assert.Equal(turns, gm.statistics.RemainTurnCount);
		Assert.All(new[] { gm.board.cells[2, 3], gm.board.cells[2, 2], gm.board.cells[3, 2] }, c => Assert.Equal(EN_DSTAT.NONE, c.dolStat));
		IngameTests.Trace(new Vector2(2, 3), new Vector2(2, 2), new Vector2(2, 1)); // straight
		IngameTests.Settle(gm);
		Assert.Equal(turns - 1, gm.statistics.RemainTurnCount);
		// The cells checked are rows 0 to 2 of column 2, not the traced rows 1 to 3.
		Assert.Equal(new[] { EN_DOL.I3, EN_DOL.I3, EN_DOL.I3 }, new[] { 0, 1, 2 }.Select(y => gm.board.cells[2, y].dolKind));
	}
}
