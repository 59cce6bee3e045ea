/*
 * Wraps the Growthy analytics SDK behind a singleton. initGrowthy picks platform-specific
 * initialize arguments and caches client info, sendLogin records the user id and starts the SDK,
 * and Android pause and resume stop and restart it. Every SDK-facing method returns early in the
 * Unity editor, so the SDK is never touched there and getContryCode reports a fixed code instead.
 * sendPurchase assembles a PurchaseInfo from the cached info and stored mid and serializes it to
 * JSON.
 */
using UnityEngine;
using System;
using Growthy;
using JsonFx.Json;

public class GrowthyWrapper : Singleton<GrowthyWrapper>
{

    private const string appId = "YOUR_GROWTHY_APP_ID";
    Growthy.Growthy.GrowthySDKPhase phase = Growthy.Growthy.GrowthySDKPhase.RELEASE;

    private string mid;
    private GrowthyInfo info;

    /// <summary>
    /// Starts false, so the first sendProfile call passes false to the SDK and every later call
    /// passes true.
    /// </summary>
    bool profileSended;

    public static bool isEditor()
    {
        if (Application.platform == RuntimePlatform.LinuxEditor
           || Application.platform == RuntimePlatform.OSXEditor
           || Application.platform == RuntimePlatform.WindowsEditor)
            return true;

        return false;
    }


    /// <summary>
    /// Once the SDK reports initialized, repeated calls do nothing. If initialize fails, info stays
    /// null and getContryCode then returns null.
    /// </summary>
    public void initGrowthy()
    {
        if (isEditor())
            return;

        if (isInitialized())
            return;

        //initialize
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                {
                    Growthy.Growthy.initialize(string.Empty, string.Empty);//no key
                    break;
                }
            default:
                {
                    Growthy.Growthy.initialize(appId, phase);
                    break;
                }
        }
        //check
        if (Growthy.Growthy.isInitialized() == false)
        {
            return;
        }

        info = Growthy.Growthy.getGrowthyClientInfo();
    }

    /// <summary>
    /// Only Android reacts. Pausing stops a started SDK, and resuming restarts it through
    /// startGrowthy, but only if initialization succeeded.
    /// </summary>
    void OnApplicationPause(bool pause)
    {

        if (Application.platform != RuntimePlatform.Android)
            return;

        if (pause)
        {
            if (Growthy.Growthy.isInitialized() && Growthy.Growthy.isStarted())
            {
                Growthy.Growthy.stop();
            }
        }
        else
        {
            if (Growthy.Growthy.isInitialized() && (!Growthy.Growthy.isStarted()))
            {
                startGrowthy();
            }
        }
    }

    public void OnApplicationQuit()
    {
        if (isEditor())
            return;

        if (Growthy.Growthy.isInitialized() && Growthy.Growthy.isStarted())
        {
            Growthy.Growthy.stop();
        }
    }

    /// <summary>
    /// Returns whether the SDK is running after the call; an SDK that is already started is left
    /// alone rather than started again.
    /// </summary>
    bool startGrowthy()
    {
        if (Growthy.Growthy.isStarted())
        {
            return true;
        }
        Growthy.Growthy.start();

        if (Growthy.Growthy.isStarted() == false)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// mid is stored before the editor check, so sendPurchase sees the id even in the editor.
    /// Outside the editor, the login user is set on the SDK before it is started.
    /// </summary>
    public void sendLogin(string _userId, Growthy.Growthy.UserLoginType loginType)
    {
        mid = _userId;
        if (isEditor())
            return;

        Growthy.Growthy.setLoginUser(mid, (int)loginType);

        startGrowthy();
    }


    public void sendProfile(string json)
    {
        if (isEditor())
            return;

        Growthy.Growthy.sendProfile(json, profileSended);
        profileSended = true;
    }

    public void sendPurchase(string productId, string productName, double price, string currency)
    {
        PurchaseInfo temp = new PurchaseInfo();

        temp.productId = productId;
        temp.productName = productName;
        temp.currency = currency;

        // With the SDK initialized, region and mid come from the cached client info and the last
        // login; otherwise fixed fallback values are used.
        if (isInitialized())
        {
            temp.region = info.countryCode;
            temp.mid = mid;
        }
        else
        {
            temp.region = "KR";
            temp.mid = "TEST000001";
        }
        // os is a numeric platform code (1 for iPhone, 2 for Android, 9 for anything else), and
        // each code is paired with a short market code.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                temp.market = "as";
                temp.os = 1;
                break;
            case RuntimePlatform.Android:
                temp.market = "gp";
                temp.os = 2;
                break;
            default:
                temp.market = "no";
                temp.os = 9;
                break;
        }

        string contents = JsonFx.Json.JsonWriter.Serialize(temp);
    }

    public bool isInitialized()
    {
        if (isEditor())
            return false;

        return Growthy.Growthy.isInitialized();
    }

    /// <summary>
    /// In the editor this returns a fixed code. Elsewhere it returns null until initGrowthy has
    /// cached client info, and the upper-cased country code after that.
    /// </summary>
    public string getContryCode()
    {
        if (isEditor())
            return "KR";
        
        if (info == null)
            return null;

        return info.countryCode.ToUpper();
    }


}
