/*
 * Queues notification banners and shows them one at a time. Each slides from closePos to
 * showingPos on a TweenPosition, stays four seconds and slides back, then the next queued item
 * follows. state moves through none, opening, showing and closing, driven by the tween calling
 * onOpenComplete and onCloseComplete by name. Whenever a PopupGacha is open, each step calls
 * turnOff instead, which empties the queue and hides the banner. Clicking the banner opens the
 * screen matching the front item's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushBoard : MonoBehaviour
{
	public enum PushType
	{
		misteryBox,
		quest,
		shooky,
		collectChar
	}

	/// <summary>
	/// Which fields count depends on pushType: quest reads questData and episodeNum, misteryBox
	/// reads mysteryBoxGrade and collectChar reads collectionName.
	/// </summary>
	public class PushData
	{
		public PushType pushType;

		public int mysteryBoxGrade;

		public QuestData questData;

		public int questCompleteCount;

		public int episodeNum;

		public string collectionName;
	}

	public enum PushState
	{
		none,
		opening,
		showing,
		closing
	}

	public TweenPosition tp;

	public BTLabel txt_Episode;

	public BTLabel txt_PushContent;

	public BTLabel txt_PushComment;

	public GameObject questIcon;

	public GameObject shookyMysteryBoxIcon;

	public BTLabel questCount;

	public GameObject _2Line;

	public GameObject _3Line;

	/// <summary>
	/// Becomes showing only when closePushRoutine starts, after the open tween; reserveTurnOff and
	/// Clicked_Close act on it.
	/// </summary>
	private PushState state;

	public GameObject receiveAvailable;

	/// <summary>
	/// Handle of the running four-second wait, kept so it can be stopped before a manual or forced
	/// close.
	/// </summary>
	private Coroutine closeRoutine;

	/// <summary>
	/// Makes onCloseComplete clear everything instead of opening the next item.
	/// </summary>
	private bool turnOffReserved;

	/// <summary>
	/// Set when a turn-off is requested mid-opening, so onOpenComplete closes at once without the
	/// wait.
	/// </summary>
	private bool closeReserved;

	private const float waitTime = 4f;

	/// <summary>
	/// The item at index 0 is the one on screen; it is removed only when its close tween finishes.
	/// </summary>
	private List<PushData> pushList = new List<PushData>();

	private Vector3 showingPos = new Vector3(0f, -26f, 0f);

	private Vector3 closePos = new Vector3(0f, 142f, 0f);
	private void Awake()
	{
		setToFrontPanel(false);
	}

	public void setToFrontPanel(bool toFront)
	{
		if (!toFront)
		{
			int depth = Singleton<PopupManager>.instance.panelUITop.GetComponent<UIPanel>().depth;
			GOHelper.setPanelDepth(base.transform, depth + 1);
		}
		else
		{
			int depth2 = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>().depth;
			GOHelper.setPanelDepth(base.transform, depth2 + 1);
		}
	}

	public void turnOff()
	{
		// Disabling the tween keeps a pending finish callback from firing after the reset.
		tp.enabled = false;
		state = PushState.none;
		pushList.Clear();
		base.transform.localPosition = closePos;
		turnOffReserved = false;
		closeReserved = false;
		if (closeRoutine != null)
		{
			StopCoroutine(closeRoutine);
			closeRoutine = null;
		}
	}

	public void reserveTurnOff()
	{
		if (state == PushState.none)
		{
			return;
		}
		// In closing state only the flag is set and onCloseComplete acts on it; in opening the
		// close waits for onOpenComplete.
		turnOffReserved = true;
		if (state == PushState.opening)
		{
			closeReserved = true;
		}
		else if (state == PushState.showing)
		{
			closePush();
		}
	}

	public void addPush(PushData data, bool autoOpen = false)
	{
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			return;
		}
		// The count is taken before Add, so autoOpen starts the banner only when the queue was
		// empty; otherwise the item waits, e.g. with one item showing a new one becomes index 1
		// and opens after the first closes.
		int count = pushList.Count;
		pushList.Add(data);
		if (autoOpen && count == 0)
		{
			startOpen();
		}
	}

	public void startOpen()
	{
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			return;
		}
		if (pushList.Count <= 0)
		{
			return;
		}
		openPush();
	}

	public void openPush()
	{
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			return;
		}
		if (pushList.Count <= 0)
		{
			Debug.LogError("push list is empty");
			return;
		}
		state = PushState.opening;
		setupUI();
		tp.from = closePos;
		tp.to = showingPos;
		tp.enabled = true;
		tp.eventReceiver = base.gameObject;
		tp.callWhenFinished = "onOpenComplete";
		tp.ResetToBeginning();
	}

	private void closePush()
	{
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			return;
		}
		state = PushState.closing;
		tp.from = showingPos;
		tp.to = closePos;
		tp.enabled = true;
		tp.eventReceiver = base.gameObject;
		tp.callWhenFinished = "onCloseComplete";
		tp.ResetToBeginning();
	}

	private void setupUI()
	{
		PushData pushData = pushList[0];
		string text = null;
		string text2 = null;
		if (pushData.pushType == PushType.quest)
		{
			questIcon.SetActive(true);
			shookyMysteryBoxIcon.SetActive(false);
			questCount.gameObject.SetActive(false);
			QuestData questData = pushData.questData;
			QuestMData questMData = MasterData.instance.questData[questData.questId];
			// The shown target is the quest's maxValue, except for CLEARSTAGE_NUM quests, which
			// use value2 from the master quest data.
			int num = pushData.questData.maxValue;
			string icon = questMData.icon;
			if (questData.questType == "CLEARSTAGE_NUM")
			{
				num = questMData.value2;
			}
			string @string = MasterData.instance.getString("PUSH_QUEST_COMPLETE");
			string string2 = MasterData.instance.getString(pushData.questData.questType);
			text2 = string.Format(@string, pushData.episodeNum);
			text = string.Format(string2, num);
			string rewardType = pushData.questData.rewardType;
			string rewardCode = pushData.questData.rewardCode;
			int rewardCount = pushData.questData.rewardCount;
			foreach (Transform item in receiveAvailable.transform)
			{
				item.gameObject.SetActive(false);
			}
			GameObject gameObject = null;
			GameObject gameObject2 = null;
			GameObject gameObject3 = null;
			BTLabel bTLabel = questCount;
			questCount.gameObject.SetActive(true);
			gameObject = receiveAvailable.transform.Find("IMG_RewardCoin").gameObject;
			gameObject2 = receiveAvailable.transform.Find("IMG_RewardRuby").gameObject;
			gameObject3 = receiveAvailable.transform.Find("IMG_RewardHeartfree").gameObject;
			// For HEART_FREE the count label shows a duration picked from rewardCode; other
			// rewards show rewardCount formatted.
			if (rewardType == "HEART_FREE")
			{
				if (rewardCode == "HEART_30M")
				{
					bTLabel.text = "30M";
				}
				else if (rewardCode == "HEART_1H")
				{
					bTLabel.text = "1H";
				}
				else if (rewardCode == "HEART_2H")
				{
					bTLabel.text = "2H";
				}
				else if (rewardCode == "HEART_3H")
				{
					bTLabel.text = "3H";
				}
				else if (rewardCode == "HEART_6H")
				{
					bTLabel.text = "6H";
				}
			}
			else
			{
				bTLabel.text = StringHelper.toMonetaryString(rewardCount);
			}
			if (rewardType.Equals("COIN"))
			{
				gameObject.SetActive(true);
			}
			else if (rewardType == "HEART_FREE")
			{
				gameObject3.SetActive(true);
			}
			else
			{
				// Any type other than COIN and HEART_FREE uses the ruby object: 80 by 80 with the
				// ticket sprite for TICKET_CG, otherwise 66 by 66 with the ruby sprite.
				if (rewardType == "TICKET_CG")
				{
					UISprite component = gameObject2.GetComponent<UISprite>();
					component.width = 80;
					component.height = 80;
					component.spriteName = "icon_TICKET_CG";
				}
				else
				{
					UISprite component2 = gameObject2.GetComponent<UISprite>();
					component2.width = 66;
					component2.height = 66;
					component2.spriteName = "icon_RUBY";
				}
				gameObject2.SetActive(true);
			}
		}
		else if (pushData.pushType == PushType.misteryBox)
		{
			questIcon.SetActive(false);
			shookyMysteryBoxIcon.SetActive(true);
			UISprite component3 = shookyMysteryBoxIcon.GetComponent<UISprite>();
			// The grade is zero-based here, e.g. grade 0 selects icon_push_mysterybox_01 and
			// formats the title with 1.
			component3.spriteName = $"icon_push_mysterybox_0{pushData.mysteryBoxGrade + 1}";
			string string3 = MasterData.instance.getString("PUSH_MYSTERY_TITLE");
			text2 = string.Format(string3, pushData.mysteryBoxGrade + 1);
			text = MasterData.instance.getString("PUSH_MYSTERY_DESC");
		}
		else if (pushData.pushType == PushType.shooky)
		{
			questIcon.SetActive(false);
			shookyMysteryBoxIcon.SetActive(true);
			UISprite component4 = shookyMysteryBoxIcon.GetComponent<UISprite>();
			component4.spriteName = "icon_push_shooky";
			text2 = MasterData.instance.getString("PUSH_SHOOKY_TITLE");
			text = MasterData.instance.getString("PUSH_SHOOKY_DESC");
		}
		else if (pushData.pushType == PushType.collectChar)
		{
			questIcon.SetActive(false);
			shookyMysteryBoxIcon.SetActive(true);
			UISprite component5 = shookyMysteryBoxIcon.GetComponent<UISprite>();
			component5.spriteName = "icon_push_character";
			text2 = string.Format(MasterData.instance.getString("PUSH_COLLECTION_TITLE"), pushData.collectionName);
			text = MasterData.instance.getString("PUSH_COLLECTION_DESC");
		}
		bool flag = true;
		// A line break in the content switches to the three-line layout; each layout has its own
		// TXT_Episode and TXT_PushContent labels.
		if (text.Contains("\n") || text.Contains("\r"))
		{
			flag = false;
		}
		BTLabel bTLabel2 = null;
		BTLabel bTLabel3 = null;
		if (flag)
		{
			_3Line.SetActive(false);
			_2Line.SetActive(true);
			bTLabel2 = _2Line.transform.Find("TXT_Episode").GetComponent<BTLabel>();
			bTLabel3 = _2Line.transform.Find("TXT_PushContent").GetComponent<BTLabel>();
		}
		else
		{
			_3Line.SetActive(true);
			_2Line.SetActive(false);
			bTLabel2 = _3Line.transform.Find("TXT_Episode").GetComponent<BTLabel>();
			bTLabel3 = _3Line.transform.Find("TXT_PushContent").GetComponent<BTLabel>();
		}
		// The texts are already resolved through MasterData.getString, so they are set with
		// usingStrTable off.
		bTLabel2.usingStrTable = false;
		bTLabel2.text = text2;
		bTLabel3.usingStrTable = false;
		bTLabel3.text = text;
	}

	private void onOpenComplete()
	{
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			return;
		}
		// A turn-off requested while opening closes the banner now, skipping the four-second wait.
		if (closeReserved)
		{
			closeReserved = false;
			closePush();
			return;
		}
		// Any earlier wait is stopped so only one timer can call closePush.
		if (closeRoutine != null)
		{
			StopCoroutine(closeRoutine);
			closeRoutine = null;
		}
		closeRoutine = StartCoroutine(closePushRoutine());
	}

	private void onCloseComplete()
	{
		// turnOff empties the queue, so nothing further opens.
		if (turnOffReserved)
		{
			turnOff();
			turnOffReserved = false;
			return;
		}
		state = PushState.none;
		// Drops the item just shown and opens the next, if any, chaining through the queue.
		pushList.RemoveAt(0);
		if (pushList.Count != 0)
		{
			openPush();
		}
	}

	public IEnumerator closePushRoutine()
	{
		// Setting showing here, after the open tween, is what lets Clicked_Close and
		// reserveTurnOff close the banner directly.
		state = PushState.showing;
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			yield break;
		}
		yield return new WaitForSeconds(4f);
		if (Singleton<PopupManager>.instance.FindOpenPopup<PopupGacha>() != null)
		{
			turnOff();
			yield break;
		}
		closePush();
		closeRoutine = null;
	}

	public void Clicked_Close()
	{
		if (state == PushState.showing)
		{
			if (closeRoutine != null)
			{
				StopCoroutine(closeRoutine);
				closeRoutine = null;
			}
			closePush();
		}
	}

	public void onClick()
	{
		if (pushList.Count <= 0)
		{
			Debug.LogError("pushList count less than zero");
			return;
		}
		PushData pushData = pushList[0];
		PopupQuestList popupQuestList = Singleton<PopupManager>.instance.FindOpenPopup<PopupQuestList>();
		PopupSpinEvent popupSpinEvent = Singleton<PopupManager>.instance.FindOpenPopup<PopupSpinEvent>();
		PopupBtBoxComplete popupBtBoxComplete = Singleton<PopupManager>.instance.FindOpenPopup<PopupBtBoxComplete>();
		PopupBtBoxIncomplete popupBtBoxIncomplete = Singleton<PopupManager>.instance.FindOpenPopup<PopupBtBoxIncomplete>();
		PopupReward popupReward = Singleton<PopupManager>.instance.FindOpenPopup<PopupReward>();
		// Each type does nothing when its target popup is already open; otherwise it closes all
		// popups, calls the matching button handler and sets clickPushBoard, leaving the banner's
		// own state as it is.
		if (pushData.pushType == PushType.quest)
		{
			if (popupQuestList != null)
			{
				return;
			}
			Singleton<PopupManager>.instance.closeAllPopup();
			EpisodeManager.uiLeft.onQuestBtnClick();
			Singleton<UIManager>.instance.clickPushBoard = true;
		}
		else if (pushData.pushType == PushType.shooky)
		{
			if (popupSpinEvent != null)
			{
				return;
			}
			Singleton<PopupManager>.instance.closeAllPopup();
			EpisodeManager.uiRight.onRouletteBtn();
			Singleton<UIManager>.instance.clickPushBoard = true;
		}
		else if (pushData.pushType == PushType.misteryBox)
		{
			if (popupBtBoxComplete != null || popupBtBoxIncomplete != null || popupReward != null)
			{
				return;
			}
			Singleton<PopupManager>.instance.closeAllPopup();
			EpisodeManager.uiRight.onBtBoxClick();
			Singleton<UIManager>.instance.clickPushBoard = true;
		}
		else if (pushData.pushType == PushType.collectChar)
		{
			PanelCharacterList.CharacterTableType value = PanelCharacterList.CharacterTableType.BuddyList;
			// The BuddyList tab is passed under the key tabType before the Character scene loads.
			InterSceneData.addData("tabType", value);
			Singleton<SceneManager>.instance.ChangeScene("Character");
		}
	}
}
