using System;
using System.Diagnostics;
using System.IO;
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
		Scenes.Register();
		return dir;
	}

	public static void Load(string scene)
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		UnityHost.Frame();
	}

	/// <summary>Runs frames, paced to the real clock so that the server's replies arrive, until done() or the limit.</summary>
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

	public static GameObject Find(string path) => Commands.FindObject(path);

	public static void Tap(string path)
	{
		var go = Find(path);
		Assert.True(go != null, "no active object " + path);
		UICamera.Tap(go);
		UnityHost.Frame();
	}
}
