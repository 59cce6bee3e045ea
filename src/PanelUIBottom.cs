/*
 * Runs the bottom button bar: it sets up the four "new" badges, loads the button Spine characters
 * once, and routes each tap to a scene change, a popup or a server request. The Facebook path is a
 * chain. Clicked_FacebookLogin marks the login type and initialises Facebook. Request_SNSLogin
 * then checks the account, and only when the server reports that it exists does Request_FBLogin
 * log in, store the returned session data in GlobalDataManager and switch to the Episode scene.
 * The gift box tap fills UIManager's shared gift and item lists, and the mailbox popup's close
 * callback empties them again.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class PanelUIBottom : MonoBehaviour
{
    public BadgeEvent obj_CharacterNew;
    public BadgeEvent obj_FriendsNew;
    public BadgeEvent obj_GachaNew;
    public BadgeEvent obj_MailBoxNew;
    
    #region Fields
    SkeletonAnimation bottomSpine;
    UIPanel panel;
    bool b_Send;
    #endregion Fields

    #region Methods
    void Awake()
    {
        panel = transform.GetComponent<UIPanel>();
       
        // All four badges get the same offset, depth 10 and a NONE badge type.
        obj_CharacterNew.Set_Position(new Vector3(-35, 85, 0));
        obj_CharacterNew.Set_Depth(10);
        obj_CharacterNew.Set_Badge(GoodsBadgeType.NONE, true, true);


        obj_FriendsNew.Set_Position(new Vector3(-35, 85, 0));
        obj_FriendsNew.Set_Depth(10);
        obj_FriendsNew.Set_Badge(GoodsBadgeType.NONE, true, true);

        obj_GachaNew.Set_Position(new Vector3(-35, 85, 0));
        obj_GachaNew.Set_Depth(10);
        obj_GachaNew.Set_Badge(GoodsBadgeType.NONE, true, true);

        obj_MailBoxNew.Set_Position(new Vector3(-35, 85, 0));
        obj_MailBoxNew.Set_Depth(10);
        obj_MailBoxNew.Set_Badge(GoodsBadgeType.NONE, true, true);
    }

    public void SetPanelDepth(int depth)
    {
        panel.depth = depth;
        panel.sortingOrder = depth;
    }

    public void SetBottomSpine()
    {
        // 스파인 이미지는 한번만 불러온다.
        if (bottomSpine != null)
        {
            return;
        }

        // All four calls assign bottomSpine, so afterwards it holds the gift box character, and
        // that non-null value is what makes later calls return early.
        bottomSpine = GOHelper.InstantiateCharacter("Spine_Cha", transform.Find("OBJ_BTNs/BTN_Character"), Vector3.zero, Vector3.one, 301);
        bottomSpine = GOHelper.InstantiateCharacter("Spine_Friend", transform.Find("OBJ_BTNs/BTN_Friends"), new Vector3(5, 0, 0), Vector3.one, 301);
        bottomSpine = GOHelper.InstantiateCharacter("Spine_Gacha", transform.Find("OBJ_BTNs/BTN_Gacha"), new Vector3(10, 0, 0), Vector3.one, 301);
        bottomSpine = GOHelper.InstantiateCharacter("Spine_GiftBox", transform.Find("OBJ_BTNs/BTN_GiftBox"), new Vector3(11, 0, 0), Vector3.one, 301);
    }

    void Request_SNSLogin()
    {
        ToS_snsusercheck toserver = new ToS_snsusercheck();
        // The Facebook id is saved on the user data here because Request_FBLogin later encrypts
        // and stores that saved value.
        GlobalDataManager.UserData.userSnsID = SocialFacebook.UserFB_Id;
        toserver.snsId = GlobalDataManager.UserData.userSnsID;
        toserver.userType = 2;
        Singleton<NetworkManager>.instance.sendPacket(toserver, (res) =>
        {
            ToC_snsusercheck toclient = res as ToC_snsusercheck;
            // Stores one less than the maximum episode and stage the server returns, e.g.
            // maxEpisode 3 is stored as 2.
            GlobalDataManager.UserData.userMaxEpisode = toclient.maxEpisode - 1;
            GlobalDataManager.UserData.userMaxStage = toclient.maxStage - 1;
            // Login continues only when existFlag is 1; any other value ends the chain here and
            // the scene stays unchanged.
            if (toclient.existFlag == 1)
            {
                Request_FBLogin();
            }
           
        });
    }

    void Request_FBLogin()
    {
        ToS_login toserver = new ToS_login();
        toserver.snsId = SocialFacebook.UserFB_Id;
        toserver.snsAccessToken = SocialFacebook.UserFB_AccessToken;
        toserver.userType = 2;
        toserver.osType = PopupTitle.getOsCode();
        toserver.region = Singleton<GrowthyWrapper>.instance.getContryCode();
        toserver.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
           
        // guestInfo carries the user id held before login; the reply then replaces userID with the
        // server's value.
        toserver.guestInfo = new GuestInfo();
        toserver.guestInfo.userId = GlobalDataManager.UserData.userID;
        toserver.guestInfo.trType = 1;

        Singleton<NetworkManager>.instance.sendPacket(toserver, (res) =>
        {
            ToC_login toclient = res as ToC_login;
            // A prologFlag of 0 resets the first tutorial to its start; any other value marks it
            // finished.
            TutorialManager.type1Step = toclient.prologFlag == 0 ? TutorialManager.Type1Step.ZERO : TutorialManager.Type1Step.FINISH;
            GlobalDataManager.UserData.userID = toclient.userId;
            GlobalDataManager.UserData.accessToken = toclient.accessToken;
            GlobalDataManager.UserData.gameId = toclient.gameId;
            GlobalDataManager.UserData.mid = toclient.mid;
            Singleton<UIManager>.instance.isFlistExpired = toclient.isFlistExpired;

            // The SNS id is kept AES-encrypted with Const.pk under the UserSnsID key, and the
            // UserKey entry is removed.
            PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(GlobalDataManager.UserData.userSnsID, Const.pk));
            PlayerPrefs.DeleteKey("UserKey");

            Singleton<SceneManager>.instance.ChangeScene("Episode");
        });
    }

    public void Clicked_Challenge()
    {
        Singleton<SceneManager>.instance.ChangeScene("Challenge");
    }

    public void Clicked_FacebookLogin()
    {
        // loginType is set before Facebook initialisation starts, so repeated taps during it, or
        // after a Facebook login, return here.
        if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
        {
            return;
        }

        Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
        Singleton<SocialFacebook>.instance.InitFaceBook(() =>
        {
            Request_SNSLogin();
        });
    }
    
    public void Clicked_Gacha()
    {
        PushBoard board = EpisodeManager.pushBoard;
        board.turnOff();
        PopupGacha popup = Singleton<PopupManager>.instance.Open<PopupGacha>();
        popup.SetGachaInfo(null);
        popup.SetAnimationType(GachaAnimationType.IDLE);

    }

    public void Clicked_Mission()
    {
    }

    public void Clicked_Character()
    {
        Singleton<SceneManager>.instance.ChangeScene("Character");
    }
    
    public void Clicked_Menu()
    {

    }

    public void Clicked_Friends()
    {
        PopupFriendRank.sendFriendRanking();
    }

    public void Clicked_GiftBox()
    {
        ToS_mailbox toserver = new ToS_mailbox();
        Singleton<NetworkManager>.instance.sendPacket(toserver, (response) =>
        {
            var res = response as ToC_mailbox;
            if (res.gift != null && res.gift.Count > 0)
            {
                // Replies are appended to whatever the lists already hold; the popup's close
                // callback below empties both lists.
                Singleton<UIManager>.instance.list_GiftData.AddRange(res.gift);
            }
            if (res.items != null && res.items.Count > 0)
            {
                Singleton<UIManager>.instance.list_ItemStateData.AddRange(res.items);
            }
            foreach (var gift in Singleton<UIManager>.instance.list_GiftData)
            {
                // Every gift in the list, not only the ones just received, gets the current time
                // as updTime.
                gift.updTime = GOHelper.GetUnixTimeAtNow();
            }
            var popup = Singleton<PopupManager>.instance.Open<PopupMailBoxList>();
            popup.Init(() =>
            {
                Singleton<UIManager>.instance.list_GiftData.Clear();
                Singleton<UIManager>.instance.list_ItemStateData.Clear();
            });
        });
    }

    #endregion Methods
}
