/*
 * Renders one row of the mailbox list and lets the user claim it. Set_Mail stores the mail record
 * and its list position, works out the seconds left, and picks one of two layouts: a friend
 * heart-request layout with a message and profile thumbnail, or a gift layout with a description,
 * attachment icon and amount text. Clicked_Accept checks local limits for the attachment kind and
 * stops with a popup when one fails; otherwise it calls RequestAcceptMail. RequestAcceptMail sends
 * the claim, reports what arrived, updates UIManager's shared gift list and the mailbox badge, and
 * finally passes index to the callback registered through Set_AcceptCallback. The two static heart
 * helpers map free-heart attachment codes to a display name and a duration in seconds.
 */
using UnityEngine;

public class GiftBoxItem : MonoBehaviour {

	public GameObject obj_GiftBox;

	public GameObject obj_MessageBox;

	public GameObject obj_Heart;						//	하트 개수
	
	public GameObject obj_Ruby;							//	루비 개수
	
	public GameObject obj_Coin;							//	코인 개수

	public UISprite img_Item;							//	첨부 아이템

	public UISprite img_Cha;							//	첨부 캐릭터

	public BTLabel txt_Desc;							//	선물 메시지

	public BTLabel txt_Amount;							//	첨부 개수
	
	public BTLabel txt_RemainTime;						//	남은 시간

	public BTLabel txt_Btn;								//	수령 버튼 택스트

	public UISprite img_Guest;							//	게스트 썸네일

	public UI2DSprite img_FBThumbnail;					//	FB 썸네일

	public BTLabel txt_Message;							//	친구 요청 메시지

	public BTLabel txt_Time;							//	친구 요청 남은 시간

	/// <summary>
	/// Used as a position in UIManager.instance.list_GiftData when the remaining count is written
	/// back after a claim, and passed as-is to the accept callback.
	/// </summary>
	public int index;									//	순서

	[HideInInspector]
	public MailBoxData mailData = new MailBoxData();	//	우편물함 데이터

	/// <summary>
	/// Fixed when Set_Mail runs; SetRemainTime only formats this value, and nothing in this class
	/// decrements it.
	/// </summary>
	public int remainTime;								//	남은 시간(초)
	
	/// <summary>
	/// Called with index at the very end of a claim response; a null value is skipped.
	/// </summary>
	private System.Action<int> acceptCallBack;          //  수령 콜백



	///--------------------------------------------------------------///
	///		CONTINUE
	///--------------------------------------------------------------///
	///
	
	//
	// NOTICE : 수령 콜백 등록
	//
	public void Set_AcceptCallback(System.Action<int> _acceptCallBack = null) {
		// Calling with no argument clears any earlier callback, because the parameter defaults to
		// null.
		acceptCallBack = _acceptCallBack;
	}
	
	//
	// NOTICE : 우편 데이터
	//
	public void Set_Mail(MailBoxData _data, int _index) {
		mailData = _data;
		
		index = _index;

		// Server-sent remaining time minus the seconds elapsed since updTime, floored at 0.
		// Example: rmnTime 3600, updTime 1000 and now 1600 give 3600 - 600 = 3000; at now 5000 the
		// result would be -400, which is clamped to 0.
		remainTime = Mathf.Max(mailData.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - mailData.updTime), 0);
		
		// Friend heart requests get the message layout and never show an attachment icon or
		// amount; every other mail type gets the gift layout.
		if (_data.mailType.Equals((int)MAIL_TYPE.MT_FREIND_REQUEST_HEART)) {
			obj_GiftBox.SetActive(false);
			
			obj_MessageBox.SetActive(true);
			
			// The requester's name is cut by limitStringCount with a limit of 8 before it is put
			// into the localized format.
			txt_Message.Format("MT_FRIEND_REQUESTHEART", StringHelper.limitStringCount(mailData.userName, 8));
			
			SetThumbnail();
		} else {
			obj_GiftBox.SetActive(true);
			
			obj_MessageBox.SetActive(false);
			
			// Best-message mails have their free text cut the same way; every other type passes
			// the message through unchanged.
			if (_data.mailType.Equals((int)MAIL_TYPE.MT_BEST_MESSAGE)) {
				SetDesc(mailData.messageKey, StringHelper.limitStringCount(mailData.message, 8));
			} else {
				SetDesc(mailData.messageKey, mailData.message);
			}
			
			// Both SetIcon and SetAmount read the attachment type from mailData, so mailData must
			// be assigned before these calls.
			SetIcon(mailData.attachType, mailData.attachCode);
			
			SetAmount();
		}
	}
	
	//
	// NOTICE : 포지션 지정
	//
	public void Set_Position(Vector3 _pos) {
		gameObject.transform.localPosition = _pos;
	}





	//
	// NOTICE : 남은 시간 갱신
	//
	public void SetRemainTime() {
		// The target label depends on the mail type, matching the layout that Set_Mail turned on.
		if (mailData.mailType.Equals((int)MAIL_TYPE.MT_FREIND_REQUEST_HEART)) {
			txt_Time.text = GOHelper.GetTimeString(remainTime);
		} else {
			txt_RemainTime.text = GOHelper.GetTimeString(remainTime);
		}
	}
	
	//
	// NOTICE : 선물 메시지
	//
	private void SetDesc(string _messageKey, string _messageParam) {
		// An empty parameter shows the key itself as plain text; otherwise the key is used as a
		// localized format with the parameter. The parameter must not be null, because its Length
		// is read.
		if (_messageParam.Length == 0) {
			txt_Desc.text = _messageKey;
		} else {
			txt_Desc.Format(_messageKey, _messageParam);
		}
	}

	//
	// NOTICE : 첨부 개수
	//
	private void SetAmount() {
		// Attachment types with no case here, such as AT_NONE, leave the amount label empty.
		string amount = string.Empty;

		switch ((ATTACH_TYPE)mailData.attachType)
		{
		case ATTACH_TYPE.AT_RUBY:
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_HEART:
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_31"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_COIN:
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_TICKET_RG:
			// Tickets and items share the generic product format of a name and a count. Ticket
			// names come from fixed keys, and item names come from attachCode followed by _NM.
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString("COM_TICKET_RG") ,mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_TICKET_CG:
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString("COM_TICKET_CG") ,mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_ITEM:
			amount = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString(mailData.attachCode + "_NM"), mailData.attachCount);
			break;
		case ATTACH_TYPE.AT_CHARACTER:
			
			// A character shows only its localized name, with no count; if the code is not found,
			// the label stays empty.
			CharInfoData chr = MasterData.instance.GetCharInfoData(mailData.attachCode);
			
			if (chr != null) {
				amount = MasterData.instance.getString(chr.charcode);
			}
			break;
		case ATTACH_TYPE.AT_HEART_FREE:
			// Free hearts show a duration text from Get_HeartInfName instead of a count.
			amount = GiftBoxItem.Get_HeartInfName(mailData.attachCode);
			break;
		}
		
		txt_Amount.text = amount;
	}

	//
	// NOTICE : 첨부 아이콘
	//
	private void SetIcon(int _attachType, string _attachCode) {
		// All five icon holders are hidden first so that an icon from an earlier Set_Mail call on
		// this row is cleared. The switch then turns on at most one of them.
		obj_Coin.SetActive(false);
		
		obj_Heart.SetActive(false);
		
		obj_Ruby.SetActive(false);
		
		img_Cha.gameObject.SetActive(false);
		
		img_Item.gameObject.SetActive(false);
		
		switch((ATTACH_TYPE)_attachType)
		{
		case ATTACH_TYPE.AT_NONE:		break;
		case ATTACH_TYPE.AT_RUBY:
			obj_Ruby.SetActive(true);
			break;
		case ATTACH_TYPE.AT_HEART:
			obj_Heart.SetActive(true);
			break;
		case ATTACH_TYPE.AT_COIN:
			obj_Coin.SetActive(true);
			break;
		case ATTACH_TYPE.AT_TICKET_RG:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, "TICKET_RG"); 
			break;
		case ATTACH_TYPE.AT_TICKET_CG:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, "TICKET_CG"); 
			break;
		case ATTACH_TYPE.AT_ITEM:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, _attachCode);
			break;
		case ATTACH_TYPE.AT_CHARACTER:
			img_Cha.gameObject.SetActive(true);
			GOHelper.SetCharacterIcon(img_Cha, _attachCode);
			break;
		case ATTACH_TYPE.AT_HEART_FREE:
			img_Item.gameObject.SetActive(true);
			GOHelper.SetIcon(img_Item, _attachCode);
			break;

		}
		
	}

	public static string Get_HeartInfName(string _attachCode) {
		// The 30-minute code uses the minutes key and passes 30; each other known code passes its
		// hour count to the hours key. An unknown code keeps the hours key and passes 0. Example:
		// HEART_2H formats HEART_INFIN_H with 2.
		string name = "HEART_INFIN_H";
		int hour = 0;
		switch (_attachCode) {
		case "HEART_30M":
			hour = 30;
			name = "HEART_INFIN_M";
			break;
		case "HEART_1H":
			hour = 1;
			break;
		case "HEART_2H":
			hour = 2;
			break;
		case "HEART_3H":
			hour = 3;
			break;
		case "HEART_6H":
			hour = 6;
			break;
		}

		return string.Format(MasterData.instance.getString(name), hour);
	}
	/// <summary>
	/// Returns the duration in seconds for the same codes as Get_HeartInfName. For example,
	/// HEART_3H gives 3*60*60 = 10800. Unknown codes give 0.
	/// </summary>
	public static int Get_HeartInfTime(string _attachCode) {
		switch (_attachCode) {
		case "HEART_30M":
			return 30 * 60;
		case "HEART_1H":
			return 60 * 60;
		case "HEART_2H":
			return 2 * 60 * 60;
		case "HEART_3H":
			return 3 * 60 * 60;
		case "HEART_6H":
			return 6 * 60 * 60;
		default:
			return 0;
		}
	}
	
	/// <summary>
	/// A non-empty snsId shows img_FBThumbnail filled with the profile sprite; otherwise only
	/// img_Guest is shown. snsId must not be null, because its Length is read.
	/// </summary>
	public void SetThumbnail() {
		// 3. FB
		if (mailData.snsId.Length > 0) {
			
			img_FBThumbnail.gameObject.SetActive(true);
			
			img_Guest.gameObject.SetActive(false);
		
			// GetProfile's callback may fire after this row is destroyed or shows another mail, so
			// it checks the sprite for null and the picture's id. The return value is assigned
			// straight away as well.
			Sprite profile = UIManager.instance.GetProfile(mailData.snsId, (sprite) =>
			{
				if (null != img_FBThumbnail && sprite.name == mailData.snsId)
				{
					img_FBThumbnail.sprite2D = sprite;
				}
			});		
			
			img_FBThumbnail.sprite2D = profile;
		}
		// 4. Guest
		else {
			img_FBThumbnail.gameObject.SetActive(false);
			
			img_Guest.gameObject.SetActive(true);
		}
	}
	
	//
	// NOTICE : 우편물 수령(하트요청 수락)
	//
	public void Clicked_Accept() {
		// bcontinue records whether the local checks passed. Branches that open a confirm popup
		// leave it false and claim from the popup's OK handler instead, so the request is never
		// sent twice.
		bool bcontinue = false;
		if (mailData.mailType == (int)MAIL_TYPE.MT_FREIND_REQUEST_HEART) {
			PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
			// The claim is sent only if the user confirms this popup.
			system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (GameObject obj) =>
			{
				this.RequestAcceptMail();
			});
			system.SetSystemText("POP_FRIEND_SEND");
		} else if (mailData.attachType == (int)ATTACH_TYPE.AT_HEART) {
			// Seconds since the user data packet was stamped. Subtracting this from
			// userinfHeartTime gives what is left of the unlimited-heart period, and any time left
			// blocks the heart mail.
			long unixTime = GOHelper.GetUnixTimeAtNow() - GlobalDataManager.UserData.packetUpdTime;
			if (GlobalDataManager.UserData.userinfHeartTime - unixTime > 0) {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, null);
				system.SetSystemText("POP_ACCEPT_STR_12");
				return;
			}
			// The heart mail is also refused when the user already holds 5 or more hearts.
			if(GlobalDataManager.UserData.userHeart >= 5)
			{
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, null);
				system.SetSystemText("POP_ACCEPT_STR_13");
				return;
			}
			bcontinue = true;
		} else if (mailData.attachType == (int)ATTACH_TYPE.AT_HEART_FREE) {
			// checkAddUserInfHeartTime decides whether this free-heart duration can be added. If
			// it can, the user confirms against the localized duration name; if not, a notice
			// opens and nothing is sent.
			if (GlobalDataManager.UserData.checkAddUserInfHeartTime(mailData.attachCode)) {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (GameObject obj) =>
				{
					this.RequestAcceptMail();
				});
				system.SetSystemText("POP_ACCEPT_STR_15", GiftBoxItem.Get_HeartInfName(mailData.attachCode));
			} else {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null);
				system.SetSystemText("POP_ACCEPT_STR_16");
				return;
			}
		} else if (mailData.attachType == (int)ATTACH_TYPE.AT_ITEM) {
			// An item passes only when an entry with the same code exists in list_ItemStateData
			// and the new total stays below 100. Example: 95 held plus 4 passes, but 95 plus 5
			// does not; an item with no entry also fails.
			foreach (ItemStateData item in UIManager.instance.list_ItemStateData) {
				if (item.itemCode == mailData.attachCode && item.itemAmount + mailData.attachCount < 100) {
					bcontinue = true;
					break;
				}
			}
			if (bcontinue == false) {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
				system.SetSystemText("POP_ACCEPT_STR_11");
			}
		} else if (mailData.attachType == (int)ATTACH_TYPE.AT_TICKET_RG) {
			// A ticket passes only while the held count plus the attached count stays below 99;
			// the same rule applies to the coin gacha ticket below.
			if (GlobalDataManager.UserData.userGachaTicket + mailData.attachCount < 99) {
				bcontinue = true;
			} else {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
				system.SetSystemText("POP_ACCEPT_STR_11");
			}

		} else if (mailData.attachType == (int)ATTACH_TYPE.AT_TICKET_CG) {
			if (GlobalDataManager.UserData.userCoinGachaTicket + mailData.attachCount < 99) {
				bcontinue = true;
			} else {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
				system.SetSystemText("POP_ACCEPT_STR_11");
			}
		} else
			bcontinue = true;

		// Attachment types not checked above, such as ruby, coin and character, arrive here with
		// bcontinue set by the final else.
		if (bcontinue)
		{
			RequestAcceptMail();
		}
	}
	
	public void RequestAcceptMail() {
		// Sends the claim with delFlag 1. All later work happens in the response handler, which
		// casts the response to ToC_gettingmailitem.
		ToS_gettingmailitem command = new ToS_gettingmailitem();
		
		command.mailId = mailData.mailId;
		
		command.delFlag = 1;
		
		NetworkManager.instance.sendPacket(command, (response) => {
			ToC_gettingmailitem toC_gettingmailitem = (ToC_gettingmailitem) response;

			// The top UI is refreshed before any result popup opens.
			PopupManager.instance.panelUITop.SetTopUI();

			switch ((ATTACH_TYPE)mailData.attachType)
			{	
			case ATTACH_TYPE.AT_RUBY:
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					// The amount received is attachCount minus the server's rmnCount, which is the
					// part still left in the mail. Example: 10 attached and rmnCount 3 report 7.
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_RUBY"), (mailData.attachCount - toC_gettingmailitem.rmnCount)); 
				}
				break;
			case ATTACH_TYPE.AT_HEART:
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_HEART"), (mailData.attachCount - toC_gettingmailitem.rmnCount));
				}
				break;
			case ATTACH_TYPE.AT_COIN:
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_COIN"), (mailData.attachCount - toC_gettingmailitem.rmnCount));
				}
				break;
			case ATTACH_TYPE.AT_TICKET_RG:
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_TICKET_RG"), (mailData.attachCount - toC_gettingmailitem.rmnCount));
				}
				break;
			case ATTACH_TYPE.AT_TICKET_CG:
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString("COM_TICKET_CG"), (mailData.attachCount - toC_gettingmailitem.rmnCount));
				}
				break;
			case ATTACH_TYPE.AT_ITEM:
				{
					// Item quantities are added to the local item list by hand, using the full
					// attachCount.
					foreach (ItemStateData item in UIManager.instance.list_ItemStateData) {
						if (item.itemCode == mailData.attachCode) {
							item.itemAmount += mailData.attachCount;
						}
					}
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_01", MasterData.instance.getString(mailData.attachCode + "_NM"), (mailData.attachCount - toC_gettingmailitem.rmnCount));
				}
				break;
			case ATTACH_TYPE.AT_CHARACTER:
				{
					if (toC_gettingmailitem.myBuddy != null && toC_gettingmailitem.myBuddy.charCode.Length > 0)
					{
						PopupGacha popUp = PopupManager.instance.Open<PopupGacha>(false);
				
						// Tiers above TT_U2 get the GAT_S_U3 animation and the rest get
						// GAT_GIFTBOX. Nothing opens when the response has no buddy or an empty
						// charCode.
						popUp.SetGachaInfo(toC_gettingmailitem.myBuddy.tierNo > (int)TIER_TYPE.TT_U2 ? GachaAnimationType.GAT_S_U3 : GachaAnimationType.GAT_GIFTBOX, toC_gettingmailitem.myBuddy, true);

						// collectId is set only when the action is Get and setQty is 7.
						if (toC_gettingmailitem.myBuddy.action == "Get" && toC_gettingmailitem.myBuddy.setQty == 7) {
							popUp.collectId = toC_gettingmailitem.myBuddy.setId;
						}
						popUp.b_GiftBoxReward = true;
					}
				}
				break;
			case ATTACH_TYPE.AT_HEART_FREE:
				// The free-heart notice appears only when userinfHeartTime is larger than this
				// code's duration in seconds.
				if(GlobalDataManager.UserData.userinfHeartTime - GiftBoxItem.Get_HeartInfTime(mailData.attachCode) > 0)
				{
					PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
					system.soundType = (ATTACH_TYPE)mailData.attachType;
					system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
					system.SetSystemText("POP_ACCEPT_STR_14", GiftBoxItem.Get_HeartInfName(mailData.attachCode));
				}
				break;
			}
			// A message sent by the server opens as an extra popup after the type-specific one.
			if (toC_gettingmailitem.noMoreHeartMsg != null && toC_gettingmailitem.noMoreHeartMsg.Length > 0) {
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.soundType = (ATTACH_TYPE)mailData.attachType;
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
				system.SetSystemText(toC_gettingmailitem.noMoreHeartMsg);
			}
			// When nothing remains, the mail record is removed from the shared list; otherwise the
			// entry at index takes the new remaining count.
			if (toC_gettingmailitem.rmnCount <= 0)
			{
				UIManager.instance.list_GiftData.Remove(mailData);
			}
			else
			{
				UIManager.instance.list_GiftData[index].attachCount = toC_gettingmailitem.rmnCount;
			}
			
			if (toC_gettingmailitem.gift != null)
			{
				// A follow-up mail returned by the server is stamped with the current time, so
				// Set_Mail's remaining-time math counts from now. It is then placed at the front
				// of the list.
				toC_gettingmailitem.gift.updTime = GOHelper.GetUnixTimeAtNow();
				UIManager.instance.list_GiftData.Insert(0, toC_gettingmailitem.gift);
			}
			
			// newGiftCount is set to the list length after the changes above, then the badge is
			// refreshed; the accept callback runs last.
			UIManager.instance.newGiftCount = UIManager.instance.list_GiftData.Count;
			EpisodeManager.SetMailBoxBadge();
			
			if (acceptCallBack != null) acceptCallBack(index);	
		});
	}
}
