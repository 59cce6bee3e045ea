using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>The Character scene: the character list, choosing the active character, the detail popup and the coin limit break, the set collections and their rewards.</summary>
public class CharacterTests
{
	readonly ITestOutputHelper output;
	public CharacterTests(ITestOutputHelper output) { this.output = output; }

	const string Panel = "UI Root/UICam/Panel_CharacterList";
	static PanelCharacterList List => CharacterSceneManager.characterList;

	// A guest on a new device (logged in as the title does), given characters and coins by seed, then the Character scene
	// started straight: the panel logs in again with the saved key and asks for its characters.
	static GameServer.User OpenCharacters(Action<GameServer.User> seed)
	{
		GameHarness.NewDevice();
		ToC_guestlogin res = null;
		NetworkManager.instance.sendPacket(new ToS_guestlogin { mid = "", osType = 3, region = "KR", language = "EN" }, r => res = (ToC_guestlogin)r);
		Assert.True(Until(() => res != null), "guest login");
		PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(res.mid, Const.pk));
		PlayerPrefs.SetInt("t3char", 1);   // the first-visit tutorial seen (its pages are art the stand-in can't list)
		var u = GameHarness.Server.Game.users.First(x => x.userId == res.userId);
		seed(u);
		GlobalDataManager.UserData.userCharCode = u.curChar;
		GameHarness.Load("Character");
		Assert.True(Until(() => List != null && List.list_Buddy.Count == u.chars.Count && Find(Panel + "/tb_Buddy/CHA_Item_1") != null, 60), "character list");
		UnityHost.Run(1f);
		return u;
	}

	static void Give(GameServer.User u, params string[] codes)
	{
		foreach (string c in codes)
			u.chars[c] = new GameServer.Buddy { code = c, tier = 1, acqTime = GameServer.Game.Now, newFlag = 0 };
		u.curChar ??= codes[0];
	}

	// Frames paced to the real clock until done: the game's packet timeout counts simulated time, the server answers in real time.
	static bool Until(Func<bool> done, float seconds = 30f)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			UnityHost.RunRealtime(0.05f);
		}
		return true;
	}

	static GameObject Find(string path) => GameHarness.Find(path);
	static void Tap(string path) { GameHarness.Tap(path); Settle(); }
	static void Settle(float s = 1f) => UnityHost.RunRealtime(s);
	static string Text(BTLabel l) => l.GetComponent<UILabel>().text;

	class Spy : MonoBehaviour { void OnDestroy() { System.Console.WriteLine("SPY " + UnityHost.ActiveScene + " " + SceneManager.instance.b_SceneLoading + " " + Time.time + " " + Commands.Show("")); } }
	static int IndexOf(string code) => List.list_TargetBuddy.FindIndex(c => c.charcode == code);
	static CharacterItem Cell(string code) => Find(Panel + "/tb_Buddy/CHA_Item_" + (IndexOf(code) + 1)).GetComponent<CharacterItem>();
	static PopupSystem Dialog => PopupManager.instance.FindOpenPopup<PopupSystem>();
	static void Ok() { Assert.NotNull(Dialog); Tap("btn_SystemOK"); }

	[Fact]
	public void Probe()
	{
		var w = System.Diagnostics.Stopwatch.StartNew();
		GameHarness.StartToLobby();
		output.WriteLine("lobby after " + w.Elapsed.TotalSeconds + " char=" + GlobalDataManager.UserData.userCharCode + " b_TitleLogin=" + UIManager.instance.b_TitleLogin);
		UnityHost.RunRealtime(3f);
		output.WriteLine(Commands.Show(""));
	}

	[Fact]
	public void ListShowsOwnedAndLockedCharactersAndChoosesTheActiveOne()
	{
		var u = OpenCharacters(x => Give(x, "C_CH01_001", "C_SK01_001"));
		int active = List.list_TargetBuddy.Count(c => c.active == 1);
		Assert.Equal(MasterData.instance.GetCharInfoDataList().Count(c => c.active == 1), active);
		// Owned first (latest), then the locked ones; the one in use is marked.
		Assert.True(IndexOf("C_CH01_001") < 2 && IndexOf("C_SK01_001") < 2);
		Assert.Equal("btn_character_box", Cell("C_SK01_001").img_Bg.spriteName);
		Assert.Equal("btn_character_box_disable", Cell("C_RJ01_001").img_Bg.spriteName);
		Assert.Equal(GoodsBadgeType.INUSE, Cell("C_CH01_001").obj_BadgeEvent.type);
		Assert.Contains("C_CH01_001", List.spine_MyCha.name);

		// Choose another: tap its cell, "use" on the card, confirm; the server keeps it and the panel shows it.
		Tap(Panel + "/tb_Buddy/" + Cell("C_SK01_001").name);
		Assert.True(List.obj_BuddySelectItem.obj_SelectOwn.activeSelf);
		Tap(Panel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUse");
		Assert.Equal(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, Dialog.type);
		var dlg = Dialog.gameObject; dlg.AddComponent<Spy>();
		GameHarness.Tap("btn_SystemOK");
		for (int i = 0; i < 40; i++) { UnityHost.Frame(); if (dlg == null) { System.Console.WriteLine("DESTROYED at frame " + i + "\n" + Commands.Show("PopupManager")); break; } }
		Settle();
		Assert.True(Until(() => u.curChar == "C_SK01_001" && Dialog != null && Dialog.type == SYSTEMPOPUP_TYPE.EQUIP_CHARACTER), "in use");
		Ok();
		Assert.Equal("C_SK01_001", GlobalDataManager.UserData.userCharCode);
		Assert.Equal("C_SK01_001", PlayerPrefs.GetString("UserCharCode"));
		Assert.Contains("C_SK01_001", List.spine_MyCha.name);
		Assert.Equal(GoodsBadgeType.INUSE, Cell("C_SK01_001").obj_BadgeEvent.type);
		Assert.Equal(GoodsBadgeType.NONE, Cell("C_CH01_001").obj_BadgeEvent.type);

		// Back to the lobby, which shows the chosen character.
		Tap(Panel + "/btn_Back");
		Assert.True(Until(() => Find("UI Root/UICam/Panel_Episode/obj_MyCha/C_SK01_001(Clone)") != null, 60), "lobby");
	}
}
