using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game as the player does: the server stand-in in this process, a fresh device (data folder, PlayerPrefs),
/// the player's scene builders, frames, taps.
/// </summary>
static class GameHarness
{
	static GameServer.Server server;

	public static GameServer.Server Server
	{
		get
		{
			if (server == null)
			{
				server = GameServer.Server.Start(0, DataFolder.Path);
				BTBuildHelper.gameServerUrl = server.Url;
				BTBuildHelper.dataLoaderUrl = server.Url + "data/";
			}
			return server;
		}
	}

	/// <summary>A device with nothing saved: empty data folder, no objects, the player's scenes registered.</summary>
	public static string NewDevice()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return SameDevice(dir);
	}

	/// <summary>Starts again on the device whose data folder is dir (as after closing the app).</summary>
	public static string SameDevice(string dir)
	{
		_ = Server;
		UnityHost.Reset();
		UnityHost.DataPath = dir;
		GlobalDataManager.ClearUserData();
		SocialFacebook.b_Logined = false;
		SocialFacebook.UserFB_Id = SocialFacebook.UserFB_AccessToken = null;
		Scenes.Register();
		return dir;
	}

	public static void Load(string scene)
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		UnityHost.Frame();
	}

	/// <summary>Runs frames (not paced; each frame first waits for the requests in flight) until done() or the real-time limit.</summary>
	public static bool RunUntil(Func<bool> done, float seconds = 30f)
	{
		var watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				return false;
			UnityHost.Run(0.1f);
		}
		return true;
	}

	/// <summary>Frames of 0.05 s (paced to the real clock when realtime) until done() or the real-time limit.</summary>
	public static bool Until(Func<bool> done, float seconds = 30f, bool realtime = false)
	{
		var watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			if (realtime) UnityHost.RunRealtime(0.05f); else UnityHost.Run(0.05f);
		}
		return true;
	}

	/// <summary>Sends packet through NetworkManager and waits for its answer (at most 20 s).</summary>
	public static T Send<T>(ToS_Base packet, bool realtime = false) where T : ToC_Base
	{
		ToC_Base got = null;
		NetworkManager.instance.sendPacket(packet, r => got = r);
		Assert.True(Until(() => got != null, 20, realtime), "no answer to " + packet.GetType().Name);
		return (T)got;
	}

	class Loader : MonoBehaviour { }

	/// <summary>Master data as the Title scene loads it: MasterData.loadMasterdata from the data server stand-in.</summary>
	public static void LoadMasterData(bool realtime = false)
	{
		bool done = false;
		new GameObject("loader").AddComponent<Loader>().StartCoroutine(MasterData.instance.loadMasterdata(ok => done = true));
		Assert.True(Until(() => done, 60, realtime), "master data");
	}

	/// <summary>A loopback port nothing listens on.</summary>
	public static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public static GameObject Find(string path) => Commands.FindObject(path);

	public static void Tap(string path)
	{
		var go = Find(path);
		Assert.True(go != null, "no active object " + path);
		UICamera.Tap(go);
		UnityHost.Frame();
	}

	/// <summary>
	/// Starts the game on a new device (or again on the device whose data folder is dir) and runs the Title scene as the player
	/// does: answers the language choice, taps the guest button and confirms (or the Facebook button), agrees to the terms, skips the intro (or waits it
	/// out on the first run, where Skip is hidden), until the Episode scene's PanelEpisode has its lounge reply.
	/// Any other popup or a logged exception on the way fails the test with its text.
	/// </summary>
	public static void StartToLobby(string dir = null, bool facebook = false)
	{
		if (dir == null) NewDevice(); else SameDevice(dir);
		GlobalDataManager.maxEpisodeCount = 0;
		Answered.Clear();
		MassMessagesRead.Clear();
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text + "\n" + trace); };
		Application.logMessageReceived += log;
		try
		{
			Load("Title");
			var watch = Stopwatch.StartNew();
			while (true)
			{
				UnityHost.Frame();
				if (InLobby()) break;
				Assert.True(errors.Count == 0, "exception on the way to the lobby: " + string.Join(" | ", errors));
				Assert.True(watch.Elapsed.TotalSeconds < 60, "no lobby within 60 s (scene " + UnityHost.ActiveScene + ")\n" + Commands.Show(""));
				var lang = Open<PopupSettingLang>();
				var sys = Open<PopupSystem>();
				var terms = Open<PopupTermsOfUse>();
				if (lang != null) TapNow(lang.btn_Ok.gameObject);
				else if (sys != null && !MassMessage(sys))
				{
					Assert.True(sys.txt_SystemDesc.text == Localization.Get("POP_GUESTLOGIN_ING"), "popup: " + sys.txt_SystemDesc.text);
					TapNow(sys.btn_SystemOK.gameObject);
				}
				else if (terms != null) TapNow(Find("btn_AgreeAll"));
				else if (Find("TitleManager/btn_GSLogin") != null) TapNow(Find(facebook ? "TitleManager/btn_FBLogin" : "TitleManager/btn_GSLogin"));
				else if (Find("UI Root/Intro/Skip") != null) TapNow(Find("UI Root/Intro/Skip"));
			}
		}
		finally { Application.logMessageReceived -= log; }
	}

	/// <summary>The open popup of class T: the active object PopupManager/T(Clone).</summary>
	public static T Open<T>() where T : Component
	{
		var go = Find("PopupManager/" + typeof(T).Name + "(Clone)");
		return go != null ? go.GetComponent<T>() : null;
	}

	/// <summary>What the last StartToLobby tapped, in order (button names).</summary>
	public static readonly List<string> Answered = new List<string>();

	static void TapNow(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return;
		Answered.Add(go.name);
		UICamera.Tap(go);
	}

	// The Episode scene is loaded and its PanelEpisode (once the scene holds one) has the lounge reply and its mass messages are read.
	static bool InLobby()
	{
		if (UnityHost.ActiveScene != "Episode") return false;
		var panel = UnityEngine.Object.FindObjectOfType<PanelEpisode>();
		if (panel == null) return Find("UI Root") != null;
		return GlobalDataManager.maxEpisodeCount > 0 && PastMassMessages(); // set from the lounge reply
	}

	/// <summary>The mass messages shown since the last StartToLobby, in order (their text).</summary>
	public static readonly List<string> MassMessagesRead = new List<string>();
	static PopupSystem lastMassMessage;

	static bool MassMessage(PopupSystem p) => p.type == SYSTEMPOPUP_TYPE.SYSTEM_GACHA_OK || p.type == SYSTEMPOPUP_TYPE.SYSTEM_GACHA_A_OK;

	/// <summary>
	/// After the lounge reply: taps OK on the mass message a user's first lobby shows (PanelEpisode.ShowMassMessage), as the player
	/// does; true once none is left to show.
	/// </summary>
	public static bool PastMassMessages()
	{
		var sys = Open<PopupSystem>();
		if (sys != null && MassMessage(sys) && sys != lastMassMessage)
		{
			lastMassMessage = sys;
			MassMessagesRead.Add(sys.txt_GachaDesc.GetComponent<UILabel>().text);
			UICamera.Tap(sys.btn_SystemOK.gameObject);
		}
		return Singleton<UIManager>.instance.list_MassMessage.Count == 0 && (sys == null || !MassMessage(sys));
	}
}
