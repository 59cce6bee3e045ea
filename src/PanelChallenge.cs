/*
 * Unity component that holds references to UI labels and sprites; its back handler leaves this
 * panel for the Episode scene.
 */
using UnityEngine;

public class PanelChallenge : MonoBehaviour {
	public UILabel txt_MiniStory;

	public UI2DSprite img_MyProfile;
	public UISprite img_MyTrophy;
	public UILabel txt_RankDesc;
	public UILabel txt_RankNum;
	public UILabel txt_MyName;
	public UILabel txt_MyScore;

	public void Init() {
	}

	void SetMyRank() {
	}

	#region Button events
	/// <summary>
	/// Loads the Episode scene through the shared SceneManager singleton.
	/// </summary>
	public void Clicked_Back() {
		Singleton<SceneManager>.instance.ChangeScene("Episode", null);
	}
	#endregion
}
