/*
 * Supplies the queue of shapes the player draws, tests where a shape fits on the board, validates
 * the cells the player drags, and ranks suggested placements. initializeShapeManager loads a
 * level's shape codes, splits them into easy and hard lists by weight and picks a generator.
 * GetNewCnst draws from that generator to fill a three-entry window, and ApplyCnstWindows copies
 * the window into cnst0, cnst1 and cnst2. During a drag, onDrawBegin and AddDrawPos build
 * drawRoute and preview blocks, while CheckRoute matches them against the selected shape and may
 * add the remaining cells itself. FindSpace and the RouteSpace methods test fits cell by cell
 * against gm.routeLayer. The recommendation code reuses them to gather, price and cycle candidate
 * placements for cnst0, and rescans only when rcdConditionChanged is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShapeManager
{
	// Backup Full Constelation List
	public int [] mConstelList;
	public int mConstelListCnt;
	/// <summary>
	/// Subsets of mConstelList filled by CalcShapeDifficulty, 32 slots each. Shapes weighted below
	/// the average go here, shapes above it go to mHardCnstList, and shapes exactly at the average
	/// go to both.
	/// </summary>
	private int [] mEasyCnstList;
	private int mEasyCnstCnt;
	private int [] mHardCnstList;
	private int mHardCnstCnt;
	
	/// <summary>
	/// Shape returned by GetSelectedCnst for the HOLD option; DeleteCnstHold sets it back to NA.
	/// </summary>
	public EN_CNST cnstHold = EN_CNST.NA;
	/// <summary>
	/// Copies of window entries 0, 1 and 2 made by ApplyCnstWindows. cnst0 is the shape being
	/// placed, and FindSpace, CheckRcdSpace and refreshNextblockSprite read it. applyPocket edits
	/// these fields directly without touching the window.
	/// </summary>
	public EN_CNST cnst0 = EN_CNST.NA;
	public EN_CNST cnst1 = EN_CNST.NA;
	public EN_CNST cnst2 = EN_CNST.NA;
	public EN_CNST cnstToBeHold = EN_CNST.NA;
	/// <summary>
	/// Next index GetDefaultCnst reads from mConstelList. It wraps to 0 and triggers a reshuffle
	/// once it reaches mConstelListCnt.
	/// </summary>
	public int constelIdx;
	
	/// <summary>
	/// State for the double-block booster in GetNewCnst. Starting doubleBlkIdx at -10 with a rate
	/// of 0 makes the first DB arrive on the tenth new shape. Later ones come every 4 or 5 shapes,
	/// and after the twentieth the booster flag is cleared.
	/// </summary>
	private int doubleBlkCount = 0;
	private int doubleBlkRate = 0;
	private int doubleBlkIdx = -10;
	/// <summary>
	/// Counts completed passes through mConstelList in GetDefaultCnst.
	/// </summary>
	int loopCounter = 0; // Check Shape Loop Counter
	
	/// <summary>
	/// Cleared by ApplyCnstWindows whenever the window is republished, so a value tied to the
	/// previous head shape reads as not yet checked.
	/// </summary>
	public bool checkSpace;
	
	/// <summary>
	/// Shared by every ShapeManager instance because it is static. After InitCnstWindow it holds at
	/// least three entries. InsertCnstToWindow can make it longer, and the extra entries move
	/// forward as ShiftCnstWindow drops the head.
	/// </summary>
	static List <CnstWindow> cnstWindowList = new List<CnstWindow> (7);
	
	/// <summary>
	/// One queued shape and its subTurn flag. Generated entries keep subTurn true, while
	/// InsertCnstToWindow and ModifyCnstWindow set it from the caller.
	/// </summary>
	class CnstWindow
	{
		public EN_CNST cnstKind;
		public bool subTurn = true;
		
		public CnstWindow (EN_CNST cnst)
		{
			cnstKind = cnst;
		}
	}
	
	// Input Manager Status
	public IN_STAT inputStatus;
	
	/// <summary>
	/// Item or option chosen in place of the queued shape. While it is not NA, GetSelectedCnst maps
	/// it to the shape that CheckRoute, AddDrawPos and the sprites use instead of cnst0.
	/// </summary>
	public EN_OPT optCnst = EN_OPT.NA;
	
	// Mouse Draw Region
	public int drawIdx;
	public Vector2[] disturbRoute = new Vector2[6];
	/// <summary>
	/// Board cells of the current drag in order, with drawIdx of them valid. Six slots match the
	/// largest shape, O6. ResetDraw writes IngameDefines.vNULL into the used slots.
	/// </summary>
	public Vector2[] drawRoute = new Vector2[6];
	public short drawPosX = -1;
	/// <summary>
	/// Layer of the cell the drag started on; cells added by autocomplete must be on the same
	/// layer.
	/// </summary>
	public int drawLayer;
	/// <summary>
	/// When true, the CheckRoute methods add the rest of a shape themselves once the drawn cells
	/// fix its orientation. When false, they wait for the player to draw every cell.
	/// </summary>
	public bool uxAutoComplete = false;
	
	// Hashtable to find current drawCnst on clearing process.
	// [KEY: droppingBlock.uid, BlockKind: Block] 
	public Hashtable mDrawCnstHash = new Hashtable ();

	/// <summary>
	/// Preview blocks created by AddDrawPos for the current drag; ResetDraw bursts them and empties
	/// the list.
	/// </summary>
	public List<Block> drawingBlocks = new List<Block> ();
	
	private BlockUI blockUI;
	private GameObject drawEffect;
	
	// duplicated from GameManager for cash movement
	public float playDifficulty = 0;
	public float failSupport = 0;

	/// <summary>
	/// Chance that GetDifficultyCnst picks from the hard list rather than the easy one.
	/// CalcShapeDifficulty sets it to 0.5 + 0.4 × playDifficulty, so 0 gives 0.5 and 0.5 gives 0.7.
	/// </summary>
	float difficultyPivot;

	/// <summary>
	/// Generator chosen by CalcShapeDifficulty and called by GetNewCnst for every new shape that is
	/// not a double block.
	/// </summary>
	delegate EN_CNST FPGenCnst();
	FPGenCnst fpGetCnst;

	/// <summary>
	/// Chance that GetFailSupportCnst returns an easy-list shape instead of the next one from the
	/// bag.
	/// </summary>
	float failSupportRate;

	// for debug
	bool logging = false;

	/// <summary>
	/// Order matters. Counts are reset before the level's shapes are appended, and
	/// CalcShapeDifficulty runs after that so its average and easy/hard split see the full list.
	/// playDifficulty must be set before the call, since it decides which generator is chosen. The
	/// method always returns true.
	/// </summary>
	public bool initializeShapeManager (Level levelData)
	{
		EnumConverter.ShuffleRandNormalDol ();
		// Initialize Cnst List
		mConstelList = new int [64];
		mEasyCnstList = new int[32];
		mHardCnstList = new int[32];
		ResetCnstClass ();
		
		// AddCnstToList drops codes that are NA or at or past CNST_MAX, so mConstelListCnt can end
		// up smaller than shapeset.Length.
		for (int i = 0; i < levelData.shapeset.Length; i ++) {
			AddCnstToList (EnumConverter.FileDataToShape (levelData.shapeset [i]));
		}
		
		var disableBomb = levelData.disablebomb == 0 ? false : true;

		// A fail count of 0 makes failSupportRate exactly 0, so the fail-support generator starts
		// out dealing only bag shapes.
		CalcShapeDifficulty( disableBomb, 0 );

		// Shuffled once here; GetDefaultCnst reshuffles after each full pass.
		ShuffleCnstList ();
		
		inputStatus = IN_STAT.READY;
		
		// Requires a scene object named UI Root with a NextBlockUI child; refreshNextblockSprite
		// depends on the blockUI found here.
		GameObject canvas = GameObject.Find ("UI Root");
		blockUI = canvas.transform.Find ("NextBlockUI").GetComponent<BlockUI> ();
		// The draw effect starts hidden. AddDrawPos and onDrawBegin move and show it, and
		// ResetDraw hides it.
		drawEffect = EffectHelper.getEffectPreset ("Create_block_effect");
		drawEffect.SetActive (false);

		// When TutorialManager.type1Step is anything other than noNeed, the draw effect is put on
		// the front UI layer.
		if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed) 
		{
			GameManager.instance.setFrontUILayer (this.drawEffect, true);
		}

		return true;
	}
	
	/// <summary>
	/// Fixed weight per shape, used to split the bag into easy and hard lists and to reroll heavy
	/// picks in RandomFullCnst. Alternatives have their own weights, separate from their parts. Any
	/// unlisted code, such as D1 or a bomb, gets 0.15.
	/// </summary>
	float ShapeDifficulty(EN_CNST cnst) {
		switch(cnst) {
			// singles
			case EN_CNST.I2:
			case EN_CNST.DB:
				return 0.3f;
			case EN_CNST.I3:
				return 0.4f;
			case EN_CNST.V3:
				return 0.5f;
			case EN_CNST.O4:
				return 0.55f;
			case EN_CNST.J4:
			case EN_CNST.L4:
			case EN_CNST.ALT_JL4:
				return 0.6f;
			case EN_CNST.S4:
			case EN_CNST.Z4:
			case EN_CNST.ALT_SZ4:
				return 0.6f;
			case EN_CNST.O6:
				return 0.65f;
			case EN_CNST.U5:
				return 0.67f;
			case EN_CNST.J5:
			case EN_CNST.L5:
			case EN_CNST.ALT_JL5:
				return 0.7f;
			case EN_CNST.S5:
			case EN_CNST.Z5:
			case EN_CNST.ALT_SZ5:
				return 0.75f;

			// alternatives
			case EN_CNST.ALT_SZI2:
			case EN_CNST.ALT_JLI2:
				return 0.5f;
			case EN_CNST.ALT_I23:
				return 0.35f; 
			case EN_CNST.ALT_VI2:
				return 0.4f;
			case EN_CNST.ALT_VI3:
				return 0.45f;
			case EN_CNST.ALT_VO4:
				return 0.5f;
			case EN_CNST.ALT_OI2:
				return 0.45f;
			case EN_CNST.ALT_OI3:
				return 0.55f;
			case EN_CNST.ALT_ANY4:
				return 0.6f;
			default:
				return 0.15f;
		}
	}

	/// <summary>
	/// Chooses fpGetCnst and fills the easy and hard lists. With playDifficulty 0 it uses
	/// GetFailSupportCnst when bombs are disabled or on a coin flip, and GetRandomizedCnst
	/// otherwise. With any other difficulty it uses GetFailSupportCnst one time in five and
	/// GetDifficultyCnst the rest. The lists are appended at their current counts, so
	/// ResetCnstClass must run first.
	/// </summary>
	void CalcShapeDifficulty( bool disableBomb, int failCount ) {
		// [0..1]
		difficultyPivot = 0.5f + 0.4f*playDifficulty;

		// (1 + 0.00001·n)^n − 1 grows slowly: n = 0 gives 0, n = 100 gives about 0.001, and n =
		// 1000 gives about 0.01.
		failSupportRate = UnityEngine.Mathf.Pow(1+0.00001f*failCount, failCount)-1;

		// normal state
		if( playDifficulty == 0 ) {

			if( disableBomb || Random.value < 0.5f) {
				fpGetCnst = GetFailSupportCnst;
			} else { 
				fpGetCnst = GetRandomizedCnst;
			}

		} else if( Random.value < 0.2f ) {
			fpGetCnst = GetFailSupportCnst;

		} else {
			fpGetCnst = GetDifficultyCnst;
		}

		// calc avg difficulty
		float avgDifficulty = 0;
		// Average weight over the bag. Example: I2, I3 and O4 give (0.3 + 0.4 + 0.55) / 3 ≈ 0.417,
		// so I2 and I3 go to the easy list and O4 to the hard list. With an empty bag the split
		// loops do nothing.
		for( int i = 0; i < mConstelListCnt; ++i ) {
			avgDifficulty += ShapeDifficulty( (EN_CNST)mConstelList[i] );
		}
		avgDifficulty /= mConstelListCnt;

		// determine hard and easy list;

		for( int i = 0; i < mConstelListCnt; ++i ) {
			var d = ShapeDifficulty( (EN_CNST)mConstelList[i] );
			if( d > avgDifficulty ) {
				mHardCnstList[mHardCnstCnt++] = mConstelList[i];		
			} else if( d < avgDifficulty ) {
				mEasyCnstList[mEasyCnstCnt++] = mConstelList[i];
			} else {
				// A shape exactly at the average goes to both lists, so when every shape has the
				// same weight each list holds the whole bag.
				mHardCnstList[mHardCnstCnt++] = mConstelList[i];		
				mEasyCnstList[mEasyCnstCnt++] = mConstelList[i];
			}
		}
		
		string msg = "Full Cnst Lists:\n";
		for( int i = 0; i < mConstelListCnt; ++i ) 
			msg += "["+i+":"+(EN_CNST)mConstelList[i]+"] ";

		msg += "\nHard Lists\n";

		for( int i = 0; i < mHardCnstCnt; ++i ) 
			msg += "["+i+":"+(EN_CNST)mHardCnstList[i]+"] ";

		msg += "\nEasy Lists\n";

		for( int i = 0; i < mEasyCnstCnt; ++i ) 
			msg += "["+i+":"+(EN_CNST)mEasyCnstList[i]+"] ";

	}

	/// <summary>
	/// Empties the bag and both difficulty lists by count only. Array contents are left in place
	/// and are overwritten by later appends.
	/// </summary>
	public void ResetCnstClass ()
	{
		constelIdx = 0;
		mConstelListCnt = 0;

		mEasyCnstCnt = 0;
		mHardCnstCnt = 0;
	}
	
	/// <summary>
	/// Appends one shape code at mConstelListCnt, ignoring NA and any code at or beyond CNST_MAX.
	/// </summary>
	public void AddCnstToList (EN_CNST dol)
	{
		if (dol == EN_CNST.NA || dol >= EN_CNST.CNST_MAX)
			return;
		
		mConstelList [mConstelListCnt] = (int)dol;
		mConstelListCnt++;
	}
	
	/// <summary>
	/// Lists the distinct basic shapes the bag can produce, expanding each alternative into its
	/// parts, some of which include I2. It leaves out whatever shape is cnst0 at call time. Codes
	/// with no case here, such as I2 on its own or the five-cell shapes, add nothing.
	/// </summary>
	public List<EN_CNST> getBasicCnstList ()
	{
		List<EN_CNST> cnstList = new List<EN_CNST> ();
		
		foreach (var cnst in mConstelList) {
			var tcnst = (EN_CNST)cnst;
			switch (tcnst) {
			case EN_CNST.ALT_SZ4:
				{
					checkBasicCnst (EN_CNST.S4, ref cnstList);
					checkBasicCnst (EN_CNST.Z4, ref cnstList);
					break;
				}
			case EN_CNST.ALT_JL4:
				{
					checkBasicCnst (EN_CNST.J4, ref cnstList);
					checkBasicCnst (EN_CNST.L4, ref cnstList);
					break;
				}
			case EN_CNST.ALT_SZI2:
				{
					checkBasicCnst (EN_CNST.S4, ref cnstList);
					checkBasicCnst (EN_CNST.Z4, ref cnstList);
					checkBasicCnst (EN_CNST.I2, ref cnstList);
					break;
				}
			case EN_CNST.ALT_JLI2:
				{
					checkBasicCnst (EN_CNST.J4, ref cnstList);
					checkBasicCnst (EN_CNST.L4, ref cnstList);
					checkBasicCnst (EN_CNST.I2, ref cnstList);
					break;
				}
			case EN_CNST.ALT_I23:
				{
					checkBasicCnst (EN_CNST.I2, ref cnstList);
					checkBasicCnst (EN_CNST.I3, ref cnstList);
					break;
				}
			case EN_CNST.ALT_VI2:
				{
					checkBasicCnst (EN_CNST.V3, ref cnstList);
					checkBasicCnst (EN_CNST.I2, ref cnstList);
					break;	
				}
			case EN_CNST.ALT_VI3:
				{
					checkBasicCnst (EN_CNST.V3, ref cnstList);
					checkBasicCnst (EN_CNST.I3, ref cnstList);
					break;	
				}
			case EN_CNST.ALT_VO4:
				{
					checkBasicCnst (EN_CNST.V3, ref cnstList);
					checkBasicCnst (EN_CNST.O4, ref cnstList);
					break;
				}
			case EN_CNST.ALT_OI2:
				{
					checkBasicCnst (EN_CNST.O4, ref cnstList);
					checkBasicCnst (EN_CNST.I2, ref cnstList);
					break;
				}
			case EN_CNST.ALT_OI3:
				{
					checkBasicCnst (EN_CNST.O4, ref cnstList);
					checkBasicCnst (EN_CNST.I3, ref cnstList);
					break;
				}
			case EN_CNST.ALT_ANY4:
				{
					checkBasicCnst (EN_CNST.S4, ref cnstList);
					checkBasicCnst (EN_CNST.Z4, ref cnstList);
					checkBasicCnst (EN_CNST.J4, ref cnstList);
					checkBasicCnst (EN_CNST.L4, ref cnstList);
					break;
				}
			case EN_CNST.V3:
			case EN_CNST.I3:
			case EN_CNST.O4:
			case EN_CNST.S4:
			case EN_CNST.Z4:
			case EN_CNST.J4:
			case EN_CNST.L4:
				{
					checkBasicCnst (tcnst, ref cnstList);
					break;
				}
			}
		}
		return cnstList;
	}
	
	/// <summary>
	/// Adds cnst only once, and never when it equals the current head shape cnst0.
	/// </summary>
	void checkBasicCnst (EN_CNST cnst, ref List<EN_CNST> cnstList)
	{
		if (!cnstList.Contains (cnst))
		if (cnst != cnst0)
			cnstList.Add (cnst);
	}
	
	/// <summary>
	/// True for the seven shapes that getBasicCnstList also treats as basic on their own: V3, I3,
	/// O4, S4, Z4, J4 and L4.
	/// </summary>
	public bool isBasicCnst (EN_CNST cnst)
	{
		switch (cnst) {
		case EN_CNST.V3:
		case EN_CNST.I3:
		case EN_CNST.O4:
		case EN_CNST.S4: 
		case EN_CNST.Z4: 
		case EN_CNST.J4: 
		case EN_CNST.L4: 
			return true;
		default:
			return false;
		}
	}
	
	/// <summary>
	/// Clears only the bag count; constelIdx and the easy and hard lists keep their values.
	/// </summary>
	public void ResetCnstList ()
	{
		mConstelListCnt = 0;
	}

	
	/// <summary>
	/// Swaps each position with a random position anywhere in the used range. Random.Range with int
	/// bounds excludes the upper bound, so indexes stay below mConstelListCnt.
	/// </summary>
	public void ShuffleCnstList ()
	{
		int sval;
		int val;

		for (int i = 0; i < mConstelListCnt; i++) {
			sval = Random.Range (0, mConstelListCnt);
			val = mConstelList [i];
			mConstelList [i] = mConstelList [sval];
			mConstelList [sval] = val;
		}
	}
	
	/// <summary>
	/// Refills the window with three new shapes and applies it. It must run before ShiftCnstQ,
	/// ApplyCnstWindows or IsCurrentCnstSubTurn, since those read window entries.
	/// </summary>
	public void SetNewCnst ()
	{
		// Set New Cnst
		InitCnstWindow ();
		ApplyCnstWindows ();
	}
	
	// methods for shifting CnstWindow 

#region Shift CnstWindow
	public void ShiftCnstQ ()
	{
		// Drops the current shape and appends one new shape at the end; the next line then
		// republishes cnst0 to cnst2 and the next-block sprites.
		ShiftCnstWindow ();

		ApplyCnstWindows ();
	}
	
	
	/// <summary>
	/// Produces the next queued shape. When the booster's counter is due it returns a double block;
	/// otherwise it returns the active generator's pick, with any alternative resolved to a
	/// concrete shape.
	/// </summary>
	EN_CNST GetNewCnst ()
	{
		Board board = GameManager.instance.board;

		if (GlobalDataManager.boosterDoubleBlk) {
			// Check DoubleBlk Count
			if (++doubleBlkIdx >= doubleBlkRate) {
				doubleBlkCount++;
				doubleBlkIdx = 0;
				doubleBlkRate = Random.Range (4, 6);

				// The twentieth DB is still returned; clearing the flag makes later calls skip
				// this block.
				if (doubleBlkCount >= 20)
					GlobalDataManager.boosterDoubleBlk = false;

				return EN_CNST.DB;
			}
		}

		return GetFilteredCnst (fpGetCnst());
	}

	/// <summary>
	/// Resolves an alternative code into a concrete shape with a roll against
	/// IngameDefines.suffGenAltRate; the first-listed member wins when the roll is below the rate.
	/// Nested alternatives recurse, so ALT_ANY4 takes two rolls: one to choose the S/Z or J/L
	/// family and one within that family. Concrete codes pass through unchanged.
	/// </summary>
	EN_CNST GetFilteredCnst( EN_CNST nCnst ) {
		
		switch (nCnst) {
		case EN_CNST.ALT_SZ4:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.S4;
				return EN_CNST.Z4;
			}
		case EN_CNST.ALT_SZ5:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.S5;
				return EN_CNST.Z5;
			}
		case EN_CNST.ALT_JL4:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.J4;
				return EN_CNST.L4;
			}
		case EN_CNST.ALT_JL5:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.J5;
				return EN_CNST.L5;
			}
		case EN_CNST.ALT_SZI2:
			{
				// ALT_SZI2 returns I2 on the first roll; otherwise it recurses and picks S4 or Z4
				// with a second roll.
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.I2;
				return GetFilteredCnst (EN_CNST.ALT_SZ4);
			}
		case EN_CNST.ALT_JLI2:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.I2;
				return GetFilteredCnst (EN_CNST.ALT_JL4);
			}
		case EN_CNST.ALT_I23:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.I2;
				return EN_CNST.I3;
			}
		case EN_CNST.ALT_VI2:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.V3;
				return EN_CNST.I2;
			}
		case EN_CNST.ALT_VI3:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.V3;
				return EN_CNST.I3;
			}
		case EN_CNST.ALT_VO4:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.V3;
				return EN_CNST.O4;
			}
		case EN_CNST.ALT_OI2:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.O4;
				return EN_CNST.I2;
			}
		case EN_CNST.ALT_OI3:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return EN_CNST.O4;
				return EN_CNST.I3;
			}
		case EN_CNST.ALT_ANY4:
			{
				if (Random.value < IngameDefines.suffGenAltRate)
					return GetFilteredCnst (EN_CNST.ALT_SZ4);
				return GetFilteredCnst (EN_CNST.ALT_JL4);
			}
		default:
			return nCnst;
		}
	}

	/// <summary>
	/// Returns an easy-list shape with probability failSupportRate and the next bag shape
	/// otherwise. With the rate at 0, as initializeShapeManager leaves it, the easy branch is never
	/// taken because Random.value is never below 0.
	/// </summary>
	EN_CNST GetFailSupportCnst() {
		if( Random.value < failSupportRate ) {
			return RandomEasyCnst();
		}
		return GetDefaultCnst();
	}

	/// <summary>
	/// Leaves the bag 15% of the time. Example with difficultyPivot 0.7: a hard pick comes 0.15 ×
	/// 0.7 = 10.5% of the time, an easy pick 4.5%, and the bag 85%.
	/// </summary>
	EN_CNST GetDifficultyCnst() {
		if( Random.value < difficultyCaseRate ) {
			if( Random.value < difficultyPivot ) 
				return RandomHardCnst();
			return RandomEasyCnst();			
		} else {
			return GetDefaultCnst();
		}
	}

	/// <summary>
	/// 5% of the time it returns a uniform pick from the whole bag through RandomFullCnst, which
	/// does not advance constelIdx; otherwise it returns the next bag shape.
	/// </summary>
	EN_CNST GetRandomizedCnst() {
		if( Random.value < randomCaseRate )
			return RandomFullCnst();
		return GetDefaultCnst();
	}

	/// <summary>
	/// Deals shapes in bag order, so each shape appears once per pass. Reaching the end resets the
	/// index, counts the pass and reshuffles for the next pass. Expects at least one shape in the
	/// bag.
	/// </summary>
	EN_CNST GetDefaultCnst() {

		EN_CNST ret = (EN_CNST)mConstelList[constelIdx];
		constelIdx++;
		
		if (constelIdx >= mConstelListCnt) {
			constelIdx = 0;
			loopCounter++;
			
			ShuffleCnstList ();
		}
		return ret;
	}

	float randomCaseRate = 0.05f;
	float difficultyCaseRate = 0.15f;

	/// <summary>
	/// A pick weighted above 0.6 is replaced by one more uniform pick, which is kept whatever it
	/// is, so heavy shapes come up less often. J4, at exactly 0.6, is not rerolled; S5, at 0.75,
	/// is.
	/// </summary>
	EN_CNST RandomFullCnst() {
		var pickIdx = Random.Range (0, mConstelListCnt);
		EN_CNST retCnst = (EN_CNST)mConstelList[pickIdx];
			
		if (ShapeDifficulty( retCnst ) > 0.6f) {
			pickIdx = Random.Range (0, mConstelListCnt);
			retCnst = (EN_CNST)mConstelList[pickIdx];
		}

		return retCnst;
	}

	/// <summary>
	/// Uniform pick from the hard list; Random.Range(0, count) excludes count.
	/// </summary>
	EN_CNST RandomHardCnst() {
		var pickIdx = Random.Range (0, mHardCnstCnt);
		return (EN_CNST)mHardCnstList[pickIdx];
	}

	EN_CNST RandomEasyCnst() {
		var pickIdx = Random.Range (0, mEasyCnstCnt);
		return (EN_CNST)mEasyCnstList[pickIdx];
	}

	public void DeleteCnstHold ()
	{
		cnstHold = EN_CNST.NA;
	}

#endregion
	
	/// <summary>
	/// With no option pending, GetSelectedCnst and the sprites fall back to the queued head cnst0.
	/// </summary>
	public void ClearOptCnst()
	{
		optCnst = EN_OPT.NA;
	}
	
	/// <summary>
	/// Maps the pending option to the shape it places. NA and any unlisted option fall through to
	/// the queued head cnst0.
	/// </summary>
	public EN_CNST GetSelectedCnst( EN_OPT ext) {
		switch (ext) {
		case EN_OPT.HOLD:
			return cnstHold;
		case EN_OPT.THUNDER:
			return EN_CNST.THUNDER;
		case EN_OPT.SINGLE:
			return EN_CNST.SG;
		case EN_OPT.BOMB_CUBE:
			return EN_CNST.BOMB_CUBE;
		case EN_OPT.BOMB_VERT:
			return EN_CNST.BOMB_VERT;
		case EN_OPT.BOMB_HORZ:
			return EN_CNST.BOMB_HORZ;
		case EN_OPT.BOMB_SUPER:
			return EN_CNST.BOMB_SUPER;
		case EN_OPT.BOMB_THREEVERT:
			return EN_CNST.BOMB_THREEVERT;
		case EN_OPT.NUCLEAR:
			return EN_CNST.NUCLEAR;
		case EN_OPT.HAMMER:
			return EN_CNST.HAMMER;
		case EN_OPT.COLOR_BOMB:
			return EN_CNST.COLOR_BOMB;
		default:
			return cnst0;
		}
	}

	/// <summary>
	/// Discards any queued entries, including inserted ones, and draws three fresh shapes.
	/// </summary>
	void InitCnstWindow ()
	{
		cnstWindowList.Clear ();
		cnstWindowList.Add (new CnstWindow (GetNewCnst ()));
		cnstWindowList.Add (new CnstWindow (GetNewCnst ()));
		cnstWindowList.Add (new CnstWindow (GetNewCnst ()));
	}
	
	/// <summary>
	/// Reads entries 0 to 2, so the window must already hold at least three entries.
	/// </summary>
	public void ApplyCnstWindows ()
	{

		cnst0 = cnstWindowList [0].cnstKind;
		cnst1 = cnstWindowList [1].cnstKind;
		cnst2 = cnstWindowList [2].cnstKind;

		checkSpace = false; // invalid all chen caching
		if (GameManager.instance.feverTime == 0) {
		}
		
		refreshNextblockSprite ();
	}
	
	/// <summary>
	/// Removing the head changes the shape being placed, so the recommendation cache is marked
	/// stale.
	/// </summary>
	void ShiftCnstWindow ()
	{
		cnstWindowList.RemoveAt (0);
		CnstWindow cw = new CnstWindow (GetNewCnst ());
		cnstWindowList.Add (cw);
		rcdConditionChanged = true;
	}

	/// <summary>
	/// Inserts at idx, pushing the entry there and later ones back and growing the list; indexes
	/// above 2 are ignored. Only an insert at 0 changes the head, so only that case marks the
	/// recommendation cache stale. ApplyCnstWindows must run afterwards for cnst0 to cnst2 to
	/// change.
	/// </summary>
	public void InsertCnstToWindow (int idx, EN_CNST cnst, bool subTurn)
	{
		if (idx > 2)
		return;
		
		if (idx == 0)
			rcdConditionChanged = true;

		CnstWindow cw = new CnstWindow (cnst);
		cw.subTurn = subTurn;
		cnstWindowList.Insert (idx, cw);
	}

	/// <summary>
	/// Overwrites an entry in place without changing the window length; it follows the same index
	/// rules as InsertCnstToWindow.
	/// </summary>
	public void ModifyCnstWindow (int idx, EN_CNST cnst, bool subTurn)
	{
		if (idx > 2)
		return;
		
		if (idx == 0)
			rcdConditionChanged = true;

		cnstWindowList [idx].cnstKind = cnst;
		cnstWindowList [idx].subTurn = subTurn;
	}

	/// <summary>
	/// Reversing a two-entry range swaps entries 0 and 1, so the head changes.
	/// </summary>
	public void SwapFirstSecondWindow ()
	{
		cnstWindowList.Reverse (0, 2);
		rcdConditionChanged = true;
	}
	
	/// <summary>
	/// Subturn flag of the head entry; it is true unless an insert or modify set it false.
	/// </summary>
	public bool IsCurrentCnstSubTurn ()
	{
		return cnstWindowList [0].subTurn;
	}


#region FindSpacePart

	/// <summary>
	/// Fit test for the current head shape cnst0.
	/// </summary>
	bool FindSpace (int x, int y)
	{
		return FindSpace (x, y, cnst0);
	}

	/// <summary>
	/// A route cell is usable only when it is empty and on gm.routeLayer, the layer the FindSpace
	/// method stored from the anchor cell, so a fitted shape stays on one layer.
	/// </summary>
	bool RouteNextPos( Vector2 pos ) {
		GameManager gm = GameManager.instance;

		EN_DSTAT DolStat = gm.board.GetDolStat(pos);

		if (DolStat != EN_DSTAT.NONE)
			return false;

		if (gm.routeLayer != gm.board.cells[(int)pos.x, (int)pos.y].layer)
			return false;

		return true;
	}

	/// <summary>
	/// True if cnst fits at any empty anchor cell. Rows are scanned from board.yMax down to 0. The
	/// break leaves only the column loop, so later rows are still scanned while flag stays true.
	/// Each FindSpace call also overwrites gm.routeLayer and routeDirFwd.
	/// </summary>
	public bool isExistSpace (EN_CNST cnst)
	{
		Board board = GameManager.instance.board;
		bool flag = false;

		// check available space , return true

		for (int i = board.yMax; i > -1; i--) {
			for (int j = 0; j < IngameDefines.xSize; j++) {
				if (FindSpace (j, i, cnst)) {
					flag = true;
					break;
				}
			}
		}
		return flag;
	}
#endregion Final_Rcd_Position
	
	/// <summary>
	/// The anchor cell must be empty. D1 and the bombs need only that cell, and drawn shapes try
	/// their orientations. Any other code, including an unresolved alternative, fits nowhere. On
	/// success, routeDirFwd holds the direction that fit.
	/// </summary>
	public bool FindSpace (int x, int y, EN_CNST cnst)
	{
		EN_DSTAT DolStat = GameManager.instance.board.GetDolStat(x, y);

		if (DolStat != EN_DSTAT.NONE)
			return false;
		
		switch (cnst) {
		case EN_CNST.D1:

		case EN_CNST.BOMB_CUBE:
		case EN_CNST.BOMB_VERT:
		case EN_CNST.BOMB_HORZ:
		case EN_CNST.BOMB_SUPER:
		case EN_CNST.BOMB_THREEVERT:
			return true;
			
		case EN_CNST.V3:
			return FindSpaceV3 (x, y);
		case EN_CNST.I2:
		case EN_CNST.DB:
			return FindSpaceI2 (x, y);
		case EN_CNST.I3:
			return FindSpaceI3 (x, y);
		case EN_CNST.O4:
			return FindSpaceO4 (x, y);
		case EN_CNST.O6:
			return FindSpaceO6 (x, y);
		case EN_CNST.U5:
			return FindSpaceU5 (x, y);	
		case EN_CNST.J4: 
			return FindSpaceJ4 (x, y);
		case EN_CNST.L4: 
			return FindSpaceL4 (x, y);
		case EN_CNST.J5:
			return FindSpaceJ5 (x, y);
		case EN_CNST.L5:
			return FindSpaceL5 (x, y);	
		case EN_CNST.S4:
			return FindSpaceS4 (x, y);
		case EN_CNST.Z4: 
			return FindSpaceZ4 (x, y);
		case EN_CNST.S5:
			return FindSpaceS5 (x, y);
		case EN_CNST.Z5:
			return FindSpaceZ5 (x, y);
		default:
			return false;
		}
	}

	/// <summary>
	/// dirFilter bits pick the forward direction: 1 right, 2 down, 4 left, 8 up. The default 15
	/// tries all four and stops at the first fit, while CheckRcdSpace passes single bits. The
	/// anchor's layer is stored first because RouteNextPos compares against it.
	/// </summary>
	bool FindSpaceV3 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;

		if ((dirFilter & 1) != 0 && RouteSpaceV3(x, y, Vector2.right))
			return true;
		if ((dirFilter & 2) != 0 && RouteSpaceV3(x, y, Vector2.down))
			return true;
		if ((dirFilter & 4) != 0 && RouteSpaceV3(x, y, Vector2.left))
			return true;
		if ((dirFilter & 8) != 0 && RouteSpaceV3(x, y, Vector2.up))
			return true;

		return false;
	}

	/// <summary>
	/// Three cells: the anchor, one step along dirFwd, then one step along
	/// VectorHelper.GetRight(dirFwd). The anchor itself is not checked here. With makeRcdList the
	/// cells are appended to rcdPosition; otherwise dirFwd is kept in routeDirFwd for a later
	/// MakeRcdPosition.
	/// </summary>
	bool RouteSpaceV3( int x, int y, Vector2 dirFwd, bool makeRcdList = false) {
		
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;

		if( !RouteNextPos( secondPos ) ) 
		  return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vRight;

		if( !RouteNextPos( thirdPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
		} else {
			routeDirFwd = dirFwd;
		}
		return true;
	}

	/// <summary>
	/// Only right and down are tried. Example: anchor (3,5) checks (4,5), then (3,4), since
	/// Vector2.down is (0,−1).
	/// </summary>
	bool FindSpaceI2 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;

		if ((dirFilter & 1) != 0 && RouteSpaceI2(x, y, Vector2.right))
			return true;
		if ((dirFilter & 2) != 0 && RouteSpaceI2(x, y, Vector2.down))
			return true;
		return false;
	}

	/// <summary>
	/// Two cells in a line along dirFwd.
	/// </summary>
	bool RouteSpaceI2 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
		} else {
			routeDirFwd = dirFwd;
		}
		return true;
	}

	bool FindSpaceI3 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceI3(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceI3(x, y, Vector2.down) )
			return true;
		return false;
	}

	/// <summary>
	/// Three cells in a line along dirFwd.
	/// </summary>
	bool RouteSpaceI3 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 thirdPos = secondPos + dirFwd;

		if( !RouteNextPos( thirdPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
		} else {
			routeDirFwd = dirFwd;
		}
		
		return true;
	}

	/// <summary>
	/// Only bit 1 is tested, with dirFwd pointing right.
	/// </summary>
	bool FindSpaceO4 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceO4(x, y, Vector2.right) )
			return true;
		return false;
	}

	/// <summary>
	/// 2×2 square: the anchor, anchor + dirFwd, that cell plus one step to GetRight(dirFwd), and
	/// the anchor plus the same step.
	/// </summary>
	bool RouteSpaceO4 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vRight;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 fourthPos = startPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Same direction bits as FindSpaceV3.
	/// </summary>
	bool FindSpaceJ4 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceJ4(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceJ4(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceJ4(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceJ4(x, y, Vector2.up) )
			return true;

		return false;
	}

	/// <summary>
	/// Three cells along dirFwd, then one step to GetRight(dirFwd) from the far end.
	/// </summary>
	bool RouteSpaceJ4 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// The bits map differently here: 1 down, 2 left, 4 up, 8 right.
	/// </summary>
	bool FindSpaceL4 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceL4(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceL4(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceL4(x, y, Vector2.up) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceL4(x, y, Vector2.right) )
			return true;

		return false;
	}

	/// <summary>
	/// Mirror of RouteSpaceJ4; the final step goes to GetLeft(dirFwd).
	/// </summary>
	bool RouteSpaceL4 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 vLeft = VectorHelper.GetLeft(dirFwd);
		
		Vector2 fourthPos = thirdPos + vLeft;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
		} else {
			routeDirFwd = dirFwd;
		}
		return true;
	}
	
	/// <summary>
	/// Tries only down (bit 1) and left (bit 2).
	/// </summary>
	bool FindSpaceS4 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;

		if( (dirFilter & 1) != 0 && RouteSpaceS4(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceS4(x, y, Vector2.left) )
			return true;
		return false;
	}


	/// <summary>
	/// Staircase: one step along dirFwd, one to GetLeft(dirFwd), then one more along dirFwd.
	/// </summary>
	bool RouteSpaceS4 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 vertical = VectorHelper.GetLeft(dirFwd);
		
		Vector2 thirdPos = secondPos + vertical;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + dirFwd;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
		} else {
			routeDirFwd = dirFwd;
		}
		
		return true;
	}

	/// <summary>
	/// Tries only right (bit 1) and down (bit 2).
	/// </summary>
	bool FindSpaceZ4 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceZ4(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceZ4(x, y, Vector2.down) )
			return true;
		return false;
	}

	/// <summary>
	/// Mirror of RouteSpaceS4, stepping to GetRight(dirFwd) instead of the left.
	/// </summary>
	bool RouteSpaceZ4 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 vertical = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vertical;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + dirFwd;

		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		if (makeRcdList) { 
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Same direction bits as FindSpaceV3.
	/// </summary>
	bool FindSpaceU5 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceU5(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceU5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceU5(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceU5(x, y, Vector2.up) )
			return true;

		return false;
	}

	/// <summary>
	/// U shape: one step along dirFwd, two steps along GetRight(dirFwd), then one step back against
	/// dirFwd. The anchor and the last cell are the two prongs.
	/// </summary>
	bool RouteSpaceU5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vRight;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos - dirFwd;

		if( !RouteNextPos( fifthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Tries only down (bit 1) and left (bit 2), like FindSpaceS4.
	/// </summary>
	bool FindSpaceS5 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;

		if( (dirFilter & 1) != 0 && RouteSpaceS5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceS5(x, y, Vector2.left) )
			return true;
		return false;
	}

	/// <summary>
	/// One step along dirFwd, two steps to GetLeft(dirFwd), then one more along dirFwd.
	/// </summary>
	bool RouteSpaceS5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{	
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 vLeft = VectorHelper.GetLeft(dirFwd);
		
		Vector2 thirdPos = secondPos + vLeft;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + vLeft;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos + dirFwd;

		if( !RouteNextPos( fifthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Tries only right (bit 1) and down (bit 2), like FindSpaceZ4.
	/// </summary>
	bool FindSpaceZ5 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceZ5(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceZ5(x, y, Vector2.down) )
			return true;
		return false;
	}

	/// <summary>
	/// Mirror of RouteSpaceS5, stepping twice to GetRight(dirFwd).
	/// </summary>
	bool RouteSpaceZ5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{	
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vRight;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos + dirFwd;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}
	
	/// <summary>
	/// Unlike the other FindSpace methods it leaves gm.routeLayer as it is, so RouteNextPos
	/// compares against whatever layer was stored last.
	/// </summary>
	bool FindSpaceV5 (int x, int y, int dirFilter = 15)
	{	
		if( (dirFilter & 1) != 0 && RouteSpaceV5(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceV5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceV5(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceV5(x, y, Vector2.up) )
			return true;

		return false;
	}

	/// <summary>
	/// Two steps along dirFwd, then two along GetRight(dirFwd), forming a corner with arms of
	/// three.
	/// </summary>
	bool RouteSpaceV5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{	
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos + vRight;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Like FindSpaceV5, it leaves gm.routeLayer unchanged.
	/// </summary>
	bool FindSpaceM5 (int x, int y, int dirFilter = 15)
	{	
		if( (dirFilter & 1) != 0 && RouteSpaceM5(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceM5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceM5(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceM5(x, y, Vector2.up) )
			return true;

		return false;
	}

	/// <summary>
	/// Zigzag that alternates dirFwd and GetRight(dirFwd): forward, right, forward, right.
	/// </summary>
	bool RouteSpaceM5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 thirdPos = secondPos + vRight;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 fourthPos = thirdPos + dirFwd;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;

		Vector2 fifthPos = fourthPos + vRight;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Tries only right (bit 1) and down (bit 2).
	/// </summary>
	bool FindSpaceO6 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceO6(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceO6(x, y, Vector2.down) )
			return true;
		return false;
	}

	/// <summary>
	/// 3×2 block: three cells along dirFwd, then back along the GetRight(dirFwd) side as +2f+r,
	/// +f+r and +r.
	/// </summary>
	bool RouteSpaceO6 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);
		
		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;

		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = secondPos + vRight;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;

		Vector2 sixthPos = startPos + vRight;
		
		if( !RouteNextPos( sixthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
			rcdPosition.Add (sixthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Same direction bits as FindSpaceV3.
	/// </summary>
	bool FindSpaceJ5 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;
		
		if( (dirFilter & 1) != 0 && RouteSpaceJ5(x, y, Vector2.right) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceJ5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceJ5(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceJ5(x, y, Vector2.up) )
			return true;

		return false;
	}

	/// <summary>
	/// Anchor, two steps along dirFwd, one to GetRight(dirFwd), then one back against dirFwd. This
	/// gives a 3×2 block missing the cell beside the anchor.
	/// </summary>
	bool RouteSpaceJ5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);

		Vector2 secondPos = startPos + dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;

		Vector2 vRight = VectorHelper.GetRight(dirFwd);
		
		Vector2 fourthPos = thirdPos + vRight;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos - dirFwd;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;
		
		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);
		} else {
			routeDirFwd = dirFwd;
		}

		return true;
	}

	/// <summary>
	/// Same bit mapping as FindSpaceL4: 1 down, 2 left, 4 up, 8 right.
	/// </summary>
	bool FindSpaceL5 (int x, int y, int dirFilter = 15)
	{
		GameManager gm = GameManager.instance;
		Board board = gm.board;
		gm.routeLayer = board.cells [x, y].layer;

		if( (dirFilter & 1) != 0 && RouteSpaceL5(x, y, Vector2.down) )
			return true;
		if( (dirFilter & 2) != 0 && RouteSpaceL5(x, y, Vector2.left) )
			return true;
		if( (dirFilter & 4) != 0 && RouteSpaceL5(x, y, Vector2.up) )
			return true;
		if( (dirFilter & 8) != 0 && RouteSpaceL5(x, y, Vector2.right) )
			return true;
		return false;
	}

	/// <summary>
	/// Mirror of RouteSpaceJ5, turning to GetLeft(dirFwd).
	/// </summary>
	bool RouteSpaceL5 (int x, int y, Vector2 dirFwd, bool makeRcdList = false)
	{
		Vector2 startPos = new Vector2(x, y);

		Vector2 secondPos = startPos+ dirFwd;
		
		if( !RouteNextPos( secondPos ) ) 
			return false;
		
		Vector2 thirdPos = secondPos + dirFwd;
		
		if( !RouteNextPos( thirdPos ) ) 
			return false;
		
		Vector2 vLeft = VectorHelper.GetLeft(dirFwd);
		
		Vector2 fourthPos = thirdPos + vLeft;
		
		if( !RouteNextPos( fourthPos ) ) 
			return false;
		
		Vector2 fifthPos = fourthPos - dirFwd;
		
		if( !RouteNextPos( fifthPos ) ) 
			return false;

		if (makeRcdList) {
			rcdPosition.Add (startPos);
			rcdPosition.Add (secondPos);
			rcdPosition.Add (thirdPos);
			rcdPosition.Add (fourthPos);
			rcdPosition.Add (fifthPos);	
		} else {
			routeDirFwd = dirFwd;
		}
		return true;
	}

#region CheckRoutePart
	
	/// <summary>
	/// Validates the drag in drawRoute against the selected shape. It returns CONT while the cells
	/// so far are consistent but incomplete, FAIL on a wrong step, and TRUE once the shape is
	/// complete. Codes with no case here, such as SG or the bombs, return FAIL.
	/// </summary>
	public EN_ROUTE CheckRoute ()
	{
		switch (GetSelectedCnst (optCnst)) {
		// singles
		case EN_CNST.D1:        
			return CheckRouteDOT (drawRoute, drawIdx);
		case EN_CNST.V3:
			return CheckRouteV3 (drawRoute, drawIdx);
		case EN_CNST.I2:
		case EN_CNST.DB:
			return CheckRouteI2 (drawRoute, drawIdx);
		case EN_CNST.I3:
			return CheckRouteI3 (drawRoute, drawIdx);
		case EN_CNST.O4:
			return CheckRouteO4 (drawRoute, drawIdx);
		case EN_CNST.O6:
			return CheckRouteO6 (drawRoute, drawIdx);
		case EN_CNST.U5:
			return CheckRouteU5 (drawRoute, drawIdx);
		case EN_CNST.J4:
			return CheckRouteJ4 (drawRoute, drawIdx);
		case EN_CNST.L4:
			return CheckRouteL4 (drawRoute, drawIdx);
		case EN_CNST.J5:
			return CheckRouteJ5 (drawRoute, drawIdx);
		case EN_CNST.L5:
			return CheckRouteL5 (drawRoute, drawIdx);
		case EN_CNST.S4:
			return CheckRouteS4 (drawRoute, drawIdx);
		case EN_CNST.Z4:
			return CheckRouteZ4 (drawRoute, drawIdx);
		case EN_CNST.S5:
			return CheckRouteS5 (drawRoute, drawIdx);
		case EN_CNST.Z5:
			return CheckRouteZ5 (drawRoute, drawIdx);
		default:
			return EN_ROUTE.FAIL;
		}
	}
	
	/// <summary>
	/// Exactly one cell passes.
	/// </summary>
	EN_ROUTE CheckRouteDOT (Vector2[] routes, int count)
	{
		if (count != 1)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}
	
	/// <summary>
	/// The third cell must turn. Example: (0,0),(1,0),(2,0) fails and (0,0),(1,0),(1,1) passes.
	/// Either turn direction is accepted.
	/// </summary>
	EN_ROUTE CheckRouteV3 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];

		Vector2 vector = pos2 - pos1;
		
		if (pos3 == pos2 + vector)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}
	
	/// <summary>
	/// Only two identical cells fail.
	/// </summary>
	EN_ROUTE CheckRouteI2 (Vector2[] routes, int count)
	{
		if (count < 2)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		
		if (pos1 == pos2)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// With autocomplete, two cells fix the line and the third is added beyond them; this fails if
	/// that cell cannot be drawn or lies on another layer. Without autocomplete, the third drawn
	/// cell must continue straight.
	/// </summary>
	EN_ROUTE CheckRouteI3 (Vector2[] routes, int count)
	{
		if (uxAutoComplete) {
			if (count < 2) 
				return EN_ROUTE.CONT;
			Vector2 pos1 = routes[0];
			Vector2 pos2 = routes[1];
			
			Vector2 vector = pos2 - pos1;
			
			if( !AddDrawPos( pos2+vector, true ) ) 
				return EN_ROUTE.FAIL;
			
			return EN_ROUTE.TRUE;
		}

		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1_ = routes [0];
		Vector2 pos2_ = routes [1];
		Vector2 pos3 = routes [2];

		Vector2 vector_ = pos2_- pos1_;

		if (pos3 != pos2_ + vector_)
			return EN_ROUTE.FAIL;
		
		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Straight line of four. Autocomplete adds the third and fourth cells beyond the first two.
	/// </summary>
	EN_ROUTE CheckRouteI4 (Vector2[] routes, int count)
	{
		if (uxAutoComplete) {
			if (count < 2) 
				return EN_ROUTE.CONT;
			Vector2 pos1 = routes[0];
			Vector2 pos2 = routes[1];

			Vector2 vector = pos2 - pos1;

			if( !AddDrawPos( pos2+vector, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos2+2*vector, true )) 
				return EN_ROUTE.FAIL;

			return EN_ROUTE.TRUE;
		}
		
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1_ = routes [0];
		Vector2 pos2_ = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector_ = pos2_- pos1_;

		// failed : i x x
		if (pos3 != pos2_ + vector_)
			return EN_ROUTE.FAIL;
		
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];

		if (pos4 != pos3 + vector_)
			return EN_ROUTE.FAIL;
		
		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Example: (0,0),(1,0),(1,1) has vector (1,0), so the fourth cell must be (1,1) − (1,0) =
	/// (0,1), closing the square. Autocomplete adds exactly that cell.
	/// </summary>
	EN_ROUTE CheckRouteO4 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector = pos2 - pos1;
		
		if (pos3 == pos2 + vector)
			return EN_ROUTE.FAIL;

		if (uxAutoComplete) {
			if( !AddDrawPos( pos3-vector, true ) ) 
				return EN_ROUTE.FAIL;
			return EN_ROUTE.TRUE;
		}

		if (count < 4)
			return EN_ROUTE.CONT;
				
		Vector2 pos4 = routes [3];
		
		Vector2 validPos4 = pos3 - pos4;
		
		if (vector != validPos4)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// A right turn at the third cell fails. Going straight then right needs pos4 = pos3 + vRight.
	/// After any other turn, the fourth cell must continue in the turned direction, tracing the J
	/// from its foot end.
	/// </summary>
	EN_ROUTE CheckRouteJ4 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector = pos2 - pos1;
		Vector2 vRight = VectorHelper.GetRight (vector);
		
		if (pos3 == pos2 + vRight)
			return EN_ROUTE.FAIL;

		if (uxAutoComplete) {
			if(pos3 == pos2+vector ) {
				if( !AddDrawPos( pos3+vRight, true ) ) 
					return EN_ROUTE.FAIL;
			} else {
				if( !AddDrawPos( pos3+(pos3-pos2), true ) ) 
					return EN_ROUTE.FAIL;
			}
			return EN_ROUTE.TRUE;
		}
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
		
		if (pos3 == pos2 + vector) {
			if (pos4 != pos3 + vRight)
				return EN_ROUTE.FAIL;
		} else {
			if (pos3 - pos2 != pos4 - pos3)
				return EN_ROUTE.FAIL;	
		}

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Mirror of CheckRouteJ4: a left turn at the third cell fails, and straight-then-left needs
	/// pos4 = pos3 + vLeft.
	/// </summary>
	EN_ROUTE CheckRouteL4 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector = pos2 - pos1;
		Vector2 vLeft = VectorHelper.GetLeft (vector);
		
		if (pos3 == pos2 + vLeft)
			return EN_ROUTE.FAIL;
		if (uxAutoComplete) {
			if(pos3 == pos2+vector ) {
				if( !AddDrawPos( pos3+vLeft, true ) ) 
					return EN_ROUTE.FAIL;
			} else {
				if( !AddDrawPos( pos3+(pos3-pos2), true ) ) 
					return EN_ROUTE.FAIL;
			}
			return EN_ROUTE.TRUE;
		}
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
		if (pos3 == pos2 + vector) {
			if (pos4 != pos3 + vLeft)
				return EN_ROUTE.FAIL;
		} else {
			if (pos3 - pos2 != pos4 - pos3)
				return EN_ROUTE.FAIL;	
		}

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Two cells fix the whole piece: the third is pos2 + vLeft and the fourth is pos3 + vector.
	/// Autocomplete therefore fills both as soon as the second cell is drawn.
	/// </summary>
	EN_ROUTE CheckRouteS4 (Vector2[] routes, int count)
	{
		if (count < 2)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];

		Vector2 vector = pos2 - pos1;
		Vector2 vLeft = VectorHelper.GetLeft (vector);
		
		if (uxAutoComplete) {
			Vector2 pos3_ = pos2+vLeft;
			if( !AddDrawPos( pos3_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos3_+vector, true ) ) 
				return EN_ROUTE.FAIL;
			return EN_ROUTE.TRUE;
		}
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos3 = routes [2];

		if (pos3 != pos2 + vLeft)
			return EN_ROUTE.FAIL;

		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];

		if (pos4 != pos3 + vector)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Mirror of CheckRouteS4, using vRight for the sideways step.
	/// </summary>
	EN_ROUTE CheckRouteZ4 (Vector2[] routes, int count)
	{
		if (count < 2)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];

		Vector2 vector = pos2 - pos1;
		Vector2 vRight = VectorHelper.GetRight (vector);
		
		if (uxAutoComplete) {
			Vector2 pos3_ = pos2+vRight;
			if( !AddDrawPos( pos3_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos3_+vector, true ) ) 
				return EN_ROUTE.FAIL;
			
			return EN_ROUTE.TRUE;
		}
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos3 = routes [2];

		if (pos3 != pos2 + vRight)
			return EN_ROUTE.FAIL;
		
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];

		if (pos4 != pos3 + vector)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Example: (0,0),(0,1),(1,1),(2,1),(2,0). The third cell turns, the fourth keeps the turned
	/// direction (1,0), and the fifth steps back against vector, since (2,1) − (2,0) = (0,1).
	/// </summary>
	EN_ROUTE CheckRouteU5 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector = pos2 - pos1;
		
		if (pos3 == pos2 + vector)
			return EN_ROUTE.FAIL;
		if (uxAutoComplete) {
			Vector2 pos4_ = pos3+(pos3-pos2);
			if( !AddDrawPos( pos4_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos4_-vector, true )) 
				return EN_ROUTE.FAIL;

			return EN_ROUTE.TRUE;
		}
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];

		if (pos3 - pos2 != pos4 - pos3)
			return EN_ROUTE.FAIL;
		if (count < 5)
			return EN_ROUTE.CONT;
		
		Vector2 pos5 = routes [4];
		
		Vector2 validPos5 = pos4 - pos5;

		if (vector != validPos5) {
			
			return EN_ROUTE.FAIL;
		}

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// The second cell fixes everything: two steps to vLeft, then one along vector. Autocomplete
	/// adds all three.
	/// </summary>
	EN_ROUTE CheckRouteS5 (Vector2[] routes, int count)
	{
		if (count < 2)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		
		Vector2 vector = pos2 - pos1;
		Vector2 vLeft = VectorHelper.GetLeft (vector);
		
		if (uxAutoComplete) {
			Vector2 pos3_ = pos2+vLeft;
			if( !AddDrawPos( pos3_, true ) ) 
				return EN_ROUTE.FAIL;
			Vector2 pos4_ = pos3_+vLeft;
			if( !AddDrawPos( pos4_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos4_+vector, true )) 
				return EN_ROUTE.FAIL;

			return EN_ROUTE.TRUE;
		}
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos3 = routes [2];

		if (pos3 != pos2 + vLeft)
			return EN_ROUTE.FAIL;
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
	
		if (pos3 - pos2 != pos4 - pos3)
			return EN_ROUTE.FAIL;
		
		if (count < 5)
			return EN_ROUTE.CONT;
		
		Vector2 pos5 = routes [4];
		
		if (pos5 != pos4 + vector)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Mirror of CheckRouteS5, using two vRight steps.
	/// </summary>
	EN_ROUTE CheckRouteZ5 (Vector2[] routes, int count)
	{
		if (count < 2)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		
		Vector2 vector = pos2 - pos1;
		Vector2 vRight = VectorHelper.GetRight (vector);
		
		if (uxAutoComplete) {
			Vector2 pos3_ = pos2+vRight;
			if( !AddDrawPos( pos3_, true ) ) 
				return EN_ROUTE.FAIL;
			Vector2 pos4_ = pos3_+vRight;
			if( !AddDrawPos( pos4_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos4_+vector, true )) 
				return EN_ROUTE.FAIL;
			
			return EN_ROUTE.TRUE;
		}
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos3 = routes [2];
		
		if (pos3 != pos2 + vRight)
			return EN_ROUTE.FAIL;
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
		
		if (pos3 - pos2 != pos4 - pos3)
			return EN_ROUTE.FAIL;
		
		if (count < 5)
			return EN_ROUTE.CONT;
		
		Vector2 pos5 = routes [4];
		
		if (pos5 != pos4 + vector)
			return EN_ROUTE.FAIL;
		
		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// 3×2 block drawn as a snake, with three accepted patterns. Straight, straight, turn:
	/// (0,0),(1,0),(2,0),(2,1),(1,1),(0,1), where both last steps are −vector12. Turn, then
	/// straight: (0,0),(0,1),(1,1),(2,1),(2,0),(1,0), returning by −vector12 then −vector23. Turn,
	/// turn: (0,0),(0,1),(1,1),(1,0),(1,−1),(0,−1), where step five repeats vector34 and step six
	/// is −vector23.
	/// </summary>
	EN_ROUTE CheckRouteO6 (Vector2[] routes, int count)
	{
		if (count < 4)
			return EN_ROUTE.CONT;

		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		Vector2 pos4 = routes [3];

		Vector2 vector12 = pos2 - pos1;
		Vector2 vector23 = pos3 - pos2;
		Vector2 vector34 = pos4 - pos3;
		
		if (vector12 == vector23) {
			if (vector12 == vector34) // failed i,i,i
				return EN_ROUTE.FAIL;
			
			if (uxAutoComplete) {
				// For the first example this adds (1,1), then (0,1).
				Vector2 pos5_ = pos4-vector12;
				if( !AddDrawPos( pos5_, true ) ) 
					return EN_ROUTE.FAIL;
				if( !AddDrawPos( pos5_-vector12, true ) ) 
					return EN_ROUTE.FAIL;

				return EN_ROUTE.TRUE;
			}
			if (count < 5)
				return EN_ROUTE.CONT;
			
			Vector2 pos5= routes [4];
			Vector2 validPos5 = pos5 - pos4;
			
			if (vector12 != -validPos5) // failed i,i,i,x...
				return EN_ROUTE.FAIL;
			
			if (count < 6)
				return EN_ROUTE.CONT;
			
			Vector2 pos6 = routes [5];
			Vector2 validPos6 = pos6 - pos5;
			
			if (vector12 != -validPos6) // failed
				return EN_ROUTE.FAIL;		
			
		} else { // different 2 way
			
			if (vector12 == vector34) // failed i,i,i
				return EN_ROUTE.FAIL;
			
			// Adds the two missing cells for whichever pattern the first four cells show; in the
			// turn-turn example this is (1,−1), then (0,−1).
			if (uxAutoComplete) {
				if (vector23 == vector34) {
					if( !AddDrawPos( pos4-vector12, true ) ) 
						return EN_ROUTE.FAIL;
					if( !AddDrawPos( pos3-vector12, true ) ) 
						return EN_ROUTE.FAIL;
				} else {
					if( !AddDrawPos( pos4-vector12, true ) ) 
						return EN_ROUTE.FAIL;
					if( !AddDrawPos( pos1-vector12, true ) ) 
						return EN_ROUTE.FAIL;
				}
				return EN_ROUTE.TRUE;
			}
			if (count < 5)
				return EN_ROUTE.CONT;
			Vector2 pos5 = routes [4];
			Vector2 validPos5 = pos5 - pos4;
			
			if (vector23 == vector34) { // valid i, l, l,...
				
				if (vector12 != -validPos5)
					return EN_ROUTE.FAIL;
				
				if (count < 6)
					return EN_ROUTE.CONT;
				
				Vector2 pos6 = routes [5];
				Vector2 validPos6 = pos6 - pos5;
				
				if (vector23 != -validPos6)
					return EN_ROUTE.FAIL;
				
			} else { // valid i, 1, r,...
				
				if (vector34 != validPos5)
					return EN_ROUTE.FAIL;
				
				if (count < 6)
					return EN_ROUTE.CONT;
				
				Vector2 pos6 = routes [5];
				Vector2 validPos6 = pos6 - pos5;
				if (vector23 != -validPos6)
					return EN_ROUTE.FAIL;
			}
		}
		return EN_ROUTE.TRUE;
	}
	
	/// <summary>
	/// A right turn at the third cell fails. If the third cell goes straight, pos4 = pos3 + vRight
	/// and pos5 = pos4 − vector. Otherwise the piece is drawn from the other end, and the fourth
	/// and fifth cells each step back by vector.
	/// </summary>
	EN_ROUTE CheckRouteJ5 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 vector = pos2 - pos1;
		Vector2 vRight = VectorHelper.GetRight (vector);
		
		if (pos3 == pos2 + vRight)
			return EN_ROUTE.FAIL;
		
		if (uxAutoComplete) {
			if (pos3 == pos2 + vector) {
				Vector2 pos4_ = pos3+vRight;
				if( !AddDrawPos( pos4_, true ) ) 
					return EN_ROUTE.FAIL;
				if( !AddDrawPos( pos4_-vector, true ) ) 
					return EN_ROUTE.FAIL;
				
			} else {
				Vector2 pos4_ = pos3-vector;
				if( !AddDrawPos( pos4_, true ) ) 
					return EN_ROUTE.FAIL;
				if( !AddDrawPos( pos4_-vector, true ) ) 
					return EN_ROUTE.FAIL;
			}
			return EN_ROUTE.TRUE;
		}
		
		if (count < 4)
			return EN_ROUTE.CONT;

		Vector2 pos4 = routes [3];
		
		if (pos3 == pos2 + vector) {
			
			if (pos4 != pos3 + vRight)
				return EN_ROUTE.FAIL;
			
			if (count < 5)
				return EN_ROUTE.CONT;
			
			Vector2 pos5 = routes [4];
			Vector2 validPos5 = pos4 - pos5;
			if (vector != validPos5)
				return EN_ROUTE.FAIL;
			
		} else {
			
			if (vector != pos3 - pos4)
				return EN_ROUTE.FAIL;
			
			if (count < 5)
				return EN_ROUTE.CONT;
			
			Vector2 pos5 = routes [4];
			
			Vector2 validPos5 = pos4 - pos5;
			
			if (vector != validPos5) {
				return EN_ROUTE.FAIL;
			}
		}
		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Mirror of CheckRouteJ5, with the left turn taking the place of the right.
	/// </summary>
	EN_ROUTE CheckRouteL5 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		
		Vector2 vector = pos2 - pos1;
		Vector2 vLeft = VectorHelper.GetLeft (vector);
		
		if (pos3 == pos2 + vLeft)
			return EN_ROUTE.FAIL;
		if (uxAutoComplete) {
			if (pos3 == pos2 + vector) {
				Vector2 pos4_ = pos3+vLeft;
				if( !AddDrawPos( pos4_, true ) ) 
					return EN_ROUTE.FAIL;
				if( !AddDrawPos( pos4_-vector, true ) ) 
					return EN_ROUTE.FAIL;
				
			} else {
				Vector2 pos4_ = pos3-vector;
				if( !AddDrawPos( pos4_, true ) ) 
					return EN_ROUTE.FAIL;
				if( !AddDrawPos( pos4_-vector, true ) ) 
					return EN_ROUTE.FAIL;
			}
			return EN_ROUTE.TRUE;
		}
		
		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
		
		if (pos3 == pos2 + vector) {
			
			if (pos4 != pos3 + vLeft)
				return EN_ROUTE.FAIL;
			
			if (count < 5)
				return EN_ROUTE.CONT;
			
			Vector2 pos5 = routes [4];
			Vector2 validPos5 = pos4 - pos5;
			
			if (vector != validPos5)
				return EN_ROUTE.FAIL;
			
		} else {
			
			if (vector != pos3 - pos4)
				return EN_ROUTE.FAIL;
			
			if (count < 5)
				return EN_ROUTE.CONT;
			
			Vector2 pos5 = routes [4];
			
			Vector2 validPos5 = pos4 - pos5;
			
			if (vector != validPos5) {
				return EN_ROUTE.FAIL;
			}
		}
		return EN_ROUTE.TRUE;
	}

	
	/// <summary>
	/// Two straight cells, a turn at the fourth, then a fifth that keeps the turned direction.
	/// Autocomplete supplies the fifth once four cells are known.
	/// </summary>
	EN_ROUTE CheckRouteV5 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];

		Vector2 vector = pos2 - pos1;

		if (pos3 != pos2 + vector)
			return EN_ROUTE.FAIL;

		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];

		if (pos4 == pos3 + vector)
			return EN_ROUTE.FAIL;

		if (uxAutoComplete) {
			Vector2 pos5_ = pos4+(pos4-pos3);
			if( !AddDrawPos( pos5_, true )) 
				return EN_ROUTE.FAIL;
			return EN_ROUTE.TRUE;
		}

		if (count < 5)
			return EN_ROUTE.CONT;
		
		Vector2 pos5 = routes [4];

		if (pos4 - pos3 != pos5 - pos4)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

	/// <summary>
	/// Steps alternate: pos4 − pos3 repeats the first step and pos5 − pos4 repeats the second. A
	/// straight third cell fails.
	/// </summary>
	EN_ROUTE CheckRouteM5 (Vector2[] routes, int count)
	{
		if (count < 3)
			return EN_ROUTE.CONT;
		
		Vector2 pos1 = routes [0];
		Vector2 pos2 = routes [1];
		Vector2 pos3 = routes [2];
		
		Vector2 validPos3 = pos2 + (pos2 - pos1);

		if (pos3 == validPos3)
			return EN_ROUTE.FAIL;
		
		if (uxAutoComplete) {
			Vector2 pos4_ = pos3 + (pos2 - pos1);
			if( !AddDrawPos( pos4_, true ) ) 
				return EN_ROUTE.FAIL;
			if( !AddDrawPos( pos4_+(pos3-pos2), true )) 
				return EN_ROUTE.FAIL;
			return EN_ROUTE.TRUE;
		}

		if (count < 4)
			return EN_ROUTE.CONT;
		
		Vector2 pos4 = routes [3];
		
		if (pos2 - pos1 != pos4 - pos3)
			return EN_ROUTE.FAIL;

		if (count < 5)
			return EN_ROUTE.CONT;
		
		Vector2 pos5 = routes [4];
		
		if (pos3 - pos2 != pos5 - pos4)
			return EN_ROUTE.FAIL;

		return EN_ROUTE.TRUE;
	}

#endregion
	
	/// <summary>
	/// Bursts each preview block, hides the effect and blanks the used route slots, so a later drag
	/// starts at index 0 on layer 0. inputStatus is not changed here.
	/// </summary>
	public void ResetDraw (bool ok = false)
	{
		foreach (var b in drawingBlocks) {
			b.Burst ();
		}

		drawEffect.SetActive (false);
		
		drawingBlocks.Clear ();

		for (int i = 0; i < drawIdx; i++)
			drawRoute [i] = IngameDefines.vNULL;
		drawIdx = 0;
		drawLayer = 0;
	}
	
	/// <summary>
	/// Creates a preview block for the selected shape at pos and appends pos to drawRoute. With
	/// predecide, which autocomplete uses, the cell must pass board.AbleToDraw and match drawLayer,
	/// and nothing is added on failure. Without it, no check is made here.
	/// </summary>
	public bool AddDrawPos (Vector2 pos, bool predecide = false)
	{
		Board board = GameManager.instance.board;
		CellInfo cell = board.getCellInfo (pos);
		
		if (predecide) {
			
			if (!board.AbleToDraw (pos))
				return false;
			
			if (drawLayer != cell.layer)
				return false;
		} else {
			
		}

		// add block to stage and list
		EN_CNST nCnst = GetSelectedCnst (optCnst);
		EN_DOL dol = EnumConverter.CnstToDol (nCnst);
		int depth = board.computeDepth ((int)pos.x, (int)pos.y);
		
		Block block = board.createBlock (dol, 0, 0, depth, 0, true);
		
		block.transform.localPosition = Board.idxToPosition (pos);
		block.setBlockAnimation (BlockAnimationState.BORN, false);
		drawingBlocks.Add (block);
				
		drawRoute [drawIdx] = pos;
		drawIdx++;
		
		drawEffect.transform.localPosition = Board.idxToPosition (pos);
		drawEffect.SetActive (true);
		
		return true;
	}
	
	/// <summary>
	/// Returns a sound name chosen by shape kind and by the index of the newest cell, cnt = drawIdx
	/// − 1, so each shape has its own tone sequence. Example: J4 steps down F, E, D, C while L4
	/// climbs C1, D, E, F. Kinds or indexes with no case return null.
	/// </summary>
	public string getSoundFilename ()
	{
		EN_CNST nCnst = GetSelectedCnst (optCnst);
		EN_DOL dol = EnumConverter.CnstToDol (nCnst);
		int cnt = drawIdx - 1;
		string sound = null;
		
		switch (dol) {
		case EN_DOL.D1:        
		case EN_DOL.SG:        
			sound = "game_block_C2";
			break;
		case EN_DOL.DB:
			sound = "game_block_C2";
			break;
		case EN_DOL.I2:
		case EN_DOL.I3:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_D";
			else if (cnt == 2)
				sound = "game_block_E";
			
			break;
		case EN_DOL.J4:
			
			if (cnt == 0)
				sound = "game_block_F";
			else if (cnt == 1)
				sound = "game_block_E";
			else if (cnt == 2)
				sound = "game_block_D";
			else if (cnt == 3)
				sound = "game_block_C";
			
			break;
		case EN_DOL.J5:
			
			if (cnt == 0)
				sound = "game_block_G";
			else if (cnt == 1)
				sound = "game_block_F";
			else if (cnt == 2)
				sound = "game_block_E";
			else if (cnt == 3)
				sound = "game_block_D";
			else if (cnt == 4)
				sound = "game_block_C";
			
			break;
		case EN_DOL.L4:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_D";
			else if (cnt == 2)
				sound = "game_block_E";
			else if (cnt == 3)
				sound = "game_block_F";
			
			break;
		case EN_DOL.L5:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_D";
			else if (cnt == 2)
				sound = "game_block_E";
			else if (cnt == 3)
				sound = "game_block_F";
			else if (cnt == 4)
				sound = "game_block_G";
			
			break;
		case EN_DOL.O4:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_D";
			else if (cnt == 2)
				sound = "game_block_C1";
			else if (cnt == 3)
				sound = "game_block_D";
			
			break;
		case EN_DOL.U5:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_E";
			else if (cnt == 2)
				sound = "game_block_G";
			else if (cnt == 3)
				sound = "game_block_E";
			else if (cnt == 4)
				sound = "game_block_C1";
			
			break;
		case EN_DOL.S4:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_E";
			else if (cnt == 2)
				sound = "game_block_G";
			else if (cnt == 3)
				sound = "game_block_C2";
			
			break;
		case EN_DOL.S5:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_D";
			else if (cnt == 2)
				sound = "game_block_C1";
			else if (cnt == 3)
				sound = "game_block_D";
			else if (cnt == 4)
				sound = "game_block_E";
			
			break;
		case EN_DOL.O6:
			
			if (cnt == 0)
				sound = "game_block_E";
			else if (cnt == 1)
				sound = "game_block_F";
			else if (cnt == 2)
				sound = "game_block_G";
			else if (cnt == 3)
				sound = "game_block_F";
			else if (cnt == 4)
				sound = "game_block_E";
			else if (cnt == 5)
				sound = "game_block_C1";
			
			break;
		case EN_DOL.V3:
			
			if (cnt == 0)
				sound = "game_block_C1";
			else if (cnt == 1)
				sound = "game_block_G";
			else if (cnt == 2)
				sound = "game_block_C1";
			
			break;
		case EN_DOL.Z4:
			
			if (cnt == 0)
				sound = "game_block_C2";
			else if (cnt == 1)
				sound = "game_block_G";
			else if (cnt == 2)
				sound = "game_block_E";
			else if (cnt == 3)
				sound = "game_block_C1";
			
			break;
		case EN_DOL.Z5:
			
			if (cnt == 0)
				sound = "game_block_E";
			else if (cnt == 1)
				sound = "game_block_F";
			else if (cnt == 2)
				sound = "game_block_E";
			else if (cnt == 3)
				sound = "game_block_F";
			else if (cnt == 4)
				sound = "game_block_G";
			
			break;
		}
		return sound;
	}
	
	/// <summary>
	/// Distance in cells from the last drawn cell; drawIdx must be at least 1.
	/// </summary>
	public float computeDrawDistance (Vector2 currIdx)
	{
		return Vector2.Distance (drawRoute [drawIdx - 1], currIdx);
	}
	
	/// <summary>
	/// A drag is in progress only while touching and after at least one cell has been added.
	/// </summary>
	public bool isValidDragging ()
	{

		if (inputStatus != IN_STAT.TOUCH)
			return false;

		if (drawIdx < 1)
			return false;

		return true;
	}
	
	public Vector2 getPrevDrawIdx ()
	{
		return drawRoute [drawIdx - 1];
	}
	
	/// <summary>
	/// Rejects a cell equal to the one two steps back. Example: after (0,0),(1,0), the cell (0,0)
	/// is refused. The first two cells are always allowed.
	/// </summary>
	public bool isValidDraw (Vector2 currIdx)
	{

		if (drawIdx > 1) {
			if (currIdx == drawRoute [drawIdx - 2])
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Records where a placed shape appeared, keyed by dolID. Once the table holds more than five
	/// entries, the key dolID − 5 is removed first; e.g. adding id 12 removes id 7. Hashtable.Add
	/// throws if dolID is already present.
	/// </summary>
	public void AddCnstDrawInfo (int dolID, EN_CNST cnst, int first, int last)
	{
		// clear context.draw data controll
		if (mDrawCnstHash.Count > 5) {
			int uid = dolID - 5;
			mDrawCnstHash.Remove (uid);
		}
		
		// Midpoint of the first and last route cells before conversion; e.g. (0,0) and (2,0) give
		// (1,0).
		CnstDrawInfo info = new CnstDrawInfo (dolID, cnst, Board.idxToPosition ((drawRoute [first] + drawRoute [last]) * 0.5f));
		mDrawCnstHash.Add (dolID, info);
	}
	
	public bool isValidTouchDown ()
	{
		if (inputStatus != IN_STAT.READY)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Starts a drag: it sets TOUCH status, route index 0 and the start cell's layer, which later
	/// autocompleted cells must match. The first cell goes through AddDrawPos without the predecide
	/// checks.
	/// </summary>
	public void onDrawBegin (Vector2 drawPos)
	{
		CellInfo cell = GameManager.instance.board.getCellInfo (drawPos);
			
		inputStatus = IN_STAT.TOUCH;
		drawIdx = 0;
		drawLayer = cell.layer;
		
		AddDrawPos (drawPos);
		// Column of the drag start, stored as a short.
		drawPosX = (short)drawPos.x;
		
		drawEffect.transform.localPosition = Board.idxToPosition (drawPos);
		drawEffect.SetActive (true);
	}
	
	#region X2,HAMMER,NUCLEAR
	
	/// <summary>
	/// UX items may be used only while input is IDLE or READY, not during a touch.
	/// </summary>
	public bool AbleUxInput ()
	{
		if (inputStatus == IN_STAT.IDLE || inputStatus == IN_STAT.READY)
			return true;
		return false;
	}
	
	/// <summary>
	/// True if board.IsDolMove reports true for the cell at y + 1 of any drawn cell.
	/// </summary>
	public bool IsDrawingUpperDolFirm ()
	{
		Board board = GameManager.instance.board;
		
		for (int i = 0; i < drawIdx; i++) {
			
			Vector2 pos = drawRoute [i];
			int ix = (int)pos.x;
			int iy = (int)pos.y;
			
			if (board.IsDolMove (ix, iy + 1))
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Enters color-bomb mode. If board.FindFirmNormalBlock finds nothing, it switches to the menu
	/// state and shows an alert whose close handler restores READY input, undims and returns to
	/// play. Otherwise it sets COLOR_BOMB, and the tip UI's callback puts back the earlier option
	/// or clears it.
	/// </summary>
	public void colorBombSet ()
	{
		var gm = GameManager.instance;

		gm.ChangeGameStatus( GameState.GS_COLORBOMB );
		if (gm.board.FindFirmNormalBlock() == false) {
			gm.ChangeGameStatus( GameState.GS_MENU );

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> (false); 
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (go) => {
				gm.shapeManager.inputStatus = IN_STAT.READY;
				gm.setDimmedMode (false, true, false);

				gm.setFrontUILayer (gm.blockUI.getNextBlockObject (), false);
				gm.ChangeGameStatus (GameState.GS_PLAY);
			});
			popup.SetSystemText("ALERT_CLBOMB_NO");

			return;
		}

		// Captured by the callback below, so closing the tip restores an option that was pending
		// before this one.
		EN_OPT originOptCnst = EN_OPT.NA;
		if (optCnst != EN_OPT.NA)
			originOptCnst = optCnst;
		
		optCnst = EN_OPT.COLOR_BOMB;
		refreshNextblockSprite ();
		gm.blockUI.ShowItemUseDisplay (true);

		gm.setDimmedMode (true, true, true);
		
		gm.bottomItemTipUI.gameObject.SetActive (true);
		gm.bottomItemTipUI.ShowColorBombTipUI (delegate() {
			gm.blockUI.ShowItemUseDisplay (false);
			if (originOptCnst != EN_OPT.NA)
				optCnst = originOptCnst;
			else
				gm.shapeManager.ClearOptCnst ();
			refreshNextblockSprite ();
		});
	}
	
	/// <summary>
	/// Same flow as colorBombSet for the SINGLE option, without a board check or alert.
	/// </summary>
	public void singleBlockSet ()
	{
		var gm = GameManager.instance;

		EN_OPT originOptCnst = EN_OPT.NA;
		if (optCnst != EN_OPT.NA)
			originOptCnst = optCnst;
		
		optCnst = EN_OPT.SINGLE;
		refreshNextblockSprite ();
		gm.blockUI.ShowItemUseDisplay (true);

		gm.setDimmedMode (true, true, true);
		
		gm.bottomItemTipUI.gameObject.SetActive (true);
		gm.bottomItemTipUI.ShowSingleTipUI (delegate() {
			gm.blockUI.ShowItemUseDisplay (false);
			if (originOptCnst != EN_OPT.NA)
				optCnst = originOptCnst;
			else
				gm.shapeManager.ClearOptCnst ();
			refreshNextblockSprite ();
		});
	}
	
	/// <summary>
	/// Ignored while another option is pending. No tip UI or restore callback is set up.
	/// </summary>
	public void nuclearBombSet ()
	{
		if (optCnst != EN_OPT.NA)
			return;
		
		var gm = GameManager.instance;
		optCnst = EN_OPT.NUCLEAR;
		refreshNextblockSprite ();

	}
	
	/// <summary>
	/// Refuses with an alert when board.isSweeped() is true, restoring input and play state when
	/// the alert closes. Otherwise it follows colorBombSet's save-and-restore of the pending
	/// option.
	/// </summary>
	public void miniHammerSet ()
	{
		var gm = GameManager.instance;

		if( gm.board.isSweeped() ) {
			gm.ChangeGameStatus( GameState.GS_MENU );

			PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem> (false); 
			popup.Init (SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (go) => {
				gm.shapeManager.inputStatus = IN_STAT.READY;
				gm.setDimmedMode (false, true, false);
				
				gm.setFrontUILayer (gm.blockUI.getNextBlockObject (), false);
				gm.ChangeGameStatus (GameState.GS_PLAY);
			});
			popup.SetSystemText("IT_MINIHAM_UNABLE");

			return;
		}


		EN_OPT originOptCnst = EN_OPT.NA;
		// blind inserted data.
		if (optCnst != EN_OPT.NA)
			originOptCnst = optCnst;
		
		optCnst = EN_OPT.HAMMER;
		refreshNextblockSprite ();
		gm.blockUI.ShowItemUseDisplay (true);
		gm.setDimmedMode (true, true, true);
		gm.bottomItemTipUI.gameObject.SetActive (true);
		gm.bottomItemTipUI.ShowHammerTipUI (delegate() {
			gm.blockUI.ShowItemUseDisplay (false);
			if (originOptCnst != EN_OPT.NA)
				optCnst = originOptCnst;
			else
				gm.shapeManager.ClearOptCnst ();
			refreshNextblockSprite ();
		});
	}
	
	/// <summary>
	/// With an option pending, the next slot shows the option's shape and the one after it shows
	/// cnst0, since the queued head is still waiting. Otherwise the slots show cnst0 and cnst1.
	/// </summary>
	public void refreshNextblockSprite ()
	{
		if (optCnst != EN_OPT.NA) {
			blockUI.setNextBlockSprite (GetSelectedCnst (optCnst));
			blockUI.setNextNextBlockSprite (cnst0);
		} else {
			blockUI.setNextBlockSprite (cnst0);
			blockUI.setNextNextBlockSprite (cnst1);
		}
	}
	
	#endregion X2,HAMMER,NUCLEAR
	
	#region TUTORIAL
	
	/// <summary>
	/// Resolves an alternative first, then inserts with subTurn true. It does not call
	/// ApplyCnstWindows, so the cnst fields change only on the next apply.
	/// </summary>
	public void SetCnstOnce (int idx, EN_CNST nCnst)
	{
		nCnst = GetFilteredCnst (nCnst);

		InsertCnstToWindow (idx, nCnst, true);
	}
	#endregion TUTORIAL

	/// <summary>
	/// True only for the five bomb options; NUCLEAR, HAMMER and COLOR_BOMB are not counted.
	/// </summary>
	public bool isBombTurn ()
	{
		if (optCnst == EN_OPT.BOMB_THREEVERT ||
			optCnst == EN_OPT.BOMB_CUBE ||
			optCnst == EN_OPT.BOMB_HORZ ||
			optCnst == EN_OPT.BOMB_VERT ||
			optCnst == EN_OPT.BOMB_SUPER)
			return true;
		return false;
	}
	
	/// <summary>
	/// With an option pending, its shape is inserted at window index 1 and the option cleared,
	/// leaving cnst0 in place. Example: window [J4, S4, O4] with a hammer becomes [J4, HAMMER, S4,
	/// O4]. Otherwise the first two entries swap. Either way the window is applied afterwards.
	/// </summary>
	public void changeCurrentCnst ()
	{
		// case : drawProcess
		if (optCnst != EN_OPT.NA) {
			InsertCnstToWindow (1, GetSelectedCnst (optCnst), true);
			optCnst = EN_OPT.NA;
		} else
			SwapFirstSecondWindow ();
		
		ApplyCnstWindows ();
	}
	
	/// <summary>
	/// Shape saved by setPocketBlock; NA means the pocket is empty.
	/// </summary>
	public EN_CNST pocketBlock = EN_CNST.NA;
	
	public void setPocketBlock ()
	{
		pocketBlock = cnst0;
	}

	public bool isPocketEnable() {
		return pocketBlock != EN_CNST.NA;
	}
	
	/// <summary>
	/// Pushes the saved shape to the front: cnst0 moves to cnst1, cnst1 moves to cnst2, and the old
	/// cnst2 is dropped. Only these fields change, not cnstWindowList, so a later ApplyCnstWindows
	/// brings back the window's shapes.
	/// </summary>
	public void applyPocket ()
	{
		cnst2 = cnst1;
		cnst1 = cnst0;
		cnst0 = pocketBlock;
		pocketBlock = EN_CNST.NA;
		rcdConditionChanged = true;
	}
	
#region Best_Pos_Recommend
	// Recommend Tile Position Add Part
	
	// Cached Area
	
	public ArrayList bestRcdPosition;
	
	/// <summary>
	/// Candidate placements for cnst0, each a list of cells, in the order SortRcdPosition files
	/// them. UpdateNextRcdPosition cycles through the first maxRcdCount.
	/// </summary>
	private List <ArrayList> allRcdPositions = new List <ArrayList> {};
	/// <summary>
	/// Cells of the candidate being built; the RouteSpace methods append to it, and SortRcdPosition
	/// copies it and then clears it.
	/// </summary>
	public ArrayList rcdPosition = new ArrayList { };
		
	/// <summary>
	/// Price of the previous candidate, which SortRcdPosition compares against; FindRcdPositions
	/// starts it at 100.
	/// </summary>
	private int bestSpaceDifficulty;
	/// <summary>
	/// Direction of the last successful fit, passed from a FindSpace call to MakeRcdPosition.
	/// </summary>
	private Vector2 routeDirFwd = Vector2.zero;
	
	private int recommendPivot = 0;
	/// <summary>
	/// False on the first scan pass, which discards candidates with nothing under them.
	/// </summary>
	private bool includeFloating = false;

	/// <summary>
	/// Neighbour cells already priced for the current candidate, so each is counted once.
	/// </summary>
	private Hashtable rcdPosSideHash = new Hashtable ();

	/// <summary>
	/// Position of the next candidate to show; it wraps at maxRcdCount.
	/// </summary>
	private int rcdIndex = 0;
	private int maxRcdCount = 0;

	/// <summary>
	/// finds the recommend position again.
	/// make rcdPostion cached list shake up..
	/// </summary>
	public void FindRcdPositionAgain()
	{
		rcdConditionChanged = true;
	}

	/// <summary>
	/// Set true for each candidate and cleared when a cell below the piece is off the board or
	/// occupied.
	/// </summary>
	private bool rcdFloating = true;
	private bool rcdConditionChanged = true;
	/// <summary>
	/// Rescans only after the head shape changes. Otherwise it moves to the next cached candidate,
	/// so repeated calls cycle through the suggestions.
	/// </summary>
	public void RecommendPosition () {
				
		if (rcdConditionChanged) FindRcdPositions();
		else UpdateNextRcdPosition();
	}
	

	/// <summary>
	/// Scans rows from board.validBtm upward, starting every row at the same random column and
	/// wrapping around. A second pass with includeFloating true runs only if the first found no
	/// candidate.
	/// </summary>
	private void FindRcdPositions () {
		
		Board board = GameManager.instance.board;
		
		allRcdPositions.Clear ();
		rcdPosition.Clear ();

		rcdIndex = 0;
		bestSpaceDifficulty = 100;
		
		// Cleared before scanning so that RecommendPosition cycles the cache until
		// the head shape changes (a shift, swap, insert or change at 0, or the pocket) or
		// FindRcdPositionAgain sets it again.
		rcdConditionChanged = false;
		includeFloating = false;
		int tryCount = 0;

		// ++tryCount < 3 admits tryCount 1 and 2, so there are at most two passes.
		while (allRcdPositions.Count == 0 && ++tryCount < 3) {
			int randX = Random.Range (0, IngameDefines.xSize);	
		
			for (int y = board.validBtm; y < IngameDefines.ySize; y++) {
				for (int x = 0; x < IngameDefines.xSize; x++) {
					int rx = (randX + x) % IngameDefines.xSize;

					CheckRcdSpace (rx, y);  
				}
			}

			includeFloating = true;
		}

		// Caps the cycle at twice the valid board width. Example: validLeft 0 and validRight 6
		// give 14, so with 30 candidates only the first 14 are shown in turn.
		maxRcdCount = (board.validRight - board.validLeft+1)*2;
		
		maxRcdCount = allRcdPositions.Count > maxRcdCount?maxRcdCount:allRcdPositions.Count;
		
		UpdateNextRcdPosition();
	}
		

	/// <summary>
	/// With no candidates it publishes an empty list. Otherwise it publishes the entry at rcdIndex
	/// and wraps at maxRcdCount.
	/// </summary>
	void UpdateNextRcdPosition(){
		
		if (allRcdPositions.Count == 0) {
			bestRcdPosition = new ArrayList ();
			return;
		}
		bestRcdPosition = allRcdPositions[rcdIndex++];
		
		if(rcdIndex >= maxRcdCount) 
			rcdIndex = 0;
	}

	#region " RECOMMEND POSITION "

	/// <summary>
	/// Rebuilds the cells of the fit just found, reusing routeDirFwd from the preceding FindSpace
	/// call, so it must follow that call directly. Codes with no route, such as D1 and the bombs,
	/// produce just the anchor cell.
	/// </summary>
	void MakeRcdPosition (int x, int y) {
		
		switch (cnst0) {
		case EN_CNST.V3:
			RouteSpaceV3 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.I2:
		case EN_CNST.DB:
			RouteSpaceI2 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.I3:
			RouteSpaceI3 (x, y, routeDirFwd, true);
			break;
		
		case EN_CNST.O4:
			RouteSpaceO4 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.O6:
			RouteSpaceO6 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.U5:
			RouteSpaceU5 (x, y, routeDirFwd, true);
			break;
			
		case EN_CNST.J4:
			RouteSpaceJ4 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.L4:
			RouteSpaceL4 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.J5:
			RouteSpaceJ5 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.L5:
			RouteSpaceL5 (x, y, routeDirFwd, true);
			break;
			
		case EN_CNST.S4:
			RouteSpaceS4 (x, y, routeDirFwd, true);
			break;
		case EN_CNST.Z4:
			RouteSpaceZ4(x, y, routeDirFwd, true);
			break;
		case EN_CNST.S5:
			RouteSpaceS5(x, y, routeDirFwd, true);
			break;
		case EN_CNST.Z5:
			RouteSpaceZ5(x, y, routeDirFwd, true);
			break;
		default:
			rcdPosition.Add (new Vector2 (x, y));
			break;
		}
	}


	/// <summary>
	/// Prices the candidate as the sum of its cells' neighbour weights, discards it on the first
	/// pass if it floats, and files a copy. Ordering compares only with the previous candidate's
	/// price. Example: prices 5, 3, 3, 7 give [3, 3, 5, 7] through a front insert, an insert at 1
	/// and an append, leaving bestSpaceDifficulty at 7.
	/// </summary>
	void SortRcdPosition ()
	{
		int tempPrice = 0;
		rcdPosSideHash.Clear();
		rcdFloating = true;
		
		foreach (Vector2 v2 in rcdPosition)
			tempPrice += GetSideSpaceDiffWeight(v2);
		
		if (!includeFloating)
			if (rcdFloating) {
				
				rcdPosition.Clear ();
				return;
			}
		
		if (tempPrice < bestSpaceDifficulty) {
			// A copy is stored because rcdPosition is cleared and reused for the next candidate.
			allRcdPositions.Insert (0, (ArrayList) rcdPosition.Clone ());
			
		} else if (tempPrice == bestSpaceDifficulty) { 
			allRcdPositions.Insert(1, (ArrayList)rcdPosition.Clone());
		}
		else {allRcdPositions.Add ((ArrayList) rcdPosition.Clone ());}
		
		bestSpaceDifficulty = tempPrice;
		
		rcdPosition.Clear ();
	}
	
	/// <summary>
	/// Sums GetClosedCount over the four neighbours of one piece cell. Only the y − 1 neighbour is
	/// used for the support check.
	/// </summary>
	public int GetSideSpaceDiffWeight (Vector2 pos)
	{
		int ix = (int)pos.x;
		int iy = (int)pos.y;
		
		int rcd_count = GetClosedCount(ix - 1, iy, false);
		rcd_count += GetClosedCount(ix + 1, iy, false);
		rcd_count += GetClosedCount(ix, iy - 1, true);
		rcd_count += GetClosedCount(ix, iy + 1, false);

		return rcd_count;
	}
	
	/// <summary>
	/// Returns how many sides of an empty neighbour are closed. It returns 0 if the neighbour was
	/// already counted for this candidate, lies off the board, is occupied, or belongs to the
	/// piece. Example: an empty neighbour boxed in on three sides adds 3. On the support check, an
	/// off-board or occupied cell clears rcdFloating, even when it was seen earlier.
	/// </summary>
	int GetClosedCount (int x, int y, bool isdown)
	{
		Board board = GameManager.instance.board;
		Vector2 mPos = new Vector2(x, y);

		if(rcdPosSideHash.Contains(mPos)) {
			if(isdown) {
				if( !board.ValidIndex(x, y) || board.cells[x,y].dolStat != EN_DSTAT.NONE )
					rcdFloating = false;
			}
			return 0;
		} else rcdPosSideHash.Add( mPos, 0 );

		
		if (board.ValidIndex(x, y) == false) {
			if(isdown) rcdFloating = false;
			return 0;
		}
		
		if (board.cells[x, y].dolStat != EN_DSTAT.NONE) {
			if(isdown) rcdFloating = false;
			return 0;
		}
		
		foreach (Vector2 RecmdPos in rcdPosition) 
		{
			if ( mPos == RecmdPos) 
				return 0;
		}
		
		int count = IsSideClosed (x - 1, y);
		count += IsSideClosed (x + 1, y);
		count += IsSideClosed (x, y - 1);
		count += IsSideClosed (x, y + 1);
		
		return count;
	}

	// 1: closed      0: not closed
	int IsSideClosed (int x, int y) {
		Board board = GameManager.instance.board;

		if (board.ValidIndex(x, y) == false)
			return 1;
		
		if (board.cells[x, y].dolStat != EN_DSTAT.NONE)
			return 1;
		
		Vector2 mPos = new Vector2 (x, y);
		
		foreach (Vector2 RecmdPos in rcdPosition) 
		{
			if (mPos == RecmdPos)
				return 1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Adds every fit of cnst0 anchored at an empty cell. Each direction bit is tried alone, so
	/// every fitting orientation becomes its own candidate. Each fit is rebuilt and priced before
	/// the next FindSpace call overwrites routeDirFwd.
	/// </summary>
	void CheckRcdSpace (int x, int y) {
		EN_DSTAT DolStat = GameManager.instance.board.GetDolStat(x, y);

		if (DolStat != EN_DSTAT.NONE)
			return;
		
		switch (cnst0) {
		case EN_CNST.D1:
		case EN_CNST.BOMB_CUBE:
		case EN_CNST.BOMB_VERT:
		case EN_CNST.BOMB_HORZ:
		case EN_CNST.BOMB_SUPER:
		case EN_CNST.BOMB_THREEVERT:
			MakeRcdPosition (x, y);	  
			SortRcdPosition ();
			break;
			
		case EN_CNST.V3:
			if (FindSpaceV3 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceV3 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceV3 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceV3 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}

			break;
		case EN_CNST.I2:
		case EN_CNST.DB:
			if (FindSpaceI2 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceI2 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
		case EN_CNST.I3:
			if (FindSpaceI3 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceI3 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
			
		case EN_CNST.O4:
			
			// FindSpaceO4 tests only bit 1, so one call covers it.
			if (FindSpaceO4 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
		case EN_CNST.O6:
			
			if (FindSpaceO6 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}		
			
			if (FindSpaceO6 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
			
		case EN_CNST.U5:
			
			if (FindSpaceU5 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceU5 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceU5 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceU5 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
			
		case EN_CNST.J4:
			
			if (FindSpaceJ4 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ4 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ4 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ4 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
		case EN_CNST.L4:
			
			if (FindSpaceL4 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL4 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL4 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL4 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
		case EN_CNST.J5:
			
			if (FindSpaceJ5 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ5 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ5 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceJ5 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
		case EN_CNST.L5:
			
			if (FindSpaceL5 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL5 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL5 (x, y, 4)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceL5 (x, y, 8)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
			
		case EN_CNST.S4:
			
			if (FindSpaceS4 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceS4 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
		case EN_CNST.Z4: 
			
			if (FindSpaceZ4 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceZ4 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			
			break;
		case EN_CNST.S5:
			if (FindSpaceS5 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceS5 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			break;
		case EN_CNST.Z5:
			if (FindSpaceZ5 (x, y, 1)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			
			if (FindSpaceZ5 (x, y, 2)) {
				MakeRcdPosition (x, y);
				SortRcdPosition ();
			}
			break;
		}
	}
	#endregion " RECOMMEND POSITION "
#endregion Best_Pos_Recommend
}
