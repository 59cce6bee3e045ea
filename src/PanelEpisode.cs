/*
 * Runs the episode lobby scene, where the stage map for one episode is shown. Start reads
 * per-episode limits from master data, then calls Init directly or, through PreLoad, logs in as
 * guest or through Facebook first. Init sends a lounge request whose reply fills the global user,
 * stage, event and package state; SetEpisodeUI then lays out the map while waitForInit runs a
 * fixed chain of overlays (story cuts, mass messages, tutorial, notices, mystery box, review,
 * alarms), each reporting completion through a bool flag. Once those flags are set,
 * Cor_PlayStageAnimation animates the stage last cleared in game and Cor_ShowFriend may request
 * friend ranking. The initializing flag and the b_Complete flags are the shared state that orders
 * these coroutines.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

public class PanelEpisode : MonoBehaviour
{
	public EpisodeBG episodeBG;
	[HideInInspector]
	public List<StageIcon> list_StageIcon;
	/// <summary>
	/// Moved and clipped in Set_EpisodePanelPosition so the focused stage is in view.
	/// </summary>
	public UIPanel scrollViewPanel;
	public GameObject obj_Stage;
	public GameObject obj_Clearance;
	public MyProfile obj_MyProfile;
	public MyCha obj_MyCha;
	public EpisodeLock obj_EpisodeLock;
	public GameObject obj_FriendProfile;
	/// <summary>
	/// Collected once, on the first Set_Profile call, from the FriendProfile children of
	/// obj_FriendProfile, and reused on later entrances.
	/// </summary>
	List<FriendProfile> list_FriendProfile = new List<FriendProfile>();
	public BoxCollider collider_STBottom;
	public BoxCollider collider_STTop;
	/// <summary>
	/// Stays -1 until InitStageMap copies the zero-based current episode into it.
	/// </summary>
	public int focusEpisode = -1;
	public float originSTBottomY, originSTTopY;

	/// <summary>
	/// Set false while the episodeLast prologue step runs and true again when its main step ends.
	/// </summary>
	bool isPrologueEnd = true;

	/// <summary>
	/// Created once in Awake under the popup front panel, shown by showBridgeCut and destroyed in
	/// OnDestroy.
	/// </summary>
	private GameObject bridgeCut;

	/// <summary>
	/// Icon whose open animation Cor_PlayStageOpen plays; only StageAni_Case2 assigns it.
	/// </summary>
	private StageIcon icon_OpenAni;
	/// <summary>
	/// Icon whose stars are animated after a clear; set by whichever StageAni case matched
	/// lastClearStageIndex.
	/// </summary>
	private StageIcon icon_StarAni;
	/// <summary>
	/// Stage data of icon_StarAni; its star count is the target of the star animation.
	/// </summary>
	private StageData aniStageData;

	/// <summary>
	/// Loads master data, then logs in: for a Facebook login type the SDK is initialized first and
	/// an SNS login with user type 2 follows, otherwise a guest login is sent; both paths end in
	/// Init.
	/// </summary>
	IEnumerator PreLoad()
	{
		yield return MasterData.instance.loadMasterdata(delegate (bool isSuccess)
		{
			if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
				Singleton<SocialFacebook>.instance.InitFaceBook(delegate ()
				{
					RequestSNSLogin(2, delegate ()
					{
						Init();
					});
				});
			else
				RequestGuestLogin(delegate ()
				{
					Init();
				});
		});
	}

	/// <summary>
	/// Sends a guest login with the stored guest key, records the identity returned by the server
	/// and stores it back, so the next launch reuses the same guest.
	/// </summary>
	public void RequestGuestLogin(Action callback = null)
	{
		string mid = PlayerPrefs.GetString("UserKey", string.Empty);
		// The stored key is held encrypted with AES.AESEncrypt256 under Const.pk; when nothing is
		// stored, an empty mid is sent instead of decrypting.
		mid = (string.IsNullOrEmpty(mid) == true) ? string.Empty : AES.AESDecrypt256(mid, Const.pk);
		ToS_guestlogin sfs = new ToS_guestlogin();
		sfs.mid = mid;
		sfs.osType = PopupTitle.getOsCode();
		sfs.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		sfs.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
		Singleton<NetworkManager>.instance.sendPacket(sfs, (ToC_Base res) => {
			var tc = res as ToC_guestlogin;

			// A prologFlag of 0 sets the tutorial step enum to value 0; any other flag sets it to
			// value -1.
			TutorialManager.type1Step = (TutorialManager.Type1Step) ((tc.prologFlag == 0) ? 0 : -1);
			GlobalDataManager.UserData.userID = tc.userId;
			GlobalDataManager.UserData.accessToken = tc.accessToken;
			GlobalDataManager.UserData.mid = tc.mid;
			GlobalDataManager.UserData.gameId = tc.gameId;
			// Only one login identity is kept in PlayerPrefs: the guest key is saved and the
			// Facebook id is removed, the reverse of RequestSNSLogin.
			PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(tc.mid, Const.pk));
			PlayerPrefs.DeleteKey("UserSnsID");
			if (callback != null)
				callback();
		});
	}

	/// <summary>
	/// Logs in with the Facebook id and token, stores the returned identity, then uploads
	/// UIManager.list_SNSFriendInfo as a second request; the callback runs only after both round
	/// trips have answered.
	/// </summary>
	public void RequestSNSLogin(int type, Action callback = null)
	{
		ToS_login sfs = new ToS_login();
		sfs.snsId = SocialFacebook.UserFB_Id;
		sfs.snsAccessToken = SocialFacebook.UserFB_AccessToken;
		sfs.userType = type;
		sfs.guestInfo = null;
		sfs.osType = PopupTitle.getOsCode();
		sfs.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		sfs.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
		Singleton<NetworkManager>.instance.sendPacket(sfs, (ToC_Base res) =>
		{
			ToC_login tc = res as ToC_login;

			TutorialManager.type1Step = (TutorialManager.Type1Step) ((tc.prologFlag == 0) ? 0 : -1);
			GlobalDataManager.UserData.userID = tc.userId;
			GlobalDataManager.UserData.accessToken = tc.accessToken;
			GlobalDataManager.UserData.gameId = tc.gameId;
			GlobalDataManager.UserData.mid = tc.mid;

			Singleton<UIManager>.instance.isFlistExpired = tc.isFlistExpired;

			// Mirrors RequestGuestLogin: the encrypted Facebook id is saved and the guest key is
			// deleted.
			PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, Const.pk));
			PlayerPrefs.DeleteKey("UserKey");
	
			ToS_friendlist friend_ = new ToS_friendlist();
			friend_.friends = Singleton<UIManager>.instance.list_SNSFriendInfo;
			Singleton<NetworkManager>.instance.sendPacket(friend_, delegate (ToC_Base _res)
			{
				// The friend list is cleared only after the server has answered the upload.
				Singleton<UIManager>.instance.list_SNSFriendInfo.Clear();
				if (callback != null)
					callback();
			});
		});
	}

	void Awake()
	{
		// Runs before Start, so initializing is false and the bridge cut exists before any Init or
		// showBridgeCut call.
		initializing = false;
		initBridgeCut();
	}

	void OnDestroy()
	{
		// bridgeCut is parented under the popup front panel, not under this object, so it would
		// not be removed along with this component.
		Destroy(bridgeCut);
	}

	void Start()
	{
		// The escape key now opens the quit confirmation in onEscape.
		Singleton<PopupManager>.instance.onEscapeAction = onEscape;

		// These three limits come from master data before any lounge reply; maxStageInEpisode
		// feeds maxStageCount and the first stage index computed in Set_StagePosition.
		Singleton<UIManager>.instance.maxStageInEpisode = Convert.ToInt32(MasterData.instance.startTable["episode_maxstage"].startvalue);
		Singleton<UIManager>.instance.heartCoolTime = Convert.ToInt32(MasterData.instance.startTable["heart_cooltime"].startvalue);
		Singleton<UIManager>.instance.heartMaxCount = Convert.ToInt32(MasterData.instance.startTable["heart_max"].startvalue);
		EpisodeManager.InitEpisodeManager();

		// Init is called directly after a title login or an existing Facebook login; otherwise
		// PreLoad logs in first and calls Init itself.
		if (Singleton<UIManager>.instance.b_TitleLogin)
			Init();
		else if (SocialFacebook.b_Logined)
			Init();
		else
			StartCoroutine(PreLoad());
	}

	/// <summary>
	/// Completion flags for the overlay chain; each step sets its flag when it ends, and
	/// Cor_ShowFriend and Cor_PlayStageAnimation wait on them.
	/// </summary>
	bool b_CompleteMassMessage, b_CompleteNotice, b_CompleteReview, b_CompleteMysteryBox, b_CompleteAlarm;
	/// <summary>
	/// Position in list_BannerDetail of the next detail notice to show.
	/// </summary>
	int indexNoticeDetail;
	/// <summary>
	/// _episode is zero-based and -1 means no episode requested; the request carries _episode + 1,
	/// so -1 sends 0 and current episode 2 sends 3. With -1 the first-enter flag makes InitStageMap
	/// move the view to the user's highest episode and stage.
	/// </summary>
	public void Init(int _episode = -1, bool _bridge = false)
	{
		b_CompleteNotice = false;
		b_CompleteReview = false;
		b_CompleteMysteryBox = false;
		b_CompleteAlarm = false;

		indexNoticeDetail = 0;

		if (_episode == -1)
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = true;

		// Coming back from in-game keeps the current episode and clears the first-enter flag, so
		// the view stays where the user was playing.
		if (Singleton<UIManager>.instance.b_EnterEpisodeFromInGame)
		{
			_episode = GlobalDataManager.UserData.userCurEpisode;
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = false;
			Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = false;
		}

		ToS_lounge sfs = new ToS_lounge();

		sfs.episode = _episode + 1;
		Singleton<UIManager>.instance.clickPushBoard = false;
		Singleton<NetworkManager>.instance.sendPacket(sfs, (ToC_Base response) =>
		{
			ToC_lounge entranceResponse = response as ToC_lounge;
			// Set before the reply is applied; SetEpisodeUI clears it when the map is laid out,
			// and waitForInit waits for that.
			initializing = true;
			// InitUserState must run first, because InitStageMap copies the userMaxEpisode and
			// userMaxStage it has just written.
			InitUserState(entranceResponse);
			InitStageMap(entranceResponse);
			InitAchievedEPQuest(entranceResponse);
			InitEventState(entranceResponse);
			InitPackage(entranceResponse);

			// Reset only after InitAchievedEPQuest has read it, so a true value suppresses the
			// quest push for this one lounge reply.
			Singleton<UIManager>.instance.ignorePushBoard = false;
			StartCoroutine(SetEpisodeUI(_bridge));
			StartCoroutine(waitForInit());
		});
	}

	private void InitUserState(ToC_lounge res)
	{
		// The server counts from one and the client from zero: maxStage 18 is stored as
		// userMaxStage 17.
		GlobalDataManager.UserData.userMaxStage = res.maxStage - 1;
		GlobalDataManager.UserData.userMaxEpisode = res.maxEpisode - 1;
		GlobalDataManager.UserData.userCharCode = res.curCharCode;
		GlobalDataManager.UserData.userChargedRuby = res.chargedRuby;
		GlobalDataManager.UserData.userFreeRuby = res.freeRuby;
		GlobalDataManager.UserData.userChargedCoin = res.chargedCoin;
		GlobalDataManager.UserData.userFreeCoin = res.freeCoin;
		GlobalDataManager.maxEpisodeCount = res.maxEpOfGame;
		// Total stage count of the game; for example 10 episodes of 20 stages give 200, the bound
		// Set_StagePosition checks icons against.
		GlobalDataManager.maxStageCount = GlobalDataManager.maxEpisodeCount * Singleton<UIManager>.instance.maxStageInEpisode;
		GlobalDataManager.mapType = res.mapType;
	}

	private void InitStageMap(ToC_lounge res)
	{
		// On the first entry of a session the view jumps to the highest unlocked episode and
		// stage; otherwise the previous current position is kept.
		Singleton<UIManager>.instance.list_StageData = res.stages;
		if(Singleton<UIManager>.instance.b_FirstEnterEpisodeScene)
		{
			Singleton<UIManager>.instance.b_FirstEnterEpisodeScene = false;
			GlobalDataManager.UserData.userCurEpisode = GlobalDataManager.UserData.userMaxEpisode;
			GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userMaxStage;
		}
		Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = false;

		focusEpisode = GlobalDataManager.UserData.userCurEpisode;
	}

	private void InitAchievedEPQuest(ToC_lounge res)
	{
		// A quest push is built only when the reply lists completed quests; it carries the first
		// quest plus the total count, and is dropped when no push board exists.
		if (Singleton<UIManager>.instance.ignorePushBoard)
			return;
		if (res.quest != null && res.quest.Count > 0)
		{
			PushBoard.PushData pushData = new PushBoard.PushData();
			pushData.pushType = PushBoard.PushType.quest;
			// The push board gets a one-based episode number.
			pushData.episodeNum = GlobalDataManager.UserData.userCurEpisode + 1;
			pushData.questCompleteCount = res.quest.Count;
			pushData.questData = res.quest[0];

			if (EpisodeManager.pushBoard != null)
				EpisodeManager.pushBoard.addPush(pushData, false);
		}
	}

	/// <summary>
	/// Each list is cleared and refilled from the reply, so events missing from this reply don't
	/// linger from an earlier one.
	/// </summary>
	private void InitEventState(ToC_lounge res)
	{
		// 배너/이벤트
		Singleton<UIManager>.instance.list_BannerDetail.Clear();
		// These ids feed the detail notices that ShowNoticeDetailPopup shows one at a time.
		foreach (int eventId in res.sysBannerEvents)
		{
			Singleton<UIManager>.instance.list_BannerDetail.Add(eventId);
		}

		Singleton<UIManager>.instance.list_Banner.Clear();
		foreach (int eventId in res.bannerEvents)
		{
			Singleton<UIManager>.instance.list_Banner.Add(eventId);
		}

		Singleton<UIManager>.instance.list_Event.Clear();
		foreach (EventInfoData list_event in res.eventList)
		{
			// Each event is stamped with the local Unix time when the reply was received.
			list_event.updTime = GOHelper.GetUnixTimeAtNow();
			Singleton<UIManager>.instance.list_Event.Add(list_event.eventId, list_event);
		}

		// 퀘스트 리워드
		if (res.epQuestRwdCount > 0)
		{
			// A pending episode quest reward shows the NEW badge; otherwise the badge is reset to
			// NONE.
			EpisodeManager.uiLeft.obj_QuestNew.Set_Badge(GoodsBadgeType.NEW, false, true);
		}
		else
		{
			EpisodeManager.uiLeft.obj_QuestNew.Set_Badge(GoodsBadgeType.NONE, true, true);
		}

		// 캐릭터
		if (res.newCharCount > 0 || res.setCompRwdConut > 0)
			EpisodeManager.SetCharacterBadge(true);
		else
			EpisodeManager.SetCharacterBadge(false);

		// 이용시간 이벤트
		if (res.loginEvent != null)
		{
			// The roulette button is shown only while time remains; completeFlag is passed in both
			// cases.
			if (res.loginEvent.rmnTime > 0)
				EpisodeManager.uiRight.showRouletteBtn(true, res.loginEvent.cooltime, res.loginEvent.completeFlag);
			else
				EpisodeManager.uiRight.showRouletteBtn(false, 0, res.loginEvent.completeFlag);
		}

		// 스테이지 클리어 이벤트
		Singleton<UIManager>.instance.list_EventStageClearData.Clear();
		// The list is always cleared but refilled only when the reply has clear events; the button
		// refresh runs in both cases.
		if (res.stageClearEvent != null)
			Singleton<UIManager>.instance.list_EventStageClearData.AddRange(res.stageClearEvent);
		EpisodeManager.uiRight.ShowStageClearEventBtn();

		// 승급전
		if (res.challengeEvent != null)
			EpisodeManager.uiRight.showChallengeIcon(res.challengeEvent.rank, res.challengeEvent.rmnTime);

		// 선물함
		Singleton<UIManager>.instance.newGiftCount = res.mailCount;
		EpisodeManager.SetMailBoxBadge();

		// 스페셜 가챠
		if (res.specialGachaEvent != null)
		{
			Singleton<UIManager>.instance.specialGachaData = res.specialGachaEvent;
			// The receipt time is stored with the special gacha data.
			Singleton<UIManager>.instance.specialGachaData.packetTime = GOHelper.GetUnixTimeAtNow();

			int specialTime = 0;
			// The remaining time is converted to int; a positive value shows the EVENT badge, zero
			// or less resets it. Without a special gacha event the badge is left as it was.
			specialTime = Convert.ToInt32(res.specialGachaEvent.rmnTime);
			if (specialTime > 0)
				EpisodeManager.uiBottom.obj_GachaNew.Set_Badge(GoodsBadgeType.EVENT, true, true);
			else
				EpisodeManager.uiBottom.obj_GachaNew.Set_Badge(GoodsBadgeType.NONE, true, true);
		}

		// 이벤트 보석 판매
		Singleton<UIManager>.instance.list_SellCoolTime.Clear();
		if (res.sellInfo != null)
		{
			foreach (SellInfoCoolTime sell in res.sellInfo)
			{
				// Each sale cooldown is stamped with the receipt time and keyed by product code.
				sell.packetTime = GOHelper.GetUnixTimeAtNow();
				Singleton<UIManager>.instance.list_SellCoolTime.Add(sell.productCode, sell);
			}
		}

		// 미스터리 박스 이벤트
		if (res.mysteryBoxEvent != null)
		{
			// keyBlockGen simply follows whether the reply has a mystery box event; showMysteryBox
			// also receives null when there is none.
			GlobalDataManager.keyBlockGen = true;
		}
		else
			GlobalDataManager.keyBlockGen = false;
		EpisodeManager.uiRight.showMysteryBox(res.mysteryBoxEvent);

		// 대량 우편
		Singleton<UIManager>.instance.list_MassMessage.Clear();
		if (res.massMessage != null)
			Singleton<UIManager>.instance.list_MassMessage.AddRange(res.massMessage);

		// Stores the receipt time and the character set id and remaining time on the Notificator.
		Singleton<Notificator>.instance.updTime = GOHelper.GetUnixTimeAtNow();
		Singleton<Notificator>.instance.charSetCompTime = res.setRmnTime;
		Singleton<Notificator>.instance.charSetId = res.setId;
	}

	/// <summary>
	/// With no package list both package buttons get null; otherwise only FIRST and CHAR entries
	/// are applied, and a type missing from the list leaves its button as it was.
	/// </summary>
	public void InitPackage(ToC_lounge res)
	{
		if (res.packageInfo == null)
		{
			EpisodeManager.uiLeft.activeFirstPackage(null);
			EpisodeManager.uiLeft.activeCharacterPackage(null);
			return;
		}

		foreach (PackageInfo packageInfo in res.packageInfo)
		{
			if(packageInfo.packageType == "FIRST")
			{
				EpisodeManager.uiLeft.activeFirstPackage(packageInfo);
			}
			else if(packageInfo.packageType == "CHAR")
			{
				EpisodeManager.uiLeft.activeCharacterPackage(packageInfo);
			}
		}
	}

	/// <summary>
	/// True from the lounge reply until SetEpisodeUI finishes; waitForInit blocks on it.
	/// </summary>
	bool initializing = false;

	/// <summary>
	/// Waits for the map layout plus one rendered frame before closing the loading popup, then runs
	/// the overlays in order, each waiting on the previous one's flag, and at the end starts the
	/// stage animation and the friend check.
	/// </summary>
	IEnumerator waitForInit()
	{
		yield return new WaitUntil(() => !initializing);
		yield return new WaitForEndOfFrame();

		Singleton<SceneManager>.instance.closeLoadingPopup();
		Singleton<PopupManager>.instance.enableGuard(true);

		showShortCut();

		//대량우편
		ShowMassMessage();

		// ShowMassMessage chains its popups and sets this flag only after the last one, so the
		// tutorial never opens over a mass message.
		yield return new WaitUntil(() => b_CompleteMassMessage);

		//튜토리얼
		CheckTutorial();

		// popupTop 활성화
		Singleton<PopupManager>.instance.showTopPanel(true);

		// Notices and the review, mystery box and alarm steps run only on this branch; otherwise
		// their flags are set at once so the coroutines waiting on them don't block.
		if (TutorialManager.type1Step == TutorialManager.Type1Step.noNeed && !GlobalDataManager.clearFromFinale)
		{
			//공지사항
			StartCoroutine(ShowNoticeDetailPopup());
		}
		else
		{
			b_CompleteNotice = true;
			b_CompleteReview = true;
			b_CompleteMysteryBox = true;
			b_CompleteAlarm = true;
		}

		// Story cuts started by showShortCut must finish before the push board opens and input is
		// unblocked.
		yield return new WaitUntil(() => showStroyCutEnd == true);
		EpisodeManager.pushBoard.startOpen();

		StartCoroutine(leftCharBtnStart());

		Singleton<PopupManager>.instance.enableGuard(false);

		StartCoroutine(Cor_PlayStageAnimation());
		StartCoroutine(Cor_ShowFriend());
	}

	/// <summary>
	/// Enables the left character package animation after a 0.25 second delay, skipping it when the
	/// left UI is missing.
	/// </summary>
	private IEnumerator leftCharBtnStart()
	{
		yield return new WaitForSeconds(0.25f);
		if (EpisodeManager.uiLeft != null)
		{
			EpisodeManager.uiLeft.charPackageAnim.enabled = true;
		}
	}

	/// <summary>
	/// Story cut instances for the current episode; showStoryCut walks them by currentIdx.
	/// </summary>
	private List<GameObject> storyCuts = new List<GameObject>();
	/// <summary>
	/// Tells waitForInit when the story cuts have finished; it is set at once when no story cut is
	/// due.
	/// </summary>
	private bool showStroyCutEnd;
	/// <summary>
	/// Story cuts play only right after a finale clear, and the flag is reset here so they play
	/// once. Prefabs StoryCut/EP_{episode}-{n} are loaded for n = 1, 2, ... until one is missing:
	/// for current episode 2 that is EP_3-1, EP_3-2 and so on.
	/// </summary>
	void showShortCut()
	{
		if (!GlobalDataManager.clearFromFinale)
		{
			showStroyCutEnd = true;
			return;
		}
		GlobalDataManager.clearFromFinale = false;

		// Escape stays disabled until showStoryCut decrements this counter after the last cut.
		++Singleton<PopupManager>.instance.disableEscapeKey;
		showStroyCutEnd = false;

		int idEp = GlobalDataManager.UserData.userCurEpisode + 1;
		int idSt = 1;

		while (true)
		{
			var key = string.Format("EP_{0}-{1}", idEp, idSt);
			var prefab = Singleton<ResourceManager>.instance.Load<GameObject>("StoryCut/" + key, key);

			// When even the first cut is missing, the list stays empty and showStoryCut ends at
			// once, still setting the end flag and restoring the escape counter.
			if (prefab == null)
				break;
			
			var cut = GameObject.Instantiate(prefab, Singleton<PopupManager>.instance.frontPanel) as GameObject;
			GOHelper.setLayerRecursive(cut, LayerMask.NameToLayer("PopupLayer"));

			var btn = cut.GetComponent<UIButton>();
			btn.onClick.Add(new EventDelegate(onClickStoryCut));
			cut.gameObject.SetActive(false);
			storyCuts.Add(cut);
			++idSt;
		}
		currentIdx = 0;
		storyCutCoroutine = StartCoroutine(showStoryCut());
	}

	/// <summary>
	/// Index of the cut now on screen; both the click handler and showStoryCut advance it.
	/// </summary>
	private int currentIdx;
	/// <summary>
	/// The running showStoryCut, kept so a click can stop its wait before starting the next cut.
	/// </summary>
	private Coroutine storyCutCoroutine;

	/// <summary>
	/// Fades the current cut out, stops the running wait, advances the index and restarts
	/// showStoryCut, which shows the next cut or cleans up when none is left.
	/// </summary>
	public void onClickStoryCut()
	{
		var current = storyCuts[currentIdx];
		var ta = current.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.PlayReverse();
		if (storyCutCoroutine != null)
		{
			StopCoroutine(storyCutCoroutine);
		}
		++currentIdx;

		storyCutCoroutine = StartCoroutine(showStoryCut());
	}

	/// <summary>
	/// Each cut is activated and faded in, then held until a click restarts this coroutine or 200
	/// seconds pass, after which it fades out and the next one follows. After the last cut every
	/// instance is destroyed, the end flag is set and the escape counter is restored.
	/// </summary>
	IEnumerator showStoryCut()
	{
		while (currentIdx < storyCuts.Count)
		{
			// play animation and keep it alive
			var cut = storyCuts[currentIdx];
			cut.gameObject.SetActive(true);
			var ta = cut.GetComponent<TweenAlpha>();
			ta.ResetToBeginning();
			ta.enabled = true;
			ta.PlayForward();
            yield return new WaitForSeconds(200.0f);

			ta.enabled = true;
			ta.PlayReverse();
			++currentIdx;
		}
		
		foreach (var item in storyCuts)
		{
			Destroy(item);
		}
		storyCutCoroutine = null;
		showStroyCutEnd = true;
		--Singleton<PopupManager>.instance.disableEscapeKey;
	}
	
	/// <summary>
	/// Instantiates the bridge cut once on the popup layer; the background gets sorting order
	/// frontPanel depth + 1 and the character depth + 2, so the character draws over the background
	/// and both draw over the panel.
	/// </summary>
	private void initBridgeCut()
	{
		var prefab = Singleton<ResourceManager>.instance.Load<GameObject>("BridgeCut", "BridgeCut", true);
		bridgeCut = GameObject.Instantiate(prefab, Singleton<PopupManager>.instance.frontPanel) as GameObject;
		GOHelper.setLayerRecursive(bridgeCut, LayerMask.NameToLayer("PopupLayer"));

		var bg = bridgeCut.transform.Find("BG").GetComponent<Spine.Unity.SkeletonAnimation>();
		var chr = bridgeCut.transform.Find("Character").GetComponent<Spine.Unity.SkeletonAnimation>();
		var depth = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>().depth;

		bg.GetComponent<MeshRenderer>().sortingOrder = depth + 1;
		chr.GetComponent<MeshRenderer>().sortingOrder = depth + 2;
			
		bridgeCut.SetActive(false);
	}
	/// <summary>
	/// Invoked by bridgeCutComplete when the bridge animation finishes.
	/// </summary>
	public Action bridgeComplete;
	/// <summary>
	/// Plays the bridge sound, disables escape and restarts both Spine animations once from track
	/// 0. Renderers are switched off now and back on one frame later by bridgeCutMeshRenderOn.
	/// </summary>
	public void showBridgeCut()
	{
		Singleton<SoundManager>.instance.PlaySound("bridge_cut_fx", false, 0f, true);		// FX

		++Singleton<PopupManager>.instance.disableEscapeKey;
		bridgeCut.SetActive(true);

		var bg = bridgeCut.transform.Find("BG").GetComponent<Spine.Unity.SkeletonAnimation>();
		var chr = bridgeCut.transform.Find("Character").GetComponent<Spine.Unity.SkeletonAnimation>();

		bg.AnimationState.SetAnimation(0, "animation", false);
		chr.AnimationState.SetAnimation(0, "animation", false);

		bg.GetComponent<MeshRenderer>().enabled = false;
		chr.GetComponent<MeshRenderer>().enabled = false;

		StartCoroutine(bridgeCutMeshRenderOn());

		// Subscribed only on the background's Complete event; bridgeCutComplete unsubscribes it,
		// so repeated bridges don't stack handlers.
		bg.AnimationState.Complete += bridgeCutComplete;
	}
	/// <summary>
	/// Undoes showBridgeCut: restores the escape counter, hides the cut, removes itself from the
	/// Complete event, then calls bridgeComplete.
	/// </summary>
	public void bridgeCutComplete(Spine.TrackEntry entry)
	{
		--Singleton<PopupManager>.instance.disableEscapeKey;
		bridgeCut.SetActive(false);

		var bg = bridgeCut.transform.Find("BG").GetComponent<Spine.Unity.SkeletonAnimation>();
		bg.AnimationState.Complete -= bridgeCutComplete;

		if (bridgeComplete != null)
		{
			bridgeComplete();
		}
	}
	private IEnumerator bridgeCutMeshRenderOn()
	{
		// Waits one frame before re-enabling the renderers that showBridgeCut switched off.
		yield return null;
		var bg = bridgeCut.transform.Find("BG").GetComponent<Spine.Unity.SkeletonAnimation>();
		var chr = bridgeCut.transform.Find("Character").GetComponent<Spine.Unity.SkeletonAnimation>();

		bg.GetComponent<MeshRenderer>().enabled = true;
		chr.GetComponent<MeshRenderer>().enabled = true;
	}

	void CheckTutorial()
	{
		// Runs only while a tutorial step is pending: the top panel is hidden and the prologue UI
		// opens at the current step.
		if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
		{
			if (Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
				Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(false);

			var prologueUI = Singleton<PopupManager>.instance.Open<PrologueUI>();

			var prefab = Resources.Load("Prefabs/Popup/PrologueUI") as GameObject;

			prologueUI.initialize();
			prologueUI.setTarget((int)TutorialManager.type1Step);
			prologueUI.setText((int)TutorialManager.type1Step);

			// The tutorial works on the first child of obj_Stage and on the user's character.
			Transform stageIcon = obj_Stage.transform.GetChild(0);
			Spine.Unity.SkeletonAnimation character = obj_MyCha.sp_MyCha;

			// store origin
			Transform originalCharacterParent = null;
			// 10 stays as the sorting order to restore when there is no character.
			int originalCharacterSortingOrder = 10;
			if (character != null)
			{
				originalCharacterParent = character.transform.parent;
				originalCharacterSortingOrder = character.GetComponent<MeshRenderer>().sortingOrder;
			}
			var originalStageIconParent = stageIcon.parent;

			// In the episodeLast step, sub-step 1 moves the character and the first stage icon
			// onto the front panel, on the popup layer and one sorting order above the panel, so
			// they show above the prologue; the main step change puts them back.
			if (TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast)
			{
				isPrologueEnd = false;
				prologueUI.onSubStepChange(() =>
				{
					Singleton<PopupManager>.instance.activeBlur(false);
					if (TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast && prologueUI.subStep == 1)
					{
						var frontPanelSortingOrder = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>().sortingOrder;
						character.transform.SetParent(Singleton<PopupManager>.instance.frontPanel);
						stageIcon.SetParent(Singleton<PopupManager>.instance.frontPanel);
						character.GetComponent<MeshRenderer>().sortingOrder = frontPanelSortingOrder + 1;
						GOHelper.setLayerRecursive(character.transform, LayerMask.NameToLayer("PopupLayer"));
						GOHelper.setLayerRecursive(stageIcon, LayerMask.NameToLayer("PopupLayer"));
						GOHelper.toggleActiveTwice(stageIcon);
					}
				});
			}

			// From stageFirst the prologue closes and the game goes straight into the Ingame scene
			// on Episode0, map 1, with the step advanced and key blocks off.
			prologueUI.onMainStepChange(() =>
			{
				if ((int)TutorialManager.type1Step == (int)TutorialManager.Type1Step.stageFirst)
				{
					Singleton<PopupManager>.instance.Close<PrologueUI>();

					GlobalDataManager.episodeFilename = "Episode0";
					GlobalDataManager.mapIndex = 1;

					TutorialManager.advancedType1Step();    
					GlobalDataManager.keyBlockGen = false;
					Singleton<SceneManager>.instance.ChangeScene("Ingame");
				}
				else if (TutorialManager.type1Step == TutorialManager.Type1Step.episodeLast)
				{
					// Ending episodeLast marks the tutorial done, restores the top panel, then
					// returns the character and stage icon to their recorded parents, sorting
					// order and UI layer.
					TutorialManager.type1Step = TutorialManager.Type1Step.noNeed;
		
					if (!Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf)
						Singleton<PopupManager>.instance.panelUITop.gameObject.SetActive(true);

					character.transform.SetParent(originalCharacterParent);
					stageIcon.SetParent(originalStageIconParent);
					character.GetComponent<MeshRenderer>().sortingOrder = originalCharacterSortingOrder;
					GOHelper.setLayerRecursive(character.transform, LayerMask.NameToLayer("UI"));
					GOHelper.setLayerRecursive(stageIcon, LayerMask.NameToLayer("UI"));
					GOHelper.toggleActiveTwice(stageIcon);

					Singleton<PopupManager>.instance.Close<PrologueUI>();
					isPrologueEnd = true;
				}
			});

			if ((int)TutorialManager.type1Step == (int)TutorialManager.Type1Step.stageFirst)
				return;
		}
	}

	/// <summary>
	/// Test mode only adds the level count of EpisodeTest.ep to maxStageCount. Otherwise mapData is
	/// cleared and Episode{n}.ep is loaded from persistent data, with n = current episode + 1, so
	/// index 0 loads Episode1.ep; when the file is missing mapData stays null.
	/// </summary>
	public IEnumerator SetMapData(bool b_Test = false)
	{
		if (b_Test)
		{
			ThemeFile episodeFile = new ThemeFile();
			yield return episodeFile.loadFromPersistentData(string.Format("{0}.ep", "EpisodeTest"));
			GlobalDataManager.maxStageCount += episodeFile.levels.Count;
			episodeFile = null;
		}
		else
		{
			Singleton<UIManager>.instance.mapData = null;

			ThemeFile episodeFile = new ThemeFile();
			string fileName = string.Format("Episode{0}.ep", (GlobalDataManager.UserData.userCurEpisode + 1).ToString());
			string filePath = string.Format("{0}/{1}", Application.persistentDataPath, fileName);

			if (System.IO.File.Exists(filePath))
			{
				yield return episodeFile.loadFromPersistentData(fileName);
				Singleton<UIManager>.instance.mapData = episodeFile;
				string colorStr = "<color=green> " + fileName + " Map Count = " + episodeFile.levels.Count + " </color>";
				Logger.Log(colorStr);
			}
		}
	}

	/// <summary>
	/// Loads map data first, then resets the scroll view and lays out the episode. The quest button
	/// is hidden when the current episode is past the highest unlocked one. Clearing initializing
	/// at the end releases waitForInit.
	/// </summary>
	IEnumerator SetEpisodeUI(bool _bridge = false)
	{
		if (GlobalDataManager.episodeFilename.Equals("EpisodeTest"))
			yield return StartCoroutine(SetMapData(true));
		else
			yield return StartCoroutine(SetMapData());

		scrollViewPanel.GetComponent<UIScrollView>().ResetPosition();
		Set_Episode(GlobalDataManager.UserData.userCurEpisode, GlobalDataManager.UserData.userCurStage, _bridge);
		EpisodeManager.uiRight.SortRightBtn();
		EpisodeManager.uiBottom.SetBottomSpine();
		if(GlobalDataManager.UserData.userCurEpisode > GlobalDataManager.UserData.userMaxEpisode)
		{
			EpisodeManager.uiLeft.questBtn.SetActive(false);
		}
		else
		{
			EpisodeManager.uiLeft.questBtn.SetActive(true);
		}
		initializing = false;
	}

	/// <summary>
	/// The order matters: Set_StagePosition fills list_StageIcon, Set_EpisodePanelPosition sorts
	/// it, and Set_Profile pairs friend profiles with the sorted icons.
	/// </summary>
	public void Set_Episode(int episodeIndex, int focusStage, bool _showBridgeCut)
	{
		if (_showBridgeCut)
			showBridgeCut();

		// Set BG
		episodeBG.Set_EpBG(episodeIndex);

		// Set EpisodeMap
		obj_Stage.SetActive(true);
		// Lays out the stage icons.
		Set_StagePosition(focusStage);		//스테이지 셋팅

		// Set EpisodeUI
		Set_EpisodePanelPosition(focusStage);

		//Set Profile
		Set_Profile();

		//Set MyCharacter
		if(!string.IsNullOrEmpty(GlobalDataManager.UserData.userCharCode))
		{
			obj_MyCha.Set_MyChaSpine(GlobalDataManager.UserData.userCharCode);
			obj_MyProfile.Set_Profile(GlobalDataManager.UserData.userMaxStage);
		}

		obj_MyCha.Set_MyChaPosition(GlobalDataManager.UserData.userMaxStage);
		obj_MyProfile.Set_ProfilePosition(episodeIndex, GlobalDataManager.UserData.userMaxStage);


		obj_EpisodeLock.gameObject.SetActive(true);
		obj_EpisodeLock.Set_Position(episodeIndex);
		// The next episode counts as unlocked when an earlier episode is being viewed, or when the
		// last stage of the highest episode is cleared; for highest episode 1 that is stage index
		// (1 + 1) * 17 - 1 = 33.
		bool unlockEpisode = GlobalDataManager.UserData.userCurEpisode < GlobalDataManager.UserData.userMaxEpisode || 
							 Singleton<UIManager>.instance.Check_StageClear((GlobalDataManager.UserData.userMaxEpisode + 1) * 17 - 1);
		// The game's last episode takes precedence over the unlock state and always uses the third
		// wormhole mode.
		if (GlobalDataManager.UserData.userCurEpisode == GlobalDataManager.maxEpisodeCount-1)
		{
			obj_EpisodeLock.Set_WormHoleOpen(false, false, true);
		}
		else if (unlockEpisode == true)
		{
			obj_EpisodeLock.Set_WormHoleOpen(true, false, false);
		}
		else
		{
			obj_EpisodeLock.Set_WormHoleOpen(false, false, false);
		}

		// 에피소드 해금됨
		if (unlockEpisode == true)
		{
			// On the last episode character and profile both stay visible on the map.
			if (GlobalDataManager.UserData.userCurEpisode == GlobalDataManager.maxEpisodeCount-1)
			{
				// 현재 마지막 에피소드
				obj_MyCha.Set_Visible(true);
				obj_MyProfile.Set_Visible(true);
			}
			else
			{
				obj_MyCha.Set_Visible(false);
				obj_MyProfile.Set_Visible(true);
				// With the next episode unlocked, the character is hidden and the profile waits 85
				// units below the episode lock.
				obj_MyProfile.Set_ProfilePosition(STAGEPOSITION.EpisodeLockPosition.GetLockPosition(GlobalDataManager.UserData.userCurEpisode) + new Vector3(0.0f, -85.0f, 0.0f));
			}
		}
		// 다음 에피소드 락 상태
		else if (GlobalDataManager.UserData.userCurEpisode > GlobalDataManager.UserData.userMaxEpisode)
		{
			// A locked episode beyond the highest one shows neither the profile nor the character.
			obj_MyProfile.Set_Visible(false);
			obj_MyCha.Set_Visible(false);
		}
		// 그 외
		else
		{
			obj_MyProfile.Set_Visible(true);
			obj_MyCha.Set_Visible(true);
		}
	}

	// 스테이지
	void Set_StagePosition(int _focusIndex)
	{
		#region StageIcon
		// Icons receive consecutive global stage indexes in child order, starting at current
		// episode × maxStageInEpisode; with 20 stages per episode, episode 2 starts at 40. Icons
		// past maxStageCount get no stage data and are parked at x = 1000, off the map.
		list_StageIcon.Clear();
		int focus = GlobalDataManager.UserData.userCurEpisode * Singleton<UIManager>.instance.maxStageInEpisode;
		foreach (StageIcon stageIcon in obj_Stage.transform.GetComponentsInChildren<StageIcon>())
		{
			if(focus < GlobalDataManager.maxStageCount)
			{
				stageIcon.Set_StageIcon(Singleton<UIManager>.instance.GetStageData(focus));
				stageIcon.Set_StagePosition(STAGEPOSITION.StagePosition.GetStagePosition(focus));
			}
			else
			{
				stageIcon.Set_StagePosition(new Vector3(1000,0,0));
			}
			list_StageIcon.Add(stageIcon);
			++focus;
		}
		#endregion

		#region Set Clear Event
		// An icon gets the clear-event mark when an uncleared event names its one-based stage
		// number (icon index + 1).
		foreach (EventStageClearData stageClear in Singleton<UIManager>.instance.list_EventStageClearData)
		{
			for (int i = 0; i < list_StageIcon.Count; i++)
			{
				if (stageClear.clearFlag == 0 && stageClear.stage == list_StageIcon[i].index + 1)
				{
					list_StageIcon[i].Set_StageClearEvent(true);
				}
			}
		}
		#endregion
	}

	// 프로필
	void Set_Profile()
	{
		// The friend profiles are gathered only on the first call, so later entrances reuse the
		// same objects.
		if (list_FriendProfile.Count <= 0)
		{
			FriendProfile[] arrProfile = obj_FriendProfile.transform.GetComponentsInChildren<FriendProfile>();
			foreach (FriendProfile profile in arrProfile)
			{
				list_FriendProfile.Add(profile);
			}
		}

		// Profile i follows icon i, 70 units above its stage. It is emptied (-1) on the user's
		// highest stage, where the user's own profile stands, and when there are more profiles
		// than icons.
		for (int i = 0; i < list_FriendProfile.Count; i++)
		{
			// 스테이지 리스트 null pass
			if (i < list_StageIcon.Count)
			{
				// 현재 가리키는 프로필은 숨김
				if (list_StageIcon[i].index == GlobalDataManager.UserData.userMaxStage)
				{
					list_FriendProfile[i].SetProfilesForStage(-1);
				}
				else
				{
					list_FriendProfile[i].SetProfilesForStage(list_StageIcon[i].index);
					list_FriendProfile[i].transform.localPosition = STAGEPOSITION.StagePosition.GetStagePosition(list_StageIcon[i].index) + new Vector3(0.0f, 70.0f, 0.0f);
				}
			}
			else
			{
				list_FriendProfile[i].SetProfilesForStage(-1);
			}
		}
	}

	// EpisodePanel
	void Set_EpisodePanelPosition(int focusIndex)
	{
		// 칼럼 높이 설정
		obj_Clearance.transform.localPosition = new Vector3(0, STAGEPOSITION.StagePosition.GetStagePosition(focusIndex/17,16).y+250, 0);

		// clipOffsetY, transformY 계산
		float calculatedY = obj_Clearance.transform.localPosition.y - 500f;

		// Bottom-first order by local y. The column sits 250 units above stage 16 of the focused
		// stage's episode (focusIndex / 17, so 40 gives episode 2), and 500 below the column is
		// the highest scroll point.
		list_StageIcon.Sort
		(
			delegate (StageIcon t1, StageIcon t2)
			{
				return t1.transform.localPosition.y.CompareTo(t2.transform.localPosition.y);
			}
		);

		// The focused stage's y is clamped to the range from 0 to that limit: with a limit of
		// 2000, a stage at y 2500 scrolls to 2000 and one at -30 to 0.
		Vector3 stagePosition = STAGEPOSITION.StagePosition.GetStagePosition(focusIndex);
		
		// 하단 제한
		if (stagePosition.y < 0)
		{
			// The panel moves by -y while the clip offset moves by +y, so content and clip region
			// shift together to that height.
			scrollViewPanel.transform.localPosition = Vector3.zero;
			scrollViewPanel.clipOffset = Vector2.zero;
		}
		else if (stagePosition.y > calculatedY)
		{
			scrollViewPanel.transform.localPosition = new Vector3(0,-1f * calculatedY,0);
			scrollViewPanel.clipOffset = new Vector2(0, calculatedY);
		}
		else
		{
			scrollViewPanel.transform.localPosition = new Vector3(0,-1f * stagePosition.y,0);
			scrollViewPanel.clipOffset = new Vector2(0, stagePosition.y);
		}

		// 박스 콜라이더
		collider_STTop.transform.localPosition = new Vector3(0.0f, 1800.0f, 0.0f);
		collider_STBottom.transform.localPosition = new Vector3(0.0f, -1800.0f, 0.0f);
	}

	// 대량우편
	public void ShowMassMessage()
	{
		// Shows the first queued mass message; closing its popup calls this method again, so
		// messages appear one at a time until the list is empty and the flag is set.
		if (Singleton<UIManager>.instance.list_MassMessage.Count > 0)
		{
			MassMessage massMessage = Singleton<UIManager>.instance.list_MassMessage[0];

			// STR_KEY messages pass msgKey to be localized; any other type shows msgInput as
			// written.
			bool isI18N = massMessage.msgType.Equals("STR_KEY") ? true : false;
			string message = massMessage.msgType.Equals("STR_KEY") ? massMessage.msgKey : massMessage.msgInput;

			// A non-empty rewardType picks the popup type that shows a reward.
			SYSTEMPOPUP_TYPE popupType = (string.IsNullOrEmpty(massMessage.rewardType) == true) ? SYSTEMPOPUP_TYPE.SYSTEM_GACHA_OK : SYSTEMPOPUP_TYPE.SYSTEM_GACHA_A_OK;
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(popupType, false, 0.0f, null, delegate (GameObject obj)
			{
				ShowMassMessage();
			});
			popup.SetGachaReward(message, string.Empty, massMessage.rewardType, massMessage.rewardCode, massMessage.rewardCount, isI18N);
			// The message is removed as soon as its popup opens, so the next call sees the
			// following message.
			Singleton<UIManager>.instance.list_MassMessage.Remove(massMessage);
		}
		else
			b_CompleteMassMessage = true;
	}

	// 공지사항(상세)
	public IEnumerator ShowNoticeDetailPopup()
	{
		// A front guard is held for 0.3 seconds before any notice is shown.
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		if (Singleton<UIManager>.instance.b_FirstNoticePopup)
		{
			// The stored date defaults to 1/1/1970; the check compares its month, day and year
			// with today's in M/d/yyyy form, so detail notices show on the first session of each
			// day.
			string todayNotice = PlayerPrefs.GetString("TodayNoticeDetail", "1/1/1970");
			string[] split_CheckDate = todayNotice.Split('/');

			System.DateTime now = System.DateTime.Now;
			string[] split_Now = now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

			if (!split_CheckDate[0].Equals(split_Now[0]) || !split_CheckDate[1].Equals(split_Now[1]) || !split_CheckDate[2].Equals(split_Now[2]))
			{
				// Each detail notice restarts this coroutine when closed, stepping through
				// list_BannerDetail; after the last one today's date is saved and the general
				// notice follows.
				if (indexNoticeDetail < Singleton<UIManager>.instance.list_BannerDetail.Count)
				{
					PopupNotice popup = Singleton<PopupManager>.instance.Open<PopupNotice>();
					popup.Init(() =>
					{
						StartCoroutine(ShowNoticeDetailPopup());
					},
					Singleton<UIManager>.instance.list_BannerDetail[indexNoticeDetail]);
					++indexNoticeDetail;
				}
				else
				{
					// After this the detail check is skipped for the rest of the session.
					Singleton<UIManager>.instance.b_FirstNoticePopup = false;
					PlayerPrefs.SetString("TodayNoticeDetail", now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
					StartCoroutine(ShowNoticePopup());
				}
			}
			else
			{
				Singleton<UIManager>.instance.b_FirstNoticePopup = false;
				StartCoroutine(ShowNoticePopup());
			}
		}
		else
		{
			// On later entrances notices are skipped; the mystery box and review steps start
			// together.
			b_CompleteNotice = true;
			StartCoroutine(ShowMysteryBox());
			ShowReview();
		}
	}

	// 공지사항
	public IEnumerator ShowNoticePopup()
	{
		// Uses its own TodayNotice date, read the same way as the detail date. Whether or not the
		// general notice (id -1) is shown, the chain continues with the notice flag, the mystery
		// box and the review.
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		string todayNotice = PlayerPrefs.GetString("TodayNotice", "1/1/1970");
		string[] split_CheckDate = todayNotice.Split('/');

		System.DateTime now = System.DateTime.Now;
		string[] split_Now = now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

		if (!split_CheckDate[0].Equals(split_Now[0]) || !split_CheckDate[1].Equals(split_Now[1]) || !split_CheckDate[2].Equals(split_Now[2]))
		{
			PopupNotice popup = Singleton<PopupManager>.instance.Open<PopupNotice>();
			popup.Init(() =>
			{
				b_CompleteNotice = true;
				StartCoroutine(ShowMysteryBox());
				ShowReview(); 
			}, -1);
		}
		else
		{
			b_CompleteNotice = true;
			StartCoroutine(ShowMysteryBox());
			ShowReview(); 
		}
	}

	// 미스테리 상자
	public IEnumerator ShowMysteryBox()
	{
		// After one second the mystery box popup is shown at most once per install, and only while
		// a box state exists; either popup callback sets the flag.
		yield return new WaitForSeconds(1.0f);

		int mysteryComplete = PlayerPrefs.GetInt("mysteryComplete", 0);
		if (mysteryComplete == 0 && EpisodeManager.uiRight.currentBoxState != null)
		{
			PlayerPrefs.SetInt("mysteryComplete", 1);
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, () =>
			{
				b_CompleteMysteryBox = true;
			}, delegate(GameObject obj)
			{
				b_CompleteMysteryBox = true;
			});
			popup.SetSystemText("TODAYS_BT_DESC_4");
		}
		else
			b_CompleteMysteryBox = true;
	}

	// 리뷰 팝업 띄우기
	public void ShowReview() 
	{
		// The review popup appears when the zero-based highest stage is exactly 18 or 37, each at
		// most once; the 37 prompt also sets ReviewComplete, which stops all later prompts.
		int isCompleteReview = PlayerPrefs.GetInt("ReviewComplete", 0);
		int complete18 = PlayerPrefs.GetInt("Review18", 0);
		int complete37 = PlayerPrefs.GetInt("Review37", 0);

		if (isCompleteReview == 0)
		{
			// The PlayerPrefs mark is written before the popup opens, so leaving the scene doesn't
			// repeat the prompt.
			if (complete18 == 0 && GlobalDataManager.UserData.userMaxStage == 18)
			{
				PlayerPrefs.SetInt("Review18", 1);
				PopupReview popup = Singleton<PopupManager>.instance.Open<PopupReview>();
				popup.SetCallBack(() =>
				{
					b_CompleteReview = true;
					StartCoroutine(ShowAlarm());
				});
			}
			else if (complete37 == 0 && GlobalDataManager.UserData.userMaxStage == 37)
			{
				PlayerPrefs.SetInt("Review37", 1);
				PlayerPrefs.SetInt("ReviewComplete", 1);
				PopupReview popup = Singleton<PopupManager>.instance.Open<PopupReview>();
				popup.SetCallBack(() =>
				{
					b_CompleteReview = true;
					StartCoroutine(ShowAlarm());
				});
			}
			else
			{
				b_CompleteReview = true;
				StartCoroutine(ShowAlarm());
			}
		}
		else
		{
			b_CompleteReview = true;
			StartCoroutine(ShowAlarm());
		}
	}

	// 알람 팝업
	public IEnumerator ShowAlarm()
	{
		// Alarms are shown from the end of the list backwards, one per popup, with closing a popup
		// restarting this coroutine; an empty list sets the flag.
		if (Singleton<UIManager>.instance.list_Alarm.Count <= 0)
		{
			b_CompleteAlarm = true;
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
			PopupSystem alarm = Singleton<PopupManager>.instance.Open<PopupSystem>();
			alarm.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, delegate (GameObject obj)
			{
				StartCoroutine(ShowAlarm());
			});

			// Only SnsRegReward and SkillReward entries get reward text; the entry is removed
			// right after its popup opens, whatever its type.
			object objAlarm = Singleton<UIManager>.instance.list_Alarm[Singleton<UIManager>.instance.list_Alarm.Count - 1];
			if (objAlarm.GetType() == typeof(SnsRegReward))
			{
				SnsRegReward snsReg = objAlarm as SnsRegReward;
				alarm.SetSystemText("POP_FBFIRST_LOGIN", GOHelper.GetRewardText(snsReg.rewardType, snsReg.rewardCode, snsReg.rewardCount));
			}
			else if (objAlarm.GetType() == typeof(SkillReward))
			{
				SkillReward itemReg = objAlarm as SkillReward;
				alarm.SetSystemText(string.Empty, GOHelper.GetRewardText("ITEM", itemReg.itemCode, itemReg.itemCount));
			}

			Singleton<UIManager>.instance.list_Alarm.RemoveAt(Singleton<UIManager>.instance.list_Alarm.Count - 1);
		}
	}

	// 1 : 기존에 클리어했던 스테이지 리플레이 (별만 갱신) 
	IEnumerator StageAni_Case1()
	{
		// Sets the replayed stage's icon to the star count of the last result and records it for
		// the star animation.
		foreach(StageIcon icon in list_StageIcon)
		{
			if (Singleton<UIManager>.instance.lastClearStageIndex == icon.index)
			{
				icon.Set_Star(Singleton<UIManager>.instance.lastStageData.star);
				icon_StarAni = icon;
				aniStageData = Singleton<UIManager>.instance.GetStageData(icon.index);
				break;
			}
		}

		yield break;
	}

	// 2 : 클리어시 새로운 스테이지 오픈
	IEnumerator StageAni_Case2()
	{
		// After a clear that opens a new stage, the profile and character move to the cleared
		// icon, which is shown open with zero stars so the animation can fill them, and the next
		// icon is shown closed for the open animation.
		foreach (StageIcon icon in list_StageIcon)
		{
			if (Singleton<UIManager>.instance.lastClearStageIndex == icon.index)
			{
				obj_MyProfile.Set_ProfilePosition(icon);
				obj_MyCha.Set_MyChaPosition(icon.index);
				icon.Style_AlreadyOpenStage();
				icon.Set_Star(0);
				icon_StarAni = icon;
				aniStageData = Singleton<UIManager>.instance.GetStageData(icon.index);
			}

			if (Singleton<UIManager>.instance.lastClearStageIndex + 1 == icon.index)
			{
				icon.Style_CloseStage();
				icon_OpenAni = icon;
				break;
			}
		}

		yield break;
	}

	// 3 : 에피소드를 처음 열 경우
	IEnumerator StageAni_Case3()
	{
		// Sets the cleared icon to the open style with the last result's stars and records it for
		// the star animation.
		foreach (StageIcon icon in list_StageIcon)
		{
			if (Singleton<UIManager>.instance.lastClearStageIndex == icon.index)
			{
				icon.Style_AlreadyOpenStage();
				icon.Set_Star(Singleton<UIManager>.instance.lastStageData.star);
				icon_StarAni = icon;
				aniStageData = Singleton<UIManager>.instance.GetStageData(icon.index);
				break;
			}
		}

		yield break;
	}

	// 4 : 클리어시 새로운 스테이지 오픈
	IEnumerator StageAni_Case4()
	{
		// Moves the profile and character to the cleared icon and shows it open with an empty star
		// background, ready for the animation from zero stars.
		foreach (StageIcon icon in list_StageIcon)
		{
			if (Singleton<UIManager>.instance.lastClearStageIndex == icon.index)
			{
				obj_MyProfile.Set_ProfilePosition(icon);
				obj_MyCha.Set_MyChaPosition(icon.index);
				icon.Style_AlreadyOpenStage();
				icon.img_StarBG.SetActive(true);
				icon.Set_Star(0);
				icon_StarAni = icon;
				aniStageData = Singleton<UIManager>.instance.GetStageData(icon.index);
				break;
			}
		}

		yield break;
	}

	/// <summary>
	/// Used for the game's final stage: the cleared icon is shown open without its first flag, with
	/// zero stars and the star background on.
	/// </summary>
	IEnumerator StageAni_Case5()
	{
		foreach (StageIcon icon in list_StageIcon)
		{
			if (Singleton<UIManager>.instance.lastClearStageIndex == icon.index)
			{
				icon_StarAni = icon;
				icon.Style_OpenStage(false);
				icon.Set_Star(0);
				icon.img_StarBG.SetActive(true);
				aniStageData = Singleton<UIManager>.instance.GetStageData(icon.index);
				break;
			}
		}

		yield break;
	}

	/// <summary>
	/// Waits for the notice, review, mystery box and alarm flags, then sends the friend ranking
	/// request once and clears its flag.
	/// </summary>
	IEnumerator Cor_ShowFriend()
	{
		yield return new WaitUntil(() => b_CompleteMysteryBox && b_CompleteNotice && b_CompleteReview && b_CompleteAlarm);

		//친구 랭킹 팝업
		if (Singleton<UIManager>.instance.showFriendPopup)
		{
			Singleton<UIManager>.instance.showFriendPopup = false;
			PopupFriendRank.sendFriendRanking();
		}
	}

	/// <summary>
	/// A lastClearStageIndex of -1 means no stage was cleared since the last visit.
	/// nextStageOpenFlag non-zero picks the new-stage case, firstEpisodeOpenFlag 1 picks the
	/// new-episode case or the final-stage case, and anything else the replay case; the index is
	/// reset to -1 at the end so the animation plays once.
	/// </summary>
	IEnumerator Cor_PlayStageAnimation()
	{
		if (Singleton<UIManager>.instance.lastClearStageIndex == -1)
			yield break;

		Singleton<PopupManager>.instance.enableGuard(true);

		if (Singleton<UIManager>.instance.nextStageOpenFlag != 0)
		{
			yield return StartCoroutine(StageAni_Case2());
		}
		else
		{
			if (Singleton<UIManager>.instance.firstEpisodeOpenFlag != 1)
			{
				yield return StartCoroutine(StageAni_Case3());
			}
			else
			{
				if (Singleton<UIManager>.instance.lastClearStageIndex == GlobalDataManager.maxEpisodeCount * 17 - 1)
					yield return StartCoroutine(StageAni_Case5()); 
				else
					yield return StartCoroutine(StageAni_Case4());
			}
		}

		// The animation waits until all five overlay flags are set.
		yield return new WaitUntil(() =>
		{
			return b_CompleteMassMessage && b_CompleteMysteryBox && b_CompleteNotice && b_CompleteReview && b_CompleteAlarm;
		});
		
		Singleton<PopupManager>.instance.enableGuard(false);

		Singleton<PopupManager>.instance.enableFrontGuard(true);
		EpisodeManager.pushBoard.setToFrontPanel(true);
		// New-stage path: stars fill from zero, the next stage opens, character and profile move
		// to the next stage, then the character plays JOY followed by looping IDLE.
		if (Singleton<UIManager>.instance.nextStageOpenFlag != 0)
		{
			obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(false);

			// Friend profiles are paired with icons by index, so the icon's position in
			// list_StageIcon finds its profile.
			int profileIndex = list_StageIcon.IndexOf(icon_StarAni);
			bool profileActive = false;
			if (list_FriendProfile[profileIndex].gameObject.activeSelf)
			{
				profileActive = true;
				list_FriendProfile[profileIndex].gameObject.SetActive(false);
			}

			// The animation waits while a scene is still loading.
			while (Singleton<SceneManager>.instance.b_SceneLoading)    // Loading 을 기다림.
				yield return null;

			yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));    //별획득 에니메이션
			yield return StartCoroutine(Cor_PlayStageOpen(icon_OpenAni));    //새로운 스테이지 오픈

			yield return new WaitForSeconds(0.68f);

			obj_MyCha.MoveTo_Cha(GlobalDataManager.UserData.userCurStage, GlobalDataManager.UserData.userCurStage + 1);
			obj_MyProfile.MoveTo_Profile(GlobalDataManager.UserData.userCurStage, GlobalDataManager.UserData.userCurStage + 1);

			// 이동 후 0.5 초 대기
			yield return new WaitForSeconds(0.5f);

			// 친구가 없어서 프로필이 비활성화되어 있다면 새로운 스테이지를 클리어 했을 때 활성화 시킴
			if (profileActive == true)
				list_FriendProfile[profileIndex].SetProfilesForStage(icon_StarAni.index);

			// 프로필 애니메이션 이후 0.5 초 대기
			yield return new WaitForSeconds(0.5f);
			obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(true);
			GOHelper.setCharacterAnimation(obj_MyCha.sp_MyCha, "JOY", false, false, (int)CharEmoTrack.AnimationTrack);
			obj_MyCha.sp_MyCha.state.AddAnimation((int)CharEmoTrack.AnimationTrack, "IDLE", true, 0f);

			// 다음 스테이지로 이동하는 에니메이션이 끝날때까지 대기
			yield return new WaitForSeconds(1.0f);

			// 가드 해제
			Singleton<PopupManager>.instance.enableFrontGuard(false);
			EpisodeManager.pushBoard.setToFrontPanel(false);

			// The start popup for the next stage opens on its own only when that stage is the
			// newest one open and the push board wasn't clicked during this entrance.
			if (Singleton<UIManager>.instance.lastClearStageIndex+1 == Singleton<UIManager>.instance.lastOpenStageIndex)
			{
				if (Singleton<UIManager>.instance.clickPushBoard == false)
				{
					GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userCurStage + 1;
					PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, delegate ()
					{
						Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
					});
				}
			}
			Singleton<UIManager>.instance.nextStageOpenFlag = 0;
		}
		else
		{
			// Replay path: stars animate from the last result's count to the stored count.
			if (Singleton<UIManager>.instance.firstEpisodeOpenFlag != 1)
			{
				while (Singleton<SceneManager>.instance.b_SceneLoading)    // Loading 을 기다림.
					yield return null;
				// icon_StarAni can be null here when no icon matched the cleared stage.
				if (icon_StarAni != null)
				{
					yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, Singleton<UIManager>.instance.lastStageData.star, aniStageData.star));    //별획득 에니메이션
					yield return new WaitForSeconds(0.18f);
				}

				// 프로필 꼬리의 별 획득시 이후 0.5 초 대기
				yield return new WaitForSeconds(0.5f);

				// 가드 해제
				Singleton<PopupManager>.instance.enableFrontGuard(false);
				EpisodeManager.pushBoard.setToFrontPanel(false);

				// The start popup is skipped when the newest open stage starts an episode (index %
				// 17 == 0, such as 34).
				if(Singleton<UIManager>.instance.lastOpenStageIndex%17 != 0 
					&& Singleton<UIManager>.instance.lastClearStageIndex + 1 == Singleton<UIManager>.instance.lastOpenStageIndex)
				{
					if (Singleton<UIManager>.instance.clickPushBoard == false)
					{
						GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userCurStage + 1;
						PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, delegate ()
						{
							Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
						});
					}
				}
			}
			else
			{
				// The game's final stage only plays stars and JOY; any other stage opens the
				// wormhole, jumps the character and moves the profile to the next episode's lock.
				if (Singleton<UIManager>.instance.lastClearStageIndex == GlobalDataManager.maxEpisodeCount * 17 - 1)
				{
					obj_EpisodeLock.Set_WormHoleOpen(false, false, true); 
					obj_MyCha.Set_Visible(true);
					obj_MyProfile.Set_Visible(true);

					yield return StartCoroutine(StageAni_Case5());		// 5번째 케이스 연출  
					yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));    //별획득 에니메이션
					yield return new WaitForSeconds(0.68f);

					GOHelper.setCharacterAnimation(obj_MyCha.sp_MyCha, "JOY", false, true, (int)CharEmoTrack.AnimationTrack);
					obj_MyCha.sp_MyCha.state.AddAnimation((int)CharEmoTrack.AnimationTrack, "IDLE", true, 0f);
				}
				else
				{
					// 연출 시작
					obj_EpisodeLock.Set_WormHoleOpen(false, false, false);
					obj_MyCha.Set_Visible(true);
					obj_MyProfile.Set_Visible(true);
					obj_MyProfile.obj_FriendProfile.SetVisibleFriendProfile(false); 

					while (Singleton<SceneManager>.instance.b_SceneLoading)	// Loading 을 기다림.
						yield return null;

					yield return StartCoroutine(Cor_PlayStarAnimation(icon_StarAni, 0, aniStageData.star));	// 별획득 에니메이션
					yield return new WaitForSeconds(0.68f);

					// 스테이지
					obj_EpisodeLock.Set_WormHoleOpen(true, true, false);
					yield return new WaitForSeconds(0.8f);		// WORMHOLE_OPEN (0.7초) + 딜레이

					// The profile goes from the cleared stage to 85 units below the lock of
					// episode index / 17.
					obj_MyCha.JumpTo_Cha(icon_StarAni.index);		//점프
					obj_MyProfile.MoveTo_Profile(STAGEPOSITION.StagePosition.GetStagePosition(icon_StarAni.index), STAGEPOSITION.EpisodeLockPosition.GetLockPosition(icon_StarAni.index / 17) + new Vector3(0.0f, -85.0f, 0.0f));
					yield return new WaitForSeconds(1.0f);		//다음 에피소드로 이동하는 에니메이션이 끝날때까지 대기
					obj_EpisodeLock.CheckEpisoceUnlock();
				}
				// 가드 해제
				Singleton<PopupManager>.instance.enableFrontGuard(false);
				EpisodeManager.pushBoard.setToFrontPanel(false);
				// Set to -1 here, so the new-episode path doesn't run again on later entrances.
				Singleton<UIManager>.instance.firstEpisodeOpenFlag = -1;
			}
		}

		Singleton<UIManager>.instance.lastClearStageIndex = -1;
	}

	// index = 0 별 안먹음
	// index = 1 로비씬에서 첫번째 별먹음
	// index = 2 로비씬에서 두번째 별먹음
	// index = 3 로비씬에서 세번째 별먹음

	IEnumerator Cor_PlayStarAnimation(StageIcon _icon, int pre, int cur)
	{
		// Only rising pairs animate, after half a second: 0 to 1, 2 or 3, 1 to 2 or 3, and 2 to 3,
		// so pre 1 with cur 3 plays Play_StageStar_1_3. Any other pair plays nothing, but cur is
		// still written to lastStageData.star.
		switch(pre)
		{
			case 0:
				switch (cur)
				{
					case 1:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_1();
						break;
					case 2:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_2();
						break;
					case 3:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_3();
						break;
				}
				break;
			case 1:
				switch (cur)
				{
					case 2:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_1_2();
						break;
					case 3:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_1_3();
						break;
				}
				break;
			case 2:
				switch (cur)
				{
					case 3:
						yield return new WaitForSeconds(0.5f);
						_icon.Play_StageStar_2_3();
						break;

				}
				break;
		}

		Singleton<UIManager>.instance.lastStageData.star = cur;
		yield return null;
	}

	/// <summary>
	/// Yields one frame and does nothing else.
	/// </summary>
	IEnumerator Cor_PlayTrophyAnimation(StageIcon _icon)
	{
		yield return null;
	}

	/// <summary>
	/// Plays the open animation on the given icon after half a second.
	/// </summary>
	IEnumerator Cor_PlayStageOpen(StageIcon _icon)
	{
		yield return new WaitForSeconds(0.5f);
		_icon.Play_StageOpen();
	}

	/// <summary>
	/// Asks for confirmation; the application quits from the delegate passed last to Init.
	/// </summary>
	public void onEscape()
	{
		PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popup.SetSystemText("CONFIRM_GAME_END");
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, null, delegate (GameObject obj)
		{
			Application.Quit();
		});
	}
}
