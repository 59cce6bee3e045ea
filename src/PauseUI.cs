/*
 * Runs the in-game pause popup. Awake fills in the stage number, the sound toggles, the mission
 * help and the stage hint. The buttons resume play, restart after a confirmation, or leave for the
 * Episode or Challenge scene. Each button handler sets b_Closing and delays its work by 0.3
 * seconds; the flag is cleared only in that delayed resume or in a confirmation popup callback, so
 * a second click in between is dropped. Restart and leave both report the stage end to the server
 * before unpausing.
 */
using UnityEngine;
using DG.Tweening;

public class PauseUI : MonoBehaviour
{
	public BTLabel txt_StageNum;
	public BTLabel txt_shadow;
	public BTLabel txt_Help;
	public UIButton soundButton;
	public UIButton effectButton;

	public GameObject obj_HintBoard;

	public UISprite img_HintAlert;
	public UISprite img_HintIcon;
	public BTLabel txt_HintDesc;

	private bool b_Closing = false;//버튼 중복클릭 방지(!!!)

	void Awake()
	{
		setupUIElements();
	}

	void setupUIElements()
	{
		txt_StageNum.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
        txt_shadow.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
		setSound(Singleton<SoundManager>.instance.bgmEnable);
		setEffect(Singleton<SoundManager>.instance.sfxEnable);

		SetHelpText(GameManager.instance.goal);

		// Hints are looked up by the stored stage index as it is, while the stage label shows that
		// index plus one.
		SetHint(MasterData.instance.hintData[GlobalDataManager.UserData.userCurStage]);
	}

	void SetHelpText(EN_CND _goal)
	{
		// Goals other than the five listed leave the help text null.
		string goalText = null;
		switch(_goal)
		{
			case EN_CND.DOLS:
				goalText = "POP_PAUSE_MISSION_01";
				break;
			case EN_CND.MINERAL:
				goalText = "POP_PAUSE_MISSION_02";
				break;
			case EN_CND.NEUTRON:
				goalText = "POP_PAUSE_MISSION_03";
				break;
			case EN_CND.LIGHT:
				goalText = "POP_PAUSE_MISSION_04";
				break;
			case EN_CND.TITANIUM:
				goalText = "POP_PAUSE_MISSION_05";
				break;
		}
		txt_Help.text = goalText;
	}

	void SetHint(HintData _hintData)
	{
		// An empty hint key hides the whole hint board. Otherwise the key goes to the label and
		// the image name to the icon.
		if(_hintData.hintstringkey.Equals(string.Empty))
		{
			obj_HintBoard.SetActive(false);
		}
		else
		{
			obj_HintBoard.SetActive(true);

			txt_HintDesc.text = _hintData.hintstringkey;

			img_HintIcon.spriteName = _hintData.image;
			img_HintIcon.MakePixelPerfect();
		}
	}
	
	public void setSound(bool isOn, bool tween = false)
	{
		// Children are found by name, so the button must keep Bar, On, Off and Bar/IMG_Btn_Toggle.
		Transform bar = soundButton.transform.Find("Bar");
		Transform on = soundButton.transform.Find("On");
		Transform off = soundButton.transform.Find("Off");
		Transform toggle = soundButton.transform.Find("Bar/IMG_Btn_Toggle");

		if (isOn)
		{
			// The bar sits at x 40 when on and at -33 when off. It slides there over 0.5 seconds
			// through DOTween only when tween is true, as in the toggle handlers; at setup it
			// snaps into place.
			Vector3 onPos = new Vector3(40f, -6f);
			if (tween)
				bar.DOLocalMove(onPos, 0.5f);
			else
				bar.transform.localPosition = onPos;
			on.gameObject.SetActive(true);
			off.gameObject.SetActive(false);
			toggle.GetComponent<UISprite>().spriteName = "toggle_on";
		}
		else
		{
			Vector3 offPos = new Vector3(-33f, -6f);
			if (tween)
				bar.DOLocalMove(offPos, 0.5f);
			else
				bar.transform.localPosition = offPos;
			on.gameObject.SetActive(false);
			off.gameObject.SetActive(true);
			toggle.GetComponent<UISprite>().spriteName = "toggle_off";
		}
	}

	/// <summary>
	/// Uses the same child names, positions and tween as setSound, applied to the effect button.
	/// </summary>
	public void setEffect(bool isOn, bool tween = false)
	{
		Transform bar = effectButton.transform.Find("Bar");
		Transform on = effectButton.transform.Find("On");
		Transform off = effectButton.transform.Find("Off");
		Transform toggle = effectButton.transform.Find("Bar/IMG_Btn_Toggle");

		if (isOn)
		{
			Vector3 onPos = new Vector3(40f, -6f);
			if (tween)
				bar.DOLocalMove(onPos, 0.5f);
			else
				bar.transform.localPosition = onPos;
			on.gameObject.SetActive(true);
			off.gameObject.SetActive(false);
			toggle.GetComponent<UISprite>().spriteName = "toggle_on";
		}
		else
		{
			Vector3 offPos = new Vector3(-33f, -6f);
			if (tween)
				bar.DOLocalMove(offPos, 0.5f);
			else
				bar.transform.localPosition = offPos;
			on.gameObject.SetActive(false);
			off.gameObject.SetActive(true);
			toggle.GetComponent<UISprite>().spriteName = "toggle_off";
		}
	}

	public void onSoundToggle()
	{
		// The flag is flipped first and then read back, so the redraw and the music restart both
		// follow the new state.
		Singleton<SoundManager>.instance.setBgmEnable(!Singleton<SoundManager>.instance.bgmEnable);
		setSound(Singleton<SoundManager>.instance.bgmEnable, true);
		if (Singleton<SoundManager>.instance.bgmEnable)
			Singleton<SoundManager>.instance.PlayBGM();
	}

	public void onEffectToggle()
	{
		Singleton<SoundManager>.instance.setSfxEnable(!Singleton<SoundManager>.instance.sfxEnable);
		// The tap plays only when effects were just turned on, because it checks the flag after
		// the flip.
		if (Singleton<SoundManager>.instance.sfxEnable)
			Singleton<SoundManager>.instance.PlaySound("tap");
		setEffect(Singleton<SoundManager>.instance.sfxEnable, true);
	}

	public void onPopupClose()
	{
		// Hands input back to the shape manager and clears the pause flag directly, without
		// calling setPause.
		GameManager.instance.shapeManager.inputStatus = IN_STAT.READY;
		GameManager.instance.pause = false;
	}

	public void Clicked_Close()
	{
		if(b_Closing == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_Closing = true;
		}

		//버튼 중복클릭 방지(!!!)
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{
		    b_Closing = false;//버튼 중복클릭 방지(!!!)
			GameManager.instance.setPause(false);
		});


	}

	public void Clicked_Restart(){

		if(b_Closing == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_Closing = true;
		}

			Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{//버튼 중복클릭 방지(!!!)
				PopupSystem popup_sys = Singleton<PopupManager>.instance.Open<PopupSystem>();
				// Cancelling the confirmation only releases the flag. Confirming reports the stage
				// end with 1, unpauses and opens the start popup for the same stage; closing that
				// popup goes through onCloseStartPopup.
				popup_sys.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, ()=>{
					b_Closing = false;//버튼 중복클릭 방지(!!!)
				}, (GameObject _olbj)=>{
					GameManager.instance.sendStageEnd(1, (ToC_Base res)=>{
						b_Closing = false;//버튼 중복클릭 방지(!!!)
						GameManager.instance.setPause(false);
						PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, ()=>{
							Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(true);
							Singleton<PopupManager>.instance.panelUITop.SetTopUI();
							},onCloseStartPopup);
					});
				});
				popup_sys.SetSystemText("POP_PAUSE_USEHEART");

			});
	}

	public void onCloseStartPopup() {
		// close main ui
		Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);

		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}
	public void Clicked_Main(){
		if(b_Closing == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_Closing = true;
		}
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{//버튼 중복클릭 방지(!!!)
			PopupSystem popup_sys = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup_sys.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, ()=>{
				b_Closing = false;//버튼 중복클릭 방지(!!!)
			}, (GameObject _olbj)=>{
				GameManager gm = GameManager.instance;
				// A TIMELIMIT stage type reports through sendStageEndChallenge and returns to
				// Challenge; any other type uses sendStageEnd and returns to Episode. Either way
				// the scene changes only in setPause's callback.
				if(Singleton<UIManager>.instance.stageType != "TIMELIMIT")
				{
					gm.sendStageEnd(1, (ToC_Base res)=>{
						b_Closing = false;//버튼 중복클릭 방지(!!!)
						gm.setPause(false, ()=>{
							Singleton<SceneManager>.instance.ChangeScene("Episode");
						});
					});
				}
				else
				{
					gm.sendStageEndChallenge(1, (ToC_Base res)=>{
						b_Closing = false;//버튼 중복클릭 방지(!!!)
						gm.setPause(false, ()=>{
							Singleton<SceneManager>.instance.ChangeScene("Challenge");
						});
					});
				}
				
			});
			popup_sys.SetSystemText("POP_PAUSE_USEHEART");
		});


	}


	public void Clicked_Continue(){

		if(b_Closing == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_Closing = true;
		}
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{//버튼 중복클릭 방지(!!!)
		 	b_Closing = false;//버튼 중복클릭 방지(!!!)
			GameManager.instance.setPause(false);
		});
	}
	public void Clicked_Clear()
	{
	}
	public void Clicked_NoTurn()
	{
	}
	public void Clicked_NoSpace(){
	}
}
