/*
 * Drives the lobby's mailbox and friend ranking end to end against the in-process GameServer. Each
 * test first gets a guest into the lobby through QuickLobby. It then taps UI objects and checks
 * both the on-screen labels and the server-side user record that QuickLobby returns. The small
 * helpers wrap the harness: Settle and Until pump real-time frames, Tap asserts visibility before
 * tapping and runs a frame, and Rows and Ranks read only the active table cells. The Facebook
 * tests set FB_TEST_USER_ID to a fresh id and log out both before and in finally, so the next test
 * starts unlinked.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The mailbox (PopupMailBoxList, GiftBoxItem) and friends (PopupFriendRank, FriendRankItem, linking Facebook) in the lobby.</summary>
public class MailFriendTests
{
	const string Bottom = "UI Root/UICam/Panel_UIBottom/OBJ_BTNs/";

	/// <summary>
	/// Steps real time in 0.1 s slices until s seconds have passed; the default of 1 s gives ten
	/// steps.
	/// </summary>
	static void Settle(float s = 1f) { for (float t = 0; t < s; t += 0.1f) UnityHost.RunRealtime(0.1f); }
	static bool Until(Func<bool> done, float s = 20f) => GameHarness.RunUntil(done, s);
	static T Open<T>() where T : Component => GameHarness.Open<T>();
	static string Text(UILabel l) => l.text;
	/// <summary>
	/// A hidden button fails here with its name in the message instead of being tapped silently;
	/// the frame after the tap lets the click handlers run.
	/// </summary>
	static void Tap(GameObject go) { Assert.True(go.activeInHierarchy, go.name + " not shown"); UICamera.Tap(go); UnityHost.Frame(); }
	/// <summary>
	/// Ok asserts that a PopupSystem is open, taps its OK button and settles for one second, while
	/// SystemText returns null when no system popup is open.
	/// </summary>
	static void Ok() { var p = Open<PopupSystem>(); Assert.NotNull(p); Tap(p.btn_SystemOK.gameObject); Settle(); }
	static string SystemText() => Open<PopupSystem>() is PopupSystem p ? Text(p.txt_SystemDesc) : null;

	/// <summary>
	/// Only active cells count as rows, so the row count can be compared with the server's mail
	/// count; Row throws when no mail has the given attach type.
	/// </summary>
	static GiftBoxItem[] Rows(PopupMailBoxList box) => box.obj_GiftTable.GetCellList().Where(c => c.activeSelf).Select(c => c.GetComponent<GiftBoxItem>()).ToArray();
	static GiftBoxItem Row(PopupMailBoxList box, ATTACH_TYPE t) => Rows(box).First(r => r.mailData.attachType == (int)t);

	/// <summary>
	/// Taps the bottom bar's gift box, waits up to 20 s for the popup, then settles half a second
	/// before reading it.
	/// </summary>
	static PopupMailBoxList OpenMailbox()
	{
		GameHarness.Tap(Bottom + "BTN_GiftBox");
		Assert.True(Until(() => Open<PopupMailBoxList>() != null), "no mailbox");
		Settle(0.5f);
		return Open<PopupMailBoxList>();
	}

	// A guest logged in as the title leaves one (PopupTitle's guest login), past the prologue, in the lobby: quicker than the title's run.
	static GameServer.User QuickLobby()
	{
		// Builds a fresh device holding the shop and mail prefabs, UI Root and PopupManager; the
		// master data is loaded only when it is not already marked loaded, so later tests reuse
		// it.
		GameHarness.NewDevice();
		Scenes.ShopPrefabs();
		Scenes.MailPrefabs();
		Scenes.Obj("UI Root");
		Scenes.Obj("PopupManager", "PopupManager");
		Scenes.Activate();
		Scenes.ShopTopBar(PopupManager.instance.panelUITop);
		if (!MasterData.instance.isLoaded) GameHarness.LoadMasterData();
		ToC_guestlogin res = null;
		// The login reply's user id, token, mid and HMAC key are stored before any further packet
		// is sent, because PastPrologue's prologend and the lobby's requests go out with them.
		NetworkManager.instance.sendPacket(new ToS_guestlogin { osType = PopupTitle.getOsCode(), region = "US", language = "EN" }, r => res = (ToC_guestlogin)r);
		Assert.True(Until(() => res != null), "guestlogin");
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		GlobalDataManager.UserData.mid = res.mid;
		NetworkManager.instance.hmac = Convert.FromBase64String(res.hmacKey);
		Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
		Singleton<UIManager>.instance.b_TitleLogin = true;
		PastPrologue();
		GameHarness.Load("Episode");
		// The lobby counts as reached only when InLobbyAgain holds and the mass messages are past,
		// with a 30 s limit; the returned record is the server's own user, so tests can read and
		// change server state directly.
		Assert.True(Until(() => InLobbyAgain() && GameHarness.PastMassMessages(), 30), "lobby");
		Settle(2f);
		return GameHarness.Server.Game.users.First(u => u.userId == res.userId);
	}

	/// <summary>
	/// Requires the Episode scene with 17 stage icons, no loading popup and the Friends button
	/// present; it is used both after QuickLobby and after the title's re-login.
	/// </summary>
	static bool InLobbyAgain() => UnityHost.ActiveScene == "Episode" && EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17
		&& GameHarness.Open<PopupLoading>() == null && GameHarness.Find(Bottom + "BTN_Friends") != null;

	// The first character, as the prologue gives it (a ranking row shows the player's character).
	static void PastPrologue()
	{
		ToC_Base got = null;
		// The prologue is ended by sending prologend directly, and the first tutorial step is then
		// marked noNeed.
		NetworkManager.instance.sendPacket(new ToS_prologend(), r => got = r);
		Assert.True(Until(() => got != null), "prologend");
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
	}

	static PopupFriendRank OpenRanking()
	{
		GameHarness.Tap(Bottom + "BTN_Friends");
		Assert.True(Until(() => Open<PopupFriendRank>() != null), "no friend ranking");
		Settle(0.5f);
		return Open<PopupFriendRank>();
	}

	/// <summary>
	/// Uses the same active-cell filter as Rows, applied to the ranking table.
	/// </summary>
	static FriendRankItem[] Ranks(PopupFriendRank p) => p.tb_FriendList.GetCellList().Where(c => c.activeSelf).Select(c => c.GetComponent<FriendRankItem>()).ToArray();

	[Fact]
	public void ClaimOneGiftThenAllEmptiesTheMailbox()
	{
		var u = QuickLobby();
		var top = PopupManager.instance.panelUITop;
		var box = OpenMailbox();
		// The table must show exactly the server's mail, and at least three rows so that claim-all
		// still has something to take after one claim.
		Assert.Equal(u.mail.Count, Rows(box).Length);
		Assert.True(Rows(box).Length >= 3);
		string ruby = Text(top.txt_Ruby);
		Tap(Row(box, ATTACH_TYPE.AT_RUBY).transform.Find("btn_Accept").gameObject);
		Assert.True(Until(() => Open<PopupSystem>() != null), "no claim popup");
		Assert.Equal("You received Rubies x10.", SystemText());
		// The ruby label is parsed before and after the claim; for example, "30" must become "40"
		// for a gift of ten.
		Assert.Equal(int.Parse(ruby) + 10, int.Parse(Text(top.txt_Ruby)));
		Ok();
		// After one claim, rows and server mail still agree, so the claimed mail has left both
		// lists.
		Assert.Equal(u.mail.Count, Rows(box).Length);

		Tap(box.btn_AllAccept);
		Assert.True(Until(() => Open<PopupSystem>() != null), "no claim-all popup");
		Ok();
		Assert.Empty(u.mail);
		Assert.Empty(Rows(box));
		// Claim-all empties the server's mail and the table, and the disabled claim-all button is
		// shown.
		Assert.True(box.btn_AllAcceptDis.activeSelf);
	}

	[Fact]
	public void GuestLinksFacebookFromTheRankingThenSendsAHeart()
	{
		// Appends the clock's ticks modulo 100000000000 to "1000", so each run uses a Facebook id
		// that no earlier run has linked.
		string fbId = "1000" + DateTime.UtcNow.Ticks % 100000000000;
		Environment.SetEnvironmentVariable("FB_TEST_USER_ID", fbId);
		Facebook.Unity.FB.LogOut();
		try
		{
			var u = QuickLobby();
			var rank = OpenRanking();
			Assert.True(rank.btn_FaceBookLogin.activeSelf);
			Tap(rank.btn_FaceBookLogin);
			// Linking from the ranking takes the player back to the Title scene.
			Assert.True(Until(() => UnityHost.ActiveScene == "Title", 20), "no return to the title");
			// The title on this device: the first run's language choice and terms, then the log-in with the saved Facebook id.
			Assert.True(Until(() =>
			{
				// Each pass taps whichever of the language popup, the terms or the intro skip is
				// showing, until the lobby appears or 60 s pass.
				if (Open<PopupSettingLang>() is PopupSettingLang lang) UICamera.Tap(lang.btn_Ok.gameObject);
				else if (Open<PopupTermsOfUse>() != null) UICamera.Tap(GameHarness.Find("btn_AgreeAll"));
				else if (GameHarness.Find("UI Root/Intro/Skip") is GameObject skip) UICamera.Tap(skip);
				return InLobbyAgain();
			}, 60), "no lobby after linking");
			Settle(2f);
			// The same server user now carries the Facebook id, the client keeps its user id, and
			// two friends come with the linked id.
			Assert.Equal(fbId, u.snsId);
			Assert.Equal(u.userId, GlobalDataManager.UserData.userID);
			Assert.Equal(2, u.friends.Count);

			rank = OpenRanking();
			var rows = Ranks(rank);
			// Expects the two friends first and the player's own row last.
			Assert.Equal(new[] { "Test Friend 2", "Test Friend 3", u.name }, rows.Select(r => Text(r.txt_Name)));
			var friend = rows[0];
			// Sending a heart and confirming it brings up the heart-message button, and tapping
			// that and confirming shows the cool-down.
			Tap(friend.btn_HeartSend);
			Ok();
			Assert.True(Until(() => friend.btn_HeartMessage.activeSelf), "no heart sent");
			Tap(friend.btn_HeartMessage);
			Ok();
			Assert.True(Until(() => friend.btn_heartCooltime.activeSelf), "no cool-down shown");
			Settle(2f);
			// The regex accepts 59m 56s through 59m 59s, which is just under an hour after the
			// roughly 2 s of settling, with slack for frame timing.
			Assert.Matches("^59m 5[6-9]s$", Text(friend.txt_SendCoolTime));
		}
		finally { Environment.SetEnvironmentVariable("FB_TEST_USER_ID", null); Facebook.Unity.FB.LogOut(); }
	}

	[Fact]
	public void MailboxRulesFullHeartsClaimAllFriendsRequestAndCharacterGift()
	{
		var u = QuickLobby();
		// Two mails are added on the server before the mailbox opens: a mailType 6 request from
		// Test Friend 2 and a character gift (attachType 6, C_SK01_001). Their ids are offset by
		// the user id, and both expire in an hour.
		u.mail.Add(new GameServer.Mail { id = 900000 + u.userId, mailType = 6, messageKey = "SCE_GIFTBOX_TL_06", userName = "Test Friend 2", snsId = "", expires = GameServer.Game.Now + 3600 });
		u.mail.Add(new GameServer.Mail { id = 910000 + u.userId, mailType = 1, attachType = 6, attachCode = "C_SK01_001", attachCount = 1, messageKey = "SCE_GIFTBOX_TL_13", message = "", expires = GameServer.Game.Now + 3600 });
		var box = OpenMailbox();
		// Seven rows: the two added mails plus the five the new guest already has.
		Assert.Equal(7, Rows(box).Length);
		var request = Rows(box).Single(r => r.mailData.mailType == 6);
		Assert.True(request.obj_MessageBox.activeSelf);
		Assert.False(request.obj_Heart.activeInHierarchy || request.obj_Ruby.activeInHierarchy || request.obj_Coin.activeInHierarchy);
		// The sender's name is cut to "Test Fri.." in the request's message.
		Assert.Equal("Test Fri.. asks for a heart.", Text(request.txt_Message));

		// A heart gift is refused while the hearts are full; nothing is sent.
		Assert.Equal(5, u.hearts);
		Tap(Row(box, ATTACH_TYPE.AT_HEART).transform.Find("btn_Accept").gameObject);
		Assert.Equal("Your hearts are full.", SystemText());
		Ok();
		// With hearts at 5 the heart gift is refused, and all seven mails stay on the server.
		Assert.Equal(7, u.mail.Count);

		// Claim-all takes every gift but the request and the character; the request's countdown then runs at one second per second.
		Tap(box.btn_AllAccept);
		Assert.True(Until(() => Open<PopupSystem>() != null), "no claim-all popup");
		Ok();
		// Only the request and the character gift survive claim-all.
		Assert.Equal(2, Rows(box).Length);
		request = Rows(box).Single(r => r.mailData.mailType == 6);
		int before = request.remainTime;
		Settle(3f);
		// Over 3 s of settling the countdown must fall by 2 to 4 seconds; the range allows for
		// frame stepping.
		Assert.InRange(before - request.remainTime, 2, 4);

		// Accepting the request sends a heart back; the character comes in the gacha popup and the mailbox closes.
		Tap(request.transform.Find("btn_Accept").gameObject);
		Assert.Equal("Send a heart?", SystemText());
		Ok();
		// After OK the request row disappears, leaving only the character gift.
		Assert.True(Until(() => Rows(box).Length == 1), "request still listed");
		Tap(Rows(box).Single().transform.Find("btn_Accept").gameObject);
		Assert.True(Until(() => Open<PopupGacha>() != null), "no gacha popup");
		Assert.True(u.chars.ContainsKey("C_SK01_001"));
		// Claiming the character opens the gacha popup, adds the character on the server, closes
		// the mailbox and empties the mail.
		Assert.Null(Open<PopupMailBoxList>());
		Assert.Empty(u.mail);
	}

	[Fact]
	public void GuestSwitchesToItsFacebookAccountFromTheBottomBar()
	{
		string fbId = "2000" + DateTime.UtcNow.Ticks % 100000000000;
		Environment.SetEnvironmentVariable("FB_TEST_USER_ID", fbId);
		Facebook.Unity.FB.LogOut();
		try
		{
			var guest = QuickLobby();
			// The server already has a user with this Facebook id, with ids offset from the
			// guest's, so the bottom bar's Facebook button logs into that account instead of
			// linking the guest.
			var fb = new GameServer.User { userId = 800000 + guest.userId, gameId = 900000 + guest.userId, mid = "fb" + fbId, snsId = fbId, userType = 2, name = "Test User", maxStage = 9, hearts = 5, heartAt = GameServer.Game.Now };
			GameHarness.Server.Game.users.Add(fb);
			// A friend at stage 3 of the episode the map shows.
			var pal = new GameServer.User { userId = 810000 + guest.userId, snsId = "5" + fbId, userType = 2, name = "Pal", maxEpisode = 1, maxStage = 3, curChar = "C_RJ01_001" };
			GameHarness.Server.Game.users.Add(pal);
			// Pal and the Facebook account list each other as friends, so the episode map shows
			// Pal.
			fb.friends.Add(pal.userId); pal.friends.Add(fb.userId);
			GameHarness.Tap(Bottom + "BTN_Facebook");
			// Waits until the client's user id is the Facebook record's id and the lobby is back,
			// up to 30 s.
			Assert.True(Until(() => GlobalDataManager.UserData.userID == fb.userId && InLobbyAgain(), 30), "not in the lobby as the Facebook account");
			// The "UserSnsID" preference holds the Facebook id AES-encrypted with Const.pk, and
			// the guest record stays unlinked.
			Assert.Equal(fbId, AES.AESDecrypt256(PlayerPrefs.GetString("UserSnsID"), Const.pk));
			Assert.Null(guest.snsId);
			// The client reports a max stage of 8 for this account, whose server maxStage is 9.
			Assert.Equal(8, GlobalDataManager.UserData.userMaxStage);
			Settle(2f);
			// Exactly one FriendProfile sits on the episode panel; it has index 2, and its first
			// profile shows the friend frame.
			var node = GameHarness.Find("Panel_Episode/obj_FriendProfile").GetComponentsInChildren<FriendProfile>().Single();
			Assert.Equal(2, node.index);
			Assert.True(node.list_Profile[0].obj_FrameFriend.activeSelf);
		}
		finally { Environment.SetEnvironmentVariable("FB_TEST_USER_ID", null); Facebook.Unity.FB.LogOut(); }
	}

	[Fact]
	public void LinkingAnAccountTheServerKnowsAsksWhichProgressToKeep()
	{
		string fbId = "3000" + DateTime.UtcNow.Ticks % 100000000000;
		Environment.SetEnvironmentVariable("FB_TEST_USER_ID", fbId);
		Facebook.Unity.FB.LogOut();
		try
		{
			var guest = QuickLobby();
			// Because the server already knows this Facebook id, linking opens PopupUserAccount
			// instead of linking straight away.
			var fb = new GameServer.User { userId = 700000 + guest.userId, gameId = 900000 + guest.userId, mid = "fb" + fbId, snsId = fbId, userType = 2, name = "Test User", maxEpisode = 1, maxStage = 9, hearts = 5, heartAt = GameServer.Game.Now };
			GameHarness.Server.Game.users.Add(fb);
			Tap(OpenRanking().btn_FaceBookLogin);
			Assert.True(Until(() => Open<PopupUserAccount>() != null), "no account choice");
			var acc = Open<PopupUserAccount>();
			Assert.Equal("Stage 9", Text(acc.txt_befStage));
			// Selecting the existing account's option must show its selection effect before OK.
			Tap(acc.obj_befBgNormal);
			Assert.True(acc.obj_befSelectEffect.activeSelf);
			Tap(acc.transform.Find("btn_OK").gameObject);
			Assert.True(Until(() => UnityHost.ActiveScene == "Title", 20), "no return to the title");
			// After returning to Title, the Facebook account has two friends, the guest is still
			// unlinked, and the preference holds the encrypted id.
			Assert.Equal(2, fb.friends.Count);
			Assert.Null(guest.snsId);
			Assert.Equal(fbId, AES.AESDecrypt256(PlayerPrefs.GetString("UserSnsID"), Const.pk));
		}
		finally { Environment.SetEnvironmentVariable("FB_TEST_USER_ID", null); Facebook.Unity.FB.LogOut(); }
	}
}
