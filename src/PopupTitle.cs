/*
 * Runs the title scene as a state machine: Awake checks Android permissions and picks the starting
 * TitleState, and setTitleState switches panels and starts the work for each state. Control passes
 * from the logo or the language choice into the DataDownloadAndLoad coroutine, which initializes a
 * DataLoader and reads asset bundle and SQLite data while advancing the progress bar, then moves
 * on to login. Login picks guest or SNS from stored PlayerPrefs keys, asks for terms agreement
 * once, and sends a login packet whose response fills GlobalDataManager.UserData before the intro
 * plays and the Episode scene loads. The b_LoggedIn and b_FBLogIn flags stop repeated login taps,
 * and disableEscapeKey is raised in Awake and lowered when the intro ends or is skipped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PopupTitle : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key that records acceptance of the terms popup; an absent key (read as -1) means
	/// the popup must be shown.
	/// </summary>
	private const string termKey = "isTermShow";
	/// <summary>
	/// Phases of the title flow. Only values handled in setTitleState's switch have visible
	/// effects; Animation is just the initial value, and End is set by sendLoginPacket without a
	/// case of its own.
	/// </summary>
	public enum TitleState
	{
		LFLogo = 0,
		DevScreen,
		
		DataLoading,
		SelectLanguage,
		
		Intro,
		
		Animation,

		LoginBtnShow,
		AgreeTerm,
		LoginProcess,
		
		TapScreen,

		End

	};
		
	/// <summary>
	/// Holds the previous state during setTitleState. Starting at Animation means the first call
	/// from Awake does not take the LFLogo music branch.
	/// </summary>
	TitleState titleState = TitleState.Animation;
	
	public GameObject introPanel;
	public GameObject logoPanel;
	public BTLabel txt_ID;
	public BTLabel txt_Token;
	public UIInput uiInput_ID;
	
	public GameObject btn_FBLogin;
	public GameObject btn_GSLogin;
	public GameObject img_Tap;
	public GameObject btn_ResetUserData;
	public GameObject img_BG;
	public UIProgressBar prg_LoadingBar;
	public BTLabel txt_LoadingBar;
	public BTLabel lowQuility;
	public bool skipLogo;
	public GameObject delvelopScreen;

	public GameObject[] serverChoiceBtns;
	public Transform splash;

	/// <summary>
	/// Static so the background camera is created once per run and kept across scene loads;
	/// loadBackCam creates it only while this is null.
	/// </summary>
	static GameObject camObj = null;

	/// <summary>
	/// Set when a login choice is accepted, blocking further login taps until a Facebook failure or
	/// cancel clears it.
	/// </summary>
	bool b_LoggedIn = false;
	/// <summary>
	/// Re-entry guard for doLoginProcess; on the Facebook path it stays true until the success,
	/// fail or cancel callback resets it.
	/// </summary>
	bool b_FBLogIn = false;

	[SerializeField] public string[] serverAddress = {"http://10.70.8.118:3000/api/v0.1/", "http://app-server.example:3000/api/v0.1/", "http://qa-server.example/api/v0.1/"};
	[SerializeField] public string[] dataServerAddress = {"http://203.0.113.10:10002/", "http://203.0.113.10:10002/", "http://qa-download.example/"};

	/// <summary>
	/// Step count for setLoadingProgress; DataDownloadAndLoad reports steps 0 through 5, so the
	/// last step fills the bar.
	/// </summary>
	int maxProgress = 5;
	
	void Awake()
	{
		loadBackCam();

		// If either permission is missing, startup stops here: panels are hidden and the OK popup
		// quits the application.
		if (!UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE) || !UniAndroidPermission.IsPermitted(AndroidPermission.READ_PHONE_STATE))
		{
			// 주소창을 선택한 경우 뒤로가기 키를 누르면 로딩바가 없는 상태로 튕겨버림(어플이 종료되지 않음)
			// 시스템팝업을 넣기 전에 강제로 시간 멈춤
			Time.timeScale = 0;

			logoPanel.SetActive(false);
			delvelopScreen.SetActive(false);
			prg_LoadingBar.gameObject.SetActive(false);
	
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.IgnoreSetSystemText(Localization.Get("NO_PERM"));
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, (obj) =>
			{
				Application.Quit();
			});
		}
		else
		{
			Singleton<Localizer>.instance.getCurrentLocale();// 언어 쿠키 설정을 init

			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			Singleton<SoundManager>.instance.readVolumePreset();
			SetQualitySelectType.forceHighQuality(splash);
			SetQualitySelectType.forceHighQuality(prg_LoadingBar.transform);
			Singleton<Notificator>.instance.InitNotificator();
			Singleton<SoundManager>.instance.importTitleScene();
			Singleton<GrowthyWrapper>.instance.initGrowthy();
			
			// A value of -1 means the pref was never set, so device memory decides; otherwise 1
			// means high resolution and any other value means low.
			int highFlag = PlayerPrefs.GetInt("HighResolution", -1);
			if(highFlag == -1)
			{
				BTBuildHelper.b_HighFlag = checkMemoryAmount();
			}
			else
			{
				BTBuildHelper.b_HighFlag = highFlag == 1 ? true : false;
			}
			
			// SaveBattery equal to 1 caps the frame rate at 30; any other value, including the
			// default 0, gives 60.
			int saveBattery = PlayerPrefs.GetInt("SaveBattery", 0);
			Application.targetFrameRate = saveBattery == 1 ? 30 : 60; 

			// skipLogo goes straight to data loading and so also bypasses the language check in
			// onLogoEnd.
			if(skipLogo)
				setTitleState( TitleState.DataLoading );
			else
				setTitleState (TitleState.LFLogo);

			// Escape stays suppressed through the title flow; OnIntroEnd and onIntroSkip each undo
			// this increment.
			Singleton<PopupManager>.instance.disableEscapeKey++;
		}
	}

	/// <summary>
	/// Returns true only when system memory in MB is strictly above the platform threshold: 1026 on
	/// iOS, 2050 on Android and 2048 elsewhere. For example, an Android device reporting 2048 MB
	/// gets false.
	/// </summary>
	bool checkMemoryAmount()
	{
		int minMemorySize = 2048;
		if(Application.platform == RuntimePlatform.IPhonePlayer)
			minMemorySize = 1026;
		else if(Application.platform == RuntimePlatform.Android)
			minMemorySize = 2050;

		if(SystemInfo.systemMemorySize > minMemorySize)
			return true;
		return false;
	}

	/// <summary>
	/// Reached through Invoke from the LFLogo state. A missing langSelect pref (-1) means no
	/// language was ever chosen, so the language popup comes before data loading.
	/// </summary>
	public void onLogoEnd()
	{
		int figure = PlayerPrefs.GetInt("langSelect", -1);
		if(figure == -1)
			setTitleState(TitleState.SelectLanguage);
		else
			setTitleState(TitleState.DataLoading);
	}

	public void serverTypeClick()
	{
	}

	public void onDevClick()
	{
	}

	/// <summary>
	/// Loads the BackSolidCam prefab only once and keeps it across scenes. Depth -10 makes it draw
	/// before cameras with higher depth, and the zero culling mask means it renders no layers.
	/// </summary>
	public void loadBackCam()
	{
		//BackSolidCam
		if(camObj == null)
		{
			GameObject obj = Resources.Load("BackSolidCam") as GameObject;
			camObj = Singleton<ResourceManager>.instance.Instantiate(obj);
			DontDestroyOnLoad(camObj);
			Camera back = camObj.GetComponent<Camera>();
			back.depth = -10f;
			back.cullingMask = 0;
		}
	}


	/// <summary>
	/// Applies the UI changes and side effects for newState, then records it. Several cases call
	/// this method recursively (LoginBtnShow to AgreeTerm to LoginProcess), and titleState is
	/// assigned only after those inner calls return, so the outermost requested state is what
	/// remains stored.
	/// </summary>
	public void setTitleState (TitleState newState)
	{
		// This checks the state being left, so the home music starts on the first transition out
		// of the logo.
		if (this.titleState == TitleState.LFLogo)
		{
			Singleton<SoundManager>.instance.PlayBGM("bgm_home");
			Singleton<SoundManager>.instance.PlaySound("home_sfx");
		}
		switch (newState)
		{
		case TitleState.LFLogo :
			delvelopScreen.gameObject.SetActive(false);
			introPanel.SetActive(false);
			
			btn_FBLogin.SetActive( false );
			btn_GSLogin.SetActive( false );
			btn_ResetUserData.SetActive( false );
			
			img_Tap.SetActive ( false );
			prg_LoadingBar.gameObject.SetActive(false);
			img_BG.SetActive(false);
			
			logoPanel.SetActive(true);
			// The zero-delay Invoke runs onLogoEnd after this call has returned, so titleState is
			// already LFLogo when onLogoEnd calls setTitleState and the music branch fires.
			Invoke("onLogoEnd", 0.0f);

			break;

		case TitleState.DevScreen :
			logoPanel.gameObject.SetActive(false);
			delvelopScreen.gameObject.SetActive(true);
			break;
		case TitleState.DataLoading :
			Singleton<Notificator>.instance.ClearNotificator();
			
			logoPanel.SetActive(false);
			delvelopScreen.gameObject.SetActive(false);
			introPanel.SetActive(false);
			
			btn_FBLogin.SetActive( false );
			btn_GSLogin.SetActive( false );
			btn_ResetUserData.SetActive( false );
			
			img_Tap.SetActive ( false );
			prg_LoadingBar.gameObject.SetActive(false);
			img_BG.SetActive(true);
			
			// The success path of this coroutine ends by invoking showLoginBtn.
			StartCoroutine(DataDownloadAndLoad());
			
			break;
		case TitleState.SelectLanguage :
			prg_LoadingBar.gameObject.SetActive(false);
			logoPanel.SetActive(false);
			img_BG.SetActive(true);
			showLanguageSelect();
			break;
		case TitleState.LoginBtnShow :
			introPanel.SetActive(false);
			
			img_BG.SetActive(true);
			
			// A stored SNS id takes precedence over a guest key. Either one skips the buttons and
			// goes directly to the terms step, and the login buttons appear only when neither is
			// stored.
			if( PlayerPrefs.GetString("UserSnsID", string.Empty) != string.Empty)
			{
				Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
				setTitleState(TitleState.AgreeTerm);
			}
			else if( PlayerPrefs.GetString("UserKey", string.Empty) != string.Empty)
			{
				Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
				setTitleState(TitleState.AgreeTerm);
			}
			else
			{
				btn_FBLogin.SetActive( true );
				btn_GSLogin.SetActive( true );
			}
			break;

		case TitleState.AgreeTerm :
			btn_FBLogin.SetActive( false );
			btn_GSLogin.SetActive( false );
			btn_ResetUserData.SetActive( false );
			
			// The terms popup appears only while termKey is unset. Its callback first moves on to
			// LoginProcess and then marks the terms as accepted.
			if(PlayerPrefs.GetInt(termKey, -1) == -1)
			{
				PopupTermsOfUse popup = Singleton<PopupManager>.instance.Open<PopupTermsOfUse>();
				popup.init(() => {
					setTitleState(TitleState.LoginProcess);
					PlayerPrefs.SetInt(termKey, 1);
				});
			}
			else
			{
				setTitleState(TitleState.LoginProcess);
			}
			break;

		case TitleState.Intro :
			// On the first viewing (introeverseen unset) the Intro/Skip button under "UI Root" is
			// hidden and the flag is saved, so skipping is possible only on later launches.
			GameObject root = GameObject.Find ("UI Root");
			Transform tr = root.transform;
			Transform skip = tr.Find("Intro/Skip");

			int skipFlag = PlayerPrefs.GetInt("introeverseen", -1);
			if(skipFlag == -1)
			{
				PlayerPrefs.SetInt ("introeverseen", 1);
				skip.gameObject.SetActive(false);
			}

			Singleton<SoundManager>.instance.StopBGM();
			Singleton<SoundManager>.instance.PlayBGM("bgm_intro", false);
			Singleton<SoundManager>.instance.PlaySound("intro_movie_fx");

			img_BG.SetActive(false);
			
			btn_FBLogin.SetActive( false );
			btn_GSLogin.SetActive( false );
			btn_ResetUserData.SetActive( false );
			
			img_Tap.SetActive ( false );
			prg_LoadingBar.gameObject.SetActive(false);

			introPanel.SetActive(true);
			// The intro ends by timer after 19 seconds unless onIntroSkip cancels this Invoke
			// first.
			Invoke("OnIntroEnd", 19F);
			
			break;
		
		case TitleState.LoginProcess :
			doLoginProcess();
			break;
		case TitleState.TapScreen :
			prg_LoadingBar.gameObject.SetActive(false);
			img_Tap.SetActive ( true );
			break;
		}
		
		titleState = newState;
	}
	
	/// <summary>
	/// Invoked 1.5 seconds after loading finishes. The progress bar is hidden after the state
	/// change, which may already have moved on to terms or login.
	/// </summary>
	public void showLoginBtn()
	{
		setTitleState(TitleState.LoginBtnShow);
		prg_LoadingBar.gameObject.SetActive(false);

	}

	public void showLanguageSelect()
	{
		PopupSettingLang popup = Singleton<PopupManager>.instance.Open<PopupSettingLang>();
		// Both callbacks point to LanguageSelectComplete, so either outcome of the popup records
		// the choice and continues to data loading.
		popup.Init(LanguageSelectComplete, LanguageSelectComplete);
	}
	void LanguageSelectComplete()
	{
		PlayerPrefs.SetInt("langSelect", 1);
		setTitleState(TitleState.DataLoading);
	}
	void Start ()
	{
		Singleton<SceneManager>.instance.closeLoadingPopup ();
	}
	

	/// <summary>
	/// Guest login asks for confirmation first. b_LoggedIn and the login type are set only inside
	/// the popup callback, not when the popup opens.
	/// </summary>
	public void Clicked_GuestLogin ()
	{
		if( b_LoggedIn ) return;
		
		PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, new System.Action<GameObject>((GameObject obj)=>
		{
			b_LoggedIn = true;
			Singleton<UIManager>.instance.loginType = LOGINTYPE.GUEST;
			
			setTitleState(TitleState.AgreeTerm);
		}));
		popup.SetSystemText ("POP_GUESTLOGIN_ING");
	}
	
	/// <summary>
	/// Facebook login skips the confirmation and goes straight to the terms step.
	/// </summary>
	public void Clicked_FacebookLogin ()
	{
		if( b_LoggedIn ) return;
		
		b_LoggedIn = true;
		Singleton<UIManager>.instance.loginType = LOGINTYPE.FACEBOOK;
		setTitleState(TitleState.AgreeTerm);
	}

	/// <summary>
	/// The guest path starts Cor_Start and releases the guard at once. The Facebook path keeps
	/// b_FBLogIn set until one of the three callbacks passed to InitFaceBook clears it.
	/// </summary>
	void doLoginProcess()
	{
		if (b_FBLogIn)
		{
			return;
		}
		b_FBLogIn = true;
		
		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
		{
			StartCoroutine(Cor_Start() );
			b_FBLogIn = false;
		}
		else if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
		{
			Singleton<SocialFacebook>.instance.InitFaceBook(onFacebookSuccess, onFacebookFail, onFacebookCancel);
		}
	}

	/// <summary>
	/// Stores the Facebook id and access token AES-encrypted with Const.pk and deletes any guest
	/// key, so LoginBtnShow will choose SNS on the next launch. Then it starts the login coroutine.
	/// </summary>
	public void onFacebookSuccess()
	{
		GlobalDataManager.UserData.userSnsID = SocialFacebook.UserFB_Id;
		PlayerPrefs.SetString("UserSnsID", AES.AESEncrypt256(SocialFacebook.UserFB_Id, Const.pk));
		PlayerPrefs.SetString("UserSnsToken", AES.AESEncrypt256(SocialFacebook.UserFB_AccessToken, Const.pk));
		PlayerPrefs.DeleteKey("UserKey");
		
		StartCoroutine(Cor_Start());
		b_FBLogIn = false;
	}
	
	/// <summary>
	/// A failure clears both stored identities and returns to the login buttons with both guards
	/// released.
	/// </summary>
	public void onFacebookFail()
	{
		onResetUserData();
		setTitleState(TitleState.LoginBtnShow);
		b_LoggedIn = false;
		b_FBLogIn = false;
	}
	/// <summary>
	/// Unlike a failure, a cancel removes only the SNS id and leaves any stored guest key in place.
	/// </summary>
	public void onFacebookCancel()
	{
		PlayerPrefs.DeleteKey("UserSnsID");
		setTitleState(TitleState.LoginBtnShow);
		b_LoggedIn = false;
		b_FBLogIn = false;
	}

	/// <summary>
	/// Waits one frame and then 0.5 through DelayOperation. It decrypts the stored id for the
	/// current login type into uiInput_ID, leaving it empty if nothing is stored, falls back to a
	/// default character code, and sends the login packet.
	/// </summary>
	IEnumerator Cor_Start ()
	{
		yield return null;
		
		Singleton<UIManager>.instance.DelayOperation(0.5f, () =>
		                                             {
			if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
			{
				string mid = PlayerPrefs.GetString("UserKey");
				mid = string.IsNullOrEmpty (mid) ? string.Empty : AES.AESDecrypt256 (mid, Const.pk);
				uiInput_ID.value = mid;
			}
			else
			{
				string snsid = PlayerPrefs.GetString("UserSnsID");
				snsid = string.IsNullOrEmpty(snsid) ? string.Empty : AES.AESDecrypt256 (snsid, Const.pk);
				uiInput_ID.value = snsid;
			}

			GlobalDataManager.UserData.userCharCode = PlayerPrefs.GetString("UserCharCode", "C_CH01_001");

			//Login Packet
			sendLoginPacket();
		});
	}

	/// <summary>
	/// True only for the country codes KR, JP and TW.
	/// </summary>
	public bool isHighQuility(string ccode)
	{
		if(ccode == "KR" || ccode =="JP" || ccode == "TW")
			return true;
		return false;
	}
	/// <summary>
	/// Waits 2 seconds, sets the language from the Language pref (default EN), runs
	/// DataLoader.Init, then branches on loadingStatus. Timeout and failure statuses show a
	/// localized popup whose OK reloads the Title scene. The done status reads the data in five
	/// progress steps and then shows login.
	/// </summary>
	IEnumerator DataDownloadAndLoad()
	{
		yield return new WaitForSeconds(2F);
		
		Localization.localizationHasBeenSet = false;
		Localization.language = PlayerPrefs.GetString("Language", "EN");
		
		prg_LoadingBar.gameObject.SetActive(true);
		// Re-renders the low-quality label with the font for the language just set, using its
		// UILocalize key.
		UILocalize local = lowQuility.GetComponent<UILocalize>();
		string text = Localization.Get(local.key);
		lowQuility.forceFont(text);
			
		DataLoader loader = new DataLoader();

		//1 : 초기화 
		yield return loader.Init();
		
		// On timeout, the loader prefs are reset only when the user confirms, before the SQLite
		// data is destroyed and Title reloads.
		if (loader.loadingStatus == LoadingStatus.timeOut)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, new System.Action<GameObject>((GameObject obj)=>
			{
				//초기화
				loader.resetPrefs();
				MasterData.instance.DestroySqlite();
				Singleton<SceneManager>.instance.ChangeScene("Title", null);
			}));
			string message;
			
			switch(Singleton<Localizer>.instance.getCurrentLocale())
			{
			case Localizer.Locale.KR:
				message = "서버 접속 시간이 오래되어\n처음으로 돌아갈게요.";
				break;
			case Localizer.Locale.JP:
				message = "サーバとの接続が切れました。\nタイトル画面に戻ります。";
				break;
			case Localizer.Locale.TW:
				message = "伺服器連線逾時,返回起始畫面";
				break;
			default:
				message = "Server connection timed out.\nReturning to the initial screen...";
				break;
			}
			
			popup.IgnoreSetSystemText(message);
		}
		else if (loader.loadingStatus == LoadingStatus.failDownloadFile || loader.loadingStatus == LoadingStatus.failDownloadFileList)
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, new System.Action<GameObject>((GameObject obj)=>
			{
				MasterData.instance.DestroySqlite();
				Singleton<SceneManager>.instance.ChangeScene("Title", null);
			}));
			string message = null;

			switch(Singleton<Localizer>.instance.getCurrentLocale())
			{
			case Localizer.Locale.KR:
				message = "다운로드에 실패했어요! \n다시 시도합니다.";
				break;
			case Localizer.Locale.JP:
				message = "ダウンロードに失敗しました！\n やり直します。";
				break;
			case Localizer.Locale.TW:
				message = "下載失敗！\n請重試。";
				break;
			default:
				message = "Download failed. \nRetrying...";
				break;
			}

			popup.IgnoreSetSystemText(message);
		}
		else if (loader.loadingStatus != LoadingStatus.done) 
		{
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, new System.Action<GameObject>((GameObject obj)=>
			{
				MasterData.instance.DestroySqlite();
				Singleton<SceneManager>.instance.ChangeScene("Title", null);
			}));
			string message;
			
			switch(Singleton<Localizer>.instance.getCurrentLocale())
			{
			case Localizer.Locale.KR:
				message = "다운로드에 실패했어요! \n다시 시도합니다.";
				break;
			case Localizer.Locale.JP:
				message = "ダウンロードに失敗しました！\n やり直します。";
				break;
			case Localizer.Locale.TW:
				message = "下載失敗！\n請重試。";
				break;
			default:
				message = "Download failed. \nRetrying...";
				break;
			}
			
			popup.IgnoreSetSystemText(message);
			
			loader.resetPrefs();
			MasterData.instance.DestroySqlite();
		}
		else
		{
			// Each step is followed by yield return null so the bar can repaint between heavy
			// calls. The Read calls run before the load calls that take dic_AssetBundle and
			// dic_Sqlite.
			setLoadingProgress(0);
			
			yield return null;
			
			// When local assets are in use, reading asset bundles from the server file list is
			// skipped.
			if (BTBuildHelper.b_UsingLocalAsset == false)
			{
				AssetBundleData.instance.ReadAssetBundle(loader.serverFileList);
			}
			
			setLoadingProgress(1);
			
			yield return null;
			
			MasterData.instance.ReadSqlite(loader.serverFileList);

			setLoadingProgress(2);
			
			yield return null;
			
			AssetBundleData.instance.loadDataFromAssetBundle(AssetBundleData.instance.dic_AssetBundle);

			setLoadingProgress(3);
			
			yield return null;
			
			MasterData.instance.loadDataFromSqlite(MasterData.instance.dic_Sqlite);
			
			setLoadingProgress(4);
			
			yield return null;
			
			// The SQLite data is released only after its contents were loaded in the previous
			// step.
			MasterData.instance.DestroySqlite();

			setLoadingProgress(5);
			
			yield return null;
			
			MasterData.instance.gameDataVersion = loader.serverFileList.gamedata_version;
			
			loader = null; //Loader 카운터 놓기
			
			Singleton<Purchaser>.instance.InitializePurchasing();
			
			// After this delay, LoginBtnShow may continue automatically to terms if an identity is
			// stored.
			Invoke("showLoginBtn", 1.5F);
		}
	}
	
	
	/// <summary>
	/// Sets End first, so the state stays End even when the method returns early. On the SNS path
	/// an empty uiInput_ID stops here without sending a request. On both paths b_TitleLogin is set
	/// and the intro starts only inside the request callback.
	/// </summary>
	public void sendLoginPacket()
	{
		setTitleState (TitleState.End);
		string id = string.Empty;
		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
		{
			id = GlobalDataManager.UserData.mid;
		}
		else
		{
			if (uiInput_ID.value.Equals (string.Empty))
			{
				//아이디가 입력되지 않으면 못넘어 감										
				return;
			}
			id = GlobalDataManager.UserData.userSnsID;
		}
		
		if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
		{
			RequestGuestLogin(() =>
			{
				Singleton<UIManager>.instance.b_TitleLogin = true;
				setTitleState (TitleState.Intro);
			});
		}
		else
		{
			RequestSNSLogin(2, () =>
			{
				Singleton<UIManager>.instance.b_TitleLogin = true;
				setTitleState (TitleState.Intro);
			});
		}
	}
	
	/// <summary>
	/// Turns a step into a fraction of maxProgress. For example, step 3 gives 3/5 = 0.6 and the
	/// label "Read Data... (3/5)".
	/// </summary>
	public void setLoadingProgress(int curVal)
	{
		float curProgress = (float)curVal / (float)maxProgress;
		prg_LoadingBar.value = curProgress;
		
		txt_LoadingBar.text = string.Format("Read Data... ({0}/{1})" , curVal, maxProgress );
	}
	
	/// <summary>
	/// Uses float division, so a Max of 0 gives NaN or infinity instead of throwing. For example, 4
	/// of 10 gives 0.4.
	/// </summary>
	public void SetDownloadProgress(int CurCnt, int Max )
	{
		float curProgress = (float)CurCnt / (float)Max;
		prg_LoadingBar.value = curProgress;
		
		txt_LoadingBar.text = string.Format("Download Data... ({0}/{1})" , CurCnt, Max );
	}
	
	/// <summary>
	/// Same calculation as SetDownloadProgress with a Load label; 2 of 8 gives 0.25.
	/// </summary>
	public void SetLoadProgress(int CurCnt, int Max )
	{
		float curProgress = (float)CurCnt / (float)Max;
		prg_LoadingBar.value = curProgress;
		
		txt_LoadingBar.text = string.Format("Load Data... ({0}/{1})" , CurCnt, Max );
	}
	
	/// <summary>
	/// With both keys removed, the next LoginBtnShow shows the login buttons instead of continuing
	/// automatically.
	/// </summary>
	public void onResetUserData()
	{
		PlayerPrefs.DeleteKey("UserKey");
		PlayerPrefs.DeleteKey("UserSnsID");
	}

	/// <summary>
	/// Cancelling the timed OnIntroEnd keeps the escape counter decrement and the scene change to
	/// one each. The front guard is on for 0.3 seconds before Episode loads.
	/// </summary>
	public void onIntroSkip()
	{
		CancelInvoke("OnIntroEnd");
		Singleton<PopupManager>.instance.disableEscapeKey--;
		
		Singleton<SoundManager>.instance.StopBGM();
		Singleton<SoundManager>.instance.StopSound("intro_movie_fx");
		
		StartCoroutine(CorIntroSkip());
	}
	IEnumerator CorIntroSkip()
	{
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3F);
		Singleton<PopupManager>.instance.enableFrontGuard(false);
		Singleton<SceneManager>.instance.ChangeScene("Episode", null);
	}

	/// <summary>
	/// Timer path of the intro; its decrement matches the increment made in Awake.
	/// </summary>
	public void OnIntroEnd()
	{
		Singleton<PopupManager>.instance.disableEscapeKey--;
		
		Singleton<SceneManager>.instance.ChangeScene("Episode", null);
	}

	/// <summary>
	/// Sends the Facebook id and token, the caller's userType (sendLoginPacket passes 2), OS code,
	/// region and locale. The response fills UserData and the network hmac key, saves the entered
	/// id encrypted, and queues any skill reward. Then it sends the SNS friend list, and callback
	/// runs only after that reply, once list_SNSFriendInfo has been cleared.
	/// </summary>
	public void RequestSNSLogin(int type, System.Action callback = null)
	{
		ToS_login reqPacket = new ToS_login();
		reqPacket.snsId = SocialFacebook.UserFB_Id;
		reqPacket.snsAccessToken = SocialFacebook.UserFB_AccessToken;
		reqPacket.userType = type;
		reqPacket.guestInfo = null;
		reqPacket.osType = getOsCode();
		reqPacket.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		reqPacket.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();
		
		GlobalDataManager.UserData.userSnsID = uiInput_ID.value;

		Singleton<NetworkManager>.instance.sendPacket(reqPacket, (res) =>
		{
			ToC_login resPacket = res as ToC_login;
			
			txt_ID.text 	= Singleton<UIManager>.instance.StringAdder("User ID = ", resPacket.userId.ToString());
			txt_Token.text 	= resPacket.accessToken;
			// A prologFlag of 0 sets tutorial step 0; any other value sets -1.
			TutorialManager.type1Step   = (TutorialManager.Type1Step)(resPacket.prologFlag == 0 ? 0 : -1);
			
			GlobalDataManager.UserData.userID 		= resPacket.userId;
			GlobalDataManager.UserData.accessToken	= resPacket.accessToken;
			GlobalDataManager.UserData.gameId		=	resPacket.gameId;
			GlobalDataManager.UserData.mid			=	resPacket.mid;
			
			Singleton<NetworkManager>.instance.hmac	= StringHelper.Base64DecodingToBytes(resPacket.hmacKey);

			Singleton<UIManager>.instance.isFlistExpired = resPacket.isFlistExpired;

			// Saving the SNS id and deleting UserKey leaves a single stored identity for
			// LoginBtnShow to pick up.
			PlayerPrefs.SetString("UserSnsID",  AES.AESEncrypt256(uiInput_ID.value, Const.pk));
			PlayerPrefs.DeleteKey("UserKey");

			if(resPacket.skillReward != null)
				Singleton<UIManager>.instance.list_Alarm.Add(resPacket.skillReward);

			ToS_friendlist reqPacket2 = new ToS_friendlist();
			reqPacket2.friends = Singleton<UIManager>.instance.list_SNSFriendInfo;

			Singleton<NetworkManager>.instance.sendPacket(reqPacket2, (response) =>
			{
				Singleton<UIManager>.instance.list_SNSFriendInfo.Clear();
				
				if (callback != null)
				{
					callback();
				}
			});
		});

	}

	/// <summary>
	/// Platform code sent to the server: 1 for Android, 2 for iOS and 3 for any other platform,
	/// including the editor.
	/// </summary>
	public static int getOsCode()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			return 1;
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return 2;
		}
		return 3;
	}
	
	/// <summary>
	/// Sends the mid from uiInput_ID, which is empty for a first-time guest. The mid the server
	/// returns is stored encrypted as UserKey and UserSnsID is removed, so the next launch logs in
	/// as guest. The callback runs right away, with no friend list request.
	/// </summary>
	public void RequestGuestLogin(System.Action callback = null)
	{
		ToS_guestlogin reqPacket = new ToS_guestlogin();
		reqPacket.mid = uiInput_ID.value;
		reqPacket.osType = getOsCode();
		reqPacket.region = Singleton<GrowthyWrapper>.instance.getContryCode();
		reqPacket.language = Singleton<Localizer>.instance.getCurrentLocale().ToString();


		Singleton<NetworkManager>.instance.sendPacket(reqPacket, (res) =>
		{
			ToC_guestlogin resPacket = res as ToC_guestlogin;
			
			txt_ID.text 	= Singleton<UIManager>.instance.StringAdder("User ID = ", resPacket.userId.ToString());
			txt_Token.text 	= resPacket.accessToken;
			TutorialManager.type1Step	= (TutorialManager.Type1Step)(resPacket.prologFlag == 0 ? 0 : -1);
			
			GlobalDataManager.UserData.userID 		= resPacket.userId;
			GlobalDataManager.UserData.accessToken	= resPacket.accessToken;
			GlobalDataManager.UserData.mid			=	resPacket.mid;
			GlobalDataManager.UserData.gameId		=	resPacket.gameId;
			
			Singleton<NetworkManager>.instance.hmac		= StringHelper.Base64DecodingToBytes(resPacket.hmacKey);
			
			PlayerPrefs.SetString("UserKey", AES.AESEncrypt256(resPacket.mid, Const.pk));
			PlayerPrefs.DeleteKey("UserSnsID");

			if (callback != null)
			{
				callback();
			}
		});		
	}

}

/// <summary>
/// Nested friend list shape: a data list of entries, each with an id, a name and a picture that
/// wraps a url and a silhouette flag.
/// </summary>
public class FBFriendData
{
	public List<FBData> data;
	public object paging;
}

public class FBData
{
	public string id;
	public string name;
	public FBPicture picture;
}
public class FBPicture
{
	public FBPictureData data;
}

public class FBPictureData
{
	public bool is_silhouette;
	public string url;
}

/// <summary>
/// Flattened friend record that holds the picture url directly, without going through FBPicture and
/// FBPictureData.
/// </summary>
public class FBFriendInfo
{
	public string id;
	public string name;
	public string url;
}
