using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityStandardAssets.ImageEffects;
public class PopupManager : Singleton< PopupManager >
{
	public PopupLoading loading;
	private	PopupWait 		wait;
	private	BoxCollider		boxCollider;
	private	BoxCollider		frontBoxCollider;
	
	[HideInInspector]
	public	PanelUITop		panelUITop;
	[HideInInspector]
	public	Transform		frontPanel;

	public	List<GameObject>											openPopups		= new List<GameObject>();
	public	Dictionary<string, GameObject>								dic_Popup		= new Dictionary<string, GameObject>();
	public	System.Action 												onEscapeAction	= null;
	public	int															disableEscapeKey = 0;
	public	List<UnityStandardAssets.ImageEffects.BlurOptimized>		blurs			= new List<UnityStandardAssets.ImageEffects.BlurOptimized>();
	
	private	int 							guardCount			= 0;	
	private	int 							frontGuardCount		= 0;	

	public	bool							_showDebugPanel = false;
	private	UILabel							debugLabel		= null;
	private	List<string>					debugStrs		= new List<string>();
	private	int								debugLineCount	= 0;
	private	bool							debugTouchStart	= false;
	private	float							startTime		= 0.0f;
	private	const int	 					debugStrCount	= 10;
	
	//=====================================================================================
	/// 생성자
	//=====================================================================================
	public PopupManager()
	{
	}
	
	/// 반드시 호출(PopupManager가 Hierachy상에 등록되어있으면 안되므로)
	protected override void Awake()
	{
		base.Awake();
		
		var uiRoot = GameObject.Find("UI Root");
		transform.localScale = uiRoot.transform.localScale;

		Application.logMessageReceived += HandleLog;

		NetworkManager.instance.onRequestError += onRequestError;

		boxCollider = transform.Find("BoxCollider").GetComponent< BoxCollider >();
		boxCollider.gameObject.SetActive(false);
		
		frontPanel = transform.Find("FrontPanel");
		frontBoxCollider = frontPanel.Find("BGCollider").GetComponent< BoxCollider >();
		frontBoxCollider.enabled = false;

		debugLabel = frontPanel.Find("DebugLabel").GetComponent<UILabel>();
		showDebugPanel(_showDebugPanel);

		initPopupManager();
	}

	void OnDestroy()
	{
		Application.logMessageReceived -= HandleLog;
		NetworkManager.instance.onRequestError -= onRequestError;
	}

	//=====================================================================================
	/// Escape 치면 맨위 Popup을 Close합니다.
	//=====================================================================================
	void Update()
	{
		if( Input.GetKeyUp( KeyCode.Escape ) )
		{
			if( disableEscapeKey != 0 )
				return;
			
			onEscape() ;
		}
#if !UNITY_EDITOR
		if(Input.touchCount == 3)
		{
			if(debugTouchStart == false)
			{
				debugTouchStart = true;
				startTime = Time.time;
			}
			else
			{
				float curTime = Time.time - startTime;
				if(curTime >= 10.0f)
				{
					debugTouchStart = false;
					PopupManager.instance.showDebugPanel(true);
				}
			}
		}
		else
		{
			debugTouchStart = false;
		}
#endif

	}
	//=====================================================================================
	/// 팝업창을 전부 닫습니다.
	//=====================================================================================
	public void closeAllPopup()
	{
		for( int i = openPopups.Count - 1; i >= 0; --i )
		{
			var popup = openPopups[i];				
			Close(popup);
		}
	}
	
	public void initPopupManager()
	{
		if( panelUITop == null )
		{
			var prefab = Resources.Load< GameObject >( string.Format( "Prefabs/Popup/Panel_UITop" ) );
			panelUITop = ResourceManager.instance.Instantiate( prefab, transform, false, false ).GetComponent< PanelUITop >();
		}
	}
	//=====================================================================================
	/// ESC 대용 : 최상단 팝업 닫기
	//=====================================================================================
	public void onEscape()
	{
		if( openPopups.Count != 0 )
		{
			var topPopup = openPopups[ openPopups.Count - 1 ];
		
			if(topPopup.GetComponent<PrologueUI>() != null || topPopup.GetComponent<PopupGacha>() != null)
				return;
		
			//=====================================================================
			var popupSystem = topPopup.GetComponent< PopupSystem >();
			if( popupSystem != null )
			{
				switch(popupSystem.type)
				{
				case SYSTEMPOPUP_TYPE.SYSTEM_OK:
				case SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN:
					if( popupSystem.onClickedOk != null )
						popupSystem.onClickedOk.Invoke(topPopup);					
					break;
				default:
					if( popupSystem.onClickedClose != null )
						popupSystem.onClickedClose.Invoke(topPopup);
					else
					{
						if( popupSystem.onClickedOk != null )
							popupSystem.onClickedOk.Invoke(topPopup);
					}
					break;
				}
			}
			//=====================================================================
			// 보상 팝업
			var popupReward = topPopup.GetComponent< PopupReward >();
			if( popupReward != null )
			{
				if( popupReward.onOkayAction != null )
					popupReward.onOkayAction();
			}

			//=====================================================================
			Close( topPopup );
		}
		else
		{
			if( onEscapeAction != null )
				onEscapeAction();
		}
	}

	//=====================================================================================
	public T FindPopup< T >()
	{
        string key = typeof(T).ToString();
		GameObject go = null;
		dic_Popup.TryGetValue(key, out go);
		if( go == null )
			return default(T);

        return go.GetComponent<T>();
	}
	public T FindOpenPopup< T >()
	{
		foreach( var go in openPopups )
		{
        	if(go.GetComponent<T>() != null)
				return go.GetComponent< T >();
		}

        return default(T);
	}


	//=====================================================================================
	/// 팝업창을 익셉션 없이 
	//=====================================================================================
	public T Open< T >( bool ignoreBlur = false ) where T : class
	{
		if( typeof( T ) == typeof( PopupLoading ) )
		{
			if( loading == null )
			{
                var prefab = Resources.Load<GameObject>(string.Format("Prefabs/Popup/PopupLoading"));
				loading = Instantiate( prefab, transform ).GetComponent< PopupLoading >();
				
				GOHelper.setLayerRecursive(loading.gameObject, LayerMask.NameToLayer("PopupLayer"));
			}

			loading.gameObject.SetActive( true );
			return loading as T;
		}
		else if( typeof( T ) == typeof( PopupWait ) )
		{
			if( wait == null )
			{
				var prefab = Resources.Load< GameObject >( "Prefabs/Popup/PopupWait" );
				var newGO = ResourceManager.instance.Instantiate( prefab, frontPanel, false, false );
				wait = newGO.GetComponent< PopupWait >();
			}

			wait.gameObject.SetActive( true );
			return wait as T;
		}

		//=====================================================================================
		// 팝업창의 프리팹 경로는 "Resources/Prefabs/Popup/{팝업창 클래스명}"
		//=====================================================================================
        string key = typeof( T ).ToString();
		GameObject go = null;
		if( key == null )
		{
			foreach( var dicPopup in dic_Popup )
			{
				T tempGO = dicPopup.Value.GetComponent<T>();
				if( tempGO != null )
				{
					go = dicPopup.Value;
					break;
				}
			}
		}
		else
			dic_Popup.TryGetValue(key, out go);
		if(go != null && go.activeSelf)
			return (T)((object)go.GetComponent< T >());

		//=====================================================================================
		if(go == null)
		{
			var prefab = Resources.Load< GameObject >( string.Format( "Prefabs/Popup/{0}", key ) );
			if( prefab == null )
				return ( T )( ( object )null );
			
			//=====================================================================================
			// GameObject에 붙여진 T값을 검사한다. 
			if( prefab.GetComponent< T >() == null )
				return ( T )( ( object )null );
				
			go = ResourceManager.instance.Instantiate(prefab, transform, false, false);
			dic_Popup.Add(key, go);
		}
		
		go.SetActive(true );
		GOHelper.setLayerRecursive(go, LayerMask.NameToLayer("PopupLayer"));
		//=====================================================================================
		// guard가 먼저 올라온 다음에 팝업창을 띄우는 부분
		
		if(openPopups.Contains(go) == false)
		{
			openPopups.Add( go );
		}
        
        enableGuard( true );
		go.SendMessage("onPopupOpen", SendMessageOptions.DontRequireReceiver);
        return go.GetComponent< T >();
	}

	public void activeBlur(bool active)
	{
	}

	//=====================================================================================
	/// 생성된 Popup을 닫는다.
	//=====================================================================================
	public void Close< T >( float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false )
	{
		if( typeof( T ) == typeof( PopupWait ) )
		{
			Close( wait.gameObject, _delay, callback, ignoreCloseMsg );
			return;
		}
		if( typeof( T ) == typeof( PopupLoading ) )
		{
			if( loading != null )
				Close( loading.gameObject, _delay, callback, ignoreCloseMsg );
			return;
		}
		//=====================================================================================
		Close( typeof( T ).ToString(), _delay, callback, ignoreCloseMsg );
	}
	
	//=====================================================================================
	public void Close( GameObject _go, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false)
	{
		if( _delay == 0.0f )
		{
			doClose( _go, callback, ignoreCloseMsg );
			return ;
		}
		
		StartCoroutine( Cor_Close( _go, _delay, callback, ignoreCloseMsg ) );
	}
	//=====================================================================================
	public void Close( string _popupName, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false)
	{
		GameObject gameObject;
		bool success = dic_Popup.TryGetValue(_popupName, out gameObject );
		if(!success) return;
		
		Close( gameObject, _delay, callback, ignoreCloseMsg);
	}

	//=====================================================================================
	/// Close() 대리 : 실제로 해당 팝업창을 닫는 처리
	//=====================================================================================	
	System.Collections.IEnumerator Cor_Close( GameObject _go, float _delay = 0.0f, Action callback = null, bool ignoreCloseMsg = false)
	{
		if( _delay != 0.0f )
			yield return new WaitForSecondsRealtime( _delay );
		
		doClose( _go, callback, ignoreCloseMsg );
	}
	
	//=====================================================================================
	/// Close() 대리 : 실제로 해당 팝업창을 닫는 처리
	//=====================================================================================	
	void doClose( GameObject _go, Action callback, bool ignoreCloseMsg = false)
	{
		bool wasOpen = openPopups.Remove(_go);
		
		// popupclose로 일정 시간 후 다시 guard가 풀리는 팝업을 띄우는 경우가 존재함
		if(!ignoreCloseMsg)
			_go.SendMessage("onPopupClose", SendMessageOptions.DontRequireReceiver );
		_go.SetActive( false );
		
		bool destroyed = false;
		if (_go.GetComponent<PopupLoading>() != null)
		{
			GameObject.Destroy(_go);
			destroyed = true;
			loading = null;
		}
		
		if (_go.GetComponent<PopupWait>() != null)
		{
			GameObject.Destroy(_go);
			destroyed = true;
			wait = null;
			destroyed = true;
		}

		if(!destroyed && wasOpen)
		{
			// Close하면서 다시 guard 가 필요한 상황이 있으므로 guard check는 push, pop 후에 하고, destroy된 경우는 return 시킨다.
			enableGuard(false);
		}
		
		if( callback != null )
			callback();
	}

	//=====================================================================================
	/// 오류 로그 발생 시 오류 팝업 처리
	//=====================================================================================
	public void HandleLog(string logString, string stackTrace, LogType type)
	{
		if( type == LogType.Exception || type == LogType.Error )
		{
			// 오류 로그 뿌려주기
			string log = string.Format( "logType : {0}\n{1}\n{2}", type, logString, stackTrace );
			Debug.Log(log);
			PopupManager.instance.setDebugText(log);

#if !UNITY_EDITOR
			string strError = null;
			PopupSystem newPopup = PopupManager.instance.Open< PopupSystem >();
			switch(Localizer.instance.getCurrentLocale())
			{
			case Localizer.Locale.KR :
				strError = "데이터 로드에 실패했어요.\n게임 종료 후 다시 접속해 주세요.";
				break;
			case Localizer.Locale.JP :
				strError = "データの読み込みに失敗しました。\nゲームを終了してから\n再アクセスしてください。";
				break;
			case Localizer.Locale.TW :
				strError = "數據加載失敗\n請關閉遊戲之後，重新運行遊戲";
				break;
			default:
				strError = "Fail to load Data.\nDALVANO is now closing.\nPlease, try again.";
				break;
			}
			newPopup.IgnoreSetSystemText(strError);
			newPopup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (GameObject obj) =>
              	{
					GlobalDataManager.ClearUserData();
					Application.Quit();
              	});
#endif
		}
	}
	
	public void onRequestError(ToS_Base req, NetworkManager.ErrorReason errorReason, System.Object errorData, System.Action<ToC_Base> callback )
	{
		string errorMessage = string.Empty;
		Action<GameObject> onOk = null;
		ToC_Error tocError = null;
		if(errorReason == NetworkManager.ErrorReason.timeout)
		{
			errorMessage = "ERROR_NETWORK";
			onOk = (obj) => {
				NetworkManager.instance.sendPacket(req, callback);
			};
		}
		else if(errorReason == NetworkManager.ErrorReason.packetParsingError)
		{
			errorMessage = "ERROR_NETWORK";
			onOk = (obj) => {
				GlobalDataManager.ClearUserData();
				SceneManager.instance.ChangeScene("Title");
			};
		}
		else if(errorReason == NetworkManager.ErrorReason.serverError)
		{
			string jsonClassName = string.Format("ToC_{0}", "Error");
			System.Type type = System.Type.GetType(jsonClassName);
			try
			{
				tocError = JsonReader.Deserialize(errorData.ToString(), type) as ToC_Error;
			}
			catch (System.Exception){
				errorMessage = "ERROR_UNKNOWN";
			}
			if (errorMessage == "ERROR_UNKNOWN"){
				// 우선 ERROR_UNKNOWN 메시지만 보여준다.
			}
			else{
				errorMessage = tocError.errMsg;
				switch(tocError.errCode)
				{
				case 20001: // Invalid access token
				case 20002: // Invalid Terminal ID
				case 20003: // Expired AccessToken
				case 20004: // Expired TmpAccessToken
				case 20005: // Invalid UserSeq
					{
						onOk = (obj) => {
							GlobalDataManager.ClearUserData();
							SceneManager.instance.ChangeScene("Title");
						};
					}
					break;
				case 20012: // api로 넘어옴.
				{
					errorMessage = "ERROR_NEED_RESOURCE_UPDATE";
					onOk = (obj) => {
						GlobalDataManager.ClearUserData();
						SceneManager.instance.ChangeScene("Title");
					};
				}
					break;
				case 20013: // Need App update
					{
						errorMessage = "ERROR_NEED_APP_UPDATE";
						string url = tocError.errMsgEx;
						onOk = (obj) => {
							Application.OpenURL(url); 
							Application.Quit();
						};
					}
					break;
				case 20014:
					{
						var popup = 
							this.Open<PopupSystem>();
						popup.Init(SYSTEMPOPUP_TYPE.SERVER_MAINTAINANCE, false, 0,
							()=> {
								string lang = string.Empty;
				                switch (Localizer.instance.getCurrentLocale())
				                {
					            case Localizer.Locale.KR:
						            lang = "kr";
						            break;
					            case Localizer.Locale.EN:
						            lang = "en";
						            break;
					            case Localizer.Locale.TW:
						            lang = "tw";
						            break;
					            case Localizer.Locale.JP:
						            lang = "jp";
						            break;
				                }
								string url = string.Format("{0}?lang={1}",tocError.errMsgEx,lang);
								Application.OpenURL(url); 
								Application.Quit();
							},
							(obj)=> {
								Application.Quit();
							}
						);
						popup.SetSystemText(errorMessage);
					}
					return;
				}
			}
		}
		else if(errorReason == NetworkManager.ErrorReason.unknown )
		{
			errorMessage = "ERROR_UNKNOWN";
		}
		else if(errorReason == NetworkManager.ErrorReason.wwwError )
		{
			errorMessage = "ERROR_NETWORK";
			onOk = (obj) => {
				GlobalDataManager.ClearUserData();
				SceneManager.instance.ChangeScene("Title");
			};
		}
		
		var popupOk = PopupManager.instance.Open< PopupSystem >();
		popupOk.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, onOk);
        popupOk.SetSystemText( errorMessage );
	}

	void OnApplicationQuit() {
		MasterData.instance.DestroySqlite();
	}

	public void addBlur(GameObject obj)
	{
		Camera cam = obj.GetComponent<Camera>();
		if (cam == null)
		{
			return;
		}
		addBlur(cam);
	}

	public void addBlur(Transform obj)
	{
		addBlur(obj.gameObject);
	}

	public void addBlur(Camera camera)
	{
		BlurOptimized blur = camera.GetComponent<BlurOptimized>();
		if (blur == null)
		{
			return;
		}

		blurs.Add(blur);
		blur.enabled = false;
	}

	public IEnumerator beforeChangeScene()
	{
		for(int i=0; i< openPopups.Count; i++)
		{
			enableGuard(false);
			yield return null;
		}
		foreach( var kvp in dic_Popup)
		{
			GameObject.Destroy(kvp.Value);
			yield return null;
		}
		
		GameManager.cleanup();
		yield return null;

		dic_Popup.Clear();
		blurs.Clear();
		openPopups.Clear();
		
		if (panelUITop != null)
		{
			GameObject.Destroy(panelUITop.gameObject);
			panelUITop = null;
		}
		yield return AssetBundleData.instance.destroyAssetBundle(true);
		EpisodeManager.clearEpisodeManger();
		CharacterSceneManager.ClearCharacterManager();
		UIManager.instance.ClearList();		
	}

	public void afterChangeScene()
	{
	}
		
	public void showTopPanel(bool active = true)
	{
		panelUITop.gameObject.SetActive(active);
		panelUITop.showCoin(true);
		panelUITop.showHeart(true);
		panelUITop.showRuby(true);
		if(active)
			panelUITop.SetTopUI();
	}



	//=====================================================================================
	public void	enableFrontGuard( bool enable = true )
	{
		if( enable == true )		
			++frontGuardCount ;	
				
		if( enable == false )		
			--frontGuardCount ;		
				
		frontBoxCollider.enabled = frontGuardCount > 0 ;
	}		
	
	public void	enableGuard( bool enable )
	{
		if( enable ) 		
			++guardCount ;	
		
		if( !enable )		
			--guardCount ;		
		
		activeBlur(openPopups.Count > 0);
        boxCollider.gameObject.SetActive( guardCount > 0 );
	}		
	
	public void setDebugText(string text)
	{
		debugLabel.text = text;
	}

	public void showDebugPanel(bool show)
	{
		debugLabel.gameObject.SetActive(show);
	}
	
	public void onDebugClose()
	{
		showDebugPanel(false);
	}

	public void clearDebugStr()
	{
		debugStrs.Clear();
		debugLabel.text = string.Empty;
	}
	
	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
		}
		else
		{
			if(!string.IsNullOrEmpty(GlobalDataManager.UserData.accessToken))
			{
				ToS_heartbeat req = new ToS_heartbeat();
				NetworkManager.instance.sendPacket(req, null);
			}
		}
	}
	
	private IEnumerator sendHeartBeat()
	{
		yield return new WaitForSeconds(1200f);

		ToS_heartbeat req = new ToS_heartbeat();
		NetworkManager.instance.sendPacket(req, null);

		while (true)
		{
			yield return new WaitForSeconds(1200f);

			req = new ToS_heartbeat();
			NetworkManager.instance.sendPacket(req, null);
		}
	}

}
