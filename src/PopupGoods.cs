/*
 * Shop popup with ruby, coin and heart tabs. Init stores the callbacks and starting tab, then
 * Set_Tap restyles the tab buttons, Set_TableView shows the matching panel and Set_HeartInfo fills
 * the heart offers. Ruby and coin rows are read from UIManager.list_GoodsData, with
 * MasterData.GetListSellData called for the tab's type before a tab switch and before each row is
 * drawn. Heart purchases go through RequestBuyHeart, which checks limits and balance, asks for
 * confirmation and sends a ToS_buyinggoods packet. The coin-priced heart has a cooldown kept in
 * UIManager.list_SellCoolTime, and a coroutine enables its button when the cooldown ends.
 */
using UnityEngine;
using System.Collections;

public class PopupGoods : MonoBehaviour {

	[Header("< ScreenRoot >")]
	public GameObject obj_Ruby;
	public UITableView obj_RubyTable;
	public GameObject obj_Coin;
	public UITableView obj_CoinTable;
	public GameObject obj_Heart;
	public GameObject obj_HeartContent;
	public BTLabel txt_HeartCnt;
	public BTLabel txt_HeartPrice;
	public GameObject obj_HeartIcon;
	public BadgeEvent obj_HeartCoinChance;
	public BTLabel txt_HeartCoinCnt;
	public BTLabel txt_HeartCoinPrice;
	public BTLabel txt_HeartCoinDisablePrice;
	public GameObject obj_HeartCoinIcon;
	public GameObject btn_HeartCoin;
	public GameObject btn_HeartCoinDisable;

	[Header("< ScreenScale >")]
	public GameObject screen;


	[Header("< TapButton_Ruby >")]
	public UISprite img_RubyBG;
	public UISprite img_RubyIcon;
	public BTLabel txt_Ruby;

	[Header("< TapButton_Coin >")]
	public UISprite img_CoinBG;
	public UISprite img_CoinIcon;
	public BTLabel txt_Coin;

	[Header("< TapButton_Heart >")]
	public UISprite img_HeartBG;
	public UISprite img_HeartIcon;
	public BTLabel txt_Heart;



	/// <summary>
	/// Runs after the close animation finishes, from Clicked_Close's callback.
	/// </summary>
	private System.Action closeCallBack;
	/// <summary>
	/// Runs after each successful heart purchase, and is passed to every ruby and coin row through
	/// Set_BuyCallBack.
	/// </summary>
	private System.Action buyCallBack;


	/// <summary>
	/// Current tab; each Clicked_Tab method returns early when it already matches, so tapping the
	/// active tab again does nothing.
	/// </summary>
	private GoodsTableType tabIndex;





	// 재화정보 팝업 초기화
	public void Init(GoodsTableType _tabIndex, System.Action _closeCallBack = null, System.Action _buyCallBack = null)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic", false, 0f, true);
		this.screen.SetActive(true);

		this.closeCallBack = _closeCallBack;
		this.buyCallBack = _buyCallBack;
		this.tabIndex = _tabIndex;
				
		this.Set_Tap();
		this.Set_TableView();

		this.Set_HeartInfo();
	}


	// 탭 버튼 선택상태 표시
	private void Set_Tap()
	{
		base.StopCoroutine("Cor_CoinHeartCooltime");

		// The selected tab gets "_on" sprites and a yellow label (252, 219, 61), and the other two
		// get "_off" sprites and a pale blue label (179, 208, 237). Dividing by 255 turns 0–255
		// channel values into Unity's 0–1 colour range.
		switch (this.tabIndex) {
		case GoodsTableType.RUBY:
			this.img_RubyBG.spriteName 		= "tap_C_on";
			this.img_RubyIcon.spriteName 	= "tap_icon_ruby_on";
			this.txt_Ruby.color				= new Color (252.0f/255.0f, 219.0f/255.0f, 61.0f/255.0f);

			this.img_CoinBG.spriteName		= "tap_R_off";
			this.img_CoinIcon.spriteName	= "tap_icon_coin_off";
			this.txt_Coin.color				= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);

			this.img_HeartBG.spriteName 	= "tap_L_off";
			this.img_HeartIcon.spriteName 	= "tap_icon_heart_off";
			this.txt_Heart.color			= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);
			break;

		case GoodsTableType.COIN:
			this.img_RubyBG.spriteName 		= "tap_C_off";
			this.img_RubyIcon.spriteName 	= "tap_icon_ruby_off";
			this.txt_Ruby.color				= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);

			this.img_CoinBG.spriteName 		= "tap_R_on";
			this.img_CoinIcon.spriteName	= "tap_icon_coin_on";
			this.txt_Coin.color				= new Color (252.0f/255.0f, 219.0f/255.0f, 61.0f/255.0f);

			this.img_HeartBG.spriteName 	= "tap_L_off";
			this.img_HeartIcon.spriteName 	= "tap_icon_heart_off";
			this.txt_Heart.color			= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);
			break;

		case GoodsTableType.HEART:
			this.img_RubyBG.spriteName 		= "tap_C_off";
			this.img_RubyIcon.spriteName 	= "tap_icon_ruby_off";
			this.txt_Ruby.color				= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);

			this.img_CoinBG.spriteName		= "tap_R_off";
			this.img_CoinIcon.spriteName	= "tap_icon_coin_off";
			this.txt_Coin.color				= new Color (179.0f/255.0f, 208.0f/255.0f, 237.0f/255.0f);

			this.img_HeartBG.spriteName 	= "tap_L_on";
			this.img_HeartIcon.spriteName 	= "tap_icon_heart_on";
			this.txt_Heart.color			= new Color (252.0f/255.0f, 219.0f/255.0f, 61.0f/255.0f);
			break;
		}
	}



	// 해당 탭에 맞는 테이블뷰 on!
	public void Set_TableView()
	{
		// All three panels are hidden first, so after the switch exactly one listed tab's panel is
		// visible.
		this.obj_Ruby.SetActive (false);
		this.obj_Coin.SetActive (false);
		this.obj_Heart.SetActive (false);

		switch (this.tabIndex) {
		case GoodsTableType.RUBY:
			this.obj_Ruby.SetActive (true);
			// The cell count is read from the shared list as it stands at this moment, and focus
			// returns to the first row.
			this.obj_RubyTable.SetCellCount (Singleton<UIManager>.instance.list_GoodsData.Count);
			this.obj_RubyTable.SetFocusCellItemIndex (0);
			break;

		case GoodsTableType.COIN:
			this.obj_Coin.SetActive (true);
			this.obj_CoinTable.SetCellCount (Singleton<UIManager>.instance.list_GoodsData.Count);
			this.obj_CoinTable.SetFocusCellItemIndex (0);
			break;

		case GoodsTableType.HEART:
			// The heart panel has no table; Set_HeartInfo fills its contents.
			this.obj_Heart.SetActive (true);
			break;
		}
	}



	// 하트 정보 갱신
	public void Set_HeartInfo()
	{
		// 최상단 일반구입 하트 정보 표시
		SellData sdHeart = null;
		// HEART_01 takes priority over HEART_01_50_DISCOUNT when both exist; with neither key
		// present, the top heart offer is hidden.
		if (MasterData.instance.sellData.ContainsKey ("HEART_01")) {
			sdHeart = MasterData.instance.sellData ["HEART_01"];
		} else if (MasterData.instance.sellData.ContainsKey ("HEART_01_50_DISCOUNT")) {
			sdHeart = MasterData.instance.sellData ["HEART_01_50_DISCOUNT"];
		}

		if (sdHeart == null) {
			this.obj_HeartContent.SetActive (false);
		} else {
			this.obj_HeartContent.SetActive (true);
			// For example, a chargecount of 1 shows "x1".
			this.txt_HeartCnt.text 		= "x" + sdHeart.chargecount.ToString();
			this.txt_HeartPrice.text 	= StringHelper.toMonetaryString (sdHeart.price);
		}





		// 하단 코인구입 하트 정보 표시 및 해당 상품 시간 체크
		SellData sdHeartCoin = null;
		// The coin-bought heart is read only from HEART_COIN. The enabled and disabled buttons
		// show the same price.
		if (MasterData.instance.sellData.ContainsKey ("HEART_COIN")) {
			sdHeartCoin = MasterData.instance.sellData ["HEART_COIN"];
		} 

		if (sdHeartCoin == null) {
			this.obj_HeartContent.SetActive (false);
		} else {
			this.obj_HeartContent.SetActive (true);
			this.txt_HeartCoinCnt.text 			= "x" + sdHeartCoin.chargecount.ToString ();
			this.txt_HeartCoinPrice.text 		= StringHelper.toMonetaryString (sdHeartCoin.price);
			this.txt_HeartCoinDisablePrice.text = StringHelper.toMonetaryString (sdHeartCoin.price);

			// true means the cooldown is over and the coin purchase is available. It is only set
			// when list_SellCoolTime has a HEART_COIN entry; without one the disabled button stays
			// shown.
			bool bCollDown = false;
			if(Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey("HEART_COIN")) {
				SellInfoCoolTime sellInfoCoolTime = Singleton<UIManager>.instance.list_SellCoolTime ["HEART_COIN"];
				// Remaining seconds are limitCooltime minus the seconds elapsed since packetTime.
				// For example, a limit of 3600, packetTime 1000 and now 1600 leave 3000. At 0 or
				// less the offer is open; otherwise a coroutine waits out the rest.
				int cooltime = sellInfoCoolTime.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow () - sellInfoCoolTime.packetTime);

				if (cooltime <= 0) {
					bCollDown = true;
				} else {
					base.StartCoroutine (Cor_CoinHeartCooltime());
				}
			}

			// Exactly one of the two button objects is active.
			this.btn_HeartCoin.SetActive (bCollDown);
			this.btn_HeartCoinDisable.SetActive (!bCollDown);

			if (bCollDown) {
				this.obj_HeartCoinChance.Set_Badge (GoodsBadgeType.CHANCE, true, true);
			} else {
				this.obj_HeartCoinChance.Set_Badge (GoodsBadgeType.CHANCEDISABLE, true, true);
			}
		}
	}


	// 코인구입 하트 쿨타임 체크 함수
	private IEnumerator Cor_CoinHeartCooltime()
	{
		// Started only from Set_HeartInfo after the HEART_COIN key was found. The remaining time
		// is recomputed here, and Mathf.Max clamps it at 0, so a cooldown that ended in between
		// waits zero seconds.
		SellInfoCoolTime sellInfoCoolTime = Singleton<UIManager>.instance.list_SellCoolTime ["HEART_COIN"];
		int cooltime = Mathf.Max (0, (sellInfoCoolTime.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow () - sellInfoCoolTime.packetTime)));

		yield return new WaitForSeconds (cooltime);

		// After the wait, shows the same enabled state that Set_HeartInfo shows when the cooldown
		// has already ended.
		this.btn_HeartCoin.SetActive (true);
		this.btn_HeartCoinDisable.SetActive (false);
		this.obj_HeartCoinChance.Set_Badge (GoodsBadgeType.CHANCE, true, true);
	}




	// 루비 탭 버튼 누르면 실행되는 함수
	public void Clicked_TabRuby()
	{
		if (this.tabIndex == GoodsTableType.RUBY) {
			return;
		}

		// Called for the new tab's type before Set_TableView reads list_GoodsData.Count as the
		// cell count.
		MasterData.instance.GetListSellData ("RUBY");

		this.tabIndex = GoodsTableType.RUBY;
		this.Set_Tap ();
		this.Set_TableView ();
	}


	// 코인 탭 버튼 누르면 실행되는 함수
	public void Clicked_TabCoin()
	{
		if (this.tabIndex == GoodsTableType.COIN) {
			return;
		}

		MasterData.instance.GetListSellData ("COIN");

		this.tabIndex = GoodsTableType.COIN;
		this.Set_Tap ();
		this.Set_TableView ();
	}


	// 하트 탭 버튼 누르면 실행되는 함수
	public void Clicked_TabHeart()
	{
		if (this.tabIndex == GoodsTableType.HEART) {
			return;
		}

		// No GetListSellData call here, because the heart panel does not read list_GoodsData.
		this.tabIndex = GoodsTableType.HEART;
		this.Set_Tap ();
		this.Set_TableView ();
	}



	// 닫기 버튼 누르면 실행되는 함수
	public void Clicked_Close()
	{
		// Closes with a 0.3 s duration. The callback then hides the screen, sets the top UI
		// panel's depth to 5001 and runs closeCallBack.
		Singleton<PopupManager>.instance.Close (this.transform.gameObject, 0.3f, delegate () {
			this.screen.SetActive(false);
			Singleton<PopupManager>.instance.panelUITop.GetComponent<PanelUITop>().SetPanelDepth(5001);

			if(this.closeCallBack != null) {
				this.closeCallBack();
			}
		});
	}





	// 하트 구입 버튼 누르면 실행되는 함수
	public void Clicked_BuyHeart()
	{
		SellData sellData = null;
		// Uses the same key priority as Set_HeartInfo, so the button buys the offer that is shown.
		// When neither key exists, sellData stays null and RequestBuyHeart returns without acting.
		if (MasterData.instance.sellData.ContainsKey ("HEART_01")) {
			sellData = MasterData.instance.sellData ["HEART_01"];
		} else if (MasterData.instance.sellData.ContainsKey ("HEART_01_50_DISCOUNT")) {
			sellData = MasterData.instance.sellData ["HEART_01_50_DISCOUNT"];
		}

		this.RequestBuyHeart (sellData, this.obj_HeartIcon);
	}


	// 코인 구입 하트 구입 버튼 누르면 실행되는 함수
	public void Clicked_BuyCoinHeart()
	{
		SellData sellData = null;
		if (MasterData.instance.sellData.ContainsKey ("HEART_COIN")) {
			sellData = MasterData.instance.sellData ["HEART_COIN"];
		} 

		// The coin heart is requested only when a HEART_COIN cooldown entry exists and has run
		// out. With time left, the same wait message as the disabled button is shown; with no
		// entry, nothing happens.
		if (Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey ("HEART_COIN")) {
			SellInfoCoolTime sellInfoCoolTime = Singleton<UIManager>.instance.list_SellCoolTime ["HEART_COIN"];
			int cooltime = sellInfoCoolTime.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow () - sellInfoCoolTime.packetTime);
			if (cooltime <= 0) {
				this.RequestBuyHeart (sellData, this.obj_HeartCoinIcon);
			} else {
				this.Clicked_BuyCoinHeartDisable ();
			}
		}
	}


	// 코인 구입 하트 구입 버튼 비활성화 시 눌렀을 때 실행되는 함수
	public void Clicked_BuyCoinHeartDisable()
	{
		// 쿨타임이 풀리지 않았으면 팝업띄움
		if (Singleton<UIManager>.instance.list_SellCoolTime.ContainsKey ("HEART_COIN")) {
			SellInfoCoolTime sellInfoCoolTime = Singleton<UIManager>.instance.list_SellCoolTime ["HEART_COIN"];
			int cooltime = sellInfoCoolTime.limitCooltime - (int)(GOHelper.GetUnixTimeAtNow () - sellInfoCoolTime.packetTime);

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			// The message gets the remaining seconds formatted by GOHelper.GetTimeString.
			popup.SetSystemText ("POP_BUYHEART_COIN_NO", GOHelper.GetTimeString (cooltime, false));
		}
	}





	// 하트 구입 요청 함수
	private void RequestBuyHeart(SellData data, GameObject target)
	{
		// Seconds elapsed since user data was last stamped from a packet; this is subtracted from
		// userinfHeartTime just below.
		int fromLastPacket = (int)(GOHelper.GetUnixTimeAtNow () - GlobalDataManager.UserData.packetUpdTime);

		// 잘못된 데이터라면 실행하지 않음
		if (data == null) {
			return;
		} else if (GlobalDataManager.UserData.userinfHeartTime - fromLastPacket > 0) {
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			popup.SetSystemText ("POP_BUYHEART_FAIL");
		} else if (GlobalDataManager.UserData.userHeart + data.chargecount > 5) {
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false);
			popup.SetSystemText ("POP_BUYHEART_FAIL");
		} 
		// 구입할 재화가 부족하다면 재화 구입 이동 팝업
		else if (data.pricetype.Equals ("ruby") && GlobalDataManager.UserData.userRuby < data.price) {
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0, delegate() {

			}, delegate(GameObject obj) {
				this.Clicked_TabRuby();
			});
			popup.SetBuyCash ("RUBY", null);
		} else if (data.pricetype.Equals ("coin") && GlobalDataManager.UserData.userCoin < data.price) {
			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0, delegate() {

			}, delegate(GameObject obj) {
				this.Clicked_TabCoin();
			});
			popup.SetBuyCash ("COIN", null);
		}
		else {
			// Any pricetype other than "ruby" uses the COM_PRODUCTNM_21 template. Both templates
			// are filled with the price, and msg2 with the charge count.
			string msg1 = string.Format (data.pricetype.Equals ("ruby") ? MasterData.instance.getString ("COM_PRODUCTNM_11") : MasterData.instance.getString ("COM_PRODUCTNM_21"), data.price);
			string msg2 = string.Format (MasterData.instance.getString ("COM_PRODUCTNM_31"), data.chargecount);

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> ();
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.0f, delegate() {

			}, delegate(GameObject obj) {
				// The packet is sent only from the dialog's second delegate, i.e. after the player
				// confirms.
				ToS_buyinggoods res = new ToS_buyinggoods ();
				res.productCode = data.productcode;

				Singleton<NetworkManager>.instance.sendPacket (res, delegate(ToC_Base response) {
					ToC_buyinggoods packet = response as ToC_buyinggoods;
					// When the top UI panel is active, an icon flies from target's position and
					// the shop closes when it arrives; otherwise a completion popup is shown and
					// the shop stays open.
					if (Singleton<PopupManager>.instance.panelUITop.gameObject.activeSelf) {
						Singleton<PopupManager>.instance.panelUITop.ShowFlyingIcon (data.producttype, target.transform.position, delegate() {
							this.Clicked_Close();
						});
					} else {
						PopupSystem p = Singleton<PopupManager>.instance.Open<PopupSystem> ();
						p.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3.0f);
						p.SetSystemText ("POP_BUY_COMPLETE");
					}

					if(this.buyCallBack != null)
						this.buyCallBack.Invoke();

					// After a HEART_COIN purchase, the stored cooldown takes the server's
					// limitCooltime and is stamped with the current time. Set_HeartInfo then
					// redraws, which disables the coin button and starts the wait when the new
					// limit is positive.
					if (packet.product.productCode.Equals ("HEART_COIN")) {
						SellInfoCoolTime sellInfoCoolTime = Singleton<UIManager>.instance.list_SellCoolTime ["HEART_COIN"];
						sellInfoCoolTime.limitCooltime = packet.product.limitCooltime;
						sellInfoCoolTime.packetTime = GOHelper.GetUnixTimeAtNow ();
						Set_HeartInfo ();
					}
				});
			});

			popup.SetSystemText ("POP_BUYCONF_STR_01", msg1, msg2);
		}
	}



	// 루비 탭 테이블뷰 갱신
	public void OnUpdateTableForRuby (int index, GameObject obj) 
	{
		// Fills one ruby-table cell from row index of list_GoodsData and hands it this popup's buy
		// callback.
		GoodsItem goodsItem = obj.GetComponent<GoodsItem> ();
		// list_GoodsData is shared (PanelUITop.SetBadge leaves coin rows in it): the tab's rows are read again.
		MasterData.instance.GetListSellData ("RUBY");
		goodsItem.Set_Goods (Singleton<UIManager>.instance.list_GoodsData [index], index);
		goodsItem.Set_BuyCallBack (this.buyCallBack);
	}



	// 코인 탭 테이블뷰 갱신
	public void OnUpdateTableForCoin (int index, GameObject obj) 
	{
		// Same as the ruby version, but reads coin rows.
		GoodsItem goodsItem = obj.GetComponent<GoodsItem> ();
		MasterData.instance.GetListSellData ("COIN");
		goodsItem.Set_Goods (Singleton<UIManager>.instance.list_GoodsData [index], index);
		goodsItem.Set_BuyCallBack (this.buyCallBack);
		// Coin rows also get a callback that switches this popup to the ruby tab.
		goodsItem.Set_ChangeTabCallBack (delegate() {
			this.Clicked_TabRuby();
		});
	}
}
