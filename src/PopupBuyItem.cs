/*
 * Fills a purchase popup from a list of sale entries. The first entry's product type supplies the
 * main icon, name and description, and each slot shows one entry or is hidden. Picking a slot
 * opens the selection panel; finishing there runs the stored close callback and closes this popup.
 * The close button hands the same callback to the popup manager's close instead.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class PopupBuyItem : MonoBehaviour
{
	public List<BuyItemInfo> list_BuyItemInfo;

	public UISprite img_MainItemIcon;
	public BTLabel txt_MainItemName;
	public BTLabel txt_MainItemDesc;

	public SelectBuyItemUI selectBuyItemUI;

	private System.Action closeCallBack;

	private string mainItemType;
	
	public void InitBuyItem (List<SellData> _listSellData, System.Action _closeCallBack = null)
	{
		closeCallBack = _closeCallBack;

		if (selectBuyItemUI.gameObject.activeSelf)
			selectBuyItemUI.gameObject.SetActive(false);

		// Needs at least one sale entry; an empty list throws at this index.
		mainItemType = _listSellData[0].producttype;

		GOHelper.SetIcon(img_MainItemIcon, mainItemType);
		txt_MainItemName.text = Singleton<UIManager>.instance.StringAdder(mainItemType, "_NM");
		txt_MainItemDesc.text = Singleton<UIManager>.instance.StringAdder(mainItemType, "_DESC");

		int j = 0;
		// Slots past the number of entries are hidden: with three entries and five slots, slots 3
		// and 4 are turned off. j rises in step with i, so i also indexes the entry.
		for (int i=0; i<list_BuyItemInfo.Count; i++)
		{
			if(j >= _listSellData.Count)
			{
				list_BuyItemInfo[i].obj_Item.SetActive(false);
			}
			else
			{
				list_BuyItemInfo[i].SetBuyItem(_listSellData[i], (SellData selldata) => {
					selectBuyItemUI.ShowBuyItem(selldata, ()=>{
						if(closeCallBack != null)
							closeCallBack();
						Singleton<PopupManager>.instance.Close(transform.gameObject);
					});
				});
				j++;
			}
		}
	}

	public void onPopupClose()
	{
		// On close, a running game goes back to play state with input ready; with no GameManager
		// nothing happens.
		if(GameManager.instance != null)
		{
			GameManager.instance.shapeManager.inputStatus = IN_STAT.READY;
			GameManager.instance.ChangeGameStatus(GameState.GS_PLAY);
		}
	}

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(transform.gameObject, 0.2f, ()=>{
			if(closeCallBack != null)
				closeCallBack();
		});
	}
}
