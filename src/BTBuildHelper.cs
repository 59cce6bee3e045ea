using System;

/// <summary>
/// Build settings. Assets come from Resources (no asset bundles are served); the two server URLs come from the environment
/// (GAME_SERVER_URL, DATA_SERVER_URL) and default to the local server stand-in, which serves both.
/// </summary>
public static class BTBuildHelper
{
	public static bool b_HighFlag;
	public static bool b_UsingLocalAsset = true;
	public static string gameServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:18080/";
	public static string dataLoaderUrl = Environment.GetEnvironmentVariable("DATA_SERVER_URL") ?? "http://127.0.0.1:18080/data/";
}
