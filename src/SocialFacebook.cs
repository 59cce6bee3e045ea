/*
 * Wraps the Facebook SDK for sign-in, friend lookup, sharing, invites and profile pictures.
 * InitFaceBook stores the success, error and cancel callbacks, initialises the SDK if needed and
 * starts FBLogin. A live session flows through DealWithFBMenus to a name query and then a friends
 * query, whose entries are appended to UIManager's SNS friend list before the success callback
 * runs. Failures go through OnError, which logs out and shows an error popup whose callback runs
 * the stored error callback. Session details are kept in static fields, while the callbacks are
 * instance state that AppRequest also partly overwrites.
 */
using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;
using Facebook.Unity;
using System.Collections.Generic;
using JsonFx.Json;


/// <summary>
/// Plain id and name pair for one Facebook friend.
/// </summary>
public class FBUserFriend {
    public string id;
    public string name;
}

public class SocialFacebook : Singleton<SocialFacebook>
{
    /// <summary>
    /// Set from the current access token in DealWithFBMenus.
    /// </summary>
    public static string UserFB_Id = null;
    
    public static string UserFB_Name;
    public static string UserFB_AccessToken;
    /// <summary>
    /// Set by every login callback, whatever its outcome.
    /// </summary>
    public static bool b_Logined = false;

    /// <summary>
    /// Stored by InitFaceBook and kept until the next call; AppRequest replaces only the error
    /// callback.
    /// </summary>
    private Action successCallBack;
    private Action cancelCallBack;
    private Action errorCallBack;

    public void InitFaceBook(Action _successCallBack = null, Action _errorCallBack = null, Action _cancelCallBack = null)
    {
        this.successCallBack = _successCallBack;
        this.errorCallBack = _errorCallBack;
        this.cancelCallBack = _cancelCallBack;
        // An already initialised SDK goes straight to activation and login; otherwise InitCallback
        // does the same once initialisation ends.
        if (!FB.IsInitialized)
        {

            FB.Init(InitCallback, OnHideUnity);

            
        }


        else
        {

            FB.ActivateApp();
            
            FBLogin();
        }
    }

    void InitCallback()
    {
        if (FB.IsInitialized)
        {

            FB.ActivateApp();
            
            
            FBLogin();
        }
        else
        {
            
            // Initialisation failure runs the error callback directly, without the error popup or
            // logout.
            if (this.errorCallBack != null)
                this.errorCallBack();
            

        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        // Stops the game clock while the SDK hides the game and restores normal speed when it is
        // shown again.
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    void FBLogin()
    {
        // Without a session, asks for the email, profile and friends read permissions.
        if (!FB.IsLoggedIn)
        {
           
            List<string> permissions = new List<string>();
            permissions.Add("email");
            permissions.Add("public_profile");
            permissions.Add("user_friends");

            FB.LogInWithReadPermissions(permissions, AuthCallBack);             

        }
        else
        {
            // With a session, compares the token against the id and token saved encrypted in
            // PlayerPrefs: nothing saved forces a logout and fresh login, another user id is an
            // error, a changed token re-requests permissions, and a full match continues without a
            // new login.
            var accessToken = AccessToken.CurrentAccessToken;
            string userId = PlayerPrefs.GetString("UserSnsID", string.Empty);
            string userToken = PlayerPrefs.GetString("UserSnsToken", string.Empty);

            // Stored values are AES-decrypted with Const.pk; empty stored strings stay empty and
            // are not decrypted.
            userId = string.IsNullOrEmpty(userId) ? string.Empty : AES.AESDecrypt256(userId, Const.pk);
            userToken = string.IsNullOrEmpty(userToken) ? string.Empty : AES.AESDecrypt256(userToken, Const.pk);

            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userToken))
            {
                FBLogoutAfterLogin();
                return;
            }
            if (!userId.Equals(accessToken.UserId))
            {
                OnError(null);                
            }
            else if (!userToken.Equals(accessToken.TokenString))
            {
                List<string> permissions = new List<string>();
                permissions.Add("email");
                permissions.Add("public_profile");
                permissions.Add("user_friends");
                FB.LogInWithReadPermissions(permissions, AuthCallBack);            
            }

            else
            {
                DealWithFBMenus();
            }
        }
    }

    void AuthCallBack(IResult result)
    {
        
        b_Logined = true;
        
        // An error, or a finished login that left no session, goes to OnError; a cancel runs the
        // cancel callback. DealWithFBMenus runs in every case but only acts when a session exists.
        if (result.Error != null)
        {            
            OnError(result);
        }
        else
        {            
            if(result.Cancelled)
            {
                if (this.cancelCallBack != null)
                    this.cancelCallBack();
            }
            else
            {
                if (!FB.IsLoggedIn)
                {
                    OnError(result);
                }
            }
        }
        DealWithFBMenus();
    }
    void DealWithFBMenus()
    {
        
        if (FB.IsLoggedIn)
        {
            // Caches the user id and token, then chains the name query; its callback does not read
            // the name and moves on to the friends query.
            var accessToken = AccessToken.CurrentAccessToken;
            UserFB_Id = accessToken.UserId;
            UserFB_AccessToken = accessToken.TokenString;
            FB.API("/me?fields=name", HttpMethod.GET, DisplayUserName );
        }
    }
    void DisplayUserName(IResult result)
    {
        if (result.Error != null)
        {
            OnError(result);
        }
        else
        {            
            FB.API("/me/friends?fields=id,name,picture", HttpMethod.GET, SetUserFriends);
        }
    }
    //친구목록 저장
    void SetUserFriends(IResult result)
    {
        // Appends one SNS entry per friend with userType 2 and never clears earlier entries, so
        // repeated calls add the same friends again.
        FBFriendData fbfriends = JsonReader.Deserialize<FBFriendData>(result.RawResult);
        
        for (int i = 0; i < fbfriends.data.Count; i++)
        {
            SNSFriendInfo tempSNSFriendInfo = new SNSFriendInfo();
            tempSNSFriendInfo.snsId = fbfriends.data[i].id;
            tempSNSFriendInfo.userType = 2; //1 Game Center, 2 FB
            Singleton<UIManager>.instance.list_SNSFriendInfo.Add(tempSNSFriendInfo);
        }
        fbfriends = null;
        
        if (this.successCallBack != null)
            this.successCallBack();
    }

    void SetUserInvitableFriends(IResult result)
    {
        
    }
    
    public void ShareLink()
    {
        
        // Posts a feed share with fixed caption strings; its result callback does nothing.
        FB.FeedShare(
            string.Empty,
            new Uri("http://naver.com"),
            "BT21",
            "Play Puzzle Game",
            "Draw Puzzle",
            new Uri("http://goo.gl/yBdaSZ"),
            string.Empty,
            ShareLinkCallBack
        );
    }

    void ShareLinkCallBack(IResult result)
    {
    }


    public void AppRequest(Action _errorCallBack = null)
    {
        // Limits the request dialog to friends who do not use the app yet; only an error, or an
        // uncancelled result with an empty raw body, reaches OnError.
        List<object> filters = new List<object>() { "app_non_users" };

        this.errorCallBack = _errorCallBack;
        FB.AppRequest(
            "Play the game",
            null,
            filters,
            null,
            null,
            null,
            "BT21",
            AppRequestCallBack
        );
        
    }
    
    void AppRequestCallBack(IResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            OnError(result);
        }
        else
        {
            if (!result.Cancelled)
            {
                if (string.IsNullOrEmpty(result.RawResult))
                {
                    OnError(result);
                }
            }
        }
    }

    public void AppInvite()
    {
        FB.GetAppLink(DeepLinkCallBack);
    }
    
    void DeepLinkCallBack(IAppLinkResult result)
    {
        // Shows the app link URL in a system popup, then starts an invite only if the URL's query
        // contains request_ids; a null or empty URL shows the popup and starts nothing.
        PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f);
        popup.SetSystemText("COM_EPISODENUM", result.Url);

        if (!string.IsNullOrEmpty(result.Url))
        {
            int idIndex = new Uri(result.Url).Query.IndexOf("request_ids");
            if(idIndex != -1)
            {
                AppInviteStart(result.Url);
            }
        }        
    }

    void AppInviteStart(string url)
    {
        FB.Mobile.AppInvite(new Uri(url), null, AppInviteCallBack);
    }

    void AppInviteCallBack(IAppInviteResult result)
    {
        PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f);
        popup.SetSystemText("COM_EPISODENUM", result.RawResult);
    }

    void AppInviteCallBack(IAppRequestResult result)
    {
    }

    /// <summary>
    /// Asks the Graph API for the picture of snsId without redirect, reads data.url and hands it to
    /// NetworkManager to download; on error, cancel or an empty URL the callback is never invoked.
    /// </summary>
    public void GetThumbnailImage(string snsId, Action<Texture2D> callBack)
    {
        string imagePath = snsId + "/picture?redirect=false";
        FB.API(imagePath, HttpMethod.GET, (IGraphResult result) =>
        {
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                IDictionary data = result.ResultDictionary["data"] as IDictionary;
                string url = data["url"] as string;
                if (!string.IsNullOrEmpty(url))
                {
                    Singleton<NetworkManager>.instance.sendDownloadImg(url, callBack);
                }
            }
        });
    }

    public void FBLogout()
    {
        StartCoroutine(Cor_Logout());
    }

    /// <summary>
    /// Logs out and waits frame by frame until the SDK reports no session.
    /// </summary>
    IEnumerator Cor_Logout()
    {
        FB.LogOut();
        float waitTime = 0.0f;

        while (FB.IsLoggedIn)
        {
            waitTime += Time.deltaTime;
            yield return null;
        }
    }

    public void FBLogoutAfterLogin()
    {
        StartCoroutine(Cor_LogoutAfterLogin());
    }

    /// <summary>
    /// Logs out, waits for the session to end, then requests the same read permissions again, which
    /// leads back into AuthCallBack.
    /// </summary>
    IEnumerator Cor_LogoutAfterLogin()
    {
        FB.LogOut();
        float waitTime = 0.0f;

        while (FB.IsLoggedIn)
        {
            waitTime += Time.deltaTime;
            yield return null;
        }

        List<string> permissions = new List<string>();
        permissions.Add("email");
        permissions.Add("public_profile");
        permissions.Add("user_friends");

        FB.LogInWithReadPermissions(permissions, AuthCallBack);
    }

    /// <summary>
    /// Ends the session in the background and shows the login error popup at once; the result
    /// argument is not read, so OnError(null) is accepted.
    /// </summary>
    void OnError(IResult result)
    {
        
        StartCoroutine(Cor_Logout());

        PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f,null,(obj) =>
        {
            if (this.errorCallBack != null)
                this.errorCallBack();
        });
        popup.SetSystemText("ERROR_LOGIN");
    }
}
