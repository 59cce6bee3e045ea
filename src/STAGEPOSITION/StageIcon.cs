/// <summary>
/// 스테이지 아이콘(오브젝트) 처리
/// </summary>
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using STAGEPOSITION;


/// <summary>
/// Draws one stage node of the map in one of three looks (cleared, playable, locked), with its
/// stars, number label and finale variant. MoveUp_Episode and MoveDown_Episode reuse the same icon
/// for a stage 17 steps away and shift the scroll trigger colliders.
/// </summary>
public class StageIcon : MonoBehaviour {

	public Animator	animator;						// 애니메이터

	public GameObject img_BG_AlreadyOn;				// 클리어 상태에 배경 이미지
	public GameObject img_BG_On;					// 활성화 상태 배경 이미지
	public GameObject img_BG_Off;					// 비활성화 상태 배경 이미지
	public GameObject img_StarBG;					// 별 밑에 배경

	public BTLabel txt_StageNum;					// 스테이지 레이블
	public BTLabel txt_StageNumShadow;				// 스테이지 레이블 그림자

	public GameObject stageLing;					// 연결선

	public GameObject obj_FinaleOnEffect;			// 피날레 스테이지 활성화 이펙트
	public GameObject obj_FinaleOffEffect;			// 피날레 스테이지 비활성화 이펙트
	public GameObject obj_FinaleAlreadyEffect;		// 피날레 스테이지 클리어 이펙트

	public List<UISprite> list_Star;				// 별들 리스트
	public List<GameObject> list_StarAnimation;		// 별들 애니메이션 리스트

	public GameObject obj_ClearEvent;				// 클리어 이벤트 체크 표시

	/// <summary>
	/// Zero-based stage index. The label shows index+1, so index 4 displays "5".
	/// </summary>
	public int index;								// 자기 인덱스

	/// <summary>
	/// Matches the 17 positions per map table and the index % 17 == 16 finale test. It is the
	/// distance an icon jumps when recycled and the slot of the highest icon after GetPosY sorts.
	/// </summary>
	private int stageIconCount						// 스테이지 아이콘 개수
		= 17;
	/// <summary>
	/// Both values are written only by GetPosY and feed the top and bottom collider positions.
	/// </summary>
	private float highPosY;							// 최고 PosY
	private float lowPosY;							// 최저 PosY

	/// <summary>
	/// Cached by Set_StageIcon so Style_OpenStage can decide whether to show the star background.
	/// </summary>
	private int stageStar;


	/// <summary>
	/// 스테이지 정보를 참조해 레이블 설정
	/// </summary>
	/// <param name="_stageInfo"></param>
	public void Set_StageIcon(StageData _stageInfo) {
		gameObject.SetActive(true);
		// StageData.stage is one-based, so stage 18 becomes index 17.
		index = _stageInfo.stage -1;
		stageStar = _stageInfo.star;
		transform.name
			= UIManager.instance.StringAdder("OBJ_Stage", (index+1).ToString());				// 자신의 이름
		// Must run after index and stageStar are set, because the style methods read both.
		Set_StageType();																		// 상태(열림/잠금) 설정
		Set_Star(_stageInfo.star);																// 별 개수 상태 설정
		Set_StageClearEvent(false);																// 클리어 이벤트 설정
	}

	
	/// <summary>
	/// 스테이지 타입 설정
	/// </summary>
	private void Set_StageType() {
		// Cleared stages are checked first. Otherwise, only the index equal to userMaxStage is
		// playable, and every other uncleared index, lower or higher, gets the locked look.
		if(UIManager.instance.Check_StageClear(index)) {
			Style_AlreadyOpenStage();
		} else if(index == GlobalDataManager.UserData.userMaxStage) {
			Style_OpenStage(false);
		} else {
			Style_CloseStage();
		}
	}



	// 이미 클리어한 스테이지 상태
	public void Style_AlreadyOpenStage() {
		// Disabled so no animation overrides the states set below.
		animator.enabled = false;
		img_BG_AlreadyOn.SetActive(true);
		img_BG_On.SetActive(false);
		img_BG_Off.SetActive(false);
		img_StarBG.SetActive(true);
		stageLing.SetActive(false);
		txt_StageNum.gameObject.SetActive(true);
		txt_StageNumShadow.gameObject.SetActive(true);
		// Resets the animated label colour, which an earlier animation may have changed.
		txt_StageNum.GetComponent<AnimatedColor>().color = Color.white;
		txt_StageNum.text					// 스테이지 번호
			= (index+1).ToString();
		txt_StageNumShadow.GetComponent<AnimatedColor>().color = Color.white;
		txt_StageNumShadow.text
			= (index+1).ToString();

		// The 17th icon of each group of 17 is the finale. For example, index 16 (stage 17) or 33
		// (stage 34) gets the finale sprite and a label raised to 13/12 instead of 9/8.
		if(index % 17 == 16) {
			img_BG_AlreadyOn.GetComponent<UISprite>().spriteName = "stage_finale_clear";
			// Resizes the widget to the native size of the newly assigned sprite.
			img_BG_AlreadyOn.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleAlreadyEffect.SetActive(true);

			txt_StageNum.effectColor = new Color(0.2706f, 0.2196f, 0.4353f);
			txt_StageNumShadow.effectColor = new Color(0.2706f, 0.2196f, 0.4353f);
			txt_StageNum.transform.localPosition = new Vector3(0, 13f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 12f, 0);
		} else {
			img_BG_AlreadyOn.GetComponent<UISprite>().spriteName = "stage_clear";
			img_BG_AlreadyOn.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleAlreadyEffect.SetActive(false);

			txt_StageNum.effectColor = new Color(0.066f, 0.341f, 0.33f);
			txt_StageNumShadow.effectColor = new Color(0.066f, 0.341f, 0.33f);
			txt_StageNum.transform.localPosition = new Vector3(0, 9f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 8f, 0);
		}
	}

	// 현재 플레이할 수 있는 스테이지 상태
	public void Style_OpenStage(bool animate = false) {
		// Only Cor_ChangeStageNumOpenColor passes true. Set_StageType passes false, so a freshly
		// set icon starts without animation.
		animator.enabled = animate;
		img_BG_AlreadyOn.SetActive(false);
		img_BG_On.SetActive(true);
		img_BG_Off.SetActive(false);
		// Hidden first, then shown again below only when the stage already has at least one star.
		img_StarBG.SetActive(false);
		stageLing.SetActive(true);
		if(stageStar > 0) {
			img_StarBG.SetActive(true);
		}

		txt_StageNum.text			// 스테이지 번호
			= (index+1).ToString();
		txt_StageNumShadow.text
			= (index+1).ToString();
		// In the playable look the number text is filled in but kept hidden.
		txt_StageNum.gameObject.SetActive(false);
		txt_StageNumShadow.gameObject.SetActive(false);

		if(index % 17 == 16) {
			img_BG_On.GetComponent<UISprite>().spriteName = "stage_finale_on";
			img_BG_On.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleOnEffect.SetActive(true);

			txt_StageNum.transform.localPosition = new Vector3(0, 13f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 12f, 0);
		} else {
			img_BG_On.GetComponent<UISprite>().spriteName = "stage_on";
			img_BG_On.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleOnEffect.SetActive(false);

			txt_StageNum.transform.localPosition = new Vector3(0, 9f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 8f, 0);
		}
	}

	// 현재 플레이할 수 없는 스테이지 상태
	public void Style_CloseStage() {
		animator.enabled = false;
		img_BG_AlreadyOn.SetActive(false);
		img_BG_On.SetActive(false);
		img_BG_Off.SetActive(true);
		img_StarBG.SetActive(false);
		stageLing.SetActive(false);
		txt_StageNum.gameObject.SetActive(true);
		txt_StageNumShadow.gameObject.SetActive(true);
		txt_StageNum.text				// 스테이지 번호
			= (index+1).ToString();
		txt_StageNum.GetComponent<AnimatedColor>().color = Color.white;
		txt_StageNumShadow.text
			= (index+1).ToString();
		txt_StageNumShadow.GetComponent<AnimatedColor>().color = Color.white;

		if(index % 17 == 16) {
			img_BG_Off.GetComponent<UISprite>().spriteName = "stage_finale_clear";
			img_BG_Off.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleOffEffect.SetActive(true);

			txt_StageNum.effectColor = new Color(0.2706f, 0.2196f, 0.4353f);
			txt_StageNumShadow.effectColor = new Color(0.2706f, 0.2196f, 0.4353f);
			txt_StageNum.transform.localPosition = new Vector3(0, 13f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 12f, 0);
		} else {
			img_BG_Off.GetComponent<UISprite>().spriteName = "stage_off";
			img_BG_Off.GetComponent<UISprite>().MakePixelPerfect();
			obj_FinaleOffEffect.SetActive(false);

			txt_StageNum.effectColor = new Color(0.1882f, 0.2353f, 0.2784f);
			txt_StageNumShadow.effectColor = new Color(0.1882f, 0.2353f, 0.2784f);
			txt_StageNum.transform.localPosition = new Vector3(0, 9f, 0);
			txt_StageNumShadow.transform.localPosition = new Vector3(0, 8f, 0);
		}

	}

	/// <summary>
	/// 스테이지 내 별 개수 설정
	/// </summary>
	/// <param name="starCount"></param>
	public void Set_Star(int starCount) {
		// Every star and its animation object is turned off first, so a lower count than before
		// leaves no stale stars. list_StarAnimation needs at least as many entries as list_Star.
		for(int i = 0; i < list_Star.Count; i++) {					// 별 리스트 초기화
			list_Star[i].gameObject.SetActive(false);
			list_StarAnimation[i].SetActive(false);
		}
		// starCount above list_Star.Count throws. A count of 0 or less shows no stars.
		for(int i = 0; i < starCount; i++) {						// 별 생성
			list_Star[i].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// 스테이지 아이콘의 위치 변경
	/// 스테이지 내부의 차일드로 삽입되었으니 로컬 좌표계 기준
	/// </summary>
	/// <param name="pos"></param>
	public void Set_StagePosition(Vector3 pos) {
		// Local coordinates, relative to the parent the icon sits under.
		transform.localPosition = pos;
	}


	/// <summary>
	/// 잠겨 있는 스테이지를 열 때 새로 갱신된 스테이지 아이콘을 표출하기 위한 순서 조절용 코루틴
	/// </summary>
	/// <returns></returns>
	private IEnumerator Cor_ChangeStageNumOpenColor() {
		// Waits 0.18 s so the OBJ_Stage_on animation can run before the icon switches to the
		// playable look. The animator then stays enabled, and the number is hidden again.
		yield return new WaitForSeconds(0.18f);
		Style_OpenStage(true);
		txt_StageNum.gameObject.SetActive(false);
		txt_StageNumShadow.gameObject.SetActive(false);
	}

	// 스테이지 열림 처리
	public void Play_StageOpen() {
		SoundManager.instance.PlaySound("main_nextstage_light", false, 0, true);
		// Re-enabled before Play because every style method except the animated open one turns the
		// animator off.
		animator.enabled = true;
		animator.Play("OBJ_Stage_on");
		StartCoroutine(Cor_ChangeStageNumOpenColor());
	}

	// 별이 하나 열렸습니다.
	public void Play_StageStar_1() {
		// The count of main_star sounds, staggered by 0, 0.1 and 0.2 s, equals the stars gained.
		// For example, 1_3 gains two stars and plays two sounds; 2_3 gains one and plays one.
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		animator.enabled = true;
		animator.Play("StageStar_1");
	}

	// 별 하나에서 두개로 늘었습니다.
	public void Play_StageStar_1_2() {
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		animator.enabled = true;
		animator.Play("StageStar_1_2");
	}

	// 별 하나에서 세개로 늘었습니다.
	public void Play_StageStar_1_3() {
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		SoundManager.instance.PlaySound("main_star", false, 0.1f, true);
		animator.enabled = true;
		animator.Play("StageStar_1_3");
	}

	// 별이 두개 열렸습니다.
	public void Play_StageStar_2() {
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		SoundManager.instance.PlaySound("main_star", false, 0.1f, true);
		animator.enabled = true;
		animator.Play("StageStar_2");
	}

	// 별 두개에서 세개로 늘었습니다.
	public void Play_StageStar_2_3() {
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		animator.enabled = true;
		animator.Play("StageStar_2_3");
	}

	// 별이 세개 열렸습니다
	public void Play_StageStar_3() {
		SoundManager.instance.PlaySound("main_star", false, 0, true);
		SoundManager.instance.PlaySound("main_star", false, 0.1f, true);
		SoundManager.instance.PlaySound("main_star", false, 0.2f, true);
		animator.enabled = true;
		animator.Play("StageStar_3");
	} 



	/// <summary>
	/// 스테이지 아이콘 클릭 처리
	/// </summary>
	public void Clicked_StageIcon() {
		// Only indexes beyond userMaxStage are ignored. Lower, uncleared indexes still open the
		// popup.
		if(index > GlobalDataManager.UserData.userMaxStage) {
			return;
		}

		// During this tutorial step, a tap also advances the prologue popup, which must already be
		// open for FindPopup to return it.
		if(TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast) {
			PrologueUI prologue = PopupManager.instance.FindPopup<PrologueUI>();
			prologue.advanceStep();
		}
		SoundManager.instance.PlaySound("stage_tap", false, 0, true);

		GlobalDataManager.UserData.userCurStage = index;					// 유저의 현재 스테이지 갱신
		// Integer division. For example, index 20 with 17 stages per episode gives episode 1.
		GlobalDataManager.UserData.userCurEpisode
			= index / UIManager.instance.maxStageInEpisode;					// 유저의 현재 에피소드 갱신

		showPopup();
	}

	/// <summary>
	/// 스테이지 시작 팝업 표출
	/// </summary>
	public void showPopup() {
		// showPopup reads userCurStage, so it reflects whatever Clicked_StageIcon stored last. The
		// callback raises the top panel's depth.
		PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, () => {
				PopupManager.instance.panelUITop.SetPanelDepth(5001);
			}, false);
	}

	#region 에피소드 이동

	/// <summary>
	/// 하단 스테이지 아이콘 -> 상단이동
	/// </summary>
	public void MoveUp_Episode() {
		// The target index+17 must stay below topEnd. For example, index 10 with topEnd 30 moves
		// to 27, but index 13 would need 30 and stays put.
		if(index + stageIconCount >= UIManager.instance.topEnd) {
			return;
		}
		// The position is taken from the target index before Set_StageIcon replaces index with it.
		Set_StagePosition(StagePosition.GetStagePosition(index+stageIconCount));
		Set_StageIcon(UIManager.instance.GetStageData(index+stageIconCount));	// 좌표 및 스테이지 정보 변경

		// GetPosY sorts the shared icon list in place, so every user of list_StageIcon sees the
		// new order.
		GetPosY(EpisodeManager.episode.list_StageIcon);
		EpisodeManager.episode.collider_STTop.transform.localPosition
			= new Vector3(0, highPosY, 0);

		// index now holds the new stage. When it is the last stage before topEnd, the top collider
		// is pinned at originSTTopY, which defaults to 1800 when still 0.
		if(index == UIManager.instance.topEnd-1) {
			if(EpisodeManager.episode.originSTTopY == 0) {
				EpisodeManager.episode.originSTTopY
					= 1800;
			}
			EpisodeManager.episode.collider_STTop.transform.localPosition
				= new Vector3(0, EpisodeManager.episode.originSTTopY, 0);	// 에피소드 가장 상단인 경우 판정 위치(STTop)를 고정
		}
	}
		

	/// <summary>
	/// 상단 스테이지 아이콘 -> 하단이동
	/// </summary>
	public void MoveDown_Episode() {
		// Mirror of MoveUp_Episode. The target index-17 must not fall below bottomEnd.
		if(index - stageIconCount < UIManager.instance.bottomEnd) {
			return;
		}
		Set_StagePosition(StagePosition.GetStagePosition(index - stageIconCount));
		Set_StageIcon(UIManager.instance.GetStageData(index - stageIconCount));	// 좌표 및 스테이지 정보 변경

		GetPosY(EpisodeManager.episode.list_StageIcon);
		EpisodeManager.episode.collider_STBottom.transform.localPosition
			= new Vector3(0, lowPosY, 0);

		// At the very first stage, the bottom collider is pinned at originSTBottomY, which
		// defaults to -1800 when still 0.
		if(index == 0) {
			if(EpisodeManager.episode.originSTBottomY == 0) {
				EpisodeManager.episode.originSTBottomY
					= -1800;
			}
			EpisodeManager.episode.collider_STBottom.transform.localPosition
				= new Vector3(0, EpisodeManager.episode.originSTBottomY, 0);
		}
	}


	private void GetPosY(List<StageIcon> list_StageIcon) {
		// Ascending by local y, so [0] is the lowest icon and [stageIconCount-1] the highest. The
		// list must hold at least 17 icons.
		list_StageIcon.Sort(delegate (StageIcon t1 , StageIcon t2) {
				return t1.transform.localPosition.y.CompareTo(t2.transform.localPosition.y);
			});

		// Example: lowest y -320, clipOffset.y 100, bottom collider height 400 gives -320 - 100 -
		// 200 - 200 = -820.
		lowPosY = 
			list_StageIcon[0].transform.localPosition.y - EpisodeManager.episode.scrollViewPanel.clipOffset.y - EpisodeManager.episode.collider_STBottom.size.y/2 - 200;
		// Example: highest y 1260, clipOffset.y 100, top collider height 400 gives 1260 - 100 +
		// 200 + 200 = 1560.
		highPosY 
			= list_StageIcon[ stageIconCount-1].transform.localPosition.y - EpisodeManager.episode.scrollViewPanel.clipOffset.y + EpisodeManager.episode.collider_STTop.size.y/2 + 200;
	}


	#endregion


	/// <summary>
	/// 클리어 조건 확인 표시 on/off
	/// </summary>
	/// <param name="_enable"></param>
	public void Set_StageClearEvent(bool _enable) {
		obj_ClearEvent.SetActive(_enable);
	}


}

namespace STAGEPOSITION {

	/// <summary>
	/// Static table of icon positions keyed by map type 1 to 4, each with 17 local positions. A
	/// stage's slot is its index modulo maxStageInEpisode.
	/// </summary>
	class StagePosition {

	    public static Dictionary<int, List<Vector3>> list_StagePosition;			// 스테이지별 위치 디셔너리

	    static StagePosition() {
			list_StagePosition 
				= new Dictionary<int, List<Vector3>>();

			list_StagePosition.Add(1, new List<Vector3>() {
				new Vector3(-105, -320, 0), 
				new Vector3(31, -230, 0),
				new Vector3(133, -136, 0),
				new Vector3(165, 1, 0),
				new Vector3(82, 110, 0),
				new Vector3(-30, 199, 0),

				new Vector3(-139, 295, 0),
				new Vector3(-104, 426, 0),
				new Vector3(10, 515, 0),
				new Vector3(132, 594, 0),
				new Vector3(94, 710, 0),
				new Vector3(-25, 789, 0),

				new Vector3(-125, 877, 0),
				new Vector3(-100, 1002, 0),
				new Vector3(17, 1088, 0),
				new Vector3(118, 1167, 0),
				new Vector3(71, 1260, 0)
			});

			list_StagePosition.Add(2, new List<Vector3>() {
				new Vector3(-186, -289, 0), 
				new Vector3(-33, -213.6f, 0),
				new Vector3(99, -132, 0),
				new Vector3(170, -7, 0),
				new Vector3(108, 134, 0),
				new Vector3(-18, 210, 0),

				new Vector3(-142, 276, 0),
				new Vector3(-135, 416, 0),
				new Vector3(24, 505, 0),
				new Vector3(156, 603, 0),
				new Vector3(127, 723, 0),
				new Vector3(-16, 789, 0),

				new Vector3(-147, 873, 0),
				new Vector3(-132, 1004, 0),
				new Vector3(25, 1081, 0),
				new Vector3(153, 1155, 0),
				new Vector3(92, 1249, 0)
			});

			list_StagePosition.Add(3, new List<Vector3>() {
				new Vector3(-203, -314, 0), 
				new Vector3(-38, -235, 0),
				new Vector3(105, -150, 0),
				new Vector3(182, -9, 0),
				new Vector3(127, 123, 0),
				new Vector3(-1, 195, 0),

				new Vector3(-155, 290, 0),
				new Vector3(-127, 425, 0),
				new Vector3(41, 511, 0),
				new Vector3(154, 585, 0),
				new Vector3(164, 709, 0),
				new Vector3(-7, 788, 0),

				new Vector3(-154, 883, 0),
				new Vector3(-108, 1018, 0),
				new Vector3(29, 1083, 0),
				new Vector3(150, 1142, 0),
				new Vector3(94, 1249, 0)
			});

			list_StagePosition.Add(4, new List<Vector3>() {
				new Vector3(-179, -310, 0), 
				new Vector3(-16, -220.5f, 0),
				new Vector3(99, -116, 0),
				new Vector3(170, 1, 0),
				new Vector3(119, 125, 0),
				new Vector3(-8, 207, 0),

				new Vector3(-146, 292, 0),
				new Vector3(-89, 431, 0),
				new Vector3(28, 500, 0),
				new Vector3(154, 606, 0),
				new Vector3(103, 727, 0),
				new Vector3(-32, 789, 0),

				new Vector3(-140, 877, 0),
				new Vector3(-108, 1000, 0),
				new Vector3(17, 1088, 0),
				new Vector3(118, 1172, 0),
				new Vector3(86, 1267, 0)
			});
		}

		/// <summary>
		/// The episode is computed and passed on, but the table row is chosen by
		/// GlobalDataManager.mapType.
		/// </summary>
		public static Vector3 GetStagePosition(int stage) {								// 몇 번째 스테이지인지에 관해 위치 반환
			int episode 																// 몇 번째 에피소드인지 계산
			= stage/UIManager.instance.maxStageInEpisode;
			return GetStagePosition(episode, stage);
		}

		public static Vector3 GetStagePosition(int episode, int stage) {				// 어떤 에피소드의 몇 번째 스테이지인지에 관해 위치 반환
			// A mapType of -1 yields the origin. Any other mapType outside 1 to 4 throws
			// KeyNotFoundException.
			if(GlobalDataManager.mapType == -1) {
				return Vector3.zero;
			}
			// Example: stage 20 with 17 stages per episode uses slot 3, which on map 1 is (165, 1,
			// 0). A slot of 17 or more would throw.
			return list_StagePosition[GlobalDataManager.mapType][stage%UIManager.instance.maxStageInEpisode];
		}
	}

	/// <summary>
	/// One padlock position per map type, read from the same mapType key as StagePosition.
	/// </summary>
	class EpisodeLockPosition {
		
		public static Dictionary<int, Vector3> list_EpisodeLockPosition;			// 에피소드별 자물쇠의 위치
		
		static EpisodeLockPosition() {
			list_EpisodeLockPosition = new Dictionary<int, Vector3>();

			list_EpisodeLockPosition.Add(1, new Vector3(-4, 1382, 0));
			list_EpisodeLockPosition.Add(2, new Vector3(-4, 1392, 0));
			list_EpisodeLockPosition.Add(3, new Vector3(-4, 1404, 0));
			list_EpisodeLockPosition.Add(4, new Vector3(14, 1404, 0));
		}

		public static Vector3 GetLockPosition(int episode) {						// 자물쇠 위치 반환
			// Same -1 guard as GetStagePosition. Other missing keys throw.
			if(GlobalDataManager.mapType == -1) {
				return Vector3.zero;
			}
			return list_EpisodeLockPosition[GlobalDataManager.mapType];
		}
	}

	class ShortCutPosition {							// 숏컷 포지션
		
		public static int maxSCIndex = 10;
	}

}
