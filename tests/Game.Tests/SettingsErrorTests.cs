/*
 * Covers settings that persist across a restart, how PopupManager handles server error codes, the
 * heartbeat on resume, logging and the error popup, and the scroll test scene. Lobby builds a
 * device through guest login and the prologue to the Episode scene; called again with the same
 * directory, it replays a restart that keeps saved preferences. ErrorDevice points the game at an
 * Answering socket that returns a fixed 500 reply with a ToC_Error body, or no reply, then sends a
 * lounge request whose reply must never arrive. Title is registered only as a flag, so tests can
 * tell whether the game went back to it. Sockets are kept in a list, and Dispose closes them and
 * restores the harness server URLs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>Settings, the server's error replies and the keep-alive, the log files and the error popup, the scroll test screen.</summary>
public class SettingsErrorTests : IDisposable
{
	/// <summary>
	/// Holds the listeners each test opens, so Dispose can close them even when the test fails.
	/// </summary>
	readonly System.Collections.Generic.List<IDisposable> sockets = new System.Collections.Generic.List<IDisposable>();

	public void Dispose()
	{
		sockets.ForEach(x => x.Dispose());
		UseHarnessServer();
		GlobalDataManager.ClearUserData();
	}

	/// <summary>The blank PopupManager and the popups' templates as the Title scene's builder leaves them (buttons wired).</summary>
	static GameObject Popups()
	{
		Scenes.TitlePrefabs();
		Scenes.Obj("UI Root");
		var pm = Scenes.Obj("PopupManager", "PopupManager");
		Scenes.Activate();
		return pm;
	}

	static void UseHarnessServer()
	{
		BTBuildHelper.gameServerUrl = GameHarness.Server.Url;
		BTBuildHelper.dataLoaderUrl = GameHarness.Server.Url + "data/";
	}

	static bool Until(Func<bool> done, float seconds = 30f) => GameHarness.Until(done, seconds, true);
	static T Send<T>(ToS_Base packet) where T : ToC_Base => GameHarness.Send<T>(packet, true);

	/// <summary>A device as the Title scene leaves it (PopupManager, master data, a guest logged in past the prologue), in the lobby.</summary>
	static string Lobby(string dir = null)
	{
		// With no directory a fresh device is made; otherwise the same device directory is reused,
		// so saved settings carry over.
		dir = dir == null ? GameHarness.NewDevice() : GameHarness.SameDevice(dir);
		UseHarnessServer();
		Popups();
		GameHarness.LoadMasterData(true);
		var res = Send<ToC_guestlogin>(new ToS_guestlogin { osType = PopupTitle.getOsCode(), region = "US", language = "EN" });
		GlobalDataManager.UserData.userID = res.userId;
		GlobalDataManager.UserData.accessToken = res.accessToken;
		NetworkManager.instance.hmac = Convert.FromBase64String(res.hmacKey);
		Singleton<UIManager>.instance.b_TitleLogin = true;
		Send<ToC_prologend>(new ToS_prologend());
		TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		GameHarness.Load("Episode");
		// Waits for 17 stage icons, then for the mass messages to pass, then one more second of
		// real time.
		Assert.True(Until(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17), "lounge");
		Assert.True(Until(GameHarness.PastMassMessages), "mass message");
		UnityHost.RunRealtime(1f);
		return dir;
	}


	// The right panel's settings button; music off, battery saving, Korean; after a restart music stays off.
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
		// The BGM toggle flips bgmEnable and its sprite, and battery saving sets the target frame
		// rate to 30.
		Assert.False(Singleton<SoundManager>.instance.bgmEnable);
		Assert.Contains("btn_BGM  button, sprite toggle_off", Commands.Show("PopupSetting(Clone)"));
		GameHarness.Tap("PopupSetting(Clone)/btn_Battery");
		Assert.Equal(30, Application.targetFrameRate);
		GameHarness.Tap("PopupSetting(Clone)/btn_Language");
		GameHarness.Tap("PopupSettingLang(Clone)/btn_KR");
		// The lobby label changes to Korean as soon as KR is tapped, before OK.
		Assert.Equal("[KR] Spin!", spin.text);
		GameHarness.Tap("PopupSettingLang(Clone)/btn_Ok");
		GameHarness.Tap("PopupSetting(Clone)/btn_Close");
		Assert.Null(GameHarness.Open<PopupSetting>());

		// The restart reuses the directory: music stays off, the Korean label remains, and the
		// effect toggle is still on.
		Lobby(dir);
		Assert.False(Singleton<SoundManager>.instance.bgmEnable);
		Assert.Equal("[KR] Spin!", EpisodeManager.uiRight.rouletteRemainLabel.text);
		GameHarness.Tap("UI Root/UICam/Panel_UIRight/btn_Setting");
		Assert.Contains("btn_BGM  button, sprite toggle_off", Commands.Show("PopupSetting(Clone)"));
		Assert.Contains("btn_Effect  button, sprite toggle_on", Commands.Show("PopupSetting(Clone)"));
	}

	/// <summary>A socket on port (0: any) that takes each request and answers it with a ToC_Error text, or (null) never answers; Dispose closes it and its connections.</summary>
	sealed class Answering : IDisposable
	{
		readonly TcpListener l;
		readonly System.Collections.Concurrent.ConcurrentBag<TcpClient> clients = new System.Collections.Concurrent.ConcurrentBag<TcpClient>();
		public string Url => "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";

		public Answering(string error, int port = 0)
		{
			// Port 0 picks any free port; the resume test passes a fixed port to take over a
			// stopped server's address.
			l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			Task.Run(async () =>
			{
				try
				{
					while (true)
					{
						var c = await l.AcceptTcpClientAsync();
						// Clients are kept so Dispose can close connections that were left open.
						// With a null error the loop just waits for the next client, and the
						// caller waits until its timeout.
						clients.Add(c);
						var s = c.GetStream();
						await s.ReadAsync(new byte[65536], 0, 65536);
						if (error == null) continue;
						// Content-Length is the UTF-8 byte count of the error, not its character
						// count, so non-ASCII messages are framed correctly.
						byte[] b = Encoding.UTF8.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(error) + "\r\nConnection: close\r\n\r\n" + error);
						await s.WriteAsync(b, 0, b.Length);
					}
				}
				catch (Exception) { }
			});
		}

		public void Dispose()
		{
			l.Stop();
			// Stopping the listener makes the pending accept throw, which ends the loop in its
			// empty catch.
			foreach (var c in clients) c.Close();
		}
	}

	static PopupSystem WaitSystemPopup()
	{
		Assert.True(Until(() => GameHarness.Open<PopupSystem>() != null, 10), "no system popup");
		return GameHarness.Open<PopupSystem>();
	}

	/// <summary>A device whose PopupManager answers request errors, and a logged-in user; the Title scene is only noted.</summary>
	Func<bool> ErrorDevice(string error)
	{
		GameHarness.NewDevice();
		bool title = false;
		UnityHost.RegisterScene("Title", () => title = true);
		Popups();
		var server = new Answering(error);
		sockets.Add(server);
		BTBuildHelper.gameServerUrl = server.Url;
		GlobalDataManager.UserData.accessToken = "token";
		GlobalDataManager.UserData.userCoin = 5;
		// Token "token" and coin 5 are set before sending, so tests can see whether an error
		// clears the user data.
		NetworkManager.instance.sendPacket(new ToS_lounge { episode = 1 }, res => Assert.Fail("no reply expected"));
		return () => title;
	}

	static void Ok()
	{
		GameHarness.Tap("PopupSystem(Clone)/btn_SystemOK");
		UnityHost.RunRealtime(0.5f);
	}

	[Fact]
	public void ResourceUpdateErrorGoesBackToTitle()
	{
		// Error 20012 maps to ERROR_NEED_RESOURCE_UPDATE; OK goes to Title and clears the token
		// and the coin.
		var title = ErrorDevice("{\"errCode\":20012,\"errMsg\":\"resource version\",\"errMsgEx\":\"\"}");
		var popup = WaitSystemPopup();
		Assert.Equal("ERROR_NEED_RESOURCE_UPDATE", popup.txt_SystemDesc.labelKey);
		Ok();
		Assert.True(Until(title, 10));
		Assert.Null(GlobalDataManager.UserData.accessToken);
		Assert.Equal(0, GlobalDataManager.UserData.userCoin);
	}

	[Fact]
	public void AppUpdateErrorOpensTheUpdateAddressAndQuits()
	{
		// For 20013, OK opens the errMsgEx address and quits; Title is never loaded.
		var title = ErrorDevice("{\"errCode\":20013,\"errMsg\":\"app version\",\"errMsgEx\":\"http://127.0.0.1/store\"}");
		var popup = WaitSystemPopup();
		Assert.Equal("ERROR_NEED_APP_UPDATE", popup.txt_SystemDesc.labelKey);
		Assert.False(UnityHost.QuitRequested);
		Ok();
		Assert.Equal("http://127.0.0.1/store", UnityHost.LastOpenedURL);
		Assert.True(UnityHost.QuitRequested);
		Assert.False(title());
	}

	[Fact]
	public void MaintenanceOffersTheNoticeInTheUsersLanguageOrQuits()
	{
		const string error = "{\"errCode\":20014,\"errMsg\":\"maintenance until 10:00\",\"errMsgEx\":\"http://127.0.0.1/notice\"}";
		ErrorDevice(error);
		// The locale is set after the request is sent but before the popup opens, and the notice
		// link then ends in "?lang=jp".
		Singleton<Localizer>.instance.setLocale(Localizer.Locale.JP);
		var popup = WaitSystemPopup();
		Assert.Equal(SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE, popup.type);
		// The maintenance popup shows errMsg itself as its text, and its cancel button leads to
		// the notice.
		Assert.Equal("maintenance until 10:00", popup.txt_SystemDesc.labelKey);
		Assert.Equal("INCHECKING_GONOTICE", popup.txt_Cancel.labelKey);
		GameHarness.Tap("PopupSystem(Clone)/btn_SystemCancel");
		UnityHost.RunRealtime(0.5f);
		Assert.Equal("http://127.0.0.1/notice?lang=jp", UnityHost.LastOpenedURL);
		Assert.True(UnityHost.QuitRequested);

		// A second device checks the confirm button: it quits without opening any address.
		ErrorDevice(error);
		popup = WaitSystemPopup();
		Assert.Equal("INCHECKING_CLOSE", popup.txt_Confirm.labelKey);
		GameHarness.Tap("PopupSystem(Clone)/btn_SystemConfirm");
		UnityHost.RunRealtime(0.5f);
		Assert.Null(UnityHost.LastOpenedURL);
		Assert.True(UnityHost.QuitRequested);
	}

	[Fact]
	public void OtherErrorsShowTheirMessageAndLeaveTheUserLoggedIn()
	{
		// Any other code shows errMsg; OK closes the popup and leaves the token and the scene as
		// they were.
		var title = ErrorDevice("{\"errCode\":30001,\"errMsg\":\"not enough hearts\",\"errMsgEx\":\"\"}");
		var popup = WaitSystemPopup();
		Assert.Equal("not enough hearts", popup.txt_SystemDesc.labelKey);
		Ok();
		Assert.Null(GameHarness.Open<PopupSystem>());
		Assert.False(title());
		Assert.Equal("token", GlobalDataManager.UserData.accessToken);

		// An error reply that does not read as ToC_Error.
		title = ErrorDevice("{\"errCode\":\"busy\"}");
		popup = WaitSystemPopup();
		Assert.Equal("ERROR_UNKNOWN", popup.txt_SystemDesc.labelKey);
		// OK, then the back button while the popup closes: the next popup still holds back the taps behind it.
		GameHarness.Tap("PopupSystem(Clone)/btn_SystemOK");
		// OK and Escape land in the same frame; after that, the next error popup must still have
		// PopupManager's BoxCollider active.
		UnityHost.PressKey(KeyCode.Escape);
		UnityHost.RunRealtime(0.5f);
		Assert.Null(GameHarness.Open<PopupSystem>());
		Assert.False(title());
		Assert.Equal("token", GlobalDataManager.UserData.accessToken);
		NetworkManager.instance.sendPacket(new ToS_lounge { episode = 1 }, res => Assert.Fail("no reply expected"));
		WaitSystemPopup();
		Assert.True(PopupManager.instance.transform.Find("BoxCollider").gameObject.activeSelf);
	}

	// Coming back to the app sends the heartbeat; with the server hung the network error popup offers to resend; the
	// server, restarted, no longer knows the token: the player goes back to Title and logs in again.
	[Fact]
	public void ResumeSendsHeartbeatAndARestartedServerSendsThePlayerBackToTitle()
	{
		// Touching GameHarness.Server first makes sure the harness server exists before a second
		// server, a, starts on any port.
		_ = GameHarness.Server;
		var a = GameServer.Server.Start(0, DataFolder.Path);
		BTBuildHelper.gameServerUrl = a.Url;
		BTBuildHelper.dataLoaderUrl = a.Url + "data/";
		GameServer.Server b = null;
		try
		{
			GameHarness.StartToLobby();
			string token = GlobalDataManager.UserData.accessToken;
			Assert.NotNull(a.Game.FindByToken(token));
			a.Stop();
			// With a stopped, the hung socket takes its port, so requests connect but never get an
			// answer, and time out after 1 s.
			var hung = new Answering(null, a.Port);
			sockets.Add(hung);
			NetworkManager.instance.timeout = 1f;
			var failed = new System.Collections.Generic.List<(ToS_Base, NetworkManager.ErrorReason)>();
			NetworkManager.instance.onRequestError += (req, why, data, cb) => failed.Add((req, why));
			// Pausing and resuming sends a heartbeat; its timeout is the first failure recorded
			// and opens ERROR_NETWORK.
			UnityHost.Pause(true);
			UnityHost.Pause(false);
			var popup = WaitSystemPopup();
			Assert.IsType<ToS_heartbeat>(failed[0].Item1);
			Assert.Equal(NetworkManager.ErrorReason.timeout, failed[0].Item2);
			Assert.Equal("ERROR_NETWORK", popup.txt_SystemDesc.labelKey);

			hung.Dispose();
			// b takes the same port but does not know the old token, so the resent heartbeat
			// becomes the second failure and shows SERVER_ERROR_20001.
			b = GameServer.Server.Start(a.Port, DataFolder.Path);
			UICamera.Tap(GameHarness.Find("PopupSystem(Clone)/btn_SystemOK"));
			Assert.True(Until(() => failed.Count == 2, 10), "resent heartbeat");
			Assert.IsType<ToS_heartbeat>(failed[1].Item1);
			popup = WaitSystemPopup();
			Assert.Equal("SERVER_ERROR_20001", popup.txt_SystemDesc.labelKey);
			UICamera.Tap(GameHarness.Find("PopupSystem(Clone)/btn_SystemOK"));
			Assert.True(Until(() => UnityHost.ActiveScene == "Title", 10));
			// After OK the game returns to Title and logs in again, until b knows the stored
			// token, within 60 s.
			Assert.True(Until(() => b.Game.FindByToken(GlobalDataManager.UserData.accessToken) != null, 60), "logged in again");
		}
		finally
		{
			// a is stopped again in case the test failed before its first Stop, and b is null when
			// it never started.
			a.Stop();
			b?.Stop();
		}
	}

	/// <summary>
	/// Returns an empty string when the file is missing, so a missing log fails the Contains
	/// checks.
	/// </summary>
	static string Log(string file) => File.Exists(Path.Combine(Application.persistentDataPath, file)) ? File.ReadAllText(Path.Combine(Application.persistentDataPath, file)) : "";

	// Logger's files, the device build's fatal popup, and the error popup's copy button.
	[Fact]
	public void ErrorsGoToLogFilesAndTheErrorPopupCopiesItsText()
	{
		GameHarness.NewDevice();
		var pm = Popups();
		Logger.initLogger();    // as the first stage's GameManager.Start does

		var error = PopupManager.instance.Open<PopupError>();
		bool closed = false;
		error.setText("NullReferenceException", "at PanelEpisode.Init", () => closed = true);
		error.onCopyBtn();
		// Copy joins the title and the text with a newline, and onCloseBtn runs the close
		// callback.
		Assert.Equal("NullReferenceException\nat PanelEpisode.Init", Clipboard.text);
		error.onCloseBtn();
		Assert.True(closed);

		// A port with no listener gives a wwwError, which is logged to ErrorLog.txt with the
		// packet's type name and the reason.
		BTBuildHelper.gameServerUrl = "http://127.0.0.1:" + GameHarness.FreePort() + "/";
		NetworkManager.instance.sendPacket(new ToS_heartbeat());
		Assert.True(Until(() => Log("ErrorLog.txt").Contains("ToS_heartbeat"), 10));
		Assert.Contains("error reason : wwwError", Log("ErrorLog.txt"));

		Logger.LogError("no such table: sell_data");
		Assert.Contains("no such table: sell_data", Log("ErrorLog.txt"));
		// Exceptions go to ExceptionLog.txt and also appear on the FrontPanel's DebugLabel.
		Debug.LogException(new InvalidOperationException("broken stage file"));
		Assert.Contains("broken stage file", Log("ExceptionLog.txt"));
		Assert.Contains("broken stage file", pm.transform.Find("FrontPanel/DebugLabel").GetComponent<UILabel>().text);

		// Device build: an error or exception opens the fatal popup, whose OK quits.
		var popup = GameHarness.Open<PopupSystem>();
		Assert.NotNull(popup);
		Assert.Equal("Fail to load Data.\nDALVANO is now closing.\nPlease, try again.", popup.txt_SystemDesc.text);
		GlobalDataManager.UserData.accessToken = "token";
		Ok();
		Assert.True(UnityHost.QuitRequested);
		// The fatal popup's OK asks to quit and clears the token set just before.
		Assert.Null(GlobalDataManager.UserData.accessToken);
	}

	// The scroll test screen; dragging it scales the stage nodes by their distance from the view.
	[Fact]
	public void ScrollTestScreenScalesStagesWhileDragged()
	{
		GameHarness.NewDevice();
		GameHarness.Load(Scenes.TestSceneName);
		UnityHost.Frame();
		var view = GameHarness.Find("UI Root/Camera/Scroll View");
		var manager = view.GetComponent<TestScrollManager>();
		var top = GameHarness.Find("UI Root/Camera/Scroll View/0");
		var third = GameHarness.Find("UI Root/Camera/Scroll View/2");
		Assert.Equal(manager.maxSize, top.transform.localScale.x, 3);
		// At rest, node 0 is at maxSize and node 2 at maxSize minus 0.4.
		Assert.Equal(manager.maxSize - 0.4f, third.transform.localScale.x, 3);

		UnityHost.SetMouse(new Vector3(360, 400), true);
		// The mouse is held from y 400 to y 700, a 300 px drag, which must move the clip offset to
		// -300.
		UnityHost.SetMouse(new Vector3(360, 700), true);
		UnityHost.Run(0.2f);
		Assert.True(view.GetComponent<UIScrollView>().isDragging);
		Assert.Equal(-300f, view.GetComponent<UIPanel>().clipOffset.y, 3);
		// During the drag, node 0 falls to maxSize minus 0.3 and node 2 grows to maxSize minus
		// 0.1.
		Assert.Equal(manager.maxSize - 0.3f, top.transform.localScale.x, 3);
		Assert.Equal(manager.maxSize - 0.1f, third.transform.localScale.x, 3);
		Assert.Equal(-300f, manager.texture.drawCall.dynamicMaterial.floats["_ScrollFactor"], 3);
		// The shader's _ScrollFactor takes the offset, -300, and the texture scale is 1 - 300 ×
		// 0.2 / 912, about 0.9342.
		Assert.Equal(1f - 300f * 0.2f / 912f, manager.texture.transform.localScale.x, 4);
		// Releasing the mouse ends the drag.
		UnityHost.SetMouse(new Vector3(360, 700), false);
		UnityHost.Run(0.2f);
		Assert.False(view.GetComponent<UIScrollView>().isDragging);
	}
}
