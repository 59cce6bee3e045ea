/*
 * Plays the title screen end to end against GameHarness's server: first and repeat starts as a
 * guest or through Facebook, the language and download-quality choices, a refused permission and a
 * failed download. Tests run real scenes frame by frame, tap buttons by hierarchy path, and then
 * read PlayerPrefs, the server's users and static game state. Passing UnityHost.DataPath to
 * StartToLobby, or calling SameDevice, restarts on the same saved data.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void FirstStartEndsInLobbyAsNewGuestAndSecondStartIsTheSameUser()
	{
		// A first start must add exactly one server user and answer these buttons, in this order
		// once repeats are removed.
		int before = GameHarness.Server.Game.users.Count;
		GameHarness.StartToLobby();
		Assert.Equal("Episode", UnityHost.ActiveScene);
		Assert.Equal(before + 1, GameHarness.Server.Game.users.Count);
		Assert.Equal(new[] { "btn_Ok", "btn_GSLogin", "btn_SystemOK", "btn_AgreeAll" }, GameHarness.Answered.Distinct());
		long id = GlobalDataManager.UserData.userID;
		Assert.Equal(id, GameHarness.Server.Game.users.Last().userId);
		Assert.NotEqual("", Singleton<Purchaser>.instance.GetPriceWithID("RUBY_01")); // the store was set up with sell_data's products

		// Restarting on the same data must reuse the saved account: no new server user, the same
		// id, and every recorded answer is Skip.
		GameHarness.StartToLobby(UnityHost.DataPath);
		Assert.Equal(before + 1, GameHarness.Server.Game.users.Count);
		Assert.Equal(id, GlobalDataManager.UserData.userID);
		Assert.All(GameHarness.Answered, b => Assert.Equal("Skip", b));
	}

	[Fact]
	public void FacebookStartSendsLoginAndFriendListAndLaterStartsUseTheSavedAccount()
	{
		var users = GameHarness.Server.Game.users;
		GameHarness.StartToLobby(facebook: true);
		Assert.DoesNotContain("btn_SystemOK", GameHarness.Answered);
		var me = users.Single(u => u.snsId == "100000000000001");
		Assert.Equal(me.userId, GlobalDataManager.UserData.userID);
		var friends = users.Where(u => me.friends.Contains(u.userId)).Select(u => u.snsId).ToList();
		Assert.Contains("100000000000002", friends); // the stand-in account's friends, sent with ToS_friendlist
		Assert.Contains("100000000000003", friends);
		// The Facebook path leaves the UserKey preference unset.
		Assert.Equal("", PlayerPrefs.GetString("UserKey", ""));

		// The token stays on the device: the later start compares it with the saved id and token and signs in with no
		// new Facebook sign-in (one now would be cancelled).
		int count = users.Count;
		// Cleared in finally so a failing start cannot leave later tests with cancelled sign-ins.
		System.Environment.SetEnvironmentVariable("FB_LOGIN_CANCEL", "1");
		try { GameHarness.StartToLobby(UnityHost.DataPath); }
		finally { System.Environment.SetEnvironmentVariable("FB_LOGIN_CANCEL", null); }
		Assert.All(GameHarness.Answered, b => Assert.Equal("Skip", b));
		Assert.Equal(count, users.Count);
		Assert.Equal(me.userId, GlobalDataManager.UserData.userID);
		Assert.Equal("token-100000000000001", SocialFacebook.UserFB_AccessToken);
	}

	[Fact]
	public void SlowHighQualityDownloadOffersTheQualityChoiceWhoseOkIsSaved()
	{
		string dir = GameHarness.NewDevice();
		PlayerPrefs.SetInt("langSelect", 1);
		PlayerPrefs.SetInt("HighResolution", 1);
		GameHarness.Load("Title");
		var bar = GameHarness.Find("TitleManager/txt_LoadingBar").GetComponent<BTLabel>();
		// Waits until the loading bar shows the download, here the high-quality one.
		Frames(() => bar.text.StartsWith("Download Data"));
		Assert.True(BTBuildHelper.b_HighFlag);
		DataLoader.m_DownloadTime = DataLoader.m_DownCheckTime; // ten minutes of high-quality download so far
		Frames(() => GameHarness.Open<PopupQualityselect>() != null);
		GameHarness.Tap("PopupQualityselect(Clone)/btn_Low");
		GameHarness.Tap("PopupQualityselect(Clone)/btn_Ok");
		Assert.Equal(0, PlayerPrefs.GetInt("HighResolution", -1));
		Assert.False(BTBuildHelper.b_HighFlag);
		Assert.True(GameHarness.RunUntil(() => GameHarness.Find("TitleManager/btn_GSLogin") != null), "log-in buttons");

		// Restarting on this device with the flag forced on shows the saved HighResolution of 0
		// winning; once the key is deleted, the flag follows whether memory exceeds 2048.
		GameHarness.SameDevice(dir);
		BTBuildHelper.b_HighFlag = true;
		GameHarness.Load("Title");
		Assert.False(BTBuildHelper.b_HighFlag);
		PlayerPrefs.DeleteKey("HighResolution");
		GameHarness.Load("Title");
		Assert.Equal(SystemInfo.systemMemorySize > 2048, BTBuildHelper.b_HighFlag);
	}

	[Fact]
	public void LanguageChosenOnTheFirstRunIsSavedAndShown()
	{
		GameHarness.NewDevice();
		GameHarness.Load("Title");
		// With no langSelect saved, the first run opens the language popup; the other tests preset
		// langSelect to 1 and reach the download without it.
		Frames(() => GameHarness.Open<PopupSettingLang>() != null);
		GameHarness.Tap("PopupSettingLang(Clone)/btn_JP");
		GameHarness.Tap("PopupSettingLang(Clone)/btn_Ok");
		Assert.Equal("JP", PlayerPrefs.GetString("Language", ""));
		Assert.Equal(1, PlayerPrefs.GetInt("langSelect", -1));
		Assert.True(GameHarness.RunUntil(() => GameHarness.Find("TitleManager/btn_GSLogin") != null), "log-in buttons");
		GameHarness.Tap("TitleManager/btn_GSLogin");
		Assert.Equal("[JP] Log in as a guest?", GameHarness.Open<PopupSystem>().txt_SystemDesc.text);
		Assert.Equal(Localizer.Locale.JP, Singleton<Localizer>.instance.getCurrentLocale());
	}

	[Fact]
	public void RefusedPermissionStopsTimeAndItsOkQuits()
	{
		GameHarness.NewDevice();
		System.Environment.SetEnvironmentVariable("UNI_PERMISSION_DENY", "READ_PHONE_STATE");
		try
		{
			GameHarness.Load("Title");
			// Time stops as soon as the scene loads, yet Frames still steps the host until the
			// popup appears.
			Assert.Equal(0f, Time.timeScale);
			Frames(() => GameHarness.Open<PopupSystem>() != null);
			Assert.Equal("NO_PERM", GameHarness.Open<PopupSystem>().txt_SystemDesc.labelKey);
			GameHarness.Tap("PopupSystem(Clone)/btn_SystemOK");
			Frames(() => UnityHost.QuitRequested);
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("UNI_PERMISSION_DENY", null);
		}
	}

	static void Frames(System.Func<bool> done)
	{
		// Gives up after 3000 frames; the closing assert then fails if the condition never held,
		// unlike RunUntil, which returns a bool for the caller to check.
		for (int i = 0; i < 3000 && !done(); i++) UnityHost.Frame();
		Assert.True(done());
	}

	[Fact]
	public void FailedDownloadRestartsTitleAndTheRetryCleansTheDataFolder()
	{
		GameHarness.NewDevice();
		string dir = Application.persistentDataPath;
		PlayerPrefs.SetInt("langSelect", 1);
		// A stale file in a sub-folder, which the retry must delete.
		Directory.CreateDirectory(Path.Combine(dir, "old"));
		File.WriteAllText(Path.Combine(dir, "old", "stale.ab"), "x");
		string url = BTBuildHelper.dataLoaderUrl;
		// The loader URL points at a local address where the download fails; it is restored before
		// the OK tap, so the retry downloads normally.
		BTBuildHelper.dataLoaderUrl = "http://127.0.0.1:9/data/";
		try
		{
			GameHarness.Load("Title");
			Assert.True(GameHarness.RunUntil(() => GameHarness.Open<PopupSystem>() != null), "no failure popup");
			Assert.Equal("Download failed. \nRetrying...", GameHarness.Open<PopupSystem>().txt_SystemDesc.text);
		}
		finally { BTBuildHelper.dataLoaderUrl = url; }
		GameHarness.Tap("PopupSystem(Clone)/btn_SystemOK");
		Assert.True(GameHarness.RunUntil(() => GameHarness.Find("TitleManager/btn_GSLogin") != null), "log-in buttons after the retry");
		// onRequestError is private, so reflection reads its delegate to count the handlers whose
		// target is a PopupManager.
		var handlers = (System.Delegate)typeof(NetworkManager).GetField("onRequestError", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NetworkManager.instance);
		Assert.Single(handlers.GetInvocationList(), d => d.Target is PopupManager); // the Title scene's second PopupManager, destroyed, no longer answers errors
		Assert.False(File.Exists(Path.Combine(dir, "old", "stale.ab"))); // sub-folders are cleaned too (DeleteNotExist)
		// The retry downloaded the level files into the same folder.
		Assert.True(File.Exists(Path.Combine(dir, "Episode1.ep")));
	}
}
