/*
 * Describes a block to generate: its constant kind, grade, option flags and capsule, plus id,
 * counter and once fields that start at zero and false. CellInfo.setTile builds one for each
 * trigger tile. The static helpers decode the option bitmask and turn a capsule into a level.
 */
using UnityEngine;

public class GenInfo
{
    public EN_CNST cnst;
    public EN_DOL dol;
    public int grd;

    public BlockOpt opt;
    public BlockCap cap;

    public int id;

    public int genCounter;
    public bool genOnce;

    public GenInfo(EN_CNST cnstKind, int grade, BlockOpt option, BlockCap capsule)
    {
        cnst = cnstKind;
        dol = EN_DOL.NONE;
        grd = grade;

        opt = option;
        cap = capsule;

        id = 0;

        genCounter = 0;
        genOnce = false;
    }

    /// <summary>
    /// Each option test checks a single bit, so several can be true for the same value.
    /// </summary>
    public static bool OptRandPosition(BlockOpt opt) { return ((opt & BlockOpt.RandomPosition) != 0); }
    public static bool OptGenToggle(BlockOpt opt) { return ((opt & BlockOpt.GenToggle) != 0); }
    public static bool OptRandNone(BlockOpt opt) { return ((opt & BlockOpt.RandomNone) != 0); }
    public static bool OptRandNormal(BlockOpt opt) { return ((opt & BlockOpt.RandomNormal) != 0); }

    /// <summary>
    /// IceCap1 to IceCap5 give 1 to 5, and any other capsule, chains included, gives 0. CapChain
    /// does the same for Chain1 to Chain5.
    /// </summary>
    public static int CapIce(BlockCap cap)
    {
        switch (cap)
        {
            case BlockCap.IceCap1: return 1;
            case BlockCap.IceCap2: return 2;
            case BlockCap.IceCap3: return 3;
            case BlockCap.IceCap4: return 4;
            case BlockCap.IceCap5: return 5;
            default: return 0;
        }
    }

    public static int CapChain(BlockCap cap)
    {
        switch (cap)
        {
            case BlockCap.Chain1: return 1;
            case BlockCap.Chain2: return 2;
            case BlockCap.Chain3: return 3;
            case BlockCap.Chain4: return 4;
            case BlockCap.Chain5: return 5;
            default: return 0;
        }
    }
}
