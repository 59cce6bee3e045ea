/*
 * Drives the in-game panel that previews the next two pieces, shows the remaining turns and
 * handles the swap button. SetStyleBlockUI has to run before setTurnCount, because it looks up the
 * low-turn warning effect and its number label, which setTurnCount then toggles and writes.
 * Clicked_Swap checks the game and ShapeManager state, asks ShapeManager to exchange the current
 * and next piece, and sets b_Changing to block further swaps until TSSwapOnFinished clears it.
 * ShowItemUseDisplay starts a coroutine that repeats a sound each second for as long as the shared
 * flag stays set.
 */
using System.Collections;
using UnityEngine;

public class BlockUI : MonoBehaviour
{
	/// <summary>
	/// Holds the sum of this panel's local position and the sprite's local position. It is taken
	/// once in Awake, so later moves of either object are not reflected.
	/// </summary>
	private Vector3 nextBlockPos;
	private Vector3 nextnextBlockPos;
	
	public GameObject obj_NextBlock; // NextBlock Sprite Obj : 22 x 20
	public GameObject img_NextBlockBGShadow;
	public UISprite img_NextBlockBG;
	public UISprite img_NextBlock;

	public GameObject itemUseDisplay;
    
	public GameObject obj_NextEmpty;
	public GameObject obj_Turn;
	public UILabel txt_Turn;
	public UILabel txt_TurnRed;
	public UILabel txt_TurnRedParticle;
	public GameObject tutorialTurnBG;
    
	public GameObject lastTurnBombOut;
    
	public GameObject obj_NextNextBlock; // NextBlock Sprite Obj : 22 x 20
	public UISprite img_NextNextBlockBG;
	public UISprite img_NextNextBlock;
	public GameObject obj_NextNextEmpty;

	/// <summary>
	/// When true, setTurnCount keeps the normal label even at 3 turns or fewer, and it hides the
	/// warning effect.
	/// </summary>
	public bool forceNormalTurnLabel = false;
    
	public GameObject obj_Swap;
	public TweenScale ts_Swap;
	public BTLabel txt_SwapCount;
	public GameObject swap_End_Effect;
	/// <summary>
	/// Cleared after the first swap in Clicked_Swap and not set true again in this class, so the
	/// swap count label is lowered at most once.
	/// </summary>
	public bool b_SwapDrawFlag = true;

	// 스윕시 마지막 턴에서 나오는 폭탄 연출
	public GameObject paticle_LastBonusBombGen_1;
	public GameObject paticle_LastBonusBombGen_2;

	// 터치 전환시 새로운 터치가 이루어지지 않도록
	// 이펙트 지속시간이 정리되면 바로 풀도록
	bool b_Changing = false;

	/// <summary>
	/// Set by SetStyleBlockUI from the effect preset. They stay null until it runs, and
	/// setTurnCount reads them.
	/// </summary>
	GameObject turnChaNotEnough;
	Transform numBox;
	BTLabel txt_ChaTurn;
	
	void Awake()
	{
		setupUIElements();
	}
	
	void setupUIElements()
	{
		nextBlockPos = transform.localPosition + img_NextBlock.transform.localPosition;
		nextnextBlockPos = transform.localPosition + img_NextNextBlock.transform.localPosition;
	}
	
	int prevTurnCount;

	/// <summary>
	/// "normal" and "finale" show the turn panel, and "TIMELIMIT" hides it. All three apply
	/// StyleNormal. Any other string only fetches the warning-effect references.
	/// </summary>
	public void SetStyleBlockUI(string _style)
	{
		turnChaNotEnough = EffectHelper.getEffectPreset("TurnCha_Notenough");
		numBox = turnChaNotEnough.transform.Find("TurnCha_anima/Numbox/Numbox_ainma");
		txt_ChaTurn = numBox.Find("Label").GetComponent<BTLabel>();

		switch(_style)
		{
			case "normal":
				obj_Turn.SetActive(true); // 턴제한 전용..?
				StyleNormal();
			break;
			case "finale" :
				obj_Turn.SetActive(true); // 턴제한용
				StyleNormal();
			break;
			case "TIMELIMIT":
				obj_Turn.SetActive(false);// 상단에 턴 표시가 나가기에 가림
				StyleNormal();// 현재는 동일 스타일
				break;
		}
	}
	/// <summary>
	/// Simple, fully opaque sprites with the shadow shown. The next-next background is resized to
	/// its sprite's native size.
	/// </summary>
	private void StyleNormal()
	{		
		tutorialTurnBG.SetActive(false);
		img_NextBlockBGShadow.SetActive(true);

		img_NextBlockBG.spriteName = "display_center_box_1";
		img_NextBlockBG.type = UIBasicSprite.Type.Simple;
		img_NextBlockBG.color = new Color(1f, 1f, 1f, 1f);

		img_NextNextBlockBG.spriteName = "display_next_body";
		img_NextNextBlockBG.type = UIBasicSprite.Type.Simple;

		img_NextNextBlockBG.MakePixelPerfect();
	}
	/// <summary>
	/// Sliced shadow sprites at 70% alpha with the shadow hidden. The next-next background is given
	/// a fixed size of 68 by 66.
	/// </summary>
	private void StyleFinale()
	{
		tutorialTurnBG.SetActive(false);
		img_NextBlockBGShadow.SetActive(false);

		img_NextBlockBG.spriteName = "finale_box_shadow";
		img_NextBlockBG.type = UIBasicSprite.Type.Sliced;
		img_NextBlockBG.color = new Color(1f, 1f, 1f, 0.7f);

		img_NextNextBlockBG.spriteName = "finale_box_shadow";
		img_NextNextBlockBG.type = UIBasicSprite.Type.Sliced;

		img_NextNextBlockBG.SetDimensions(68, 66);
	}

	/// <summary>
	/// With 1 turn left, only the next slot shows the bomb, and the next-next slot is replaced by
	/// its empty placeholder. With 2 or more turns left, both slots show the bomb. At 0 or fewer
	/// turns, nothing changes.
	/// </summary>
	public void setBlockLastBonus()
	{
		GameManager gm = GameManager.instance;
		int nRemainCount = gm.statistics.RemainTurnCount;

		if(nRemainCount == 1)
		{
			img_NextBlock.spriteName = "display_bomb_last";
			img_NextBlock.MakePixelPerfect();

			img_NextNextBlock.gameObject.SetActive(false);
			obj_NextNextEmpty.SetActive(true);

			paticle_LastBonusBombGen_1.SetActive(true);
		}
		else if(nRemainCount >= 2)
		{
			img_NextBlock.spriteName = "display_bomb_last";
			img_NextNextBlock.spriteName = "display_bomb_last";

			img_NextBlock.MakePixelPerfect();
			img_NextNextBlock.MakePixelPerfect();

			// Drawn at half size after the pixel-perfect resize, matching setNextNextBlockSprite.
			img_NextNextBlock.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);

			paticle_LastBonusBombGen_1.SetActive(true);
			paticle_LastBonusBombGen_2.SetActive(true);
		}
	}

	public void setBlockSprite(EN_CNST next, EN_CNST nextNext)
	{
		setNextBlockSprite(next);
		setNextNextBlockSprite(nextNext);
	}
	
	/// <summary>
	/// The second preview is always shown at half scale after its sprite is sized to native
	/// dimensions.
	/// </summary>
	public void setNextNextBlockSprite(EN_CNST nextNext)
	{
		string imgName = getBlockSpriteName(nextNext);
		img_NextNextBlock.spriteName = imgName;
		img_NextNextBlock.MakePixelPerfect();
		img_NextNextBlock.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
	}
	
	public void setNextBlockSprite(EN_CNST next)
	{
		string imgName = getBlockSpriteName(next);
		img_NextBlock.spriteName = imgName;
		img_NextBlock.MakePixelPerfect();
	}
	
	/// <summary>
	/// Maps a shape to its atlas sprite name. D1 and SG share one sprite. Shapes not listed return
	/// null, and the setters then assign that null as the sprite name.
	/// </summary>
	public static string getBlockSpriteName(EN_CNST shape)
	{
		switch (shape)
		{
			case EN_CNST.I2:
				return "display_block_I2";

			case EN_CNST.I3:
				return "display_block_I3";

			case EN_CNST.J4:
				return "display_block_J4";

			case EN_CNST.J5:
				return "display_block_J5";

			case EN_CNST.L4:
				return "display_block_L4";

			case EN_CNST.L5:
				return "display_block_L5";

			case EN_CNST.O4:
				return "display_block_O4";

			case EN_CNST.O6:
				return "display_block_O6";

			case EN_CNST.S4:
				return "display_block_S4";

			case EN_CNST.S5:
				return "display_block_S5";

			case EN_CNST.U5:
				return "display_block_U5";

			case EN_CNST.V3:
				return "display_block_V3";

			case EN_CNST.Z4:
				return "display_block_Z4";

			case EN_CNST.Z5:
				return "display_block_Z5";

			case EN_CNST.BOMB_CUBE:
				return "display_bomb_3x3";

			case EN_CNST.BOMB_HORZ:
				return "display_bomb_horizontal";

			case EN_CNST.BOMB_VERT:
				return "display_bomb_vertical";

			case EN_CNST.BOMB_SUPER:
				return "display_bomb_super";

			case EN_CNST.D1:
			case EN_CNST.SG:
				return "display_block_EV1";

			case EN_CNST.DB:
				return "display_block_EV2";

			case EN_CNST.BOMB_THREEVERT:
				return "display_bomb_missile";

			case EN_CNST.NUCLEAR:
				return "block_superbomb";

			case EN_CNST.HAMMER:
				return "display_hammer";

			case EN_CNST.COLOR_BOMB:
				return "display_colorbomb";

			case EN_CNST.THUNDER:
				return "display_thunder";

			default:
				return null;
		}
	}
	
	/// <summary>
	/// INFINITE_TURN hides the turn panel and returns before any label is touched. Above 3 turns,
	/// or when forced, the normal label is shown and the warning is hidden. At 3 or fewer, the red
	/// label, its particle label and the warning are used instead.
	/// </summary>
	public void setTurnCount(int turnCnt)
	{
		if (turnCnt == IngameDefines.INFINITE_TURN)
		{
			obj_Turn.gameObject.SetActive(false);
			return;
		}
		if (turnCnt > 3 || forceNormalTurnLabel)
		{
			txt_TurnRed.gameObject.SetActive(false);
			txt_Turn.gameObject.SetActive(true);
			txt_Turn.text = turnCnt.ToString();
			if (turnChaNotEnough.activeSelf)
			{
				turnChaNotEnough.SetActive(false);
			}
		}
		else
		{
			txt_Turn.gameObject.SetActive(false);
			txt_TurnRed.gameObject.SetActive(true);
			txt_TurnRed.text = turnCnt.ToString();
			txt_TurnRedParticle.text = turnCnt.ToString();
			// The alarm plays only when the warning goes from hidden to shown. A countdown of 3,
			// 2, 1 therefore sounds once.
			if (!turnChaNotEnough.activeSelf)
			{
				turnChaNotEnough.SetActive(true);
				Singleton<SoundManager>.instance.PlaySound("game_turn_alarm", false);
			}
			// Turning the number box off and on again re-runs OnEnable on it and its children on
			// every low-turn update.
			numBox.gameObject.SetActive(false);
			numBox.gameObject.SetActive(true);
			txt_ChaTurn.text = turnCnt.ToString();
		}

		prevTurnCount = turnCnt;
	}

	public void onChangeBlock()
	{
		ShapeManager sm = GameManager.instance.shapeManager;
		sm.changeCurrentCnst();
	}

	/// <summary>
	/// Returns a world position, unlike the two preview getters, which return cached local sums.
	/// </summary>
	public Vector3 getTurnCountLabelPos()
	{
		return txt_Turn.transform.position;
	}

	public Vector3 getNextBlockSpriteWorldPos()
	{
		return nextBlockPos;
	}

	public Vector3 getNextNextBlockSpriteWorldPos()
	{
		return nextnextBlockPos;
	}

	public GameObject getNextObject()
	{
		return obj_NextBlock;
	}
	
	public GameObject getNextBGShadowObject()
	{
		return img_NextBlockBGShadow;
	}


	public GameObject getNextBlockObject()
	{
		return img_NextBlock.gameObject;
	}

	public void ShowSwapUI()
	{
		obj_Swap.SetActive(true);

		// 스왑 횟수 텍스트 세팅
		txt_SwapCount.text = GlobalDataManager.swap_Count.ToString();
	}

	/// <summary>
	/// The end effect is started first, and the panel itself is hidden 0.1 seconds later through
	/// UIManager's delay.
	/// </summary>
	public void HideSwapUI()
	{
		swap_End_Effect.SetActive(true);

		Singleton<UIManager>.instance.DelayOperation(0.1f, () =>
		{
			obj_Swap.SetActive(false);
		});
	}

	public void TSSwapOnFinished()
	{
		b_Changing = false;
	}

	/// <summary>
	/// Shared between ShowItemUseDisplay and the sound coroutine. Clearing it stops the loop at its
	/// next check.
	/// </summary>
	bool b_ItemUseDisplaySound = false;
	public void ShowItemUseDisplay(bool _show)
	{
		b_ItemUseDisplaySound = _show;

		itemUseDisplay.SetActive(_show);

		if(_show)
		{
			StartCoroutine(Cor_ItemUseDisplaySound());
		}
		else
		{
			Singleton<SoundManager>.instance.StopSound("it_fx_light");
		}
	}
	IEnumerator Cor_ItemUseDisplaySound()
	{
		Singleton<SoundManager>.instance.PlaySound("it_fx_light");

		// Plays once at once, then once per second. The check after each wait keeps the sound from
		// playing again if the display was closed during that second.
		while(b_ItemUseDisplaySound)
		{
			yield return new WaitForSeconds(1f);

			if(b_ItemUseDisplaySound)
			{
				Singleton<SoundManager>.instance.PlaySound("it_fx_light");
			}
		}
	}

	/// <summary>
	/// Ignored while an item is in use or outside GS_PLAY, so swaps cannot start during other
	/// states.
	/// </summary>
	public void Clicked_Swap()
	{
		if (GameManager.instance.b_ItemUsing)
			return;

		if (GameManager.instance.gameState != GameState.GS_PLAY)
			return;
        
		ShapeManager sm = GameManager.instance.shapeManager;
        
		// 지금 등록된 블럭이 나오고 있는 경우에는 일단 바꾸지 않음
		if (sm.optCnst != EN_OPT.NA)
		{
			// When an item piece is pending, a swap is refused if the selected item piece already
			// equals the current piece.
			if (sm.GetSelectedCnst(sm.optCnst) == sm.cnst0)
				return;
		}
		else
		{
			// Otherwise a swap is refused when the current and next pieces are the same shape,
			// since swapping would change nothing.
			if (sm.cnst0 == sm.cnst1)
				return;
		}

		// 다음 블럭 놓으려면 놓을 공간이 있어야함, 없으면 놓지 않기때문에 변경하지 않는다.
		if (!sm.isExistSpace(sm.cnst1))
		{

			PopupSystem systemPopup_AlreadyHaveItem = Singleton<PopupManager>.instance.Open<PopupSystem>();
			systemPopup_AlreadyHaveItem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK);
			systemPopup_AlreadyHaveItem.SetSystemText("POP_ITEM_UNABLE_DESC");

			return;
		}

		// The stored swap count is not changed here; only its label is. A count of 3 shows 2,
		// while a count of 1 leaves the label at 1, because the lowered value is written only
		// while it stays above zero.
		if (GlobalDataManager.swap_Count > 0)
		{
			if (b_Changing)
				return;

			b_Changing = true;

			// The scale tween is enabled and rewound so that it plays from its start on every
			// swap.
			ts_Swap.enabled = true;
			ts_Swap.ResetToBeginning();

			onChangeBlock();

			if (b_SwapDrawFlag)
			{
				int nSwapCnt = GlobalDataManager.swap_Count;
				nSwapCnt--;

				if(nSwapCnt > 0)
				{
					// 화이트 오버레이 이펙트와 동일한 시간에 숫자 바꿈
					txt_SwapCount.text = "" + (nSwapCnt);
				}

				b_SwapDrawFlag = false;
			}

		}
	}

	public void showBlockSprite(bool show)
	{
		img_NextBlock.gameObject.SetActive(show);
		img_NextNextBlock.gameObject.SetActive(show);
	}
}
