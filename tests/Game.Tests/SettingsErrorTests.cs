using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>Settings, the server's error replies and the keep-alive, the log files and the error popup, the scroll test screen.</summary>
public class SettingsErrorTests : IDisposable
{
	readonly string savedGame = BTBuildHelper.gameServerUrl, savedData = BTBuildHelper.dataLoaderUrl;
	readonly float savedTimeout = NetworkManager.instance.timeout;

	public void Dispose()
	{
		BTBuildHelper.gameServerUrl = savedGame;
		BTBuildHelper.dataLoaderUrl = savedData;
		NetworkManager.instance.timeout = savedTimeout;
		GlobalDataManager.ClearUserData();
	}

	class Host : MonoBehaviour { }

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

	/// <summary>A device as the Title scene leaves it (PopupManager, master data, a guest logged in past the prologue), in the lobby.</summary>
	static string Lobby(string dir = null)
	{
		dir = dir == null ? GameHarness.NewDevice() : GameHarness.SameDevice(dir);
		Scenes.Obj("UI Root");
		Scenes.Obj("PopupManager", "PopupManager");
		Scenes.Activate();
		bool loaded = false;
		new GameObject("loader").AddComponent<Host>().StartCoroutine(MasterData.instance.loadMasterdata(ok => loaded = true));
		Assert.True(Until(() => loaded, 60), "master data");
		var res = Send<ToC_guestlogin>(new ToS_guestlogin { osType = PopupTitle.getOsCode(), region = "US", language = "EN" });
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		NetworkManager.instance.hmac = Convert.FromBase64String(res.hmacKey);
		Singleton<UIManager>.instance.b_TitleLogin = true;
		Send<ToC_prologend>(new ToS_prologend());
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		GameHarness.Load("Episode");
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17), "lounge");
		UnityHost.RunRealtime(1f);
		return dir;
	}

	static PopupSystem SystemPopup() => PopupManager.instance.FindOpenPopup<PopupSystem>();

	// J27: the right panel's settings button; music off, battery saving, Korean; after a restart music stays off.
	[Fact]
	public void SettingsMusicStaysOffAfterRestartAndLanguageChangesLobbyLabels()
	{
		string dir = Lobby();
		var spin = EpisodeManager.uiRight.rouletteRemainLabel;
		Assert.Equal("Spin!", spin.text);
		GameHarness.Tap("UI Root/UICam/Panel_UIRight/btn_Setting");
		var setting = GameHarness.Open<PopupSetting>();
		Assert.NotNull(setting);
		Assert.True(Singleton<SoundManager>.instance.bgmEnable);
		GameHarness.Tap("PopupSetting(Clone)/btn_BGM");
		Assert.False(Singleton<SoundManager>.instance.bgmEnable);
		Assert.Equal("toggle_off", setting.btn_BGM.normalSprite);
		GameHarness.Tap("PopupSetting(Clone)/btn_Battery");
		Assert.Equal(30, Application.targetFrameRate);
		GameHarness.Tap("PopupSetting(Clone)/btn_Language");
		GameHarness.Tap("PopupSettingLang(Clone)/btn_KR");
		Assert.Equal("[KR] Spin!", spin.text);
		GameHarness.Tap("PopupSettingLang(Clone)/btn_Ok");
		GameHarness.Tap("PopupSetting(Clone)/btn_Close");
		Assert.Null(GameHarness.Open<PopupSetting>());

		GameHarness.SameDevice(dir);
		Assert.False(Singleton<SoundManager>.instance.bgmEnable);
		Assert.True(Singleton<SoundManager>.instance.sfxEnable);
		Assert.Equal(Localizer.Locale.KR, Singleton<Localizer>.instance.getCurrentLocale());
	}
}
