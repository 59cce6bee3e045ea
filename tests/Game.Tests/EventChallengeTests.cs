/*
 * Runs the lobby's event popups and the challenge mode against the harness server. Each test
 * starts from Lobby, which finishes the prologue on the server, lets an optional setup edit the
 * user's server record and reloads the Episode scene. Until pumps simulated frames only. Every
 * error or exception the game logs during a test is collected and fails it in Dispose. Results are
 * checked in both places, the popups' labels and the server's user record.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The lobby's events and the challenge mode: roulette, mystery box, stage-clear events, the timed challenge.</summary>
public class EventChallengeTests : IDisposable
{
	readonly ITestOutputHelper output;
	readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own error list and handler.
	/// </summary>
	public EventChallengeTests(ITestOutputHelper output) { this.output = output; Application.logMessageReceived += Log; }

	/// <summary>
	/// Warnings and plain logs are ignored. Only errors and exceptions count.
	/// </summary>
	void Log(string text, string trace, LogType type) { if (type == LogType.Exception || type == LogType.Error) errors.Add(text + "\n" + trace); }

	// No exception or error was logged on the way (the game shows each as an error popup).
	public void Dispose()
	{
		Application.logMessageReceived -= Log;
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	const string Right = "UI Root/UICam/Panel_UIRight/";

	/// <summary>Frames (not paced; requests are waited for) until done() or the limit in game seconds.</summary>
	static bool Until(Func<bool> done, float seconds = 20f)
	{
		// t counts simulated seconds, 0.1 per frame, so a slow machine does not time out early.
		for (float t = 0; !done(); t += 0.1f)
		{
			if (t > seconds) return false;
			UnityHost.Run(0.1f);
		}
		return true;
	}

	static GameServer.User Me => GameHarness.Server.Game.users.First(x => x.userId == GlobalDataManager.UserData.userID);

	/// <summary>A guest past the prologue, in the lobby; setup changes the server's record before the lounge is read.</summary>
	static GameServer.User Lobby(Action<GameServer.User> setup = null)
	{
		GameHarness.StartToLobby();
		ToC_Base got = null;
		// Sends the prologue end and waits for the reply before the client's tutorial step is
		// cleared.
		NetworkManager.instance.sendPacket(new ToS_prologend(), r => got = r);
		Assert.True(Until(() => got != null));
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		var u = Me;
		setup?.Invoke(u);
		// The lobby is reloaded so the client reads the record after setup.
		Singleton<SceneManager>.instance.ChangeScene("Episode");
		// Besides the lobby objects, the wait also needs the loading popup gone.
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.uiRight != null && GameHarness.Open<PopupLoading>() == null), "lobby");
		Scenes.EventPrefabs();
		Scenes.ShopPrefabs();
		UnityHost.Run(2f);
		return u;
	}

	static void Tap(GameObject go)
	{
		// Refuses to tap an inactive or missing object, so a hidden button fails the test rather
		// than doing nothing.
		Assert.True(go != null && go.activeInHierarchy, "not active: " + (go == null ? "null" : go.name));
		UICamera.Tap(go);
		UnityHost.Frame();
	}

	static T Wait<T>() where T : Component
	{
		// On timeout the failure message carries a dump of PopupManager.
		Assert.True(Until(() => GameHarness.Open<T>() != null), "no " + typeof(T).Name + "\n" + Commands.Show("PopupManager"));
		return GameHarness.Open<T>();
	}

	[Fact]
	public void RouletteSpinsOnceMailsThePrizeAndShowsTheCoolDown()
	{
		var u = Lobby();
		var ui = EpisodeManager.uiRight;
		Assert.Equal("Spin!", ui.rouletteRemainLabel.text);
		GameHarness.Tap(Right + "obj_Btns/SpinEventBtn");
		var spin = Wait<PopupSpinEvent>();
		// No spins yet out of five.
		Assert.Equal("0/5", spin.procCountLabel.text);
		Assert.Equal("icon_coin", spin.results[1].Find("Present/Present (1)").GetComponent<UISprite>().spriteName);
		// Every prize on the wheel has a name for the gift popup (free hearts included).
		Assert.DoesNotContain(GameHarness.Send<ToC_logineventscene>(new ToS_logineventscene()).roulette, r => string.IsNullOrEmpty(GOHelper.GetRewardText(r.resultCode)));
		int before = u.mail.Count;
		Tap(spin.btnGo);

		var gift = Wait<PopupGiftBox>();
		Assert.Equal(before + 1, u.mail.Count);
		var mail = u.mail.Last();
		// The prize comes as a mail of type 7 with this message key.
		Assert.Equal((7, "SCE_GIFTBOX_TL_12"), (mail.mailType, mail.messageKey));
		Assert.Equal(string.Format(MasterData.instance.getString("COM_REWARD_COUNT"), GOHelper.GetRewardText(mail.attachCode), mail.attachCount), gift.rewardName.text);
		Tap(gift.transform.Find("btn_Okay").gameObject);
		UnityHost.Run(1f);

		Assert.Equal("1/5", spin.procCountLabel.text);
		Assert.False(spin.btnGo.activeSelf);
		Assert.True(spin.btnTime.activeSelf);
		output.WriteLine(spin.currentRemainTimeLabel.text + " | " + ui.rouletteRemainLabel.text);
		// A spin starts a cool-down of about an hour. The pattern accepts the three ways the label
		// may show it.
		Assert.Matches("^(59m|1h|01h)", spin.currentRemainTimeLabel.text);
		Assert.Equal(spin.currentRemainTimeLabel.text, ui.rouletteRemainLabel.text);
	}

	[Fact]
	public void RouletteBonusIsClaimedWhenFullAndASpinDuringTheCoolDownIsRefused()
	{
		// Five spins done and the next spin 600 seconds away, so the timer reads 10m or 09m.
		var u = Lobby(x => { x.rouletteCount = 5; x.rouletteNext = GameServer.Game.Now + 600; });
		var ui = EpisodeManager.uiRight;
		Assert.True(ui.rouletteBtn.transform.Find("OBJ_EventBadge").gameObject.activeSelf);
		GameHarness.Tap(Right + "obj_Btns/SpinEventBtn");
		var spin = Wait<PopupSpinEvent>();
		Assert.True(spin.btnTime.activeSelf && !spin.btnGo.activeSelf);
		Assert.Matches("^(10m|09m)", spin.currentRemainTimeLabel.text);
		Assert.True(spin.tapText.activeSelf && spin.maxButton.enabled);

		int tickets = u.gachaTicket;
		Tap(spin.maxButton.gameObject);
		var sys = Wait<PopupSystem>();
		Assert.Equal(string.Format(MasterData.instance.getString("EVENT_LG_ALERT01"), MasterData.instance.getString("COM_TICKET_RG"), 1), sys.txt_SystemDesc.text);
		// The full-count bonus gives one roulette ticket and clears the lobby badge.
		Assert.Equal(tickets + 1, u.gachaTicket);
		Assert.True(spin.done.activeSelf && !spin.maxButton.enabled);
		Assert.False(ui.rouletteBtn.transform.Find("OBJ_EventBadge").gameObject.activeSelf);
		Tap(sys.btn_SystemOK.gameObject);
		UnityHost.Run(1f);
		Assert.Null(GameHarness.Open<PopupSystem>());

		// The spin button is hidden while the cool-down runs; a spin sent all the same is refused and nothing is won.
		int mails = u.mail.Count;
		// Calls the handler directly, since the button is hidden during the cool-down.
		spin.onGoBtn();
		sys = Wait<PopupSystem>();
		output.WriteLine(sys.txt_SystemDesc.text);
		// The server refuses the spin: rouletteCount stays 5 and no mail is added.
		Assert.Equal((5, mails), (u.rouletteCount, u.mail.Count));
		Assert.Null(GameHarness.Open<PopupGiftBox>());
	}

	[Fact]
	public void MysteryBoxOpensWithEnoughKeysThenShowsWhatTheNextGradeLacks()
	{
		// One key is enough for the first grade. Opening it leaves grade 1, no keys and 100 more
		// coins.
		var u = Lobby(x => x.boxKeys = 1);
		var ui = EpisodeManager.uiRight;
		var txt = ui.ingPanel.transform.Find("Txt").GetComponent<BTLabel>();
		Assert.True(ui.mysteryBoxParticle.activeSelf);
		int coins = u.freeCoin;
		GameHarness.Tap(Right + "obj_Btns/TodayBTBtn");
		var box = Wait<PopupReward>();
		Assert.Equal((1, 0), (u.boxGrade, u.boxKeys));
		Assert.Equal(coins + 100, u.freeCoin);
		Assert.True(box.rewardResource.activeSelf);
		Assert.False(box.itemName.gameObject.activeInHierarchy || box.charName.gameObject.activeInHierarchy);
		Assert.Equal("X 100", box.rewardCount.text);
		Assert.True(box.transform.Find("Today_popup_box_pivot/Today_popup_box/Today_box/Today_box01").gameObject.activeSelf);
		Tap(box.transform.Find("btn_Okay").gameObject);
		UnityHost.Run(1f);
		// The next grade needs two keys, and none are held.
		Assert.Equal("0/2", txt.text);
		Assert.True(ui.btBtn.Find("box/Today_box02").gameObject.activeSelf);

		// Too few keys: no request, the popup says how many are held and needed.
		GameHarness.Tap(Right + "obj_Btns/TodayBTBtn");
		var lack = Wait<PopupBtBoxIncomplete>();
		Assert.Equal(("0", "/ 2"), (lack.current.text, lack.max.text));
		Assert.Equal(string.Format(MasterData.instance.getString("TITLE_MYSTERY_BOX"), 2), lack.title.text);
		Assert.Equal(1, u.boxGrade);
	}

	[Fact]
	public void MysteryBoxAfterTheLastGradeIsCompleteAndTheServerChecksTheKeys()
	{
		var u = Lobby(x => { x.boxGrade = 5; });
		GameHarness.Tap(Right + "obj_Btns/TodayBTBtn");
		Wait<PopupBtBoxComplete>();
		// The record is changed under the client, and the request skips the popup. The server
		// answers with an error popup and no reply, and the record stays as it was.
		u.boxGrade = 2; u.boxKeys = 2;
		ToC_Base got = null;
		NetworkManager.instance.sendPacket(new ToS_btboxreward(), r => got = r);
		Assert.True(Until(() => GameHarness.Open<PopupSystem>() != null));
		Assert.Null(got);
		Assert.Equal((2, 2), (u.boxGrade, u.boxKeys));
	}

	[Fact]
	public void StageClearEventListGoesToTheEventStage()
	{
		// Stages 1 and 2 are cleared and stage 3 is reached, so the first row's target, stage 3,
		// is open.
		var u = Lobby(x => { x.maxStage = 3; x.stages[1] = new[] { 1000, 3 }; x.stages[2] = new[] { 1000, 3 }; });
		GameHarness.Tap(Right + "obj_Btns/StageClearEventtBtn");
		var list = Wait<PopupEventStageClearList>();
		var rows = list.obj_TableView.GetCellList().Select(c => c.GetComponent<StageClearEventItem>()).ToList();
		Assert.Equal(new[] { "3", "6", "10" }, rows.Select(r => r.txt_stageOnNum.text));
		Assert.True(rows[0].obj_Go.activeSelf && rows[1].obj_Disable.activeSelf && !rows[1].obj_Go.activeSelf);
		Assert.True(rows[0].txt_stageOnNum.gameObject.activeInHierarchy && !rows[0].txt_StageClearNum.gameObject.activeInHierarchy);
		Assert.Equal("x 300", rows[0].txt_RewardCnt.text);
		Tap(rows[0].obj_Go);
		var start = Wait<PopupGameStart>();
		// userCurStage is 2 while the popup labels the stage as 3.
		Assert.Equal(2, GlobalDataManager.UserData.userCurStage);
		Assert.Equal(string.Format(MasterData.instance.getString("COM_STAGENUM"), 3), start.txt_StageNum.text);
		Assert.Null(GameHarness.Open<PopupEventStageClearList>());
		// Cleared, the stage's event reward comes before the clear screen.
		Tap(start.startBtn);
		var gm = IngameTests.WaitPlay();
		// Places at most 40 hint moves while the stage is still in play.
		for (int i = 0; i < 40 && gm.gameState == GameState.GS_PLAY; i++) IngameTests.PlaceHint(gm);
		Assert.True(Until(() => gm.CFScreen.Btn_Next.activeInHierarchy, 60f), "clear screen: " + gm.gameState);
		Tap(gm.CFScreen.Btn_Next);
		var reward = Wait<PopupSystem>();
		Assert.Equal(string.Format(MasterData.instance.getString("EVENT_SC_ALERT01"), 3), reward.txt_GachaDesc.text);
		Assert.Equal("x300", reward.txt_GachaCash.text);
		Tap(reward.btn_SystemOK.gameObject);
		Assert.True(Until(() => gm.clearUI.btns.activeInHierarchy, 30f), "clear UI");
	}

	[Fact]
	public void StageClearEventOnALockedStageOffersTheHighestStageReached()
	{
		// A new user has not reached stage 3, so the popup offers stage 1 in its place.
		Lobby();
		GameHarness.Tap(Right + "obj_Btns/StageClearEventtBtn");
		var list = Wait<PopupEventStageClearList>();
		Tap(list.obj_TableView.GetCellList()[0].GetComponent<StageClearEventItem>().obj_Go);
		var sys = Wait<PopupSystem>();
		Assert.Equal(string.Format(MasterData.instance.getString("EVENT_SC_STAGE"), 1), sys.txt_SystemDesc.text);
		Tap(sys.btn_SystemOK.gameObject);
		var start = Wait<PopupGameStart>();
		Assert.Equal(string.Format(MasterData.instance.getString("COM_STAGENUM"), 1), start.txt_StageNum.text);
	}

	[Fact]
	public void ChallengeTimedStageEndsInTryAgainWithTheScore()
	{
		var u = Lobby();
		GameHarness.Tap(Right + "obj_Btns/ChallengeBtn");
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ChallengeUI>() != null), "no Challenge scene");
		UnityHost.Run(2f);
		var ui = UnityEngine.Object.FindObjectOfType<ChallengeUI>();
		output.WriteLine(Commands.Show("ChallengeUI"));
		var layout = ui.stageRoot.Find("3");
		Assert.True(layout.gameObject.activeSelf);
		Assert.True(layout.Find("0/inactive").gameObject.activeSelf);
		Tap(layout.Find("0").gameObject);
		var start = Wait<PopupGameStart>();
		Assert.Equal("STAGE 1", start.txt_ChallengeStageNum.text);
		Tap(start.startBtnChallenge);
		Assert.True(Until(() => UnityHost.ActiveScene == "Ingame" && GameManager.instance != null, 30), "no Ingame");
		// Challenge stage 1 loads the file Challenge1.
		Assert.Equal("Challenge1", GlobalDataManager.episodeFilename);
		// A timed goal: no mission counter, and rows past the file's block count (30) clear nothing before the time ends.
		var gm = GameManager.instance;
		Assert.True(Until(() => gm.gameState == GameState.GS_PLAY), "no play");
		Assert.Equal(EN_CND.TIME, gm.goal);
		Assert.False(gm.missionUI.gameObject.activeInHierarchy);
		// Places hint moves until 40 cells have burst (BurstCount × xSize) or only 30 seconds are
		// left.
		while (gm.statistics.BurstCount * IngameDefines.xSize < 40 && gm.statistics.remainTime > 30)
			IngameTests.PlaceHint(gm);
		Assert.True(gm.statistics.BurstCount * IngameDefines.xSize >= 40, IngameTests.Dump(gm));
		// Past 40 cells the stage is still in play, since a timed goal ends only when the time
		// runs out.
		Assert.Equal(GameState.GS_PLAY, gm.gameState);
		float made = gm.statistics.lastScore;
		var again = gm.challengeTryAgain;
		// Waits up to 200 simulated seconds for the time to run out and the try-again panel to
		// show.
		Assert.True(Until(() => again.gameObject.activeSelf, 200), "no try-again\n" + Commands.Show("UI Root"));
		output.WriteLine(Commands.Show("UI Root/ChallengeTryAgain") + "score label: " + again.txt_Score.transform.parent.name + "/" + again.txt_Score.name);
		int score = (int)GameManager.instance.statistics.lastScore;
		// The score must not change between the last move and the end.
		Assert.Equal(made, score);
		Assert.Equal(StringHelper.toMonetaryString(score), again.txt_Score.text);
		// The server keeps the best score under key 1000 for this stage.
		Assert.Equal(score, u.challengeBest[1000]);
		Tap(again.btn_Exit.gameObject);
		Assert.True(Until(() => UnityHost.ActiveScene == "Challenge" && UnityEngine.Object.FindObjectOfType<ChallengeUI>() != null), "not back");
		// The screen is the server's after the stage: stage 1 played with its best, my rank row with the score.
		ui = UnityEngine.Object.FindObjectOfType<ChallengeUI>();
		output.WriteLine(Commands.Show("ChallengeUI"));
		var played = ui.stageRoot.Find("3/0");
		Assert.False(played.Find("inactive").gameObject.activeSelf);
		// The lit stage's tooltip and my rank row show the same formatted score as the try-again
		// panel.
		Assert.Equal(again.txt_Score.text, played.Find("active/Tooltip/Tooltip_body/Num_Label").GetComponent<BTLabel>().text);
		var mine = ui.transform.Find("OBJ_MyRank/MyRank/User_list00");
		Assert.False(mine.Find("NotYet").gameObject.activeSelf);
		Assert.Equal(again.txt_Score.text, mine.Find("Score/Num_Label").GetComponent<BTLabel>().text);
	}
}
