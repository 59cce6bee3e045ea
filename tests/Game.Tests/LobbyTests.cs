using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The lobby (Episode scene): entering it, the prologue, quests, the shortcut map, opening the next episode.</summary>
public class LobbyTests
{
	readonly ITestOutputHelper output;
	public LobbyTests(ITestOutputHelper output) { this.output = output; }

	const string Cam = "UI Root/UICam/";

	/// <summary>Frames until done() or the limit (real seconds).</summary>
	static bool Until(Func<bool> done, float seconds = 30f) => GameHarness.Until(done, seconds);
	static T Send<T>(ToS_Base packet) where T : ToC_Base => GameHarness.Send<T>(packet);

	/// <summary>A new device as the Title scene leaves it: master data loaded, a guest logged in (PopupTitle.RequestGuestLogin).</summary>
	static GameServer.User NewGuest()
	{
		GameHarness.NewDevice();
		// The Title scene holds PopupManager ready-made; the loader reaches it.
		Scenes.Obj("UI Root");
		Scenes.Obj("PopupManager", "PopupManager");
		Scenes.Activate();
		if (!MasterData.instance.isLoaded) GameHarness.LoadMasterData();
		var res = Send<ToC_guestlogin>(new ToS_guestlogin { osType = PopupTitle.getOsCode(), region = "US", language = "EN" });
		TutorialManager.type1Step = (TutorialManager.Type1Step)(res.prologFlag == 0 ? 0 : -1);
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		GlobalDataManager.UserData.mid = res.mid;
		GlobalDataManager.UserData.gameId = res.gameId;
		NetworkManager.instance.hmac = Convert.FromBase64String(res.hmacKey);
		Singleton<UIManager>.instance.b_TitleLogin = true;
		return GameHarness.Server.Game.users.First(u => u.userId == res.userId);
	}

	/// <summary>A guest past the prologue (ToS_prologend gave the first character).</summary>
	static GameServer.User Player()
	{
		var u = NewGuest();
		Send<ToC_prologend>(new ToS_prologend());
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		return u;
	}

	/// <summary>Loads the Episode scene and waits until the lounge is drawn and the entry popups are done.</summary>
	static PanelEpisode Lobby()
	{
		GameHarness.Load("Episode");
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17, 30), "lounge");
		Assert.True(Until(GameHarness.PastMassMessages), "mass message");
		UnityHost.Run(2f);
		return EpisodeManager.episode;
	}

	static void Clear(GameServer.User u, int lastStage, int star = 3)
	{
		for (int s = 1; s <= lastStage; s++) u.stages[s] = new[] { 1000, star };
		u.maxStage = lastStage + 1;
	}

	static void TapGo(GameObject go)
	{
		Assert.True(go != null && go.activeInHierarchy, "not active: " + (go == null ? "null" : go.name));
		UICamera.Tap(go);
		UnityHost.Run(0.1f);
	}

	// The open popup of type T (FindPopup looks it up by type; FindOpenPopup would ask every open blank popup for a T).
	static T Open<T>() where T : Component
	{
		var p = PopupManager.instance.FindPopup<T>();
		return p != null && p.gameObject.activeSelf ? p : null;
	}

	[Fact]
	public void AfterTheTitleTheLobbyShowsTheUserAndTheFirstEpisode()
	{
		GameHarness.StartToLobby();
		Assert.Equal(new[] { "Welcome, and thank you for playing!" }, GameHarness.MassMessagesRead);   // the server's mass message
		Assert.True(Until(() => EpisodeManager.episode.list_StageIcon.Count == 17));
		UnityHost.Run(2f);
		var u = GameHarness.Server.Game.users.First(x => x.userId == GlobalDataManager.UserData.userID);
		output.WriteLine(Commands.Show(""));
		var top = PopupManager.instance.panelUITop;
		Assert.True(top.gameObject.activeSelf);
		Assert.Equal(StringHelper.toMonetaryString(u.Coin), top.txt_Coin.text);
		Assert.Equal(u.Ruby.ToString(), top.txt_Ruby.text);
		Assert.Equal("5", top.txt_Heart.text);
		var icons = EpisodeManager.episode.list_StageIcon.OrderBy(i => i.index).ToList();
		Assert.Equal(Enumerable.Range(0, 17), icons.Select(i => i.index));
		Assert.True(icons[0].img_BG_On.activeSelf);
		Assert.True(icons.Skip(1).All(i => i.img_BG_Off.activeSelf && i.txt_StageNum.text == (i.index + 1).ToString()));
		Assert.Equal("stage_finale_clear", icons[16].img_BG_Off.GetComponent<UISprite>().spriteName);
		// Each badge its own caption: the welcome mail's NEW, the gacha's EVENT.
		Assert.Equal(MasterData.instance.getString("SHOP_NEW"), EpisodeManager.uiBottom.obj_MailBoxNew.txt_Badge.text);
		Assert.Equal(MasterData.instance.getString("SHOP_EVENT"), EpisodeManager.uiBottom.obj_GachaNew.txt_Badge.text);
		Assert.NotNull(Open<PrologueUI>());     // a new user: the prologue's first page

		GameHarness.StartToLobby(UnityHost.DataPath);
		Assert.Empty(GameHarness.MassMessagesRead);   // once only
	}

	[Fact]
	public void ThePlayersStarsAndCurrenciesShowInTheLobby()
	{
		var u = Player();
		u.freeCoin = 1234; u.freeRuby = 56; u.hearts = 7;
		Clear(u, 2);
		Lobby();
		var top = PopupManager.instance.panelUITop;
		Assert.Equal("1,234", top.txt_Coin.text);
		Assert.Equal("56", top.txt_Ruby.text);
		Assert.Equal("7", top.txt_Heart.text);    // more hearts than the cap show as they are
		// A refill already due when the bar is shown again is added at once, and each later one once.
		var d = GlobalDataManager.UserData;
		d.userHeart = 3; d.userHeartCoolTime = 5; d.packetUpdTime = GOHelper.GetUnixTimeAtNow() - 10;
		top.SetTopUI();
		Assert.Equal(4, d.userHeart);
		UnityHost.Run(0.5f);
		top.SetTopUI();
		UnityHost.Run(0.7f);
		d.packetUpdTime -= 1900;
		UnityHost.Run(4f);
		Assert.Equal(5, d.userHeart);
		var icons = EpisodeManager.episode.list_StageIcon.OrderBy(i => i.index).ToList();
		Assert.Equal(3, icons[0].list_Star.Count(x => x.gameObject.activeSelf));
		Assert.True(icons[1].img_BG_AlreadyOn.activeSelf);
		Assert.True(icons[2].img_BG_On.activeSelf);
		Assert.Equal(2, GlobalDataManager.UserData.userMaxStage);
		Assert.Null(Open<PrologueUI>());
	}

	[Fact]
	public void QuestsListAndACompletedOneIsClaimed()
	{
		var u = Player();
		Clear(u, 5);                            // quest 101: clear stage 5 (3 rubies)
		int rubies = u.Ruby;
		Lobby();
		Assert.True(EpisodeManager.uiLeft.obj_QuestNew.gameObject.activeInHierarchy);
		TapGo(GameObject.Find(Cam + "Panel_UILeft/questBtn"));
		Assert.True(Until(() => Open<PopupQuestList>() != null));
		var list = Open<PopupQuestList>();
		var rows = list.grid.GetComponentsInChildren<QuestItem>().ToList();
		Assert.Equal(new[] { 101, 102, 103 }, rows.Select(r => r.questData.questId));
		Assert.Equal(new[] { 1, 0, 0 }, rows.Select(r => r.questData.completeFlag));
		TapGo(rows[0].receiveBtn.gameObject);
		Assert.True(Until(() => rows[0].questData.completeFlag == 3));
		Assert.True(Until(() => GlobalDataManager.UserData.userRuby == rubies + 3, 10));
		Assert.Equal(rubies + 3, u.Ruby);
		Assert.Equal("1 / 3", list.txt_questProgress.text);
		UnityHost.Run(2f);
		Assert.Equal(PopupManager.instance.panelUITop.txt_Ruby.text, (rubies + 3).ToString());
		TapGo(list.transform.Find("btn_Close").gameObject);
		Assert.True(Until(() => Open<PopupQuestList>() == null));
	}

	[Fact]
	public void ShortcutMapShowsEachEpisodeAndMovesTheMap()
	{
		var u = Player();
		Clear(u, 3);
		Lobby();
		TapGo(GameObject.Find(Cam + "Panel_ShortCut/btn_ShortCut"));
		Assert.True(Until(() => Singleton<UIManager>.instance.list_EpisodeData.Count > 0));
		UnityHost.Run(1f);
		var cards = EpisodeManager.shortcut.tb_ShortCut.GetCellList().Where(c => c.activeSelf).Select(c => c.GetComponent<ShortCutItem>()).ToList();
		output.WriteLine(Commands.Show(Cam + "Panel_ShortCut"));
		Assert.Equal(Singleton<UIManager>.instance.list_EpisodeData.Count + 1, cards.Count);
		Assert.Equal("9", cards[0].txt_CurrentCurrStar.text);
		Assert.True(cards[0].obj_Current.activeSelf);
		Assert.True(cards[1].obj_Disable.activeSelf);
		Assert.True(cards[cards.Count - 1].obj_CommingSoon.activeSelf);
		TapGo(cards[1].gameObject);
		Assert.True(Until(() => EpisodeManager.episode.list_StageIcon.Count == 17 && EpisodeManager.episode.list_StageIcon.Min(i => i.index) == 17, 20));
		Assert.Equal(1, GlobalDataManager.UserData.userCurEpisode);
	}

	[Fact]
	public void WithTheLastStageClearedTheNextEpisodeOpens()
	{
		var u = Player();
		Clear(u, 16);
		u.maxStage = 17;
		u.stages[17] = new[] { 1000, 1 };
		Lobby();
		Assert.True(EpisodeManager.episode.obj_EpisodeLock.obj_WormHoleOn.activeSelf);
		TapGo(GameObject.Find(Cam + "Panel_Episode/obj_EpisodeLock"));
		Assert.True(Until(() => u.maxEpisode == 2));
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17 && EpisodeManager.episode.list_StageIcon.Min(i => i.index) == 17, 30));
		Assert.Equal(1, GlobalDataManager.UserData.userMaxEpisode);
		Assert.Equal(17, GlobalDataManager.UserData.userMaxStage);
	}

	static void PageThrough(PrologueUI p, Func<bool> until)
	{
		for (int i = 0; i < 20 && !until(); i++)
		{
			TapGo(p.bgBtn.gameObject);
			UnityHost.Run(0.5f);
		}
		Assert.True(until(), "prologue pages");
	}

	[Fact]
	public void PrologueRunsForANewUserEndsWithACharacterAndNeverComesAgain()
	{
		var u = NewGuest();
		Scenes.ShopPrefabs();                               // PopupGacha, as the lobby's gacha button finds it
		UnityHost.RegisterScene("Ingame", () => { });       // the tutorial stage Episode0 itself is not played here
		Lobby();
		var pro = Open<PrologueUI>();
		Assert.NotNull(pro);
		Assert.True(pro.transform.Find("Type0").gameObject.activeSelf);
		PageThrough(pro, () => TutorialManager.type1Step != TutorialManager.Type1Step.stageFirst);
		Assert.Equal(TutorialManager.Type1Step.ingameBlockFocusFirst, TutorialManager.type1Step);
		Assert.Equal("Episode0", GlobalDataManager.episodeFilename);
		Assert.True(Until(() => UnityHost.ActiveScene == "Ingame"));
		PopupManager.instance.initPopupManager();          // as GameManager.BeforeStart does

		// The stage's last page (GameManager makes it from the same prefab): the gift, whose OK sends ToS_prologend.
		TutorialManager.type1Step = TutorialManager.Type1Step.ingameGift;
		var gift = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/PrologueUI")).GetComponent<PrologueUI>();
		gift.initialize();
		gift.setTarget((int)TutorialManager.type1Step);
		TapGo(gift.okayBtn.gameObject);
		Assert.True(Until(() => Open<PopupGacha>() != null));
		Assert.Equal(1, u.prologFlag);
		Assert.NotNull(u.curChar);
		var gacha = Open<PopupGacha>();
		Assert.True(Until(() => gacha.aniType == GachaAnimationType.END, 20));
		Assert.Equal(MasterData.instance.getString(u.curChar), gacha.txt_ResultName.text);
		TapGo(gacha.obj_BtnGiftBox);
		Assert.True(Until(() => UnityHost.ActiveScene == "Episode" && EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17));

		// Back in the lobby, the last pages; then the lobby as usual.
		Assert.True(Until(() => Open<PrologueUI>() != null));
		pro = Open<PrologueUI>();
		Assert.True(pro.transform.Find("Type11").gameObject.activeSelf);
		PageThrough(pro, () => TutorialManager.type1Step == TutorialManager.Type1Step.noNeed);
		Assert.True(Until(() => PopupManager.instance.panelUITop.gameObject.activeSelf));
		Assert.Equal(u.curChar, GlobalDataManager.UserData.userCharCode);

		// The next start: the server says the prologue is done.
		var again = Send<ToC_guestlogin>(new ToS_guestlogin { mid = u.mid, osType = PopupTitle.getOsCode(), region = "US", language = "EN" });
		Assert.Equal(u.userId, again.userId);
		Assert.Equal(1, again.prologFlag);
	}

	[Fact]
	public void AtStage18TheReviewPromptFollowsTheNoticesOnce()
	{
		var u = Player();
		Clear(u, 18);                           // userMaxStage 18 (0-based), in episode 2
		u.maxEpisode = 2;
		// A device whose short dates are not written with slashes.
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
		Lobby();
		// The day's notices come first: the one the server marks opens alone on its detail, then the list of banners.
		var notice = Open<PopupNotice>();
		Assert.NotNull(notice);
		Assert.True(notice.obj_NoticeDetail.activeSelf && !notice.btn_Back.gameObject.activeSelf && !notice.obj_TableView.gameObject.activeInHierarchy);
		TapGo(notice.transform.Find("btn_Close").gameObject);
		Assert.True(Until(() => Open<PopupNotice>() != null && Open<PopupNotice>().obj_NoticeList.activeSelf));
		notice = Open<PopupNotice>();
		Assert.False(notice.txt_Timer.gameObject.activeInHierarchy);
		var rows = notice.obj_TableView.GetCellList().Where(c => c.activeSelf).ToList();
		Assert.Equal(2, rows.Count);
		TapGo(rows[1]);                         // a banner opens its detail
		Assert.True(notice.obj_NoticeDetail.activeSelf && !notice.obj_NoticeList.activeSelf);
		Assert.Null(Open<PopupReview>());
		TapGo(notice.transform.Find("btn_Close").gameObject);
		Assert.True(Until(() => Open<PopupReview>() != null));
		Assert.Equal(1, PlayerPrefs.GetInt("Review18", 0));
		TapGo(Open<PopupReview>().transform.Find("btn_NotNow").gameObject);
		Assert.True(Until(() => Open<PopupReview>() == null));
		Assert.Equal(0, PlayerPrefs.GetInt("ReviewComplete", 0));

		// Back in the lobby later: neither the notices nor the prompt.
		GameHarness.Load("Episode");
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17));
		UnityHost.Run(2f);
		Assert.Null(Open<PopupNotice>());
		Assert.Null(Open<PopupReview>());
		// The next start the same day: the banners were seen today, so only the notice list opens, and closing it goes on to the friend ranking.
		Singleton<UIManager>.instance.b_FirstNoticePopup = true;
		Singleton<UIManager>.instance.showFriendPopup = true;
		GameHarness.Load("Episode");
		Assert.True(Until(() => Open<PopupNotice>() != null && Open<PopupNotice>().obj_NoticeList.activeSelf));
		TapGo(Open<PopupNotice>().transform.Find("btn_Close").gameObject);
		Assert.True(Until(() => Open<PopupFriendRank>() != null));
		} finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void TheServerRefusesAnEpisodeBeforeItsFinaleAndAQuestNotDone()
	{
		var u = Player();
		Clear(u, 16);                           // the finale (17) is open but has no star
		Lobby();
		bool answered = false;
		NetworkManager.instance.sendPacket(new ToS_episodeopen(), r => answered = true);
		NetworkManager.instance.sendPacket(new ToS_episodequestreward { questId = 103 }, r => answered = true);
		Assert.True(Until(() => Open<PopupSystem>() != null));
		UnityHost.Run(1f);
		Assert.False(answered);
		Assert.Equal(1, u.maxEpisode);
		Assert.Empty(u.questsDone);
	}
}
