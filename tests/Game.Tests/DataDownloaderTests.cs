/*
 * Runs DataLoader.Init as a coroutine, as the Title scene does, and checks the files it leaves in
 * persistentDataPath and the PlayerPrefs shas it records. One test uses the harness data server.
 * The other swaps BTBuildHelper.dataLoaderUrl to a local HttpListener that serves a one-file list,
 * and Dispose restores the URL for later tests. Each test starts from GameHarness.NewDevice, so
 * nothing downloaded earlier is counted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>DataLoader (DataDownloader.cs) fetching data/ from the data server, as the Title scene starts it.</summary>
public class DataDownloaderTests : IDisposable
{
	/// <summary>
	/// An empty MonoBehaviour used only to host the coroutine.
	/// </summary>
	class Runner : MonoBehaviour { }

	/// <summary>
	/// Built when the test class is created, from the harness server's URL, so that Dispose can put
	/// the loader back on it.
	/// </summary>
	readonly string savedUrl = GameHarness.Server.Url + "data/";

	public void Dispose() => BTBuildHelper.dataLoaderUrl = savedUrl;

	/// <summary>
	/// Starts Init on a new GameObject and pumps frames until the wrapper coroutine sets ended. It
	/// fails after 60 simulated seconds.
	/// </summary>
	static DataLoader Load()
	{
		var loader = new DataLoader();
		bool ended = false;
		System.Collections.IEnumerator run() { yield return loader.Init(); ended = true; }
		new GameObject("runner").AddComponent<Runner>().StartCoroutine(run());
		Assert.True(GameHarness.RunUntil(() => ended, 60f));
		return loader;
	}

	[Fact]
	public void DownloadsEveryListedFileAndDropsFilesNoLongerListed()
	{
		GameHarness.NewDevice();
		string dir = Application.persistentDataPath;
		// A stale file that the server list does not name. The loader must delete it.
		File.WriteAllText(Path.Combine(dir, "old.db"), "stale");
		var loader = Load();
		Assert.Equal(LoadingStatus.done, loader.loadingStatus);
		Assert.False(File.Exists(Path.Combine(dir, "old.db")));
		foreach (var file in loader.serverFileList.files)
		{
			// Only .db files are checked for a file on disk and its stored sha.
			if (!file.basename.EndsWith(".db"))
				continue;
			Assert.True(File.Exists(Path.Combine(dir, file.basename)), file.basename);
			Assert.Equal(file.gitsha, PlayerPrefs.GetString(DataLoader.masterDataPlayerPrefKey + file.basename));
		}
		// Guards against an empty list, which would let the loop above pass without checking
		// anything.
		Assert.Contains(loader.serverFileList.files, f => f.basename.EndsWith(".db"));
	}

	[Fact]
	public void RefusesAFileWhoseShaDoesNotMatch()
	{
		GameHarness.NewDevice();
		string dir = Application.persistentDataPath;
		// Binds port 0 to get a free port from the system, then releases it for the HttpListener.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		var http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		Task.Run(async () =>
		{
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				// GetContextAsync throws once the listener stops, and that ends the loop.
				try { ctx = await http.GetContextAsync(); } catch { return; }
				// info.json gets a list naming Test.db with size 4. Every other path gets the
				// 4-byte body "data", which the test expects to fail the gitsha check.
				byte[] body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath.EndsWith("info.json")
					? "{\"files\":[{\"origin\":\"Test.db\",\"basename\":\"Test.db\",\"gitsha\":\"0000000000000000000000000000000000000000\",\"filePath\":\"Test.db\",\"size\":4}]}"
					: "data");
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
		});
		try
		{
			BTBuildHelper.dataLoaderUrl = "http://127.0.0.1:" + port + "/";
			var loader = Load();
			Assert.Equal(LoadingStatus.uncompletedDownload, loader.loadingStatus);
			Assert.False(File.Exists(Path.Combine(dir, "Test.db")));
			// The default "First" comes back, so no sha was stored for the refused file.
			Assert.Equal("First", PlayerPrefs.GetString(DataLoader.masterDataPlayerPrefKey + "Test.db", "First"));
		}
		finally
		{
			// Stops the listener even when an assertion fails, which ends the serving task.
			http.Stop();
		}
	}
}
