/*
 * Holds one board cell's block, block status, tile, tile kind, layer and sub type. Level loading
 * calls setTile, which sets these fields directly or through SetSpecialTile and, for trigger
 * tiles, also registers a GenInfo with GameManager. Blocks are placed with setBlock and cleared
 * with makeEmptyBlock, or together with the tile by makeEmptyTile. Every write to dolStat passes
 * through its setter, which keeps one count of falling cells, shared by all instances and read by
 * anyBlockFalling.
 */
using UnityEngine;

public class CellInfo
{
    public int dolID;
    public Block block;
    public EN_DOL dolKind;
    private EN_DSTAT _dolStat;
    public EN_DSTAT dolStat
    {
        get { return _dolStat; }
        // Counts transitions only: entering FALL adds one, leaving it subtracts one, and writing
        // the same value again changes nothing. So NORMAL, FALL, FALL, NORMAL returns the count to
        // where it started.
        set
        {
            if (_dolStat != value)
            {
                if (value == EN_DSTAT.FALL)
                {
                    fallingCount++;
                }
                else if (_dolStat == EN_DSTAT.FALL)
                {
                    fallingCount--;
                }
            }
            _dolStat = value;
        }
    }
    public bool stuck;

    public Tile tile;
    public EN_TILE tileKind;

    public bool isCircuit;
    public int layer;

    public EN_SUB subType;
    public bool drawAble;

    public int x;
    public int y;

    static int fallingCount = 0;

    /// <summary>
    /// Resets the shared count to zero. Cells discarded while in FALL never decrement it, so
    /// without this reset their count carries over.
    /// </summary>
    public static void initializeCellInfo()
    {
        fallingCount = 0;
    }

    public CellInfo(int xIdx, int yIdx)
    {
        dolID = 0;
        block = null;
        dolKind = EN_DOL.NONE;
        dolStat = EN_DSTAT.NA;
        stuck = false;
        drawAble = true;

        tile = null;
        tileKind = EN_TILE.NA;

        x = xIdx;
        y = yIdx;

        layer = 1;
    }
    /// <summary>
    /// Copies only the block fields; position, tile and layer stay at their defaults. The status
    /// goes through the setter, so copying a FALL cell adds one to the shared count, and the
    /// snapshot constructor below does the same.
    /// </summary>
    public CellInfo(CellInfo cell)
    {
        dolID = cell.dolID;
        block = cell.block;
        dolKind = cell.dolKind;
        dolStat = cell.dolStat;
        stuck = cell.stuck;
        drawAble = cell.drawAble;
    }

    public CellInfo(SnapshotInfo cell)
    {
        dolID = cell.dolID;
        block = cell.block;
        dolKind = cell.dolKind;
        dolStat = cell.dolStat;
        stuck = cell.stuck;
        drawAble = cell.drawAble;
    }

    public static bool anyBlockFalling()
    {
        return (fallingCount > 0);
    }

    /// <summary>
    /// A present block is burst through GameManager at this cell's x and y before its fields are
    /// reset, and then the tile object is destroyed. The status ends as NA, overriding the NONE
    /// that makeEmptyBlock sets.
    /// </summary>
    public void makeEmptyTile()
    {
        GameManager gm = GameManager.instance;

        if (block != null)
        {
            gm.BurstGem(x, y, EN_BSTSQ.NONE);

            makeEmptyBlock();
        }

        if (tile != null)
        {
            Object.Destroy(tile.gameObject);
            tile = null;
        }

        tileKind = EN_TILE.NA;
        dolStat = EN_DSTAT.NA;
        layer = 0;
    }
    /// <summary>
    /// Clears the block fields only; the tile and the block's own object are left alone.
    /// </summary>
    public void makeEmptyBlock()
    {
        block = null;
        dolID = 0;
        dolKind = EN_DOL.NONE;
        dolStat = EN_DSTAT.NONE;
        stuck = false;
    }
    /// <summary>
    /// Does nothing when there is no block. Otherwise it records the kind here and passes the kind,
    /// grade and sound flag on to the block.
    /// </summary>
    public void setBlockType(EN_DOL dol, int grade = 0, bool b_GenSound = true)
    {
        if (block == null)
            return;

        dolKind = dol;

        block.setBlockType(dol, grade, b_GenSound);
    }
    /// <summary>
    /// Sets layer -1 and sub type PASSING_DOWN; the sprite changes only if a tile object exists.
    /// </summary>
    public void makePassingTile()
    {
        layer = -1;
        tileKind = EN_TILE.NA;
        dolStat = EN_DSTAT.NA;
        subType = EN_SUB.PASSING_DOWN;

        if (tile != null)
        {
            tile.setSprite(TileType.PassingDown);
        }
    }
    /// <summary>
    /// The crystal, trigger, conveyor, stop and black hole cases call setSprite without a null
    /// check, so tile must already be set for them. The layer and jelly cases do not use it, and
    /// ice or unlisted types change nothing.
    /// </summary>
    public void SetSpecialTile(TileType type)
    {
        Board board = GameManager.instance.board;

        switch (type)
        {
            case TileType.Layer2Tile:
            case TileType.Layer3Tile:
                if (type == TileType.Layer2Tile)
                {
                    tileKind = EN_TILE.NORMAL_LAYER2;
                    layer = 2;
                }
                else
                {
                    tileKind = EN_TILE.NORMAL_LAYER3;
                    layer = 3;
                }
                break;
            case TileType.CrystalTile:
                subType = EnumConverter.dataToSubType(type);
                drawAble = false;
                tile.setSprite(type);
                break;
            case TileType.BreakableJellyTile:
                subType = EnumConverter.dataToSubType(type);
                break;
            case TileType.TriggerBurst:
            case TileType.TriggerAlways:
                subType = EN_SUB.TRIGGER;
                tileKind = EnumConverter.dataToBlk(type);
                tile.setSprite(type);
                break;
            case TileType.ConveyUpTile:
            case TileType.ConveyDownTile:
            case TileType.ConveyLeftTile:
            case TileType.ConveyRightTile:
                // Only the first conveyor or stop tile turns conveyor handling on and resets its
                // index to 0.
                if (board.flagConvey == false)
                {
                    board.flagConvey = true;
                    board.conveyIdx = 0;
                }

                tile.setSprite(type);

                board.SetConveyerPosition(board.cells, x, y, type);

                break;
            case TileType.StopTile:
                if (board.flagConvey == false)
                {
                    board.flagConvey = true;
                    board.conveyIdx = 0;
                }

                tile.setSprite(type);

                subType = EN_SUB.CNVY_STOP;
                tileKind = EN_TILE.CONVEYSTOP;
                break;
            case TileType.BlackHole:
                subType = EnumConverter.dataToSubType(type);
                tile.setSprite(type);
                break;
            case TileType.IceBlock0:
            case TileType.IceBlock1:
            case TileType.IceBlock2:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// fileY is the row read from lvlData, while y is the cell's own row and the key for trigger
    /// registration, so the two can differ. Gas tiles and unlisted types change nothing.
    /// </summary>
    public void setTile(TileType tile, Level lvlData, int fileY)
    {
        switch (tile)
        {
            case TileType.EmptyTile:
                makeEmptyTile();
                break;
            case TileType.PassingDown:
                makePassingTile();
                break;
            case TileType.Layer2Tile:
            case TileType.Layer3Tile:
            case TileType.CrystalTile:
            case TileType.BreakableJellyTile:
            case TileType.BlackHole:
                SetSpecialTile(tile);
                break;
            case TileType.GasTile:
                break;
            case TileType.ConveyUpTile:
            case TileType.ConveyDownTile:
            case TileType.ConveyLeftTile:
            case TileType.ConveyRightTile:
            case TileType.StopTile:
                SetSpecialTile(tile);
                break;
            // Builds a GenInfo from the block type, option, capsule and grade stored at x and
            // fileY, and registers it under the cell's x and y. The always-trigger case below does
            // the same in its own table.
            case TileType.TriggerBurst:
                {
                    BlockType blk = (BlockType)lvlData.blockType(x, fileY);
                    BlockOpt opt = (BlockOpt)lvlData.blockOption(x, fileY);
                    BlockCap cap = (BlockCap)lvlData.blockCapsule(x, fileY);
                    byte grade = lvlData.blockGrade(x, fileY);

                    GenInfo data = new GenInfo(EnumConverter.FileDataToBlock(blk, grade), grade, opt, cap);

                    var mgr = GameManager.instance;
                    mgr.mTriggerBursts.Add(new Vector2(x, y), data);

                    SetSpecialTile(TileType.TriggerBurst);
                }
                break;
            case TileType.TriggerAlways:
                {
                    BlockType blk = (BlockType)lvlData.blockType(x, fileY);
                    BlockOpt opt = (BlockOpt)lvlData.blockOption(x, fileY);
                    BlockCap cap = (BlockCap)lvlData.blockCapsule(x, fileY);
                    byte grade = lvlData.blockGrade(x, fileY);

                    var data = new GenInfo(EnumConverter.FileDataToBlock(blk, grade), grade, opt, cap);

                    var mgr = GameManager.instance;
                    mgr.mTriggerAlways.Add(new Vector2(x, y), data);

                    SetSpecialTile(TileType.TriggerAlways);
                }
                break;
        }
    }


    /// <summary>
    /// The status is FIRM when firm is set and NORMAL otherwise. stuck is true only when firm and
    /// stuckType are both true, so firm false with stuckType true gives false. A firm block is also
    /// told so through SetFirm.
    /// </summary>
    public void setBlock(Block block, int id = 0, EN_DOL dolKind = EN_DOL.NONE,
                            bool firm = false, bool stuckType = false)
    {
        if (block == null)
        {
            makeEmptyBlock();
        }
        else
        {
            this.block = block;
            this.dolID = id;
            this.dolKind = dolKind;
            this.dolStat = (firm == false) ? EN_DSTAT.NORMAL : EN_DSTAT.FIRM;
            this.stuck = firm && stuckType;
            if (firm)
            {
                block.SetFirm(FirmType.firm);
            }
        }
    }
}
