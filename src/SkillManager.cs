/*
 * Applies the playing character's skill during a puzzle game, using state that is all static and
 * shared. The first CheckSkill call after a reset loads the character's master data and skill type
 * and caches two integer skill values chosen by the character's break count. Later calls from game
 * events (game start, line clear, turn consumed, game clear) go to the one handler for that skill
 * type. The handler either rolls a percentage chance or compares a progress counter, then places
 * bombs, thunder, coin boxes or random boxes, or adds turns or score. Rolled skills raise
 * GlobalDataManager.skillFailCount on a miss and zero it on a hit, which FinalSkillValue uses to
 * raise later chances.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillManager : MonoBehaviour
{
	/// <summary>
	/// Set once CheckSkill has loaded the data below; it stays set until ResetSkillValue clears it,
	/// so the load runs at most once between resets.
	/// </summary>
	public static bool b_Once = false;
	private static CharacterData charData = null;
	private static CharInfoData charInfoData = null;
	public static SKILL_TYPE skillType = SKILL_TYPE.NONE_SKILL;
	/// <summary>
	/// Filled with two entries when loaded: index 0 (a chance, an interval or a line count, by
	/// skill) and index 1 (an amount or a cap), each a table value integer-divided by 10000.
	/// </summary>
	public static List<int> list_SkillValue = new List<int>();

	/// <summary>
	/// Counts how many times each placing skill has fired, compared against the cap in
	/// list_SkillValue[1]; only ResetSkillValue sets them back to zero.
	/// </summary>
	public static int curSkillThunderCount = 0;
	public static int curSkillCoinBoxCount = 0;
	public static int curSkillRandomBoxCount = 0;
    public static int curSkillVerticalBombCount = 0;
    public static int curSkillHorizontalBombCount = 0;

    /// <summary>
    /// Clearing b_Once and the list makes the next CheckSkill reload the character data; skillType
    /// and GlobalDataManager.skillFailCount are left as they are.
    /// </summary>
    public static  void ResetSkillValue()
    {
		b_Once = false;
		list_SkillValue.Clear();

		curSkillThunderCount = 0;
		curSkillCoinBoxCount = 0;
		curSkillRandomBoxCount = 0;
        curSkillVerticalBombCount = 0;
        curSkillHorizontalBombCount = 0;
	}

	/// <summary>
	/// Raises the base chance once for every full _probStep misses. Example: base 10, 5 misses,
	/// value 2, step 2 gives 5/2 = 2 steps, so 10 * 2^2 = 40. A step of 0 returns the base
	/// unchanged and avoids dividing by zero; results of 100 or more always pass the 0..99 roll.
	/// </summary>
	public static int FinalSkillValue(int _skillValue1,int _failCount,int _probValue,int _probStep)
	{
		if (0 == _probStep)
			return _skillValue1;
		return _skillValue1*(int)System.Math.Pow(_probValue, _failCount/_probStep);
	}

	/// <summary>
	/// Returns at once if values are already cached, so repeated calls never append a second pair.
	/// Break counts 0 to 10 pick skill1 to skill11; a table value of 150000 becomes 15. Any other
	/// count logs an error and leaves the list empty.
	/// </summary>
	public static void GetSkillValueBySkillLevel(CharInfoData _charInfoData,int _breakCount)
	{
		if (0 < list_SkillValue.Count)
			return;

		switch (_breakCount)
		{
			case 0:
				list_SkillValue.Add(_charInfoData.skill1value_1/10000);
				list_SkillValue.Add(_charInfoData.skill1value_2/10000);
				break;
			case 1:
				list_SkillValue.Add(_charInfoData.skill2value_1/10000);
				list_SkillValue.Add(_charInfoData.skill2value_2/10000);
				break;
			case 2:
				list_SkillValue.Add(_charInfoData.skill3value_1/10000);
				list_SkillValue.Add(_charInfoData.skill3value_2/10000);
				break;
			case 3:
				list_SkillValue.Add(_charInfoData.skill4value_1/10000);
				list_SkillValue.Add(_charInfoData.skill4value_2/10000);
				break;
			case 4:
				list_SkillValue.Add(_charInfoData.skill5value_1/10000);
				list_SkillValue.Add(_charInfoData.skill5value_2/10000);
				break;
			case 5:
				list_SkillValue.Add(_charInfoData.skill6value_1/10000);
				list_SkillValue.Add(_charInfoData.skill6value_2/10000);
				break;
			case 6:
				list_SkillValue.Add(_charInfoData.skill7value_1/10000);
				list_SkillValue.Add(_charInfoData.skill7value_2/10000);
				break;
			case 7:
				list_SkillValue.Add(_charInfoData.skill8value_1/10000);
				list_SkillValue.Add(_charInfoData.skill8value_2/10000);
				break;
			case 8:
				list_SkillValue.Add(_charInfoData.skill9value_1/10000);
				list_SkillValue.Add(_charInfoData.skill9value_2/10000);
				break;
			case 9:
				list_SkillValue.Add(_charInfoData.skill10value_1/10000);
				list_SkillValue.Add(_charInfoData.skill10value_2/10000);
				break;
			case 10:
				list_SkillValue.Add(_charInfoData.skill11value_1/10000);
				list_SkillValue.Add(_charInfoData.skill11value_2/10000);
				break;
			default:
				Debug.LogError(" charCode = "+_charInfoData.charcode+" ,,, BreakCount = "+_breakCount);
				break;
		}
	}

	/// <summary>
	/// Entry point for game events; it does nothing while boosters are disabled or a tutorial step
	/// is active.
	/// </summary>
	public static void CheckSkill(SKILL_OPERATION_TYPE _operationType)
	{
		GameManager gm = GameManager.instance;
		if (!gm.b_EnableProcessBooster)
			return;

		if (TutorialManager.Type1Step.noNeed != TutorialManager.type1Step)
			return;

		if (!b_Once)
		{
			charData = GlobalDataManager.UserData.playChaData;
			charInfoData = MasterData.instance.GetCharInfoData (GlobalDataManager.UserData.userCharCode);
			// Enum.Parse needs skillcode to match a SKILL_TYPE name exactly and throws otherwise.
			skillType = (SKILL_TYPE)System.Enum.Parse(typeof(SKILL_TYPE), charInfoData.skillcode);
			GetSkillValueBySkillLevel(charInfoData,charData.breakCount);
			b_Once = true;
		}

		// Each skill type reacts to just one operation type; any other pairing falls through
		// without effect.
		switch (skillType)
		{
			case SKILL_TYPE.START_ADD_TURN:
				if (SKILL_OPERATION_TYPE.GAMESTART == _operationType)
				{
					SkillStartAddTurn(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.START_ADD_BLOCK_VERTICAL:
				if (SKILL_OPERATION_TYPE.GAMESTART == _operationType)
				{
					SkillStartChangeBlockVerticalBomb(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.START_ADD_BLOCK_HORIZON:
				if (SKILL_OPERATION_TYPE.GAMESTART == _operationType)
				{
					SkillStartChangeBlockHorizontalBomb(list_SkillValue[0],list_SkillValue[1]);
				}
				break;

			case SKILL_TYPE.PLAY_LINECLEAR_PER_CTPWR:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateThunder(true,list_SkillValue[0], list_SkillValue[1],false);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_PER_CTPWR_BLOCK:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateThunder(true,list_SkillValue[0], list_SkillValue[1],true);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_PER_COINBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateCoinBox(true,list_SkillValue[0], list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_PER_RANDOMBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateRandomBox(true,list_SkillValue[0], list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_COUNT_CTPWR:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateThunder(false,list_SkillValue[0], list_SkillValue[1],false);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_COUNT_CTPWR_BLOCK:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateThunder(false,list_SkillValue[0], list_SkillValue[1],true);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_COUNT_COINBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateCoinBox(false,list_SkillValue[0], list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_COUNT_RANDOMBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillCreateRandomBox(false,list_SkillValue[0], list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_LINECLEAR_PTBONUS:
				// This bonus fires on any clear of one or more lines, while the 2- and 3-line
				// variants below need that exact count.
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType&&1<=gm.lineBurstCnt)
				{
					SkillLineClearAddScore(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_2LINECLEAR_PTBONUS:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType&&2==gm.lineBurstCnt)
				{
					SkillLineClearAddScore(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_3LINECLEAR_PTBONUS:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType&&3==gm.lineBurstCnt)
				{
					SkillLineClearAddScore(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_TURN_COUNT_CASCADE:
				// Has no case body, so this skill type has no effect through CheckSkill.
				break;
			case SKILL_TYPE.PLAY_TURN_BLOCK_VERTICAL:
				if (SKILL_OPERATION_TYPE.CONSUMETURN == _operationType)
				{
					SkillChangeBlockVerticalBomb(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_TURN_BLOCK_HORIZON:
				if (SKILL_OPERATION_TYPE.CONSUMETURN == _operationType)
				{
					SkillChangeBlockHorizontalBomb(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_3COMBO_PER_CTPWR:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillComboCreateThunder(list_SkillValue[0],list_SkillValue[1],false);
				}
				break;
			case SKILL_TYPE.PLAY_3COMBO_PER_CTPWR_BLOCK:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillComboCreateThunder(list_SkillValue[0],list_SkillValue[1],true);
				}
				break;
			case SKILL_TYPE.PLAY_3COMBO_PER_RANDOMBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillComboCreateRandomBox(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.PLAY_3COMBO_PER_COINBOX:
				if (SKILL_OPERATION_TYPE.LINECLEAR == _operationType)
				{
					SkillComboCreateCoinBox(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
			case SKILL_TYPE.CLEAR_GET_COIN:
				if (SKILL_OPERATION_TYPE.GAMECLEAR == _operationType)
				{
					// Only the roll happens here; the visible effect comes later from
					// SkillAddCoin, which reads the resulting fail count.
					SkillFailCountByAddCoin(list_SkillValue[0],list_SkillValue[1]);
				}
				break;
		}
	}

	/// <summary>
	/// Random.Range with ints gives 0..99, so rRand &lt;= resultValue-1 hits with resultValue
	/// percent odds: at 30, rolls 0..29 hit. The turns are added in the effect callback, while the
	/// fail count is reset right away.
	/// </summary>
	private static void SkillStartAddTurn (int _skillValue1, int _skillValue2)
	{
		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		GameManager gm = GameManager.instance;
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1) 
		{
			gm.SetChaSkillEffect (true, new Vector3 (270, 423, 0), 1f, () =>
			{
				gm.statistics.addRemainTurnCount(_skillValue2);
				gm.blockUI.setTurnCount(gm.statistics.RemainTurnCount);
			});
			GlobalDataManager.skillFailCount = 0;
		} 
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}
		
	/// <summary>
	/// Needs at least _skillValue2 firm normal blocks on the board as well; too few blocks counts
	/// as a miss and raises the fail count.
	/// </summary>
	private static void SkillStartChangeBlockVerticalBomb (int _skillValue1, int _skillValue2)
	{
		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		GameManager gm = GameManager.instance;
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1 && _skillValue2 <= gm.board.GetFirmNormalBlockCount()) 
		{
			gm.ProcessSkillBomb (EN_DOL.BOMB_VERT, _skillValue2);
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}

    /// <summary>
    /// Same as the vertical version, but places horizontal bombs.
    /// </summary>
    private static void SkillStartChangeBlockHorizontalBomb(int _skillValue1, int _skillValue2)
    {
        int resultValue = FinalSkillValue(_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
        GameManager gm = GameManager.instance;
        int rRand = Random.Range(0, 100);
        if (rRand <= resultValue - 1 && _skillValue2 <= gm.board.GetFirmNormalBlockCount())
        {
            gm.ProcessSkillBomb(EN_DOL.BOMB_HORZ, _skillValue2);
            GlobalDataManager.skillFailCount = 0;
        }
        else
        {
            GlobalDataManager.skillFailCount++;
        }
    }



    /// <summary>
    /// The cap and the three-combo checks return before any roll, so calls that stop there leave
    /// the fail count unchanged.
    /// </summary>
    private static void SkillComboCreateThunder (int _skillValue1, int _skillValue2,bool b_CreateBlock)
	{
		GameManager gm = GameManager.instance;

		if (curSkillThunderCount >= _skillValue2)
			return;
		if (gm.statistics.CurrentComboCount < 3)
			return;

		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1 && gm.board.FindFirmNormalBlock()) 
		{
			OperationThunder (b_CreateBlock);
			curSkillThunderCount++;
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}

	/// <summary>
	/// Same gate as the combo thunder: a cap first, then at least three combos, then a roll that
	/// also needs a firm normal block.
	/// </summary>
	private static void SkillComboCreateRandomBox (int _skillValue1, int _skillValue2)
	{
		GameManager gm = GameManager.instance;

		if (curSkillRandomBoxCount >= _skillValue2)
			return;
		if (gm.statistics.CurrentComboCount < 3)
			return;

		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1 && gm.board.FindFirmNormalBlock()) 
		{
			SkillRandomBoxCreator ();
			curSkillRandomBoxCount++;
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}

	/// <summary>
	/// Same gate as the combo random box, but places a coin box and counts against the coin box
	/// cap.
	/// </summary>
	private static void SkillComboCreateCoinBox (int _skillValue1, int _skillValue2)
	{
		GameManager gm = GameManager.instance;

		if (curSkillCoinBoxCount >= _skillValue2)
			return;
		if (gm.statistics.CurrentComboCount < 3)
			return;

		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1 && gm.board.FindFirmNormalBlock()) 
		{
			SkillCoinBoxCreator ();
			curSkillCoinBoxCount++;
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}

	/// <summary>
	/// Records only the roll outcome in the fail count; zero after a hit is what SkillAddCoin
	/// checks for.
	/// </summary>
	private static void SkillFailCountByAddCoin (int _skillValue1, int _skillValue2)
	{
		GameManager gm = GameManager.instance;

		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1)
		{
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}

	/// <summary>
	/// Shows the character effect only for the coin skill and only when the fail count is zero.
	/// </summary>
	public static  void SkillAddCoin ()
	{
		if (SKILL_TYPE.CLEAR_GET_COIN == skillType)
		{
			if (0 == GlobalDataManager.skillFailCount)
			{
				GameManager gm = GameManager.instance;
				gm.SetChaSkillEffect (false, default(Vector3));
			}
		}
	}

    /// <summary>
    /// Turn-based and with no roll: used turns divided by the interval gives the intervals passed.
    /// With an interval of 5 and 10 turns used, that is 2, so a second bomb is placed if one has
    /// been placed so far. At most one bomb per call, up to the _skillValue2 cap.
    /// </summary>
    private static void SkillChangeBlockVerticalBomb(int _skillValue1, int _skillValue2)
    {
        if (curSkillVerticalBombCount >= _skillValue2)
            return;

        GameManager gm = GameManager.instance;

        int useCurCurTurnCount = gm.preUseTurnCount / _skillValue1;

        if (useCurCurTurnCount > curSkillVerticalBombCount && gm.board.FindFirmNormalBlock())
        {
            gm.ProcessSkillBomb(EN_DOL.BOMB_VERT, 1);
            curSkillVerticalBombCount++;
        }
    }

    /// <summary>
    /// Same turn-interval rule as the vertical version, with its own counter.
    /// </summary>
    private static void SkillChangeBlockHorizontalBomb(int _skillValue1, int _skillValue2)
    {
        if (curSkillHorizontalBombCount >= _skillValue2)
            return;

        GameManager gm = GameManager.instance;

        int useCurCurTurnCount = gm.preUseTurnCount / _skillValue1;

        if (useCurCurTurnCount > curSkillHorizontalBombCount && gm.board.FindFirmNormalBlock())
        {
            gm.ProcessSkillBomb(EN_DOL.BOMB_HORZ, 1);
            curSkillHorizontalBombCount++;
        }
    }

    /// <summary>
    /// The score is added and the UI refreshed only in the callback of the 0.4-second character
    /// effect.
    /// </summary>
    private static void SkillLineClearAddScore (int _skillValue1, int _skillValue2)
	{
		int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
		GameManager gm = GameManager.instance;
		int rRand = Random.Range(0, 100);
		if (rRand <= resultValue-1)
		{
			GameManager.instance.SetChaSkillEffect(true , new Vector3(-198,440,0), 0.4f, () =>
			{
				GameManager.instance.statistics.addScoreByLineClearCharacterSkill(_skillValue2);
				GameManager.instance.refreshScoreUI();
			});
			GlobalDataManager.skillFailCount = 0;
		}
		else
		{
			GlobalDataManager.skillFailCount++;
		}
	}
		
	/// <summary>
	/// Percent mode rolls and updates the fail count. Count mode fires when BurstCount /
	/// _skillValue1 passes the thunders placed: with 4 and 9 bursts that is 2, so a second thunder
	/// fires. Count mode skips the firm block check and leaves the fail count alone.
	/// </summary>
	private static void SkillCreateThunder (bool _isPercent,int _skillValue1, int _skillValue2, bool b_CreateBlock)
	{
		if (curSkillThunderCount >= _skillValue2)
			return;
		GameManager gm = GameManager.instance;
		if (true == _isPercent)
		{
			int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
			int rRand = Random.Range(0, 100);
			if (rRand <= resultValue - 1 && gm.board.FindFirmNormalBlock())
			{
				OperationThunder (b_CreateBlock);
				curSkillThunderCount++;
				GlobalDataManager.skillFailCount = 0;
			}
			else
			{
				GlobalDataManager.skillFailCount++;
			}
		} 
		else
		{
			if (gm.statistics.BurstCount/_skillValue1 > curSkillThunderCount)
			{
				OperationThunder (b_CreateBlock);
				curSkillThunderCount++;
	        }
		}
	}

	/// <summary>
	/// With b_CreateBlock a thunder block is placed on the board; otherwise thunder runs at once
	/// with a sound and an effect.
	/// </summary>
	private static void OperationThunder (bool b_CreateBlock)
	{
		GameManager gm = GameManager.instance;
		if (b_CreateBlock)
		{
			SkillThunderBlockCreator();
		}
		else
		{
			gm.OperationThunder ();
			SoundManager.instance.PlaySound ("game_skill_thunder");
			GameObject obj =  EffectHelper.getEffectPreset("Item_Lightning_UI");
			// Turning the preset off and on again restarts it, so it replays even if it was
			// already active.
			obj.SetActive (false);
			obj.SetActive (true);
			gm.SetChaSkillEffect (false , default(Vector3));
		}
	}

	/// <summary>
	/// Unlike the thunder skill, count mode here also needs a firm normal block before placing a
	/// box.
	/// </summary>
	private static void SkillCreateRandomBox (bool _isPercent,int _skillValue1, int _skillValue2)
	{
		if (curSkillRandomBoxCount >= _skillValue2)
			return;
		GameManager gm = GameManager.instance;
		if (true == _isPercent)
		{
			int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
			int rRand = Random.Range(0, 100);
			if (rRand <= resultValue-1 && gm.board.FindFirmNormalBlock())
			{
				SkillRandomBoxCreator ();
				curSkillRandomBoxCount++;
				GlobalDataManager.skillFailCount = 0;
			}
			else
			{
				GlobalDataManager.skillFailCount++;
			}
		} 
		else
		{
			if (gm.statistics.BurstCount/_skillValue1 > curSkillRandomBoxCount && gm.board.FindFirmNormalBlock())
			{
				SkillRandomBoxCreator ();
				curSkillRandomBoxCount++;
			}
		}
	}

	/// <summary>
	/// The random box statistic goes up at once, while the cell becomes a random box only in the
	/// effect callback. The lambda captures pos, which idxToPosition also turns into the effect's
	/// position.
	/// </summary>
	private static void SkillRandomBoxCreator ()
	{
		GameManager gm = GameManager.instance;
		gm.statistics.addRandomBoxCount (1);
		Vector2 pos = Vector2.zero;
		gm.board.FineRandomFirmNormalBlockPosition(ref pos);

		gm.SetChaSkillEffect(true, Board.idxToPosition(pos), 0.2f, () =>
		{
			CellInfo ci = gm.board.getCellInfo (pos);
			ci.setBlockType (EN_DOL.RANDOMBOX, 0, true);
		});


	}

	/// <summary>
	/// Same two modes as the random box skill, but it places coin boxes and counts against the coin
	/// box cap.
	/// </summary>
	private static void SkillCreateCoinBox (bool _isPercent,int _skillValue1, int _skillValue2)
	{
		if (curSkillCoinBoxCount >= _skillValue2)
			return;
		GameManager gm = GameManager.instance;
		if (true == _isPercent)
		{
			int resultValue = FinalSkillValue (_skillValue1, GlobalDataManager.skillFailCount, charInfoData.skillprobvalue, charInfoData.skillprobstep);
			int rRand = Random.Range(0, 100);
			if (rRand <= resultValue-1 && gm.board.FindFirmNormalBlock())
			{
				SkillCoinBoxCreator ();
				curSkillCoinBoxCount++;
				GlobalDataManager.skillFailCount = 0;
			}
			else
			{
				GlobalDataManager.skillFailCount++;
			}
		} 
		else
		{
			if (gm.statistics.BurstCount/_skillValue1 > curSkillCoinBoxCount&& gm.board.FindFirmNormalBlock())
			{
				SkillCoinBoxCreator ();
				curSkillCoinBoxCount++;
			}
		}
	}


	/// <summary>
	/// Like the random box creator, but it changes no statistic before turning the chosen cell into
	/// a coin box.
	/// </summary>
	private static void SkillCoinBoxCreator ()
	{
		GameManager gm = GameManager.instance;
		Vector2 pos = Vector2.zero;
		gm.board.FineRandomFirmNormalBlockPosition(ref pos);

		gm.SetChaSkillEffect(true, Board.idxToPosition(pos), 0.2f, () =>
		{
			CellInfo ci = gm.board.getCellInfo (pos);
			ci.setBlockType (EN_DOL.COIN_BOX, 0, true);
		});
	}

	/// <summary>
	/// Picks a random firm normal block and turns it into a thunder block after the 0.2-second
	/// effect.
	/// </summary>
	private static void SkillThunderBlockCreator ()
	{
		GameManager gm = GameManager.instance;
		Vector2 pos = Vector2.zero;
		gm.board.FineRandomFirmNormalBlockPosition(ref pos);

		gm.SetChaSkillEffect(true, Board.idxToPosition(pos), 0.2f, () =>
		{
			CellInfo ci = gm.board.getCellInfo (pos);
			ci.setBlockType (EN_DOL.THUNDER, 0, true);
		});
	}
}
