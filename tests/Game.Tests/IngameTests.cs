using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A stage as the Ingame scene plays it: a guest logs in against the server stand-in, the start popup's
/// global stage state is set, ToS_stagestart is sent and the scene is loaded; touches go through GameInput.
/// </summary>
public class IngameTests
{
	internal static T Send<T>(ToS_Base packet) where T : ToC_Base
	{
		ToC_Base reply = null;
		string error = null;
		NetworkManager.RequestErrorHandler onError = (q, reason, data, cb) => error = reason + " " + data;
		Singleton<NetworkManager>.instance.onRequestError += onError;
		Singleton<NetworkManager>.instance.sendPacket(packet, r => reply = r);
		GameHarness.RunUntil(() => reply != null || error != null, 20f);
		Singleton<NetworkManager>.instance.onRequestError -= onError;
		Assert.True(reply != null, "no reply to " + packet.GetType().Name + ": " + error);
		return (T)reply;
	}

	/// <summary>A new guest with its first character, on stage `stage` of episode 1, in GS_PLAY.</summary>
	internal static GameManager StartStage(int stage = 1, Action beforeStart = null)
	{
		GameHarness.NewDevice();
		// Unpaced frames run the simulated clock ahead of the real one: no simulated timeout for the local server's replies.
		Singleton<NetworkManager>.instance.timeout = 1e6f;
		var login = Send<ToC_guestlogin>(new ToS_guestlogin());
		GlobalDataManager.UserData.userID = login.userId;
		GlobalDataManager.UserData.accessToken = login.accessToken;
		GlobalDataManager.UserData.mid = login.mid;
		Send<ToC_prologend>(new ToS_prologend());
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		if (stage > 1) Send<ToC_openallstage>(new ToS_openallstage { star = 1 });
		var lounge = Send<ToC_lounge>(new ToS_lounge { episode = 1 });
		GlobalDataManager.UserData.userCharCode = lounge.curCharCode;
		GlobalDataManager.UserData.userCurEpisode = 0;
		GlobalDataManager.UserData.userCurStage = stage - 1;
		// As PopupGameStart.Init and SendStageStartPacket do.
		var info = Send<ToC_stageinfo>(new ToS_stageinfo { episode = 1, stage = stage });
		Singleton<UIManager>.instance.stageType = info.stageType;
		Singleton<UIManager>.instance.list_Item = info.items;
		GlobalDataManager.UserData.playChaData = info.myBuddy;
		GlobalDataManager.episodeFilename = "Episode1";
		GlobalDataManager.mapIndex = stage;
		beforeStart?.Invoke();
		var start = Send<ToC_stagestart>(new ToS_stagestart { episode = 1, stage = stage, boosters = new List<ItemInfo>() });
		GlobalDataManager.beforeGameStartMyCoin = start.chargedCoin + start.freeCoin;
		GameHarness.Load("Ingame");
		Assert.True(GameHarness.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState == GameState.GS_PLAY, 60f), "stage did not reach GS_PLAY");
		return GameManager.instance;
	}

	/// <summary>The screen point of a board cell, through the scene's camera.</summary>
	internal static Vector3 Screen(int x, int y) => Camera.main.WorldToScreenPoint(Board.idxToPosition(new Vector2(x, y)));

	/// <summary>down on the first cell, move through the others, up on the last: as the player's lines do.</summary>
	internal static void Trace(params Vector2[] cells)
	{
		for (int i = 0; i < cells.Length; i++)
		{
			UnityHost.SetMouse(Screen((int)cells[i].x, (int)cells[i].y), true);
			UnityHost.Frame(); UnityHost.Frame();
		}
		var last = cells[cells.Length - 1];
		UnityHost.SetMouse(Screen((int)last.x, (int)last.y), false);
		UnityHost.Frame();
	}

	/// <summary>Waits until the board is back in GS_PLAY with nothing falling.</summary>
	internal static void Settle(GameManager gm, float seconds = 20f)
	{
		UnityHost.Run(0.5f);
		GameHarness.RunUntil(() => gm.gameState != GameState.GS_BURST && !CellInfo.anyBlockFalling() && gm.gameState != GameState.GS_READY, seconds);
		UnityHost.Run(1f);
	}

	/// <summary>The game's own hint (ShapeManager.RecommendPosition) for the current shape, traced.</summary>
	internal static void PlaceHint(GameManager gm)
	{
		gm.shapeManager.FindRcdPositionAgain();
		gm.shapeManager.RecommendPosition();
		Trace(gm.shapeManager.bestRcdPosition.Cast<Vector2>().ToArray());
		Settle(gm);
	}

	[Fact]
	public void J7_TracingShapesFillsAndClearsRows()
	{
		var gm = StartStage();
		int turns = gm.statistics.RemainTurnCount;
		for (int i = 0; i < 12 && gm.statistics.MissionCurCount == 0; i++)
			PlaceHint(gm);
		Assert.True(gm.statistics.MissionCurCount > 0);
		Assert.True(gm.statistics.lastScore > 0);
		Assert.True(gm.statistics.RemainTurnCount < turns);
	}
}
