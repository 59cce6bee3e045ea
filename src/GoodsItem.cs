/*
 * Renders one shop product row and runs its purchase. Set_Goods stores the SellData and index,
 * then fills the icon, quantity labels and price, and hides the badge; Set_Badge can be called
 * later to show a styled badge. Clicked_Buy branches on product type. A ruby product is confirmed,
 * bought through the store via RequestGetOrderToken, then settled by RequestBuyingGoods with the
 * receipt. A coin product is paid in rubies and goes straight to RequestBuyingGoods, or offers the
 * ruby tab through the change-tab callback when rubies are short. Purchaser.instance.b_Purchasing
 * is shared state that blocks a second store purchase while one is under way.
 */
using UnityEngine;

public class GoodsItem : MonoBehaviour {

	public GameObject obj_Bonus;			//	보너스
	
	public BTLabel txt_BonusPercent;		//	보너스 퍼센트

	public UISprite img_Icon;				//	재화 아이콘

	public BTLabel txt_PreValue;			//	기존 제공 수량

	public BTLabel txt_CurValue;			//	추가 보너스 포함 수량

	public BTLabel txt_ChargeValue;			//	제공 수량

	public GameObject obj_PriceRuby;		//	루비 구매

	public GameObject obj_PriceMoney;		//	실결재 비용

	public BTLabel txt_PriceRuby;			//	루비 구매 비용

	public BTLabel txt_PriceMoney;			//	실결재 비용

	public GameObject obj_Badge;						//	배지
	
	public UISprite img_BadgeShadow;					//	배지 그림자
	

	public UISprite img_BadgeInner;						//	배지 내부
	
	public UISprite img_BadgeOutline;					//	배지 외곽

	public UISprite img_BadgeArrowInner;				//	배지 화살표 내부
	
	public UISprite img_BadgeArrowOutline;				//	배지 화살표 외곽

	public BTLabel txt_Badge;							//	배지 텍스트


	/// <summary>
	/// Also picks the icon sprite number in Set_Icon.
	/// </summary>
	public int index;			//	순서
	
	private SellData goodsData;	//	상품 데이터

	private System.Action changeTabCallBack;	//	튭변경 콜백

	private System.Action buyCallBack;			//	구매시 콜백
	
	#region PRIVATE_METHOD

	//
	// NOTICE : 번호
	//
	public void Set_Index(int _index) {
		// Only stores the number; the icon changes only after Set_Icon runs again.
		index = _index;
	}

	//
	// NOTICE : 상품 데이터
	//
	public void Set_Goods(SellData _data, int _index) {
		goodsData = _data;
		
		index = _index;

		// Set_Icon reads index, so index has to be assigned before this call.
		Set_Icon();

		Set_ChargeValue();

		Set_Price();

		Set_Badge(GoodsBadgeType.NONE);
	}

	//
	// NOTICE : 아이콘 정보
	//
	public void Set_Icon() {
		// The sprite name is shop_, then ruby_ or coin_ for those product types, then index+1 as
		// two digits. Example: a RUBY product at index 2 uses shop_ruby_03, and another type at
		// index 0 uses shop_01.
		string spriteName = "shop_";
		
		switch(goodsData.producttype) {
		case "RUBY":
			spriteName = spriteName + "ruby_";
			break;
		case "COIN":
			spriteName = spriteName + "coin_";
			break;
		}
	
		spriteName = spriteName + string.Format("{0:D2}", index + 1);
		img_Icon.spriteName = spriteName;
		
		img_Icon.MakePixelPerfect();
	}
	
	//	
	// NOTICE : 지급 수량
	//
	private void Set_ChargeValue() {
		// With a bonus, the row shows the percent, the plain count and the total chargecount +
		// freecount. Example: 100 charged, 20 free and bonuspoint 20 show +20%, 100, and x
		// followed by 120 as formatted by toMonetaryString.
		if ((goodsData.bonuspoint > 0)) {
			obj_Bonus.SetActive(true);
			txt_ChargeValue.gameObject.SetActive(false);
		
			txt_BonusPercent.text = string.Format("+{0}%", goodsData.bonuspoint);

			txt_PreValue.text = StringHelper.toMonetaryString(goodsData.chargecount);
			
			txt_CurValue.text = "x" + StringHelper.toMonetaryString(goodsData.chargecount + goodsData.freecount);
		} else {
			obj_Bonus.SetActive(false);
			txt_ChargeValue.gameObject.SetActive(true);
			txt_ChargeValue.text = "x" + StringHelper.toMonetaryString(goodsData.chargecount);
		}
		
		// Ruby rows move both labels to x -10 and other products to x -20; the y positions are the
		// same in both cases.
		if (goodsData.producttype.Equals("RUBY")) {
			txt_CurValue.transform.localPosition = new Vector3(-10f, -19f, 0f);
			txt_ChargeValue.transform.localPosition = new Vector3(-10f, 23f, 0f);
		} else {
			txt_CurValue.transform.localPosition = new Vector3(-20f, -19f, 0f);
			txt_ChargeValue.transform.localPosition = new Vector3(-20f, 23f, 0f);
		}
	}

	//
	// NOTICE : 결제 비용
	//
	private void Set_Price() {
		// Cash prices come from the store's localized price for the product code, and ruby prices
		// come from goodsData.price. Any other pricetype leaves both price objects unchanged.
		switch(goodsData.pricetype) {
			case "cash":
				obj_PriceMoney.SetActive(true);
				obj_PriceRuby.SetActive(false);
				txt_PriceMoney.text = Purchaser.instance.GetPriceWithID(goodsData.productcode);
				break;
			case "ruby":
				obj_PriceMoney.SetActive(false);
				obj_PriceRuby.SetActive(true);
				txt_PriceRuby.text = StringHelper.toMonetaryString(goodsData.price);
				break;
		}
	}	
	
	//
	// NOTICE : 배지
	//
	public void Set_Badge(GoodsBadgeType type) {
		// Each visible badge paints the inner and arrow-inner sprites one color, the outline and
		// arrow-outline another, and sets the label's effect color and key text; NONE only hides
		// the badge.
		switch (type) {
		case GoodsBadgeType.NONE:
			obj_Badge.SetActive(false);
			break;
		case GoodsBadgeType.HOT:
			obj_Badge.SetActive(true);
		
			img_BadgeInner.color = new Color(0.8353f, 0.2078f, 0.1608f, 1.00f);
			img_BadgeArrowInner.color = new Color(0.8353f, 0.2078f, 0.1608f, 1.00f);
			
			img_BadgeOutline.color = new Color(0.4314f, 0.0313f, 0.0392f, 1.00f);
			img_BadgeArrowOutline.color = new Color(0.4314f, 0.0313f, 0.0392f, 1.00f);
			
			txt_Badge.text = "SHOP_HOT";
			
			txt_Badge.effectColor = new Color(0.4314f, 0.0313f, 0.0392f, 1.00f);
			
			break;
		case GoodsBadgeType.NEW:
			obj_Badge.SetActive(true);
	
			img_BadgeInner.color = new Color(0.949f, 0.5098f, 0.1725f, 1.00f);
			img_BadgeArrowInner.color = new Color(0.949f, 0.5098f, 0.1725f, 1.00f);
			
			img_BadgeOutline.color = new Color(0.4549f, 0.1921f, 0.0431f, 1.00f);
			img_BadgeArrowOutline.color = new Color(0.4549f, 0.1921f, 0.0431f, 1.00f);
			
			txt_Badge.text = "SHOP_NEW";
			
			txt_Badge.effectColor = new Color(0.4314f, 0.1686f, 0.0314f, 1.00f);
			
			break;
		case GoodsBadgeType.EVENT:
			obj_Badge.SetActive(true);
			
			img_BadgeInner.color = new Color(0.4117f, 0.2666f, 0.7765f, 1.00f);
			img_BadgeArrowInner.color = new Color(0.4117f, 0.2666f, 0.7765f, 1.00f);
			
			img_BadgeOutline.color = new Color(0.0549f, 0.1059f, 0.4471f, 1.00f);
			img_BadgeArrowOutline.color = new Color(0.0549f, 0.1059f, 0.4471f, 1.00f);
			
			txt_Badge.text = "SHOP_EVENT";
			
			txt_Badge.effectColor = new Color(0.1098f, 0.0314f, 0.4314f, 1.00f);
		
			break;
		case GoodsBadgeType.DOUBLE:
			obj_Badge.SetActive(true);
		
			img_BadgeInner.color = new Color(0.1608f, 0.2235f, 0.8353f, 1.00f);
			img_BadgeArrowInner.color = new Color(0.1608f, 0.2235f, 0.8353f, 1.00f);
			
			img_BadgeOutline.color = new Color(0.0314f, 0.0784f, 0.4314f, 1.00f);
			img_BadgeArrowOutline.color = new Color(0.0314f, 0.0784f, 0.4314f, 1.00f);
			
			txt_Badge.text = "SHOP_TWICE";
			
			txt_Badge.effectColor = new Color(0.0314f, 0.0784f, 0.4314f, 1.00f);	
			
			break;
		}
	}
	#endregion
	
	/// <summary>
	/// Runs when a coin purchase lacks rubies and the user confirms the buy-cash popup.
	/// </summary>
	public void Set_ChangeTabCallBack(System.Action _callback) {
		changeTabCallBack = _callback;
	}

	//
	// NOTICE : 매개변수로 넘어온 콜백을 등록
	//
	public void Set_BuyCallBack(System.Action _buyCallback) {
		buyCallBack = _buyCallback;
	}

	//
	// NOTICE : 특정 재화의 충전페이지를 출력하여 구매를 실행
	//
	public void Clicked_Buy() {
		// Product types other than RUBY and COIN do nothing here.
		switch (goodsData.producttype)
		{
		case "RUBY":
			// Clicks are ignored while a store purchase is in progress.
			if(Purchaser.instance.b_Purchasing)
				return;
			PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
			system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, delegate() 
			            {
				return;
			}, delegate(GameObject obj) 
			            {
				RequestGetOrderToken(goodsData.productcode);
			});
			system.SetSystemText("POP_PURCHASE_STR_01");
			break;
		case "COIN":
			// If userRuby is below the price, the INGAME_BUY_CASH popup opens and confirming it
			// calls changeTabCallBack. Otherwise the user confirms the ruby cost and the total
			// coin amount before the purchase is sent.
			if (GlobalDataManager.UserData.userRuby < goodsData.price) {
				PopupSystem systemRuby = PopupManager.instance.Open<PopupSystem>(false);
				systemRuby.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0f, null, delegate(GameObject obj) {
					if (changeTabCallBack != null) {
						changeTabCallBack();
					}
				});
				systemRuby.SetBuyCash("RUBY");
			} else {
				string first = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), goodsData.price);
				string second = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), goodsData.chargecount + goodsData.freecount);
				PopupSystem buyConfirmSystem = PopupManager.instance.Open<PopupSystem>(false);
				buyConfirmSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, delegate() {
					return;
				}, delegate(GameObject obj) {
					RequestBuyingGoods();
				});
				buyConfirmSystem.SetSystemText("POP_BUYCONF_STR_01", first, second);
			}
			break;
		}
	}

	/// <summary>
	/// Gets an order token from the server, sets b_Purchasing, and hands devPayload to the store
	/// purchase. On success the flag is cleared and the receipt and payload go to
	/// RequestBuyingGoods; on failure the flag is cleared and a cancel popup opens.
	/// </summary>
	public void RequestGetOrderToken(string productCode) {
		ToS_getordertoken command = new ToS_getordertoken();
		command.productCode = productCode;
		NetworkManager.instance.sendPacket(command, delegate(ToC_Base response) {
			ToC_getordertoken toC_getordertoken = (ToC_getordertoken)response;
			Purchaser.instance.b_Purchasing = true;
			Purchaser.instance.BuyProduct(goodsData.productcode, toC_getordertoken.devPayload, delegate(string receipt, string payload) {
				Purchaser.instance.b_Purchasing = false;
				RequestBuyingGoods(receipt, payload);
			}, delegate(string errCode, string errMsg) {
				Purchaser.instance.b_Purchasing = false;
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null);
				system.SetSystemText("POP_PURCHASE_CANCEL");
			});
		});
	}

	//
	// NOTICE : 구매 요청
	//
	public void RequestBuyingGoods(string receipt = "", string payload = "") {
		// Coin purchases call this with no arguments, so the receipt and payload are sent as empty
		// strings.
		ToS_buyinggoods command = new ToS_buyinggoods();
		
		command.productCode = goodsData.productcode;

		command.receipt = receipt;

		command.devPayload = payload;

		NetworkManager.instance.sendPacket(command, (response) =>
		{
			ToC_buyinggoods toC_buyinggoods = (ToC_buyinggoods) response;
			
			// When the top panel is active, a flying icon starts at this row's icon and
			// buyCallBack runs when it finishes. Otherwise a completion popup opens and
			// buyCallBack is not called.
			if (PopupManager.instance.panelUITop.gameObject.activeSelf)
			{
				PopupManager.instance.panelUITop.ShowFlyingIcon(goodsData.producttype, img_Icon.transform.position, () =>
				{
					if (buyCallBack != null) buyCallBack();
				});
			} else { 
				PopupSystem system = PopupManager.instance.Open<PopupSystem>(false);
				system.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 3f, null);
				system.SetSystemText("POP_BUY_COMPLETE");
			}
			
		});
	}
}
