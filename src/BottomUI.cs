/*
 * Runs the four bottom item buttons. Start fills settedItemCode from UIManager's item list, and
 * refreshItemBtn locks empty slots and shows counts. useItem either opens a purchase popup when no
 * uses remain, with ItemBuyAfterUseCallBack applying the item after purchase, or marks the item in
 * use and hands it to GameManager.onItemClick. ItemUseSuccess then uses up a tutorial count or a
 * real count, reports real uses to the server, closes the tip UI and plays the effects for that
 * item. useItemInfo carries the chosen item from useItem to these later steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class BottomUI : MonoBehaviour
{
	public UISprite img_BG;
	public UISprite img_Ban1;
	public UISprite img_Ban2;

	// nodeCode vs count
	Dictionary<string, int> fakeItemCount = new Dictionary<string, int>();

	/// <summary>
	/// Number of slots. Every array is sized by this value, and the buttons are found by the names
	/// Item0Btn to Item3Btn.
	/// </summary>
	const int itemCount = 4;
	public GameObject[] btns;
	UILabel[] countLabel = null;
	GameObject[] countPlus = null;
	/// <summary>
	/// A null entry marks an empty slot, which refreshItemBtn shows as locked.
	/// </summary>
	public string[] settedItemCode = null;
	/// <summary>
	/// One flag shared by all items. After the first item tutorial popup appears, no other item's
	/// popup is shown again by this component.
	/// </summary>
	bool alreadyShow = false;

	void Start()
	{
		setupUIElements();
	}
	void setupUIElements()
	{
		// Rebuilds btns from the child objects, replacing whatever array was set before.
		countLabel = new UILabel[itemCount];
		countPlus = new GameObject[itemCount];
		btns = new GameObject[itemCount];
		settedItemCode = new string[itemCount];

		for (int i = 0; i < itemCount; i++)
		{
			btns[i] = transform.Find(string.Format("Item{0}Btn", i)).gameObject;
			countLabel[i] = transform.Find(string.Format("Item{0}Btn/IMG_CountBG/TXT_Count", i)).GetComponent<UILabel>();
			countPlus[i] = transform.Find(string.Format("Item{0}Btn/IMG_CountBG/IMG_CountPlus", i)).gameObject;
		}

		int nIndex = 0;

		// Fills slots in list order, skipping "BS" codes and items with useFlag 0. Matching items
		// beyond the four slots are ignored. Unused slots
		// stay null and show as locked.
		foreach (ItemInfoPopup items in Singleton<UIManager>.instance.list_Item)
		{
			if (nIndex >= itemCount)
				break;

			if (items.itemCode.StartsWith("BS"))
				continue;

			if (items.useFlag == 0)
				continue;

			// Items highlighted by the AFTER_START tutorial get one free use. It is added on top
			// of their real amount and used up before it.
			bool bISEx = TutorialManager.existHighlightObject(TutorialManager.Type2AppearType.AFTER_START, items.itemCode);
			if( bISEx )
			{
				fakeItemCount[items.itemCode] = 1;
			}

			settedItemCode[nIndex] = items.itemCode;
			nIndex++;
		}

		refreshItemBtn();
	}


	ItemInfoPopup useItemInfo = null;
	/// <summary>
	/// Linear search that returns the first entry whose code matches the slot, or null when none
	/// matches.
	/// </summary>
	ItemInfoPopup getItemInfo(int idx)
	{
		foreach (ItemInfoPopup item in Singleton<UIManager>.instance.list_Item)
		{
			if (item.itemCode == settedItemCode[idx])
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// IT_POCKET is locked just like an empty slot. Unlocked slots show the real amount plus any
	/// tutorial count, so 0 real plus 1 tutorial shows 1.
	/// </summary>
	public void refreshItemBtn()
	{
		for (int i = 0; i < itemCount; i++)
		{
			// 여기서 가리자
			if (settedItemCode[i] == null)
			{
				// 노드가 없는 케이스
				makeBtnToLock(i, true);
			}
			else if (settedItemCode[i] == "IT_POCKET")
			{
				// 코드 강제로 넣어준거.. 따로 처리 필요..
				makeBtnToLock(i, true);
			}
			else
			{
				makeBtnToLock(i, false);

				refreshItemIcon(i);
				
				ItemInfoPopup itemInfo = getItemInfo(i);
				int nCount = itemInfo.itemAmount;

				if (fakeItemCount.ContainsKey(itemInfo.itemCode))
				{
					nCount += fakeItemCount[itemInfo.itemCode];
				}

				setCountItem(i, nCount);
			}
		}
	}
	/// <summary>
	/// Only acts in GS_PLAY or GS_READY, and it ends any ingame item highlight from the tutorial.
	/// </summary>
	public void useItem(int btnIdx)
	{
		GameManager gm = GameManager.instance;
        
		// 게임플레이 상태가 아니라면, 여기 들어가선 안된다.
		if (gm.gameState != GameState.GS_PLAY && gm.gameState != GameState.GS_READY)
			return;

		if (gm.b_TutoIngameItemHighLight)
		{
			gm.b_TutoIngameItemHighLight = false;
		}

		// 아이템 정보를 뽑아옴
		useItemInfo = getItemInfo(btnIdx);
		if (useItemInfo == null)
		{
			return;
		}

		// A remaining tutorial count skips the stock check. With no tutorial count and zero real
		// stock, input is blocked and a purchase popup opens above the top panel at depth 15000.
		// Closing the popup restores depth 5001, re-enables input and resumes play. This path
		// returns without marking an item in use.
		if (!fakeItemCount.ContainsKey(useItemInfo.itemCode) || fakeItemCount[useItemInfo.itemCode] <= 0)
		{
			// 개수가 0개이면?
			if(useItemInfo.itemAmount == 0)
			{
				gm.shapeManager.inputStatus = IN_STAT.BLOCK;

				Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = null;
				Singleton<UIManager>.instance.onFinishedBuyItemAfterUse = ItemBuyAfterUseCallBack;

				PopupManager pMgr = Singleton<PopupManager>.instance;

				pMgr.panelUITop.gameObject.SetActive(true);
				pMgr.panelUITop.SetTopUI();
				pMgr.panelUITop.SetPanelDepth(15000);

				// 아이템 구매 정보 라인 매칭 생성 - 이름  / 이펙트 / 테크 ID / 아이템 코드 / 가격 / 설명
				MasterData.instance.GetListSellData(useItemInfo.itemCode); // 아이템 구매 정보 세팅 - 가격 / 아이템 코드 값 테이블


				PopupBuyItem pop = Singleton<PopupManager>.instance.Open<PopupBuyItem>();
				pop.InitBuyItem(Singleton<UIManager>.instance.list_GoodsData,
								() => {

									pMgr.panelUITop.gameObject.SetActive(false);
									pMgr.panelUITop.SetPanelDepth(5001);

									gm.shapeManager.inputStatus = IN_STAT.READY;
									gm.ChangeGameStatus(GameState.GS_PLAY);
								});
				return;
			}
		}

		// Codes not listed below get no onItemClick call; IT_MGCBRUSH has an empty branch.
		gm.b_ItemUsing = true;

		gm.shapeManager.inputStatus = IN_STAT.READY;


		if (settedItemCode[btnIdx] == "IT_SGLBLOCK")
		{
			gm.onItemClick(EN_OPT.SINGLE, btns[btnIdx]);
		}
		else if (settedItemCode[btnIdx] == "IT_MINIHAM")
		{
			gm.onItemClick(EN_OPT.HAMMER, btns[btnIdx]);
		}
		else if (settedItemCode[btnIdx] == "IT_CTPWR")
		{
			gm.onItemClick(EN_OPT.THUNDER, btns[btnIdx]);
		}
		else if (settedItemCode[btnIdx] == "IT_MGCBRUSH")
		{

		}
		else if (settedItemCode[btnIdx] == "IT_CHANGER")
		{
			gm.onItemClick(EN_OPT.BLOCK_CHANGE, btns[btnIdx]);
		}
		else if (settedItemCode[btnIdx] == "IT_CLBOMB")
		{
			gm.onItemClick(EN_OPT.COLOR_BOMB, btns[btnIdx]);
		}
	}

	/// <summary>
	/// Runs after a purchase made from useItem. It restores input, the dim, the layer and the play
	/// state, then applies the item directly through ShapeManager or GameManager without going
	/// through onItemClick.
	/// </summary>
	private void ItemBuyAfterUseCallBack()
	{
		GameManager gm = GameManager.instance;

		gm.shapeManager.inputStatus = IN_STAT.READY;
		
		gm.setDimmedMode(false, true);

		gm.setFrontUILayer(gm.blockUI.getNextBlockObject(), false);
		gm.ChangeGameStatus(GameState.GS_PLAY);

		switch(useItemInfo.itemCode)
		{
			case "IT_SGLBLOCK":
				gm.shapeManager.singleBlockSet();
				break;
			
			case "IT_MINIHAM":
				gm.shapeManager.miniHammerSet();
				break;
			
			case "IT_CTPWR":
				gm.onThunderProcess();
				break;

			case "IT_MGCBRUSH":
				break;
			case "IT_CHANGER":
				gm.onBlockChangeProcess();
				break;

			case "IT_CLBOMB":
				gm.shapeManager.colorBombSet();
				break;
		}

		refreshItemBtn();
	}

	/// <summary>
	/// Acts on the useItemInfo chosen by the last useItem. A real use records statistics, sends one
	/// item to the server, lowers the amount and clears useItemInfo. A tutorial use only lowers the
	/// tutorial count. With 1 tutorial and 2 real, the first success uses up the tutorial count and
	/// the button then shows 2.
	/// </summary>
	public void ItemUseSuccess(string _itemType)
	{
		GameManager gm = GameManager.instance;
        
		// 튜토리얼의 아이템 표시가 아닐경우에만 들어옵니다. (실 사용 아이템)
		if (!fakeItemCount.ContainsKey(useItemInfo.itemCode) || fakeItemCount[useItemInfo.itemCode] <= 0)
		{
			gm.statistics.itemUse(useItemInfo.itemCode);

			// TIMELIMIT stages report through the challenge packet with the event template id. All
			// other stages send the stage packet with the episode number.
			if(Singleton<UIManager>.instance.stageType == "TIMELIMIT")
			{
				ToS_challengeproc tos = new ToS_challengeproc();

				tos.eventTplId = GlobalDataManager.eventTplId;
				tos.stage = GlobalDataManager.mapIndex;

				ItemInfo itemInfo = new ItemInfo();
				itemInfo.itemCode = useItemInfo.itemCode;
				itemInfo.itemAmount = 1;

				tos.item = itemInfo;

				Singleton<NetworkManager>.instance.sendPacket(tos);
			}
			else
			{
				ToS_stageproc tos = new ToS_stageproc();

				tos.episode = GlobalDataManager.UserData.userCurEpisode + 1;
				tos.stage = GlobalDataManager.mapIndex;

				ItemInfo itemInfo = new ItemInfo();
				itemInfo.itemCode = useItemInfo.itemCode;
				itemInfo.itemAmount = 1;

				tos.item = itemInfo;

				Singleton<NetworkManager>.instance.sendPacket(tos);
			}


			useItemInfo.itemAmount --;
			
			useItemInfo = null;
		}
		else
		{
			fakeItemCount[useItemInfo.itemCode] --;
		}
		
		refreshItemBtn();

		gm.bottomItemTipUI.CloseTipUI();

		gm.blockUI.ShowItemUseDisplay(false);

		// 자동으로,, 튜토리얼 나오게 세팅하자
		TutorType2 pop = null;

		switch(_itemType)
		{
			case "IT_SGLBLOCK":
				Singleton<SoundManager>.instance.PlaySound("IT_SGLBLOCK_use");
				if(!alreadyShow)
				{
					pop = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.USE_IT_SGLBLOCK, gm.highlightObj);
					alreadyShow = true;
				}

				// If the board has no room left after the single block, the game ends here and
				// returns before re-finding positions and handling the tutorial.
				gm.shapeManager.checkSpace = false;

				// no more space to place blocks ...
				if (gm.CheckNoRoom())
				{
					gm.GameEnd(EndReason.NoRoom);
					return;
				}
			break;
#region IT_MINIHAM

			case "IT_MINIHAM":
				Singleton<SoundManager>.instance.PlaySound("IT_MINIHAM_use", false, 0.13f);


				// Any pending item piece is cleared and the preview is redrawn, so the next block
				// shown matches the normal queue.
				if(gm.shapeManager.optCnst != EN_OPT.NA)
				{
					gm.shapeManager.ClearOptCnst();
				}

                gm.shapeManager.refreshNextblockSprite();

				if (!alreadyShow)
				{
					pop = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.USE_IT_MINIHAM, gm.highlightObj);
					alreadyShow = true;
				}
			break;
#endregion

#region IT_CTPWR
			case "IT_CTPWR":

				Singleton<SoundManager>.instance.PlaySound("game_skill_thunder");

				GameObject thunder = EffectHelper.getEffectPreset("Item_Lightning_UI");

				// Turning the effect off and on again restarts it, even if it was still playing.
				thunder.SetActive(false);
				thunder.SetActive(true);

				if(gm.shapeManager.optCnst != EN_OPT.NA)
				{
					gm.shapeManager.ClearOptCnst();
				}

                gm.shapeManager.refreshNextblockSprite();

				if (!alreadyShow)
				{
					pop = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.USE_IT_CTPWR, gm.highlightObj);
					alreadyShow = true;
				}
			break;
#endregion
			case "IT_CHANGER":
				if (!alreadyShow)
				{
					pop = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.USE_IT_CHANGE, gm.highlightObj);
					alreadyShow = true;
				}
				break;
			case "IT_CLBOMB":
				if(gm.shapeManager.optCnst != EN_OPT.NA)
				{
					gm.shapeManager.ClearOptCnst();
				}

                gm.shapeManager.refreshNextblockSprite();

				// If the color bomb leaves the board swept, the sweep display coroutine runs on
				// this component.
				if (gm.board.isSweeped())
				{
					StartCoroutine(gm.DisplaySweepRoutine());
				}

				break;
		}

		// Positions are re-found after every item type except a single block that ended the game.
		gm.shapeManager.FindRcdPositionAgain();

		// While a tutorial popup is open, block input stays off until its end action turns the
		// booster and input back on.
		if(pop != null)
		{
			gm.shapeManager.inputStatus = IN_STAT.BLOCK;

			//튜터 종료 시 처리
			pop.setTutorialEndAction(() => {
				// 블럭사용가능
				gm.b_EnableProcessBooster = true;
				gm.shapeManager.inputStatus = IN_STAT.READY;
			});
		}
	}


	/// <summary>
	/// Each button handler passes its fixed slot index to useItem.
	/// </summary>
	public void onItem0Btn()
	{
		useItem(0);
	}
	public void onItem1Btn()
	{
		useItem(1);
	}
	public void onItem2Btn()
	{
		useItem(2);
	}
	public void onItem3Btn()
	{
		useItem(3);
	}


	public void onComplete(GameObject obj)
	{
		obj.SetActive(false);
	}

	/// <summary>
	/// Pausing is refused in the end, end-UI and level-up states.
	/// </summary>
	public bool canbePause()
	{
		GameManager gm = GameManager.instance;
		return gm.gameState != GameState.GS_END && gm.gameState != GameState.GS_ENDUI && gm.gameState != GameState.GS_LVLUP;
	}

	public void onPauseBtn()
	{
		// no more pausing in the ending ..

		if (!canbePause())
			return;

		GameManager gm = GameManager.instance;
		gm.setPause(true);
	}

	/// <summary>
	/// A count of zero shows the plus icon instead of the number.
	/// </summary>
	public void setCountItem(int idx, int count)
	{
		if (count == 0)
		{
			countPlus[idx].SetActive(true);
			countLabel[idx].gameObject.SetActive(false);
		}
		else
		{
			countPlus[idx].SetActive(false);
			countLabel[idx].gameObject.SetActive(true);
			countLabel[idx].text = count.ToString();
		}
	}

	/// <summary>
	/// Locking turns off the collider, so a locked button cannot be pressed, and swaps the icon and
	/// count for the lock image. It relies on these child names existing.
	/// </summary>
	public void makeBtnToLock(int btnIdx, bool beLock)
	{
		GameObject item = btns[btnIdx];

		item.GetComponent<BoxCollider>().enabled = !beLock;
		item.transform.Find("IMG_ItemIcon").gameObject.SetActive(!beLock);
		item.transform.Find("IMG_CountBG").gameObject.SetActive(!beLock);
		item.transform.Find("IMG_Lock").gameObject.SetActive(beLock);
	}

	/// <summary>
	/// IT_MGCBRUSH gets an empty sprite name. Codes not listed keep whatever sprite the icon
	/// already had.
	/// </summary>
	public void refreshItemIcon(int idx)
	{
		UISprite itemImg = btns[idx].transform.Find("IMG_ItemIcon").GetComponent<UISprite>();
		
		showItemCount(btns[idx].transform, true);

		if (settedItemCode[idx] == "IT_SGLBLOCK")
		{
			itemImg.spriteName = "item_icon_single";
		}
		else if (settedItemCode[idx] == "IT_MINIHAM")
		{
			itemImg.spriteName = "item_icon_hammer";
		}
		else if (settedItemCode[idx] == "IT_CTPWR")
		{
			itemImg.spriteName = "item_icon_thunder";
		}
		else if (settedItemCode[idx] == "IT_MGCBRUSH")
		{
			itemImg.spriteName = "";
		}
		else if (settedItemCode[idx] == "IT_CHANGER")
		{
			itemImg.spriteName = "item_icon_change";
		}
		else if (settedItemCode[idx] == "IT_CLBOMB")
		{
			itemImg.spriteName = "item_icon_colorbomb";
		}
	}



	/// <summary>
	/// Returns the button of the first slot holding the code, or null when no slot does.
	/// </summary>
	public GameObject getItemBtnObj(string itemCode)
	{
		for (int i = 0; i < settedItemCode.Length; i++)
		{
			if (settedItemCode[i] == itemCode)
			{
				return btns[i];
			}
		}
		return null;
	}

	
	/// <summary>
	/// Shows or hides only the count background under the given button.
	/// </summary>
	public static void showItemCount(Transform item, bool show)
	{
		item.Find("IMG_CountBG").gameObject.SetActive(show);
	}
}
