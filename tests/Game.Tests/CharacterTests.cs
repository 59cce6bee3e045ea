/*
 * Drives the Character scene through taps on its UI. Each test seeds the fake server's user,
 * reloads the lobby and opens the list. Helpers pump frames with short real sleeps, because the
 * server answers on another thread. Panel paths and the 1-based CHA_Item_ cell names tie the tests
 * to the scene's object names. Results are checked both in the client's list and labels and in the
 * server's record, such as breakCount and Coin.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Character scene: the character list, choosing the active character, the detail popup and the coin limit break, the sets and their rewards.</summary>
public class CharacterTests
{
	/// <summary>
	/// Root path of the character list panel. Every cell, tab and button path below starts from it.
	/// </summary>
	const string Panel = "UI Root/UICam/Panel_CharacterList";
	static PanelCharacterList List => CharacterSceneManager.characterList;
	/// <summary>
	/// Finds the server's record for the signed-in client by userId. It throws if the user is not
	/// there.
	/// </summary>
	static GameServer.User User => GameHarness.Server.Game.users.First(x => x.userId == GlobalDataManager.UserData.userID);

	// A player whose server state seed sets (characters, coins, sets; the prologue done), coming back to the lobby, who opens
	// the characters from the bottom bar.
	static GameServer.User OpenCharacters(Action<GameServer.User> seed)
	{
		GameHarness.StartToLobby();
		var u = User;
		seed(u);
		u.prologFlag = 1;
		// Reloading the Episode scene makes the client read the seeded record.
		SceneManager.instance.ChangeScene("Episode");
		// Waits until the client has the server's current character and the bottom bar is built.
		Assert.True(Until(() => GlobalDataManager.UserData.userCharCode == u.curChar && Find("UI Root/UICam/Panel_UIBottom/OBJ_BTNs/BTN_Character") != null), "lobby");
		PlayerPrefs.SetInt("t3char", 1);   // first-visit tutorial seen: its pages are art that Resources.LoadAll can't list here
		GameHarness.Tap("UI Root/UICam/Panel_UIBottom/OBJ_BTNs/BTN_Character");
		// The list must hold exactly as many owned buddies as the server record, and its first
		// cell must exist. This wait allows up to 60 seconds.
		Assert.True(Until(() => List != null && List.list_Buddy.Count == u.chars.Count && Find(Panel + "/tb_Buddy/CHA_Item_1") != null, 60), "character list");
		Settle();
		return u;
	}

	/// <summary>
	/// Replaces or adds a tier-1 buddy, acquired now and not marked new, for each code. curChar
	/// takes the first code only if it is still null; with no codes and a null curChar, codes[0]
	/// throws.
	/// </summary>
	static void Give(GameServer.User u, params string[] codes)
	{
		foreach (string c in codes)
			u.chars[c] = new GameServer.Buddy { code = c, tier = 1, acqTime = GameServer.Game.Now, newFlag = 0 };
		u.curChar ??= codes[0];
	}

	// Frames until done, a little real time between them for the server's replies (packet timeouts count simulated time).
	static bool Until(Func<bool> done, float seconds = 30f)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			// The limit is wall-clock seconds, not simulated time.
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			UnityHost.Run(0.1f);
			System.Threading.Thread.Sleep(5);
		}
		return true;
	}

	static GameObject Find(string path) => GameHarness.Find(path);
	static void Tap(string path) { GameHarness.Tap(path); Settle(); }
	/// <summary>
	/// Runs about s / 0.1 frames of 0.1 s each, with 5 ms real sleeps between them. Float steps can
	/// add or drop one frame.
	/// </summary>
	static void Settle(float s = 1f) { for (float t = 0; t < s; t += 0.1f) { UnityHost.Run(0.1f); System.Threading.Thread.Sleep(5); } }
	static string Text(BTLabel l) => l.GetComponent<UILabel>().text;
	/// <summary>
	/// Gives -1 for a code that is not listed, and then Cell looks for CHA_Item_0, which does not
	/// exist.
	/// </summary>
	static int IndexOf(string code) => List.list_TargetBuddy.FindIndex(c => c.charcode == code);
	static CharacterItem Cell(string code) => Find(Panel + "/tb_Buddy/CHA_Item_" + (IndexOf(code) + 1)).GetComponent<CharacterItem>();
	static PopupSystem Dialog => GameHarness.Open<PopupSystem>();
	static void Ok() { Assert.NotNull(Dialog); Tap("btn_SystemOK"); }
	/// <summary>
	/// Sums the tier-1 experience for each level index below getMaxLv(1, 0). That is the experience
	/// that puts a character at the cap, shown as Lv.30 / 30.
	/// </summary>
	static int CapExp() => Enumerable.Range(0, MasterData.instance.getMaxLv(1, 0)).Sum(i => MasterData.instance.getTierExpByData(MasterData.instance.charExpData[i], 1));

	[Fact]
	public void ListShowsOwnedAndLockedCharactersAndChoosesTheActiveOne()
	{
		// Moving C_CH01_001's acquisition 100 seconds earlier makes C_SK01_001 the latest, so it
		// comes first. 500 experience shows as Lv.3.
		var u = OpenCharacters(x => { Give(x, "C_CH01_001", "C_SK01_001"); x.chars["C_CH01_001"].acqTime -= 100; x.chars["C_CH01_001"].exp = 500; });
		// The list holds every active character in the master data, owned or not.
		Assert.Equal(MasterData.instance.GetCharInfoDataList().Count(c => c.active == 1), List.list_TargetBuddy.Count);
		// Latest first among the owned, then the locked ones; the one in use is marked.
		Assert.Equal(new[] { 0, 1 }, new[] { IndexOf("C_SK01_001"), IndexOf("C_CH01_001") });
		Assert.Equal("btn_character_box", Cell("C_SK01_001").img_Bg.spriteName);
		Assert.Equal("btn_character_box_disable", Cell("C_RJ01_001").img_Bg.spriteName);
		Assert.False(Cell("C_RJ01_001").img_Frame.gameObject.activeInHierarchy);
		Assert.Equal(GoodsBadgeType.INUSE, Cell("C_CH01_001").obj_BadgeEvent.type);
		Assert.Contains("C_CH01_001", List.spine_MyCha.name);
		Assert.Equal("Lv.3", Text(List.txt_Lv));
		// Sorted by level, and only the owned ones.
		Tap(Panel + "/obj_SortList/btn_Sort");
		Tap(Panel + "/obj_SortList/tp_SortList/btn_SortLevel");
		Assert.Equal(new[] { 0, 1 }, new[] { IndexOf("C_CH01_001"), IndexOf("C_SK01_001") });
		Tap(Panel + "/btn_ToggleOwn");
		// With the owned filter on, only the two seeded characters stay, so no third cell is
		// built.
		Assert.Equal(2, List.list_TargetBuddy.Count);
		Assert.Null(Find(Panel + "/tb_Buddy/CHA_Item_3"));

		// Choose another: its cell, "use" on the card, confirm; the server keeps it and the panel shows it.
		Tap(Panel + "/tb_Buddy/" + Cell("C_SK01_001").name);
		Assert.True(List.obj_BuddySelectItem.obj_SelectOwn.activeSelf);
		Tap(Panel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUse");
		// The first dialog confirms the choice. The EQUIP_CHARACTER one comes only after the
		// server has stored curChar.
		Assert.Equal(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, Dialog.type);
		Ok();
		Assert.True(Until(() => u.curChar == "C_SK01_001" && Dialog != null && Dialog.type == SYSTEMPOPUP_TYPE.EQUIP_CHARACTER), "in use");
		Ok();
		Assert.Equal("C_SK01_001", GlobalDataManager.UserData.userCharCode);
		Assert.Contains("C_SK01_001", List.spine_MyCha.name);
		Assert.Equal("Shooky", Text(List.txt_Name));
		Assert.Equal(GoodsBadgeType.INUSE, Cell("C_SK01_001").obj_BadgeEvent.type);
		Assert.Equal(GoodsBadgeType.NONE, Cell("C_CH01_001").obj_BadgeEvent.type);

		// Back in the lobby, which shows the chosen character.
		Tap(Panel + "/btn_Back");
		Assert.True(Until(() => Find("UI Root/UICam/Panel_Episode/obj_MyCha/C_SK01_001(Clone)") != null, 60), "lobby");
	}

	[Fact]
	public void DetailBreaksTheLevelCapWithCoins()
	{
		var u = OpenCharacters(x => { Give(x, "C_CH01_001", "C_SK01_001"); x.chars["C_CH01_001"].exp = CapExp(); });
		Tap(Panel + "/tb_Buddy/" + Cell("C_CH01_001").name);
		Tap(Panel + "/obj_BuddySelectItem/btn_Detail");
		var detail = GameHarness.Open<PopupCharacterDetail>();
		Assert.Equal("Lv.30 / 30", Text(detail.txt_Level));
		Assert.True(detail.obj_LevelLock.activeSelf);
		Tap("PopupCharacterDetail(Clone)/obj_LevelLock");
		Assert.Equal(SYSTEMPOPUP_TYPE.CHARACTERBREAK, Dialog.type);
		// The break cost is read from the dialog label. 500 coins are expected here.
		Assert.Equal("500", Text(Dialog.txt_CharacterBreakCost));
		Tap("btn_BreakOK");
		Assert.True(Until(() => List.list_Buddy["C_CH01_001"].breakCount == 1), "limit break");
		Settle();
		Assert.Equal(1, u.chars["C_CH01_001"].breakCount);
		Assert.Equal(500, u.Coin);
		Assert.Equal(500, GlobalDataManager.UserData.userCoin);
		// After one break the cap rises from 30 to 35 and the level lock hides.
		Assert.Equal("Lv.31 / 35", Text(detail.txt_Level));
		Assert.False(detail.obj_LevelLock.activeSelf);
	}

	[Fact]
	public void LimitBreakWithTooFewCoinsOffersTheCoinShop()
	{
		// 100 coins is below the 500 a break costs.
		var u = OpenCharacters(x => { Give(x, "C_CH01_001"); x.chars["C_CH01_001"].exp = CapExp(); x.freeCoin = 100; });
		Assert.True(List.obj_LevelLook.activeInHierarchy);
		Tap(Panel + "/obj_MyChaInfo/obj_LevelLook");
		Tap("btn_BreakOK");
		// The shop offer appears in place of a request, so neither breakCount nor Coin changes.
		Assert.Equal(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, Dialog.type);
		Assert.Equal(0, u.chars["C_CH01_001"].breakCount);
		Assert.Equal(100, u.Coin);
	}

	static void FullSet(GameServer.User u) => Give(u, "C_SK01_001", "C_CK01_001", "C_KY01_001", "C_TT01_001");

	[Fact]
	public void CollectionTabClaimsAReadySetReward()
	{
		// FullSet owns all four of one set. C_RJ01_001 is one of the three in the other set.
		var u = OpenCharacters(x => { FullSet(x); Give(x, "C_RJ01_001"); });   // one of the other set's three
		int coins = u.Coin;
		Assert.Equal(GoodsBadgeType.NEW, List.obj_BadgeSetEffect.type);
		Tap(Panel + "/btn_TabBuddyList");
		var other = Find(Panel + "/tb_Collection/Col_Item_2").GetComponent<CollectionItem>();
		Assert.Equal("Best friends", Text(other.txt_Name));
		Assert.Equal("[FCDB3D]1[-]  /  3", Text(other.txt_EffectCollect));
		// Only the one owned member of the other set is drawn in white.
		Assert.Single(other.obj_ChaList.GetComponentsInChildren<CollectionChaData>(), c => c.img_Cha.color.Equals(Color.white));
		var card = Find(Panel + "/tb_Collection/Col_Item_1").GetComponent<CollectionItem>();
		Assert.Equal("Night owls", Text(card.txt_Name));
		Assert.Equal("[FCDB3D]4[-]  /  4", Text(card.txt_EffectCollect));
		Assert.Equal("icon_COIN", card.img_EffectIcon.spriteName);
		Assert.True(card.btn_EffectBtn.isEnabled);
		Tap(Panel + "/tb_Collection/Col_Item_1/btn_EffectBtn");
		Assert.True(Until(() => GameHarness.Open<PopupGiftBox>() != null), "gift");
		Assert.Equal("Coins x10", Text(GameHarness.Open<PopupGiftBox>().rewardName));
		Assert.Equal(coins + 10, u.Coin);
		Assert.Equal(GoodsBadgeType.NONE, List.obj_BadgeSetEffect.type);
		// Once claimed, the button is disabled and the card shows its timer instead.
		Assert.False(card.btn_EffectBtn.isEnabled);
		Assert.True(card.txt_EffectTime.gameObject.activeSelf);
		Tap("PopupGiftBox(Clone)/btn_Ok");

		// The list of all sets shows it counting down, with nothing left to claim.
		Tap(Panel + "/obj_OnceLook/btn_AllCollection");
		var all = GameHarness.Open<PopupAllCollection>();
		var row = all.tb_AllCollection.GetCellList().Select(c => c.GetComponent<AllCollectionItem>()).First(r => Text(r.txt_Name) == "Night owls");
		Assert.False(row.btn_Reward.isEnabled);
		Assert.True(row.obj_Timer.activeSelf);
		Assert.True(all.btn_AcceptAllDisable.gameObject.activeSelf);
	}

	[Fact]
	public void SetRewardUnlocksWhenItsTimeHasComeNotBefore()
	{
		var u = OpenCharacters(x => { FullSet(x); x.setRewardAt["SET_02"] = GameServer.Game.Now - 86400 + 10; });   // claimed a set_reward_interval less 10 s ago
		var set = List.list_Collection["SET_02"];
		// The set starts with rwdState 2 while its wait runs.
		Assert.Equal(2, set.rwdState);
		// At least 4 seconds must be left, or the halfway wait below would pass the end.
		Assert.True(set.rmnTime >= 4, "the list came too late to test");
		// The set timers count the real clock: open the card past half the wait, before its end.
		while (GOHelper.GetUnixTimeAtNow() - set.updTime < set.rmnTime / 2 + 1) System.Threading.Thread.Sleep(100);
		Tap(Panel + "/btn_TabBuddyList");
		var card = Find(Panel + "/tb_Collection/Col_Item_1").GetComponent<CollectionItem>();
		Assert.Equal("Night owls", Text(card.txt_Name));
		Assert.False(card.btn_EffectBtn.isEnabled);
		Assert.True(card.txt_EffectTime.gameObject.activeSelf);
		while (GOHelper.GetUnixTimeAtNow() - set.updTime < set.rmnTime + 1) System.Threading.Thread.Sleep(100);
		Assert.True(Until(() => card.btn_EffectBtn.isEnabled, 6));
		int coins = u.Coin;
		Tap(Panel + "/tb_Collection/Col_Item_1/btn_EffectBtn");
		Assert.True(Until(() => GameHarness.Open<PopupGiftBox>() != null), "gift");
		Assert.Equal(coins + 10, u.Coin);
	}
}
