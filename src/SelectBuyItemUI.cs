/*
 * Popup that shows one shop item and buys it. ShowBuyItem stores the SellData and an optional
 * callback, fills in name, description, icon, count and price, and shows itself. Clicked_BuyItem
 * runs a coroutine that briefly blocks input, compares the user's coin or ruby balance with the
 * stored price, and then either opens a top-up prompt that leads to the goods shop or sends a buy
 * packet. On the server reply, the owned counts in UIManager's item list are updated and the popup
 * closes. Confirming the completion popup runs the callback, raises a flag for the bought booster
 * and notifies UIManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SelectBuyItemUI : MonoBehaviour
{
	public UISprite					img_BG;
	public GameObject				obj_BuyItem;
	public BTLabel					txt_Desc;
	public BTLabel					txt_Name;
	public UILabel					txt_Count;
	public UISprite					img_Icon;
	public BTLabel					txt_BuyPrice;
	public UISprite					img_BuyIcon;
	private Action buyCompleteCallBack;
	private SellData mainSellData;
	private int resultPrice;

    public void ShowBuyItem(SellData _sellData, Action _BuyCompleteCallBack = null)
	{
		buyCompleteCallBack = _BuyCompleteCallBack;
		mainSellData = _sellData;
		img_BG.SetDimensions(478, 470);
		obj_BuyItem.SetActive(true);
		int count = 0;
		float rate = 0f;
		// With free units the count shows charged plus free, e.g. 3 charged and 1 free show "x 4";
		// otherwise only the charged count is shown.
		if (_sellData.freecount > 0)
		{
			count = _sellData.chargecount + _sellData.freecount;
			rate = (float)_sellData.freecount / (float)count;
			txt_Count.text = string.Format("x {0}", count);
		}
		else
		{
			txt_Count.text = string.Format("x {0}", _sellData.chargecount);
		}
		txt_BuyPrice.text = StringHelper.toMonetaryString(_sellData.price);
		resultPrice = _sellData.price;
		// Only "coin" and "ruby" set an icon; any other price type keeps the sprite the icon
		// already had.
		switch (_sellData.pricetype)
		{
			case "coin":
				img_BuyIcon.spriteName = "icon_global_coin";
				break;
			case "ruby":
				img_BuyIcon.spriteName = "icon_global_ruby";
				break;
		}
		txt_Name.text = Singleton<UIManager>.instance.StringAdder(_sellData.producttype, "_NM");
		txt_Desc.text = Singleton<UIManager>.instance.StringAdder(_sellData.producttype, "_DESC");
		GOHelper.SetIcon(img_Icon, _sellData.producttype);
		transform.gameObject.SetActive(true);
	}

	public void Clicked_BuyItem()
	{
		StartCoroutine(Cor_ClickedBuyItem());
	}

	IEnumerator Cor_ClickedBuyItem()
    {
		// The front guard stays on for 0.3 s and blocks input during the wait before the purchase
		// checks.
		Singleton<PopupManager>.instance.enableFrontGuard(true);
		yield return new WaitForSeconds(0.3f);
		Singleton<PopupManager>.instance.enableFrontGuard(false);

		// Starts true, so a price type other than "coin" or "ruby" skips the balance checks and
		// goes straight to the request.
		bool canBuy=true;
		//구매 제한 조건 
		if (mainSellData.pricetype.Equals("coin"))
		{
			// With too few coins no packet is sent. Confirming the system popup opens the coin
			// goods table and raises the top panel depth to 10001, and the goods popup's first
			// callback sets it back to 5001.
			if (GlobalDataManager.UserData.userCoin < resultPrice)//구매 제한
			{
				PopupSystem popup_coinbuy = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
				popup_coinbuy.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0.0f, null, (obj) =>
				{
					MasterData.instance.GetListSellData("COIN");

					Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10001);
					PopupGoods popup_Goods = Singleton<PopupManager>.instance.Open<PopupGoods>(false);
					popup_Goods.Init(GoodsTableType.COIN, () => Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001), () => popup_Goods.Clicked_Close());
				});
				popup_coinbuy.SetBuyCash("COIN");

				canBuy = false;
			}
		}
		else if (mainSellData.pricetype.Equals("ruby"))
		{
			// This is the ruby counterpart of the coin branch, with the same depth raise and
			// restore and the ruby goods table.
			if (GlobalDataManager.UserData.userRuby < resultPrice)//구매 제한
			{
				PopupSystem popup_coinbuy = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
				popup_coinbuy.Init(SYSTEMPOPUP_TYPE.INGAME_BUY_CASH, false, 0.0f, null, (obj) =>
				{
					MasterData.instance.GetListSellData("RUBY");

					Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(10001);
					PopupGoods popup_Goods = Singleton<PopupManager>.instance.Open<PopupGoods>(false);
					popup_Goods.Init(GoodsTableType.RUBY, () => Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001), () => popup_Goods.Clicked_Close());
				});
				popup_coinbuy.SetBuyCash("RUBY");

				canBuy = false;
			}
		}

		if (canBuy)
		{
			ToS_buyinggoods req = new ToS_buyinggoods();
			req.productCode = mainSellData.productcode;

			Singleton<NetworkManager>.instance.sendPacket(req,
				(response) =>
				{
					ToC_buyinggoods resBuyingGoods = response as ToC_buyinggoods;

					// 보유 개수 정보 반영
					foreach (ItemInfoPopup itemInfo in Singleton<UIManager>.instance.list_Item)
					{
						// Every matching entry takes the server's count, which replaces the old
						// amount rather than adding to it.
						if (itemInfo.itemCode == resBuyingGoods.product.productType)
						{
							itemInfo.itemAmount = resBuyingGoods.product.count;
						}
					}
					// This popup is closed before the completion popup opens.
					Clicked_Close();
					PopupSystem popup_BuyComplete = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
					popup_BuyComplete.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null, (obj) => 
					{
						if (buyCompleteCallBack != null)
							buyCompleteCallBack();
						// An unlisted product type raises no flag, but UIManager is still notified
						// after the switch.
						switch (resBuyingGoods.product.productType)
						{
							case "BS_ADDTURN":
								GlobalDataManager.plus3 = true;
								break;
							case "BS_CTBOMB":
								GlobalDataManager.superBomb = true;
								break;
							case "BS_DBLBLOCK":
								GlobalDataManager.boosterDoubleBlk = true;
								break;
							case "BS_SWAP":
								GlobalDataManager.swap = true;
								break;
						}
						Singleton<UIManager>.instance.onFinishedBuyItemAfterUse();
					});
					popup_BuyComplete.soundType = ATTACH_TYPE.AT_CHARACTER;
					popup_BuyComplete.SetSystemText("POP_BUY_COMPLETE");
				}
			);
		}
		yield return null;
	}	


	public void Clicked_Close()
	{
		gameObject.SetActive( false);
	}
}
