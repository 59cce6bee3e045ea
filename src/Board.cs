/*
 * Builds and maintains the play grid: a fixed IngameDefines.xSize by ySize array of CellInfo
 * indexed [x, y], with y growing upward. The level's smaller map occupies columns 0 to width - 1
 * and rows from mapYUnderIdx upward. initializeBoard queues setup as SerialJobManager jobs in a
 * fixed order: tiles, tile types, conveyor loop detection, blocks, borders, then isInitialized.
 * The order matters because each step reads what earlier ones wrote. Spawning goes through
 * GameManager.currentSupply, a shared per-row buffer that setupBlocks and MakeCurrentSupplyLine
 * fill, the Find*Position helpers consult and the Gen* methods drain; grid indices become local
 * positions through idxToPosition, using the baseX and baseY that initializeBoard sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Board
{
	/// <summary>
	/// Indexed [x, y]. initializeBoard allocates every slot, including those outside the level's
	/// map; such cells keep a null tile, which is how isEmptyCell tells them apart.
	/// </summary>
	public CellInfo[,] cells;

	public int xMax;

	public int yMax;

	public int yStMax;

	public int yStSize;

	/// <summary>
	/// Grid row holding the level's bottom map row, set from the map height by
	/// SetCasuaFieldlMatrix. Map rows occupy mapYUnderIdx to mapYUnderIdx + mapHeight - 1.
	/// </summary>
	public int mapYUnderIdx;

	public int mapWidth;

	public int mapHeight;

	/// <summary>
	/// One SnapshotInfo per cell, indexed like cells. MakeSnapshot saves a cell's block fields here
	/// and RecoverSnapshot writes them back, possibly into a different cell.
	/// </summary>
	public SnapshotInfo[,] snapshots;

	public bool flagHarmoroDead;

	public bool flagConvey;

	/// <summary>
	/// MovingRoutine runs a conveyor step only when its run count conveyIdx reaches this value,
	/// then resets the count; with 2, every second run moves blocks.
	/// </summary>
	public int conveyRate = 2;

	public int conveyIdx;

	/// <summary>
	/// Set by setupBlocks on the first block whose kind counts as a moving object; movingIdx is
	/// reset with it.
	/// </summary>
	public bool flagMoving;

	public int movingRate = 3;

	public int movingIdx;

	/// <summary>
	/// Set by setupBlocks on the first block whose kind counts as an eating object; eatingIdx is
	/// reset with it.
	/// </summary>
	public bool flagEating;

	public int eatingRate = 5;

	public int eatingIdx;

	private int preI2pivot;

	private ArrayList mMovingLocked = new ArrayList();

	/// <summary>
	/// Conveyor moves for one step: the key is the target grid index (a boxed Vector2) and the
	/// value is the Block to move. CheckMovingConvey rebuilds it each step.
	/// </summary>
	private Hashtable mMovingHash = new Hashtable();

	/// <summary>
	/// validLeft..validRight bound the random start column of the Find*Position searches;
	/// validBtm..validTop are the rows the neutron-clearing loops visit and bound other random
	/// picks.
	/// </summary>
	public int validBtm;

	public int validTop = 11;

	public int validLeft;

	public int validRight = 7;

	public float blockDropTime = 0.3f;

	/// <summary>
	/// Overwritten in initializeBoard with xMax * ySize.
	/// </summary>
	public int gSize = 150;

	/// <summary>
	/// Offset from a cell's centre to where border sprites are placed, in the same local units as
	/// idxToPosition.
	/// </summary>
	private float distance = 33f;

	/// <summary>
	/// Shared by every entry with the gen-toggle option. Each spawn attempt that reaches the toggle
	/// check flips it, and only attempts that find it true spawn, so toggled spawns alternate.
	/// </summary>
	public bool flagGenToggle = true;

	/// <summary>
	/// Next id handed to generated blocks and supply entries, incremented on each use. These ids
	/// are positive, while MakeSingleDolFirm hands out negative ones from tempDolId.
	/// </summary>
	public int statGenID = 50;

	/// <summary>
	/// Decremented on each MakeSingleDolFirm call, so its ids (-1, -2, ...) never match the
	/// positive ids from statGenID.
	/// </summary>
	public int tempDolId = -1;

	private Level levelData;

	public bool hasMovingObj;

	public Transform borderRoot;

	public Transform gameRoot;

	/// <summary>
	/// False during setup. GenCompoundBlock passes it as the block's generation sound flag, so
	/// blocks placed by setupBlocks get false. The last queued setup job sets it true.
	/// </summary>
	private bool isInitialized;

	private GameObject obj;

	/// <summary>
	/// Visited marks for CheckCircuit, shared by all boards. The first setup job clears it before
	/// the loop-detection job runs.
	/// </summary>
	public static bool[,] conveyerTempMap = new bool[IngameDefines.xSize, IngameDefines.ySize];

	public Board()
	{
	}

	/// <summary>
	/// Stores the level, allocates the full grid and computes layout offsets synchronously, then
	/// queues the rest of setup as jobs and returns true at once. The board is not ready until the
	/// final job sets isInitialized. The scene must contain GameRoot with a Borders child.
	/// </summary>
	public bool initializeBoard(Level _levelData)
	{
		this.levelData = _levelData;
		this.gameRoot = GameObject.Find("GameRoot").transform;
		this.borderRoot = this.gameRoot.Find("Borders");
		this.cells = new CellInfo[IngameDefines.xSize, IngameDefines.ySize];
		this.snapshots = new SnapshotInfo[IngameDefines.xSize, IngameDefines.ySize];
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				this.cells[j, i] = new CellInfo(j, i);
				this.snapshots[j, i] = new SnapshotInfo(j, i);
			}
		}
		CellInfo.initializeCellInfo();
		this.xMax = IngameDefines.xSize - 1;
		this.yMax = IngameDefines.ySize - 1;
		this.yStSize = IngameDefines.ySize;
		this.yStMax = this.yMax;
		this.gSize = this.xMax * IngameDefines.ySize;
		this.mapWidth = this.levelData.width;
		this.mapHeight = this.levelData.height;
		// Must run before the jobs below are queued, since the tile loop bound mapYMax and baseY
		// both use mapYUnderIdx. Example: a map 7 rows high gets mapYUnderIdx 2, so its rows fill
		// grid rows 2 to 8 and mapYMax is 9.
		this.SetCasuaFieldlMatrix(this.levelData.height);
		int mapYMax = this.mapYUnderIdx + this.levelData.height;
		int emptyColumns = IngameDefines.xSize - this.mapWidth;
		// Centres the map horizontally: each unused column shifts the origin half a gap right.
		// With two unused columns, baseX moves one full gap from pivotX.
		IngameDefines.baseX = IngameDefines.pivotX + IngameDefines.gap * 0.5f * (float)emptyColumns;
		// Normal and time-limit stages keep the origin at pivotY, so grid row 0 sits there. Other
		// stage types move the origin down by mapYUnderIdx gaps, which places the map's bottom
		// row, grid row mapYUnderIdx, at pivotY.
		if (UIManager.instance.stageType == "normal" || UIManager.instance.stageType == "TIMELIMIT")
		{
			IngameDefines.baseY = IngameDefines.pivotY;
		}
		else
		{
			IngameDefines.baseY = IngameDefines.pivotY - IngameDefines.gap * (float)this.mapYUnderIdx;
		}
		SerialJobManager.AddJob(delegate()
		{
			Transform tileRoot = this.gameRoot.Find("Tiles");
			GameObject tilePrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Tile", true);
			// Only cells inside the map rectangle get a Tile object. Every other cell keeps a null
			// tile and is treated as empty by isEmptyCell and the border passes.
			for (int k = this.mapYUnderIdx; k < mapYMax; k++)
			{
				for (int l = 0; l < this.levelData.width; l++)
				{
					GameObject tileObject = Object.Instantiate<GameObject>(tilePrefab, tileRoot);
					Tile component = tileObject.GetComponent<Tile>();
					component.name = string.Format("({0},{1})", l, k);
					component.transform.localPosition = Board.idxToPosition(l, k);
					this.cells[l, k].tile = component;
					if (this.cells[l, k].tile != null)
					{
						this.cells[l, k].tileKind = EN_TILE.NORMAL_LAYER1;
						this.cells[l, k].dolStat = EN_DSTAT.NONE;
					}
				}
			}
			// Clears the conveyor loop marks across the whole grid so the detection job starts
			// from a blank state.
			for (int m = 0; m < IngameDefines.ySize; m++)
			{
				for (int n = 0; n < IngameDefines.xSize; n++)
				{
					Board.conveyerTempMap[n, m] = false;
					this.cells[n, m].isCircuit = false;
				}
			}
		});
		// setupTiles replaces the placeholder NORMAL_LAYER1 kind with each cell's real tile type
		// from the level.
		SerialJobManager.AddJob(() => this.setupTiles());
		SerialJobManager.AddJob(delegate()
		{
			for (int l = 0; l < IngameDefines.ySize; l++)
			{
				for (int m = 0; m < IngameDefines.xSize; m++)
				{
					// Tile kinds 5 to 8 are the range CheckMovingConvey also treats as conveyors.
					// Each such cell starts a walk that marks isCircuit on cells in a closed
					// conveyor loop; cells already resolved return their stored result at once.
					if ((int)this.cells[m, l].tileKind >= 5 && (int)this.cells[m, l].tileKind <= 8)
					{
						int depth = 0;
						this.CheckCircuit(m, l, m, l, m, l, this.cells[m, l].tileKind, ref depth);
					}
				}
			}
		});
		// Blocks are placed after tiles so setupBlocks can skip TRIGGER_BURST cells and the
		// Find*Position searches can read tile kinds through AbleToGen.
		SerialJobManager.AddJob(() => this.setupBlocks());
		SerialJobManager.AddJob(delegate()
		{
			this.setupBorderSprite();
		});
		SerialJobManager.AddJob(delegate()
		{
			this.isInitialized = true;
		});
		return true;
	}

	/// <summary>
	/// Reports the first and last tiled columns of row y, both -1 when the row has no tiles. Empty
	/// columns between them do not split the range.
	/// </summary>
	public void checkStartEndX(int y, out int startX, out int endX)
	{
		startX = -1;
		endX = -1;
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			if (!this.isEmptyCell(i, y))
			{
				if (startX == -1)
				{
					startX = i;
				}
				if (endX == -1)
				{
					endX = i;
				}
				endX = i;
			}
		}
	}

	/// <summary>
	/// Level files store rows top first, so grid row mapYUnderIdx + i reads file row mapHeight - i
	/// - 1. Example: with a 3-row map, i = 0 reads file row 2, the file's last row. Yields once per
	/// row so the work is spread out.
	/// </summary>
	private IEnumerator setupTiles()
	{
		for (int i = 0; i < this.mapHeight; i++)
		{
			for (int j = 0; j < this.mapWidth; j++)
			{
				int cellFileY = this.mapHeight - i - 1;
				TileType value = (TileType)this.levelData.tileValue(j, cellFileY);
				int cellX = j;
				int cellY = this.mapYUnderIdx + i;
				this.cells[cellX, cellY].setTile(value, this.levelData, cellFileY);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Destroys only the block objects under GameRoot/Blocks; cell data, tiles and borders are left
	/// as they are.
	/// </summary>
	public void destroyBoard()
	{
		Transform transform = this.gameRoot.Find("Blocks");
		NGUITools.DestroyChildren(transform);
	}

	/// <summary>
	/// Places the level's initial blocks row by row, bottom grid row first, yielding after each
	/// row. Each row runs three passes over GameManager.currentSupply. First, fixed-position blocks
	/// are created directly and random-position entries are parked in their column's slot. Second,
	/// parked non-delete entries go to random free columns of the same row. Third, parked delete
	/// entries burst random cells of that row.
	/// </summary>
	private IEnumerator setupBlocks()
	{
		GameManager gm = GameManager.instance;
		GenInfo[] currentSupply = GameManager.currentSupply;
		// When the player's current stage was cleared before, coin boxes below are replaced by
		// grade-1 junk.
		bool everCleared = UIManager.instance.Check_StageClear(GlobalDataManager.UserData.userCurStage);
		for (int fileY = 0; fileY < this.mapHeight; fileY++)
		{
			int cellFileY = this.mapHeight - fileY - 1;
			int cellY = this.mapYUnderIdx + fileY;
			for (int fileX = 0; fileX < this.mapWidth; fileX++)
			{
				// The slot is cleared before its column is read, so an entry parked by the
				// previous row does not carry into this one; only columns below mapWidth are
				// cleared.
				currentSupply[fileX] = null;
				EN_CNST cnst = EnumConverter.FileDataToBlock((BlockType)this.levelData.blockType(fileX, cellFileY), this.levelData.blockGrade(fileX, cellFileY));
				if (cnst != EN_CNST.NA)
				{
					// Only the first moving or eating block sets its flag. A kind that counts as
					// moving is not also tested as eating.
					if (!this.flagMoving && EnumUtility.IsMovingObject(cnst))
					{
						this.flagMoving = true;
						this.movingIdx = 0;
					}
					else if (!this.flagEating && EnumUtility.IsEatingObject(cnst))
					{
						this.flagEating = true;
						this.eatingIdx = 0;
					}
					// Cells on TRIGGER_BURST tiles never get an initial block.
					if (this.cells[fileX, cellY].tileKind != EN_TILE.TRIGGER_BURST)
					{
						BlockOpt opt = (BlockOpt)this.levelData.blockOption(fileX, cellFileY);
						BlockCap cap = (BlockCap)this.levelData.blockCapsule(fileX, cellFileY);
						byte grd = this.levelData.blockGrade(fileX, cellFileY);
						if (everCleared && cnst == EN_CNST.COIN_BOX)
						{
							cnst = EN_CNST.JUNK;
							grd = 1;
						}
						GenInfo genInfo = new GenInfo(cnst, grd, opt, cap);
						// With postRandPos true, GenCompoundBlock parks a random-position entry in
						// currentSupply[fileX] instead of placing it, and the passes below pick it
						// up.
						if (GenInfo.OptRandPosition(opt))
						{
							this.GenCompoundBlock(fileX, cellY, genInfo, true, true);
						}
						else
						{
							// Group kinds are turned into the single-block kind sharing the
							// group's EN_DOL through the CnstToDol/DolToCnst round trip, then one
							// cell per member is created. Horizontal groups extend right from
							// fileX and vertical ones upward from cellY. Each member cell gets its
							// own id from statGenID. Delete kinds and NA create nothing here.
							switch (genInfo.cnst)
							{
							case EN_CNST.GROUP2:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 1, cellY, genInfo, true, false);
								break;
							case EN_CNST.GROUP3:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 1, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 2, cellY, genInfo, true, false);
								break;
							case EN_CNST.GROUP4:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 1, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 2, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX + 3, cellY, genInfo, true, false);
								break;
							case EN_CNST.VERT_GROUP2:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 1, genInfo, true, false);
								break;
							case EN_CNST.VERT_GROUP3:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 1, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 2, genInfo, true, false);
								break;
							case EN_CNST.VERT_GROUP4:
								genInfo.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(cnst));
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 1, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 2, genInfo, true, false);
								this.GenCompoundBlock(fileX, cellY + 3, genInfo, true, false);
								break;
							case EN_CNST.DELETE_GROUP2:
							case EN_CNST.DELETE_GROUP3:
							case EN_CNST.DELETE_GROUP4:
							case EN_CNST.NA:
							case EN_CNST.DELETE:
								break;
							default:
								this.GenCompoundBlock(fileX, cellY, genInfo, true, false);
								break;
							}
						}
					}
				}
			}
			// Second pass: parked entries go to random free columns of this row. The search
			// helpers skip columns whose slot is still occupied, so any parked entry, this one
			// included, keeps its own column from being chosen. An entry that finds no room stays
			// in its slot.
			for (int jx = 0; jx < this.mapWidth; jx++)
			{
				if (currentSupply[jx] != null)
				{
					GenInfo gi = currentSupply[jx];
					int emptyX2 = -1;
					switch (gi.cnst)
					{
					case EN_CNST.GROUP2:
						emptyX2 = this.FindGroupEmptyPosition(cellY, 2);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 1, cellY, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.GROUP3:
						emptyX2 = this.FindGroupEmptyPosition(cellY, 3);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 1, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 2, cellY, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.GROUP4:
						emptyX2 = this.FindGroupEmptyPosition(cellY, 4);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 1, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2 + 3, cellY, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.VERT_GROUP2:
						emptyX2 = this.FindEmptyPosition(cellY);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 1, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.VERT_GROUP3:
						emptyX2 = this.FindEmptyPosition(cellY);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 1, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 2, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.VERT_GROUP4:
						emptyX2 = this.FindEmptyPosition(cellY);
						if (emptyX2 != -1)
						{
							gi.cnst = EnumConverter.DolToCnst(EnumConverter.CnstToDol(gi.cnst));
							this.GenCompoundBlock(emptyX2, cellY, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 1, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 2, gi, true, false);
							this.GenCompoundBlock(emptyX2, cellY + 3, gi, true, false);
							currentSupply[jx] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP2:
					case EN_CNST.DELETE_GROUP3:
					case EN_CNST.DELETE_GROUP4:
					case EN_CNST.DELETE:
						break;
					default:
						emptyX2 = this.FindEmptyPosition(cellY);
						if (emptyX2 != -1)
						{
							this.GenCompoundBlock(emptyX2, cellY, currentSupply[jx], true, false);
							currentSupply[jx] = null;
						}
						break;
					}
				}
			}
			// Third pass: parked delete entries burst cells of this row through
			// GameManager.BurstGem. Groups burst a run of consecutive non-NA cells found by
			// FindDeleteGroupPosition.
			for (int j = 0; j < this.mapWidth; j++)
			{
				if (currentSupply[j] != null)
				{
					int deleteX = -1;
					switch (currentSupply[j].cnst)
					{
					case EN_CNST.DELETE:
						deleteX = this.FindDeletePosition(cellY);
						if (deleteX != -1)
						{
							gm.BurstGem(deleteX, cellY, EN_BSTSQ.NONE);
							currentSupply[j] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP2:
						deleteX = this.FindDeleteGroupPosition(cellY, 2);
						if (deleteX != -1)
						{
							gm.BurstGem(deleteX, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 1, cellY, EN_BSTSQ.NONE);
							currentSupply[j] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP3:
						deleteX = this.FindDeleteGroupPosition(cellY, 3);
						if (deleteX != -1)
						{
							gm.BurstGem(deleteX, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 1, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 2, cellY, EN_BSTSQ.NONE);
							currentSupply[j] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP4:
						deleteX = this.FindDeleteGroupPosition(cellY, 4);
						if (deleteX != -1)
						{
							gm.BurstGem(deleteX, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 1, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 2, cellY, EN_BSTSQ.NONE);
							gm.BurstGem(deleteX + 3, cellY, EN_BSTSQ.NONE);
							currentSupply[j] = null;
						}
						break;
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Fills GameManager.currentSupply for grid row y from row idxSupply of the map supply table,
	/// spawns it, and returns how many columns held an entry; a spawn that GenSupplyBlock refuses
	/// still counts. Returns 0 when no GameManager exists. Four passes run in order: fixed-position
	/// entries, random-position entries placed into free columns, delete entries that blank chosen
	/// columns, then spawning.
	/// </summary>
	public int MakeCurrentSupplyLine(int y, bool firm)
	{
		if (GameManager.instance == null)
		{
			return 0;
		}
		GenInfo[,] mapSupply = GameManager.instance.GetMapSupply();
		GenInfo[] currentSupply = GameManager.currentSupply;
		int idxSupply = GameManager.instance.GetIdxSupply();
		int sizeSupply = GameManager.instance.GetSizeSupply();
		// The buffer is shared with setupBlocks and the Find*Position helpers. It must start empty
		// so those helpers see only this row's picks.
		System.Array.Clear(currentSupply, 0, IngameDefines.xSize);
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			GenInfo genInfo = mapSupply[i, idxSupply];
			if (genInfo != null)
			{
				// An entry with the random-none option is skipped half the time. A random-normal
				// entry becomes NORMAL_RAND half the time.
				if (!GenInfo.OptRandNone(genInfo.opt) || !(UnityEngine.Random.value > 0.5f))
				{
					EN_CNST cnst = genInfo.cnst;
					if (GenInfo.OptRandNormal(genInfo.opt) && UnityEngine.Random.value > 0.5f)
					{
						cnst = EN_CNST.NORMAL_RAND;
					}
					EN_DOL dol = EnumConverter.CnstToDol(cnst);
					// The derived dol and a fresh id are written back onto the table entry itself,
					// so they stay in mapSupply for later reads.
					genInfo.dol = dol;
					genInfo.id = this.statGenID++;
					if (!GenInfo.OptRandPosition(genInfo.opt))
					{
						GenInfo groupInfo = null;
						switch (cnst)
						{
						// A horizontal group becomes one new shared GenInfo in columns i to i +
						// size - 1, with genCounter equal to the size. GenSupplyBlock counts it
						// down per spawned member and resets it after the last one. All members
						// share its id.
						case EN_CNST.GROUP2:
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 2;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							currentSupply[i + 1] = groupInfo;
							break;
						case EN_CNST.GROUP3:
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 3;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							currentSupply[i + 1] = groupInfo;
							currentSupply[i + 2] = groupInfo;
							break;
						case EN_CNST.GROUP4:
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 4;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							currentSupply[i + 1] = groupInfo;
							currentSupply[i + 2] = groupInfo;
							currentSupply[i + 3] = groupInfo;
							break;
						// A vertical group spawns its bottom member now and claims the same column
						// in the following table rows (wrapping at sizeSupply) that are empty or
						// hold a NONE entry. Each claimed row raises genCounter, and later calls
						// spawn the upper members from those rows. Example: idxSupply 4,
						// sizeSupply 5, VERT_GROUP3 checks table rows 0 and 1.
						case EN_CNST.VERT_GROUP2:
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							GenInfo next1 = mapSupply[i, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
							break;
						}
						case EN_CNST.VERT_GROUP3:
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							GenInfo next1 = mapSupply[i, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
							GenInfo next2 = mapSupply[i, (idxSupply + 2) % sizeSupply];
							if (next2 == null || next2.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 2) % sizeSupply] = groupInfo;
							}
							break;
						}
						case EN_CNST.VERT_GROUP4:
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), genInfo.grd, genInfo.opt, genInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[i] = groupInfo;
							GenInfo next1 = mapSupply[i, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
							GenInfo next2 = mapSupply[i, (idxSupply + 2) % sizeSupply];
							if (next2 == null || next2.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 2) % sizeSupply] = groupInfo;
							}
							GenInfo next3 = mapSupply[i, (idxSupply + 3) % sizeSupply];
							if (next3 == null || next3.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[i, (idxSupply + 3) % sizeSupply] = groupInfo;
							}
							break;
						}
						// Delete kinds and NA add nothing in this pass.
						case EN_CNST.DELETE_GROUP2:
						case EN_CNST.DELETE_GROUP3:
						case EN_CNST.DELETE_GROUP4:
						case EN_CNST.NA:
						case EN_CNST.DELETE:
							break;
						default:
							currentSupply[i] = genInfo;
							break;
						}
					}
				}
			}
		}
		// Second pass: random-position entries take random columns of row y whose slot is still
		// empty, so they never replace a fixed-position pick. Group entries build the same shared
		// GenInfo as in the first pass.
		for (int j = 0; j < IngameDefines.xSize; j++)
		{
			GenInfo randInfo = mapSupply[j, idxSupply];
			if (randInfo != null)
			{
				if (GenInfo.OptRandPosition(randInfo.opt))
				{
					GenInfo groupInfo = null;
					int emptyX = -1;
					EN_CNST cnst = randInfo.cnst;
					EN_DOL dol = EnumConverter.CnstToDol(cnst);
					switch (cnst)
					{
					case EN_CNST.GROUP2:
						emptyX = this.FindGroupEmptyPosition(y, 2);
						if (emptyX != -1)
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, randInfo.opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 2;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							currentSupply[emptyX + 1] = groupInfo;
						}
						break;
					case EN_CNST.GROUP3:
						emptyX = this.FindGroupEmptyPosition(y, 3);
						if (emptyX != -1)
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, randInfo.opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 3;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							currentSupply[emptyX + 1] = groupInfo;
							currentSupply[emptyX + 2] = groupInfo;
						}
						break;
					case EN_CNST.GROUP4:
						emptyX = this.FindGroupEmptyPosition(y, 4);
						if (emptyX != -1)
						{
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, randInfo.opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 4;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							currentSupply[emptyX + 1] = groupInfo;
							currentSupply[emptyX + 2] = groupInfo;
							currentSupply[emptyX + 3] = groupInfo;
						}
						break;
					case EN_CNST.VERT_GROUP2:
					{
						emptyX = this.FindEmptyPosition(y);
						if (emptyX != -1)
						{
							// The copy given to this column and to its later table rows drops the
							// lowest option bit of the source entry.
							BlockOpt opt = randInfo.opt & ~(BlockOpt)1;
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							GenInfo next1 = mapSupply[emptyX, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
						}
						break;
					}
					case EN_CNST.VERT_GROUP3:
					{
						emptyX = this.FindEmptyPosition(y);
						if (emptyX != -1)
						{
							BlockOpt opt = randInfo.opt & ~(BlockOpt)1;
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							GenInfo next1 = mapSupply[emptyX, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
							GenInfo next2 = mapSupply[emptyX, (idxSupply + 2) % sizeSupply];
							if (next2 == null || next2.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 2) % sizeSupply] = groupInfo;
							}
						}
						break;
					}
					case EN_CNST.VERT_GROUP4:
					{
						emptyX = this.FindEmptyPosition(y);
						if (emptyX != -1)
						{
							BlockOpt opt = randInfo.opt & ~(BlockOpt)1;
							groupInfo = new GenInfo(EnumConverter.DolToCnst(dol), randInfo.grd, opt, randInfo.cap);
							groupInfo.dol = dol;
							groupInfo.id = this.statGenID++;
							groupInfo.genCounter = 1;
							groupInfo.genOnce = true;
							currentSupply[emptyX] = groupInfo;
							GenInfo next1 = mapSupply[emptyX, (idxSupply + 1) % sizeSupply];
							if (next1 == null || next1.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 1) % sizeSupply] = groupInfo;
							}
							GenInfo next2 = mapSupply[emptyX, (idxSupply + 2) % sizeSupply];
							if (next2 == null || next2.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 2) % sizeSupply] = groupInfo;
							}
							GenInfo next3 = mapSupply[emptyX, (idxSupply + 3) % sizeSupply];
							if (next3 == null || next3.dol == EN_DOL.NONE)
							{
								groupInfo.genCounter++;
								mapSupply[emptyX, (idxSupply + 3) % sizeSupply] = groupInfo;
							}
						}
						break;
					}
					case EN_CNST.DELETE_GROUP2:
					case EN_CNST.DELETE_GROUP3:
					case EN_CNST.DELETE_GROUP4:
					case EN_CNST.NA:
					case EN_CNST.DELETE:
						break;
					default:
						emptyX = this.FindEmptyPosition(y);
						if (emptyX != -1)
						{
							currentSupply[emptyX] = randInfo;
						}
						break;
					}
				}
			}
		}
		// Third pass: random-position delete entries empty the slots of randomly chosen cells,
		// using runs of consecutive non-NA cells for groups, so nothing spawns there this line.
		// Only the chosen slots are cleared; other columns holding the same shared group GenInfo
		// keep it.
		for (int k = 0; k < IngameDefines.xSize; k++)
		{
			GenInfo deleteInfo = mapSupply[k, idxSupply];
			if (deleteInfo != null)
			{
				if (GenInfo.OptRandPosition(deleteInfo.opt))
				{
					int deleteX = -1;
					switch (deleteInfo.cnst)
					{
					case EN_CNST.DELETE_GROUP2:
						deleteX = this.FindDeleteGroupPosition(y, 2);
						if (deleteX != -1)
						{
							currentSupply[deleteX] = null;
							currentSupply[deleteX + 1] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP3:
						deleteX = this.FindDeleteGroupPosition(y, 3);
						if (deleteX != -1)
						{
							currentSupply[deleteX] = null;
							currentSupply[deleteX + 1] = null;
							currentSupply[deleteX + 2] = null;
						}
						break;
					case EN_CNST.DELETE_GROUP4:
						deleteX = this.FindDeleteGroupPosition(y, 4);
						if (deleteX != -1)
						{
							currentSupply[deleteX] = null;
							currentSupply[deleteX + 1] = null;
							currentSupply[deleteX + 2] = null;
							currentSupply[deleteX + 3] = null;
						}
						break;
					case EN_CNST.DELETE:
						deleteX = this.FindDeletePosition(y);
						if (deleteX != -1)
						{
							currentSupply[deleteX] = null;
						}
						break;
					}
				}
			}
		}
		// Spawn pass: every remaining entry is offered to its column. A horizontal group's shared
		// entry is offered once per member column.
		int genCount = 0;
		for (int l = 0; l < IngameDefines.xSize; l++)
		{
			if (currentSupply[l] != null)
			{
				genCount++;
				this.GenSupplyBlock(l, y, currentSupply[l], firm);
			}
		}
		return genCount;
	}

	public bool GenSupplyBlock(Vector2 pos, GenInfo genInfo, bool firm)
	{
		return this.GenSupplyBlock((int)pos.x, (int)pos.y, genInfo, firm);
	}

	/// <summary>
	/// Spawns one block at (x, y) from a supply entry, with the supply animation. Returns false
	/// without side effects when dol is NONE or the cell cannot take a block. A gen-toggle entry
	/// also returns false on every second attempt. The cell gets genInfo.id, so all members of one
	/// shared group entry carry the same id.
	/// </summary>
	public bool GenSupplyBlock(int x, int y, GenInfo genInfo, bool firm)
	{
		EN_DOL dol = genInfo.dol;
		if (dol == EN_DOL.NONE)
		{
			return false;
		}
		if (!this.AbleToGen(x, y))
		{
			return false;
		}
		if (GenInfo.OptGenToggle(genInfo.opt))
		{
			if (this.flagGenToggle)
			{
				this.flagGenToggle = false;
			}
			else
			{
				this.flagGenToggle = true;
				return false;
			}
		}
		BlockCap cap = genInfo.cap;
		int iceLevel = GenInfo.CapIce(cap);
		int chainLevel = GenInfo.CapChain(cap);
		int depth = this.computeDepth(x, y);
		Block block = this.createBlock(dol, iceLevel, chainLevel, depth, (int)genInfo.grd, true);
		block.PlaySupply(Board.idxToPosition(x, y), firm);
		bool deco = dol == EN_DOL.TITANIUM || chainLevel > 0;
		this.cells[x, y].setBlock(block, genInfo.id, dol, firm, deco);
		// A one-shot group entry counts down per member. After the last member it is reset to dol
		// NONE and kind NA, so table rows still holding it add nothing more. Example: genCounter 3
		// spawns three members and resets on the third.
		if (genInfo.genOnce && --genInfo.genCounter <= 0)
		{
			genInfo.genOnce = false;
			genInfo.dol = EN_DOL.NONE;
			genInfo.cnst = EN_CNST.NA;
		}
		return true;
	}

	public EN_DOL GenCompoundBlock(Vector2 pos, GenInfo genInfo, bool firm, bool postRandPos)
	{
		return this.GenCompoundBlock((int)pos.x, (int)pos.y, genInfo, firm, postRandPos);
	}

	/// <summary>
	/// Creates one block at (x, y) from a GenInfo and returns its kind, or NONE when nothing was
	/// created. Checks run in order: random-none drops the entry half the time, and random-normal
	/// swaps the kind to NORMAL_RAND half the time. A random-position entry with postRandPos is
	/// then parked in currentSupply[x], returning NONE although it is not discarded. After that, a
	/// NONE kind, a cell that cannot take a block, or the gen toggle each stop it.
	/// </summary>
	public EN_DOL GenCompoundBlock(int x, int y, GenInfo genInfo, bool firm, bool postRandPos = false)
	{
		EN_CNST cnst = genInfo.cnst;
		BlockOpt opt = genInfo.opt;
		BlockCap cap = genInfo.cap;
		if (GenInfo.OptRandNone(opt) && UnityEngine.Random.value > 0.5f)
		{
			return EN_DOL.NONE;
		}
		if (GenInfo.OptRandNormal(opt) && UnityEngine.Random.value > 0.5f)
		{
			cnst = EN_CNST.NORMAL_RAND;
		}
		if (postRandPos && GenInfo.OptRandPosition(opt))
		{
			GameManager.currentSupply[x] = genInfo;
			return EN_DOL.NONE;
		}
		// A dol already set on the entry takes precedence over the kind, so the random-normal swap
		// above only matters for entries whose dol is NONE.
		EN_DOL en_DOL = (genInfo.dol != EN_DOL.NONE) ? genInfo.dol : EnumConverter.CnstToDol(cnst);
		if (en_DOL == EN_DOL.NONE)
		{
			return EN_DOL.NONE;
		}
		if (!this.AbleToGen(x, y))
		{
			return EN_DOL.NONE;
		}
		if (GenInfo.OptGenToggle(opt))
		{
			if (this.flagGenToggle)
			{
				this.flagGenToggle = false;
			}
			else
			{
				this.flagGenToggle = true;
				return EN_DOL.NONE;
			}
		}
		int iceLevel = GenInfo.CapIce(cap);
		int chainLevel = GenInfo.CapChain(cap);
		int depth = this.computeDepth(x, y);
		Block block = this.createBlock(en_DOL, iceLevel, chainLevel, depth, (int)genInfo.grd, this.isInitialized);
		block.InitPosition(Board.idxToPosition(x, y));
		bool deco = en_DOL == EN_DOL.TITANIUM || chainLevel > 0;
		// Unlike GenSupplyBlock, each created cell gets a fresh statGenID id rather than
		// genInfo.id.
		this.cells[x, y].setBlock(block, this.statGenID++, en_DOL, firm, deco);
		if (genInfo.genOnce && --genInfo.genCounter <= 0)
		{
			genInfo.genOnce = false;
			genInfo.dol = EN_DOL.NONE;
			genInfo.cnst = EN_CNST.NA;
		}
		return en_DOL;
	}

	/// <summary>
	/// Sorting order for a block. Rows nearer the bottom get higher values, stepping by ySize per
	/// row, and each column to the right adds one. Example: one row down adds ySize; one column
	/// right adds 1. Rows do not overlap as long as xSize is at most ySize.
	/// </summary>
	public int computeDepth(int x, int y)
	{
		int blockBaseDepth = IngameDefines.blockBaseDepth;
		return blockBaseDepth + x + (IngameDefines.ySize - y) * IngameDefines.ySize;
	}

	/// <summary>
	/// Instantiates the Block prefab from the ingametk bundle under GameRoot/Blocks and sets its
	/// kind, grade and sorting order. The caller must still position the block and register it with
	/// a cell through setBlock.
	/// </summary>
	public Block createBlock(EN_DOL dol, int iceLevel, int chainLevel, int depth, int grade, bool b_GenSound)
	{
		Transform blockRoot = this.gameRoot.Find("Blocks");
		GameObject blockPrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Block", true);
		GameObject blockObject = Object.Instantiate<GameObject>(blockPrefab, blockRoot);
		Block component = blockObject.GetComponent<Block>();
		component.setBlockType(dol, grade, b_GenSound);
		component.setSortingOrder(depth);
		return component;
	}

	public void GenSimpleBlock(Vector2 pos, EN_CNST cnst, bool firm)
	{
		this.GenSimpleBlock((int)pos.x, (int)pos.y, cnst, firm);
	}

	/// <summary>
	/// Places a plain block with no ice, chain or grade. DELETE instead bursts the cell through
	/// GameManager.BurstGem, without the AbleToGen check that guards every other kind.
	/// </summary>
	public void GenSimpleBlock(int x, int y, EN_CNST cnst, bool firm)
	{
		GameManager instance = GameManager.instance;
		if (cnst == EN_CNST.DELETE)
		{
			instance.BurstGem(x, y, EN_BSTSQ.NONE);
			return;
		}
		if (!this.AbleToGen(x, y))
		{
			return;
		}
		EN_DOL en_DOL = EnumConverter.CnstToDol(cnst);
		if (en_DOL == EN_DOL.NONE)
		{
			return;
		}
		int depth = this.computeDepth(x, y);
		Block block = this.createBlock(en_DOL, 0, 0, depth, 0, true);
		block.InitPosition(Board.idxToPosition(x, y));
		bool deco = en_DOL == EN_DOL.TITANIUM;
		this.cells[x, y].setBlock(block, this.statGenID++, en_DOL, firm, deco);
	}

	/// <summary>
	/// Coroutine that flies a block image from a fixed spot under UI Root/EffectPresets toward cell
	/// (_x, _y) over _duration seconds. It then hides _obj, destroys the image and asks GameManager
	/// to generate at that cell. Nothing happens for NONE. For NUCLEAR, GameManager's nuclear flag
	/// and position are set before the flight starts.
	/// </summary>
	public IEnumerator GenFlyBlock(GameObject _obj, int _x, int _y, EN_DOL _dol, bool b_Firm, float _duration)
	{
		GameManager gm = GameManager.instance;
		EN_DOL dolKnd = _dol;
		if (dolKnd == EN_DOL.NONE)
		{
			yield break;
		}
		if (dolKnd == EN_DOL.NUCLEAR)
		{
			gm.flagNuclearBurst = true;
			gm.nuclearPos = new Vector2((float)_x, (float)_y);
		}
		Transform effectPresets = GameObject.Find("UI Root/EffectPresets").transform;
		GameObject sprite = Resources.Load("Prefabs/Ingame/IMG_Block") as GameObject;
		GameObject img_Block = ResourceManager.instance.Instantiate(sprite, effectPresets, false, false);
		img_Block.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
		img_Block.transform.localPosition = new Vector3(0f, 180f, 0f);
		TweenPosition.Begin(img_Block, _duration, Board.idxToPosition(_x, _y));
		TweenScale.Begin(img_Block, _duration, new Vector3(1f, 1f, 1f));
		yield return new WaitForSeconds(_duration);
		_obj.SetActive(false);
		UnityEngine.Object.Destroy(img_Block);
		SoundManager.instance.PlaySound("bs_ctbomb_drop", false, 0f, true);
		// The generated kind is NUCLEAR for any _dol that got past the NONE check.
		GameManager.instance.MustGenDolAnywhere(_x, _y, EN_CNST.NUCLEAR, null);
	}

	/// <summary>
	/// Chooses the bottom row offset from the map height, two heights per step: 1-2 give 5, 3-4
	/// give 4, 5-6 give 3, 7-8 give 2, 9-10 give 1. Heights 11, 12 and any other value give 0, so
	/// smaller maps sit higher on the grid.
	/// </summary>
	private void SetCasuaFieldlMatrix(int height)
	{
		switch (height)
		{
		case 1:
		case 2:
			this.mapYUnderIdx = 5;
			break;
		case 3:
		case 4:
			this.mapYUnderIdx = 4;
			break;
		case 5:
		case 6:
			this.mapYUnderIdx = 3;
			break;
		case 7:
		case 8:
			this.mapYUnderIdx = 2;
			break;
		case 9:
		case 10:
			this.mapYUnderIdx = 1;
			break;
		case 11:
		case 12:
		default:
			this.mapYUnderIdx = 0;
			break;
		}
	}

	public bool ValidIndex(Vector2 pos)
	{
		return this.ValidIndex((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Checks the whole fixed grid, not the map rectangle. Cells outside the map pass this test and
	/// need isEmptyCell or a dolStat check to be excluded.
	/// </summary>
	public bool ValidIndex(int x, int y)
	{
		return x >= 0 && x <= this.xMax && y >= 0 && y <= this.yMax;
	}

	public static Vector3 idxToPosition(Vector2 idx)
	{
		return Board.idxToPosition((int)idx.x, (int)idx.y);
	}

	/// <summary>
	/// Grid index to local position, one gap per cell from the base origin. Off-grid indices are
	/// converted the same way, and the float overload accepts fractional ones.
	/// </summary>
	public static Vector3 idxToPosition(int x, int y)
	{
		return new Vector3(IngameDefines.baseX + (float)x * IngameDefines.gap, IngameDefines.baseY + (float)y * IngameDefines.gap);
	}

	public static Vector3 idxToPosition(float x, float y)
	{
		return new Vector3(IngameDefines.baseX + x * IngameDefines.gap, IngameDefines.baseY + y * IngameDefines.gap);
	}

	/// <summary>
	/// Inverse of idxToPosition. It rounds to the nearest cell by adding half a gap before integer
	/// division by the gap, cast to int. Example: a point 1.4 gaps right of baseX becomes 1.9 gaps,
	/// which divides to 1. The int casts truncate toward zero, so points less than 1.5 gaps left of
	/// or below the origin still map to 0.
	/// </summary>
	public static Vector2 positionToIdx(Vector3 pos)
	{
		float half = IngameDefines.gap * 0.5f;
		int x = (int)(pos.x - IngameDefines.baseX + half) / (int)IngameDefines.gap;
		int y = (int)(pos.y - IngameDefines.baseY + half) / (int)IngameDefines.gap;
		return new Vector2((float)x, (float)y);
	}

	/// <summary>
	/// Returns a random column of row y whose supply slot is empty and whose cell can take a block,
	/// or -1. The scan starts at a random column from validLeft to validRight inclusive and wraps
	/// round the grid width, so every column is tried once.
	/// </summary>
	public int FindEmptyPosition(int y)
	{
		int start = UnityEngine.Random.Range(this.validLeft, this.validRight + 1);
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			int x = (start + i) % IngameDefines.xSize;
			if (GameManager.currentSupply[x] == null && this.AbleToGen(x, y))
			{
				return x;
			}
		}
		return -1;
	}

	/// <summary>
	/// Finds the leftmost column of size consecutive free columns in row y, using the same test as
	/// FindEmptyPosition, or -1. The start is random from validLeft to validRight - size + 1. The
	/// extra size steps let a run that begins just before the start column finish after wrapping.
	/// Example: size 3 with columns 2 to 4 free returns 2 once column 4 is reached.
	/// </summary>
	public int FindGroupEmptyPosition(int y, int size)
	{
		int count = 0;
		int start = UnityEngine.Random.Range(this.validLeft, this.validRight - size + 2);
		for (int limit = IngameDefines.xSize + size, j = 0; j < limit; j++)
		{
			int x = (start + j) % IngameDefines.xSize;
			if (GameManager.currentSupply[x] == null && this.AbleToGen(x, y))
			{
				if (++count >= size)
				{
					return x - size + 1;
				}
				// The reset comes after the size check, so a run ending exactly at the last column
				// is still returned. Runs never wrap from the right edge to column 0.
				if (x == this.xMax)
				{
					count = 0;
				}
			}
			else
			{
				count = 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// Random column of row y whose cell is not NA and whose supply slot is empty or holds a kind
	/// below 18, or -1. It uses the same random start and wrap as FindEmptyPosition, but occupied
	/// cells also qualify.
	/// </summary>
	public int FindDeletePosition(int y)
	{
		int start = UnityEngine.Random.Range(this.validLeft, this.validRight + 1);
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			int x = (start + i) % IngameDefines.xSize;
			if (this.cells[x, y].dolStat != EN_DSTAT.NA)
			{
				if (GameManager.currentSupply[x] == null)
				{
					return x;
				}
				if ((int)GameManager.currentSupply[x].dol < 18)
				{
					return x;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Leftmost column of size consecutive non-NA cells in row y, with the same scan and reset
	/// rules as FindGroupEmptyPosition; supply slots are not consulted.
	/// </summary>
	public int FindDeleteGroupPosition(int y, int size)
	{
		int count = 0;
		int start = UnityEngine.Random.Range(this.validLeft, this.validRight - size + 2);
		for (int limit = IngameDefines.xSize + size, j = 0; j < limit; j++)
		{
			int x = (start + j) % IngameDefines.xSize;
			if (this.cells[x, y].dolStat != EN_DSTAT.NA)
			{
				if (++count >= size)
				{
					return x - size + 1;
				}
				if (x == this.xMax)
				{
					count = 0;
				}
			}
			else
			{
				count = 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// Lowest row at most off rows below y that a block in column x can reach through cells passing
	/// AbleToSlide. Returns -1 when y &lt; off or the cell right below is blocked. Example: y 5,
	/// off 3 checks rows 4, 3 and 2; a blocked row 2 gives 3, and no blocked row gives 2.
	/// </summary>
	public int FindSlideTarget(int x, int y, int off)
	{
		if (y < off)
		{
			return -1;
		}
		int bottom = y - off;
		for (int i = y - 1; i >= bottom; i--)
		{
			if (!this.AbleToSlide(x, i))
			{
				if (i == y - 1)
				{
					return -1;
				}
				return i + 1;
			}
		}
		return bottom;
	}

	public bool AbleToDraw(Vector2 pos)
	{
		return this.AbleToDraw((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Same as AbleToGen plus the cell's drawAble flag.
	/// </summary>
	public bool AbleToDraw(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.NONE && this.cells[x, y].drawAble && !this.cells[x, y].stuck && (int)this.cells[x, y].tileKind <= 100;
	}

	public bool AbleToGen(Vector2 pos)
	{
		return this.AbleToGen((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// A block may be created only on an on-grid cell with no block state (NONE), not stuck, and
	/// with a tile kind of at most 100.
	/// </summary>
	public bool AbleToGen(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.NONE && !this.cells[x, y].stuck && (int)this.cells[x, y].tileKind <= 100;
	}

	public bool AbleToGenBonus(Vector2 pos)
	{
		return this.AbleToGenBonus((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Accepts occupied cells too: any cell that is not NA, not stuck, and whose current kind is at
	/// most 18.
	/// </summary>
	public bool AbleToGenBonus(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat != EN_DSTAT.NA && !this.cells[x, y].stuck && (int)this.cells[x, y].dolKind <= 18;
	}

	public bool AbleToTarget(Vector2 pos)
	{
		return this.AbleToTarget((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Only on-grid and empty; stuck flags and tile kinds are not checked.
	/// </summary>
	public bool AbleToTarget(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.NONE;
	}

	public bool AbleToSlide(Vector2 pos)
	{
		return this.AbleToSlide((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Empty cells and cells with a negative layer let a block pass; FindPassingDown uses the same
	/// negative-layer rule.
	/// </summary>
	public bool AbleToSlide(int x, int y)
	{
		return this.ValidIndex(x, y) && (this.cells[x, y].dolStat == EN_DSTAT.NONE || this.cells[x, y].layer < 0);
	}

	public bool AbleToSwap(Vector2 pos)
	{
		return this.AbleToSwap((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Only resting (FIRM) cells with a kind of at most 80.
	/// </summary>
	public bool AbleToSwap(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.FIRM && (int)this.cells[x, y].dolKind <= 80;
	}

	public bool AbleToEat(Vector2 pos)
	{
		return this.AbleToEat((int)pos.x, (int)pos.y);
	}

	public bool AbleToEat(int x, int y)
	{
		// Kinds 1 to 17, the range this class also counts as normal blocks, plus MUSICNOTE; the
		// cell's state is not checked.
		return this.ValidIndex(x, y) && (((int)this.cells[x, y].dolKind >= 1 && (int)this.cells[x, y].dolKind < 18) || this.cells[x, y].dolKind == EN_DOL.MUSICNOTE);
	}

	public bool AbleToDown(Vector2 pos)
	{
		return this.AbleToDown((int)pos.x, (int)pos.y);
	}

	public bool AbleToDown(int x, int y)
	{
		// Resting, not stuck and not titanium.
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.FIRM && (!this.cells[x, y].stuck && this.cells[x, y].dolKind != EN_DOL.TITANIUM);
	}

	/// <summary>
	/// A falling cell counts as firm when the cell below is firm or the grid ends there. The test
	/// also follows falling cells with the same id to the left, right and above, so a multi-cell
	/// block is held up if any part rests. Each cell is checked at most once per test.
	/// </summary>
	public bool IsDolsFirm(int x, int y, int id)
	{
		return this.IsDolsFirm(x, y, id, new bool[IngameDefines.xSize, IngameDefines.ySize]);
	}

	/// <summary>
	/// The two below-checks come first, so a resting cell answers true at once. The visited mark
	/// then stops cycles among a group's cells. Downward neighbours are not followed because
	/// resting below is already the base case.
	/// </summary>
	private bool IsDolsFirm(int x, int y, int id, bool[,] visited)
	{
		if (!this.ValidIndex(x, y - 1))
		{
			return true;
		}
		if (this.cells[x, y - 1].dolStat == EN_DSTAT.FIRM)
		{
			return true;
		}
		if (visited[x, y])
		{
			return false;
		}
		visited[x, y] = true;
		if (x > 0 && this.cells[x - 1, y].dolID == id && this.cells[x - 1, y].dolStat == EN_DSTAT.FALL && this.IsDolsFirm(x - 1, y, id, visited))
		{
			return true;
		}
		if (x < this.xMax && this.cells[x + 1, y].dolID == id && this.cells[x + 1, y].dolStat == EN_DSTAT.FALL && this.IsDolsFirm(x + 1, y, id, visited))
		{
			return true;
		}
		if (y < this.yMax && this.cells[x, y + 1].dolID == id && this.cells[x, y + 1].dolStat == EN_DSTAT.FALL && this.IsDolsFirm(x, y + 1, id, visited))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Off-grid counts as a conveyor. The accepted range 5 to 9 is one kind wider than the 5 to 8
	/// the conveyor movement code handles.
	/// </summary>
	public bool IsConveyTile(int x, int y)
	{
		if (!this.ValidIndex(x, y))
		{
			return true;
		}
		EN_TILE tileKind = this.cells[x, y].tileKind;
		return (int)tileKind >= 5 && (int)tileKind <= 9;
	}

	/// <summary>
	/// Off-grid and NA cells count as firm, so a block can rest on the grid edge or on an NA cell.
	/// </summary>
	public bool IsDolFirm(int x, int y)
	{
		if (!this.ValidIndex(x, y))
		{
			return true;
		}
		EN_DSTAT dolStat = this.cells[x, y].dolStat;
		return dolStat == EN_DSTAT.FIRM || dolStat == EN_DSTAT.NA;
	}

	public bool IsDolMove(int x, int y)
	{
		return this.ValidIndex(x, y) && this.cells[x, y].dolStat == EN_DSTAT.FALL;
	}

	/// <summary>
	/// No bounds check, so x and y must be on the grid. Layer 0 counts as stuck alongside the stuck
	/// flag.
	/// </summary>
	public bool IsCellStuck(int x, int y)
	{
		return this.cells[x, y].layer == 0 || this.cells[x, y].stuck;
	}

	public Block getBlock(Vector2 pos)
	{
		return this.getBlock((int)pos.x, (int)pos.y);
	}

	public Block getBlock(int x, int y)
	{
		if (!this.ValidIndex(x, y))
		{
			return null;
		}
		return this.cells[x, y].block;
	}

	public void MoveCell(Vector2 dest, Vector2 src)
	{
		this.MoveCell((int)dest.x, (int)dest.y, (int)src.x, (int)src.y);
	}

	/// <summary>
	/// Moves the block reference, id, kind, state and stuck flag from the source to the destination
	/// and resets the source to empty. Tile data stays put, and the destination's previous contents
	/// are overwritten. The Block is not moved on screen; callers animate it separately, as
	/// ShiftAllUp does before calling this.
	/// </summary>
	public void MoveCell(int dx, int dy, int sx, int sy)
	{
		this.cells[dx, dy].block = this.cells[sx, sy].block;
		this.cells[dx, dy].dolID = this.cells[sx, sy].dolID;
		this.cells[dx, dy].dolKind = this.cells[sx, sy].dolKind;
		this.cells[dx, dy].dolStat = this.cells[sx, sy].dolStat;
		this.cells[dx, dy].stuck = this.cells[sx, sy].stuck;
		this.cells[sx, sy].block = null;
		this.cells[sx, sy].dolID = 0;
		this.cells[sx, sy].dolKind = EN_DOL.NONE;
		this.cells[sx, sy].dolStat = EN_DSTAT.NONE;
		this.cells[sx, sy].stuck = false;
	}

	public EN_DSTAT GetDolStat(Vector2 pos)
	{
		return this.GetDolStat((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Cells that are off the grid or not drawable report NA whatever state they hold.
	/// </summary>
	public EN_DSTAT GetDolStat(int x, int y)
	{
		if (!this.ValidIndex(x, y) || !this.cells[x, y].drawAble)
		{
			return EN_DSTAT.NA;
		}
		return this.cells[x, y].dolStat;
	}

	public CellInfo getCellInfo(Vector2 pos)
	{
		return this.getCellInfo((int)pos.x, (int)pos.y);
	}

	public CellInfo getCellInfo(int x, int y)
	{
		if (!this.ValidIndex(x, y))
		{
			return null;
		}
		return this.cells[x, y];
	}

	/// <summary>
	/// Gives the cell a fresh negative id so IsDolsFirm does not link it with any other cell, then
	/// marks it firm. The cell must hold a block.
	/// </summary>
	public void MakeSingleDolFirm(int x, int y)
	{
		this.cells[x, y].dolID = this.tempDolId--;
		this.cells[x, y].dolStat = EN_DSTAT.FIRM;
		this.cells[x, y].block.SetFirm(FirmType.firm);
	}

	public EN_DOL getBlockKind(int x, int y)
	{
		if (!this.ValidIndex(x, y))
		{
			return EN_DOL.NONE;
		}
		return this.cells[x, y].dolKind;
	}

	/// <summary>
	/// Walks column x downward from row tgt, collecting cells with a negative layer, the ones a
	/// block passes through. At the first other cell, tgt becomes that row if the cell is empty, or
	/// -1 if it is occupied. If only pass-through cells remain down to row 0, tgt is left
	/// unchanged. Example: tgt 6 with row 6 pass-through and row 5 empty gives a one-cell list and
	/// tgt 5.
	/// </summary>
	public List<CellInfo> FindPassingDown(int x, ref int tgt)
	{
		List<CellInfo> list = new List<CellInfo>(IngameDefines.ySize);
		for (int i = tgt; i >= 0; i--)
		{
			CellInfo cellInfo = this.cells[x, i];
			if (cellInfo.layer < 0)
			{
				list.Add(cellInfo);
			}
			else
			{
				if (cellInfo.dolStat == EN_DSTAT.NONE)
				{
					tgt = i;
					break;
				}
				tgt = -1;
				break;
			}
		}
		return list;
	}

	/// <summary>
	/// Frees every neutron in rows validBtm to validTop inclusive; other rows are not touched.
	/// </summary>
	public void clearNeutronStuck()
	{
		for (int i = this.validBtm; i <= this.validTop; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (this.cells[j, i].dolKind == EN_DOL.NEUTRON)
				{
					this.cells[j, i].stuck = false;
				}
			}
		}
	}

	/// <summary>
	/// Pushes blocks upward by up to burstLineCount rows in the columns flagged in
	/// GameManager.validSupplyCols. Each column is scanned top-down, so upper blocks move first and
	/// free space for the ones below. Always returns true.
	/// </summary>
	public bool ShiftAllUp(int burstLineCount)
	{
		bool[] validSupplyCols = GameManager.instance.validSupplyCols;
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			for (int j = this.yMax; j >= 0; j--)
			{
				CellInfo cellInfo = this.cells[i, j];
				if (validSupplyCols[i] && cellInfo.block != null)
				{
					// Takes the highest targetable row from j + 1 to j + burstLineCount, even when
					// cells in between are blocked; rows beyond the grid fail AbleToTarget.
					// Example: a count of 2 moves a block at row 3 to row 5 if it is empty, else
					// to row 4.
					int targetY = this.FindBlankUpLimit(i, j + 1, j + burstLineCount);
					if (targetY != -1)
					{
						cellInfo.block.PlayMove(Board.idxToPosition(i, targetY), this.blockDropTime, false, false);
						this.MoveCell(i, targetY, i, j);
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the highest row from y to yBound where AbleToTarget holds, or -1. The rows need not
	/// be contiguous.
	/// </summary>
	public int FindBlankUpLimit(int x, int y, int yBound)
	{
		int result = -1;
		for (int i = y; i <= yBound; i++)
		{
			if (this.AbleToTarget(x, i))
			{
				result = i;
			}
		}
		return result;
	}

	/// <summary>
	/// True when no cell anywhere on the grid holds a resting or falling block.
	/// </summary>
	public bool isSweeped()
	{
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (this.cells[j, i].dolStat == EN_DSTAT.FIRM || this.cells[j, i].dolStat == EN_DSTAT.FALL)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Each pass instantiates its own Border objects under borderRoot without removing earlier
	/// ones; rotateArray destroys them before calling this again. The side passes also add corner
	/// pieces.
	/// </summary>
	private void setupBorderSprite()
	{
		this.checkLeft();
		this.checkRight();
		this.checkTop();
		this.checkBottom();
		foreach (Transform border in this.borderRoot)
		{
			tk2dSprite component = border.GetComponent<tk2dSprite>();
			Color color = component.color;
			component.color = color;
		}
	}

	/// <summary>
	/// Draws one stretched bottom edge per horizontal run of tiled cells whose lower neighbour is
	/// empty. The dictionary marks every cell already in a run, so later cells of that run do not
	/// start another. Example: tiled cells 2 to 4 on row 0 give one sprite of length 3, centred on
	/// column 3 and placed distance below the row.
	/// </summary>
	private void checkBottom()
	{
		Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!this.isEmptyCell(j, i))
				{
					if (this.isEmptyCell(j, i - 1))
					{
						string key = string.Format("{0}_{1}", j, i);
						if (!dictionary.ContainsKey(key))
						{
							int length = 1;
							key = string.Format("{0}_{1}", j, i);
							dictionary[key] = true;
							for (int k = j + 1; k < IngameDefines.xSize; k++)
							{
								if (this.isEmptyCell(k, i))
								{
									break;
								}
								if (!this.isEmptyCell(k, i - 1))
								{
									break;
								}
								length++;
								key = string.Format("{0}_{1}", k, i);
								dictionary[key] = true;
							}
							GameObject borderPrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Border", true);
							GameObject border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							tk2dSprite component = border.GetComponent<tk2dSprite>();
							// The sprite's x scale is one eighth of a gap per cell of run length.
							float unit = IngameDefines.gap / 8f;
							Vector3 scale = component.scale;
							scale.x = (float)length * unit;
							component.scale = scale;
							int endX = j + (length - 1);
							Vector3 startPos = Board.idxToPosition(j, i);
							Vector3 endPos = Board.idxToPosition(endX, i);
							float x = (startPos.x + endPos.x) * 0.5f;
							component.transform.localPosition = new Vector3(x, startPos.y - this.distance);
							component.SetSprite("edge_in_bottom_c");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Mirror of checkBottom for runs whose upper neighbour is empty, with the edge placed distance
	/// above the row.
	/// </summary>
	private void checkTop()
	{
		Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!this.isEmptyCell(j, i))
				{
					if (this.isEmptyCell(j, i + 1))
					{
						string key = string.Format("{0}_{1}", j, i);
						if (!dictionary.ContainsKey(key))
						{
							int length = 1;
							key = string.Format("{0}_{1}", j, i);
							dictionary[key] = true;
							for (int k = j + 1; k < IngameDefines.xSize; k++)
							{
								if (this.isEmptyCell(k, i))
								{
									break;
								}
								if (!this.isEmptyCell(k, i + 1))
								{
									break;
								}
								length++;
								key = string.Format("{0}_{1}", k, i);
								dictionary[key] = true;
							}
							GameObject borderPrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Border", true);
							GameObject border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							tk2dSprite component = border.GetComponent<tk2dSprite>();
							float unit = IngameDefines.gap / 8f;
							Vector3 scale = component.scale;
							scale.x = (float)length * unit;
							component.scale = scale;
							int endX = j + (length - 1);
							Vector3 startPos = Board.idxToPosition(j, i);
							Vector3 endPos = Board.idxToPosition(endX, i);
							float x = (startPos.x + endPos.x) * 0.5f;
							component.transform.localPosition = new Vector3(x, startPos.y + this.distance);
							component.SetSprite("edge_in_top_c");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Random index with x from 0 to xSize - 3 and y from 2 to ySize - 3, since Random.Range
	/// excludes its int maximum. The cell itself is not checked.
	/// </summary>
	public Vector2 GetRandomIdxAllPosition()
	{
		int x = UnityEngine.Random.Range(0, IngameDefines.xSize - 2);
		int y = UnityEngine.Random.Range(2, IngameDefines.ySize - 2);
		return new Vector2((float)x, (float)y);
	}

	/// <summary>
	/// Picks a random row from mapYUnderIdx to validTop and a random column between its first and
	/// last tiled cells, inclusive; columns in between are not checked for tiles. Returns false
	/// when the row has fewer than two tiled cells, because only a second tiled cell sets last.
	/// </summary>
	public bool getValidRandomPosition(out int x, out int y)
	{
		x = 0;
		y = 0;
		int row = UnityEngine.Random.Range(this.mapYUnderIdx, this.validTop + 1);
		int first = -1;
		int last = -1;
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			if (!this.isEmptyCell(i, row))
			{
				if (first == -1)
				{
					first = i;
				}
				else
				{
					last = i;
				}
			}
		}
		if (last == -1)
		{
			return false;
		}
		x = UnityEngine.Random.Range(first, last + 1);
		y = row;
		return true;
	}

	/// <summary>
	/// True when (x, y) lies strictly between the first and last tiled cells of both its row and
	/// its column. Example: if row y is tiled from 1 to 6, x must be 2 to 5. An untiled row or
	/// column reports -1 for both ends, so the test fails.
	/// </summary>
	public bool isInnerCell(int x, int y)
	{
		int firstX = this.firstValidXCellIdx(y);
		int lastX = this.lastValidXCellIdx(y);
		int firstY = this.firstValidYCellIdx(x);
		int lastY = this.lastValidYCellIdx(x);
		return x > firstX && x < lastX && y > firstY && y < lastY;
	}

	private int firstValidXCellIdx(int y)
	{
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			if (!this.isEmptyCell(i, y))
			{
				return i;
			}
		}
		return -1;
	}

	private int lastValidXCellIdx(int y)
	{
		for (int i = IngameDefines.xSize - 1; i >= 0; i--)
		{
			if (!this.isEmptyCell(i, y))
			{
				return i;
			}
		}
		return -1;
	}

	private int firstValidYCellIdx(int x)
	{
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			if (!this.isEmptyCell(x, i))
			{
				return i;
			}
		}
		return -1;
	}

	private int lastValidYCellIdx(int x)
	{
		for (int i = IngameDefines.ySize - 1; i >= 0; i--)
		{
			if (!this.isEmptyCell(x, i))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Shuffles in place by swapping each position with a random one anywhere in the list.
	/// </summary>
	public void shuffleList(List<Vector2> suffleList)
	{
		for (int i = 0; i < suffleList.Count; i++)
		{
			int index = UnityEngine.Random.Range(0, suffleList.Count);
			Vector2 vector = suffleList[index];
			suffleList[index] = suffleList[i];
			suffleList[i] = vector;
		}
	}

	/// <summary>
	/// Lists every cell that can take a block, in row-major order from the bottom row; the list is
	/// not shuffled here.
	/// </summary>
	public List<Vector2> GetListRandomEmptyPosition()
	{
		List<Vector2> list = new List<Vector2>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (this.AbleToGen(j, i))
				{
					list.Add(new Vector2((float)j, (float)i));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Scans the whole grid from a random start, wrapping on both axes, and returns the first cell
	/// that can take a block. The start column is any column and the start row runs from validBtm
	/// to validTop - 1. Returns Vector2.zero, the index of cell (0, 0), when no cell qualifies.
	/// </summary>
	public Vector2 FindRandomEmptyBlockPosition()
	{
		int startX = UnityEngine.Random.Range(0, IngameDefines.xSize);
		int startY = UnityEngine.Random.Range(this.validBtm, this.validTop);
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				int x = (startX + j) % IngameDefines.xSize;
				int y = (startY + i) % IngameDefines.ySize;
				if (this.AbleToGen(x, y))
				{
					return new Vector2((float)x, (float)y);
				}
			}
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Counts resting blocks whose kind is 1 to 17, reading the Block's own dolKind and firm state
	/// rather than the cell's.
	/// </summary>
	public int GetFirmNormalBlockCount()
	{
		int count = 0;
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!(this.cells[j, i].block == null))
				{
					int dolKind = (int)this.cells[j, i].block.dolKind;
					if (dolKind > 0)
					{
						if (dolKind < 18)
						{
							if (this.cells[j, i].block.isFirm == FirmType.firm)
							{
								count++;
							}
						}
					}
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Same test as GetFirmNormalBlockCount, stopping at the first match.
	/// </summary>
	public bool FindFirmNormalBlock()
	{
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!(this.cells[j, i].block == null))
				{
					int dolKind = (int)this.cells[j, i].block.dolKind;
					if (dolKind > 0)
					{
						if (dolKind < 18)
						{
							if (this.cells[j, i].block.isFirm == FirmType.firm)
							{
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Picks uniformly among blocks of kind 1 to 17 whatever their firm state. pos is left
	/// unchanged when there are none.
	/// </summary>
	public bool findRandomNormalBlock(ref Vector2 pos)
	{
		List<Vector2> list = new List<Vector2>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!(this.cells[j, i].block == null))
				{
					int dolKind = (int)this.cells[j, i].block.dolKind;
					if (dolKind > 0)
					{
						if (dolKind < 18)
						{
							list.Add(new Vector2((float)j, (float)i));
						}
					}
				}
			}
		}
		if (list.Count == 0)
		{
			return false;
		}
		int index = UnityEngine.Random.Range(0, list.Count);
		pos = list[index];
		return true;
	}

	/// <summary>
	/// Like findRandomNormalBlock, for firm blocks only; exceptBurst leaves out the cells of lines
	/// about to clear (GameManager.list_PreLoadBurstBlock). pos is unchanged when none is found.
	/// </summary>
	public bool FineRandomFirmNormalBlockPosition(ref Vector2 pos, bool exceptBurst = false)
	{
		List<Vector2> list = new List<Vector2>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				Block block = this.cells[j, i].block;
				if (block == null || block.dolKind <= EN_DOL.NONE || (int)block.dolKind >= 18 || block.isFirm != FirmType.firm)
				{
					continue;
				}
				if (exceptBurst && GameManager.instance.list_PreLoadBurstBlock.Contains(new Vector2((float)j, (float)i)))
				{
					continue;
				}
				list.Add(new Vector2((float)j, (float)i));
			}
		}
		if (list.Count == 0)
		{
			return false;
		}
		pos = list[UnityEngine.Random.Range(0, list.Count)];
		return true;
	}

	/// <summary>
	/// The right, lower and lower-right neighbours must each be tiled or lie inside the tiled area;
	/// the cell itself only needs to be on the grid. A cell in the last column fails, because its
	/// off-grid right neighbour counts as empty and not inner.
	/// </summary>
	public bool isValidStarFallCell(int x, int y)
	{
		return this.ValidIndex(x, y) && ((!this.isEmptyCell(x + 1, y) || this.isInnerCell(x + 1, y)) && ((!this.isEmptyCell(x + 1, y - 1) || this.isInnerCell(x + 1, y - 1)) && (!this.isEmptyCell(x, y - 1) || this.isInnerCell(x, y - 1))));
	}

	/// <summary>
	/// Chooses uniformly among valid star-fall cells not already in fallenList. result is
	/// Vector2.zero when it returns false.
	/// </summary>
	public bool getRandomStarFallPosition(out Vector2 result, List<Vector2> fallenList)
	{
		result = Vector2.zero;
		List<Vector2> list = new List<Vector2>();
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			for (int j = 0; j < IngameDefines.ySize; j++)
			{
				if (this.isValidStarFallCell(i, j))
				{
					bool flag = false;
					foreach (Vector2 fallen in fallenList)
					{
						if (fallen == new Vector2((float)i, (float)j))
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						list.Add(new Vector2((float)i, (float)j));
					}
				}
			}
		}
		if (list.Count == 0)
		{
			return false;
		}
		result = list[UnityEngine.Random.Range(0, list.Count)];
		return true;
	}

	/// <summary>
	/// For each vertical run of tiled cells whose left neighbour is empty, draws a stretched left
	/// edge plus a top and a bottom corner, all placed distance left of the cells. A corner uses
	/// the inner sprite when the cell past that end of the run is untiled, and the outer one
	/// otherwise. Corners get pixel-perfect size and a sorting order one above the prefab's.
	/// </summary>
	private void checkLeft()
	{
		Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!this.isEmptyCell(j, i))
				{
					int sideX = j - 1;
					if (this.isEmptyCell(sideX, i))
					{
						string key = string.Format("{0}_{1}", j, i);
						if (!dictionary.ContainsKey(key))
						{
							int length = 1;
							key = string.Format("{0}_{1}", j, i);
							dictionary[key] = true;
							for (int k = i + 1; k < IngameDefines.ySize; k++)
							{
								if (this.isEmptyCell(j, k))
								{
									break;
								}
								if (!this.isEmptyCell(sideX, k))
								{
									break;
								}
								length++;
								key = string.Format("{0}_{1}", j, k);
								dictionary[key] = true;
							}
							GameObject borderPrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Border", true);
							GameObject border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							tk2dSprite component = border.GetComponent<tk2dSprite>();
							float unit = IngameDefines.gap / 8f;
							Vector3 scale = component.scale;
							scale.y = (float)length * unit;
							component.scale = scale;
							int endY = i + (length - 1);
							Vector3 startPos = Board.idxToPosition(j, i);
							Vector3 endPos = Board.idxToPosition(j, endY);
							float y = (startPos.y + endPos.y) * 0.5f;
							component.transform.localPosition = new Vector3(startPos.x - this.distance, y);
							component.SetSprite("edge_in_l");
							border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							component = border.GetComponent<tk2dSprite>();
							component.MakePixelPerfect();
							component.transform.localPosition = new Vector3(startPos.x - this.distance, endPos.y + this.distance);
							component.SortingOrder++;
							if (this.isEmptyCell(j, endY + 1))
							{
								component.SetSprite("edge_in_top_l");
							}
							else
							{
								component.SetSprite("edge_out_top_r");
							}
							border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							component = border.GetComponent<tk2dSprite>();
							component.MakePixelPerfect();
							component.transform.localPosition = new Vector3(startPos.x - this.distance, startPos.y - this.distance);
							component.SortingOrder++;
							if (this.isEmptyCell(j, i - 1))
							{
								component.SetSprite("edge_in_bottom_l");
							}
							else
							{
								component.SetSprite("edge_out_bottom_r");
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Mirror of checkLeft for runs whose right neighbour is empty, placed distance to the right.
	/// </summary>
	private void checkRight()
	{
		Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (!this.isEmptyCell(j, i))
				{
					int sideX = j + 1;
					if (this.isEmptyCell(sideX, i))
					{
						string key = string.Format("{0}_{1}", j, i);
						if (!dictionary.ContainsKey(key))
						{
							int length = 1;
							key = string.Format("{0}_{1}", j, i);
							dictionary[key] = true;
							for (int k = i + 1; k < IngameDefines.ySize; k++)
							{
								if (this.isEmptyCell(j, k))
								{
									break;
								}
								if (!this.isEmptyCell(sideX, k))
								{
									break;
								}
								length++;
								key = string.Format("{0}_{1}", j, k);
								dictionary[key] = true;
							}
							GameObject borderPrefab = ResourceManager.instance.Load<GameObject>("ingametk", "Border", true);
							GameObject border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							tk2dSprite component = border.GetComponent<tk2dSprite>();
							float unit = IngameDefines.gap / 8f;
							Vector3 scale = component.scale;
							scale.y = (float)length * unit;
							component.scale = scale;
							int endY = i + (length - 1);
							Vector3 startPos = Board.idxToPosition(j, i);
							Vector3 endPos = Board.idxToPosition(j, endY);
							float y = (startPos.y + endPos.y) * 0.5f;
							component.transform.localPosition = new Vector3(startPos.x + this.distance, y);
							component.SetSprite("edge_in_r");
							border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							component = border.GetComponent<tk2dSprite>();
							component.MakePixelPerfect();
							component.transform.localPosition = new Vector3(startPos.x + this.distance, endPos.y + this.distance);
							component.SortingOrder++;
							if (this.isEmptyCell(j, endY + 1))
							{
								component.SetSprite("edge_in_top_r");
							}
							else
							{
								component.SetSprite("edge_out_top_l");
							}
							border = Object.Instantiate<GameObject>(borderPrefab, this.borderRoot);
							component = border.GetComponent<tk2dSprite>();
							component.MakePixelPerfect();
							component.transform.localPosition = new Vector3(startPos.x + this.distance, startPos.y - this.distance);
							component.SortingOrder++;
							if (this.isEmptyCell(j, i - 1))
							{
								component.SetSprite("edge_in_bottom_r");
							}
							else
							{
								component.SetSprite("edge_out_bottom_l");
							}
						}
					}
				}
			}
		}
	}

	public bool isEmptyCell(Vector2 pos)
	{
		return this.isEmptyCell((int)pos.x, (int)pos.y);
	}

	/// <summary>
	/// Empty means off the grid or without a tile. Tiles exist only inside the map rectangle, so
	/// this is the map-shape test used by the border and random-position code. A cell's block is
	/// not considered.
	/// </summary>
	public bool isEmptyCell(int x, int y)
	{
		if (x < 0)
		{
			return true;
		}
		if (x >= IngameDefines.xSize)
		{
			return true;
		}
		if (y < 0)
		{
			return true;
		}
		if (y >= IngameDefines.ySize)
		{
			return true;
		}
		if (this.cells[x, y] == null)
		{
			return true;
		}
		return this.cells[x, y].tile == null;
	}

	public bool BreakCell(Vector2 pos, int id = 0)
	{
		return this.BreakCell((int)pos.x, (int)pos.y, id);
	}

	/// <summary>
	/// Sets an occupied, non-titanium cell falling under the given id and returns true. IsDolsFirm
	/// links all cells broken with the same id, including the default 0, as one group.
	/// </summary>
	public bool BreakCell(int x, int y, int id = 0)
	{
		if (!this.ValidIndex(x, y))
		{
			return false;
		}
		if (this.cells[x, y].block == null)
		{
			return false;
		}
		if (this.cells[x, y].dolKind == EN_DOL.TITANIUM)
		{
			return false;
		}
		this.cells[x, y].dolID = id;
		this.cells[x, y].dolStat = EN_DSTAT.FALL;
		this.cells[x, y].block.SetFirm(FirmType.fall);
		return true;
	}

	/// <summary>
	/// Sets a conveyor cell's tile kind and sub-type. The sub-type is CNVY_LFT when the neighbour
	/// on one side along leftDir feeds into it, CNVY_RGT when the neighbour on the other side does,
	/// and CNVY_FWD otherwise. It writes into targetCell, which rotateArray passes as its new grid,
	/// while IsLookingAtMe reads the current cells and the level file.
	/// </summary>
	public void SetConveyerPosition(CellInfo[,] targetCell, int x, int y, TileType type)
	{
		Vector2 me = new Vector2((float)x, (float)y);
		Vector2 left = Vector2.zero;
		Vector2 leftDir = VectorHelper.GetLeft(left);
		Vector2 leftSide = me + leftDir;
		Vector2 rightSide = me - leftDir;
		if (this.IsLookingAtMe(me, leftSide))
		{
			targetCell[x, y].subType = EN_SUB.CNVY_LFT;
		}
		else if (this.IsLookingAtMe(me, rightSide))
		{
			targetCell[x, y].subType = EN_SUB.CNVY_RGT;
		}
		else
		{
			targetCell[x, y].subType = EN_SUB.CNVY_FWD;
		}
		targetCell[x, y].tileKind = EnumConverter.dataToBlk(type);
	}

	/// <summary>
	/// True when other is on the grid, not NA, and its conveyor direction in the level file points
	/// at me. Board row y maps to file row mapYUnderIdx + mapHeight - y - 1, matching setupTiles.
	/// Example: mapYUnderIdx 2 and mapHeight 7 make board row 3 read file row 5.
	/// </summary>
	private bool IsLookingAtMe(Vector2 me, Vector2 other)
	{
		if (!this.ValidIndex(other))
		{
			return false;
		}
		if (this.cells[(int)other.x, (int)other.y].dolStat == EN_DSTAT.NA)
		{
			return false;
		}
		int height = this.mapYUnderIdx + this.mapHeight - (int)other.y - 1;
		TileType tileValue = (TileType)this.levelData.tileValue((int)other.x, height);
		Vector2 direction = Vector2.zero;
		switch (tileValue)
		{
		case TileType.ConveyLeftTile:
			direction = Vector2.left;
			break;
		case TileType.ConveyUpTile:
			direction = Vector2.up;
			break;
		case TileType.ConveyRightTile:
			direction = Vector2.right;
			break;
		case TileType.ConveyDownTile:
			direction = Vector2.down;
			break;
		}
		return me == other + direction;
	}

	/// <summary>
	/// Follows conveyors from (x, y) in direction dir and returns whether the path leads back to
	/// the start (sx, sy), marking isCircuit on each cell as the recursion unwinds. Finished cells
	/// (conveyerTempMap) return their stored answer, and cells known to be in a loop return true.
	/// The path ends without a loop when it leaves the grid, reaches a non-conveyor, or points
	/// straight back at the cell it came from (px, py).
	/// </summary>
	private bool CheckCircuit(int sx, int sy, int px, int py, int x, int y, EN_TILE dir, ref int depth)
	{
		if (Board.conveyerTempMap[x, y])
		{
			return this.cells[x, y].isCircuit;
		}
		if (this.cells[x, y].isCircuit)
		{
			return true;
		}
		// depth is zero only on the first call, when (x, y) is the start itself. Example: a 2x2
		// ring of right, up, left and down from (0, 0) returns to (0, 0) at depth 4 and marks all
		// four cells.
		if (depth != 0 && sx == x && sy == y)
		{
			return true;
		}
		Vector2 pos = new Vector2((float)x, (float)y);
		Vector2 next;
		switch (dir)
		{
		case EN_TILE.CONVEYLEFT:
			next = pos + Vector2.left;
			break;
		case EN_TILE.CONVEYUP:
			next = pos + Vector2.up;
			break;
		case EN_TILE.CONVEYRIGHT:
			next = pos + Vector2.right;
			break;
		case EN_TILE.CONVEYDOWN:
			next = pos + Vector2.down;
			break;
		default:
			return false;
		}
		if (!this.ValidIndex(next))
		{
			return false;
		}
		int nx = (int)next.x;
		int ny = (int)next.y;
		if (px == nx && py == ny)
		{
			return false;
		}
		switch (this.cells[nx, ny].tileKind)
		{
		case EN_TILE.CONVEYLEFT:
		case EN_TILE.CONVEYUP:
		case EN_TILE.CONVEYRIGHT:
		case EN_TILE.CONVEYDOWN:
			depth++;
			this.cells[x, y].isCircuit = this.CheckCircuit(sx, sy, x, y, nx, ny, this.cells[nx, ny].tileKind, ref depth);
			Board.conveyerTempMap[x, y] = true;
			return this.cells[x, y].isCircuit;
		}
		return false;
	}

	/// <summary>
	/// Coroutine for one conveyor tick. It waits a frame; then, when conveyors are enabled and
	/// conveyIdx reaches conveyRate, it moves every block that CheckMovingConvey selected one cell
	/// along its conveyor.
	/// </summary>
	public IEnumerator MovingRoutine()
	{
		yield return null;
		if (this.flagConvey)
		{
			if (++this.conveyIdx == this.conveyRate)
			{
				this.conveyIdx = 0;
				this.CheckMovingConvey();
				if (this.mMovingHash.Count > 0)
				{
					// All moving blocks' current cells are cleared before any target is written,
					// so a block moving into a cell another block is leaving is not wiped out.
					// Each cell is found from the block's on-screen position through
					// positionToIdx.
					foreach (Block block in this.mMovingHash.Values)
					{
						Vector2 current = Board.positionToIdx(block.currPos);
						this.cells[(int)current.x, (int)current.y].setBlock(null, 0, EN_DOL.NONE, false, false);
					}
					if (this.mMovingHash.Count != 0)
					{
						SoundManager.instance.PlaySound("game_block_down", false, 0f, true);
					}
					// Each target gets the data MakeSnapshot saved from its source cell, since the
					// source cell itself has already been cleared.
					foreach (DictionaryEntry entry in this.mMovingHash)
					{
						Vector2 target = (Vector2)entry.Key;
						Block movingBlock = (Block)entry.Value;
						Vector2 source = Board.positionToIdx(movingBlock.currPos);
						movingBlock.PlayMove(Board.idxToPosition(target), this.blockDropTime, false, false);
						this.RecoverSnapshot(target, source);
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects the resting blocks on conveyor tiles that can advance, snapshotting each source
	/// before recording it. When two blocks aim at the same target, the first in bottom-up
	/// row-major scan order wins and the other stays.
	/// </summary>
	private void CheckMovingConvey()
	{
		this.mMovingHash.Clear();
		for (int i = 0; i < IngameDefines.ySize; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (this.cells[j, i].dolKind != EN_DOL.NONE && this.cells[j, i].dolStat == EN_DSTAT.FIRM)
				{
					if ((int)this.cells[j, i].tileKind >= 5 && (int)this.cells[j, i].tileKind <= 8)
					{
						Vector2 target = Vector2.zero;
						if (this.CheckConveyable(j, i, j, i, this.cells[j, i].tileKind, ref target))
						{
							if (!this.mMovingHash.Contains(target))
							{
								this.MakeSnapshot(j, i);
								this.mMovingHash.Add(target, this.cells[j, i].block);
							}
						}
					}
				}
			}
		}
	}

	public void RecoverSnapshot(Vector2 dst, Vector2 src)
	{
		this.RecoverSnapshot((int)dst.x, (int)dst.y, (int)src.x, (int)src.y);
	}

	/// <summary>
	/// Writes the block fields saved for (sx, sy) into cell (dx, dy); the destination's tile data
	/// is unchanged.
	/// </summary>
	public void RecoverSnapshot(int dx, int dy, int sx, int sy)
	{
		this.cells[dx, dy].dolID = this.snapshots[sx, sy].dolID;
		this.cells[dx, dy].block = this.snapshots[sx, sy].block;
		this.cells[dx, dy].dolKind = this.snapshots[sx, sy].dolKind;
		this.cells[dx, dy].dolStat = this.snapshots[sx, sy].dolStat;
		this.cells[dx, dy].stuck = this.snapshots[sx, sy].stuck;
	}

	public void MakeSnapshot(Vector2 idx)
	{
		this.MakeSnapshot((int)idx.x, (int)idx.y);
	}

	/// <summary>
	/// Saves only the block-related fields; tile, layer and conveyor data are not part of a
	/// snapshot.
	/// </summary>
	public void MakeSnapshot(int x, int y)
	{
		this.snapshots[x, y].dolID = this.cells[x, y].dolID;
		this.snapshots[x, y].block = this.cells[x, y].block;
		this.snapshots[x, y].dolKind = this.cells[x, y].dolKind;
		this.snapshots[x, y].dolStat = this.cells[x, y].dolStat;
		this.snapshots[x, y].stuck = this.cells[x, y].stuck;
	}

	/// <summary>
	/// Decides whether the block at (x, y) can advance one cell along its conveyor, setting tgt to
	/// that cell. Blocks in a closed loop always advance, so a full ring rotates together.
	/// Otherwise the target must be on the grid and not NA, and either empty or a conveyor cell
	/// whose block can itself advance. The check refuses when that cell points straight back to
	/// (sx, sy), the cell the chain came from.
	/// </summary>
	private bool CheckConveyable(int sx, int sy, int x, int y, EN_TILE dir, ref Vector2 tgt)
	{
		Vector2 pos = new Vector2((float)x, (float)y);
		switch (dir)
		{
		case EN_TILE.CONVEYLEFT:
			tgt = pos + Vector2.left;
			break;
		case EN_TILE.CONVEYUP:
			tgt = pos + Vector2.up;
			break;
		case EN_TILE.CONVEYRIGHT:
			tgt = pos + Vector2.right;
			break;
		case EN_TILE.CONVEYDOWN:
			tgt = pos + Vector2.down;
			break;
		default:
			return false;
		}
		// Checked before the target's validity, so loop cells need no further test.
		if (this.cells[x, y].isCircuit)
		{
			return true;
		}
		int nx = (int)tgt.x;
		int ny = (int)tgt.y;
		if (!this.ValidIndex(tgt) || this.cells[nx, ny].dolStat == EN_DSTAT.NA)
		{
			return false;
		}
		if (this.cells[nx, ny].block == null)
		{
			return true;
		}
		Vector2 zero;
		switch (this.cells[nx, ny].tileKind)
		{
		case EN_TILE.CONVEYLEFT:
		case EN_TILE.CONVEYUP:
		case EN_TILE.CONVEYRIGHT:
		case EN_TILE.CONVEYDOWN:
			if (sx == nx && sy == ny)
			{
				return false;
			}
			zero = Vector2.zero;
			return this.CheckConveyable(x, y, nx, ny, this.cells[nx, ny].tileKind, ref zero);
		}
		return false;
	}

	/// <summary>
	/// Frees neutrons in rows validBtm to validTop inclusive, the same loop as clearNeutronStuck.
	/// </summary>
	public void ClearNeutronStuck()
	{
		for (int i = this.validBtm; i <= this.validTop; i++)
		{
			for (int j = 0; j < IngameDefines.xSize; j++)
			{
				if (this.cells[j, i].dolKind == EN_DOL.NEUTRON)
				{
					this.cells[j, i].stuck = false;
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that rotates a square map a quarter turn. It copies the cell references, remaps
	/// each cell of the square whose corner is the first tiled column of row validBtm, animates
	/// tiles and blocks to their new places and rotates conveyor directions. It then swaps in the
	/// new grid and redraws borders after blockDropTime. Maps taller than xSize or not square are
	/// refused with a logged error.
	/// </summary>
	public IEnumerator rotateArray(bool rotateRight)
	{
		if (this.levelData.height > IngameDefines.xSize)
		{
			Debug.LogError("map height bigger than max width. can't be rotation.");
			yield break;
		}
		if (this.levelData.height != this.levelData.width)
		{
			Debug.LogError("check map height and width. not same.");
			yield break;
		}
		NGUITools.DestroyChildren(this.borderRoot);
		int startX = -1;
		int startY = this.validBtm;
		CellInfo[,] newCells = new CellInfo[IngameDefines.xSize, IngameDefines.ySize];
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			for (int j = 0; j < IngameDefines.ySize; j++)
			{
				newCells[i, j] = this.cells[i, j];
			}
		}
		for (int c = 0; c < IngameDefines.xSize; c++)
		{
			if (this.cells[c, this.validBtm].tile != null)
			{
				startX = c;
				break;
			}
		}
		for (int k = 0; k < IngameDefines.xSize; k++)
		{
			for (int l = 0; l < IngameDefines.ySize; l++)
			{
				// Rotation relative to the corner: newX = relY + startX, newY = width - 1 - relX +
				// startY. Example: with width 3, startX 1 and startY 0, cell (1, 0) maps to (1, 2)
				// and (3, 0) maps to (1, 0). Turning right moves (k, l) to (newX, newY); turning
				// left moves the cell at (newX, newY) back to (k, l).
				int relX = k - startX;
				int relY = l - startY;
				if (relX >= 0)
				{
					if (relY >= 0)
					{
						int newX = relY + startX;
						int newY = this.levelData.width - 1 - relX + startY;
						if (newX < IngameDefines.xSize)
						{
							if (newY < IngameDefines.ySize)
							{
								Block block = null;
								Tile tile = null;
								CellInfo cellInfo = null;
								Vector3 targetPos = Vector3.zero;
								if (rotateRight)
								{
									targetPos = Board.idxToPosition(newX, newY);
									cellInfo = this.cells[k, l];
									cellInfo.x = newX;
									cellInfo.y = newY;
									block = this.cells[k, l].block;
									tile = this.cells[k, l].tile;
								}
								else
								{
									targetPos = Board.idxToPosition(k, l);
									cellInfo = this.cells[newX, newY];
									cellInfo.x = k;
									cellInfo.y = l;
									block = this.cells[newX, newY].block;
									tile = this.cells[newX, newY].tile;
								}
								// CellInfo objects are moved, not copied. Their x and y are
								// rewritten so each object's own coordinates match its new slot.
								newCells[cellInfo.x, cellInfo.y] = cellInfo;
								if (tile != null)
								{
									tile.PlayMove(targetPos, this.blockDropTime);
								}
								if (block != null)
								{
									block.PlayMove(targetPos, this.blockDropTime, false, false);
								}
								// Conveyor tiles get the rotated direction in both the cell data
								// and the tile sprite.
								if (cellInfo != null && (int)cellInfo.tileKind >= 5 && (int)cellInfo.tileKind <= 8)
								{
									TileType type = EnumUtility.rotateConveyTile(cellInfo.tileKind, rotateRight);
									this.SetConveyerPosition(newCells, cellInfo.x, cellInfo.y, type);
									cellInfo.tile.setSprite(type);
								}
							}
						}
					}
				}
			}
		}
		// The new grid replaces cells before the wait, so code running during the animation
		// already sees the rotated layout.
		this.cells = newCells;
		yield return new WaitForSeconds(this.blockDropTime);
		this.setupBorderSprite();
	}

	/// <summary>
	/// Random row inside the map, from mapYUnderIdx to mapYUnderIdx + mapHeight - 1.
	/// </summary>
	public int getRandomYIdx()
	{
		return UnityEngine.Random.Range(this.mapYUnderIdx, this.mapYUnderIdx + this.mapHeight);
	}

	/// <summary>
	/// True when any cell of row yIdx holds ELECMON_G; an off-grid row yields false.
	/// </summary>
	public bool isElecmonGExist(int yIdx)
	{
		for (int i = 0; i < IngameDefines.xSize; i++)
		{
			CellInfo cellInfo = this.getCellInfo(i, yIdx);
			if (cellInfo != null)
			{
				if (cellInfo.dolKind == EN_DOL.ELECMON_G)
				{
					return true;
				}
			}
		}
		return false;
	}
}
