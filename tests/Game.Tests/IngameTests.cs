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

	/// <summary>A new guest with its first character, logged in, master data loaded, on stage `stage` of episode 1 (as the lobby leaves it).</summary>
	internal static void LogIn(int stage = 1)
	{
		GameHarness.NewDevice();
		// The popup manager the Title scene holds (kept across scenes), and that scene's UI Root.
		var uiRoot = UnityHost.Blank("UI Root");
		var pm = UnityHost.Blank("PopupManager");
		pm.SetActive(false);
		pm.AddComponent<PopupManager>();
		pm.SetActive(true);
		UnityEngine.Object.Destroy(uiRoot);
		// Master data as the Title scene loads it (from the data server stand-in).
		bool loaded = false;
		MasterData.instance.isLoaded = false;
		pm.GetComponent<PopupManager>().StartCoroutine(MasterData.instance.loadMasterdata(ok => loaded = ok));
		Assert.True(GameHarness.RunUntil(() => loaded, 30f), "master data");
		// Unpaced frames run the simulated clock ahead of the real one: no simulated timeout for the local server's replies.
		Singleton<NetworkManager>.instance.timeout = 1e6f;
		var login = Send<ToC_guestlogin>(new ToS_guestlogin());
		GlobalDataManager.UserData.userID = login.userId;
		GlobalDataManager.UserData.accessToken = login.accessToken;
		GlobalDataManager.UserData.mid = login.mid;
		Singleton<UIManager>.instance.b_TitleLogin = true; // as PopupTitle leaves it: the map then keeps this user
		Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
		Send<ToC_prologend>(new ToS_prologend());
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		if (stage > 1) Send<ToC_openallstage>(new ToS_openallstage { star = 1 });
		var lounge = Send<ToC_lounge>(new ToS_lounge { episode = 1 });
		GlobalDataManager.UserData.userCharCode = lounge.curCharCode;
		GlobalDataManager.UserData.userCurEpisode = 0;
		GlobalDataManager.UserData.userCurStage = stage - 1;
		Singleton<UIManager>.instance.list_StageData = lounge.stages;
		var map = new ThemeFile();
		map.loadFromPersistentDataSync("Episode1.ep");
		Singleton<UIManager>.instance.mapData = map;
		Singleton<UIManager>.instance.maxStageInEpisode = Convert.ToInt32(MasterData.instance.startTable["episode_maxstage"].startvalue);
	}

	/// <summary>As LogIn, then as PopupGameStart.Init and SendStageStartPacket do, into the Ingame scene in GS_PLAY.</summary>
	internal static GameManager StartStage(int stage = 1, Action beforeStart = null)
	{
		LogIn(stage);
		var info = Send<ToC_stageinfo>(new ToS_stageinfo { episode = 1, stage = stage });
		Singleton<UIManager>.instance.stageType = info.stageType;
		Singleton<UIManager>.instance.list_Item = info.items;
		GlobalDataManager.UserData.playChaData = info.myBuddy;
		GlobalDataManager.episodeFilename = "Episode1";
		GlobalDataManager.mapIndex = stage;
		GlobalDataManager.plus3 = GlobalDataManager.boosterDoubleBlk = GlobalDataManager.superBomb = GlobalDataManager.swap = false;
		GlobalDataManager.b_ForceFail = false;
		beforeStart?.Invoke();
		var start = Send<ToC_stagestart>(new ToS_stagestart { episode = 1, stage = stage, boosters = new List<ItemInfo>() });
		GlobalDataManager.beforeGameStartMyCoin = start.chargedCoin + start.freeCoin;
		Singleton<SceneManager>.instance.ChangeScene("Ingame", null);
		return WaitPlay();
	}

	internal static GameManager WaitPlay()
	{
		Assert.True(GameHarness.RunUntil(() => GameManager.instance != null && GameManager.instance.gameState == GameState.GS_PLAY, 60f), "stage did not reach GS_PLAY: " + GameManager.instance?.gameState);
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

	/// <summary>Of the game's own hints (ShapeManager.RecommendPosition) for the current shape, the one that fills most of its rows, traced.</summary>
	internal static void PlaceHint(GameManager gm, bool fill = true)
	{
		gm.shapeManager.FindRcdPositionAgain();
		gm.shapeManager.RecommendPosition();
		var all = (List<ArrayList>)typeof(ShapeManager).GetField("allRcdPositions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gm.shapeManager);
		var best = all.Select(a => a.Cast<Vector2>().ToArray()).OrderByDescending(c => fill ? Fill(gm.board, c) : -Fill(gm.board, c)).First();
		Trace(best);
		Settle(gm);
	}

	// How full the rows of these cells would be with them placed: full rows count most, then filled cells, then lower rows.
	static float Fill(Board board, Vector2[] cells)
	{
		float score = 0;
		foreach (int y in cells.Select(c => (int)c.y).Distinct())
		{
			int cellsInRow = 0, filled = 0;
			for (int x = 0; x < IngameDefines.xSize; x++)
			{
				var ci = board.cells[x, y];
				if (ci.dolStat == EN_DSTAT.NA) continue;
				cellsInRow++;
				if (ci.dolStat == EN_DSTAT.FIRM || cells.Contains(new Vector2(x, y))) filled++;
			}
			score += (filled == cellsInRow ? 1000 : 0) + filled * 10 - y;
		}
		return score;
	}

	internal static string Dump(GameManager gm)
	{
		var sb = new System.Text.StringBuilder();
		for (int y = IngameDefines.ySize - 1; y >= 0; y--)
		{
			for (int x = 0; x < IngameDefines.xSize; x++)
				sb.Append(gm.board.cells[x, y].dolStat switch { EN_DSTAT.NA => " .", EN_DSTAT.NONE => " _", EN_DSTAT.FIRM => " #", _ => " f" });
			sb.Append('\n');
		}
		return sb.ToString();
	}

	internal static void Tap(int x, int y)
	{
		UnityHost.SetMouse(Screen(x, y), true);
		UnityHost.Frame(); UnityHost.Frame();
		UnityHost.SetMouse(Screen(x, y), false);
		UnityHost.Frame();
	}

	static void Press(GameObject go)
	{
		Assert.True(go.activeInHierarchy, go.name + " is not shown");
		UICamera.Tap(go);
		UnityHost.Frame();
	}

	static int Amount(string itemCode) => Send<ToC_stageinfo>(new ToS_stageinfo { episode = 1, stage = 1 }).items.Find(i => i.itemCode == itemCode).itemAmount;

	[Fact]
	public void StageIconPopupWithBoosterStartsStageWithThreeMoreTurns()
	{
		GameHarness.StartToLobby(facebook: true);
		Singleton<NetworkManager>.instance.timeout = 1e6f;
		// A player past the prologue (which hands out the first character).
		GlobalDataManager.UserData.userCharCode = Send<ToC_prologend>(new ToS_prologend()).myBuddy.charCode;
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		Assert.True(GameHarness.RunUntil(() => GameHarness.Find("Panel_Episode/obj_Stage/OBJ_Stage1") != null, 20f), "map");
		GameHarness.Tap("Panel_Episode/obj_Stage/OBJ_Stage1");
		PopupGameStart popup = null;
		Assert.True(GameHarness.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PopupGameStart>()) != null && popup.startBtn.GetComponent<UIButton>().enabled, 20f), "start popup");
		// A Facebook player's strip: a card for each ranking entry (the stand-in account's two friends and the player), no guest row.
		var cards = popup.BottomFriendRank.list_FrinedRank.Where(r => r.gameObject.activeInHierarchy).Select(r => r.txt_Name.text).ToList();
		Assert.Equal(3, cards.Count);
		Assert.Contains("Test Friend 2", cards);
		Assert.Contains("Test Friend 3", cards);
		Assert.False(popup.BottomFriendRank.obj_Guest.activeSelf);
		var slot = popup.obj_Inventory.GetComponentsInChildren<ItemSetting>().First(i => i.itemType == ITEM_CODE.BS_ADDTURN);
		UICamera.Tap(slot.gameObject);
		Assert.True(GlobalDataManager.plus3);
		UICamera.Tap(popup.startBtn);
		var gm = WaitPlay();
		Assert.Equal(gm.levelData.turnCount + 3, gm.statistics.RemainTurnCount);
		Assert.Equal(2, Amount("BS_ADDTURN"));
	}

	[Fact]
	public void SwapBoosterSwapsCurrentAndNextShape()
	{
		var gm = StartStage(1, () => GlobalDataManager.swap = true);
		Assert.True(gm.blockUI.obj_Swap.activeSelf);
		while (gm.shapeManager.cnst0 == gm.shapeManager.cnst1) PlaceHint(gm);
		var (first, next) = (gm.shapeManager.cnst0, gm.shapeManager.cnst1);
		int swaps = GlobalDataManager.swap_Count;
		UICamera.Tap(gm.blockUI.obj_Swap);
		UnityHost.Run(1.5f);
		Assert.Equal((next, first), (gm.shapeManager.cnst0, gm.shapeManager.cnst1));
		UICamera.Tap(gm.blockUI.obj_Swap);     // once the swap's tween is over it swaps again
		UnityHost.Run(1f);
		Assert.Equal((first, next), (gm.shapeManager.cnst0, gm.shapeManager.cnst1));
		PlaceHint(gm);
		Assert.Equal(swaps - 1, GlobalDataManager.swap_Count);
		// The idle hint shown after a swap is for the shape now in front: traced, it is taken.
		while (gm.shapeManager.cnst0 == gm.shapeManager.cnst1) PlaceHint(gm);
		(first, next) = (gm.shapeManager.cnst0, gm.shapeManager.cnst1);
		UnityHost.Run(6f);
		UICamera.Tap(gm.blockUI.obj_Swap);
		UnityHost.Run(7f);
		Assert.Equal(next, gm.shapeManager.cnst0);
		Trace(gm.shapeManager.bestRcdPosition.Cast<Vector2>().ToArray());
		Settle(gm);
		Assert.Equal(first, gm.shapeManager.cnst0);
	}

	[Fact]
	public void MiniHammerBurstsTheTappedBlockAndIsBoughtWhenOut()
	{
		var gm = StartStage();
		Assert.Equal(EN_DSTAT.FIRM, gm.board.cells[0, 0].dolStat);
		int turns = gm.statistics.RemainTurnCount;
		GameHarness.Tap("UI Root/BottomUI/Item1Btn");
		Assert.Equal("IT_MINIHAM", gm.bottomUI.settedItemCode[1]);
		Tap(0, 0);
		Settle(gm);
		Assert.Equal(EN_DSTAT.NONE, gm.board.cells[0, 0].dolStat);
		Assert.Equal(turns, gm.statistics.RemainTurnCount);
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		Assert.Equal(2, Amount("IT_MINIHAM"));
		// With none left the button opens the purchase popup with the item's offers.
		foreach (var cell in new[] { 1, 3 })
		{
			GameHarness.Tap("UI Root/BottomUI/Item1Btn");
			Tap(cell, 0);
			Settle(gm);
		}
		Assert.Equal(0, Amount("IT_MINIHAM"));
		GameHarness.Tap("UI Root/BottomUI/Item1Btn");
		UnityHost.Run(1f);
		var buy = GameHarness.Open<PopupBuyItem>();
		Assert.True(buy != null, "no purchase popup");
		Assert.Equal("x 1", buy.list_BuyItemInfo[0].txt_Count.text + "");
		// A guest's 1,000 coins don't buy the 1,200-coin offer: the server gives this user 2,000 more, then the offer is bought.
		GameHarness.Server.Game.users.Find(u => u.userId == GlobalDataManager.UserData.userID).freeCoin += 2000;
		int coins = Send<ToC_stageinfo>(new ToS_stageinfo { episode = 1, stage = 1 }).userCoin;
		Assert.Equal(coins, GlobalDataManager.UserData.userCoin);
		Press(buy.list_BuyItemInfo[0].obj_Item);
		Press(buy.selectBuyItemUI.transform.Find("Btn_Buy").gameObject);
		Assert.True(GameHarness.RunUntil(() => GameHarness.Open<PopupSystem>() != null, 10f), "purchase done");
		Assert.Equal(coins - 1200, GlobalDataManager.UserData.userCoin);
		Assert.Equal(1, Singleton<UIManager>.instance.list_Item.Find(i => i.itemCode == "IT_MINIHAM").itemAmount);
		// Confirmed: the bought hammer is in hand; on a block it bursts it and the count is back to 0.
		Press(GameHarness.Open<PopupSystem>().btn_SystemOK.gameObject);
		UnityHost.Run(1f);
		Assert.Equal(EN_DSTAT.FIRM, gm.board.cells[5, 0].dolStat);
		Tap(5, 0);
		Settle(gm);
		Assert.Equal(EN_DSTAT.NONE, gm.board.cells[5, 0].dolStat);
		Assert.Equal(0, Amount("IT_MINIHAM"));
		// The block change (no swap booster chosen: no swap button): its picker offers the other shapes; the picked one is drawn next.
		Assert.False(gm.blockUI.obj_Swap.activeSelf);
		GameHarness.Tap("UI Root/BottomUI/Item3Btn");
		var pick = GameHarness.Find("BottomItemTipUI/changeTipUI").GetComponentsInChildren<BlockChangeItem>().First(b => b.getBlockType() != gm.shapeManager.cnst0);
		Press(pick.gameObject);
		UnityHost.Run(1f);
		Assert.Equal(pick.getBlockType(), gm.shapeManager.cnst0);
		Assert.Equal(BlockUI.getBlockSpriteName(pick.getBlockType()), gm.blockUI.img_NextBlock.spriteName);
	}

	[Fact]
	public void PauseResumesRestartsAndQuitsToTheMap()
	{
		var gm = StartStage();
		GameHarness.Tap("UI Root/PauseBtn");
		UnityHost.Run(1f);
		var pause = UnityEngine.Object.FindObjectOfType<PauseUI>();
		Assert.True(pause != null && pause.gameObject.activeInHierarchy);
		Assert.True(gm.pause);
		Tap(2, 1);
		Assert.Equal(EN_DSTAT.NONE, gm.board.cells[2, 1].dolStat);
		GameHarness.Tap("Btn_Continue");
		UnityHost.Run(1f);
		Assert.False(gm.pause);
		PlaceHint(gm);
		Assert.Equal(gm.levelData.turnCount - 1, gm.statistics.RemainTurnCount);
		// The sound toggle, then restart: confirm, ToS_stageresult (stopFlag 1), the start popup again, a new start.
		GameHarness.Tap("UI Root/PauseBtn");
		UnityHost.Run(1f);
		bool bgm = Singleton<SoundManager>.instance.bgmEnable;
		Press(GameHarness.Open<PauseUI>().soundButton.gameObject);
		Assert.NotEqual(bgm, Singleton<SoundManager>.instance.bgmEnable);
		Press(GameHarness.Find("PauseUI(Clone)/Btn_Restart"));
		UnityHost.Run(1f);
		Press(GameHarness.Open<PopupSystem>().btn_SystemOK.gameObject);
		PopupGameStart popup = null;
		Assert.True(GameHarness.RunUntil(() => (popup = GameHarness.Open<PopupGameStart>()) != null && popup.startBtn.GetComponent<UIButton>().enabled, 20f), "start popup");
		Press(popup.startBtn);
		var first = gm;
		Assert.True(GameHarness.RunUntil(() => first == null, 20f), "the scene again");
		gm = WaitPlay();
		Assert.Equal(gm.levelData.turnCount, gm.statistics.RemainTurnCount);
		// Quit to the map: confirm, ToS_stageresult (stopFlag 1), the Episode scene.
		GameHarness.Tap("UI Root/PauseBtn");
		UnityHost.Run(1f);
		Press(GameHarness.Find("PauseUI(Clone)/Btn_Main"));
		UnityHost.Run(1f);
		Press(GameHarness.Open<PopupSystem>().btn_SystemOK.gameObject);
		Assert.True(GameHarness.RunUntil(() => UnityHost.ActiveScene == "Episode", 20f), "map");
	}

	[Fact]
	public void TurnsUsedUpFailContinueOnceForFiveTurnsThenLeave()
	{
		var gm = StartStage();
		gm.statistics.RemainTurnCount = 1;
		PlaceHint(gm, false);
		Assert.True(GameHarness.RunUntil(() => gm.CFScreen.Btn_Next.activeInHierarchy, 20f), "fail screen");
		Assert.Equal(GameState.GS_END, gm.gameState);
		Press(gm.CFScreen.Btn_Next);
		Assert.True(GameHarness.RunUntil(() => gm.failUI.continuePopup.activeInHierarchy, 10f), "continue popup");
		// No key box gained: the speech bubble is hidden with its label; the try-again popup's stage and ranking are hidden with it.
		Assert.Equal(0, gm.statistics.GainKeyBoxCount);
		Assert.False(gm.failUI.txt_MotionSpeech.gameObject.activeInHierarchy || gm.failUI.txt_StageNum.gameObject.activeInHierarchy || gm.failUI.BottomFriendRank.gameObject.activeInHierarchy);
		int rubies = GlobalDataManager.UserData.userRuby;
		Press(gm.failUI.continuePopup.transform.Find("Btn_Continue").gameObject);
		Assert.True(GameHarness.RunUntil(() => gm.gameState == GameState.GS_PLAY, 20f), "play after continue");
		Assert.Equal(5, gm.statistics.RemainTurnCount);
		Assert.Equal(rubies - 5, GlobalDataManager.UserData.userRuby);
		Assert.True(GlobalDataManager.b_ForceFail);
		// A second fail goes straight to try again (ToS_stageranking), no second continue.
		gm.statistics.RemainTurnCount = 1;
		PlaceHint(gm, false);
		Assert.True(GameHarness.RunUntil(() => gm.CFScreen.Btn_Next.activeInHierarchy, 20f), "second fail screen");
		Press(gm.CFScreen.Btn_Next);
		Assert.True(GameHarness.RunUntil(() => gm.failUI.tryagainPopup.activeInHierarchy, 10f), "try-again popup");
		Assert.False(gm.failUI.continuePopup.activeSelf || gm.failUI.txt_HelpItemName.gameObject.activeInHierarchy);
		// A guest's ranking is the guest's own row: no rank card of the friends' scroll.
		var strip = gm.failUI.BottomFriendRank;
		Assert.True(strip.obj_Guest.activeInHierarchy && strip.txt_GuestMyName.gameObject.activeInHierarchy);
		Assert.DoesNotContain(strip.list_FrinedRank, r => r.gameObject.activeInHierarchy);
		Press(gm.failUI.tryagainPopup.transform.Find("Btn_Close").gameObject);
		Assert.True(GameHarness.RunUntil(() => UnityHost.ActiveScene == "Episode", 20f), "map");
	}

	[Fact]
	public void NoRoomFailContinuesWithTheKingHammerOnAThreeRowBand()
	{
		var gm = StartStage();
		// Every other cell settled: no two empty cells touch, so the current I3 fits nowhere.
		gm.shapeManager.InsertCnstToWindow(0, EN_CNST.I3, true);
		gm.shapeManager.ApplyCnstWindows();
		for (int y = 0; y < IngameDefines.ySize; y++)
			for (int x = 0; x < IngameDefines.xSize; x++)
				if ((x + y) % 2 == 0) gm.board.cells[x, y].setBlock(gm.board.createBlock(EN_DOL.I2, 0, 0, 0, 0, false), 700 + y * 8 + x, EN_DOL.I2, true);
				else gm.board.cells[x, y].makeEmptyBlock();
		Assert.True(GameHarness.RunUntil(() => gm.CFScreen.Btn_Next.activeInHierarchy, 20f), "fail screen");
		Assert.Equal(EndReason.NoRoom, gm.endReason);
		Press(gm.CFScreen.Btn_Next);
		Assert.True(GameHarness.RunUntil(() => gm.failUI.continuePopup.activeInHierarchy, 10f), "continue popup");
		Press(gm.failUI.continuePopup.transform.Find("Btn_Continue").gameObject);
		Assert.True(GameHarness.RunUntil(() => gm.gameState == GameState.GS_BIGKINGHAMMER, 10f), "king hammer");
		int Blocks() { int n = 0; foreach (var c in gm.board.cells) if (c != null && c.block != null) n++; return n; }
		int before = Blocks();
		Press(gm.hammerUI.transform.Find("Btn_Ok").gameObject);
		Assert.True(GameHarness.RunUntil(() => gm.gameState == GameState.GS_PLAY, 20f), "play after the hammer");
		Assert.Equal(before - 3 * IngameDefines.xSize / 2, Blocks());
		Assert.False(gm.CheckNoRoom());
	}

	[Fact]
	public void MissionMetClearsWithStarsAndCoinsAndOpensTheNextStage()
	{
		var gm = StartStage();
		for (int i = 0; i < 25 && gm.gameState == GameState.GS_PLAY; i++)
			PlaceHint(gm);
		Assert.True(GameHarness.RunUntil(() => gm.CFScreen.Btn_Next.activeInHierarchy, 60f), "clear screen: " + gm.gameState + "\n" + Dump(gm));
		Press(gm.CFScreen.Btn_Next);
		Assert.True(GameHarness.RunUntil(() => gm.clearUI.btns.activeInHierarchy, 30f), "clear UI");
		var lounge = Send<ToC_lounge>(new ToS_lounge { episode = 1 });
		GameHarness.RunUntil(() => gm.clearUI.list_Star.Count(s => s.activeSelf) == lounge.stages[0].star, 10f);
		Assert.Equal(2, lounge.maxStage);
		Assert.True(lounge.stages[0].star >= 1);
		Assert.Equal(lounge.stages[0].star, gm.clearUI.list_Star.Count(s => s.activeSelf));
		Assert.Equal("x" + (lounge.chargedCoin + lounge.freeCoin - GlobalDataManager.beforeGameStartMyCoin), gm.clearUI.txt_RewardNum.text);
		// Back on the map: stage 1 in its cleared look, stage 2 open.
		Press(gm.clearUI.btns.transform.Find("Btn_Close").gameObject);
		Assert.True(GameHarness.RunUntil(() => UnityHost.ActiveScene == "Episode" && GameHarness.Find("OBJ_Stage1/img_BG_AlreadyOn") != null, 30f), "map");
		Assert.Equal("stage_clear", GameHarness.Find("OBJ_Stage1/img_BG_AlreadyOn").GetComponent<UISprite>().spriteName);
		// The lobby's notice (and any other popup) closed as the player does; then the new stars play on the icon and stage 2 opens.
		var icon = GameHarness.Find("OBJ_Stage1").GetComponent<StageIcon>();
		Assert.True(GameHarness.RunUntil(() =>
		{
			if (GameHarness.Find("PopupNotice(Clone)/btn_Close") is GameObject close) Press(close);
			if (GameHarness.Open<PopupSystem>() is PopupSystem sys) Press(sys.btn_SystemOK.gameObject);
			return GameHarness.Find("OBJ_Stage2/img_BG_On") != null;
		}, 20f), "star animation and stage 2: " + icon.animator.currentState);
		Assert.Equal("StageStar_" + lounge.stages[0].star, icon.animator.currentState);
		Assert.Equal("OBJ_Stage_on", GameHarness.Find("OBJ_Stage2").GetComponent<StageIcon>().animator.currentState);
	}

	[Fact]
	public void TracingShapesFillsAndClearsRows()
	{
		var gm = StartStage();
		int turns = gm.statistics.RemainTurnCount;
		for (int i = 0; i < 12 && gm.statistics.MissionCurCount == 0; i++)
			PlaceHint(gm);
		Assert.True(gm.statistics.MissionCurCount > 0, Dump(gm));
		Assert.True(gm.statistics.lastScore > 0);
		// A turn per shape, a bonus turn per cleared row.
		Assert.Equal(turns - gm.statistics.UsedTurnCount + gm.statistics.BurstCount, gm.statistics.RemainTurnCount);
		Assert.Equal(gm.statistics.MissionCurCount.ToString(), gm.missionUI.txt_Current.text);
	}
}
