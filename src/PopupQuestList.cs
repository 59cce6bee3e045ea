/*
 * Shows one episode's quests and lets the player claim each quest's reward and then the episode
 * reward. The static sendEpisodeQuest asks the server for an episode and, on reply, opens this
 * popup and hands the response to Init, which rebuilds the grid of QuestItem children, sets the
 * progress bar and the paging arrows. The arrows call sendEpisodeQuest again, passing the same
 * close callback on. Single claims go from onReceiveBtn, which may first ask for confirmation, to
 * sendEpisodeQuestReward; after each reply the grid is recounted to refresh progress and the
 * episode badge. completeFlag 3 marks a received quest and 1 a claimable one.
 */
using UnityEngine;

public class PopupQuestList : MonoBehaviour {

	public UIPanel panelScrollView;

	public BTLabel					txt_EpisodeNum = null;
	public BTLabel					txt_EpisodeNumShadow = null;

	public Transform grid;
	public BTLabel txt_questProgress;
	public BTLabel txt_Tap;
	public UISprite rubyIcon;
	public UIProgressBar progressBar;
	public BTLabel rubyCount;

	public UIButton leftBtn;
	public UIButton rightBtn;
	public GameObject leftDisable;
	public GameObject rightDisable;
	public UIButton allQuestDoneBtn;
	
	/// <summary>
	/// Latest episode response; the episode claim reads its questId and both claim handlers read
	/// its quest count.
	/// </summary>
	ToC_episodequest res;
	public GameObject receiveAllEffect;
	public GameObject scrollViewShadow;

	/// <summary>
	/// One-based episode number; the arrow checks compare it minus one with 0 and with
	/// userMaxEpisode.
	/// </summary>
	int currentEpisodeIdx;
	System.Action openCallBack;
	System.Action closeCallBack;

	/// <summary>
	/// Opens the popup once the server answers; paging passes the current close action on.
	/// </summary>
	public static void sendEpisodeQuest (int episodeNum, System.Action closeAction = null)
	{
		ToS_episodequest req = new ToS_episodequest();
		req.episode = episodeNum;

		// The reply is cast with as, so the handler relies on it being a ToC_episodequest.
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base response)=>{
			ToC_episodequest res = response as ToC_episodequest;
			System.Collections.Generic.List<QuestData> questDatas = res.quest;

			PopupQuestList popup = Singleton<PopupManager>.instance.Open<PopupQuestList>();
			popup.Init(episodeNum, res.questState.rewardCount.ToString (), res, closeAction);
		});
	}
	
	public void Init (int episodeNum, string epQuestRubyCount, ToC_episodequest _res, System.Action _closeCallBack = null)
	{
		Singleton<SoundManager>.instance.PlaySound ("popup_basic");

		res = _res;
		System.Collections.Generic.List<QuestData> questDatas = res.quest;

		currentEpisodeIdx = episodeNum;
		closeCallBack = _closeCallBack;

		txt_EpisodeNum.Format ("QUEST_EP_TITLE", currentEpisodeIdx);
		txt_EpisodeNumShadow.Format ("QUEST_EP_TITLE", currentEpisodeIdx);
		
		// Old children are removed before the null check, so a null quest list leaves an empty
		// grid with progress and arrows untouched.
		GOHelper.destroyChildren(grid);
		
		if (questDatas == null) {
			return;
		}
		
		GameObject questPrefab = Resources.Load("Prefabs/Item/OBJ_QuestItem") as GameObject;
		int receivedCnt = 0;
		foreach (QuestData quest in questDatas) {
			GameObject go = NGUITools.AddChild(grid.gameObject, questPrefab);
			GOHelper.setLayerRecursive(go, LayerMask.NameToLayer ("PopupLayer"));
			
			QuestItem qi = go.GetComponent<QuestItem>();
			qi.Set_Quest(quest);
			// Every receive button calls the same onReceiveBtn, which finds its item through
			// UIButton.current.
			qi.receiveBtn.onClick.Add(new EventDelegate(onReceiveBtn));
			
			if (quest.completeFlag == 3) { // 받은 퀘스트
				++receivedCnt;
			}
		}
		if (questDatas.Count > 0) {
			scrollViewShadow.SetActive(true);
		} else {
			scrollViewShadow.SetActive(false);
		}
		
		grid.GetComponent<UIGrid>().Reposition();
		rubyCount.text = epQuestRubyCount;
		// The division in refreshProgress is done in float, so an empty list gives 0/0 as NaN
		// rather than an exception.
		refreshProgress (receivedCnt, questDatas.Count, res.questState.completeFlag);

		// Example: episode 1 gives epIdx 0 and disables left; with userMaxEpisode 4, episode 5
		// disables right.
		int epIdx = currentEpisodeIdx - 1;
		if (epIdx == 0) {
			enableLeftBtn(false);
		} else {
			enableLeftBtn(true);
		}

		if (epIdx == GlobalDataManager.UserData.userMaxEpisode) {
			enableRightBtn(false);
		} else {
			enableRightBtn(true);
		}
	}

	public void onAllQuestRewardBtn()
	{
		ToS_episodequestreward req = new ToS_episodequestreward();
		// The episode reward is claimed with the episode-level questId, and the reply forces the
		// fully-done state by passing 3.
		req.questId = res.questState.questId;
		Singleton<NetworkManager>.instance.sendPacket (req, (ToC_Base _res) => {
			ToC_episodequestreward rewardRes = _res as ToC_episodequestreward;
						
			Singleton<PopupManager>.instance.panelUITop.ShowFlyingIcon(rewardRes.reward.rewardType, rubyIcon.transform.position, () => {
				PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
				ps.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3f, null, null);
				ps.SetSystemText ("POP_QUEST_RWDGET");
			});
			
			// Counts come from the grid's items, not from the reply.
			int receivedCnt = computeCompleteQuestCount ();
			refreshProgress (receivedCnt, res.quest.Count, 3);

			// 에피소드 레벨 내 퀘스트 뱃지 처리
			EpisodeManager.uiLeft.obj_QuestNew.Set_Badge (GoodsBadgeType.NONE, true, true);
		});
	}

	void refreshProgress(int curCnt, int maxCnt, int completeFlag)
	{
		// Example: 3 received of 5 gives 0.6.
		progressBar.value = (float)curCnt/(float)maxCnt;

		// The episode flag wins over the counts; only when it is not 3 does a full count make the
		// reward claimable.
		if (completeFlag == 3) { // 에피소드 퀘스트 전체 완료
			rubyCount.gameObject.SetActive (false);
			(progressBar.foregroundWidget as UISprite).spriteName = "img_gauge_fg_03";
			txt_questProgress.gameObject.SetActive (false);
			txt_Tap.gameObject.SetActive (true);
			txt_Tap.text = "QUEST_EP_DONE";
			rubyIcon.spriteName = "icon_global_ruby_BW";
			allQuestDoneBtn.enabled = false;
			receiveAllEffect.SetActive (false);
		} else if (curCnt == maxCnt) { // 에피소드 퀘스트 수령 가능
			rubyCount.gameObject.SetActive (true);
			(progressBar.foregroundWidget as UISprite).spriteName = "img_gauge_fg_01";
			txt_Tap.gameObject.SetActive (true);
			txt_questProgress.gameObject.SetActive (false);
			txt_Tap.text = "QUEST_EP_BTN_TAP";
			rubyIcon.spriteName = "icon_global_ruby";
			allQuestDoneBtn.enabled = true;
			receiveAllEffect.SetActive (true);
		} else { // 에피소드 퀘스트 진행중
			(progressBar.foregroundWidget as UISprite).spriteName = "img_gauge_fg_01";
			rubyCount.gameObject.SetActive (true);
			txt_questProgress.gameObject.SetActive (true);
			txt_Tap.gameObject.SetActive (false);
			rubyIcon.spriteName = "icon_global_ruby";
			txt_questProgress.text = string.Format ("{0} / {1}", curCnt, maxCnt);
			allQuestDoneBtn.enabled = false;
			receiveAllEffect.SetActive (false);
		}
	}

	void enableLeftBtn(bool enable)
	{
		leftBtn.gameObject.SetActive (enable);
		leftDisable.SetActive (!enable);
	}

	void enableRightBtn(bool enable)
	{
		rightBtn.gameObject.SetActive (enable);
		rightDisable.SetActive (!enable);
	}

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(transform.gameObject, 0.3f, () => {
			if( closeCallBack != null )
				closeCallBack();
		}, false);
	}

	public void Clicked_Left() {
		// These guards repeat Init's arrow limits, so a hidden arrow's handler cannot page past
		// them.
		if (currentEpisodeIdx - 1 == 0) {
			return;
		}

		--currentEpisodeIdx;
		sendEpisodeQuest (currentEpisodeIdx, closeCallBack);
	}

	public void Clicked_Right() {
		if (currentEpisodeIdx - 1 == GlobalDataManager.UserData.userMaxEpisode) {
			return;
		}
		
		++currentEpisodeIdx;
		sendEpisodeQuest (currentEpisodeIdx, closeCallBack);
	}
	
	public void onReceiveBtn()
	{
		UIButton btn = UIButton.current;
		// Relies on the button sitting three levels below the QuestItem in the prefab.
		QuestItem  qi = btn.transform.parent.parent.parent.GetComponent<QuestItem>();
		QuestData clickedQuestData = qi.questData;

		if (clickedQuestData.rewardType == "HEART_FREE") {
			// When the heart check passes, a confirmation naming the heart is shown and the claim
			// is sent on OK; otherwise only a message appears and nothing is claimed.
			if( GlobalDataManager.UserData.checkAddUserInfHeartTime(clickedQuestData.rewardCode))
			{
				PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
				ps.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (GameObject obj)=>{
					sendEpisodeQuestReward (qi, clickedQuestData);
				});
				ps.SetSystemText ("POP_ACCEPT_STR_15", GiftBoxItem.Get_HeartInfName(clickedQuestData.rewardCode));
			} else {
				PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
				ps.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, null);
				ps.SetSystemText ("POP_ACCEPT_STR_16");
			}
		} else if (clickedQuestData.rewardType == "TICKET_CG") {
			// Tickets are capped at 99: 95 held plus 5 gives 100 and is refused, while 95 plus 4
			// is claimed.
			if (GlobalDataManager.UserData.userCoinGachaTicket + clickedQuestData.rewardCount > 99) {
				PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
				ps.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, null);
				ps.SetSystemText ("POP_ACCEPT_STR_11");
			} else {
				sendEpisodeQuestReward (qi, clickedQuestData);
			}
		} else {		
			sendEpisodeQuestReward (qi, clickedQuestData);
		}
	}
	
	void sendEpisodeQuestReward(QuestItem qi, QuestData clickedQuestData)
	{
		ToS_episodequestreward req = new ToS_episodequestreward();
		req.questId = clickedQuestData.questId;
		Singleton<NetworkManager>.instance.sendPacket (req, (ToC_Base _res) => {
			ToC_episodequestreward rewardRes = _res as ToC_episodequestreward;
			
			// The item is updated from the reply before the grid is recounted below.
			qi.Set_Quest (rewardRes.reward);
			
			Singleton<PopupManager>.instance.panelUITop.ShowFlyingIcon(rewardRes.reward.rewardType, qi.img_RewardIcon.transform.position, () =>
			{
				PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
				if (rewardRes.reward.rewardType == "HEART_FREE" || rewardRes.reward.rewardType == "HEART") {
					ps.soundType = ATTACH_TYPE.AT_HEART;
				} else {
					ps.soundType = ATTACH_TYPE.AT_CHARACTER;
				}
				ps.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3f, null, null);
				ps.SetSystemText ("POP_QUEST_RWDGET");
			});

			int receivedCnt = computeCompleteQuestCount ();
			// Passing 1 keeps the fully-done branch out, so the shown state follows the recounted
			// numbers.
			refreshProgress (receivedCnt, res.quest.Count, 1);

			// The episode badge stays NEW while any quest in the grid is still claimable.
			int rcvAbleCnt = GetEnableReceiveCount();
			if (rcvAbleCnt > 0) {
				EpisodeManager.uiLeft.obj_QuestNew.Set_Badge (GoodsBadgeType.NEW, false, true);
			} else {				
				EpisodeManager.uiLeft.obj_QuestNew.Set_Badge (GoodsBadgeType.NONE, true, true);
			}
		});
	}

	int computeCompleteQuestCount()
	{
		int questIdx = 0;
		// Walks every grid child and expects each to carry a QuestItem.
		foreach (Transform t in grid) {
			QuestItem qi = t.GetComponent<QuestItem>();
			if (qi.questData.completeFlag == 3) {
				++questIdx;
			}
		}
		return questIdx;
	}

	// 보상 수령할 수 있는 퀘스트 갯수 체크
	int GetEnableReceiveCount()
	{
		int loopCnt = 0;
		
		foreach (Transform t in grid) {
			QuestItem qi = t.GetComponent<QuestItem>();
			
			if (qi.questData.completeFlag == 1) {
				++loopCnt;
			}
		}
		
		return loopCnt;
	}

}
