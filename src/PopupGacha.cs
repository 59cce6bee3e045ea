/*
 * Runs a gacha popup in three phases: an idle screen with purchase buttons, a timed chain of
 * animations (START, WAIT, then a gold or gray ball, then RESULT), and a result card that may lead
 * into a coin, break or experience panel. A purchase click opens a confirm popup whose callback
 * calls RequestGettingGacha. The server response fills list_GachaChaData and starts the chain.
 * Coroutines move the chain on by calling SetAnimationType, which hands off to one Show method per
 * stage. indexOfGachaData walks the list one result at a time. The handlers for Next, OK and Go
 * Idle act only once aniType has reached END, so the follow-up panels must finish first. Callers
 * must use one of the SetGachaInfo overloads before anything else, because they reset the shared
 * state through Init.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;

public class PopupGacha : MonoBehaviour
{
	/// <summary>
	/// Each stage has its own Animator. The Show methods switch them, and the animator of the
	/// previous stage stays on for 0.2 s (Cor_HideDelayAni), so two of them overlap for a moment.
	/// </summary>
	public Animator ani_Idle;

	public Animator ani_Start;

	public Animator ani_Wait;

	public Animator ani_GoldBall;

	public Animator ani_GrayBall;

	public Animator ani_Result;

	public GameObject obj_ChaMax;

	public GameObject obj_IdleUI;

	public GameObject obj_BtnPTicket;

	public GameObject obj_BtnRuby;

	public GameObject obj_BtnCTicket;

	public GameObject obj_BtnCoin;

	public BTLabel txt_PTicketCnt;

	public BTLabel txt_CTicketCnt;

	public BTLabel txt_NormalPrice;

	public BTLabel txt_PremiumPrice;

	public BTLabel txt_SpecialPrice;

	public GameObject obj_SpecialTimer;

	public BTLabel txt_SpecialTimer;

	public GameObject btn_Special;

	public GameObject obj_SpecialDesc;

	public GameObject btn_Tutorial;

	public SkeletonAnimation sp_IdelAni;

	public GameObject obj_StartUI;

	public SkeletonAnimation sp_StartAni;

	public GameObject obj_WaitUI;

	public SkeletonAnimation sp_WaitAni;

	public GameObject obj_GrayUI;

	public GameObject obj_GoldUI;

	public GameObject obj_ResultUI;

	public GameObject obj_ResultStar;

	public GameObject obj_ResultNew;

	public BTLabel txt_ResultName;

	public SkeletonAnimation spine_ResultChar;

	public GameObject obj_ResultDesc;

	public UISprite img_ResultDescBg;

	public BTLabel txt_ResultScore;

	public BTLabel txt_ResultSkill;

	public GameObject obj_ResultBtn;

	public BTLabel txt_OneMoreCnt;

	public GameObject obj_OneMoreRuby;

	public GameObject obj_OneMoreCoin;

	public BTLabel txt_OneMoreFree;

	public BTLabel txt_OnceMoreTicketCnt;

	public GameObject obj_OneMoreTicketCnt;

	public GameObject obj_OneMorePTicket;

	public GameObject obj_OneMoreCTicket;

	public UISprite img_NextCntBg;

	public BTLabel txt_NextCnt;

	public GameObject obj_BtnNext;

	public GameObject obj_BtnOnceMore;

	public GameObject obj_BtnOk;

	public GameObject obj_BtnOkSpecial;

	public GameObject obj_BtnGiftBox;

	public GameObject obj_BtnGoIdle;

	public GameObject obj_Exp;

	public GameObject obj_Break;

	public GameObject obj_ChaPos;

	public BTLabel txt_BreakDesc;

	public GameObject obj_BreakMaxEffect;

	public BTLabel txt_GainExp;

	public GameObject obj_LvUpEffect;

	public GameObject obj_LvUpScore;

	public BTLabel txt_LvUpScoreBefore;

	public BTLabel txt_LvUpScoreAfter;

	public UIProgressBar pb_ExpGauge;

	public BTLabel txt_Lv;

	public BTLabel txt_Exp;

	public BTButton btn_ExpOk;

	public BTButton btn_ExpOKDisable;

	public GameObject obj_LvMaxEffect;

	public GameObject obj_ExpGaugeMoveEffect;

	public GameObject obj_ExpGaugeEndEffect;

	public BTLabel txt_BreakChaName;

	public GameObject obj_BreakMax;

	public GameObject obj_BreakEffectBadge;

	public BTLabel txt_LvBefore;

	public BTLabel txt_LvAfter;

	public BTLabel txt_SkillCntBefore;

	public BTLabel txt_SkillCntAfter;

	public BTLabel txt_SkillBefore;

	public BTLabel txt_SkillAfter;

	/// <summary>
	/// Holds the characters returned by the last draw, or the single character given to the second
	/// SetGachaInfo overload. ShowResult reads the entry at indexOfGachaData and then increments
	/// the index, so while a result is on screen its data sits at indexOfGachaData - 1.
	/// </summary>
	private List<CharacterData> list_GachaChaData = new List<CharacterData>();

	/// <summary>
	/// When true at result time, the result shows only the gift-box button instead of OK and One
	/// More. Init sets it back to false, so a caller must set it after SetGachaInfo.
	/// </summary>
	public bool b_GiftBoxReward;

	/// <summary>
	/// Keeps the top panel hidden on the result screen and sends the gift-box button to the Episode
	/// scene.
	/// </summary>
	public bool fromPrologue;

	public bool fromCoinBreak;

	/// <summary>
	/// The sound key returned by setCharacterAnimation. It is stopped on every stage change and by
	/// the break and experience OK buttons, so voice lines don't overlap.
	/// </summary>
	private string currentVoice;

	/// <summary>
	/// One-shot gate for Clicked_Skip. It is cleared when a skip happens and set again by Init or
	/// once the result buttons appear.
	/// </summary>
	private bool b_skipEnable = true;

	/// <summary>
	/// Decides whether the skip UI objects are shown during the start, wait and ball stages.
	/// </summary>
	private bool b_skipShow = true;

	/// <summary>
	/// Decides whether the result card offers the return-to-idle button. The single-character
	/// overload sets it to false.
	/// </summary>
	private bool b_goIdleShow = true;

	/// <summary>
	/// True while a purchase or mailbox request is in flight, so purchase and gift-box clicks are
	/// ignored. ShowResult and the mailbox response clear it.
	/// </summary>
	private bool b_SendPacket;

	/// <summary>
	/// The purchaseType of the last request: 0 is premium with ruby, 1 is special, 2 is premium
	/// with a ticket, 3 is normal with coin and 4 is normal with a ticket. It decides the result
	/// buttons and which handler One More repeats.
	/// </summary>
	private int typeGacha;

	private int indexOfGachaData;

	/// <summary>
	/// Set from the draw response and turned into a push notice by onPopupClose. Init doesn't reset
	/// it, so it survives a return to idle.
	/// </summary>
	public string collectId;

	/// <summary>
	/// The character instance shown in the break/experience panel. It is destroyed before a new one
	/// is created, so only one exists at a time.
	/// </summary>
	private GameObject obj_ExpCha;

	/// <summary>
	/// Makes sure the gacha BGM starts only once per run of the chain. ShowIdle and Init reset it.
	/// </summary>
	private bool b_playResultSound;

	private System.Action closeCallBack;

	/// <summary>
	/// The current stage. END unlocks the Next, OK, Go Idle and gift-box handlers, while COIN,
	/// BREAK and EXP mark a follow-up panel in progress. SetAnimationType has no case for these
	/// four, so the coroutines and the coin popup's callback assign them directly.
	/// </summary>
	public GachaAnimationType aniType;

	/// <summary>
	/// Resets the per-session flags, the list and the close callback. Both SetGachaInfo overloads
	/// call it first, so nothing from an earlier draw leaks into the next. currentVoice, collectId
	/// and the spine instances are left as they are.
	/// </summary>
	private void Init()
	{
		if (EpisodeManager.pushBoard != null)
		{
			EpisodeManager.pushBoard.turnOff();
		}
		aniType = GachaAnimationType.IDLE;
		list_GachaChaData.Clear();
		b_GiftBoxReward = false;
		fromPrologue = false;
		fromCoinBreak = false;
		b_SendPacket = false;
		typeGacha = 0;
		indexOfGachaData = 0;
		b_skipEnable = true;
		b_skipShow = true;
		b_goIdleShow = true;
		b_playResultSound = false;
		closeCallBack = null;
	}

	private void Awake()
	{
		foreach (Transform item in base.transform)
		{
		}
	}

	/// <summary>
	/// Adds 3000 to the sorting order of the particle renderer and to the sorting order and depth
	/// of the UIPanel on trans, then repeats the same for every descendant. Each call adds again:
	/// two calls give +6000.
	/// </summary>
	private void setSortorder(Transform trans)
	{
		ParticleSystemRenderer component = trans.GetComponent<ParticleSystemRenderer>();
		UIPanel component2 = trans.GetComponent<UIPanel>();
		if (component != null)
		{
			component.sortingOrder += 3000;
		}
		if (component2 != null)
		{
			component2.sortingOrder += 3000;
			component2.depth += 3000;
		}
		foreach (Transform item in trans)
		{
			setSortorder(item);
		}
	}

	/// <summary>
	/// Builds the idle purchase buttons. For each family it shows the ticket button with its count
	/// when tickets are above 0, and otherwise the currency button with its master-data price. For
	/// example, userCoinGachaTicket = 3 shows "3" and hides the coin button. A missing price entry
	/// is logged and returns early, which leaves the later buttons unset.
	/// </summary>
	public void SetGachaInfo(System.Action _closeCallBack = null)
	{
		Init();
		closeCallBack = _closeCallBack;
		b_skipShow = true;
		// Stays hidden until Cor_FadeIdleUI shows the top panel again, 1.5 s into the idle intro.
		Singleton<PopupManager>.instance.showTopPanel(active: false);
		if (GlobalDataManager.UserData.userCoinGachaTicket > 0)
		{
			obj_BtnCTicket.SetActive(true);
			obj_BtnCoin.SetActive(false);
			txt_CTicketCnt.text = $"{GlobalDataManager.UserData.userCoinGachaTicket}";
		}
		else
		{
			obj_BtnCTicket.SetActive(false);
			obj_BtnCoin.SetActive(true);
			GachaPriceData gachaPriceData = MasterData.instance.getGachaPriceData("G_COIN_01");
			if (gachaPriceData == null)
			{
				Debug.LogError("GachaInfoData is null. Check Gahca Data!!");
				return;
			}
			txt_NormalPrice.text = StringHelper.toMonetaryString(gachaPriceData.sellcount);
		}
		if (GlobalDataManager.UserData.userGachaTicket > 0)
		{
			obj_BtnPTicket.SetActive(true);
			obj_BtnRuby.SetActive(false);
			txt_PTicketCnt.text = $"{GlobalDataManager.UserData.userGachaTicket}";
		}
		else
		{
			obj_BtnPTicket.SetActive(false);
			obj_BtnRuby.SetActive(true);
			GachaPriceData gachaPriceData2 = MasterData.instance.getGachaPriceData("G_RUBY_01");
			if (gachaPriceData2 == null)
			{
				Debug.LogError("GachaInfoData is null. Check Gahca Data!!");
				return;
			}
			txt_PremiumPrice.text = StringHelper.toMonetaryString(gachaPriceData2.sellcount);
		}
		// The special price is looked up whatever the timer says; if the entry is missing, the
		// error is only logged and the method carries on.
		GachaPriceData gachaPriceData3 = MasterData.instance.getGachaPriceData("G_RUBY_02");
		if (gachaPriceData3 == null)
		{
			Debug.LogError("GachaInfoData is null. Check Gahca Data!!");
		}
		else
		{
			txt_SpecialPrice.text = StringHelper.toMonetaryString(gachaPriceData3.sellcount);
		}
	}

	/// <summary>
	/// Entry point for showing one given character without a purchase. It turns off every stage
	/// animator and jumps straight to _aniType. A null _data does nothing after Init. Because Init
	/// leaves typeGacha at 0, the result screen uses the premium One More pricing unless
	/// b_GiftBoxReward is set by then.
	/// </summary>
	public void SetGachaInfo(GachaAnimationType _aniType, CharacterData _data, bool _skipShow = true, System.Action _closeCallBack = null)
	{
		Init();
		if (_data != null)
		{
			if (_data.newFlag == 1)
			{
				EpisodeManager.SetCharacterBadge(true);
			}
			closeCallBack = _closeCallBack;
			b_goIdleShow = false;
			b_skipShow = _skipShow;
			indexOfGachaData = 0;
			list_GachaChaData.Clear();
			list_GachaChaData.Add(_data);
			Singleton<PopupManager>.instance.showTopPanel(active: false);
			ani_Idle.gameObject.SetActive(false);
			ani_Start.gameObject.SetActive(false);
			ani_Wait.gameObject.SetActive(false);
			ani_GoldBall.gameObject.SetActive(false);
			ani_GrayBall.gameObject.SetActive(false);
			ani_Result.gameObject.SetActive(false);
			obj_ChaMax.SetActive(false);
			SetAnimationType(_aniType);
		}
	}

	public void SetSpecialGacha()
	{
		bool flag = false;
		if (Singleton<UIManager>.instance.specialGachaData != null)
		{
			// Remaining seconds = rmnTime - (now - packetTime), in the same unit as
			// GetUnixTimeAtNow. For example, rmnTime 7200 received at 1000 and read at 1600 leaves
			// 6600, which shows as 01:50:00.
			long num = System.Convert.ToInt32(Singleton<UIManager>.instance.specialGachaData.rmnTime - (GOHelper.GetUnixTimeAtNow() - Singleton<UIManager>.instance.specialGachaData.packetTime));
			if (num > 0)
			{
				flag = true;
				SetTimer((int)num);
				// Shifts the label left by half its printed width at a fixed y of 319, which
				// centers it on x = 0.
				txt_SpecialTimer.transform.localPosition = new Vector3((0f - txt_SpecialTimer.printedSize.x) * 0.5f, 319f, 0f);
			}
		}
		btn_Special.SetActive(flag);
		obj_SpecialTimer.SetActive(flag);
		obj_SpecialDesc.SetActive(flag);
		if (flag)
		{
			// Refreshes the countdown every second and hides these objects when it reaches zero.
			StartCoroutine(Cor_TimerSpecialGacha());
		}
	}

	/// <summary>
	/// Fills the result card for one character and picks its buttons. It turns on only the star
	/// child named tierNo + "Star_anima" (tierNo 5 matches "5Star_anima"), shows the New badge when
	/// exp is 0 or less, and rebuilds the result spine on every call. Special draws get Next or a
	/// special OK; gift-box rewards get only the gift box; every other case gets OK plus One More,
	/// priced from the same family as the last draw.
	/// </summary>
	public void SetResultInfo(CharacterData _data)
	{
		foreach (Transform item in obj_ResultStar.transform)
		{
			if (_data.tierNo + "Star_anima" == item.name)
			{
				item.gameObject.SetActive(true);
			}
			else
			{
				item.gameObject.SetActive(false);
			}
		}
		txt_ResultName.text = _data.charCode;
		if (_data.exp > 0)
		{
			obj_ResultNew.SetActive(false);
		}
		else
		{
			obj_ResultNew.SetActive(true);
		}
		if (spine_ResultChar != null)
		{
			UnityEngine.Object.Destroy(spine_ResultChar.gameObject);
			spine_ResultChar = null;
		}
		spine_ResultChar = GOHelper.InstantiateCharacter(_data.charCode, obj_ResultUI.transform.parent, new Vector3(0f, -192f, 0f), new Vector3(1f, 1f, 1f), 3002, null);
		currentVoice = GOHelper.setCharacterAnimation(spine_ResultChar, "CLEAR", loop: true, applySound: true);
		txt_ResultScore.text = $"{PopupGameStart.computeSkillScoreBonus(_data):F1}%";
		MasterData.instance.setSkillData(txt_ResultSkill, _data.charCode, _data.breakCount);
		obj_ResultBtn.SetActive(false);
		obj_BtnNext.SetActive(false);
		obj_BtnOkSpecial.SetActive(false);
		obj_BtnOnceMore.SetActive(false);
		obj_BtnGiftBox.SetActive(false);
		obj_BtnOk.SetActive(false);
		obj_BtnGoIdle.SetActive(b_goIdleShow);
		if (typeGacha == 1)
		{
			// Runs before ShowResult increments the index. With 3 characters the first card shows
			// "1 / 3", the second "2 / 3", and the third falls through to the special OK.
			if (list_GachaChaData.Count > 1 && indexOfGachaData < list_GachaChaData.Count - 1)
			{
				obj_BtnGoIdle.SetActive(false);
				obj_BtnNext.SetActive(true);
				txt_NextCnt.text = $"{indexOfGachaData + 1} / {list_GachaChaData.Count}";
			}
			else
			{
				obj_BtnOkSpecial.SetActive(true);
			}
		}
		else if (b_GiftBoxReward)
		{
			obj_BtnGiftBox.SetActive(true);
			obj_BtnOk.SetActive(false);
			obj_BtnOnceMore.SetActive(false);
		}
		else
		{
			obj_BtnOk.SetActive(true);
			obj_BtnOnceMore.SetActive(true);
			// Types 3 and 4 are the normal family. The card shows the coin-ticket count when
			// tickets remain and the coin price otherwise, and hides the ruby and premium-ticket
			// icons. A missing price entry returns early and leaves the icons as they were.
			if (typeGacha == 3 || typeGacha == 4)
			{
				if (GlobalDataManager.UserData.userCoinGachaTicket > 0)
				{
					obj_OneMoreCTicket.SetActive(true);
					txt_OneMoreFree.gameObject.SetActive(true);
					obj_OneMoreTicketCnt.SetActive(true);
					txt_OnceMoreTicketCnt.text = $"{GlobalDataManager.UserData.userCoinGachaTicket}";
					obj_OneMoreCoin.SetActive(false);
					txt_OneMoreCnt.gameObject.SetActive(false);
				}
				else
				{
					GachaPriceData gachaPriceData = MasterData.instance.getGachaPriceData("G_COIN_01");
					if (gachaPriceData == null)
					{
						Debug.LogError("GachaInfoData is null. Check Gahca Data!!");
						return;
					}
					txt_OneMoreCnt.text = StringHelper.toMonetaryString(gachaPriceData.sellcount);
					txt_OneMoreCnt.gameObject.SetActive(true);
					obj_OneMoreCoin.SetActive(true);
					obj_OneMoreTicketCnt.SetActive(false);
					obj_OneMoreCTicket.SetActive(false);
					txt_OneMoreFree.gameObject.SetActive(false);
				}
				obj_OneMoreRuby.SetActive(value: false);
				obj_OneMorePTicket.SetActive(value: false);
			}
			else
			{
				if (GlobalDataManager.UserData.userGachaTicket > 0)
				{
					obj_OneMorePTicket.SetActive(true);
					txt_OneMoreFree.gameObject.SetActive(true);
					obj_OneMoreTicketCnt.SetActive(true);
					txt_OnceMoreTicketCnt.text = $"{GlobalDataManager.UserData.userGachaTicket}";
					obj_OneMoreRuby.SetActive(false);
					txt_OneMoreCnt.gameObject.SetActive(false);
				}
				else
				{
					GachaPriceData gachaPriceData2 = MasterData.instance.getGachaPriceData("G_RUBY_01");
					if (gachaPriceData2 == null)
					{
						Debug.LogError("GachaInfoData is null. Check Gahca Data!!");
						return;
					}
					txt_OneMoreCnt.text = StringHelper.toMonetaryString(gachaPriceData2.sellcount);
					txt_OneMoreCnt.gameObject.SetActive(true);
					obj_OneMoreRuby.SetActive(true);
					obj_OneMoreTicketCnt.SetActive(false);
					obj_OneMorePTicket.SetActive(false);
					txt_OneMoreFree.gameObject.SetActive(false);
				}
				obj_OneMoreCoin.SetActive(value: false);
				obj_OneMoreCTicket.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Central stage dispatcher, called by the coroutines, by the buttons and from outside. It
	/// stops the current voice first so the next stage starts silent. Values without a case here
	/// only update aniType.
	/// </summary>
	public void SetAnimationType(GachaAnimationType _type)
	{
		if (EpisodeManager.pushBoard != null)
		{
			EpisodeManager.pushBoard.turnOff();
		}
		aniType = _type;
		// Stops the voice from the previous stage so it doesn't carry into the next.
		Singleton<SoundManager>.instance.StopSound(currentVoice);
		switch (aniType)
		{
		case GachaAnimationType.IDLE:
			ShowIdle();
			break;
		case GachaAnimationType.START:
			ShowStart();
			break;
		case GachaAnimationType.WAIT:
			ShowWait();
			break;
		case GachaAnimationType.GETGOLD:
			ShowGoldBall();
			break;
		case GachaAnimationType.GETGRAY:
			ShowGrayBall();
			break;
		case GachaAnimationType.RESULT:
			ShowResult();
			break;
		case GachaAnimationType.BREAKCOIN:
			ShowBreakCoin();
			break;
		}
	}

	/// <summary>
	/// Resets the result-music flag, plays the idle music and intro, and turns on only the idle
	/// animator. The idle spine is created lazily under the child found by that path and reused
	/// after that. The buttons appear later, in Cor_FadeIdleUI.
	/// </summary>
	public void ShowIdle()
	{
		b_playResultSound = false;
		Singleton<PopupManager>.instance.showTopPanel(active: false);
		Singleton<SoundManager>.instance.PlaySound("gacha_enter");
		Singleton<SoundManager>.instance.PlayBGM("bgm_gacha_home");
		ani_Idle.gameObject.SetActive(true);
		ani_Start.gameObject.SetActive(false);
		ani_Wait.gameObject.SetActive(false);
		ani_GoldBall.gameObject.SetActive(false);
		ani_GrayBall.gameObject.SetActive(false);
		ani_Result.gameObject.SetActive(false);
		obj_ChaMax.SetActive(false);
		if (sp_IdelAni == null)
		{
			sp_IdelAni = GOHelper.InstantiateCharacter("Gacha_1136_Scene001", base.transform.Find("Gacha_step01_introNidle/Characters/Vanmon"), new Vector3(0f, -479f, 0f), new Vector3(1f, 1f, 0f), 3001);
		}
		else
		{
			sp_IdelAni.gameObject.SetActive(true);
		}
		ani_Idle.Play("Gacha_Step01IntroAnima");
		StartCoroutine(Cor_FadeIdleUI());
	}

	/// <summary>
	/// Starts the timed chain. Start moves to wait after 1.56 s, wait moves to the ball after 1.94
	/// s, and the ball moves to the result after 4.1 s, so about 7.6 s in total unless skipped.
	/// </summary>
	public void ShowStart()
	{
		Singleton<PopupManager>.instance.showTopPanel(active: false);
		if (sp_IdelAni != null)
		{
			sp_IdelAni.gameObject.SetActive(false);
		}
		StartCoroutine(Cor_HideDelayAni(0.2f, ani_Idle.gameObject));
		ani_Start.gameObject.SetActive(true);
		ani_Wait.gameObject.SetActive(false);
		ani_GoldBall.gameObject.SetActive(false);
		ani_GrayBall.gameObject.SetActive(false);
		ani_Result.gameObject.SetActive(false);
		obj_ChaMax.SetActive(false);
		// The start spine is rebuilt on every run so that the one-shot "Flying" animation always
		// plays from its first frame.
		if (sp_StartAni != null)
		{
			UnityEngine.Object.Destroy(sp_StartAni.gameObject);
			sp_StartAni = null;
		}
		if (sp_StartAni == null)
		{
			sp_StartAni = GOHelper.InstantiateCharacter("Gacha_1136_Scene001", base.transform.Find("Gacha_step01_start/Characters/Vanmon"), new Vector3(0f, -479f, 0f), new Vector3(1f, 1f, 0f), 3001);
		}
		sp_StartAni.AnimationState.SetAnimation(0, "Flying", loop: false);
		obj_StartUI.SetActive(value: false);
		StartCoroutine(Cor_FadeStartUI());
		StartCoroutine(Cor_ChangeStartToWait());
	}

	public void ShowWait()
	{
		ani_Wait.gameObject.SetActive(true);
		// Created once. The 4.67-degree tilt is applied only at creation, so it doesn't build up.
		// On reuse, ClearTracks lets the non-looping animation play again from the start.
		if (sp_WaitAni == null)
		{
			sp_WaitAni = GOHelper.InstantiateCharacter("Gacha_1136_Scene002", base.transform.Find("Gacha_step02_idle"), new Vector3(0f, -479f, 0f), new Vector3(1f, 1f, 0f), 3001);
			sp_WaitAni.transform.Rotate(new Vector3(0f, 0f, 4.67f));
		}
		else
		{
			sp_WaitAni.AnimationState.ClearTracks();
		}
		sp_WaitAni.AnimationState.SetAnimation(0, "animation", loop: false);
		obj_WaitUI.SetActive(b_skipShow);
		StartCoroutine(Cor_HideDelayAni(0.2f, ani_Start.gameObject));
		StartCoroutine(Cor_ChangeWaitToBall());
	}

	/// <summary>
	/// The gray ball is chosen for characters below tier 5, matching the fanfare split in
	/// ShowResult, where tier 4 or lower plays the normal fanfare. ShowGoldBall below mirrors it
	/// for tier 5 and up.
	/// </summary>
	public void ShowGrayBall()
	{
		Singleton<SoundManager>.instance.PlaySound("gacha_buddy");
		if (!b_playResultSound)
		{
			Singleton<SoundManager>.instance.PlayBGM("bgm_gacha");
			b_playResultSound = true;
		}
		ani_GrayBall.gameObject.SetActive(true);
		ani_GrayBall.Play("Gacha_Step03grayballAnima");
		obj_GrayUI.SetActive(b_skipShow);
		StartCoroutine(Cor_HideDelayAni(0.2f, ani_Wait.gameObject));
		StartCoroutine(Cor_ChangeBallToResult());
	}

	public void ShowGoldBall()
	{
		Singleton<SoundManager>.instance.PlaySound("gacha_buddy_gold");
		if (!b_playResultSound)
		{
			Singleton<SoundManager>.instance.PlayBGM("bgm_gacha");
			b_playResultSound = true;
		}
		ani_GoldBall.gameObject.SetActive(true);
		ani_GoldBall.Play("Gacha_Step04grayballAnima");
		obj_GoldUI.SetActive(b_skipShow);
		StartCoroutine(Cor_HideDelayAni(0.2f, ani_Wait.gameObject));
		StartCoroutine(Cor_ChangeBallToResult());
	}

	/// <summary>
	/// Shows the next result, or goes back to idle once every character has been shown, using the
	/// same steps as Clicked_GoIdle. Only one follow-up starts, in this order of priority: a coin
	/// reward, then a break, then an experience gain; with none of them, aniType becomes END at
	/// once. For example, newCoin 0, newBreakFlag 0, prevExp 100 and exp 150 start Cor_Exp after
	/// 0.5 s.
	/// </summary>
	public void ShowResult()
	{
		// A result on screen means the purchase response has arrived, so purchase clicks are
		// allowed again.
		b_SendPacket = false;
		if (indexOfGachaData >= list_GachaChaData.Count)
		{
			StopAllCoroutines();
			HideIdleUI();
			SetGachaInfo(closeCallBack);
			SetAnimationType(GachaAnimationType.IDLE);
		}
		else
		{
			ani_Start.gameObject.SetActive(false);
			ani_Wait.gameObject.SetActive(false);
			ani_GoldBall.gameObject.SetActive(false);
			ani_GrayBall.gameObject.SetActive(false);
			ani_Result.gameObject.SetActive(true);
			ani_Result.Play("Gacha_steo04_result");
			CharacterData characterData = list_GachaChaData[indexOfGachaData];
			SetResultInfo(characterData);
			// Advances the index past the character being shown. Clicked_BreakOk and
			// Cor_ClickedNext depend on this.
			indexOfGachaData++;
			obj_ResultUI.SetActive(value: true);
			obj_ResultDesc.SetActive(value: false);
			if (characterData.tierNo <= 4)
			{
				Singleton<SoundManager>.instance.PlaySound("fanfare_gacha_get_nomal");
				Singleton<SoundManager>.instance.PlaySound("vc_ui_gacha_nomal");
			}
			else
			{
				Singleton<SoundManager>.instance.PlaySound("fanfare_gacha_get_spacial");
				Singleton<SoundManager>.instance.PlaySound("vc_ui_gacha_special");
			}
			StartCoroutine(Cor_FadeResultUI());
			// A break leads to END through Clicked_BreakOk, then Cor_Exp, then the experience OK.
			// A coin reward leads to END through the coin popup's close callback.
			if (characterData.newCoin > 0)
			{
				StartCoroutine(Cor_Coin(characterData));
			}
			else if (characterData.newBreakFlag == 1)
			{
				StartCoroutine(Cor_Break(characterData));
			}
			else if (characterData.prevExp < characterData.exp)
			{
				StartCoroutine(Cor_Exp(characterData, 0.5f));
			}
			else
			{
				aniType = GachaAnimationType.END;
			}
		}
	}

	/// <summary>
	/// Skips the ball and the result card and opens the break panel straight away for the entry at
	/// indexOfGachaData, which must exist (the single-character SetGachaInfo provides it).
	/// coinBreak keeps aniType at BREAKCOIN, so Clicked_BreakOk closes the popup instead of going
	/// on to experience.
	/// </summary>
	public void ShowBreakCoin()
	{
		Singleton<SoundManager>.instance.PlayBGM("bgm_gacha");
		ani_Idle.gameObject.SetActive(false);
		ani_Start.gameObject.SetActive(false);
		ani_Wait.gameObject.SetActive(false);
		ani_GrayBall.gameObject.SetActive(false);
		ani_GoldBall.gameObject.SetActive(false);
		ani_Result.gameObject.SetActive(false);
		CharacterData data = list_GachaChaData[indexOfGachaData];
		indexOfGachaData++;
		StartCoroutine(Cor_Break(data, coinBreak: true));
	}

	/// <summary>
	/// Hides every idle UI child and sets its alpha to 0, so Cor_FadeIdleUI can reveal them again.
	/// It also drops the top panel to depth 5001.
	/// </summary>
	public void HideIdleUI()
	{
		Singleton<PopupManager>.instance.showTopPanel(active: false);
		Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
		foreach (Transform item in obj_IdleUI.transform)
		{
			item.gameObject.SetActive(false);
			AnimatedAlpha component = item.gameObject.GetComponent<AnimatedAlpha>();
			if (component != null)
			{
				component.alpha = 0f;
			}
		}
	}

	/// <summary>
	/// Deactivates the previous stage's object 0.2 s after the next stage starts, so the two
	/// animations overlap briefly.
	/// </summary>
	private IEnumerator Cor_HideDelayAni(float delay, GameObject obj)
	{
		yield return new WaitForSeconds(0.2f);
		obj.SetActive(false);
	}

	private IEnumerator Cor_ChangeStartToWait()
	{
		yield return new WaitForSeconds(1.56f);
		SetAnimationType(GachaAnimationType.WAIT);
	}

	private IEnumerator Cor_ChangeWaitToBall()
	{
		yield return new WaitForSeconds(1.94f);
		// Reads the entry at indexOfGachaData, which is still the character about to be shown,
		// since ShowResult increments the index only afterward.
		if (list_GachaChaData[indexOfGachaData].tierNo >= 5)
		{
			SetAnimationType(GachaAnimationType.GETGOLD);
		}
		else
		{
			SetAnimationType(GachaAnimationType.GETGRAY);
		}
	}

	private IEnumerator Cor_ChangeBallToResult()
	{
		yield return new WaitForSeconds(4.1f);
		SetAnimationType(GachaAnimationType.RESULT);
	}

	/// <summary>
	/// Runs 1.5 s after the idle intro starts. It shows the top panel in gacha mode at depth 10100,
	/// above the popup, and reveals the buttons. The "t3gacha" PlayerPrefs key defaults to -1, so
	/// the tutorial opens automatically only the first time.
	/// </summary>
	private IEnumerator Cor_FadeIdleUI()
	{
		yield return new WaitForSeconds(1.5f);
		Singleton<PopupManager>.instance.showTopPanel();
		Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.GACHA);
		Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10100);
		foreach (Transform item in obj_IdleUI.transform)
		{
			AnimatedAlpha component = item.gameObject.GetComponent<AnimatedAlpha>();
			if (component != null)
			{
				component.alpha = 1f;
			}
			item.gameObject.SetActive(value: true);
		}
		SetSpecialGacha();
		int @int = PlayerPrefs.GetInt("t3gacha", -1);
		if (@int == -1)
		{
			ShowTutorial();
			PlayerPrefs.SetInt("t3gacha", 1);
		}
		btn_Tutorial.SetActive(value: true);
	}

	/// <summary>
	/// Each opened tutorial adds 1 to disableEscapeKey, and its closeAction takes that 1 away
	/// again, so the count stays balanced as long as every scroller closes. The scroller is filled
	/// with all prefabs loaded from the folder, each renamed to match its prefab.
	/// </summary>
	private void ShowTutorial()
	{
		Singleton<PopupManager>.instance.disableEscapeKey++;
		string path = $"Prefabs/TutorialType3/Gacha/";
		GameObject original = Resources.Load("Prefabs/Popup/TextureScroller") as GameObject;
		GameObject gameObject = Singleton<ResourceManager>.instance.Instantiate(original, Singleton<PopupManager>.instance.transform);
		GOHelper.setLayerRecursive(gameObject, LayerMask.NameToLayer("PopupLayer"));
		TextureScroller component = gameObject.GetComponent<TextureScroller>();
		GameObject[] array = Resources.LoadAll<GameObject>(path);
		for (int i = 0; i < array.Length; i++)
		{
			original = array[i];
			array[i] = Singleton<ResourceManager>.instance.Instantiate(original, component.transform);
			array[i].name = original.name;
		}
		component.initObjs(array);
		component.closeAction = delegate
		{
			Singleton<PopupManager>.instance.disableEscapeKey--;
		};
	}

	private IEnumerator Cor_FadeStartUI()
	{
		yield return new WaitForSeconds(1f);
		obj_StartUI.SetActive(b_skipShow);
	}

	/// <summary>
	/// Turns on the description first, then waits one frame so the background's localSize reflects
	/// the new text before positioning. x = -(width - 220) / 2, so a width of 420 gives x = -100.
	/// The buttons and skip come back 0.5 s later.
	/// </summary>
	private IEnumerator Cor_FadeResultUI()
	{
		obj_ResultDesc.SetActive(value: true);
		yield return new WaitForEndOfFrame();
		obj_ResultDesc.transform.localPosition = new Vector3((0f - (img_ResultDescBg.localSize.x - 220f)) * 0.5f, -228f, 0f);
		if (!fromPrologue)
		{
			Singleton<PopupManager>.instance.showTopPanel();
		}
		Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.GACHA);
		yield return new WaitForSeconds(0.5f);
		b_skipEnable = true;
		obj_ResultBtn.SetActive(value: true);
	}

	/// <summary>
	/// aniType stays COIN while the reward popup is open; the popup's close callback moves it to
	/// END.
	/// </summary>
	private IEnumerator Cor_Coin(CharacterData data)
	{
		yield return new WaitForSeconds(0.5f);
		aniType = GachaAnimationType.COIN;
		PopupSystem popup_coin = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popup_coin.Init(SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN, false, 0f, null, delegate
		{
			aniType = GachaAnimationType.END;
		});
		popup_coin.SetGachaReward("POP_GACHARESCOIN_STR_01", string.Empty, "COIN", string.Empty, data.newCoin);
	}

	/// <summary>
	/// Shows how a break changes the character. Level cap and skill use breakCount - 1 before and
	/// breakCount after, and the skill count goes from breakCount/(limitcount+1) to
	/// breakCount+1/(limitcount+1). For example, limitcount 4 and breakCount 2 show "2/5" to "3/5".
	/// When breakCount equals limitcount ("4/5" to "5/5"), the max effects play instead of the
	/// badge.
	/// </summary>
	private IEnumerator Cor_Break(CharacterData data, bool coinBreak = false)
	{
		yield return new WaitForSeconds(0.5f);
		if (!coinBreak)
		{
			aniType = GachaAnimationType.BREAK;
		}
		if (obj_ExpCha != null)
		{
			UnityEngine.Object.Destroy(obj_ExpCha);
		}
		obj_ExpCha = GOHelper.InstantiateCharacter(data.charCode, obj_ChaMax.transform, obj_ChaPos.transform.localPosition, new Vector3(0.7f, 0.7f, 1f), 3010).gameObject;
		SkeletonAnimation component = obj_ExpCha.GetComponent<SkeletonAnimation>();
		currentVoice = GOHelper.setCharacterAnimation(component, "IDLE", loop: true, applySound: true);
		obj_ChaMax.SetActive(true);
		obj_Exp.SetActive(false);
		obj_Break.SetActive(true);
		GradeData gradeData = MasterData.instance.GetCharGradeData(data.tierNo);
		txt_BreakChaName.text = data.charCode;
		txt_LvBefore.Format("COM_LV", MasterData.instance.getMaxLv(data.tierNo, data.breakCount - 1));
		txt_LvAfter.Format("COM_LV", MasterData.instance.getMaxLv(data.tierNo, data.breakCount));
		txt_SkillCntBefore.text = data.breakCount + "/" + (gradeData.limitcount + 1);
		txt_SkillCntAfter.text = data.breakCount + 1 + "/" + (gradeData.limitcount + 1);
		MasterData.instance.setSkillData(txt_SkillBefore, data.charCode, data.breakCount - 1);
		MasterData.instance.setSkillData(txt_SkillAfter, data.charCode, data.breakCount);
		if (gradeData.limitcount == data.breakCount)
		{
			Singleton<SoundManager>.instance.PlaySound("gacha_max");
			txt_BreakDesc.text = "POP_GACHADOUBLEMAX_STR";
			obj_BreakMaxEffect.SetActive(true);
			obj_BreakMax.SetActive(true);
			obj_BreakEffectBadge.SetActive(false);
		}
		else
		{
			txt_BreakDesc.text = "POP_GACHADOUBLE_STR";
			obj_BreakMaxEffect.SetActive(false);
			obj_BreakMax.SetActive(false);
			obj_BreakEffectBadge.SetActive(true);
		}
	}

	/// <summary>
	/// Animates the experience gauge. Each level-up fills the bar to 1, adds one to the shown
	/// level, resets the bar to 0 and refills, until prevLv reaches curLv. It then fills to the
	/// final ratio over 0.6 * ratio seconds, so a ratio of 0.5 takes 0.3 s. The OK button stays
	/// disabled until the fill ends.
	/// </summary>
	private IEnumerator Cor_Exp(CharacterData data, float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		aniType = GachaAnimationType.EXP;
		txt_BreakDesc.text = "POP_GACHADOUBLE_STR";
		obj_BreakMaxEffect.SetActive(false);
		if (obj_ExpCha != null)
		{
			UnityEngine.Object.Destroy(obj_ExpCha);
		}
		obj_ExpCha = GOHelper.InstantiateCharacter(data.charCode, obj_ChaMax.transform, obj_ChaPos.transform.localPosition, new Vector3(0.7f, 0.7f, 1f), 3011).gameObject;
		SkeletonAnimation component = obj_ExpCha.GetComponent<SkeletonAnimation>();
		currentVoice = GOHelper.setCharacterAnimation(component, "IDLE", loop: true, applySound: true);
		txt_GainExp.text = "+" + (data.exp - data.prevExp);
		obj_LvUpScore.SetActive(false);
		obj_ChaMax.SetActive(true);
		obj_Exp.SetActive(true);
		obj_Break.SetActive(false);
		obj_LvMaxEffect.SetActive(false);
		obj_LvUpEffect.SetActive(false);
		btn_ExpOk.gameObject.SetActive(false);
		btn_ExpOKDisable.gameObject.SetActive(true);
		int prevLv = MasterData.instance.getLevel(data.prevExp, data.tierNo);
		int curLv = MasterData.instance.getLevel(data.exp, data.tierNo);
		float durationTime = 0.6f;
		float curVal = pb_ExpGauge.value;
		// Starting time scaled by the current value means a partly filled bar finishes in the
		// remaining share of 0.6 s.
		float curTime = curVal * durationTime;
		float targetVal = 1f;
		float targetTime = durationTime;
		obj_ExpGaugeEndEffect.SetActive(false);
		obj_ExpGaugeMoveEffect.SetActive(true);
		txt_Lv.Format("COM_LV", prevLv + "/" + MasterData.instance.getMaxLv(data.tierNo, data.breakCount));
		txt_Exp.text = $"{curVal:P0}";
		pb_ExpGauge.value = MasterData.instance.getCurrentExpRatio(data.prevExp, data.tierNo);
		// This sound loops until it is stopped explicitly after both fill loops.
		Singleton<SoundManager>.instance.PlaySound("game_EXP", repeat: true);
		while (prevLv != curLv)
		{
			curTime += Time.deltaTime;
			curVal = targetVal * curTime / targetTime;
			curVal = Mathf.Min(1f, curVal);
			pb_ExpGauge.value = curVal;
			txt_Exp.usingStrTable = false;
			txt_Exp.text = $"{curVal:P0}";
			if (curVal == 1f)
			{
				yield return new WaitForSeconds(0.1f);
				Singleton<SoundManager>.instance.PlaySound("vc_ui_level_up");
				Singleton<SoundManager>.instance.PlaySound("buddy_lvup");
				Singleton<SoundManager>.instance.PlaySound("fanfare_levelup");
				prevLv++;
				// At the level cap for this tier and breakCount, the labels switch to the
				// string-table max text instead of a number.
				if (prevLv == MasterData.instance.getMaxLv(data.tierNo, data.breakCount))
				{
					txt_Lv.Format("COM_LV", MasterData.instance.getString("BUDDY_LEVEL_MAX2"));
					txt_Exp.usingStrTable = true;
					txt_Exp.text = "BUDDY_LEVEL_MAX2";
					obj_LvMaxEffect.SetActive(true);
				}
				else
				{
					txt_Lv.Format("COM_LV", prevLv + "/" + MasterData.instance.getMaxLv(data.tierNo, data.breakCount));
					txt_Exp.usingStrTable = false;
					txt_Exp.text = $"{curVal:P0}";
					obj_LvMaxEffect.SetActive(false);
				}
				pb_ExpGauge.value = 0f;
				curVal = 0f;
				curTime = 0f;
				obj_LvUpEffect.SetActive(true);
				obj_LvUpScore.SetActive(true);
				// Compares the score bonus before and after the level that was just gained.
				txt_LvUpScoreBefore.text = $"+{PopupGameStart.computeSkillScoreBonus(data.tierNo, prevLv - 1):F1}%";
				txt_LvUpScoreAfter.text = $"+{PopupGameStart.computeSkillScoreBonus(data.tierNo, prevLv):F1}%";
			}
			yield return null;
		}
		targetVal = MasterData.instance.getCurrentExpRatio(data.exp, data.tierNo);
		targetTime = durationTime * targetVal / 1f;
		while (curVal != targetVal)
		{
			curTime += Time.deltaTime;
			curVal = targetVal * curTime / targetTime;
			curVal = Mathf.Min(targetVal, curVal);
			pb_ExpGauge.value = curVal;
			txt_Exp.usingStrTable = false;
			txt_Exp.text = $"{curVal:P0}";
			if (curVal == targetVal)
			{
				obj_ExpGaugeEndEffect.SetActive(true);
			}
			yield return null;
		}
		Singleton<SoundManager>.instance.StopSound("game_EXP");
		obj_ExpGaugeMoveEffect.SetActive(false);
		btn_ExpOk.gameObject.SetActive(true);
		btn_ExpOKDisable.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);
		obj_ExpGaugeEndEffect.SetActive(false);
	}

	/// <summary>
	/// Splits seconds into zero-padded HH:MM:SS by dividing by 3600, 60 and 1 in turn. For example,
	/// 3725 gives 01:02:05. Hours are not wrapped, so 90000 gives "25:00:00".
	/// </summary>
	private void SetTimer(int _time)
	{
		List<int> list = new List<int>();
		list.Add(3600);
		list.Add(60);
		list.Add(1);
		string text = string.Empty;
		for (int i = 0; i < list.Count; i++)
		{
			if (i != 0)
			{
				text += ":";
			}
			int num = _time / list[i];
			_time -= num * list[i];
			text += $"{num:D2}";
		}
		txt_SpecialTimer.text = text;
	}

	/// <summary>
	/// Recomputes the remaining time from the shared data every second. When the data is gone or
	/// the time reaches zero or less, it leaves the loop and hides the special-gacha UI.
	/// </summary>
	private IEnumerator Cor_TimerSpecialGacha()
	{
		while (true)
		{
			long rmnTime = 0L;
			if (Singleton<UIManager>.instance.specialGachaData != null)
			{
				rmnTime = System.Convert.ToInt32(Singleton<UIManager>.instance.specialGachaData.rmnTime - (GOHelper.GetUnixTimeAtNow() - Singleton<UIManager>.instance.specialGachaData.packetTime));
			}
			if (rmnTime <= 0)
			{
				break;
			}
			SetTimer((int)rmnTime);
			yield return new WaitForSeconds(1f);
		}
		obj_SpecialTimer.SetActive(false);
		btn_Special.SetActive(false);
		obj_SpecialDesc.SetActive(false);
	}

	public void Clicked_Tutorial()
	{
		ShowTutorial();
	}

	public void Clicked_Close()
	{
		StartCoroutine(Cor_ClickedClose());
	}

	/// <summary>
	/// The front guard blocks input during the delay. The method then clears the list, restores the
	/// BGM and top panel to suit the running scene, calls closeCallBack and closes the popup. Other
	/// scenes keep their BGM and top-panel visibility unchanged.
	/// </summary>
	public IEnumerator Cor_ClickedClose(float delay = 0.3f)
	{
		Singleton<PopupManager>.instance.enableFrontGuard(enable: true);
		yield return new WaitForSeconds(delay);
		Singleton<PopupManager>.instance.enableFrontGuard(enable: false);
		indexOfGachaData = 0;
		list_GachaChaData.Clear();
		HideIdleUI();
		string runningSceneName = Singleton<SceneManager>.instance.GetRunningSceneName();
		if (runningSceneName.Equals("Character"))
		{
			Singleton<SoundManager>.instance.PlayBGM("bgm_character", true, true);
			Singleton<PopupManager>.instance.showTopPanel(active: false);
		}
		else if (runningSceneName.Equals("Episode"))
		{
			Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true, true);
			Singleton<PopupManager>.instance.showTopPanel();
		}
		Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
		if (closeCallBack != null)
		{
			closeCallBack();
		}
		Singleton<PopupManager>.instance.Close(base.transform.gameObject);
	}

	/// <summary>
	/// Acts only at END. SetGachaInfo runs Init, which would clear the callback, so the current
	/// closeCallBack is passed back in.
	/// </summary>
	public void Clicked_GoIdle()
	{
		if (aniType == GachaAnimationType.END)
		{
			StopAllCoroutines();
			HideIdleUI();
			SetGachaInfo(closeCallBack);
			SetAnimationType(GachaAnimationType.IDLE);
		}
	}

	/// <summary>
	/// Kills the pending stage coroutines and jumps straight to the result for the current index.
	/// It can't fire again until Cor_FadeResultUI or Init sets b_skipEnable back to true.
	/// </summary>
	public void Clicked_Skip()
	{
		if (b_skipEnable)
		{
			b_skipEnable = false;
			StopAllCoroutines();
			Singleton<SoundManager>.instance.StopAllSound();
			if (!b_playResultSound)
			{
				Singleton<SoundManager>.instance.PlayBGM("bgm_gacha");
				b_playResultSound = true;
			}
			if (list_GachaChaData.Count > 0)
			{
				SetAnimationType(GachaAnimationType.RESULT);
			}
			else
			{
				SetAnimationType(GachaAnimationType.IDLE);
			}
		}
	}

	/// <summary>
	/// With coin tickets, the confirm popup sends type 4. Without enough coin, it opens the
	/// buy-cash popup, which leads to the coin shop. Otherwise the confirm popup sends type 3.
	/// Requests already in flight block it.
	/// </summary>
	public void Clicked_Normal()
	{
		if (b_SendPacket)
		{
			return;
		}
		if (GlobalDataManager.UserData.userCoinGachaTicket > 0)
		{
			PopupSystem popupOK = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupOK.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate
			{
				RequestGettingGacha(4);
			});
			popupOK.SetSystemText("SCE_GACHACONF_STR_01", MasterData.instance.getString("COM_TICKET_CG"), MasterData.instance.getString("COM_GACHA_CG"));
			return;
		}
		GachaPriceData gachaPriceData = MasterData.instance.getGachaPriceData("G_COIN_01");
		if (GlobalDataManager.UserData.userCoin < gachaPriceData.sellcount)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, delegate
			{
				Singleton<PopupManager>.instance.panelUITop.GetComponent<PanelUITop>().SetPanelDepth(10100);
				MasterData.instance.GetListSellData("COIN");
				PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
				popupGoods.Init(GoodsTableType.COIN, delegate
				{
					// Restores the top panel above the popup (10100) while in gacha mode, and
					// below it (5001) otherwise.
					if (Singleton<PopupManager>.instance.panelUITop.type == PanelTopType.GACHA)
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10100);
					}
					else
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					}
				});
			});
			popup.SetBuyCash("COIN");
		}
		else
		{
			string arg = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), gachaPriceData.sellcount);
			string arg2 = MasterData.instance.getString("COM_GACHA_NG");
			PopupSystem popupOK = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupOK.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate
			{
				RequestGettingGacha(3);
			});
			popupOK.SetSystemText("SCE_GACHACONF_STR_01", arg, arg2);
		}
	}

	/// <summary>
	/// Same flow as Clicked_Normal for the premium family: with tickets it sends type 2, without
	/// enough ruby it opens the ruby shop, and otherwise it sends type 0.
	/// </summary>
	public void Clicked_Premium()
	{
		if (b_SendPacket)
		{
			return;
		}
		if (GlobalDataManager.UserData.userGachaTicket > 0)
		{
			PopupSystem popupOK = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupOK.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate
			{
				RequestGettingGacha(2);
			});
			popupOK.SetSystemText("SCE_GACHACONF_STR_01", MasterData.instance.getString("COM_TICKET_RG"), MasterData.instance.getString("COM_GACHA_RG"));
			return;
		}
		GachaPriceData gachaPriceData = MasterData.instance.getGachaPriceData("G_RUBY_01");
		if (GlobalDataManager.UserData.userRuby < gachaPriceData.sellcount)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, delegate
			{
				Singleton<PopupManager>.instance.panelUITop.GetComponent<PanelUITop>().SetPanelDepth(10100);
				MasterData.instance.GetListSellData("RUBY");
				PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
				popupGoods.Init(GoodsTableType.RUBY, delegate
				{
					if (Singleton<PopupManager>.instance.panelUITop.type == PanelTopType.GACHA)
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10100);
					}
					else
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					}
				});
			});
			popup.SetBuyCash("RUBY");
		}
		else
		{
			string arg = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), gachaPriceData.sellcount);
			string arg2 = MasterData.instance.getString("COM_GACHA_RG");
			PopupSystem popupOK = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupOK.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate
			{
				RequestGettingGacha(0);
			});
			popupOK.SetSystemText("SCE_GACHACONF_STR_01", arg, arg2);
		}
	}

	/// <summary>
	/// Special draws use ruby only, with no ticket path, and send type 1.
	/// </summary>
	public void Clicked_Special()
	{
		if (b_SendPacket)
		{
			return;
		}
		GachaPriceData gachaPriceData = MasterData.instance.getGachaPriceData("G_RUBY_02");
		if (GlobalDataManager.UserData.userRuby < gachaPriceData.sellcount)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, delegate
			{
				Singleton<PopupManager>.instance.panelUITop.GetComponent<PanelUITop>().SetPanelDepth(10100);
				MasterData.instance.GetListSellData("RUBY");
				PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
				popupGoods.Init(GoodsTableType.RUBY, delegate
				{
					if (Singleton<PopupManager>.instance.panelUITop.type == PanelTopType.GACHA)
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10100);
					}
					else
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					}
				});
			});
			popup.SetBuyCash("RUBY");
		}
		else
		{
			string arg = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), gachaPriceData.sellcount);
			string arg2 = MasterData.instance.getString("COM_GHCHA_SG");
			PopupSystem popupOK = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popupOK.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, delegate
			{
				RequestGettingGacha(1);
			});
			popupOK.SetSystemText("SCE_GACHACONF_STR_01", arg, arg2);
		}
	}

	/// <summary>
	/// Acts only at END. After the 0.3 s guard it changes to the Character scene; closeCallBack
	/// isn't called on this path.
	/// </summary>
	public void Clicked_OK()
	{
		if (aniType == GachaAnimationType.END)
		{
			StopAllCoroutines();
			indexOfGachaData = 0;
			list_GachaChaData.Clear();
			HideIdleUI();
			Singleton<PopupManager>.instance.showTopPanel();
			Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
			StartCoroutine(Cor_ClickedOK());
		}
	}

	private IEnumerator Cor_ClickedOK()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(enable: true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(enable: false);
		Singleton<SceneManager>.instance.ChangeScene("Character");
	}

	/// <summary>
	/// Acts only at END. It skips the start and wait stages and goes straight to the ball for the
	/// next unshown character.
	/// </summary>
	public void Clicked_Next()
	{
		if (aniType == GachaAnimationType.END)
		{
			StartCoroutine(Cor_ClickedNext());
		}
	}

	private IEnumerator Cor_ClickedNext()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(enable: true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(enable: false);
		Singleton<PopupManager>.instance.showTopPanel(active: false);
		ani_Result.gameObject.SetActive(false);
		// indexOfGachaData already points past the card on screen, so this is the next character.
		if (list_GachaChaData[indexOfGachaData].tierNo >= 5)
		{
			SetAnimationType(GachaAnimationType.GETGOLD);
		}
		else
		{
			SetAnimationType(GachaAnimationType.GETGRAY);
		}
	}

	/// <summary>
	/// Repeats the family of the last draw. Type 1 matches neither branch, and SetResultInfo never
	/// shows One More for it.
	/// </summary>
	public void Clicked_OneMore()
	{
		if (typeGacha == 3 || typeGacha == 4)
		{
			Clicked_Normal();
		}
		else if (typeGacha == 0 || typeGacha == 2)
		{
			Clicked_Premium();
		}
	}

	/// <summary>
	/// Acts only at END with no request in flight. Prologue entry goes to Episode, coin-break entry
	/// just closes, and otherwise the mailbox is fetched. The response replaces the shared gift and
	/// item lists and stamps every gift's updTime with the current time. It then closes this popup
	/// without delay and opens the mailbox list, whose close clears those lists again.
	/// </summary>
	public void Clicked_GiftBox()
	{
		if (aniType != GachaAnimationType.END || b_SendPacket)
		{
			return;
		}
		if (fromPrologue)
		{
			Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
			TutorialManager.type1Step = TutorialManager.Type1Step.episodeLast;
			Singleton<SceneManager>.instance.ChangeScene("Episode");
		}
		else if (fromCoinBreak)
		{
			Clicked_Close();
		}
		else
		{
			b_SendPacket = true;
			ToS_mailbox param = new ToS_mailbox();
			Singleton<NetworkManager>.instance.sendPacket(param, delegate(ToC_Base response)
			{
				b_SendPacket = false;
				ToC_mailbox toC_mailbox = response as ToC_mailbox;
				Singleton<UIManager>.instance.list_GiftData.Clear();
				Singleton<UIManager>.instance.list_ItemStateData.Clear();
				if (toC_mailbox.gift != null && toC_mailbox.gift.Count > 0)
				{
					Singleton<UIManager>.instance.list_GiftData.AddRange(toC_mailbox.gift);
				}
				if (toC_mailbox.items != null && toC_mailbox.items.Count > 0)
				{
					Singleton<UIManager>.instance.list_ItemStateData.AddRange(toC_mailbox.items);
				}
				foreach (MailBoxData list_GiftDatum in Singleton<UIManager>.instance.list_GiftData)
				{
					list_GiftDatum.updTime = GOHelper.GetUnixTimeAtNow();
				}
				StartCoroutine(Cor_ClickedClose(0f));
				Singleton<PopupManager>.instance.Open<PopupMailBoxList>().Init(delegate
				{
					Singleton<UIManager>.instance.list_GiftData.Clear();
					Singleton<UIManager>.instance.list_ItemStateData.Clear();
				});
			});
		}
	}

	/// <summary>
	/// BREAKCOIN closes the popup. Any other break moves on to experience for the character on
	/// screen, which sits at indexOfGachaData - 1 because the index was already advanced.
	/// </summary>
	public void Clicked_BreakOk()
	{
		Singleton<SoundManager>.instance.StopSound(currentVoice);
		if (aniType == GachaAnimationType.BREAKCOIN)
		{
			Clicked_Close();
		}
		else
		{
			StartCoroutine(Cor_Exp(list_GachaChaData[indexOfGachaData - 1], 0.3f));
		}
	}

	public void Clicked_ExpOk()
	{
		Singleton<SoundManager>.instance.StopSound(currentVoice);
		StartCoroutine(Cor_ClickedExpOk());
	}

	/// <summary>
	/// After the 0.3 s input guard, sets END so the result buttons work again, and hides the panel.
	/// </summary>
	private IEnumerator Cor_ClickedExpOk()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(enable: true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(enable: false);
		aniType = GachaAnimationType.END;
		obj_ChaMax.SetActive(false);
		obj_LvUpEffect.SetActive(false);
	}

	/// <summary>
	/// Sets the request flag and typeGacha before sending, so repeat clicks are ignored and the
	/// result buttons match this draw. The flag stays set until ShowResult.
	/// </summary>
	private void RequestGettingGacha(int _buyType)
	{
		b_SendPacket = true;
		typeGacha = _buyType;
		ToS_gettinggacha toS_gettinggacha = new ToS_gettinggacha();
		toS_gettinggacha.purchaseType = _buyType;
		Singleton<NetworkManager>.instance.sendPacket(toS_gettinggacha, delegate(ToC_Base res)
		{
			// The null-conditional lets the check pass quietly when no BGM is playing.
			if (Singleton<SoundManager>.instance.currentBGM?.name == "bgm_gacha_home")
			{
				Singleton<SoundManager>.instance.StopBGM();
			}
			Singleton<SoundManager>.instance.PlaySound("gacha_action");
			ToC_gettinggacha toC_gettinggacha = res as ToC_gettinggacha;
			Singleton<PopupManager>.instance.panelUITop.SetTopUI();
			list_GachaChaData.Clear();
			list_GachaChaData.AddRange(toC_gettinggacha.myBuddy);
			// An empty response skips the animation and returns to idle.
			if (list_GachaChaData.Count > 0)
			{
				indexOfGachaData = 0;
				SetAnimationType(GachaAnimationType.START);
			}
			else
			{
				SetAnimationType(GachaAnimationType.IDLE);
			}
			// collectId takes the last entry with action "Get" and setQty 7 that comes before the
			// first entry with newFlag 1, because the loop breaks there after setting the badge.
			for (int i = 0; i < toC_gettinggacha.myBuddy.Count; i++)
			{
				if (toC_gettinggacha.myBuddy[i].action == "Get" && toC_gettinggacha.myBuddy[i].setQty == 7)
				{
					collectId = toC_gettinggacha.myBuddy[i].setId;
				}
				if (toC_gettinggacha.myBuddy[i].newFlag == 1)
				{
					EpisodeManager.SetCharacterBadge(true);
					break;
				}
			}
		});
	}

	/// <summary>
	/// Turns a pending collectId into a collection push notice. If the key is missing from
	/// setEffectData it returns and keeps collectId; if there is no push board, the notice is
	/// dropped but collectId is still cleared.
	/// </summary>
	public void onPopupClose()
	{
		if (!string.IsNullOrEmpty(collectId))
		{
			PushBoard.PushData pushData = new PushBoard.PushData();
			pushData.pushType = PushBoard.PushType.collectChar;
			if (!MasterData.instance.setEffectData.ContainsKey(collectId))
			{
				return;
			}
			SetEffectData setEffectData = MasterData.instance.setEffectData[collectId];
			pushData.collectionName = MasterData.instance.getString(setEffectData.stringkey);
			if (EpisodeManager.pushBoard != null)
			{
				EpisodeManager.pushBoard.addPush(pushData, true);
				EpisodeManager.pushBoard.startOpen();
			}
			collectId = null;
		}
	}
}
