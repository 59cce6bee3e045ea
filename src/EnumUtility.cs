/*
 * Extension and helper checks on the game's enums: which block kinds are bombs, which share a
 * color group, which are boss or BAC kinds, and which constants are the BAC_MV or BAC_PD family.
 * It also gives the next direction when a conveyor tile is rotated. Each check is a pure switch or
 * range test with no state.
 */
using UnityEngine;

static class EnumUtility
{
    public static bool isBombDol(this EN_DOL dol)
    {
        // Depends on enum order: bombs are the values strictly between NORMAL_MAX and ROW_V.
        return (EN_DOL.NORMAL_MAX < dol && dol < EN_DOL.ROW_V);
    }

    /// <summary>
    /// Matches by group rather than by value: SG with DB, I2 with I3, J4 with J5, L4 with L5, O4
    /// with O6 and U5, S4 with S5, Z4 with Z5, and V3 only with itself. A selected kind outside
    /// these groups matches nothing, not even itself, so NONE compared with NONE gives false.
    /// </summary>
    public static bool isEqualDolColor(this EN_DOL _Dol, EN_DOL _selectDol)
    {
        switch (_selectDol)
        {
            case EN_DOL.SG:
            case EN_DOL.DB:
                if (_Dol == EN_DOL.SG || _Dol == EN_DOL.DB) return true;
                break;
            case EN_DOL.I2:
            case EN_DOL.I3:
                if (_Dol == EN_DOL.I2 || _Dol == EN_DOL.I3) return true;
                break;
            case EN_DOL.J4:
            case EN_DOL.J5:
                if (_Dol == EN_DOL.J4 || _Dol == EN_DOL.J5) return true;
                break;
            case EN_DOL.L4:
            case EN_DOL.L5:
                if (_Dol == EN_DOL.L4 || _Dol == EN_DOL.L5) return true;
                break;
            case EN_DOL.O4:
            case EN_DOL.O6:
            case EN_DOL.U5:
                if (_Dol == EN_DOL.O4 || _Dol == EN_DOL.O6 || _Dol == EN_DOL.U5) return true;
                break;
            case EN_DOL.S4:
            case EN_DOL.S5:
                if (_Dol == EN_DOL.S4 || _Dol == EN_DOL.S5) return true;
                break;
            case EN_DOL.V3:
                if (_Dol == EN_DOL.V3) return true;
                break;
            case EN_DOL.Z4:
            case EN_DOL.Z5:
                if (_Dol == EN_DOL.Z4 || _Dol == EN_DOL.Z5) return true;
                break;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Gives the direction after one turn. With isRightWay true, down becomes right, right becomes
    /// up, up becomes left and left becomes down; false turns the other way. Any tile that is not a
    /// conveyor yields EmptyTile.
    /// </summary>
    public static TileType rotateConveyTile(EN_TILE tile, bool isRightWay)
    {
        TileType cnvyDir = TileType.EmptyTile;

        if (tile == EN_TILE.CONVEYDOWN)
        {
            cnvyDir = isRightWay ? TileType.ConveyRightTile : TileType.ConveyLeftTile;
        }
        else if (tile == EN_TILE.CONVEYLEFT)
        {
            cnvyDir = isRightWay ? TileType.ConveyDownTile : TileType.ConveyUpTile;
        }
        else if (tile == EN_TILE.CONVEYRIGHT)
        {
            cnvyDir = isRightWay ? TileType.ConveyUpTile : TileType.ConveyDownTile;
        }
        else if (tile == EN_TILE.CONVEYUP)
        {
            cnvyDir = isRightWay ? TileType.ConveyLeftTile : TileType.ConveyRightTile;
        }

        return cnvyDir;
    }

    /// <summary>
    /// True only for the six boss kinds and the BAC kinds, BAC_MV and BAC_PD included.
    /// </summary>
    public static bool IsDrawTarget(EN_DOL dolKind)
    {
        switch (dolKind)
        {
            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:
            case EN_DOL.BAC1:
            case EN_DOL.BAC2:
            case EN_DOL.BAC3:
            case EN_DOL.BAC4:
            case EN_DOL.BAC5:
            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_PD:
                return true;
            default:
                return false;
        }
    }

    public static bool IsMovingObject(EN_CNST cnst)
    {
        switch (cnst)
        {
            case EN_CNST.BAC_MV:
            case EN_CNST.BAC_MV_ARM:
                return true;
            default:
                return false;
        }
    }
    public static bool IsEatingObject(EN_CNST cnst)
    {
        switch (cnst)
        {
            case EN_CNST.BAC_PD:
            case EN_CNST.BAC_PD_ARM:
                return true;
            default:
                return false;
        }
    }
}
