/*
 * Saves a cell's block fields without its position or tile. CellInfo's constructor restores a cell
 * from one.
 */
using UnityEngine;

public class SnapshotInfo
{
    public int dolID;
    public Block block;
    public EN_DOL dolKind;
    /// <summary>
    /// A plain field, so snapshots never change CellInfo's falling count.
    /// </summary>
    public EN_DSTAT dolStat;
    public bool stuck;
    public bool drawAble;

    /// <summary>
    /// The coordinates are accepted but not stored.
    /// </summary>
    public SnapshotInfo(int xIdx, int yIdx)
    {
        dolID = 0;
        block = null;
        dolKind = EN_DOL.NONE;
        dolStat = EN_DSTAT.NONE;
        stuck = false;
        drawAble = true;
    }

    public SnapshotInfo(CellInfo cell)
    {
        dolID = cell.dolID;
        block = cell.block;
        dolKind = cell.dolKind;
        dolStat = cell.dolStat;
        stuck = cell.stuck;
        drawAble = cell.drawAble;
    }

    public SnapshotInfo(SnapshotInfo cell)
    {
        dolID = cell.dolID;
        block = cell.block;
        dolKind = cell.dolKind;
        dolStat = cell.dolStat;
        stuck = cell.stuck;
        drawAble = cell.drawAble;
    }
}
