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
		Assert.True(GameHarness.RunUntil(() => res != null), "guest login");
		PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(res.mid, Const.pk));
		var u = GameHarness.Server.Game.users.First(x => x.userId == res.userId);
		seed(u);
		GlobalDataManager.UserData.userCharCode = u.curChar;
		GameHarness.Load("Character");
		Assert.True(GameHarness.RunUntil(() => List != null && List.list_Buddy.Count == u.chars.Count && Find(Panel + "/tb_Buddy/CHA_Item_1") != null, 60), "character list");
		UnityHost.Run(1f);
		return u;
	}

	static void Give(GameServer.User u, params string[] codes)
	{
		foreach (string c in codes)
			u.chars[c] = new GameServer.Buddy { code = c, tier = 1, acqTime = GameServer.Game.Now, newFlag = 0 };
		u.curChar ??= codes[0];
	}

	static GameObject Find(string path) => GameHarness.Find(path);
	static void Tap(string path) { GameHarness.Tap(path); Settle(); }
	static void Settle(float s = 1f) { UnityHost.Run(s); GameHarness.RunUntil(() => true); }
	static string Text(BTLabel l) => l.GetComponent<UILabel>().text;

	[Fact]
	public void ListShowsOwnedAndLockedCharactersAndChoosesTheActiveOne()
	{
		var u = OpenCharacters(x => Give(x, "C_CH01_001", "C_SK01_001"));
		output.WriteLine(Commands.Show(Panel));
	}
}
