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

	class Host : MonoBehaviour { }

	const string Cam = "UI Root/UICam/";

	/// <summary>Frames paced to the real clock (the game's request timeouts count real seconds) until done() or the limit.</summary>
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

	static T Send<T>(ToS_Base packet) where T : ToC_Base
	{
		ToC_Base got = null;
		NetworkManager.instance.sendPacket(packet, r => got = r);
		Assert.True(Until(() => got != null, 20), "no answer to " + packet.GetType().Name);
		return (T)got;
	}

	/// <summary>A new device as the Title scene leaves it: master data loaded, a guest logged in (PopupTitle.RequestGuestLogin).</summary>
	static GameServer.User NewGuest()
	{
		GameHarness.NewDevice();
		// The Title scene holds PopupManager ready-made; the loader reaches it.
		Scenes.Obj("UI Root");
		Scenes.TopBar(Scenes.Obj("PopupManager", "PopupManager").GetComponent<PopupManager>());
		Scenes.Activate();
		if (!MasterData.instance.isLoaded)
		{
			bool done = false;
			var host = new GameObject("loader").AddComponent<Host>();
			host.StartCoroutine(MasterData.instance.loadMasterdata(ok => done = true));
			Assert.True(Until(() => done, 60), "master data");
		}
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
		UnityHost.RunRealtime(2f);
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
		UnityHost.RunRealtime(0.1f);
	}

	static T Open<T>() where T : Component => PopupManager.instance.FindOpenPopup<T>();

	[Fact]
	public void EnterLobbyShowsTheUserAndTheFirstEpisode()
	{
		var u = Player();
		u.freeCoin = 1234; u.freeRuby = 56;
		Clear(u, 2);
		Lobby();
		string screen = Commands.Show("");
		output.WriteLine(screen);
		var top = PopupManager.instance.panelUITop;
		Assert.True(top.gameObject.activeSelf);
		Assert.Equal("1,234", top.txt_Coin.text);
		Assert.Equal("56", top.txt_Ruby.text);
		var icons = EpisodeManager.episode.list_StageIcon.OrderBy(i => i.index).ToList();
		Assert.Equal(Enumerable.Range(0, 17), icons.Select(i => i.index));
		Assert.Equal(3, icons[0].list_Star.Count(x => x.gameObject.activeSelf));
		Assert.Equal(2, GlobalDataManager.UserData.userMaxStage);
		Assert.Contains("OBJ_Stage17", screen);
	}
}
