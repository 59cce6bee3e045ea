/*
 * Drives one booster slot of the stage-start popup. Init parses the code into itemType, shows the
 * icon and the owned count from UIManager.list_Item, and lights the selection mark from the
 * matching GlobalDataManager flag; SetLock hides icon and count and clears the callback instead.
 * isSelected and setSelected read and write the same global flags, so the flag and the mark stay
 * in step. OnClick acts only after Init has set a callback.
 */
using System;
using UnityEngine;

/// <summary>
/// A booster slot of the stage-start popup: locked, or a booster the player owns, which a tap
/// selects or deselects (the booster's flag in GlobalDataManager); with none left a tap opens the
/// purchase popup.
/// </summary>
public class ItemSetting : MonoBehaviour
{
	/// <summary>
	/// Stays LOCK until Init parses a code; SetLock does not reset it.
	/// </summary>
	public ITEM_CODE itemType = ITEM_CODE.LOCK;
	public UISprite img_Icon;
	public UILabel txt_Count;
	public GameObject obj_Lock;
	public GameObject obj_Select;

	/// <summary>
	/// Null while locked, so OnClick ignores taps.
	/// </summary>
	Action<bool> onSelect;

	public void SetLock()
	{
		onSelect = null;
		obj_Lock.SetActive(true);
		obj_Select.SetActive(false);
		img_Icon.gameObject.SetActive(false);
		txt_Count.gameObject.SetActive(false);
	}

	public void Init(string itemCode, Action<bool> _onSelect)
	{
		// Enum.Parse throws ArgumentException when the code is not an ITEM_CODE name.
		itemType = (ITEM_CODE)Enum.Parse(typeof(ITEM_CODE), itemCode);
		onSelect = _onSelect;
		obj_Lock.SetActive(false);
		img_Icon.gameObject.SetActive(true);
		txt_Count.gameObject.SetActive(true);
		GOHelper.SetIcon(img_Icon, itemCode);
		txt_Count.text = getAmount().ToString();
		obj_Select.SetActive(isSelected());
	}

	int getAmount()
	{
		// The first matching entry wins, and an item absent from the list counts as 0.
		foreach (ItemInfoPopup item in Singleton<UIManager>.instance.list_Item)
		{
			if (item.itemCode == itemType.ToString())
				return item.itemAmount;
		}
		return 0;
	}

	bool isSelected()
	{
		switch (itemType)
		{
		case ITEM_CODE.BS_ADDTURN: return GlobalDataManager.plus3;
		case ITEM_CODE.BS_CTBOMB: return GlobalDataManager.superBomb;
		case ITEM_CODE.BS_DBLBLOCK: return GlobalDataManager.boosterDoubleBlk;
		case ITEM_CODE.BS_SWAP: return GlobalDataManager.swap;
		}
		// Other codes have no global flag, so the mark itself holds the state.
		return obj_Select.activeSelf;
	}

	void setSelected(bool selected)
	{
		switch (itemType)
		{
		case ITEM_CODE.BS_ADDTURN: GlobalDataManager.plus3 = selected; break;
		case ITEM_CODE.BS_CTBOMB: GlobalDataManager.superBomb = selected; break;
		case ITEM_CODE.BS_DBLBLOCK: GlobalDataManager.boosterDoubleBlk = selected; break;
		case ITEM_CODE.BS_SWAP: GlobalDataManager.swap = selected; break;
		}
		obj_Select.SetActive(selected);
	}

	void OnClick()
	{
		if (onSelect == null)
			return;

		bool selected = !isSelected();
		// Only selecting is blocked at zero owned; deselecting always goes through.
		if (selected && getAmount() <= 0)
		{
			MasterData.instance.GetListSellData(itemType.ToString());
			PopupBuyItem pop = Singleton<PopupManager>.instance.Open<PopupBuyItem>();
			pop.InitBuyItem(Singleton<UIManager>.instance.list_GoodsData);
			return;
		}
		setSelected(selected);
		onSelect(!selected);
	}
}
