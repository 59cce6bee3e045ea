using System;
using UnityEngine;

/// <summary>
/// One offer of the item purchase popup: icon, count and price; tapping it picks the offer.
/// </summary>
public class BuyItemInfo : MonoBehaviour
{
	public GameObject obj_Item;
	public UISprite img_Icon;
	public UILabel txt_Count;
	public UILabel txt_Price;
	public UISprite img_PriceIcon;

	SellData sellData;
	Action<SellData> onSelect;

	void Awake()
	{
		obj_Item.GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
		{
			if (onSelect != null)
				onSelect(sellData);
		}));
	}

	public void SetBuyItem(SellData data, Action<SellData> _onSelect)
	{
		sellData = data;
		onSelect = _onSelect;
		obj_Item.SetActive(true);
		GOHelper.SetIcon(img_Icon, data.producttype);
		txt_Count.text = string.Format("x {0}", data.chargecount + data.freecount);
		txt_Price.text = StringHelper.toMonetaryString(data.price);
		img_PriceIcon.spriteName = data.pricetype == "ruby" ? "icon_global_ruby" : "icon_global_coin";
	}
}
