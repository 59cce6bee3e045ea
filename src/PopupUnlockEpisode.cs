/*
 * Asks the server to open the next episode, paid with stars or, when at least 10 rubies are held,
 * with rubies, then stores the reply and loads the Episode scene. b_Request blocks a second send
 * until the closing animation's callback clears it.
 */
using UnityEngine;

public class PopupUnlockEpisode : MonoBehaviour
{
	private EpisodeData epData;

	private bool b_Request;

	public void Init(EpisodeData _epData)
	{
		epData = _epData;
	}

	private void EpisodeOpenRequest(int _rubyOpenFlag)
	{
		if (!b_Request)
		{
			b_Request = true;
			ToS_episodeopen toS_episodeopen = new ToS_episodeopen();
			toS_episodeopen.rubyOpenFlag = _rubyOpenFlag;
			Singleton<NetworkManager>.instance.sendPacket(toS_episodeopen, delegate(ToC_Base res)
			{
				ToC_episodeopen toC_episodeopen = res as ToC_episodeopen;
				// Each reply value is stored minus one, e.g. a maxEpisode of 3 becomes 2.
				GlobalDataManager.UserData.userMaxEpisode = toC_episodeopen.maxEpisode - 1;
				GlobalDataManager.UserData.userMaxStage = toC_episodeopen.maxStage - 1;
				GlobalDataManager.UserData.userCurEpisode = toC_episodeopen.maxEpisode - 1;
				GlobalDataManager.UserData.userCurStage = toC_episodeopen.maxStage - 1;
				Close();
				Singleton<UIManager>.instance.b_UnlockFlag = true;
				Singleton<SceneManager>.instance.ChangeScene("Episode");
			});
		}
	}

	private void Close()
	{
		Singleton<PopupManager>.instance.Close(base.transform.gameObject, 0.3f, delegate
		{
			b_Request = false;
		});
	}

	public void Clicked_OpenTypeStar()
	{
		EpisodeOpenRequest(0);
	}

	public void Clicked_OpenTypeRuby()
	{
		// With fewer than 10 rubies the click does nothing.
		if (GlobalDataManager.UserData.userRuby >= 10)
		{
			EpisodeOpenRequest(1);
		}
	}

	public void Clicked_Close()
	{
		Close();
	}
}
