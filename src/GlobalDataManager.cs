/// <summary>
/// State shared across scenes: the logged-in user's data, and the stage or challenge being played.
/// </summary>
public static class GlobalDataManager
{
	public static UserData UserData = new UserData();

	// Challenge mode
	public static ToC_challengescene challengeResponse;
	public static ToC_challengepopup challengePopup;
	public static object prevResponse;
	public static int eventTplId;
	public static int timeLimit;

	// Episode map
	public static int maxEpisodeCount;
	public static int maxStageCount;
	public static int mapType;

	// The stage about to be played and its start options
	public static string episodeFilename = string.Empty;
	public static int mapIndex;
	public static int bestScore;
	public static bool match_Character;
	public static bool keyBlockGen;
	public static int keyBoxGrade;
	public static int maxKeyBlockCount;
	public static bool plus3;
	public static bool superBomb;
	public static bool boosterDoubleBlk;
	public static bool swap;
	public static int swap_Count;
	public static int skillFailCount;
	public static int beforeGameStartMyCoin;
	public static bool clearFromFinale;
	public static bool b_ForceFail;
	public static string curSetId;
	public static string reservecdLobbyBGM;

	public static void ClearUserData()
	{
		UserData = new UserData();
	}
}
