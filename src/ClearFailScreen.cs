/*
 * Drives the end-of-stage overlay: a clear screen with an animated experience bar and a fail
 * screen that explains why the stage ended. Callers store level and experience with setLevelExp
 * before showClearScreen, because the ExpBarAnimation coroutine reads those fields and the bar
 * value setLevelExp leaves behind. For a no-space failure, CreateEmptyBlockUI and
 * SetFocusNextBlockUI lift the empty board cells and the next-block preview above the dim layer,
 * and the public Reset methods undo both. Every show call stores a callback that onClick runs
 * after hiding all panels.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class ClearFailScreen : MonoBehaviour {
	public GameObject clearScreen;
	public GameObject failScreen;
	public GameObject dimmed;
	public GameObject Btn_Next;
	public GameObject eff_LvUp;
	public BTLabel txt_Level;
	public BTLabel txt_Tier;
	public UIProgressBar img_ExpBar;
	public UISprite img_UpExpBar;
	public BTLabel txt_ExpValue;
	public BTLabel txt_ExpUpAmount;
	public BTLabel txt_CharName;
	public GameObject obj_ScoreUp;
	public BTLabel txt_Before;
	public BTLabel txt_After;
	public GameObject obj_NoTurn;
	public GameObject obj_NoSpace;
	public BTLabel txt_LevelUpDesc;
	public GameObject obj_max;
	public GameObject obj_Speech;

	private SkeletonAnimation sa;
	private Action onClickAction;

	int level;
	int tier;
	int prevExp;
	int curExp;

	/// <summary>
	/// Hides every panel so the overlay starts blank until one of the show methods turns its parts
	/// on.
	/// </summary>
	void Awake() {
		this.dimmed.SetActive(false);
		this.Btn_Next.SetActive(false);
		this.clearScreen.SetActive(false);
		this.failScreen.SetActive(false);
		this.obj_NoTurn.SetActive(false);
		this.obj_NoSpace.SetActive(false);
	}

	/// <summary>
	/// Hides every panel before running the stored callback, so the callback sees a closed overlay.
	/// With no callback stored, it only hides.
	/// </summary>
	public void onClick() {
		this.dimmed.SetActive(false);
		this.Btn_Next.SetActive(false);
		this.clearScreen.SetActive(false);
		this.failScreen.SetActive(false);
		this.obj_NoTurn.SetActive(false);
		this.obj_NoSpace.SetActive(false);

		if (this.onClickAction != null) {
			this.onClickAction();
		}
	}

	/// <summary>
	/// Replaces any earlier callback, so only the most recent show call's action runs on click. The
	/// bar animation starts from whatever value setLevelExp left on img_ExpBar.
	/// </summary>
	public void showClearScreen(Action clickAction) {
		this.gameObject.SetActive(true);
		this.dimmed.SetActive(true);
		this.Btn_Next.SetActive(true);

		this.onClickAction = clickAction;

		this.clearScreen.gameObject.SetActive(true);
		this.obj_ScoreUp.SetActive(false);

		Singleton<SoundManager>.instance.PlaySound("fanfare_mission_clear", false);  // SOUND - 미션 완료 팡파레

		StartCoroutine(GameManager.instance.CorPlayClearBGM(2f));

		StartCoroutine(this.ExpBarAnimation());

	}

	/// <summary>
	/// Unlike the clear screen, this leaves the dim layer off. A no-space failure dims through
	/// GameManager instead, and only in non-TIMELIMIT stages. Reasons other than NoRoom and TurnEnd
	/// only show the bare fail panel.
	/// </summary>
	public void showFailScreen(EndReason endReason, Action clickAction) {
		GameManager gm = GameManager.instance;

		this.gameObject.SetActive(true);
		this.dimmed.SetActive(false);
		this.Btn_Next.SetActive(true);

		this.onClickAction = clickAction;

		this.failScreen.gameObject.SetActive(true);

		if (endReason == EndReason.NoRoom) {
			if (Singleton<UIManager>.instance.stageType != "TIMELIMIT") {
				StartCoroutine(this.ProcessNoSpace());
			}
			else {
				// TIMELIMIT stages skip the empty-cell highlight. They report the stage end to the
				// server and pass the response, cast to ToC_challengeend, to the try-again popup.
				gm.sendStageEndChallenge(1, res => {
					gm.challengeTryAgain.showPopup(res as ToC_challengeend);
				});
			}
		}
		else if (endReason == EndReason.TurnEnd) {
			this.obj_NoTurn.SetActive(true);

			Singleton<SoundManager>.instance.PlaySound("game_fail_zero", false, 1.7f);
			
			// Hides the effect object under the effect root with this name. Find returns null if
			// it is absent, and the .gameObject access would then throw.
			GameObject turnCha = EffectHelper.effectRoot.Find("TurnCha_Notenough").gameObject;
			turnCha.SetActive(false);
		}
	}

	/// <summary>
	/// Dims the board, waits half a second, then highlights the empty cells and the next block, and
	/// only then shows the no-space panel.
	/// </summary>
	private IEnumerator ProcessNoSpace() {
		
		GameManager gm = GameManager.instance;
		gm.setDimmedMode(true, true);

		yield return new WaitForSeconds(0.5f);

		Singleton<SoundManager>.instance.PlaySound("game_fail_block_drop", false);  // SOUND - 블록 놓을 공간 부족 실패

		CreateEmptyBlockUI();

		SetFocusNextBlockUI();

		this.obj_NoSpace.SetActive(true);
		
	}

	/// <summary>
	/// Cells are indexed [x, y], so j runs over xSize and i over ySize. Only cells whose dolStat is
	/// NONE are empty, and their space layers move to the front layer. The overlay is then raised
	/// as well so it stays above the dim.
	/// </summary>
	private void CreateEmptyBlockUI() {
		GameManager gm = GameManager.instance;

		for(int i = 0; i< IngameDefines.ySize; i++) {
			for(int j = 0; j < IngameDefines.xSize; j++) {
				if (gm.board.cells[j,i].dolStat == EN_DSTAT.NONE) {
					gm.board.cells[j,i].tile.showSpaceLayer(true);
					gm.setFrontLayer(gm.board.cells[j,i].tile.transform.Find("spaceLayer").gameObject, true);
				}
			}
		}
		gm.setFrontUILayer(this.transform.gameObject, true);
	}

	/// <summary>
	/// Reverses CreateEmptyBlockUI for the cells that are still empty. The board must not have
	/// changed in between, or some cells keep their highlight.
	/// </summary>
	public void ResetEmptyBlockUI() {
		GameManager gm = GameManager.instance;
		for(int i = 0; i< IngameDefines.ySize; i++) {
			for(int j = 0; j < IngameDefines.xSize; j++) {
				if (gm.board.cells[j,i].dolStat == EN_DSTAT.NONE) {
					gm.board.cells[j,i].tile.showSpaceLayer(false);
					gm.setFrontLayer(gm.board.cells[j,i].tile.gameObject, false);
				}
			}
		}
		gm.setFrontUILayer(this.transform.gameObject, false);
	}

	/// <summary>
	/// Hides the shadow behind the next-block preview and moves the preview to the front UI layer
	/// so it stays visible through the dim.
	/// </summary>
	private void SetFocusNextBlockUI() {
		GameManager gm = GameManager.instance;

		gm.blockUI.getNextBGShadowObject().SetActive(false);

		gm.setFrontUILayer(gm.blockUI.getNextObject(), true);
	}

	/// <summary>
	/// Turning the preview off and on again makes Unity run its components' OnDisable and OnEnable
	/// after the layer change.
	/// </summary>
	public void ResetFocusNextBlockUI() {
		GameManager gm = GameManager.instance;
		gm.blockUI.getNextBGShadowObject().SetActive(true);
		gm.setDimmedMode(false, true);
		gm.setFrontUILayer(gm.blockUI.getNextObject(), false);
		gm.blockUI.getNextObject().SetActive(false);
		gm.blockUI.getNextObject().SetActive(true);
	}

	/// <summary>
	/// Spawns the player's character under this overlay and returns the voice file name from its
	/// animation setup so the caller can play or stop it. Codes containing "SK" place the speech
	/// bubble at a fixed y of -35. Other codes place it at (1 - scale.x) * 80, so a 0.8 scale gives
	/// 16.
	/// </summary>
	public string setCharacter(string animName, Vector3 localScale) {
		string voiceFile = null;
		this.sa = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, this.transform, new Vector3(0, -155, 0), localScale, 21);
		if (GlobalDataManager.UserData.userCharCode.Contains("SK")){
			this.obj_Speech.transform.localPosition = new Vector3(0, -35, 0);
		} else {
			this.obj_Speech.transform.localPosition = new Vector3 (0, (1 - sa.transform.localScale.x) * 80, 0);
		}
		CharInfoData charInfoData = MasterData.instance.GetCharInfoData (GlobalDataManager.UserData.userCharCode);
		this.txt_CharName.text = charInfoData.charcode;
		voiceFile = GOHelper.setCharacterAnimation (this.sa, animName, true, true, 0);
		this.setStarCount(charInfoData.tier);
		return voiceFile;
	}

	public void setStarCount(int starCount) {
		this.txt_Tier.text = starCount.ToString();
	}

	/// <summary>
	/// Stores the values ExpBarAnimation reads and draws the bar at its pre-stage state. If the
	/// previous level is already past the cap for this tier and break count, the bar is full and
	/// shows 100% with the max marker, and the gain label is left unset.
	/// </summary>
	public void setLevelExp(int _Level, int _tier, int _prevExp, int _curExp) {
		this.prevExp = _prevExp;
		this.curExp = _curExp;
		this.tier = _tier;
		this.level = _Level;
		

		int prevLevel = MasterData.instance.getLevel(this.prevExp, this.tier);
		int curLevel = MasterData.instance.getLevel(this.curExp, this.tier);
		int maxLv = MasterData.instance.getMaxLv(this.tier, GlobalDataManager.UserData.playChaData.breakCount);

		this.txt_ExpValue.color = new Color(1, 1, 1, 1);
		this.txt_ExpValue.effectColor = new Color(0.47f, 0.02f, 0.02f, 1);
		if (prevLevel > maxLv) {
			this.img_ExpBar.value = 1;
			this.txt_ExpValue.text = string.Format("{0}%", 100);
			this.txt_Level.Format("COM_LV", maxLv);
			this.txt_ExpValue.color = new Color(0.78f, 0.23f, 0.1f, 1);
			this.txt_ExpValue.effectColor = new Color(0.98f, 0.97f, 0.43f, 1);
			this.obj_max.SetActive(true);
			return;
		}
		

		int curExpAmount = this.curExp - this.prevExp;
		string strExp = string.Format("+{0}", curExpAmount);
		this.txt_ExpUpAmount.text = strExp;

		this.txt_Level.Format("COM_LV", MasterData.instance.getLevel(this.prevExp, this.tier));
		this.setExpBarValue(MasterData.instance.getCurrentExpRatio(this.prevExp, this.tier) );
	}


	/// <summary>
	/// The percent text truncates: a ratio of 0.456 shows "45%".
	/// </summary>
	public void setExpBarValue(float ratio) {
		this.img_ExpBar.value = ratio;
		this.txt_ExpValue.text = string.Format("{0}%", (int)(ratio * 100) );
	}

	/// <summary>
	/// Fills the bar at a fixed speed of one full bar per 0.6 seconds. Each segment's duration
	/// scales with its length, and curTime starts at curVal * 0.6. For example, a bar at 0.3
	/// heading to 0.4 starts at curTime 0.18 with targetTime 0.24, so 0.4 * 0.18 / 0.24 gives 0.3
	/// and the fill continues without a jump.
	/// </summary>
	private IEnumerator ExpBarAnimation() {
		yield return new WaitForSeconds(0.5f);
		int prevLevel = MasterData.instance.getLevel(this.prevExp, this.tier);
		int curLevel = MasterData.instance.getLevel(this.curExp, this.tier);
		int maxLv = MasterData.instance.getMaxLv(this.tier, GlobalDataManager.UserData.playChaData.breakCount);

		float durationTime = 0.6f;

		float curVal = this.img_ExpBar.value;
		float curTime = curVal * durationTime;
		float targetVal = 1;
		float targetTime = durationTime;

		if (prevLevel > maxLv) {
			yield break;
		}

		// The character crosses the level cap during this stage, so the bar fills once to full and
		// then switches to the max styling instead of rolling through levels.
		if (curLevel > maxLv) {
			targetVal = 1f;
			targetTime = durationTime * targetVal / 1;
			while(curVal != targetVal) {
				curTime += Time.deltaTime;
				curVal = targetVal * curTime / targetTime;
				curVal = Mathf.Min(targetVal, curVal);
				this.img_ExpBar.value = curVal;
				
				this.txt_ExpValue.text = string.Format("{0}%", (int)(curVal * 100));
				Singleton<SoundManager>.instance.PlaySound("game_EXP", true);  // SOUND - 경험치 증가
				yield return null;
			}
			this.txt_ExpValue.color = new Color(0.78f, 0.23f, 0.1f, 1);
			this.txt_ExpValue.effectColor = new Color(0.98f, 0.97f, 0.43f, 1);
			this.obj_max.SetActive(true);
			Singleton<SoundManager>.instance.StopSound("game_EXP");  // SOUND - 경험치 증가
			yield break;
		}

		// Each pass through full counts one level: the bar resets to 0 and the skill score bonus
		// shows the before and after values for prevLevel - 1 and prevLevel.
		while(prevLevel != curLevel) {
			curTime += Time.deltaTime;
			curVal = targetVal * curTime / targetTime;
			curVal = Mathf.Min(1, curVal);
			this.img_ExpBar.value = curVal;

			this.txt_ExpValue.text = string.Format("{0}%", (int)(curVal * 100));
			Singleton<SoundManager>.instance.PlaySound("game_EXP", true);  // SOUND - 경험치 증가
			if (curVal == 1) {
				yield return new WaitForSeconds(0.1f);
				Singleton<SoundManager>.instance.PlaySound("vc_ui_level_up", false);	//SOUND - 레벨 업 보이스
				Singleton<SoundManager>.instance.PlaySound("buddy_lvup", false);  // SOUND - 캐릭터 레벨업
				Singleton<SoundManager>.instance.PlaySound("fanfare_levelup", false);  // SOUND - 레벨업 팡파레
				prevLevel++;
				if(this.eff_LvUp.activeSelf==false) {
					this.eff_LvUp.SetActive(true);
				}
				this.txt_LevelUpDesc.gameObject.SetActive(true);

				if (prevLevel == MasterData.instance.getMaxLv(this.tier, GlobalDataManager.UserData.playChaData.breakCount)) {
					this.txt_Level.Format("COM_LV", MasterData.instance.getLevel(this.curExp, this.tier));
					this.txt_ExpValue.text = "MAX";
				}
				else {
					this.txt_Level.Format("COM_LV", curLevel);
				}

				img_ExpBar.value = 0;
				this.txt_ExpValue.text = "0%";
				curVal = 0;
				curTime = 0;

				this.obj_ScoreUp.SetActive(true);
				this.txt_Before.text = string.Format("+{0:F1}%", PopupGameStart.computeSkillScoreBonus(this.tier, prevLevel-1));
				this.txt_After.text = string.Format("+{0:F1}%", PopupGameStart.computeSkillScoreBonus(this.tier, prevLevel));
			}
			yield return null;
		} 

		// Final segment: the fill runs from 0, or from the starting value if no level was gained,
		// up to the ratio within the new level. The looping EXP sound restarts here if it stopped.
		targetVal = MasterData.instance.getCurrentExpRatio(this.curExp, this.tier);
		targetTime = durationTime * targetVal / 1;
		while(curVal != targetVal) {
			if(Singleton<SoundManager>.instance.IsPlayingSound("game_EXP") == false) {
				Singleton<SoundManager>.instance.PlaySound("game_EXP", true);  // SOUND - 경험치 증가
			}
			curTime += Time.deltaTime;
			curVal = targetVal * curTime / targetTime;
			curVal = Mathf.Min(targetVal, curVal);
			this.img_ExpBar.value = curVal;
	
			this.txt_ExpValue.text = string.Format("{0}%", (int)(curVal*100) );
			yield return null;
		}

		Singleton<SoundManager>.instance.StopSound("game_EXP");  // SOUND - 경험치 증가
	}
	//MAX 팝업
	public void Clicked_Max()
	{
		PopupSystem pop = Singleton<PopupManager>.instance.Open<PopupSystem>();
		pop.Init( SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, (_obj) => { 
			return;
			});

		pop.SetSystemText("CHAR_MAX_TIP");
	}
}
