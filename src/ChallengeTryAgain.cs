using UnityEngine;

/// <summary>
/// The challenge stage's end when time runs out: the score, then try the stage again or go back
/// to the challenge screen.
/// </summary>
public class ChallengeTryAgain : MonoBehaviour
{
	public BTLabel txt_Score;
	public UIButton btn_Retry;
	public UIButton btn_Exit;

	bool b_Clicked;

	void Awake()
	{
		btn_Retry.onClick.Add(new EventDelegate(Clicked_Retry));
		btn_Exit.onClick.Add(new EventDelegate(Clicked_Exit));
	}

	public void showPopup(ToC_challengeend res)
	{
		b_Clicked = false;
		txt_Score.text = StringHelper.toMonetaryString((int)GameManager.instance.statistics.lastScore);
		gameObject.SetActive(true);
	}

	public void Clicked_Retry()
	{
		if (b_Clicked)
			return;
		b_Clicked = true;
		gameObject.SetActive(false);

		ChallengeStageInfo info = new ChallengeStageInfo();
		info.eventTplId = GlobalDataManager.eventTplId;
		info.stage = GlobalDataManager.mapIndex;
		PopupGameStart.sendChallengePopup(info);
	}

	public void Clicked_Exit()
	{
		if (b_Clicked)
			return;
		b_Clicked = true;
		// The challenge screen is built from a fresh challengescene answer, so it holds this stage's score.
		Singleton<NetworkManager>.instance.sendPacket(new ToS_challengescene(), (ToC_Base res) =>
		{
			GlobalDataManager.challengeResponse = res as ToC_challengescene;
			Singleton<SceneManager>.instance.ChangeScene("Challenge");
		});
	}
}
