/*
 * Opens and runs the friend ranking popup. sendFriendRanking fetches rankings and opens the popup.
 * Init copies the friends into UIManager.list_FriendRanking, a list that is shared, sorts it and
 * fills the table view, which reads rows back through OnUpdateCellItemAtIndex by index. A
 * coroutine ticks heart cooldowns once per second. Guest players see a login button instead of the
 * list. That login chain runs through an SNS user check and an optional account choice to a server
 * login, then reloads the Title scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupFriendRank : MonoBehaviour
{
	public GameObject obj_Screen;

	public GameObject obj_NoFriend;

	public FriendRankItem obj_MyRank;

	public GameObject obj_FriendList;

	public UITableView tb_FriendList;

	public GameObject obj_FriendListShadow;

	public GameObject btn_Invite;

	public GameObject btn_InviteDisable;

	public GameObject btn_FaceBookLogin;

	public GameObject obj_FaceBookReward;

	public UISprite img_FaceBookRewardIconBg;

	public UISprite img_FaceBookRewardIcon;

	public BTLabel txt_FaceBookRewardCnt;

	public UISprite img_StageBG;

	public UISprite img_StarBG;

	public UISprite img_StageArrow;

	public UISprite img_StarArrow;

	public BTLabel txt_Stage;

	public BTLabel txt_Star;

	/// <summary>
	/// Selects which tab is shown and which sort is used: STAGE sorts by maxStage and STAR by star.
	/// </summary>
	private FriendTableType tableType;

	/// <summary>
	/// The player's own ranking row, shown in obj_MyRank.
	/// </summary>
	private RankFriendData myData;

	public static void sendFriendRanking()
	{
		ToS_friendranking toS_friendranking = new ToS_friendranking();
		Singleton<NetworkManager>.instance.sendPacket(toS_friendranking, delegate(ToC_Base res)
		{
			ToC_friendranking toC_friendranking = res as ToC_friendranking;
			PopupFriendRank popupFriendRank = Singleton<PopupManager>.instance.Open<PopupFriendRank>(false);
			popupFriendRank.Init(toC_friendranking);
		}, new object[0]);
	}

	public void Init(ToC_friendranking res)
	{
		ToC_friendranking toC_friendranking = res;
		this.myData = toC_friendranking.me;
		Singleton<UIManager>.instance.list_FriendRanking.Clear();
		Singleton<UIManager>.instance.list_FriendRanking.AddRange(toC_friendranking.friends);
		// Sorts by maxStage with the highest first, because t2 is compared to t1. For example, 12,
		// 30, 7 becomes 30, 12, 7. List.Sort is not stable, so friends with equal values may come
		// out in any order.
		Singleton<UIManager>.instance.list_FriendRanking.Sort((RankFriendData t1, RankFriendData t2) => t2.maxStage.CompareTo(t1.maxStage));
		foreach (RankFriendData current in Singleton<UIManager>.instance.list_FriendRanking)
		{
			// Every friend entry is stamped with the time this reply arrived.
			current.updtime = GOHelper.GetUnixTimeAtNow();
		}
		this.SetTab();
		this.SetRanking();
		this.obj_Screen.SetActive(true);
		base.StartCoroutine(this.CorCoolTimer());
	}

	private void SetRanking()
	{
		// Guests get the no-friend view, the login button and the reward preview. Their own row is
		// still drawn at index 0 with the current tab type.
		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
		{
			this.obj_NoFriend.SetActive(true);
			this.obj_FriendList.SetActive(false);
			this.btn_FaceBookLogin.SetActive(true);
			this.btn_Invite.SetActive(false);
			this.btn_InviteDisable.SetActive(false);
			this.obj_FaceBookReward.SetActive(true);
			this.obj_MyRank.Set_Friend(0, this.myData, this.tableType);
			// The reward count comes from the start table entry "facebookloginrwd". int.Parse
			// throws if that value is not an integer.
			this.txt_FaceBookRewardCnt.text = "x" + int.Parse(MasterData.instance.startTable["facebookloginrwd"].startvalue);
		}
		else
		{
			this.obj_NoFriend.SetActive(false);
			this.obj_FriendList.SetActive(true);
			this.btn_FaceBookLogin.SetActive(false);
			this.btn_Invite.SetActive(true);
			this.btn_InviteDisable.SetActive(false);
			this.obj_FaceBookReward.SetActive(false);
			if (Singleton<UIManager>.instance.list_FriendRanking.Count > 0)
			{
				this.obj_FriendListShadow.SetActive(true);
			}
			else
			{
				this.obj_FriendListShadow.SetActive(false);
			}
		}
		// The cell count is set in both branches, so a guest's table still gets cells for any
		// entries in the list. The table is then focused on its first cell.
		this.tb_FriendList.SetCellCount(Singleton<UIManager>.instance.list_FriendRanking.Count);
		this.tb_FriendList.SetFocusCellItemIndex(0, false);
	}

	private void SetTab()
	{
		// The active tab gets the "on" sprite and the first of two colours, and the other tab gets
		// the second colour. Switching tabs swaps them.
		if (this.tableType == FriendTableType.STAGE)
		{
			this.img_StageBG.spriteName = "tap_L_on";
			this.img_StarBG.spriteName = "tap_R_off";
			this.img_StageArrow.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);
			this.img_StarArrow.color = new Color(0.702f, 0.8235f, 0.9451f, 1f);
			this.txt_Stage.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);
			this.txt_Star.color = new Color(0.702f, 0.8235f, 0.9451f, 1f);
		}
		else
		{
			this.img_StageBG.spriteName = "tap_L_off";
			this.img_StarBG.spriteName = "tap_R_on";
			this.img_StageArrow.color = new Color(0.702f, 0.8235f, 0.9451f, 1f);
			this.img_StarArrow.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);
			this.txt_Stage.color = new Color(0.702f, 0.8235f, 0.9451f, 1f);
			this.txt_Star.color = new Color(0.9882f, 0.8588f, 0.2392f, 1f);
		}
	}

	private IEnumerator CorCoolTimer()
	{
		// Runs until Clicked_Close stops all coroutines or the object is destroyed.
		while (true)
		{
			foreach (GameObject current in this.tb_FriendList.GetCellList())
			{
				// Only visible cells are updated. component.index maps a cell back to its entry in
				// the shared list.
				if (current.activeSelf)
				{
					FriendRankItem component = current.GetComponent<FriendRankItem>();
					RankFriendData rankFriendData = Singleton<UIManager>.instance.list_FriendRanking[component.index];
					if (rankFriendData.heartFlag == 2)
					{
						// The cell first shows its current cooldown, then counts it down by one,
						// so the display drops once per second.
						component.Set_CoolTime();
						component.coolTime--;
					}
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	public void Clicked_ShareInvite()
	{
		base.StartCoroutine(PopupSetting.delayedShare(PopupSetting.shareURL));
	}

	public void Clicked_Close()
	{
		// The cooldown timer is stopped before the list is cleared, so it never looks up indices
		// in an emptied list.
		base.StopAllCoroutines();
		Singleton<UIManager>.instance.list_FriendRanking.Clear();
		Singleton<PopupManager>.instance.Close(base.transform.gameObject, 0.3f, delegate
		{
			this.tb_FriendList.SetCellCount(0);
			Singleton<UIManager>.instance.list_FriendRanking.Clear();
		}, false);
	}

	public void Clicked_Stage()
	{
		// Pressing the tab that is already active does nothing, which avoids an extra sort and
		// refresh.
		if (this.tableType == FriendTableType.STAGE)
		{
			return;
		}
		this.tableType = FriendTableType.STAGE;
		this.SetTab();
		Singleton<UIManager>.instance.list_FriendRanking.Sort((RankFriendData t1, RankFriendData t2) => t2.maxStage.CompareTo(t1.maxStage));
		this.SetRanking();
	}

	public void Clicked_Star()
	{
		if (this.tableType == FriendTableType.STAR)
		{
			return;
		}
		this.tableType = FriendTableType.STAR;
		this.SetTab();
		Singleton<UIManager>.instance.list_FriendRanking.Sort((RankFriendData t1, RankFriendData t2) => t2.star.CompareTo(t1.star));
		this.SetRanking();
	}

	public void Clicked_Invite()
	{
		base.StartCoroutine(this.Cor_ClickedInvite());
	}

	private IEnumerator Cor_ClickedInvite()
	{
		// The front guard blocks input for 0.3 seconds before the SNS request is made.
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);
		Singleton<SocialFacebook>.instance.AppRequest(delegate
		{
			PlayerPrefs.DeleteKey("UserKey");
			PlayerPrefs.DeleteKey("UserSnsID");
			GlobalDataManager.ClearUserData();
			Singleton<SceneManager>.instance.ChangeScene("Title", null);
		});
		yield break;
	}

	public void Clicked_FaceBookLogin()
	{
		// Players who already use this login do nothing.
		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
		{
			return;
		}
		base.StartCoroutine(this.Cor_ClickedFaceBookLogin());
	}

	private IEnumerator Cor_ClickedFaceBookLogin()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);
		// The first callback moves on to the server account check. The second removes the stored
		// SNS id, clears user data and returns to the Title scene.
		Singleton<SocialFacebook>.instance.InitFaceBook(delegate
		{
			this.RequestSnsUserCheck();
		}, delegate
		{
			PlayerPrefs.DeleteKey("UserSnsID");
			GlobalDataManager.ClearUserData();
			Singleton<SceneManager>.instance.ChangeScene("Title", null);
		}, null);
		yield break;
	}

	private void RequestSnsUserCheck()
	{
		// Without an SNS id there is nothing to check, so the flow stops quietly.
		if (SocialFacebook.UserFB_Id.Length == 0)
		{
			return;
		}
		ToS_snsusercheck toS_snsusercheck = new ToS_snsusercheck();
		toS_snsusercheck.snsId = SocialFacebook.UserFB_Id;
		toS_snsusercheck.userType = 2;
		Singleton<NetworkManager>.instance.sendPacket(toS_snsusercheck, delegate(ToC_Base res)
		{
			ToC_snsusercheck resUserCheck = res as ToC_snsusercheck;
			// An existFlag of 1 means the server already has an account for this SNS id, so the
			// player chooses an action in PopupUserAccount. Any other value logs in directly with
			// transfer type 0.
			if (resUserCheck.existFlag == 1)
			{
				PopupUserAccount popupUserAccount = Singleton<PopupManager>.instance.Open<PopupUserAccount>(false);
				popupUserAccount.Init(delegate
				{
					this.RequestGuestLogin();
				}, delegate(int trType)
				{
					if (trType == 1)
					{
						// For transfer type 1, the local max episode and stage are set to the
						// server's values minus one before login. A server maxStage of 10 becomes
						// 9.
						GlobalDataManager.UserData.userMaxEpisode = resUserCheck.maxEpisode - 1;
						GlobalDataManager.UserData.userMaxStage = resUserCheck.maxStage - 1;
					}
					// The first PopupUserAccount callback starts a guest login instead. This one
					// logs in with the chosen transfer type.
					this.RequestLogin(trType);
				});
				popupUserAccount.SetInfo(resUserCheck.maxEpisode, resUserCheck.maxStage);
			}
			else
			{
				this.RequestLogin(0);
			}
		}, new object[0]);
	}

	private void RequestLogin(int loginType)
	{
		ToS_login toS_login = new ToS_login();
		toS_login.snsId = SocialFacebook.UserFB_Id;
		toS_login.snsAccessToken = SocialFacebook.UserFB_AccessToken;
		toS_login.userType = 2;
		toS_login.osType = PopupTitle.getOsCode();
		toS_login.guestInfo = new GuestInfo();
		// The current guest user id and the transfer type go along with the SNS credentials.
		toS_login.guestInfo.userId = GlobalDataManager.UserData.userID;
		toS_login.guestInfo.trType = loginType;
		toS_login.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		toS_login.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
		Singleton<NetworkManager>.instance.sendPacket(toS_login, delegate(ToC_Base res)
		{
			ToC_login toC_login = res as ToC_login;
			GlobalDataManager.UserData.userID = toC_login.userId;
			GlobalDataManager.UserData.accessToken = toC_login.accessToken;
			GlobalDataManager.UserData.gameId = toC_login.gameId;
			GlobalDataManager.UserData.mid = toC_login.mid;
			// The HMAC key arrives Base64-encoded and is stored as bytes on the NetworkManager.
			Singleton<NetworkManager>.instance.hmac = StringHelper.Base64DecodingToBytes(toC_login.hmacKey);
			Singleton<UIManager>.instance.isFlistExpired = toC_login.isFlistExpired;
			GlobalDataManager.UserData.userSnsID = SocialFacebook.UserFB_Id;
			// The SNS id and token are saved encrypted, and the guest UserKey is deleted, so the
			// next launch uses the SNS account.
			PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, Const.pk));
			PlayerPrefs.SetString("UserSnsToken", AES.AESEncrypt256(SocialFacebook.UserFB_AccessToken, Const.pk));
			PlayerPrefs.DeleteKey("UserKey");
			// Rewards that come with the login are queued in list_Alarm. A null reward is skipped.
			if (toC_login.snsRegReward != null)
			{
				Singleton<UIManager>.instance.list_Alarm.Add(toC_login.snsRegReward);
			}
			if (toC_login.skillReward != null)
			{
				Singleton<UIManager>.instance.list_Alarm.Add(toC_login.skillReward);
			}
			ToS_friendlist toS_friendlist = new ToS_friendlist();
			toS_friendlist.friends = Singleton<UIManager>.instance.list_SNSFriendInfo;
			// The friend list is uploaded only after login succeeds. Its reply clears the friend
			// list and user data and reloads the Title scene.
			Singleton<NetworkManager>.instance.sendPacket(toS_friendlist, delegate(ToC_Base response)
			{
				Singleton<UIManager>.instance.list_SNSFriendInfo.Clear();
				GlobalDataManager.ClearUserData();
				Singleton<SceneManager>.instance.ChangeScene("Title", null);
			}, new object[0]);
		}, new object[0]);
	}

	public void RequestGuestLogin()
	{
		ToS_guestlogin toS_guestlogin = new ToS_guestlogin();
		toS_guestlogin.osType = PopupTitle.getOsCode();
		// The stored mid is sent with the guest login request.
		toS_guestlogin.mid = GlobalDataManager.UserData.mid;
		toS_guestlogin.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		toS_guestlogin.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
		Singleton<NetworkManager>.instance.sendPacket(toS_guestlogin, delegate(ToC_Base res)
		{
			ToC_guestlogin toC_guestlogin = res as ToC_guestlogin;
			GlobalDataManager.UserData.userID = toC_guestlogin.userId;
			GlobalDataManager.UserData.accessToken = toC_guestlogin.accessToken;
			GlobalDataManager.UserData.mid = toC_guestlogin.mid;
			GlobalDataManager.UserData.gameId = toC_guestlogin.gameId;
			// The guest mid is saved encrypted as UserKey. Every SNS trace is then removed: the
			// stored id, the SNS session, the friend list, the cached id, name and token, and the
			// user's SNS id.
			PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(toC_guestlogin.mid, Const.pk));
			PlayerPrefs.DeleteKey("UserSnsID");
			Singleton<SocialFacebook>.instance.FBLogout();
			Singleton<UIManager>.instance.list_SNSFriendInfo.Clear();
			SocialFacebook.UserFB_Id = string.Empty;
			SocialFacebook.UserFB_Name = string.Empty;
			SocialFacebook.UserFB_AccessToken = string.Empty;
			GlobalDataManager.UserData.userSnsID = string.Empty;
			// The rankings are fetched again, which opens a new ranking popup for the guest
			// account.
			PopupFriendRank.sendFriendRanking();
		}, new object[0]);
	}

	public void OnUpdateCellItemAtIndex(int index, GameObject obj)
	{
		FriendRankItem component = obj.GetComponent<FriendRankItem>();
		if (component == null)
		{
			return;
		}
		// Indices past the end of the list are ignored. With 5 entries, index 5 or higher leaves
		// the cell as it is.
		if (index > Singleton<UIManager>.instance.list_FriendRanking.Count - 1)
		{
			return;
		}
		component.Set_Friend(index, Singleton<UIManager>.instance.list_FriendRanking[index], this.tableType);
	}
}
