/*
 * A single dialog component serves several popup kinds, each a child panel. Init resets the
 * closing flag and the listeners, shows the panel for the type and plays a sound; the Set* methods
 * then fill that panel's texts. Most Clicked_* handlers set b_Closing and close through
 * PopupManager, then raise their UnityEvent in the close callback, so a second click is ignored.
 * An auto-close also sets b_Closing, but only once its close completes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class PopupSystem : MonoBehaviour
{
	/// <summary>
	/// Serializable UnityEvent subclasses carrying the popup's GameObject, so listeners can be
	/// wired in the inspector.
	/// </summary>
	[Serializable]
	public class OnClickedOk : UnityEvent<GameObject>
	{
	}

	[Serializable]
	public class OnClickedClose : UnityEvent<GameObject>
	{
	}

	[Serializable]
	public class OnClickedMoveFriend : UnityEvent<GameObject>
	{
	}

	public GameObject obj_System;

	public GameObject obj_GachaReward;

	public GameObject obj_BuyIngame;

	public GameObject obj_BuyNoCash;

	public GameObject obj_Warning;

	public GameObject obj_CharacterBreak;

	public BTButton btn_SystemClose;

	public BTButton btn_SystemConfirm;

	public BTButton btn_SystemCancel;

	public BTButton btn_SystemOK;

	public BTLabel txt_SystemDesc;

	public BTLabel txt_OK;

	public BTLabel txt_Cancel;

	public BTLabel txt_Confirm;

	public BTLabel txt_BuyCashDesc;

	public UISprite img_BuyCashDesc;

	public BTButton btn_BuyCashOK;

	public BTButton btn_BuyCashShop;

	public BTButton btn_BuyCashFriend;

	public BTLabel txt_GachaDesc;

	public BTLabel txt_GachaCash;

	public UISprite img_GachaIcon;

	public UISprite img_GachaIconForChar;

	public BTLabel txt_WarningDesc;

	public BadgeEvent obj_CharacterBreakMax;

	public BTLabel txt_CharacterBreakPrevLv;

	public BTLabel txt_CharacterBreakNextLv;

	public BTLabel txt_CharacterBreakCost;

	public OnClickedOk onClickedOk;

	public OnClickedClose onClickedClose;

	public OnClickedMoveFriend onClickedMoveFriend;

	/// <summary>
	/// Written by Init and read by PlaySound.
	/// </summary>
	public SYSTEMPOPUP_TYPE type;

	/// <summary>
	/// One-shot: PlaySound resets it to AT_NONE, so it must be set before each Init.
	/// </summary>
	public ATTACH_TYPE soundType;

	private bool b_Closing;

	/// <summary>
	/// Listeners are reset before the type is applied, and the sound plays last so it reads the new
	/// type. With auto-close, b_Closing becomes true only when that close completes, so the buttons
	/// still respond during the delay.
	/// </summary>
	public void Init(SYSTEMPOPUP_TYPE _type = SYSTEMPOPUP_TYPE.SYSTEM_OK, bool b_AutoClose = false, float _AutoCloseTime = 3f, Action _closeCallBack = null, Action<GameObject> _okCallBack = null)
	{
		if (!AssetBundleData.instance.isLoaded)
		{
			SetQualitySelectType.forceLowQuality(base.transform);
		}
		b_Closing = false;
		if (b_AutoClose)
		{
			Singleton<PopupManager>.instance.Close(base.transform.gameObject, _AutoCloseTime, delegate
			{
				b_Closing = true;
			});
		}
		// Clearing keeps callbacks from an earlier Init from firing again.
		onClickedOk.RemoveAllListeners();
		if (_okCallBack != null)
		{
			onClickedOk.AddListener(delegate(GameObject obj)
			{
				_okCallBack(obj);
			});
		}
		onClickedClose.RemoveAllListeners();
		if (_closeCallBack != null)
		{
			onClickedClose.AddListener(delegate
			{
				_closeCallBack();
			});
		}
		type = _type;
		SetPopupStyle(type);
		PlaySound();
	}

	/// <summary>
	/// Hides all six panels, then enables one. A type with no case leaves all of them hidden.
	/// EQUIP_CHARACTER shares the SYSTEM_OK layout, and SERVER_MAINTAINANCE reuses the
	/// confirm/cancel buttons with other label keys.
	/// </summary>
	private void SetPopupStyle(SYSTEMPOPUP_TYPE _type)
	{
		obj_System.SetActive(value: false);
		obj_GachaReward.SetActive(value: false);
		obj_BuyIngame.SetActive(value: false);
		obj_BuyNoCash.SetActive(value: false);
		obj_Warning.SetActive(value: false);
		obj_CharacterBreak.SetActive(value: false);
		switch (_type)
		{
		case SYSTEMPOPUP_TYPE.SYSTEM_OK:
		case SYSTEMPOPUP_TYPE.EQUIP_CHARACTER:
			obj_System.SetActive(value: true);
			btn_SystemCancel.gameObject.SetActive(value: false);
			btn_SystemClose.gameObject.SetActive(value: false);
			btn_SystemConfirm.gameObject.SetActive(value: false);
			btn_SystemOK.gameObject.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE:
			obj_System.SetActive(value: true);
			btn_SystemCancel.gameObject.SetActive(value: false);
			btn_SystemClose.gameObject.SetActive(value: true);
			btn_SystemConfirm.gameObject.SetActive(value: false);
			btn_SystemOK.gameObject.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.SYSTEM_CONFIRM_CANCEL:
		case SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE:
			obj_System.SetActive(value: true);
			btn_SystemCancel.gameObject.SetActive(value: true);
			btn_SystemClose.gameObject.SetActive(value: false);
			btn_SystemConfirm.gameObject.SetActive(value: true);
			btn_SystemOK.gameObject.SetActive(value: false);
			if (_type == SYSTEMPOPUP_TYPE.SYSTEM_CONFIRM_CANCEL)
			{
				if (txt_Confirm != null)
				{
					// With usingStrTable set, the text is treated as a string-table key and not as
					// literal text.
					txt_Confirm.usingStrTable = true;
					txt_Confirm.text = "COM_OK";
				}
				if (txt_Cancel != null)
				{
					txt_Cancel.usingStrTable = true;
					txt_Cancel.text = "COM_NO";
				}
			}
			else if (_type == SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE)
			{
				if (txt_Confirm != null)
				{
					txt_Confirm.usingStrTable = true;
					txt_Confirm.text = "INCHECKING_CLOSE";
				}
				if (txt_Cancel != null)
				{
					txt_Cancel.usingStrTable = true;
					txt_Cancel.text = "INCHECKING_GONOTICE";
				}
			}
			break;
		case SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN:
			obj_GachaReward.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.INGAME_BUY_ITEM:
			obj_BuyIngame.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.INGAME_BUY_CASH:
			obj_BuyNoCash.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.WARNING:
			obj_Warning.SetActive(value: true);
			break;
		case SYSTEMPOPUP_TYPE.CHARACTERBREAK:
			obj_CharacterBreak.SetActive(value: true);
			break;
		}
	}

	/// <summary>
	/// Shows literal text and forces the OK label to "OK". Called with no extra arguments, params
	/// gives an empty array and not null, so the Format branch runs; only an explicit null reaches
	/// the plain-text branch.
	/// </summary>
	public void IgnoreSetSystemText(string _desc, params object[] _arg)
	{
		txt_SystemDesc.usingStrTable = false;
		txt_OK.usingStrTable = false;
		txt_OK.text = "OK";
		if (_arg != null)
		{
			txt_SystemDesc.Format(_desc, _arg);
		}
		else
		{
			txt_SystemDesc.text = _desc;
		}
	}

	/// <summary>
	/// Like IgnoreSetSystemText, but the description and the OK label are string-table keys. The OK
	/// label's text itself is left unchanged.
	/// </summary>
	public void SetSystemText(string _desc, params object[] _arg)
	{
		txt_SystemDesc.usingStrTable = true;
		txt_OK.usingStrTable = true;
		if (_arg != null)
		{
			txt_SystemDesc.Format(_desc, _arg);
		}
		else
		{
			txt_SystemDesc.text = _desc;
		}
	}

	public void SetBuyCash(string _type, Action<GameObject> _moveFriendCallBack = null)
	{
		// Only the move-friend listeners are cleared here; close listeners set in Init are kept
		// across calls.
		onClickedMoveFriend.RemoveAllListeners();
		if (_moveFriendCallBack != null)
		{
			onClickedMoveFriend.AddListener(delegate
			{
				_moveFriendCallBack(base.gameObject);
			});
		}
		// RUBY shows only OK and HEART shows the shop and friend buttons. Any other string falls
		// through to the coin layout.
		if (_type.Equals("RUBY"))
		{
			txt_BuyCashDesc.text = "POP_RBREQ_STR_01";
			img_BuyCashDesc.spriteName = "not_enough_ruby";
			btn_BuyCashOK.gameObject.SetActive(value: true);
			btn_BuyCashShop.gameObject.SetActive(value: false);
			btn_BuyCashFriend.gameObject.SetActive(value: false);
		}
		else if (_type.Equals("HEART"))
		{
			txt_BuyCashDesc.text = "POP_HTREQ_STR_01";
			img_BuyCashDesc.spriteName = "not_enough_heart";
			btn_BuyCashOK.gameObject.SetActive(value: false);
			btn_BuyCashShop.gameObject.SetActive(value: true);
			btn_BuyCashFriend.gameObject.SetActive(value: true);
		}
		else
		{
			txt_BuyCashDesc.text = "POP_COREQ_STR_01";
			img_BuyCashDesc.spriteName = "not_enough_coin";
			btn_BuyCashOK.gameObject.SetActive(value: true);
			btn_BuyCashShop.gameObject.SetActive(value: false);
			btn_BuyCashFriend.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// An empty _commentParam gives plain text. The icon comes from the type for currencies, from
	/// the code for ITEM, BOOST and TICKET, and from the character icon for CHAR. Any other type
	/// leaves the previous sprite visible.
	/// </summary>
	public void SetGachaReward(string _comment, string _commentParam, string _rewardType, string _rewardCode, int _rewardCnt, bool usingStrTable = true)
	{
		txt_GachaDesc.usingStrTable = usingStrTable;
		if (_commentParam.Length > 0)
		{
			txt_GachaDesc.Format(_comment, _commentParam);
		}
		else
		{
			txt_GachaDesc.text = _comment;
		}
		txt_GachaCash.text = "x" + _rewardCnt;
		img_GachaIcon.gameObject.SetActive(value: true);
		img_GachaIconForChar.gameObject.SetActive(value: false);
		if (_rewardType.Equals("COIN") || _rewardType.Equals("RUBY") || _rewardType.Equals("HEART") || _rewardType.Equals("HEART_FREE"))
		{
			GOHelper.SetIcon(img_GachaIcon, _rewardType);
		}
		else if (_rewardType.Equals("ITEM") || _rewardType.Equals("BOOST"))
		{
			GOHelper.SetIcon(img_GachaIcon, _rewardCode);
		}
		else if (_rewardType.Equals("TICKET"))
		{
			GOHelper.SetIcon(img_GachaIcon, _rewardCode);
		}
		else if (_rewardType.Equals("CHAR"))
		{
			img_GachaIcon.gameObject.SetActive(value: false);
			img_GachaIconForChar.gameObject.SetActive(value: true);
			GOHelper.SetCharacterIcon(img_GachaIconForChar, _rewardCode);
		}
	}

	public void SetWarning(string desc)
	{
		txt_WarningDesc.text = desc;
	}

	/// <summary>
	/// A null character closes the popup at once. Otherwise it shows the max level at the current
	/// break count, then at the next one, and the cost of the next break.
	/// </summary>
	public void SetCharacterBreak(CharacterData data)
	{
		if (data == null)
		{
			Clicked_Close();
			return;
		}
		obj_CharacterBreakMax.Set_Badge(GoodsBadgeType.MAX);
		txt_CharacterBreakPrevLv.Format("COM_LV", MasterData.instance.getMaxLv(data.tierNo, data.breakCount));
		txt_CharacterBreakNextLv.text = MasterData.instance.getMaxLv(data.tierNo, data.breakCount + 1).ToString();
		txt_CharacterBreakCost.text = StringHelper.toMonetaryString(MasterData.instance.GetCharGradeData(data.tierNo).GetBreakCost(data.breakCount + 1));
	}

	/// <summary>
	/// soundType only matters for the three plain system types, but it is reset whatever the type.
	/// </summary>
	public void PlaySound()
	{
		switch (type)
		{
		case SYSTEMPOPUP_TYPE.SYSTEM_OK:
		case SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE:
		case SYSTEMPOPUP_TYPE.SYSTEM_CONFIRM_CANCEL:
			if (soundType == ATTACH_TYPE.AT_NONE)
			{
				Singleton<SoundManager>.instance.PlaySound("popup_notice");
			}
			else if (soundType == ATTACH_TYPE.AT_RUBY)
			{
				Singleton<SoundManager>.instance.PlaySound("ruby_add");
			}
			else if (soundType == ATTACH_TYPE.AT_COIN)
			{
				Singleton<SoundManager>.instance.PlaySound("coin_add");
			}
			else if (soundType == ATTACH_TYPE.AT_CHARACTER)
			{
				Singleton<SoundManager>.instance.PlaySound("popup_equip");
			}
			else
			{
				Singleton<SoundManager>.instance.PlaySound("item_add");
			}
			break;
		case SYSTEMPOPUP_TYPE.EQUIP_CHARACTER:
			Singleton<SoundManager>.instance.PlaySound("popup_equip");
			break;
		case SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN:
			Singleton<SoundManager>.instance.PlaySound("popup_notice");
			break;
		default:
			Singleton<SoundManager>.instance.PlaySound("popup_notice");
			break;
		}
		soundType = ATTACH_TYPE.AT_NONE;
	}

	/// <summary>
	/// onClickedOk fires only after the 0.3 s close has finished.
	/// </summary>
	public void Clicked_Ok()
	{
		if (!b_Closing)
		{
			b_Closing = true;
			Singleton<PopupManager>.instance.Close(base.transform.gameObject, 0.3f, delegate
			{
				if (onClickedOk != null)
				{
					onClickedOk.Invoke(base.gameObject);
				}
			});
		}
	}

	/// <summary>
	/// Closes with no delay and sets showFriendPopup before raising the move-friend event.
	/// </summary>
	public void Clicked_Friend()
	{
		if (!b_Closing)
		{
			b_Closing = true;
			Singleton<PopupManager>.instance.Close(base.transform.gameObject, 0f, delegate
			{
				Singleton<UIManager>.instance.showFriendPopup = true;
				if (onClickedMoveFriend != null)
				{
					onClickedMoveFriend.Invoke(base.gameObject);
				}
			});
		}
	}

	/// <summary>
	/// Has no b_Closing guard; it opens the gacha popup in idle state after closing.
	/// </summary>
	public void Clicked_Gacha()
	{
		Singleton<PopupManager>.instance.Close(base.gameObject, 0.3f, delegate
		{
			PopupGacha popupGacha = Singleton<PopupManager>.instance.Open<PopupGacha>();
			popupGacha.SetGachaInfo(null);
			popupGacha.SetAnimationType(GachaAnimationType.IDLE);
		});
	}

	public void Clicked_Close()
	{
		if (!b_Closing)
		{
			b_Closing = true;
			Singleton<PopupManager>.instance.Close(base.gameObject, 0.3f, delegate
			{
				if (onClickedClose != null)
				{
					onClickedClose.Invoke(base.gameObject);
				}
			});
		}
	}
}
