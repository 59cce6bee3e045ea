/*
 * Places and animates the player's profile bubble above the current stage. Set_Profile reads the
 * character's height from the shared height table into heightOfCha, and each later positioning
 * call lifts the bubble by heightOfStage plus that height, so Set_Profile should run first. The
 * move and jump mirror the character's own motion and play the stage-move sound.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class MyProfile : MonoBehaviour {
	public TweenAlpha ta_Profile;
	public TweenScale ts_Profile;
	public FriendProfile obj_FriendProfile;

	private float heightOfCha;
	private float heightOfStage = 70;//For Add Bubble Height

	public void Set_Profile(int _stage) {
		// Removes six characters from index 4 and then the first two, leaving characters 2–3;
		// "AB12CDEFGH" becomes "AB12" and then "12". The code needs at least ten characters.
		string code = GlobalDataManager.UserData.userCharCode.Remove(4,6);
		code = code.Remove(0,2);

		 // When the key is missing, heightOfCha keeps its earlier value.
		 if( STAGEPOSITION.StageChaHeight.list_StatgeChaHeight.ContainsKey( code ) ) {
			 heightOfCha = STAGEPOSITION.StageChaHeight.list_StatgeChaHeight[code];
		 }

		obj_FriendProfile.SetProfilesForStage (_stage);
	}

	public void Set_ProfilePosition(int _episodeIndex , int _maxStage ) {
		Set_ProfilePosition(STAGEPOSITION.StagePosition.GetStagePosition(_maxStage));

		// The bubble stays active only on the episode matching the user's highest episode.
		if (_episodeIndex == GlobalDataManager.UserData.userMaxEpisode) {
			this.transform.gameObject.SetActive (true);		
		} else {
			this.transform.gameObject.SetActive (false);
		}
	}

	public void Set_ProfilePosition(StageIcon stage) {
		Set_ProfilePosition(stage.transform.localPosition);
	}

	public void Set_ProfilePosition(Vector3 pos) {
		transform.localPosition = pos + new Vector3(0, heightOfStage + heightOfCha, 0);
	}

	#region MoveTo

	public void MoveTo_Profile(int _startIndex, int _purIndex) {

		Vector3 startPosition = STAGEPOSITION.StagePosition.GetStagePosition(_startIndex);
		Vector3 purPosition = STAGEPOSITION.StagePosition.GetStagePosition(_purIndex);

		MoveTo_Profile(startPosition, purPosition);
	}

	public void MoveTo_Profile(Vector3 _startPos, Vector3 _purPos) {

		transform.localPosition = _startPos + new Vector3(0, heightOfStage+heightOfCha, 0);
		transform.DOLocalMove(_purPos + new Vector3(0,heightOfStage+heightOfCha,0), 1).SetEase(Ease.InCubic);

		Singleton<SoundManager>.instance.PlaySound("main_nextstage_move", false, 0f, true);

	}
	#endregion

	#region JumpTo

	public void JumpTo_Profile(int _startIndex) {

		Vector3 startPosition = STAGEPOSITION.StagePosition.GetStagePosition(_startIndex) + new Vector3(0, heightOfStage+heightOfCha, 0);
		// Integer division picks the episode lock, so stage 20 goes to lock 1, landing 15 units
		// below it.
		Vector3 purPosition = STAGEPOSITION.EpisodeLockPosition.GetLockPosition (_startIndex / 17) + new Vector3 (0, -15f, 0);

		transform.localPosition = startPosition;
		transform.DOLocalJump (purPosition, 50f, 1, 1).SetEase(Ease.InOutQuart);

		// Delayed 0.5 s and lasting 0.5 s, the fade and shrink finish with the one-second jump.
		ta_Profile.from = 1.0f;
		ta_Profile.to = 0.0f;
		ta_Profile.delay = 0.5f;
		ta_Profile.duration = 0.5f;
		ta_Profile.enabled = true;
		ta_Profile.ResetToBeginning ();

		ts_Profile.from = Vector3.one;
		ts_Profile.to = Vector3.zero;
		ts_Profile.delay = 0.5f;
		ts_Profile.duration = 0.5f;
		ts_Profile.enabled = true;
		ts_Profile.ResetToBeginning ();

		Singleton<SoundManager>.instance.PlaySound("main_nextstage_move", false, 0f, true);

	}

	#endregion

	public void Set_Visible(bool _visible) {

		if(_visible) {
			transform.localScale = Vector3.one;
			gameObject.GetComponent<UIPanel>().alpha = 1.0f;
		} else {
			transform.localScale = Vector3.zero;
			gameObject.GetComponent<UIPanel>().alpha = 0;
		}

	}

	/// <summary>
	/// Deactivates the shared EpisodeManager.Guard object.
	/// </summary>
	public void FinishedCallBack()
	{
		EpisodeManager.Guard.SetActive (false);
	}
}
