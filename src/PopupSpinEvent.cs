/*
 * Runs a login-event roulette popup. initSpinPopup takes the server's scene reply, starts a
 * countdown coroutine, spawns a Spine character on the unavailable panel, and fills the progress
 * bar and prize slots. onGoBtn sends a spin request; its reply schedules the wheel animation, a
 * slot reshuffle and a result popup through timed Invoke calls. Until showPopup runs,
 * disableAction and the escape-key counter block closing and further actions. When the gift popup
 * calls back, the countdown restarts from the reply time and the panels and the side button are
 * refreshed. onProcBtn claims the progress reward through a separate request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class PopupSpinEvent : MonoBehaviour
{
	/// <summary>
	/// Cleared both when the coroutine finishes and when it is stopped, so callers test it for null
	/// before calling StopCoroutine.
	/// </summary>
	private Coroutine _timeCheckCoroutine;
	private ToC_logineventscene resLoginEventScene;

	public BTLabel currentRemainTimeLabel;

	public BTLabel eventRemainTimeLabel;

	public BTLabel procCountLabel;

	public UIProgressBar procBar;

	public GameObject glowEffect;

	public GameObject unavailablePanel;

	public GameObject spinRoulettePanel;

	public GameObject btnGo;

	public GameObject btnTime;

	public Animator spinAnimator;

	public Animator skAnimator;

	public Transform[] results;

	private bool isUnavailable;

	private SkeletonAnimation sa;

	public UIButton maxButton;

	public GameObject tapText;

	public GameObject done;

	public GameObject normalBar;

	/// <summary>
	/// Time the spin reply arrived. The restarted countdown measures from here, so the server's
	/// cooltime counts from the reply and not from when the gift popup was dismissed.
	/// </summary>
	private long packetResTime;

	private Roulette result;

	/// <summary>
	/// Set from the Go press until showPopup runs; while true, closing, spinning again and claiming
	/// the reward are ignored.
	/// </summary>
	private bool disableAction;

	private ToC_logineventproc eventProc;

	public void initSpinPopup(ToC_logineventscene _res)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic");
		resLoginEventScene = _res;
		// The start time is "now", so the server's remaining times count from the moment the popup
		// opened. The callback reveals the Go button once the cooldown runs out.
		_timeCheckCoroutine = StartCoroutine(timeCheckCoroutine(GOHelper.GetUnixTimeAtNow(), resLoginEventScene.cooltime, resLoginEventScene.rmnTime, delegate
		{
			enableGoBtn(enable: true);
		}));
		int sortingOrder = GetComponent<UIPanel>().sortingOrder;
		// Sorting order one above the popup panel draws the character in front of it.
		sa = GOHelper.InstantiateCharacter("SpinEventVan", unavailablePanel.transform, new Vector3(15f, -126f, 0f), Vector3.one, sortingOrder + 1);
		GOHelper.setCharacterAnimation(sa, "animation");
		setupEventReward(resLoginEventScene.eventProc);
		setupResult(resLoginEventScene.roulette);
		refreshPanels(resLoginEventScene.cooltime, resLoginEventScene.rmnTime);
	}

	/// <summary>
	/// If the cooldown outlasts the event, no further spin is possible, so the unavailable panel is
	/// shown. For example, cooltime 3600 and rmnTime 1800 give the unavailable panel. Otherwise the
	/// wheel shows, and Go appears only when cooltime is zero or less.
	/// </summary>
	private void refreshPanels(long cooltime, long rmnTime)
	{
		if (cooltime > rmnTime)
		{
			Singleton<SoundManager>.instance.PlaySound("event_spin_wait");
			unavailablePanel.SetActive(value: true);
			spinRoulettePanel.SetActive(value: false);
			enableGoBtn(enable: false);
			isUnavailable = true;
			return;
		}
		unavailablePanel.SetActive(value: false);
		spinRoulettePanel.SetActive(value: true);
		isUnavailable = false;
		if (cooltime <= 0)
		{
			enableGoBtn(enable: true);
		}
		else
		{
			enableGoBtn(enable: false);
		}
	}

	/// <summary>
	/// isUnavailable overrides the argument, so the countdown's end callback cannot show Go while
	/// the unavailable panel is up.
	/// </summary>
	private void enableGoBtn(bool enable)
	{
		if (isUnavailable)
		{
			btnTime.SetActive(value: true);
			btnGo.SetActive(value: false);
		}
		else
		{
			btnTime.SetActive(!enable);
			btnGo.SetActive(enable);
		}
	}

	/// <summary>
	/// On each pass it recomputes elapsed time from the clock, updates both labels, then waits
	/// according to whichever remaining time is smaller. With days left it waits hourInSec + 10
	/// seconds, with hours left minInSec + 3, otherwise 1 second. The end check uses the value
	/// computed before the wait. So a cooldown of 0 still waits once, then fires onCurrentEnd and
	/// stops. Reaching the event end alone never stops the loop.
	/// </summary>
	private IEnumerator timeCheckCoroutine(long startTime, long coolTime, long rmnTime, Action onCurrentEnd)
	{
		while (true)
		{
			long deltaTime = GOHelper.GetUnixTimeAtNow() - startTime;
			long currentRemainTime = coolTime - deltaTime;
			long eventRemainTime = rmnTime - deltaTime;
			MathHelper.CustomTime currentCT = MathHelper.convertToCustomTime(currentRemainTime);
			MathHelper.CustomTime eventCT = MathHelper.convertToCustomTime(eventRemainTime);
			currentRemainTimeLabel.text = StringHelper.convertTimeToStrDHMS(currentCT);
			eventRemainTimeLabel.text = StringHelper.convertTimeToStrDHMS(eventCT);
			MathHelper.CustomTime customTime = ((currentRemainTime <= eventRemainTime) ? currentCT : eventCT);
			float waitTime = 1f;
			if (customTime.day != 0)
			{
				waitTime = MathHelper.hourInSec + 10;
			}
			else if (customTime.hour != 0)
			{
				waitTime = MathHelper.minInSec + 3;
			}
			else
			{
				waitTime = 1f;
			}
			yield return new WaitForSeconds(waitTime);
			if (currentRemainTime <= 0)
			{
				if (onCurrentEnd != null)
				{
					onCurrentEnd();
				}
				break;
			}
		}
		// Clears the handle so later stop calls skip an already finished coroutine.
		_timeCheckCoroutine = null;
	}

	private void setupEventReward(EventProc proc)
	{
		// flag is true once the count reaches max. Example: procCount 5, max 5 and completeFlag
		// not 2 give the glow, the tap text and an enabled button, with the count label hidden.
		// completeFlag 2 overrides this and shows the done state with the button disabled, even
		// when flag is true.
		bool flag = proc.procCount >= proc.max;
		glowEffect.SetActive(flag);
		maxButton.enabled = flag;
		procCountLabel.text = $"{proc.procCount}/{proc.max}";
		procBar.value = (float)proc.procCount / (float)proc.max;
		if (proc.completeFlag == 2)
		{
			glowEffect.SetActive(value: false);
			normalBar.SetActive(value: false);
			procCountLabel.gameObject.SetActive(value: false);
			tapText.SetActive(value: false);
			done.SetActive(value: true);
			maxButton.enabled = false;
		}
		else if (flag)
		{
			normalBar.SetActive(value: true);
			procCountLabel.gameObject.SetActive(value: false);
			tapText.SetActive(value: true);
			done.SetActive(value: false);
		}
		else
		{
			normalBar.SetActive(value: true);
			procCountLabel.gameObject.SetActive(value: true);
			tapText.SetActive(value: false);
			done.SetActive(value: false);
		}
	}

	public void onCloseBtn()
	{
		if (!disableAction)
		{
			Singleton<PopupManager>.instance.Close(base.gameObject, 0.3f);
		}
	}

	/// <summary>
	/// Stops the countdown and the waiting sound and destroys the spawned character. It does
	/// nothing while a spin is in progress.
	/// </summary>
	public void onPopupClose()
	{
		if (!disableAction)
		{
			if (_timeCheckCoroutine != null)
			{
				StopCoroutine(_timeCheckCoroutine);
				_timeCheckCoroutine = null;
			}
			Singleton<SoundManager>.instance.StopSound("event_spin_wait");
			if (sa != null)
			{
				UnityEngine.Object.Destroy(sa.gameObject);
				sa = null;
			}
		}
	}

	public void onGoBtn()
	{
		if (disableAction)
		{
			return;
		}
		// Paired with the decrement in showPopup, so escape stays blocked for the whole spin
		// sequence.
		Singleton<PopupManager>.instance.disableEscapeKey++;
		disableAction = true;
		ToS_logineventproc toS_logineventproc = new ToS_logineventproc();
		// Timings measured from the reply: the character animation starts at once, the wheel at
		// 0.55 s, the slot reshuffle at 0.8 s and the result popup at 6.2 s. Invoke goes by method
		// name, so renaming these methods silently breaks the sequence.
		Singleton<NetworkManager>.instance.sendPacket(toS_logineventproc, delegate(ToC_Base _res)
		{
			eventProc = _res as ToC_logineventproc;
			Invoke("playRoulette", 0.55f);
			Invoke("setupResult", 0.8f);
			skAnimator.Play("SpinSK_anima_start", 0, 0f);
			// The prize comes from the roulette list of the opening reply, indexed by the spin
			// reply.
			result = resLoginEventScene.roulette[eventProc.resultOfRoulette];
			packetResTime = GOHelper.GetUnixTimeAtNow();
			Invoke("showPopup", 6.2f);
		});
	}

	/// <summary>
	/// Swaps the winning prize into slot 0 of a copy, so results[0] shows the prize. Example: with
	/// index 3, entries 0 and 3 trade places while resLoginEventScene.roulette stays unchanged. It
	/// needs eventProc, so it is only invoked after a spin reply.
	/// </summary>
	public void setupResult()
	{
		List<Roulette> list = new List<Roulette>(resLoginEventScene.roulette);
		Roulette value = list[0];
		list[0] = list[eventProc.resultOfRoulette];
		list[eventProc.resultOfRoulette] = value;
		setupResult(list);
	}

	public void playRoulette()
	{
		Singleton<SoundManager>.instance.PlaySound("event_spin_roulette_start", repeat: false, 0.3f);
		spinAnimator.Play("Spinevent_anima_start", 0, 0f);
	}

	/// <summary>
	/// Releases both locks before opening the gift popup. The two callbacks do the same refresh,
	/// and the second one also closes this spin popup.
	/// </summary>
	private void showPopup()
	{
		disableAction = false;
		Singleton<PopupManager>.instance.disableEscapeKey--;
		PopupGiftBox popupGiftBox = Singleton<PopupManager>.instance.Open<PopupGiftBox>();
		popupGiftBox.initGiftBoxPopup(result.resultCode, result.resultCount, delegate
		{
			setupEventReward(eventProc.eventProc);
			if (_timeCheckCoroutine != null)
			{
				StopCoroutine(_timeCheckCoroutine);
			}
			// Restarts the countdown from packetResTime with the new server cooldown and event
			// time.
			_timeCheckCoroutine = StartCoroutine(timeCheckCoroutine(packetResTime, eventProc.cooltime, eventProc.rmnTime, delegate
			{
				enableGoBtn(enable: true);
			}));
			refreshPanels(eventProc.cooltime, eventProc.rmnTime);
			refreshRightBtn(eventProc.eventProc.completeFlag, packetResTime, eventProc.cooltime);
		}, delegate
		{
			setupEventReward(eventProc.eventProc);
			if (_timeCheckCoroutine != null)
			{
				StopCoroutine(_timeCheckCoroutine);
			}
			_timeCheckCoroutine = StartCoroutine(timeCheckCoroutine(packetResTime, eventProc.cooltime, eventProc.rmnTime, delegate
			{
				enableGoBtn(enable: true);
			}));
			refreshPanels(eventProc.cooltime, eventProc.rmnTime);
			refreshRightBtn(eventProc.eventProc.completeFlag, packetResTime, eventProc.cooltime);
			Singleton<PopupManager>.instance.Close<PopupSpinEvent>(0f);
		});
	}

	/// <summary>
	/// Plain currencies map to "COM_" keys, timed hearts fill a minute or hour template, boosts and
	/// items map to "_NM" keys, and unknown types return null. Example: "HEART_2H" formats
	/// HEART_INFIN_H with 2.
	/// </summary>
	public static string getResultName(string type)
	{
		switch (type)
		{
		case "RUBY":
		case "COIN":
		case "HEART":
		case "TICKET_RG":
			return MasterData.instance.getString($"COM_{type}");
		case "HEART_30M":
			return string.Format(MasterData.instance.getString("HEART_INFIN_M"), 30);
		case "HEART_1H":
			return string.Format(MasterData.instance.getString("HEART_INFIN_H"), 1);
		case "HEART_2H":
			return string.Format(MasterData.instance.getString("HEART_INFIN_H"), 2);
		case "HEART_3H":
			return string.Format(MasterData.instance.getString("HEART_INFIN_H"), 3);
		case "HEART_6H":
			return string.Format(MasterData.instance.getString("HEART_INFIN_H"), 6);
		case "BS_ADDTURN":
		case "BS_CTBOMB":
		case "BS_DBLBLOCK":
		case "BS_SWAP":
		case "IT_CTPWR":
		case "IT_MINIHAM":
		case "IT_CHANGER":
		case "IT_SGLBLOCK":
		case "IT_CLBOMB":
			return MasterData.instance.getString($"{type}_NM");
		default:
			return null;
		}
	}

	/// <summary>
	/// results needs at least as many entries as roulette has.
	/// </summary>
	public void setupResult(List<Roulette> roulette)
	{
		for (int i = 0; i < roulette.Count; i++)
		{
			setupResult(results[i], roulette[i]);
		}
	}

	/// <summary>
	/// Each slot needs a "Present/Present (1)" child with a UISprite and a "Label" child with a
	/// UILabel; otherwise Find returns null and GetComponent throws.
	/// </summary>
	public void setupResult(Transform parent, Roulette data)
	{
		UISprite component = parent.Find("Present/Present (1)").GetComponent<UISprite>();
		component.spriteName = data.icon;
		UILabel component2 = parent.Find("Label").GetComponent<UILabel>();
		component2.text = $"x{data.resultCount}";
	}

	/// <summary>
	/// The reply refreshes the panels and the bar, shows an OK popup with the ticket name as its
	/// argument, and restarts the side button timer from now.
	/// </summary>
	public void onProcBtn()
	{
		if (!disableAction)
		{
			ToS_logineventreward toS_logineventreward = new ToS_logineventreward();
			Singleton<NetworkManager>.instance.sendPacket(toS_logineventreward, delegate(ToC_Base _res)
			{
				ToC_logineventreward tOC_logineventreward = _res as ToC_logineventreward;
				refreshPanels(tOC_logineventreward.cooltime, tOC_logineventreward.rmnTime);
				setupEventReward(tOC_logineventreward.eventProc);
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK);
				string str = MasterData.instance.getString("COM_TICKET_RG");
				popupSystem.SetSystemText("EVENT_LG_ALERT01", str, 1);
				refreshRightBtn(tOC_logineventreward.eventProc.completeFlag, GOHelper.GetUnixTimeAtNow(), tOC_logineventreward.cooltime);
			});
		}
	}

	/// <summary>
	/// Passes cooltime as the remaining time to the side button's roulette badge and timer.
	/// </summary>
	public void refreshRightBtn(int flag, long startTime, long remainTime)
	{
		EpisodeManager.uiRight.refreshRouletteBtnBadge(flag);
		EpisodeManager.uiRight.rouletteTimeCheck(startTime, remainTime);
	}
}
