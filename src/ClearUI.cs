/*
 * Fills the stage-clear result panel with the stage number, score, star reveal, coin and key
 * rewards and the bonus lines, and routes its buttons back to the stage popup or the Episode
 * scene. Awake spawns the joyful character and sizes the layout by whether a key block was
 * generated. Each button handler waits 0.3 seconds through UIManager.DelayOperation and uses a
 * flag to ignore repeat taps in that window.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using System.Collections.Generic;

public class ClearUI : MonoBehaviour {
	public Transform characterPos;
	public BTLabel txt_StageNum;
	public BTLabel txt_shadow;
	public BTLabel txt_ScoreNum;
	public BTLabel txt_ChaBonusScoreNum;
	public BTLabel txt_RewardNum;
	public UISprite img_Rewardicon;
	public BTLabel txt_SkillBonusRewardNum;
	public BTLabel txt_KeyNum;
	public BTLabel txt_KeyBonusNum;
	public UISprite img_KeyBonusIcon;
	public BTLabel txt_NextBtn; 
	public GameObject obj_BestScore;
	public UISprite bg;
	public GameObject objKey;
	public GameObject btns;
	public UISprite imgBoard;
	public GameObject txtStageBonus;
	public Transform rewardParent;
	Animator shakeAnimator;
	public List<GameObject> list_Star;

	bool b_Closing = false;


	string currentVoice;
	System.Action frontUICloseCallBack;

	public BottomFriendRank BottomFriendRank;

	public void Awake() {
		shakeAnimator = transform.GetComponent<Animator>();
		SetCharacter();
		setupMysteryBoxResult ();
	}

	/// <summary>
	/// With a key block, the background is 800 tall, the buttons sit at y 0, the board is 178 tall
	/// and the key row is shown. Without one, the values are 750, 50 and 126 and the key row is
	/// hidden.
	/// </summary>
	void setupMysteryBoxResult(){
		bool isKey = true;
		int adjustedBgHeight = GlobalDataManager.keyBlockGen ? 800 : 750;
		int adjustedBtnPos = GlobalDataManager.keyBlockGen ? 0 : 50;
		int adjustedBoardHeight = GlobalDataManager.keyBlockGen ? 178 : 126;
		if (GlobalDataManager.keyBlockGen == isKey) {
			txtStageBonus.SetActive(true);
			objKey.SetActive(true);
		} else {
			txtStageBonus.SetActive(false);
			objKey.SetActive(false);
		}
		bg.height = adjustedBgHeight;
		btns.transform.localPosition = new Vector3(btns.transform.localPosition.x, adjustedBtnPos, btns.transform.localPosition.z);
		imgBoard.height = adjustedBoardHeight;
	}

	public void FrontClearUICloseCallBack(System.Action _frontUICloseCallBack) {
		this.frontUICloseCallBack = _frontUICloseCallBack;
	}

	/// <summary>
	/// The stage index is shown one-based, so index 0 reads as stage 1.
	/// </summary>
	public void setStageNum() {
		this.txt_StageNum.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
		this.txt_shadow.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
	}

	/// <summary>
	/// Every seventeenth stage switches the label to the next-episode text, for example indexes 16
	/// and 33.
	/// </summary>
	public void setNextBtn() {
		if (GlobalDataManager.UserData.userCurStage % 17 == 16) {
			this.txt_NextBtn.text = "RESULT_CLEAR_NEXTEP";
		}
		else {
			this.txt_NextBtn.text = "RESULT_CLEAR_NEXT";
		}
	}

	private SkeletonAnimation clear_CHA;
	void SetCharacter() {
		if(clear_CHA != null) {
			Destroy(clear_CHA.gameObject);
		}
		clear_CHA = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, characterPos, new Vector3(-145, 80, 0), new Vector3(0.5f, 0.5f, 0f), 16);
		currentVoice = GOHelper.setCharacterAnimation(clear_CHA, "JOY", true, true);
	}

	bool b_ButtonClicked = false;
	/// <summary>
	/// Re-opens the start popup for the same stage. On the popup's success path, the top UI is
	/// restored and this panel hides. The other path returns to the Episode scene. Both paths clear
	/// the tap guard.
	/// </summary>
	public void Clicked_TryAgain() {
		if (b_ButtonClicked)
			return;

		b_ButtonClicked = true;

		Singleton<UIManager>.instance.DelayOperation(0.3f, ()=>{
			Singleton<SoundManager>.instance.StopSound(currentVoice);

			if (frontUICloseCallBack != null) {
				frontUICloseCallBack();
			}

            PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, () => {
				var PopupManagerInst = Singleton<PopupManager>.instance;
				PopupManagerInst.panelUITop.gameObject.SetActive(true);
				PopupManagerInst.panelUITop.SetTopUI();

				this.b_ButtonClicked = false;

				this.transform.gameObject.SetActive(false);
			},
			() =>{
				b_ButtonClicked = false;
				changeSceneToEpisode();
			}, false);
		});
	}

	void changeSceneToEpisode() {
		if(Singleton<UIManager>.instance.stageType == "finale"){
			GlobalDataManager.clearFromFinale = true;
		}

		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}

	/// <summary>
	/// Records the next stage index so the Episode scene can open it.
	/// </summary>
	public void Clicked_NextStage() {
		if (this.b_ButtonClicked)
			return;

		this.b_ButtonClicked = true;

		Singleton<UIManager>.instance.DelayOperation(0.3f, ()=>{
			this.b_ButtonClicked = false;
			Singleton<SoundManager>.instance.StopSound(currentVoice);
			Singleton<UIManager>.instance.lastOpenStageIndex = GlobalDataManager.UserData.userCurStage + 1;

			changeSceneToEpisode();
		});
		
	}

	/// <summary>
	/// Uses its own b_Closing flag, so it does not block Clicked_TryAgain or Clicked_NextStage.
	/// </summary>
	public void Clicked_Close() {
		if (b_Closing)
			return;

		b_Closing = true;
		Singleton<UIManager>.instance.DelayOperation(0.3f, ()=>{
			b_Closing = false;
			Singleton<SoundManager>.instance.StopSound(currentVoice);
			changeSceneToEpisode();
		});
	}

	/// <summary>
	/// Hides all stars, waits one second, then reveals the earned stars 0.3 seconds apart, each
	/// with a numbered sound (01, 02, and so on) and a shake. With maxStarCnt 3 and starCnt 2,
	/// stars 0 and 1 appear and star 2 stays hidden.
	/// </summary>
	public IEnumerator Cor_SetStar(int starCnt) {
		for (int i = 0; i < this.list_Star.Count; i++) {
			this.list_Star[i].SetActive(false);
		}

		yield return new WaitForSeconds(1f);

		for (int i = 0; i < IngameDefines.maxStarCnt; ++i) {
			int idx = i + 1;
			if (idx <= starCnt) {
				Singleton<SoundManager>.instance.PlaySound(string.Format("game_mission_clear_{0:D2}", idx), false);
				this.list_Star[i].SetActive(true);
				shakeAnimator.Play("Shake", 0, 0);
				yield return new WaitForSeconds(0.3f);
			}
			else {
				this.list_Star[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// The best-score marker appears only when the score is strictly greater than the stored best.
	/// </summary>
	public void setScore(int score) {
		if (score > GlobalDataManager.bestScore) {
			this.obj_BestScore.SetActive(true);
		}
		this.txt_ScoreNum.text = score.toMonetaryString();
	}

	public void setChaBonusScore(CharacterData _data) {
		txt_ChaBonusScoreNum.Format("INGAME_CLEAR_PT_BONUS", GameManager.instance.statistics.GetPreCharacterSkillRatio().ToString("N1"));
	}

	public void setCoinPoint(int point) {
		txt_RewardNum.text = "x" + point;
	}

	/// <summary>
	/// Shows the skill coin bonus only for the CLEAR_GET_COIN skill with no skill failures, using
	/// the second skill value. Otherwise it turns off string-table use, empties the text and shifts
	/// the reward group 12 to the right.
	/// </summary>
	public void setSkillBonusCoin() {
		GameManager gm = GameManager.instance;
		if (SkillManager.skillType == SKILL_TYPE.CLEAR_GET_COIN && GlobalDataManager.skillFailCount == 0) {
			txt_SkillBonusRewardNum.Format("INGAME_CLEAR_SK_BONUS", SkillManager.list_SkillValue[1].ToString("N1"));
			rewardParent.localPosition = Vector3.zero;
		}
		else {
			txt_SkillBonusRewardNum.usingStrTable = false;
			txt_SkillBonusRewardNum.text = string.Empty;
			rewardParent.localPosition = new Vector3 (12, 0, 0);
		}
	}

	public void setKeyCount(int keyCount) {
		this.txt_KeyNum.text = "x" + keyCount;
	}

	/// <summary>
	/// With a character match, shows a x2 key bonus with today's sprite. Otherwise it hides both
	/// the text and the icon.
	/// </summary>
	public void setKeyBonus() {
		if (GlobalDataManager.match_Character) {
			txt_KeyBonusNum.text = "(       x" + 2 + ")";
			img_KeyBonusIcon.spriteName = GOHelper.GetTodaysBTSpriteName();
		} else {
			txt_KeyBonusNum.gameObject.SetActive (false);
			img_KeyBonusIcon.gameObject.SetActive (false);
		}
	}
}
