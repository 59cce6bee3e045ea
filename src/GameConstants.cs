/*
 * Converts the level file's enums (MissionType, ExtensionType, LevelShapeType, TileType,
 * BlockType) into the game's own enums, and also keeps a seven-entry bag of EN_DOL values that it
 * hands out in turn. Most methods are stateless switches that return a fixed fallback for
 * unmatched input. CnstToDol is the exception: for random and group constants it draws from the
 * bag, which changes shared state. ShuffleRandNormalDol reorders the bag in place and
 * GenRandNormalDol walks it in a cycle, and both work on the static randDolset and RandDolIdx.
 * cnstToCharacter also calls UnityEngine.Random for values it does not match.
 */
using System;
using UnityEngine;

internal class EnumConverter
{
	private static float suffGenOtherRate = 0.33f;

	private static float suffGenPrimeRate = 0.55f;

	private static float optGenRate = 0.45f;

	/// <summary>
	/// Position of the next bag entry GenRandNormalDol hands out; after the seventh draw it sits at
	/// 7 and is folded back to 0 only on the following draw, not at the moment it reaches 7.
	/// </summary>
	private static int RandDolIdx = 0;

	/// <summary>
	/// Seven-entry bag with each listed value once; ShuffleRandNormalDol only swaps entries, so the
	/// set of values never changes, only their order, and the hard-coded 7 and 6 in the shuffle and
	/// draw code match this length.
	/// </summary>
	private static EN_DOL[] randDolset = new EN_DOL[7]
	{
		EN_DOL.V3,
		EN_DOL.I3,
		EN_DOL.O4,
		EN_DOL.S4,
		EN_DOL.Z4,
		EN_DOL.J4,
		EN_DOL.L4
	};

	/// <summary>
	/// Reorders the bag in place by swapping each position with a random one. It leaves RandDolIdx
	/// untouched, so a shuffle between draws reorders what the current cycle still has to hand out,
	/// and an entry already drawn in this cycle can be swapped forward and come up again before the
	/// wrap.
	/// </summary>
	public static void ShuffleRandNormalDol()
	{
		int num = 0;
		// Walks positions 0 through 6 once; Random.Range with int bounds excludes 7, so num2 is 0
		// to 6, and when it equals num the swap leaves that entry where it is.
		while (true)
		{
			if (num < 7)
			{
				int num2 = UnityEngine.Random.Range(0, 7);
				EN_DOL eN_DOL = randDolset[num];
				randDolset[num] = randDolset[num2];
				randDolset[num2] = eN_DOL;
				num++;
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Hands out bag entries in order and wraps: after seven draws RandDolIdx is 7, so the eighth
	/// call resets it to 0, returns randDolset[0] and leaves the index at 1.
	/// </summary>
	public static EN_DOL GenRandNormalDol()
	{
		if (RandDolIdx > 6)
		{
			RandDolIdx = 0;
		}
		// Post-increment returns the entry at the current index, then advances it for the next
		// call.
		return randDolset[RandDolIdx++];
	}

	/// <summary>
	/// Maps a board constant to the EN_DOL of the same name, except GROUP, which becomes LINK.
	/// Constants for random or grouped normal blocks each take one bag draw. Calling this therefore
	/// advances shared state, and two calls with the same argument can return different values.
	/// </summary>
	public static EN_DOL CnstToDol(EN_CNST cnst)
	{
		switch (cnst)
		{
		case EN_CNST.V3:
			return EN_DOL.V3;
		case EN_CNST.D1:
			return EN_DOL.D1;
		case EN_CNST.I2:
			return EN_DOL.I2;
		case EN_CNST.I3:
			return EN_DOL.I3;
		case EN_CNST.O4:
			return EN_DOL.O4;
		case EN_CNST.O6:
			return EN_DOL.O6;
		case EN_CNST.U5:
			return EN_DOL.U5;
		case EN_CNST.J4:
			return EN_DOL.J4;
		case EN_CNST.L4:
			return EN_DOL.L4;
		case EN_CNST.J5:
			return EN_DOL.J5;
		case EN_CNST.L5:
			return EN_DOL.L5;
		case EN_CNST.S4:
			return EN_DOL.S4;
		case EN_CNST.Z4:
			return EN_DOL.Z4;
		case EN_CNST.S5:
			return EN_DOL.S5;
		case EN_CNST.Z5:
			return EN_DOL.Z5;
		case EN_CNST.SG:
			return EN_DOL.SG;
		case EN_CNST.DB:
			return EN_DOL.DB;
		case EN_CNST.GROUP:
			return EN_DOL.LINK;
		case EN_CNST.FAIL:
			return EN_DOL.FAIL;
		case EN_CNST.BOMB_CUBE:
			return EN_DOL.BOMB_CUBE;
		case EN_CNST.BOMB_VERT:
			return EN_DOL.BOMB_VERT;
		case EN_CNST.BOMB_HORZ:
			return EN_DOL.BOMB_HORZ;
		case EN_CNST.BOMB_SUPER:
			return EN_DOL.BOMB_SUPER;
		case EN_CNST.BOMB_THREEVERT:
			return EN_DOL.BOMB_THREEVERT;
		case EN_CNST.BONUS:
			return EN_DOL.BONUS;
		case EN_CNST.THUNDER:
			return EN_DOL.THUNDER;
		case EN_CNST.JUNK:
			return EN_DOL.JUNK;
		case EN_CNST.MUSICNOTE:
			return EN_DOL.MUSICNOTE;
		case EN_CNST.TITANIUM:
			return EN_DOL.TITANIUM;
		case EN_CNST.DRYICE:
			return EN_DOL.DRYICE;
		case EN_CNST.NEUTRON:
			return EN_DOL.NEUTRON;
		case EN_CNST.URANIUM:
			return EN_DOL.URANIUM;
		case EN_CNST.PRODUCING:
			return EN_DOL.PRODUCING;
		case EN_CNST.METEOR:
			return EN_DOL.METEOR;
		case EN_CNST.NUCLEAR:
			return EN_DOL.NUCLEAR;
		case EN_CNST.JELLY:
			return EN_DOL.JELLY;
		case EN_CNST.COIN_BOX:
			return EN_DOL.COIN_BOX;
		case EN_CNST.RANDOMBOX:
			return EN_DOL.RANDOMBOX;
		case EN_CNST.ROTATION_LEFT:
			return EN_DOL.ROTATION_LEFT;
		case EN_CNST.ROTATION_RIGHT:
			return EN_DOL.ROTATION_RIGHT;
		case EN_CNST.CRACKER_RED:
			return EN_DOL.CRACKER_RED;
		case EN_CNST.CRACKER_BLUE:
			return EN_DOL.CRACKER_BLUE;
		case EN_CNST.CRACKER_TURN:
			return EN_DOL.CRACKER_TURN;
		case EN_CNST.CRACKER_THUNDER:
			return EN_DOL.CRACKER_THUNDER;
		case EN_CNST.BOSS1:
			return EN_DOL.BOSS1;
		case EN_CNST.BOSS2:
			return EN_DOL.BOSS2;
		case EN_CNST.BOSS3:
			return EN_DOL.BOSS3;
		case EN_CNST.BOSS4:
			return EN_DOL.BOSS4;
		case EN_CNST.BOSS5:
			return EN_DOL.BOSS5;
		case EN_CNST.BOSS6:
			return EN_DOL.BOSS6;
		case EN_CNST.BAC1:
			return EN_DOL.BAC1;
		case EN_CNST.BAC2:
			return EN_DOL.BAC2;
		case EN_CNST.BAC3:
			return EN_DOL.BAC3;
		case EN_CNST.BAC4:
			return EN_DOL.BAC4;
		case EN_CNST.BAC5:
			return EN_DOL.BAC5;
		case EN_CNST.BAC_MV:
			return EN_DOL.BAC_MV;
		case EN_CNST.BAC_PD:
			return EN_DOL.BAC_PD;
		case EN_CNST.BAC1_ARM:
			return EN_DOL.BAC1_ARM;
		case EN_CNST.BAC2_ARM:
			return EN_DOL.BAC2_ARM;
		case EN_CNST.BAC3_ARM:
			return EN_DOL.BAC3_ARM;
		case EN_CNST.BAC4_ARM:
			return EN_DOL.BAC4_ARM;
		case EN_CNST.BAC5_ARM:
			return EN_DOL.BAC5_ARM;
		case EN_CNST.BAC_MV_ARM:
			return EN_DOL.BAC_MV_ARM;
		case EN_CNST.BAC_PD_ARM:
			return EN_DOL.BAC_PD_ARM;
		case EN_CNST.FEVER_F:
			return EN_DOL.FEVER_F;
		case EN_CNST.FEVER_E:
			return EN_DOL.FEVER_E;
		case EN_CNST.FEVER_V:
			return EN_DOL.FEVER_V;
		case EN_CNST.FEVER_R:
			return EN_DOL.FEVER_R;
		case EN_CNST.ELECTRON:
			return EN_DOL.ELECTRON;

		// Group and special generation cases
		case EN_CNST.SOLO:
		case EN_CNST.NORMAL_RAND:
		case EN_CNST.GROUP2:
		case EN_CNST.GROUP3:
		case EN_CNST.GROUP4:
		case EN_CNST.VERT_GROUP2:
		case EN_CNST.VERT_GROUP3:
		case EN_CNST.VERT_GROUP4:
			// Each call here advances RandDolIdx, so converting a run of these constants hands
			// them successive bag entries in order.
			return GenRandNormalDol();

		// Alt shapes and others
		case EN_CNST.ALT_SZ4:
		case EN_CNST.ALT_SZ5:
		case EN_CNST.ALT_JL4:
		case EN_CNST.ALT_JL5:
		case EN_CNST.ALT_SZI2:
		case EN_CNST.ALT_JLI2:
		case EN_CNST.ALT_I23:
		case EN_CNST.ALT_VI2:
		case EN_CNST.ALT_VI3:
		case EN_CNST.ALT_VO4:
		case EN_CNST.ALT_OI2:
		case EN_CNST.ALT_OI3:
		case EN_CNST.ALT_ANY4:
		case EN_CNST.DELETE:
		case EN_CNST.DELETE_GROUP2:
		case EN_CNST.DELETE_GROUP3:
		case EN_CNST.DELETE_GROUP4:
			// These give NONE just as the default does, so from the result alone a caller cannot
			// tell them apart from an unmapped constant.
			return EN_DOL.NONE;

		default:
			return EN_DOL.NONE;
		}
	}

	/// <summary>
	/// Reverse mapping covering only the fifteen shape values. Everything else, including NONE,
	/// LINK, the bombs and the bag results, falls back to D1, so DolToCnst(CnstToDol(x)) gives back
	/// x only for those shapes.
	/// </summary>
	public static EN_CNST DolToCnst(EN_DOL dol)
	{
		switch (dol)
		{
		case EN_DOL.V3:
			return EN_CNST.V3;
		case EN_DOL.D1:
			return EN_CNST.D1;
		case EN_DOL.I2:
			return EN_CNST.I2;
		case EN_DOL.I3:
			return EN_CNST.I3;
		case EN_DOL.O4:
			return EN_CNST.O4;
		case EN_DOL.O6:
			return EN_CNST.O6;
		case EN_DOL.U5:
			return EN_CNST.U5;
		case EN_DOL.J4:
			return EN_CNST.J4;
		case EN_DOL.L4:
			return EN_CNST.L4;
		case EN_DOL.J5:
			return EN_CNST.J5;
		case EN_DOL.L5:
			return EN_CNST.L5;
		case EN_DOL.S4:
			return EN_CNST.S4;
		case EN_DOL.Z4:
			return EN_CNST.Z4;
		case EN_DOL.S5:
			return EN_CNST.S5;
		case EN_DOL.Z5:
			return EN_CNST.Z5;
		default:
			return EN_CNST.D1;
		}
	}

	/// <summary>
	/// Reads the stored byte as a MissionType. All five bomb-making missions collapse to one BOMB
	/// condition, so the mission value no longer tells which bomb type was asked for. A time-limited
	/// mission is the TIME goal, which never clears. Unknown bytes become a normal-block collection
	/// mission.
	/// </summary>
	public static EN_CND dataToMission(byte mission)
	{
		switch ((MissionType)mission)
		{
		case MissionType.CollectingMusicNoteBlock:
			return EN_CND.MINERAL;
		case MissionType.CollectingIronBlock:
			return EN_CND.TITANIUM;
		case MissionType.CollectingCDBlock:
			return EN_CND.NEUTRON;
		case MissionType.CollectingTransparentBlock:
			return EN_CND.URANIUM;
		case MissionType.CollectingNebuliumBlock:
			return EN_CND.NEBULIUM;
		case MissionType.EliminateNormalHarmoro:
			return EN_CND.BACT;
		case MissionType.EliminateBossHarmoro:
			return EN_CND.BOSS;
		case MissionType.MakeCubeBomb:
		case MissionType.MakeVerticalBomb:
		case MissionType.MakeHorizontalBomb:
		case MissionType.MakeNapalm:
		case MissionType.MakeHoming:
			return EN_CND.BOMB;
		case MissionType.SwitchingLightOn:
			return EN_CND.LIGHT;
		case MissionType.EliminateElecmon:
			return EN_CND.ELECMON;
		case MissionType.TimeLimited:
			return EN_CND.TIME;
		case MissionType.CollectingNormalBlock:
		default:
			return EN_CND.DOLS;
		}
	}

	/// <summary>
	/// Maps each listed extension type one-to-one to a supply mode. Anything unlisted falls back to
	/// FILL_TOP, so afterwards it looks the same as ExtensionType.FillTop.
	/// </summary>
	public static EN_SUPPLY dataToSupplyType(ExtensionType type)
	{
		switch (type)
		{
		case ExtensionType.FillTop:
			return EN_SUPPLY.FILL_TOP;
		case ExtensionType.FillFall:
			return EN_SUPPLY.FILL_FALL;
		case ExtensionType.FillBottom:
			return EN_SUPPLY.FILL_BTM;
		case ExtensionType.FillAnywhere:
			return EN_SUPPLY.FILL_ANY;
		case ExtensionType.ItemTop:
			return EN_SUPPLY.ITEM_TOP;
		case ExtensionType.ItemFall:
			return EN_SUPPLY.ITEM_FALL;
		case ExtensionType.ItemBottom:
			return EN_SUPPLY.ITEM_BTM;
		case ExtensionType.ItemAnywhere:
			return EN_SUPPLY.ITEM_ANY;
		case ExtensionType.TimeTop:
			return EN_SUPPLY.TIME_TOP;
		case ExtensionType.TimeFall:
			return EN_SUPPLY.TIME_FALL;
		case ExtensionType.TimeBottom:
			return EN_SUPPLY.TIME_BTM;
		case ExtensionType.TimeAnywhere:
			return EN_SUPPLY.TIME_ANY;
		default:
			return EN_SUPPLY.FILL_TOP;
		}
	}

	/// <summary>
	/// Reads a shape byte from level data. Plain shapes keep their names, combined shapes get ALT_
	/// counterparts, and bomb and cool-time entries become block constants. The cast does no range
	/// check, so any byte with no matching case, out-of-range ones included, gives NA. Passing an
	/// ALT_ result on to CnstToDol yields NONE.
	/// </summary>
	public static EN_CNST FileDataToShape(byte shape)
	{
		switch ((LevelShapeType)shape)
		{
		case LevelShapeType.I2:
			return EN_CNST.I2;
		case LevelShapeType.I3:
			return EN_CNST.I3;
		case LevelShapeType.V3:
			return EN_CNST.V3;
		case LevelShapeType.O4:
			return EN_CNST.O4;
		case LevelShapeType.S4:
			return EN_CNST.S4;
		case LevelShapeType.Z4:
			return EN_CNST.Z4;
		case LevelShapeType.J4:
			return EN_CNST.J4;
		case LevelShapeType.L4:
			return EN_CNST.L4;
		case LevelShapeType.D1:
			return EN_CNST.D1;
		case LevelShapeType.S5:
			return EN_CNST.S5;
		case LevelShapeType.Z5:
			return EN_CNST.Z5;
		case LevelShapeType.J5:
			return EN_CNST.J5;
		case LevelShapeType.L5:
			return EN_CNST.L5;
		case LevelShapeType.U5:
			return EN_CNST.U5;
		case LevelShapeType.O6:
			return EN_CNST.O6;

		// Alt shapes
		case LevelShapeType.SZ4:
			return EN_CNST.ALT_SZ4;
		case LevelShapeType.SZ5:
			return EN_CNST.ALT_SZ5;
		case LevelShapeType.JL4:
			return EN_CNST.ALT_JL4;
		case LevelShapeType.JL5:
			return EN_CNST.ALT_JL5;
		case LevelShapeType.SZI2:
			return EN_CNST.ALT_SZI2;
		case LevelShapeType.JLI2:
			return EN_CNST.ALT_JLI2;
		case LevelShapeType.I23:
			return EN_CNST.ALT_I23;
		case LevelShapeType.VI2:
			return EN_CNST.ALT_VI2;
		case LevelShapeType.VI3:
			return EN_CNST.ALT_VI3;
		case LevelShapeType.VO4:
			return EN_CNST.ALT_VO4;
		case LevelShapeType.OI2:
			return EN_CNST.ALT_OI2;
		case LevelShapeType.OI3:
			return EN_CNST.ALT_OI3;
		case LevelShapeType.ANY4:
			return EN_CNST.ALT_ANY4;

		// Special blocks (bombs, cooldowns)
		case LevelShapeType.CubeBomb:
			return EN_CNST.BOMB_CUBE;
		case LevelShapeType.VerticalBomb:
			return EN_CNST.BOMB_VERT;
		case LevelShapeType.HorizontalBomb:
			return EN_CNST.BOMB_HORZ;
		case LevelShapeType.CubeSuperBomb:
			return EN_CNST.BOMB_SUPER;
		case LevelShapeType.ThreeVerticalBomb:
			return EN_CNST.BOMB_THREEVERT;
		case LevelShapeType.CoolTimeDec01:
			return EN_CNST.COOLDOWN_01;
		case LevelShapeType.CoolTimeDec02:
			return EN_CNST.COOLDOWN_02;
		case LevelShapeType.CoolTimeDec03:
			return EN_CNST.COOLDOWN_03;
		case LevelShapeType.CoolTimeDec04:
			return EN_CNST.COOLDOWN_04;
		case LevelShapeType.CoolTimeDec05:
			return EN_CNST.COOLDOWN_05;
		case LevelShapeType.CoolTimeDec06:
			return EN_CNST.COOLDOWN_06;
		case LevelShapeType.CoolTimeDec07:
			return EN_CNST.COOLDOWN_07;

		default:
			return EN_CNST.NA;
		}
	}

	/// <summary>
	/// Only six tile kinds carry a sub-state. Every other tile, including the conveyor and trigger
	/// tiles that dataToBlk handles, yields NA.
	/// </summary>
	public static EN_SUB dataToSubType(TileType tile)
	{
		switch (tile)
		{
		case TileType.CrystalTile:
			return EN_SUB.CRYSTAL;
		case TileType.BlackHole:
			return EN_SUB.BLACKHOLE;
		case TileType.BreakableJellyTile:
			return EN_SUB.ICE_FIRM;
		case TileType.IceBlock0:
			return EN_SUB.COVER_EXIST;
		case TileType.IceBlock1:
			return EN_SUB.COVER_NONE;
		case TileType.IceBlock2:
			return EN_SUB.COVER_BLIND;
		default:
			return EN_SUB.NA;
		}
	}

	/// <summary>
	/// Translates a level block into a board constant. grade is read only for the three graded
	/// monster kinds (boss, normal and armored normal); every other case ignores it.
	/// </summary>
	public static EN_CNST FileDataToBlock(BlockType block, byte grade)
	{
		switch (block)
		{
		case BlockType.DeleteBlock:
			return EN_CNST.DELETE;
		case BlockType.nOrmalBlock:
			return EN_CNST.SOLO;
		case BlockType.Normal1:
			return EN_CNST.I2;
		case BlockType.Normal2:
			return EN_CNST.J4;
		case BlockType.Normal3:
			return EN_CNST.L4;
		case BlockType.Normal4:
			return EN_CNST.V3;
		case BlockType.Normal5:
			return EN_CNST.Z4;
		case BlockType.Normal6:
			return EN_CNST.S4;
		case BlockType.Normal7:
			return EN_CNST.O6;
		case BlockType.BonusBlock:
			return EN_CNST.BONUS;
		case BlockType.ThunderBlock:
			return EN_CNST.THUNDER;
		case BlockType.JunkBlock:
			return EN_CNST.JUNK;
		case BlockType.IronBlock:
			return EN_CNST.TITANIUM;
		case BlockType.MusicNoteBlock:
			return EN_CNST.MUSICNOTE;
		case BlockType.DryIceBlock:
			return EN_CNST.DRYICE;
		case BlockType.CDBlock:
			return EN_CNST.NEUTRON;
		case BlockType.TransparentBlock:
			return EN_CNST.URANIUM;
		case BlockType.SummonsBlock:
			return EN_CNST.PRODUCING;
		case BlockType.HookBlock:
			return EN_CNST.METEOR;
		case BlockType.JellyBlock:
			return EN_CNST.JELLY;
		case BlockType.ElectricBall:
			return EN_CNST.ELECTRON;
		case BlockType.SuperDynamiteBooster:
			return EN_CNST.NUCLEAR;
		case BlockType.SingleBlock:
			return EN_CNST.SG;
		case BlockType.DoubleBlock:
			return EN_CNST.DB;
		case BlockType.CrackerRed:
			return EN_CNST.CRACKER_RED;
		case BlockType.CrackerBlue:
			return EN_CNST.CRACKER_BLUE;
		case BlockType.CrackerTurn:
			return EN_CNST.CRACKER_TURN;
		case BlockType.CrackerThunder:
			return EN_CNST.CRACKER_THUNDER;
		case BlockType.ElecMonWhite:
			return EN_CNST.ELECMON_W;
		case BlockType.ElecMonBlue:
			return EN_CNST.ELECMON_B;
		case BlockType.ElecMonYellow:
			return EN_CNST.ELECMON_Y;
		case BlockType.ElecMonRed:
			return EN_CNST.ELECMON_R;
		case BlockType.ElecMonGray:
			return EN_CNST.ELECMON_G;
		case BlockType.ElecMonCyan:
			return EN_CNST.ELECMON_C;
		case BlockType.ElecMonVaria:
			return EN_CNST.ELECMON_V;
		case BlockType.CoinBox:
			return EN_CNST.COIN_BOX;
		case BlockType.CharacterBox:
			return EN_CNST.CHARACTER_BOX;
		case BlockType.RotationLeftBlock:
			return EN_CNST.ROTATION_LEFT;
		case BlockType.RotationRightBlock:
			return EN_CNST.ROTATION_RIGHT;
		case BlockType.CubeBomb:
			return EN_CNST.BOMB_CUBE;
		case BlockType.VerticalBomb:
			return EN_CNST.BOMB_VERT;
		case BlockType.HorizontalBomb:
			return EN_CNST.BOMB_HORZ;
		case BlockType.CubeSuperBomb:
			return EN_CNST.BOMB_SUPER;
		case BlockType.ThreeVerticalBomb:
			return EN_CNST.BOMB_THREEVERT;
		case BlockType.bossHarmoro:
			// grade is used as an offset from BOSS1: grade 1 gives BOSS1 and grade 4 gives the
			// value three past BOSS1. With grade 0, grade - 1 is -1 and the result falls one below
			// BOSS1.
			return EN_CNST.BOSS1 + (grade - 1);
		case BlockType.normAlHarmoro:
			// Same offset rule with BAC1 as the base, so grade 2 gives the value one past BAC1.
			return EN_CNST.BAC1 + (grade - 1);
		case BlockType.movingHarmoro:
			return EN_CNST.BAC_MV;
		case BlockType.predatorHarmoro:
			return EN_CNST.BAC_PD;
		case BlockType.normAlHarmoroArmor:
			// Same offset rule again, counted from BAC1_ARM.
			return EN_CNST.BAC1_ARM + (grade - 1);
		case BlockType.movingHarmoroArmor:
			return EN_CNST.BAC_MV_ARM;
		case BlockType.predatorHarmoroArmor:
			return EN_CNST.BAC_PD_ARM;

		// Group blocks
		case BlockType.GroupBlock2:
			return EN_CNST.GROUP2;
		case BlockType.GroupBlock3:
			return EN_CNST.GROUP3;
		case BlockType.GroupBlock4:
			return EN_CNST.GROUP4;
		case BlockType.VerticalGroup2:
			return EN_CNST.VERT_GROUP2;
		case BlockType.VerticalGroup3:
			return EN_CNST.VERT_GROUP3;
		case BlockType.VerticalGroup4:
			return EN_CNST.VERT_GROUP4;
		case BlockType.DeleteGroup2:
			return EN_CNST.DELETE_GROUP2;
		case BlockType.DeleteGroup3:
			return EN_CNST.DELETE_GROUP3;
		case BlockType.DeleteGroup4:
			return EN_CNST.DELETE_GROUP4;

		// Fever blocks
		case BlockType.FeverF:
			return EN_CNST.FEVER_F;
		case BlockType.FeverE:
			return EN_CNST.FEVER_E;
		case BlockType.FeverV:
			return EN_CNST.FEVER_V;
		case BlockType.FeverR:
			return EN_CNST.FEVER_R;

		// EmptyBlock shares the default branch, so an empty cell and any unknown block type both
		// come back as NA.
		case BlockType.EmptyBlock:
		default:
			return EN_CNST.NA;
		}
	}

	/// <summary>
	/// Maps conveyor, stop and trigger tiles to their tile kinds. Every other tile, including those
	/// dataToSubType handles, comes back as NORMAL_LAYER1.
	/// </summary>
	public static EN_TILE dataToBlk(TileType tile)
	{
		switch (tile)
		{
		case TileType.ConveyLeftTile:
			return EN_TILE.CONVEYLEFT;
		case TileType.ConveyUpTile:
			return EN_TILE.CONVEYUP;
		case TileType.ConveyRightTile:
			return EN_TILE.CONVEYRIGHT;
		case TileType.ConveyDownTile:
			return EN_TILE.CONVEYDOWN;
		case TileType.StopTile:
			return EN_TILE.CONVEYSTOP;
		case TileType.TriggerBurst:
			return EN_TILE.TRIGGER_BURST;
		case TileType.TriggerAlways:
			return EN_TILE.TRIGGER_ALWAYS;
		default:
			return EN_TILE.NORMAL_LAYER1;
		}
	}

	/// <summary>
	/// Picks a character by shape family, pairing each smaller shape with a larger one, for example
	/// I2 and I3, or V3 and O4. Any other constant gets a random character, so for those inputs the
	/// result can differ from call to call.
	/// </summary>
	public static Characters cnstToCharacter(EN_CNST cnst)
	{
		switch (cnst)
		{
		case EN_CNST.I2:
		case EN_CNST.I3:
			return Characters.RJ;
		case EN_CNST.J4:
		case EN_CNST.J5:
			return Characters.CH;
		case EN_CNST.L4:
		case EN_CNST.L5:
			return Characters.MA;
		case EN_CNST.V3:
		case EN_CNST.O4:
			return Characters.CK;
		case EN_CNST.O6:
		case EN_CNST.U5:
			return Characters.SK;
		case EN_CNST.S4:
		case EN_CNST.S5:
			return Characters.TT;
		case EN_CNST.Z4:
		case EN_CNST.Z5:
			return Characters.CY;
		default:
			// Integer Random.Range excludes 7, so the cast receives a value from 0 through 6.
			return (Characters)UnityEngine.Random.Range(0, 7);
		}
	}
}
