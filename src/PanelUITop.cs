/*
 * Keeps a top bar of coin, ruby and heart counts in step with GlobalDataManager.UserData, and
 * counts down the heart timer once a second. SetTopUI is the entry point. It stops any countdown,
 * rewrites the labels, swaps the normal and unlimited heart icons, restarts CorCoolTime while the
 * object is active and refreshes the event badges. CorCoolTime calls SetTopUI again when its timer
 * ends, so each refresh replaces the last countdown. Clicking a currency raises the panel depth
 * before a goods popup opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelUITop : MonoBehaviour
{
	public BTLabel txt_Heart;
	public BTLabel txt_HeartCoolTime;
	public BTLabel txt_Coin;
	public BTLabel txt_Ruby;
	public BTLabel txt_Screen;
	public BTLabel txt_UserID;
	public GameObject obj_Coin;
	public GameObject obj_Ruby;
	public GameObject obj_Heart;
	public GameObject obj_HeartNormal;
	public GameObject obj_HeartInfinity;
	public BadgeEvent obj_BadgeHeart;
	public BadgeEvent obj_BadgeRuby;
	public BadgeEvent obj_BadgeCoin;
	public GameObject obj_PosHeart;
	public GameObject obj_PosRuby;
	public GameObject obj_PosCoin;
	public FlyingIcon obj_FlyingIcon;
	public PanelTopType type;

	private UIPanel panel;

	private int minute;

	private int second;

	/// <summary>
	/// Heart count at which refilling stops; at or above it CorCoolTime shows HEART_MAX instead of
	/// a timer.
	/// </summary>
	private int maxHeartCount = 5;

	/// <summary>
	/// Seconds of cool time given to each heart that starts refilling.
	/// </summary>
	private int resetTime = 1800;
	private void Awake()
	{
		panel = transform.GetComponent<UIPanel>();
		obj_BadgeCoin.Set_Badge(GoodsBadgeType.EVENT, true, false, string.Empty);
		obj_BadgeCoin.Set_Position(new Vector3(47f, -51f, 0f));
		obj_BadgeCoin.Set_Depth(-4);
		obj_BadgeRuby.Set_Badge(GoodsBadgeType.EVENT, true, false, string.Empty);
		obj_BadgeRuby.Set_Position(new Vector3(5f, -51f, 0f));
		obj_BadgeRuby.Set_Depth(-4);
		obj_BadgeHeart.Set_Badge(GoodsBadgeType.EVENT, true, false, string.Empty);
		obj_BadgeHeart.Set_Position(new Vector3(32f, -51f, 0f));
		obj_BadgeHeart.Set_Depth(-4);
	}

	private IEnumerator CorCoolTime()
	{
		// Remaining seconds are the stored time minus the seconds since packetUpdTime, e.g. a
		// stored 600 updated 100 seconds ago leaves 500; the loops recompute this each tick so the
		// label follows the clock.
		int rmnInfHeartTime = GlobalDataManager.UserData.userinfHeartTime - (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
		int rmnNormalHeartTime = GlobalDataManager.UserData.userHeartCoolTime - (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
		// Unlimited time takes priority; when it runs out the bar is refreshed through SetTopUI.
		if (rmnInfHeartTime > 0)
		{
			while (rmnInfHeartTime > 0)
			{
				rmnInfHeartTime = GlobalDataManager.UserData.userinfHeartTime - (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
				txt_HeartCoolTime.usingStrTable = false;
				// The label shows the value from before the one-second wait, so the loop ends one
				// tick after it has shown zero or less.
				txt_HeartCoolTime.text = GOHelper.GetTimeString(rmnInfHeartTime, true);
				yield return new WaitForSeconds(1f);
			}
			SetTopUI();
			yield break;
		}
		else if (GlobalDataManager.UserData.userHeart < maxHeartCount)
		{
			if (rmnNormalHeartTime > resetTime)
			{
				rmnNormalHeartTime = resetTime;
			}
			while (rmnNormalHeartTime > 0)
			{
				rmnNormalHeartTime = GlobalDataManager.UserData.userHeartCoolTime - (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
				txt_HeartCoolTime.usingStrTable = false;
				txt_HeartCoolTime.text = GOHelper.GetTimeString(rmnNormalHeartTime, true);
				yield return new WaitForSeconds(1f);
			}
			// Only one heart is added per finished countdown; the run of CorCoolTime started again
			// by SetTopUI counts the next one.
			GlobalDataManager.UserData.userHeart++;
			if (GlobalDataManager.UserData.userHeart < maxHeartCount)
			{
				// Stores resetTime plus the seconds already elapsed since packetUpdTime, so the
				// next subtraction yields exactly resetTime: with 2000 elapsed, the stored 3800
				// gives 3800 - 2000 = 1800.
				GlobalDataManager.UserData.userHeartCoolTime = resetTime + (int)(GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime);
			}
			else
			{
				GlobalDataManager.UserData.userHeartCoolTime = 0;
			}
			SetTopUI();
			yield break;
		}
		else
		{
			// At full hearts the label gets the HEART_MAX key with usingStrTable on, while the
			// countdown branches switch it off to show the formatted time.
			txt_HeartCoolTime.usingStrTable = true;
			txt_HeartCoolTime.text = "HEART_MAX";
		}
		yield return null;
	}

	private void Start()
	{
		txt_Screen.text = string.Format("Width = {0} , Height = {1}", Screen.width, Screen.height);
		// Offsets the flying icon by the negative of this panel's local y, e.g. a panel at y 300
		// puts the icon at -300, cancelling the panel's vertical offset in an unscaled hierarchy.
		obj_FlyingIcon.transform.localPosition = new Vector3(0f, 0f - base.transform.localPosition.y, 0f);
	}

	public void SetTopUI()
	{
		// Stops every countdown, also one that a countdown due at once started from inside the
		// StartCoroutine below.
		StopAllCoroutines();
		// Totals past a cap show fixed strings: 100,000,000 coins shows "+99,999,999", and rubies
		// over 99,999 and hearts over 99 are capped the same way.
		if (GlobalDataManager.UserData.userCoin > 99999999)
		{
			txt_Coin.text = "+99,999,999";
		}
		else
		{
			txt_Coin.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userCoin);
		}
		if (GlobalDataManager.UserData.userRuby > 99999)
		{
			txt_Ruby.text = "+99,999";
		}
		else
		{
			txt_Ruby.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userRuby);
		}
		if (GlobalDataManager.UserData.userHeart > 99)
		{
			txt_Heart.text = "99+";
		}
		else
		{
			txt_Heart.text = StringHelper.toMonetaryString(GlobalDataManager.UserData.userHeart);
		}
		if (GlobalDataManager.UserData.userinfHeartTime > 0)
		{
			obj_HeartInfinity.SetActive(true);
			obj_HeartNormal.SetActive(false);
		}
		else
		{
			obj_HeartInfinity.SetActive(false);
			obj_HeartNormal.SetActive(true);
		}
		// StartCoroutine cannot run on an inactive GameObject, so the countdown restarts only
		// while the bar is active.
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(CorCoolTime());
		}
		SetBadge();
	}

	public void SetBadge()
	{
		obj_BadgeHeart.gameObject.SetActive(false);
		// The loop reads UIManager.list_GoodsData right after this call, so each check relies on
		// the call having refilled that list for the named kind; the badge turns on at the first
		// item with both purchase and event_reward set.
		MasterData.instance.GetListSellData("HEART");
		for (int i = 0; i < Singleton<UIManager>.instance.list_GoodsData.Count; i++)
		{
			SellData sellData = Singleton<UIManager>.instance.list_GoodsData[i];
			if (sellData.purchase && sellData.event_reward)
			{
				obj_BadgeHeart.gameObject.SetActive(true);
				break;
			}
		}
		obj_BadgeRuby.gameObject.SetActive(false);
		MasterData.instance.GetListSellData("RUBY");
		for (int i = 0; i < Singleton<UIManager>.instance.list_GoodsData.Count; i++)
		{
			SellData sellData2 = Singleton<UIManager>.instance.list_GoodsData[i];
			if (sellData2.purchase && sellData2.event_reward)
			{
				obj_BadgeRuby.gameObject.SetActive(true);
				break;
			}
		}
		obj_BadgeCoin.gameObject.SetActive(false);
		MasterData.instance.GetListSellData("COIN");
		for (int i = 0; i < Singleton<UIManager>.instance.list_GoodsData.Count; i++)
		{
			SellData sellData3 = Singleton<UIManager>.instance.list_GoodsData[i];
			if (sellData3.purchase && sellData3.event_reward)
			{
				obj_BadgeCoin.gameObject.SetActive(true);
				break;
			}
		}
	}

	public void SetPanelDepth(int depth)
	{
		panel.depth = depth;
		panel.sortingOrder = depth;
	}

	public void showHeart(bool show)
	{
		obj_Heart.SetActive(show);
	}

	public void showCoin(bool show)
	{
		obj_Coin.SetActive(show);
	}

	public void showRuby(bool show)
	{
		obj_Ruby.SetActive(show);
	}

	public void setPanelTopType(PanelTopType _type)
	{
		type = _type;
		// Only NORMAL and GACHA change the layout; any other value is just stored for the coin and
		// ruby close callbacks to read.
		switch (type)
		{
		case PanelTopType.NORMAL:
			obj_Heart.SetActive(true);
			obj_Ruby.SetActive(true);
			obj_Coin.SetActive(true);
			obj_Heart.transform.localPosition = new Vector3(-184f, -48f, 0f);
			obj_Ruby.transform.localPosition = new Vector3(20f, -48f, 0f);
			obj_Coin.transform.localPosition = new Vector3(220f, -48f, 0f);
			break;
		case PanelTopType.GACHA:
			obj_Heart.SetActive(false);
			obj_Ruby.SetActive(true);
			obj_Coin.SetActive(true);
			obj_Ruby.transform.localPosition = new Vector3(-155f, -48f, 0f);
			obj_Coin.transform.localPosition = new Vector3(50f, -48f, 0f);
			break;
		}
	}

	public void ShowFlyingIcon(string type, Vector3 _startWorldPos, Action _endCallBack = null)
	{
		Vector3 vector = Vector3.zero;
		// The target is the world position of the matching anchor; HEART_FREE flies to the heart
		// anchor, and an unmatched type keeps Vector3.zero, the world origin.
		switch (type)
		{
		case "RUBY":
			vector = obj_PosRuby.transform.position;
			break;
		case "HEART":
		case "HEART_FREE":
			vector = obj_PosHeart.transform.position;
			break;
		case "COIN":
			vector = obj_PosCoin.transform.position;
			break;
		}
		obj_FlyingIcon.ShowIcon(type, _startWorldPos, vector, _endCallBack);
	}

	public void Clicked_Heart()
	{
		// Raises the bar to 10100 before the popup opens; the heart popup's callback is empty, so
		// the depth stays at 10100 after it.
		SetPanelDepth(10100);
		MasterData.instance.GetListSellData("HEART");
		PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
		popupGoods.Init(GoodsTableType.HEART, delegate
		{
		});
	}

	public void Clicked_Coin()
	{
		SetPanelDepth(10100);
		MasterData.instance.GetListSellData("COIN");
		PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
		popupGoods.Init(GoodsTableType.COIN, delegate
		{
			// On close a GACHA bar stays at 10100 and every other type drops back to 5001.
			if (type == PanelTopType.GACHA)
			{
				SetPanelDepth(10100);
			}
			else
			{
				SetPanelDepth(5001);
			}
		});
	}

	public void Clicked_Ruby()
	{
		SetPanelDepth(10100);
		MasterData.instance.GetListSellData("RUBY");
		PopupGoods popupGoods = Singleton<PopupManager>.instance.Open<PopupGoods>();
		popupGoods.Init(GoodsTableType.RUBY, delegate
		{
			if (type == PanelTopType.GACHA)
			{
				SetPanelDepth(10100);
			}
			else
			{
				SetPanelDepth(5001);
			}
		});
	}
}
