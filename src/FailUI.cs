/*
 * Runs the stage-failure screen. ShowContinuePopup opens the continue offer and picks its help
 * item from the end reason. Closing that offer leads to ShowTryAgainPopup, which asks the server
 * for the stage ranking before it switches popups. A continue is sent to the server and then
 * resumes play with a booster; Try Again and the close button report the stage end and then show
 * the start popup or return to the Episode scene. The button handlers share b_ButtonClicked and
 * defer their work by 0.3 seconds through DelayOperation.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class FailUI : MonoBehaviour
{
	public GameObject img_Dimmed;
	public GameObject continuePopup;
	public GameObject tryagainPopup;
	public Transform characterPos;

	/// <summary>
	/// Character spawned for the popup on screen. SetCharacter and SetCharacterTryAgain each
	/// destroy the previous instance before creating a new one, so only one exists at a time.
	/// </summary>
	SkeletonAnimation fail_CHA;

	public Transform speech;
	public Transform motionSpeech;
	public BTLabel txt_MotionSpeech;

	public UISprite	 img_MissionIcon;
	public BTLabel	 txt_MissionCurrent;
	public BTLabel	 txt_MissionGoal;
	public UISprite	 img_HelpItemIcon;
    public BTLabel   txt_HelpItemName;
    public BTLabel   txt_HelpItemDesc;
    public BTLabel   txt_StageNum;
    public BTLabel   txt_shadow;
    
	public BottomFriendRank BottomFriendRank;

	/// <summary>
	/// Set by ShowContinuePopup. Clicked_Continue sends it to the server as an integer and uses it
	/// to choose the booster applied once the continue is accepted.
	/// </summary>
	EndReason endReason;
	/// <summary>
	/// Sound name returned when the try-again character starts its FAIL animation. It is kept so
	/// both try-again buttons can stop that voice.
	/// </summary>
	string currentVoice;

	/// <summary>
	/// Optional action registered through FrontClearUICloseCallBack. It runs, when not null, once a
	/// continue is accepted or Try Again is pressed.
	/// </summary>
	System.Action frontUICloseCallBack;

	/// <summary>
	/// Set by the first click of any handler. It is cleared again when either popup is shown, after
	/// the continue reply, when the ruby shop popup closes, or in the try-again close delay.
	/// </summary>
	private bool b_ButtonClicked = false;//버튼 중복클릭 방지(!!!)

	void Awake()
	{
		
	}

	public void FrontClearUICloseCallBack(System.Action _frontUICloseCallBack)
	{
		frontUICloseCallBack = _frontUICloseCallBack;
	}


	void SetCharacter()
	{
		if (fail_CHA != null)  
			Destroy(fail_CHA.gameObject);

		fail_CHA = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, characterPos, new Vector3(-78f, 110f, 0f), new Vector3(0.4f, 0.4f, 0.4f), 16);

		MeshRenderer mr = fail_CHA.GetComponent<MeshRenderer>();
		// The speech bubble sits above the character: its world y is raised by the mesh height
		// plus 0.01 and its x moved 0.2 to the left. The height comes from the bounds read right
		// after spawning.
		float height = mr.bounds.size.y;
		GOHelper.setCharacterAnimation(fail_CHA, "FAIL");
		Vector3 pos = fail_CHA.transform.position;
		pos.y += height + 0.01f;
		pos.x -= 0.2f;
		speech.position = pos;
	}

	void SetMotionSpeech()
	{
		// The key-box bubble appears only when at least one key box was gained this stage; with
		// zero it is hidden.
		if(GameManager.instance.statistics.GainKeyBoxCount > 0)
		{
			txt_MotionSpeech.Format("TODAYS_BT_KEYNOTI", GameManager.instance.statistics.GainKeyBoxCount);
			motionSpeech.gameObject.SetActive(true);
		}else{
			motionSpeech.gameObject.SetActive(false);
		}
		Singleton<SoundManager>.instance.PlaySound("game_ct_run", false);
	}

	public void onCloseStartPopup() {
		b_ButtonClicked = true;
		Singleton<SceneManager>.instance.ChangeScene("Episode");
	}

	/// <summary>
	/// NoRoom offers the hammer and TurnEnd offers extra turns. Any other reason leaves the icon
	/// and texts from the previous showing in place.
	/// </summary>
	public void ShowContinuePopup(EndReason er){
		b_ButtonClicked = false;
		Singleton<SoundManager>.instance.StopSound("game_bomb_spark");
		gameObject.SetActive(true);
		img_Dimmed.gameObject.SetActive(true);
		continuePopup.gameObject.SetActive(true);
		tryagainPopup.gameObject.SetActive(false);
		SetCharacter();
		SetMotionSpeech();
		
		endReason = er;

		if(er == EndReason.NoRoom){
			img_HelpItemIcon.spriteName = "item_icon_kinghammer";
			txt_HelpItemName.text = "ITEM_RESULT_HAM_TITLE";
			txt_HelpItemDesc.text = "ITEM_RESULT_HAM_DESC";
			GameManager.instance.CFScreen.ResetEmptyBlockUI();
		}

		if(er == EndReason.TurnEnd){
			img_HelpItemIcon.spriteName = "item_icon_turn_1";
			txt_HelpItemName.text = "ITEM_RESULT_5_TITLE";
			txt_HelpItemDesc.text = "ITEM_RESULT_5_DESC";
		}
	}

	public void setMission(EN_CND goal, int current,int goalCount)
	{
		img_MissionIcon.spriteName = MissionUI.getGoalSpriteName(goal);
		txt_MissionCurrent.text = current.ToString();
		txt_MissionGoal.text = string.Format("/{0}", goalCount);
		img_MissionIcon.MakePixelPerfect();
	}

	/// <summary>
	/// The popups switch only inside the ranking reply, so the continue popup stays up until the
	/// server answers. Stage and episode are sent as the stored value plus one.
	/// </summary>
	public void ShowTryAgainPopup(){
		b_ButtonClicked = false;
		ToS_stageranking stageranking = new ToS_stageranking() {
				stage = GlobalDataManager.UserData.userCurStage + 1,
				episode = GlobalDataManager.UserData.userCurEpisode + 1
			};
        Singleton<NetworkManager>.instance.sendPacket(stageranking, (ToC_Base resRank) => {
			ToC_stageranking res = resRank as ToC_stageranking;
			// A non-empty ranking replaces UIManager's shared list. Guests see only the first
			// entry and other logins see the whole list; an empty ranking shows the no-friend
			// state.
			if (res.ranking.Count > 0)
			{
				Singleton<UIManager>.instance.list_StageRankData.Clear();
				Singleton<UIManager>.instance.list_StageRankData = res.ranking;

				if(Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
				{
					BottomFriendRank.Set_Guest(res.ranking[0]);
				}
				else
				{
					BottomFriendRank.Set_RankList(res.ranking);
				}
			}
			else
			{
				BottomFriendRank.Set_NoFriend();
			}
			Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
			continuePopup.gameObject.SetActive(false);
			tryagainPopup.gameObject.SetActive(true);
			Singleton<SoundManager>.instance.PlaySound("game_mission_fail", true);
			Singleton<SoundManager>.instance.PlaySound("vc_ui_try_again");
			SetCharacterTryAgain();
			SetStageNum();
		});
	}

	public void SetStageNum()
    {
		// Shows the stored stage plus one, so a stored 0 reads as stage 1. The same text goes to
		// the label and to its shadow copy.
		txt_StageNum.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
        txt_shadow.Format("COM_STAGENUM", GlobalDataManager.UserData.userCurStage + 1);
    }

	void SetCharacterTryAgain()
	{
		if (fail_CHA != null)
			Destroy(fail_CHA.gameObject);

		fail_CHA = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, tryagainPopup.transform, new Vector3(0f, -30f, 0f), new Vector3(0.4f, 0.4f, 0.4f), 16);
		currentVoice = GOHelper.setCharacterAnimation(fail_CHA, "FAIL");
	}

	public void SetRankingUI(List<StageRankData> _friendsData)
	{
		Singleton<UIManager>.instance.list_StageRankData.Clear();
		Singleton<UIManager>.instance.list_StageRankData = _friendsData;

		BottomFriendRank.Set_RankList(_friendsData);
	}

	public void Clicked_Continue(){
		if(b_ButtonClicked == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_ButtonClicked = true;
		}
		// The work runs after 0.3 seconds, and the flag set above keeps further clicks out until
		// one of the paths below clears it.
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{
			// With fewer than 5 rubies (4, for example) no continue request is sent. The ruby
			// goods popup opens instead, and both of its callbacks release the click flag.
			if(GlobalDataManager.UserData.userRuby < 5){
				// The top panel's depth is raised to 6001 while the goods popup is open, and both
				// callbacks put it back to 5001.
				Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(6001);
				Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(true);
				Singleton<PopupManager>.instance.panelUITop.SetTopUI();

				MasterData.instance.GetListSellData("RUBY");

				var popup_Goods = Singleton<PopupManager>.instance.Open<PopupGoods>();
				popup_Goods.Init(GoodsTableType.RUBY, ()=>{
					Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
					b_ButtonClicked = false;
				}, ()=>{
					Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
					b_ButtonClicked = false;
					popup_Goods.Clicked_Close();
				});
				return;
			}

			Singleton<SoundManager>.instance.StopSound("game_ct_run");
			var gm = GameManager.instance;
			ToS_stagecontinue res = new ToS_stagecontinue();
			// The continue request carries the fail reason and this run's statistics (key boxes
			// gained, line bursts, turns used), with episode and stage as the stored values plus
			// one.
			res.causeOfFail = (int)endReason;
			res.episode = GlobalDataManager.UserData.userCurEpisode + 1;
			res.stage = GlobalDataManager.UserData.userCurStage + 1;
			res.key = gm.statistics.GainKeyBoxCount;
			res.lineCrushes = gm.statistics.BurstCount;
			res.usedTurns = gm.statistics.UsedTurnCount;
			Singleton<NetworkManager>.instance.sendPacket(res, (ToC_Base base_res) => {
				if(frontUICloseCallBack != null)
				{
					frontUICloseCallBack();
				}
				Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);
				gameObject.SetActive(false);
				continuePopup.SetActive(false);
				
				b_ButtonClicked = false;

				ToC_stagecontinue ctRes = (ToC_stagecontinue)base_res;
				GlobalDataManager.b_ForceFail = true;
				Singleton<SoundManager>.instance.StopAllSound();
				gm.playGameBGM();

				// NoRoom resumes with the king hammer: input is set to READY and the selection is
				// shown at the board centre. The centre is the integer midpoint of the valid
				// columns and rows; for columns 0 to 7 that is (7-0)/2+0 = 3.
				if(endReason == EndReason.NoRoom)
				{
					gm.shapeManager.inputStatus = IN_STAT.READY;
					gm.StartCoroutine(gm.BigKingHammer(true));
					gm.hammerUI.showSelect(Board.idxToPosition(new Vector2((gm.board.validRight-(gm.board.validLeft))/2 + (gm.board.validLeft), (gm.board.validTop-(gm.board.validBtm))/2 + (gm.board.validBtm))));
				}
				else if(endReason == EndReason.TurnEnd)
				{
					// TurnEnd resumes by granting 5 extra turns through the booster coroutine.
					gm.StartCoroutine(gm.Cor_ProcessBoosterTurnPlus(5, true));
				}
			});
		});
	}
	
	public void Clicked_TryAgain(){
		if(b_ButtonClicked == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_ButtonClicked = true;
		}
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{
			Singleton<SoundManager>.instance.StopSound(currentVoice);//기존의 실패 보이스 재생 멈추기
			Singleton<SoundManager>.instance.StopSound("game_mission_fail");//기존의 실패 효과음 재생 멈추기
			if(frontUICloseCallBack != null)
			{
				frontUICloseCallBack();
			}
			// The stage end is reported to the server before the start popup for the same stage
			// opens. Closing that popup goes through onCloseStartPopup to the Episode scene and
			// leaves the click flag set.
			GameManager.instance.sendStageEnd(0, (ToC_Base res)=>{
				PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, ()=>{
					Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(true);
					Singleton<PopupManager>.instance.panelUITop.SetTopUI();
					},onCloseStartPopup);
			});
		});
	}

	public void Clicked_ContinuePopupClose(){
		if(b_ButtonClicked == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_ButtonClicked = true;
		}
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{//continue버튼 누르는 중간에 닫기버튼을 클릭했을때(타이밍이 잘 맞으면)continue창으로 바로가기 때문에 잠시 차단
			Singleton<SoundManager>.instance.StopSound("game_ct_run");
			// ShowTryAgainPopup clears the click flag itself once it runs.
			ShowTryAgainPopup();
		});
	}

	public void Clicked_TryAgainPopupClose(){
		if(b_ButtonClicked == true)//버튼 중복클릭 방지(!!!)
		{
			return;
		}
		else
		{
			b_ButtonClicked = true;
		}
		Singleton<UIManager>.instance.DelayOperation(0.3f,()=>{
			b_ButtonClicked = false;
			Singleton<SoundManager>.instance.StopSound(currentVoice);
			// The voice stops at once, but the fail loop stops only after the stage end is
			// acknowledged, just before the Episode scene loads.
			GameManager.instance.sendStageEnd(0, (ToC_Base res)=>{
				Singleton<SoundManager>.instance.StopSound("game_mission_fail");
				Singleton<SceneManager>.instance.ChangeScene("Episode");
			});
		});
	}
}
