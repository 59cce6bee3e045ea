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

	/// <summary>Master data as the Title scene loads it (once per process).</summary>
	static void LoadMasterData()
	{
		if (MasterData.instance.isLoaded) return;
		bool done = false;
		var host = new GameObject("loader").AddComponent<Host>();
		host.StartCoroutine(MasterData.instance.loadMasterdata(ok => done = true));
		Assert.True(GameHarness.RunUntil(() => done, 60), "master data");
		UnityEngine.Object.Destroy(host.gameObject);
	}

	/// <summary>A new device in the lobby: the Episode scene started without the Title, so PanelEpisode logs in as a guest itself.</summary>
	static PanelEpisode ToLobby()
	{
		GameHarness.NewDevice();
		LoadMasterData();
		GameHarness.Load("Episode");
		Assert.True(GameHarness.RunUntil(() => EpisodeManager.episode != null && EpisodeManager.episode.list_StageIcon.Count == 17, 30), "lounge");
		UnityHost.Run(3f);
		return EpisodeManager.episode;
	}

	[Fact]
	public void EnterLobby()
	{
		ToLobby();
		output.WriteLine(Commands.Show(""));
	}
}
