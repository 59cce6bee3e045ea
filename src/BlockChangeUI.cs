/*
 * Lets the player swap the current block for one of up to seven basic block types. setupBlocks
 * shows one child item per type in a layout that depends on the count and hides the rest. A press
 * on an item reaches onBlockSelect. If the board has no space for that block, an OK popup opens.
 * Otherwise the choice goes into window slot 0 and a clone of the item flies to the next-block
 * sprite, after which this panel hides and the screen is undimmed.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class BlockChangeItem : MonoBehaviour {
	UISprite sprite;
	EN_CNST	settedBlock;

	/// <summary>
	/// The sprite is cached here, so setBlock only works after Awake has run.
	/// </summary>
	void Awake() {
		sprite = GetComponent<UISprite>();
	}

	/// <summary>
	/// The button's normal sprite is set along with the sprite, so the button's state changes keep
	/// showing this block. MakePixelPerfect resizes the sprite to its native size before it is
	/// scaled down to 70%.
	/// </summary>
	public void setBlock(EN_CNST cnst) {
		settedBlock = cnst;
		string spriteName = BlockUI.getBlockSpriteName(cnst);

		GetComponent<UIButton>().normalSprite = spriteName;
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		sprite.transform.localScale = new Vector3 (0.7f, 0.7f, 1f);
	}

	public EN_CNST getBlockType() { return settedBlock; }
}

public class BlockChangeUI : MonoBehaviour {
	const int maxBlockCount = 7;
	BlockChangeItem[] blocks;

	/// <summary>
	/// Expects children named Block0 through Block6, each with a BlockChangeItem.
	/// </summary>
	void Awake() {
		blocks = new BlockChangeItem[maxBlockCount];
		for(int ix=0; ix < maxBlockCount; ++ix) {
			string name = string.Format("Block{0}", ix);
			blocks[ix] = transform.Find(name).GetComponent<BlockChangeItem>();
		}
	}

	public void setupBlocks() {
		GameManager gm = GameManager.instance;
		List<EN_CNST> cnstList = gm.shapeManager.getBasicCnstList();
		Vector3[] positions = getBlockPositions(cnstList.Count);

		// Slots past the end of the list are hidden. Each button is re-enabled on every setup
		// because onBlockSelect disables the one that was used.
		for(int ix=0; ix < maxBlockCount; ++ix) {
			if(ix < cnstList.Count) {
				blocks[ix].gameObject.SetActive(true);
				blocks[ix].transform.localPosition = positions[ix];
				blocks[ix].setBlock(cnstList[ix]);
				blocks[ix].GetComponent<UIButton>().enabled = true;
			}
			else {
				blocks[ix].gameObject.SetActive(false);
			}
		}
	}

	public void onBlockSelect() {
		GameManager gm = GameManager.instance;
		// UIButton.current is the button whose click called this handler, so the item is read from
		// it rather than from a stored index.
		BlockChangeItem blockSelect = UIButton.current.GetComponent<BlockChangeItem>();
		EN_CNST settedBlock = blockSelect.getBlockType();

		// With no space for the chosen block, the game switches to menu state and a popup opens.
		// Its OK callback sets input back to READY and closes the tip.
		if(! gm.shapeManager.isExistSpace(settedBlock)) {
			gm.ChangeGameStatus(GameState.GS_MENU);
			gm.blockUI.ShowItemUseDisplay(false);

			PopupSystem popup = Singleton<PopupManager>.instance
				.Open<PopupSystem>(false);

			popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.0f, null,
				(GameObject obj) =>
				{
					gm.shapeManager.inputStatus = IN_STAT.READY;
					gm.bottomItemTipUI.CloseTipUI();

				}
			);
			
			popup.SetSystemText("POP_ITEM_UNABLE_DESC");

			return;
		}

		Singleton<SoundManager>.instance.PlaySound("it_change_block_use", false, 0f, true);

        if (gm.shapeManager.optCnst != EN_OPT.NA) gm.shapeManager.ClearOptCnst();
		// Slot 0 of the constant window is overwritten, and ApplyCnstWindows then applies the
		// change.
		gm.shapeManager.ModifyCnstWindow(0, settedBlock, true);
		gm.shapeManager.ApplyCnstWindows();
		blockSelect.GetComponent<UIButton>().enabled = false;
		gm.bottomUI.ItemUseSuccess("IT_CHANGER");

		GameObject objItem = Singleton<ResourceManager>.instance.Instantiate(blockSelect.gameObject, gm.uiRoot, true, false);
		gm.setFrontUILayer(objItem, true);
		Vector3 toPos = gm.blockUI.getNextBlockSpriteWorldPos();
		// When the 0.4 second flight ends, the clone is destroyed, this panel is hidden, the dim
		// is removed and the next block object goes back to its normal layer.
		objItem.transform.DOLocalMove(toPos, 0.4f, false).OnComplete(
			()=> {
				Destroy(objItem);
				gameObject.SetActive(false);
				gm.setDimmedMode(false, true, false);
				gm.setFrontUILayer(gm.blockUI.getNextBlockObject(), false);
			}
		);
	}

	/// <summary>
	/// Returns null for counts outside 1 to 7. Otherwise all items sit at y 30 with fixed x values:
	/// seven items 80 apart from -240 to 240, six items 95 apart from -240 to 235, three at -150, 0
	/// and 150, and a single item at the center.
	/// </summary>
	Vector3[] getBlockPositions(int count) {
		Vector3[] retval = null;
		if(count > maxBlockCount || count < 1)
			return retval;

		retval = new Vector3[count];
		const float posY = 30.0f;

		if(count == 7) {
			retval[0] = new Vector3(-240.0f, posY, 0.0f);
			retval[1] = new Vector3(-160.0f, posY, 0.0f);
			retval[2] = new Vector3(-80.0f, posY, 0.0f);
			retval[3] = new Vector3(0.0f, posY, 0.0f);
			retval[4] = new Vector3(80.0f, posY, 0.0f);
			retval[5] = new Vector3(160.0f, posY, 0.0f);
			retval[6] = new Vector3(240.0f, posY, 0.0f);
		}
		else if(count == 6) {
			retval[0] = new Vector3(-240.0f, posY, 0.0f);
			retval[1] = new Vector3(-145.0f, posY, 0.0f);
			retval[2] = new Vector3(-50.0f, posY, 0.0f);
			retval[3] = new Vector3(45.0f, posY, 0.0f);
			retval[4] = new Vector3(140.0f, posY, 0.0f);
			retval[5] = new Vector3(235.0f, posY, 0.0f);
		}
		else if(count == 5) {
			retval[0] = new Vector3(-215.0f, posY, 0.0f);
			retval[1] = new Vector3(-110.0f, posY, 0.0f);
			retval[2] = new Vector3(-5.0f, posY, 0.0f);
			retval[3] = new Vector3(100.0f, posY, 0.0f);
			retval[4] = new Vector3(205.0f, posY, 0.0f);
		}
		else if(count == 4) {
			retval[0] = new Vector3(-170.0f, posY, 0.0f);
			retval[1] = new Vector3(-55.0f, posY, 0.0f);
			retval[2] = new Vector3(60.0f, posY, 0.0f);
			retval[3] = new Vector3(175.0f, posY, 0.0f);
		}
		else if(count == 3) {
			retval[0] = new Vector3(-150.0f, posY, 0.0f);
			retval[1] = new Vector3(0.0f, posY, 0.0f);
			retval[2] = new Vector3(150.0f, posY, 0.0f);
		}
		else if(count == 2) {
			retval[0] = new Vector3(-75.0f, posY, 0.0f);
			retval[1] = new Vector3(75.0f, posY, 0.0f);
		}
		else {
			retval[0] = new Vector3(0.0f, posY, 0.0f);
		}

		return retval;
	}
}
