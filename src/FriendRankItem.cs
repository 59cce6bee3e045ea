/*
 * Fills one row of the friend ranking: colours for the current user versus others, a rank medal or
 * number, the profile picture, character icon, name, score and heart buttons. index is the row's
 * position in UIManager.list_FriendRanking. The click handlers and Set_CoolTime read and update
 * that shared entry through index, so it must match the list order. The heart buttons follow
 * heartFlag: 0 is disabled, 1 can send and 2 is in cooldown.
 */
using UnityEngine;

public class FriendRankItem : MonoBehaviour
{
	public GameObject obj_MyBG;
	public GameObject obj_FriendBG;

	public UISprite img_Rank;
	public BTLabel txt_Rank;

	public UISprite img_Frame;
	public UISprite img_Mask;
	public UI2DSprite img_Profile;
	public UISprite img_ProfileChar;
	public UISprite img_CHA;

	public BTLabel txt_Name;
	public BTLabel txt_ScoreTitle;
	public BTLabel txt_Score;

	public BTLabel txt_SendCoolTime;
	public GameObject btn_HeartSend;
	public GameObject btn_HeartMessage;
	public GameObject btn_heartCooltime;
	public GameObject btn_HeartDisable;

	public int index = 0;
	/// <summary>
	/// Seconds left before another heart can be sent; set in Set_Heart for flag 2 and displayed by
	/// Set_CoolTime.
	/// </summary>
	public int coolTime = 0;
	public bool showCoolTime = false;

	private CharInfoData characterData;

	/// <summary>
	/// The snsId this row currently displays, checked by the async profile callback.
	/// </summary>
	private string s_ProfileId;

	public void Set_Friend(int _index, RankFriendData _data, FriendTableType type)
	{
		// Cleared before the null check, so even a row given null data drops any cooldown left
		// from earlier data.
		coolTime = 0;
		showCoolTime = false;

		if(_data == null)
			return;

		index = _index;

		transform.name = Singleton<UIManager>.instance.StringAdder("OBJ_FriendItem_", (_index+1).ToString());

		Set_CellItemType(_data);
		Set_Rank();
		Set_Profile(_data);
		Set_CHA(_data.charCode);
		Set_Heart(_data);

		txt_Name.text = _data.userName;

		if(type == FriendTableType.STAGE)
		{
			txt_ScoreTitle.text = "FRIENDS_STAGE";
			txt_Score.text = _data.maxStage.ToString();
		}
		else
		{
			txt_ScoreTitle.text = "FRIENDS_STAR";
			txt_Score.text = _data.star.ToString();
		}
	}

	public void Set_CellItemType(RankFriendData _data)
	{
		if(_data.userId == GlobalDataManager.UserData.userID)
		{
			obj_MyBG.SetActive(true);
			obj_FriendBG.SetActive(false);

			txt_Name.color = Color.white;
			txt_ScoreTitle.effectColor = Color.black;
			txt_Score.effectColor = Color.black;
		}
		else
		{
			obj_MyBG.SetActive(false);
			obj_FriendBG.SetActive(true);

			txt_Name.color = new Color(0, 64/255f, 126/255f, 1);
			txt_ScoreTitle.effectColor = new Color(38/255f, 86/255f, 132/255f, 1);
			txt_Score.effectColor = new Color(38/255f, 86/255f, 132/255f, 1);
		}
	}

	public void Set_Rank()
	{
		int rank = index+1;

		switch(rank)
		{
		case 1:
		case 2:
		case 3:
			txt_Rank.gameObject.SetActive(false);
			img_Rank.gameObject.SetActive(true);
			// {0:00} pads to two digits, so rank 2 uses "icon_ranking_medal_02"; ranks from 4 up
			// show the number as text.
			img_Rank.spriteName = string.Format("icon_ranking_medal_{0:00}", rank);
			break;

		default:
			img_Rank.gameObject.SetActive(false);
			txt_Rank.gameObject.SetActive(true);
			txt_Rank.text = rank.ToString();
			break;
		}
	}

	public void Set_Profile(RankFriendData _data)
	{
		if(_data.userId == GlobalDataManager.UserData.userID)
		{
			img_Frame.spriteName = "img_map_user_pic";
			img_Mask.color = new Color(1f, 0.7647f, 0.1725f);
		}
		else
		{
			img_Frame.spriteName = "img_map_friends_pic";
			img_Mask.color = new Color(0.6118f, 0.6902f, 0.7333f); 
		}

		s_ProfileId = _data.snsId;
		// Only userType 2 with a non-empty SNS id shows a picture; every other row shows the
		// character placeholder.
		if(_data.userType == 2 && _data.snsId.Length > 0)
		{	
			img_Profile.gameObject.SetActive(true);
			img_ProfileChar.gameObject.SetActive(false);

			// The returned sprite is assigned at once. The callback assigns a later sprite only
			// while img_Profile exists and s_ProfileId still equals this snsId, so a row refilled
			// with other data is not overwritten by a stale load.
			Sprite profileSprite = Singleton<UIManager>.instance.GetProfile (_data.snsId, (sprite) => {
				if(img_Profile != null && s_ProfileId == _data.snsId)
					img_Profile.sprite2D = sprite as Sprite;
			});

			img_Profile.sprite2D = profileSprite;
		}
		else
		{
			img_Profile.gameObject.SetActive(false);
			img_ProfileChar.gameObject.SetActive(true);
		}
	}

	public void Set_CHA(string _charCode)
	{
		GOHelper.SetCharacterIcon(img_CHA, _charCode);
	}

	public void Set_Heart(RankFriendData _data)
	{
		btn_HeartSend.SetActive(false);
		btn_HeartMessage.SetActive(false);
		btn_heartCooltime.SetActive(false);
		btn_HeartDisable.SetActive(false);

		switch(_data.heartFlag)
		{
		case 0:		//0: 아무일도 없음
			btn_HeartDisable.SetActive(true);
			break;
		case 1:		//1: 하트를 보낼수 있음
			btn_HeartSend.SetActive(true);
			break;
		case 2:		//2: 하트에 쿨타임이 존재
			// The remaining time is cooltime minus the seconds since updtime, floored at zero;
			// cooltime 3600 with updtime 100 seconds ago gives 3500.
			coolTime = Mathf.Max(_data.cooltime - (int)(GOHelper.GetUnixTimeAtNow() - _data.updtime), 0);
			// With no request cooldown left, the message button shows; otherwise the countdown
			// button shows and Set_CoolTime starts updating its text.
			if(_data.reqCooltime <= 0)
			{
				btn_HeartMessage.SetActive(true);
			}
			else
			{
				btn_heartCooltime.SetActive(true);
				showCoolTime = true;
			}
			break;
		}
	}

	public void Set_CoolTime()
	{
		if(showCoolTime)
		{
			txt_SendCoolTime.text = GOHelper.GetTimeString(coolTime);
		}

		// Once the countdown is at or below zero, the shared entry is switched to flag 1 and the
		// buttons are redrawn as sendable; coolTime and showCoolTime are left as they are.
		if(coolTime <= 0)
		{
			RankFriendData data = Singleton<UIManager>.instance.list_FriendRanking[index];
			data.heartFlag = 1;
			Set_Heart(data);
		}
	}

	public void Clicked_SendHeart()
	{
		PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0, null, (result) => {

			// The packet is sent only from inside the popup's result callback.
			ToS_sendingheart pakcet = new ToS_sendingheart();
			pakcet.friendId = Singleton<UIManager>.instance.list_FriendRanking[index].userId;
			
			Singleton<NetworkManager>.instance.sendPacket(pakcet, (_response) => {
				ToC_sendingheart response = _response as ToC_sendingheart;
				
				RankFriendData data = Singleton<UIManager>.instance.list_FriendRanking[index];
				data.heartFlag = response.friend.heartFlag;
				data.cooltime = response.friend.cooltime;
				data.reqCooltime = response.friend.reqCooltime;
				// updtime is set to the local time of the response, so the next cooldown is
				// measured from that moment.
				data.updtime = GOHelper.GetUnixTimeAtNow();
				
				Set_Heart(data);
			});
		});

		popupSystem.SetSystemText("POP_FRIEND_SEND");
	}

	public void Clicked_ReqeustHeart()
	{
		PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0, null, (result) => {

			ToS_requestingheart pakcet = new ToS_requestingheart();
			pakcet.friendId = Singleton<UIManager>.instance.list_FriendRanking[index].userId;
			
			Singleton<NetworkManager>.instance.sendPacket(pakcet, (_response) => {
				ToC_requestingheart response = _response as ToC_requestingheart;
				
				RankFriendData data = Singleton<UIManager>.instance.list_FriendRanking[index];
				data.heartFlag = response.friend.heartFlag;
				data.cooltime = response.friend.cooltime;
				data.reqCooltime = response.friend.reqCooltime;
				data.updtime = GOHelper.GetUnixTimeAtNow();
				
				Set_Heart(data);
			});
		});
		
		popupSystem.SetSystemText("POP_FRIEND_REQUEST");
	}
}
