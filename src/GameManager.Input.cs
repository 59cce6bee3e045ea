/*
 * Handles board input and the bookkeeping for line bursts. A drag builds a route through
 * shapeManager. A completed route passes GenDolByDraw, which places blocks, checks the lines they
 * touch for bursts, and onDrawSuccess then spends a turn and advances the shape queue. Items such
 * as the hammer, color bomb, thunder and block change switch game state and a dimmed overlay, and
 * the layer helpers move objects in front of that overlay and later back. PrepareBurst resets the
 * shared burst collections (mBurstLine, mBurstPos, mBurstHash and the bomb sets), which
 * CheckBurstIter and CheckDolBurst then fill and SlideAllDown reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Goes through every queued trigger entry: the key is a board index and the value is the
    /// GenInfo to build. Each targetable cell gets a compound block and a castanets effect. Dry-ice
    /// cells next to that position are then burst with a delay.
    /// </summary>
    private void CheckGenCasual(int cmbCount)
    {
        // With nothing queued, the method returns before touching the board.
        if (mTriggerBursts.Count <= 0)
        {
            return;
        }
        foreach (DictionaryEntry dictionaryEntry in mTriggerBursts)
        {
            Vector2 vector = (Vector2)dictionaryEntry.Key;
            GenInfo genInfo = (GenInfo)dictionaryEntry.Value;
            // The Vector2 key holds float coordinates, and they are truncated to cell indices
            // here.
            int num = (int)vector.x;
            int num2 = (int)vector.y;
            if (this.board.AbleToTarget(vector))
            {
                this.board.GenCompoundBlock(num, num2, genInfo, false, false);
                GameObject gameObject = EffectHelper.instantiateEffect("Destroy_block_castanets");
                gameObject.transform.localPosition = Board.idxToPosition(num, num2);
            }
            // Checking num2 against yMax keeps the read of num2 + 1 inside the column. A dry-ice
            // cell with a block above it bursts in DELAY mode.
            if (num2 < this.board.yMax && this.board.cells[num, num2].dolKind == EN_DOL.DRYICE && this.board.cells[num, num2 + 1].block != null)
            {
                this.BurstGem(num, num2, EN_BSTSQ.DELAY);
            }
            // Checking num2 > 0 keeps num2 - 1 from going negative. A firm dry-ice cell directly
            // below is burst as well.
            if (num2 > 0 && this.board.cells[num, num2 - 1].dolKind == EN_DOL.DRYICE && this.board.cells[num, num2 - 1].dolStat == EN_DSTAT.FIRM)
            {
                this.BurstGem(num, num2 - 1, EN_BSTSQ.DELAY);
            }
        }
    }

    /// <summary>
    /// Drops blocks in each column by the number of burst lines below them. The scan starts at
    /// mBurstLine[0], taken as the lowest burst line, and runs to validTop. It returns true
    /// whenever any line burst, even if nothing moved, and false only when mBurstLine is empty.
    /// </summary>
    private bool SlideAllDown()
    {
        if (mBurstLine.Count <= 0)
        {
            return false;
        }

        bool flag = false;
        for (int num = 0; num < IngameDefines.xSize; num++)
        {
            // moveCnt counts the burst lines already passed in this column. That count is the drop
            // distance handed to FindSlideTarget.
            int moveCnt = 0;
            for (int num2 = (int)mBurstLine[0]; num2 <= board.validTop; num2++)
            {
                CellInfo cellInfo = board.getCellInfo(num, num2);
                // Stuck cells stay where they are. A stuck neutron loses its stuck flag here, so
                // it is free on a later slide.
                if (board.IsCellStuck(num, num2))
                {
                    if (cellInfo.dolKind == EN_DOL.NEUTRON)
                    {
                        cellInfo.stuck = false;
                    }
                }
                else if (cellInfo.block != null && moveCnt > 0)
                {
                    // FindSlideTarget answers with a destination row, or -1 when no move is
                    // possible (logged below).
                    int tgt = board.FindSlideTarget(num, num2, moveCnt);
                    if (tgt >= 0)
                    {
                        CellInfo tgtCell = board.getCellInfo(num, tgt);
                        List<CellInfo> passCellList = null;
                        // A destination with a negative layer is not a resting cell.
                        // FindPassingDown moves tgt further down by ref and returns the cells the
                        // block passes through.
                        if (tgtCell.layer < 0)
                        {
                            Logger.Log("tgt : " + tgt);
                            passCellList = board.FindPassingDown(num, ref tgt);
                        }
                        if (tgt >= 0)
                        {
                            if (passCellList != null && passCellList.Count > 0)
                            {
                                foreach (CellInfo cellInfo1 in passCellList)
                                {
                                    Tile tile = cellInfo1.tile;
                                    tile.playPassingAnimation();
                                }
                                // A falling dol is made firm before its passing animation starts.
                                if (cellInfo.dolStat == EN_DSTAT.FALL)
                                {
                                    this.MakeDolFirm(num, num2, this.board.cells[num, num2].dolID, 0);
                                }
                                cellInfo.block.doPassingAnimation(Board.idxToPosition(new Vector2((float)num, (float)tgt)));
                            }
                            else
                            {
                                cellInfo.block.PlayMove(Board.idxToPosition(num, tgt), this.board.blockDropTime, false, false);
                            }

                            // The arguments give the destination (num, tgt) first and the source
                            // (num, num2) second. The cell data moves at once, while the animation
                            // plays on its own.
                            this.board.MoveCell(num, tgt, num, num2);
                            flag = true;
                        }
                    }
                    else
                    {
                        Logger.Log("tgt -1");
                    }
                }
                // The increment comes after the row is handled, so a burst row does not count
                // toward its own drop. Example: burst lines {3, 5}. A block on row 4 drops by 1,
                // and a block on row 6 drops by 2.
                if (mBurstLine.Contains(num2))
                {
                    moveCnt++;
                }
            }
        }
        // The drop sound plays only if at least one block moved.
        if (flag)
        {
            SoundManager.instance.PlaySound("game_block_down", false, 0f, true);
        }
        return true;
    }

    /// <summary>
    /// Shows the combo number with digit sprites taken from the combo effect. The point argument is
    /// not read.
    /// </summary>
    private IEnumerator DisplayComboRoutine(int point)
    {
        GameObject effect = EffectHelper.instantiateEffect("Combo_text_motion");
        string comboStr = comboCount.ToString();
        // With two or more digits, the extra "(1)" sprite shows comboStr[0] and the original
        // sprite shows comboStr[1], and both are moved to fit. Example: comboCount 12 gives
        // combo_txt_1 and then combo_txt_2. Only these two characters are read.
        if (comboStr.Length >= 2)
        {
            UISprite spriteNum1 = effect.transform.Find("Text_comboNum_99").GetComponent<UISprite>();
            UISprite comboText = effect.transform.Find("Text_combo").GetComponent<UISprite>();
            UISprite spriteNum0 = effect.transform.Find("Text_comboNum_99 (1)").GetComponent<UISprite>();
            spriteNum1.transform.localPosition = new Vector3(-0.173f, 0.035f, 0);
            comboText.transform.localPosition = new Vector3(0.02f, 0, 0);
            spriteNum0.gameObject.SetActive(true);
            spriteNum0.spriteName = string.Format("combo_txt_{0}", comboStr[0]);
            spriteNum1.spriteName = string.Format("combo_txt_{0}", comboStr[1]);
        }
        else
        {
            UISprite comboNumText = effect.transform.Find("Text_comboNum_99").GetComponent<UISprite>();
            comboNumText.spriteName = string.Format("combo_txt_{0}", comboStr[0]);
        }

        // Combos above 2 hold the coroutine for 0.3 s before the final frame yield.
        if (comboCount > 2)
        {
            yield return new WaitForSeconds(0.3f);
        }
        yield return null;
    }

    /// <summary>
    /// Plays the nuclear blast around nuclearPos. It marks a five-row band, fires the line and
    /// cymbal effects, splash-bursts the rows within two of the pivot, and breaks every farther
    /// cell in the valid range. flagNuclearBurst is cleared only after the last wait.
    /// </summary>
    private IEnumerator NuclearBurstRoutine()
    {
        int pivotY = (int)nuclearPos.y;
        ArrayList burstLines = new ArrayList();
        ArrayList burstPos = new ArrayList();

        for (int line = 0; line < 5; ++line)
        {
            // The band is pivotY - 2 to pivotY + 2, clipped to validBtm..validTop. Example: pivotY
            // 5 gives rows 3 through 7.
            int currLine = pivotY - 2 + line;
            if (currLine >= board.validBtm && currLine <= board.validTop)
            {
                burstLines.Add(currLine);
                for (int j = 0; j < IngameDefines.xSize; j++)
                {
                    CellInfo cellInfo = board.getCellInfo(j, currLine);
                    // Only cells with a tile count toward the destroy effect. Blocks among them
                    // start the BORN animation and add a splash.
                    if (cellInfo.tile != null)
                    {
                        burstPos.Add(new Vector2((float)j, (float)currLine));
                        if (cellInfo.block != null)
                        {
                            // While the dimmed overlay is up, blocks move to the ForDimmed layer
                            // so the animation stays visible above it.
                            if (isDimmedMode())
                            {
                                setFrontLayer(cellInfo.block.gameObject, true);
                            }
                            cellInfo.block.setBlockAnimation(BlockAnimationState.BORN, false);
                            AddSplash(new Vector2((float)j, (float)currLine));
                        }
                    }
                }
            }
        }
        yield return new WaitForSeconds(0.2f);
        doLineDestroyEffect(burstLines, burstPos, true);

        yield return new WaitForSeconds(0.1f);
        SymbalsEffect(nuclearPos);

        yield return new WaitForSeconds(0.2f);
        // The pivot row bursts first. The loop that follows steps outward one distance k at a
        // time, handling the row above and the row below.
        for (int j = 0; j < IngameDefines.xSize; j++)
        {
            BurstGem(j, pivotY, EN_BSTSQ.SPLASH);
        }
        for (int k = 1; k < IngameDefines.ySize; k++)
        {
            for (int j = 0; j < IngameDefines.xSize; j++)
            {
                if (pivotY + k <= board.validTop)
                {
                    // Rows one or two away from the pivot get a SPLASH burst. Rows three or more
                    // away are broken directly.
                    if (k < 3)
                    {
                        BurstGem(j, pivotY + k, EN_BSTSQ.SPLASH);
                    }
                    else
                    {
                        // tempDolId-- passes the current value and then decrements it, so each
                        // BreakCell call gets a distinct id. A castanets particle appears only
                        // when the cell actually broke.
                        bool exploded = board.BreakCell(j, pivotY + k, board.tempDolId--);
                        if (exploded) { EffectHelper.instantiateEffect("Particle_castanets_idle").transform.localPosition = Board.idxToPosition(j, pivotY + k); }
                    }
                }
                // Rows below the pivot follow the same rule and are bounded by validBtm.
                if (pivotY - k >= board.validBtm)
                {
                    if (k < 3)
                    {
                        BurstGem(j, pivotY - k, EN_BSTSQ.SPLASH);
                    }
                    else
                    {
                        bool exploded = board.BreakCell(j, pivotY - k, board.tempDolId--);
                        if (exploded) { EffectHelper.instantiateEffect("Particle_castanets_idle").transform.localPosition = Board.idxToPosition(j, pivotY - k); }
                    }
                }
            }
        }
        yield return new WaitForSeconds(0.3f);
        flagNuclearBurst = false;
        yield break;
    }

    /// <summary>
    /// Spawns the nuclear bomb effect at a board index. While dimmed, it moves onto the dimmed UI
    /// layer so it draws above the overlay.
    /// </summary>
    private void SymbalsEffect(Vector2 pos)
    {
        GameObject cymbal = EffectHelper.instantiateEffect("Item_Nuclearbomb");
        if (isDimmedMode())
        {
            setFrontUILayer(cymbal, true);
        }
        cymbal.transform.localPosition = Board.idxToPosition(pos);
    }

    // 라인별로 소멸 체크를 함, idx부터 대상 라인 검사.
    // 폭탄 처리 대상인지의 여부만 검사, 실제 폭탄 처리는 한번에 일괄로 함.
    private int CheckBurstIter(int idx)
    {
        // Each call records at most one line. It returns the row after that line so the caller can
        // resume there, or -1 once no row from idx upward bursts. Example: with rows 2 and 4 full,
        // calls from 0, then 3, then 5 return 3, 5 and -1. This keeps mBurstLine in ascending
        // order.
        for (int num = idx; num < IngameDefines.ySize; num++)
        {
            if (TestBurstOneLine(num))
            {
                for (int i = 0; i < IngameDefines.xSize; i++)
                {
                    // Every cell of a bursting line goes through CheckDolBurst, which registers
                    // bombs and burst positions.
                    this.CheckDolBurst(i, num);
                }
                mBurstLine.Add(num);
                return num + 1;
            }
        }
        return -1;
    }

    /// <summary>
    /// Ignores empty cells. Bomb kinds, including NUCLEAR, are also queued through addBomb. Every
    /// non-empty cell is added to the burst positions.
    /// </summary>
    private void CheckDolBurst(int x, int y)
    {
        Block b = board.getBlock(x, y);
        if (b == null)
        {
            return;
        }

        EN_DOL dolKind = b.dolKind;
        Vector2 pos = new Vector2(x, y);
        switch (dolKind)
        {
            case EN_DOL.NUCLEAR:
            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_CUBE:
            case EN_DOL.BOMB_SUPER:
            case EN_DOL.BOMB_THREEVERT:
                this.addBomb(pos, dolKind);
                break;
            default:
                break;
        }
        this.AddToBurstPos(pos);
    }

    /// <summary>
    /// mBurstHash is the duplicate check, and mBurstPos keeps insertion order. A position reached
    /// twice, for example by a line and a bomb, is therefore stored once.
    /// </summary>
    private void AddToBurstPos(Vector2 pos)
    {
        if (mBurstHash.Contains(pos))
        {
            return;
        }
        mBurstHash.Add(pos, pos);
        mBurstPos.Add(pos);
    }

    /// <summary>
    /// Resets the per-burst state before a new evaluation. With first false, mThunderBlocks is kept
    /// while the other collections, the stuck flags and producingCnt are reset.
    /// </summary>
    private void PrepareBurst(bool first = true)
    {
        if (first)
        {
            this.mThunderBlocks.Clear();
        }
        producingCnt = 0;
        for (int i = 0; i < IngameDefines.xSize; i++)
        {
            this.arrStuck[i] = false;
        }
        mBurstLine.Clear();
        mBurstPos.Clear();
        mBurstHash.Clear();
        mBurstSplashPos.Clear();
        mBurstNeutronHash.Clear();

        clearBomb();
    }

    /// <summary>
    /// Empties the three bomb-tracking collections. PrepareBurst calls it as part of every reset.
    /// </summary>
    private void clearBomb()
    {
        mBombHash.Clear();//폭탄 검사용 해시
        mBombCurrPos.Clear();//하나하나 검사하는 블록
        mBombNextPos.Clear();//다음에 검사할 블록
    }

    // 그려진 영역에서 소멸되는 라인수를 리턴
    private int GetDrawingDolBurstCnt()
    {
        // mTestBurstLine makes sure each row of the route is tested only once. Example: route rows
        // 3, 3 and 4 test row 3 and row 4 a single time each.
        this.mTestBurstLine.Clear();
        int num = 0;
        for (int i = 0; i < shapeManager.drawIdx; i++)
        {
            Vector2 vector = shapeManager.drawRoute[i];
            int num2 = (int)vector.y;
            if (!this.mTestBurstLine.Contains(num2))
            {
                if (this.TestBurstOneLine(num2))
                {
                    num++;
                }
                this.mTestBurstLine.Add(num2);
            }
        }
        return num;
    }

    /// <summary>
    /// Returns false as soon as any route cell already holds a block. An empty route (drawIdx 0)
    /// returns true.
    /// </summary>
    public bool isEmptyBlockWithDrawRoute()
    {
        for (int i = 0; i < shapeManager.drawIdx; i++)
        {
            Vector2 idx = shapeManager.drawRoute[i];
            if (board.getBlock(idx) != null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Puts drawingBlocks[i] on the cell at drawRoute[i]. All blocks of one shape share the current
    /// statGenID, and the increment afterwards gives the next shape a new id. The cells now own the
    /// blocks, which is why the drawing list is cleared. The cnst argument is not read.
    /// </summary>
    private void createBlockByDrawRoute(EN_CNST cnst)
    {
        for (int i = 0; i < shapeManager.drawIdx; i++)
        {
            Vector2 idx = shapeManager.drawRoute[i];
            Block b = shapeManager.drawingBlocks[i];
            
            b.InitPosition(Board.idxToPosition(idx));
            board.cells[(int)idx.x, (int)idx.y].setBlock(b, board.statGenID, b.dolKind, false, false);
        }
        board.statGenID++;
        shapeManager.drawingBlocks.Clear();
    }

    /// <summary>
    /// Refuses to build when no turns remain or when any route cell is occupied; nothing is placed
    /// in either case. The first successful draw also switches the game to GS_PLAY.
    /// </summary>
    private bool GenDolByDraw(EN_CNST cnst)
    {
        if (statistics.RemainTurnCount <= 0)
        {
            return false;
        }
        if (!this.isEmptyBlockWithDrawRoute())
        {
            return false;
        }
        this.createBlockByDrawRoute(cnst);
        if (!flagFirstDraw)
        {
            SetFirstDraw();
        }
        return true;
    }

    private void SetFirstDraw()
    {
        flagFirstDraw = true;
        ChangeGameStatus(GameState.GS_PLAY);
    }

    /// <summary>
    /// Keeps exactly one previous state, so revertGameStatus can step back only once.
    /// </summary>
    public void ChangeGameStatus(GameState toStat)
    {
        this.prevState = this.gameState;
        this.gameState = toStat;
    }

    /// <summary>
    /// Places a single-cell shape. The first switch builds only the listed kinds and returns false
    /// for the rest, resetting the route if building fails. The second switch decides whether the
    /// placement is checked for bursts.
    /// </summary>
    public bool DrawSingleObj()
    {
        EN_CNST selectedCnst = shapeManager.GetSelectedCnst(shapeManager.optCnst);
        switch (selectedCnst)
        {
            case EN_CNST.SG:
            case EN_CNST.BOMB_HORZ:
            case EN_CNST.BOMB_VERT:
            case EN_CNST.BOMB_CUBE:
            case EN_CNST.BOMB_SUPER:
            case EN_CNST.BOMB_THREEVERT:
            case EN_CNST.JELLY:
            case EN_CNST.D1:
                if (!this.GenDolByDraw(selectedCnst))
                {
                    shapeManager.ResetDraw(false);
                    return false;
                }
                break;
            default:
                return false;
        }
        switch (selectedCnst)
        {
            case EN_CNST.BOMB_HORZ:
            case EN_CNST.BOMB_VERT:
            case EN_CNST.BOMB_CUBE:
            case EN_CNST.BOMB_SUPER:
            case EN_CNST.BOMB_THREEVERT:
                // Bomb kinds are checked only once the drawing is firm, and they never reset the
                // combo.
                if (this.CheckDrawingDolFirm())
                {
                    this.CheckBurstDrawing(selectedCnst);
                }
                break;
            case EN_CNST.JELLY:
                // JELLY is checked for bursts without the firmness test.
                this.CheckBurstDrawing(selectedCnst);
                break;
            case EN_CNST.SG:
            case EN_CNST.D1:
                if (this.CheckDrawingDolFirm())
                {
                    int num = this.CheckBurstDrawing(selectedCnst);
                    // A plain or D1 block that clears no line ends the current combo.
                    if (num == 0)
                    {
                        this.resetCombo();
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// True only while fever time is positive and no item option is selected.
    /// </summary>
    private bool processFever()
    {
        if (feverTime <= 0f)
        {
            return false;
        }
        if (shapeManager.optCnst != EN_OPT.NA)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Decides how the hammer's target bursts. Bombs are queued for the bomb pass and also added to
    /// the splash list. Red and blue crackers burst as SINGLE, and every other kind bursts as
    /// SPLASH.
    /// </summary>
    private void processAllHammerBurst(Vector2 _idx, EN_DOL _dolKind)
    {
        switch (_dolKind)
        {
            case EN_DOL.NUCLEAR:
            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_CUBE:
            case EN_DOL.BOMB_SUPER:
            case EN_DOL.BOMB_THREEVERT:
                this.addBomb(_idx, _dolKind);
                mBurstSplashPos.Add(_idx);
                break;
            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
                this.BurstGem(_idx, EN_BSTSQ.SINGLE);
                break;
            default:
                this.BurstGem(_idx, EN_BSTSQ.SPLASH);
                break;
        }
    }

    /// <summary>
    /// A hammer or color bomb already in progress blocks further taps. Invalid indexes and empty
    /// cells are ignored as well.
    /// </summary>
    private void processItemForBlock(Vector2 idx)
    {
        if (b_usingHammer)
        {
            return;
        }

        if (b_usingColorBomb)
        {
            return;
        }

        if (!board.ValidIndex(idx))
        {
            return;
        }

        CellInfo ci = board.getCellInfo(idx);
        if (ci.block == null)
        {
            return;
        }

        switch (shapeManager.optCnst)
        {
            case EN_OPT.HAMMER:
                // Setting b_usingHammer at once locks out taps during the 0.2 s delay, and the
                // callback clears it again.
                b_usingHammer = true;
                Vector3 effectPos = Board.idxToPosition(idx);
                // The board position is multiplied per axis by uiRoot's local scale before the UI
                // hammer effect is spawned there.
                effectPos.x *= uiRoot.localScale.x;
                effectPos.y *= uiRoot.localScale.y;
                effectPos.z *= uiRoot.localScale.z;
                GameObject minihammerEffect = EffectHelper.instantiateEffect("Item_minihammer_UI", effectPos);
                UIManager.instance.DelayOperation(0.2f, delegate
                {
                    setDimmedMode(false);
                    bottomUI.ItemUseSuccess("IT_MINIHAM");
                    PrepareBurst(true);
                    // ci is captured, so the block kind is read when the delayed callback runs,
                    // not when the tap happened.
                    processAllHammerBurst(idx, ci.block.dolKind);
                    EndAllHammerBurst();
                    b_usingHammer = false;
                });
                break;
            case EN_OPT.COLOR_BOMB:

                // Kinds from BOMB_CUBE upward in the enum order cannot choose a color. Such a tap
                // does nothing.
                if (ci.block.dolKind >= (EN_DOL.BOMB_CUBE))
                {
                    return;
                }

                this.colorBombType = ci.block.dolKind;

                // The color bomb starts only if some cell matches the color; if none does, the
                // tap is ignored.
                for (int x = IngameDefines.xSize - 1; x >= 0; x--)
                {
                    for (int y = IngameDefines.ySize - 1; y >= 0; y--)
                    {
                        if (board.cells[x, y].dolKind.isEqualDolColor(colorBombType))
                        {
                            b_usingColorBomb = true;
                            StartCoroutine(processColorBomb(idx));
                            return;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Extends the drawn route by one cell per qualifying drag step. Each check that fails either
    /// returns, keeping the route, or resets the whole route. A route that CheckRoute reports as
    /// complete is turned into blocks.
    /// </summary>
    public void onDragging(Vector3 worldPosition)
    {
        if (this.shapeManager == null)
        {
            return;
        }
        if (!this.shapeManager.isValidDragging())
        {
            return;
        }
        Vector2 vector = Board.positionToIdx(worldPosition); //드래그하고 있는 tyle.

        // An empty crystal cell only shows the impossible-drawing X. The drag goes on to the
        // checks below.
        if (vector.x >= 0 && vector.x < IngameDefines.xSize && vector.y >= 0 && vector.y < IngameDefines.ySize &&
            board.cells[(int)vector.x, (int)vector.y].subType == EN_SUB.CRYSTAL &&
            board.cells[(int)vector.x, (int)vector.y].dolStat == EN_DSTAT.NONE)
        {
            GameObject effectblock = EffectHelper.getEffectPreset("Block_impossible_drawing");
            effectblock.transform.localPosition = Board.idxToPosition(vector.x, vector.y);
            GameObject X = effectblock.transform.Find("X_On").gameObject;
            X.SetActive(true);
        }

        // During the tutorial, rows outside the current step's allowed rows are ignored without
        // resetting the route.
        if (!checkTutorialInputBlock(vector))
        {
            return;
        }

        float num = this.shapeManager.computeDrawDistance(vector);
        if (num != 1f) //현재 타일이랑 그 전 타일이랑 떨어져 있냐?
        {
            return;
        }
        // A cell AbleToDraw rejects is ignored without resetting the route.
        if (!this.board.AbleToDraw(vector))
        {
            return;
        }
        Vector2 prevDrawIdx = this.shapeManager.getPrevDrawIdx(); //그 전 타일(블록의 마지막 타일)
        CellInfo cellInfo = this.board.cells[(int)prevDrawIdx.x, (int)prevDrawIdx.y];
        CellInfo cellInfo2 = this.board.cells[(int)vector.x, (int)vector.y];
        if (cellInfo.layer != cellInfo2.layer) //그 전 타일과 다음 타일의 레이어가 다르냐?
        {
            this.shapeManager.ResetDraw(false);
            return;
        }
        // A step that isValidDraw rejects cancels the whole route, not just this step.
        if (!this.shapeManager.isValidDraw(vector))
        {
            this.shapeManager.ResetDraw(false);
            return;
        }
		
		shapeManager.AddDrawPos(vector, false);
        processTutorialOnDraw();
        // FAIL throws the route away. Any other result plays the draw sound, and only TRUE means
        // the shape is complete.
        EN_ROUTE en_ROUTE = this.shapeManager.CheckRoute();
        if (en_ROUTE == EN_ROUTE.FAIL)
        {
            this.shapeManager.ResetDraw(false);
            Logger.Log("dragging fail!!!");
			return;
        }

        SoundManager.instance.PlaySound(getSoundFilename(), false, 0f, true);

        if (en_ROUTE == EN_ROUTE.TRUE)
        {
            EN_CNST selectedCnst = this.shapeManager.GetSelectedCnst(this.shapeManager.optCnst);
            bool flag2 = this.GenDolByDraw(selectedCnst);
            if (!flag2)
            {
                Logger.Log("gen dol fail.");
                this.shapeManager.ResetDraw(false);
            }
            else
            {
                switch (selectedCnst)
                {
                    case EN_CNST.I2:
                    case EN_CNST.DB:
                        // statGenID - 1 is the id just given to these blocks, because
                        // createBlockByDrawRoute increments it after placing them. The last
                        // argument is 1, 2, 3 or 4 depending on the shape group, and other shapes
                        // add no info.
                        this.shapeManager.AddCnstDrawInfo(this.board.statGenID - 1, selectedCnst, 0, 1);
                        break;
                    case EN_CNST.I3:
                    case EN_CNST.O4:
                    case EN_CNST.V3:
                        this.shapeManager.AddCnstDrawInfo(this.board.statGenID - 1, selectedCnst, 0, 2);
                        break;
                    case EN_CNST.J4:
                    case EN_CNST.L4:
                    case EN_CNST.O6:
                    case EN_CNST.S4:
                    case EN_CNST.U5:
                    case EN_CNST.Z4:
                    case EN_CNST.J5:
                    case EN_CNST.L5:
                        this.shapeManager.AddCnstDrawInfo(this.board.statGenID - 1, selectedCnst, 0, 3);
                        break;
                    case EN_CNST.S5:
                    case EN_CNST.Z5:
                        this.shapeManager.AddCnstDrawInfo(this.board.statGenID - 1, selectedCnst, 0, 4);
                        break;
                }

                int num2 = 0;
                // As with single blocks, bursts are checked only once the drawing is firm. A firm
                // draw that clears nothing resets the combo.
                if (this.CheckDrawingDolFirm())
                {
                    num2 = this.CheckBurstDrawing(selectedCnst);
                    if (num2 == 0)
                    {
                        this.resetCombo();
                    }
                }
                Logger.Log("CheckBurstDrawing: " + num2);

                onDrawSuccess();
            }
        }
    }

    /// <summary>
    /// Settles a successful draw. An item draw clears the option without spending a turn or
    /// shifting the queue. A normal draw spends one turn when turns are finite and the shape
    /// counts, then shifts the queue.
    /// </summary>
    private void onDrawSuccess()
    {
        processTutorialOnDrawSuccess();
        // The swap count drops only on the first success after b_SwapDrawFlag was cleared. The
        // swap UI is hidden once the count reaches zero.
        if (!blockUI.b_SwapDrawFlag)
        {
            GlobalDataManager.swap_Count--;

            if (GlobalDataManager.swap_Count <= 0)
            {
                this.blockUI.HideSwapUI();
            }

            this.blockUI.b_SwapDrawFlag = true;
        }
        if (this.shapeManager.optCnst != EN_OPT.NA)
        {
            this.shapeManager.ClearOptCnst();
        }
        else
        {
            if (this.statistics.RemainTurnCount < IngameDefines.INFINITE_TURN && this.shapeManager.IsCurrentCnstSubTurn())
            {
                this.statistics.addUsedTurnCount(1);
                this.statistics.addRemainTurnCount(-1);
                this.blockUI.setTurnCount(this.statistics.RemainTurnCount);
            }
            this.shapeManager.ShiftCnstQ();
        }
        this.shapeManager.refreshNextblockSprite();
        this.shapeManager.ResetDraw(true);
        // turnConsume flips on every success. When it goes from false to true, the used-turn count
        // is saved in preUseTurnCount. Example: success 1 sets it and saves the count, and success
        // 2 clears it.
        if (turnConsume)
        {
            turnConsume = false;
        }
        else
        {
            preUseTurnCount = this.statistics.UsedTurnCount;
            turnConsume = true;
        }
    }

    /// <summary>
    /// Lifting the finger drops any unfinished route. It also returns the TOUCH status to READY,
    /// while other statuses, such as BLOCK set by pause, are left alone.
    /// </summary>
    public void onTouchEnd(Vector3 worldPosition)
    {
        if (this.drawHelper != null)
        {
            this.drawHelper.LastTouchTime = Time.time;
            this.drawHelper.showOffHelper();
        }
        if (shapeManager != null)
        {
            shapeManager.ResetDraw(false);
            if (this.shapeManager.inputStatus == IN_STAT.TOUCH)
            {
                this.shapeManager.inputStatus = IN_STAT.READY;
            }
        }
    }

    private void refreshTimeUI()
    {
        this.timeUI.SetTimeUI(this.statistics.remainTime);
    }

    public void refreshScoreUI()
    {
        // The score is cast to int and shown against the three-star threshold.
        this.scoreUI.SetScore((int)this.statistics.lastScore, this.levelData.star3point);
    }

    /// <summary>
    /// Moves the button back to the normal UI layer and toggles it off and on. Then it undims, sets
    /// input to READY, and starts the chosen item.
    /// </summary>
    public void onItemClick(EN_OPT opt, GameObject btn)
    {
        setFrontUILayer(btn, false);
        btn.SetActive(false);
        btn.SetActive(true);
        shapeManager.inputStatus = IN_STAT.READY;
        setDimmedMode(false);
        switch (opt)
        {
            case EN_OPT.SINGLE:
                this.shapeManager.singleBlockSet();
                break;
            case EN_OPT.HAMMER:
                shapeManager.miniHammerSet();
                break;
            case EN_OPT.BLOCK_CHANGE:
                this.onBlockChangeProcess();
                break;
            case EN_OPT.THUNDER:
                this.onThunderProcess();
                break;
            case EN_OPT.COLOR_BOMB:
                shapeManager.colorBombSet();
                break;
        }
    }

    /// <summary>
    /// Enters GS_THUNDER. A swept board shows a popup instead, in GS_MENU, whose OK restores input
    /// and GS_PLAY. Otherwise THUNDER becomes the option until the tip closes, and then the
    /// previous option is put back, or the option is cleared if there was none.
    /// </summary>
    public void onThunderProcess()
    {
        ChangeGameStatus(GameState.GS_THUNDER);
        if (board.isSweeped())
        {
            ChangeGameStatus(GameState.GS_MENU);
            PopupSystem popupSystem = PopupManager.instance.Open<PopupSystem>();
            popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, delegate (GameObject obj)
            {
                shapeManager.inputStatus = IN_STAT.READY;
                this.setDimmedMode(false);
                setFrontUILayer(blockUI.getNextBlockObject(), false);
                ChangeGameStatus(GameState.GS_PLAY);
            });
            popupSystem.SetSystemText("IT_CTPWR_UNABLE");
            return;
        }

        blockUI.ShowItemUseDisplay(true);
        EN_OPT originOptCnst = EN_OPT.NA;
        if (shapeManager.optCnst != EN_OPT.NA)
        {
            originOptCnst = shapeManager.optCnst;
        }
        shapeManager.optCnst = EN_OPT.THUNDER;
        shapeManager.refreshNextblockSprite();
        setDimmedMode(true, true, true);
        this.bottomItemTipUI.gameObject.SetActive(true);
        this.bottomItemTipUI.ShowThunderTipUI(delegate
        {
            this.blockUI.ShowItemUseDisplay(false);
            if (originOptCnst != EN_OPT.NA)
            {
                shapeManager.optCnst = originOptCnst;
            }
            else
            {
                shapeManager.ClearOptCnst();
            }
            shapeManager.refreshNextblockSprite();
        });
    }

    /// <summary>
    /// Returns without change when isPocketEnable reports true. Otherwise it enters GS_POCKET_USE
    /// and brings the block and pocket UIs in front of the dim.
    /// </summary>
    public void onHoldProcess()
    {
        if (this.shapeManager.isPocketEnable())
        {
            return;
        }
        ChangeGameStatus(GameState.GS_POCKET_USE);
        this.pocketUI.showTip(true);
        setDimmedMode(true);
        setFrontUILayer(this.blockUI.gameObject, true);
        setFrontUILayer(this.pocketUI.gameObject, true);
    }

    /// <summary>
    /// Enters GS_CHANGE_BLOCK with a transparent dim. The item display is hidden again when the
    /// change tip closes.
    /// </summary>
    public void onBlockChangeProcess()
    {
        ChangeGameStatus(GameState.GS_CHANGE_BLOCK);
        this.blockUI.ShowItemUseDisplay(true);
        setDimmedMode(true, true, true);
        setFrontUILayer(blockUI.getNextBlockObject(), true);
        this.bottomItemTipUI.gameObject.SetActive(true);
        bottomItemTipUI.ShowChangeTipUI(delegate
        {
            this.blockUI.ShowItemUseDisplay(false);
        });
    }

    /// <summary>
    /// Ignored while an item is in use, or while the state comes before GS_PLAY in the enum order.
    /// Pausing opens the popup and blocks input after 0.3 s. Unpausing closes pauseUI at once and
    /// passes the callback along.
    /// </summary>
    public void setPause(bool isPause, Action _closeCallBack = null)
    {
        if (b_ItemUsing)
        {
            return;
        }

        if (this.gameState < GameState.GS_PLAY)
        {
            return;
        }
        this.pause = isPause;
        if (this.pause)
        {
            UIManager.instance.DelayOperation(0.3f, delegate
            {
                this.shapeManager.inputStatus = IN_STAT.BLOCK;
                this.pauseUI = PopupManager.instance.Open<PauseUI>();
            });
        }
        else
        {
            if (_closeCallBack != null)
            {
                PopupManager.instance.Close(this.pauseUI.gameObject, 0f, _closeCallBack);
            }
            else
            {
                PopupManager.instance.Close(this.pauseUI.gameObject, 0f, null);
            }
        }
    }

    /// <summary>
    /// Follows the dim image layer only. After setDimmedMode(true, false) the dim cameras are on
    /// but this still returns false.
    /// </summary>
    public bool isDimmedMode()
    {
        return this.dimmedLayer.activeSelf;
    }

    public void setDimmedMode(bool isDimmedMode, bool enableDimmedImg = true, bool b_AlphaZero = false)
    {
        // Both dim cameras follow the flag. The image layer follows it too, unless enableDimmedImg
        // forces it off below.
        this.dimmedTk2dCam.gameObject.SetActive(isDimmedMode);  
        this.dimmedUICam.gameObject.SetActive(isDimmedMode);
        this.dimmedLayer.SetActive(isDimmedMode);

        if (!enableDimmedImg)
        {
            this.dimmedLayer.SetActive(false);
        }

        // b_AlphaZero keeps the dim layers working but makes the overlay fully transparent. The
        // usual tint is black at alpha 0.686.
        if (b_AlphaZero)
        {
            this.dimmedLayer.transform.Find("Sprite").GetComponent<UISprite>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }
        else
        {
            this.dimmedLayer.transform.Find("Sprite").GetComponent<UISprite>().color = new Color(0f, 0f, 0f, 0.686f);
        }
    }

    public void setFrontLayer(GameObject obj, bool isDimmed)
    {
        // Game objects switch between the ForDimmed layer and Default. A block's extraEffect is
        // UI, so it goes through setFrontUILayer instead.
        int layer = 0;
        if (isDimmed)
        {
            layer = LayerMask.NameToLayer("ForDimmed");
        }
        else
        {
            layer = LayerMask.NameToLayer("Default");
        }

        GOHelper.setLayerRecursive(obj, layer);

        //block -> extraEffect.UI덩어리 일경우.
        Block block = obj.GetComponent<Block>();
        if (block != null && block.extraEffect != null)
        {
            setFrontUILayer(block.extraEffect, isDimmed);
        }
    }

    // 인자로 넘긴 obj 레이어를 설정
    // isDimmed : true = 전면 레이어로 설정
    public void setFrontUILayer(GameObject obj, bool isDimmed = true)
    {
        // Only the first parent seen is saved, so calling this again while in front cannot
        // overwrite it with forDimmedUIPanel. Entries are never removed. An object with no saved
        // parent only has its layer changed on restore.
        if (isDimmed)
        {
            int layer = LayerMask.NameToLayer("ForDimmedUI");
            //Set Layer
            GOHelper.setLayerRecursive(obj, layer);
            //Set Parent
            if (!this.originalParents.ContainsKey(obj))
            {
                this.originalParents.Add(obj, obj.transform.parent); // Save origianl parent
            }
            obj.transform.SetParent(forDimmedUIPanel);
            //Refresh
            GOHelper.toggleActiveTwice(obj);
        }
        else
        {
            int layer = LayerMask.NameToLayer("UI");
            GOHelper.setLayerRecursive(obj, layer);
            if (this.originalParents.ContainsKey(obj))
            {
                obj.transform.SetParent(originalParents[obj]); // set origianl parent
            }
            GOHelper.toggleActiveTwice(obj);
        }
    }

    //현 layer기준으로 인자로 넘긴 obj를 팝업 전면 or UI 레이어로 설정.

    public void setPopupLayer(GameObject obj, bool isDimmed)
    {
        // Works like setFrontUILayer, but moves the object under the popup front panel and keeps
        // its own parents map. Particle sort orders are raised by that panel's depth so they draw
        // at popup depth.
        if (isDimmed)
        {
            int layer = LayerMask.NameToLayer("PopupLayer");

            // Set Layer
            GOHelper.setLayerRecursive(obj, layer);

            // Set Parent
            if (!this.parents.ContainsKey(obj))
            {
                this.parents.Add(obj, obj.transform.parent); // Save origianl parent
            }
            obj.transform.SetParent(PopupManager.instance.frontPanel);

            //Set Rendering Order
            int sortOrder = PopupManager.instance.frontPanel.GetComponent<UIPanel>().depth;
            GOHelper.addParticleSortOrderRecursive(obj.transform, sortOrder); // set sortingOrder of particleSystem by settedDepth.

            GOHelper.toggleActiveTwice(obj);
        }
        else
        {
            int layer = LayerMask.NameToLayer("UI");
            GOHelper.setLayerRecursive(obj, layer);
            if (this.parents.ContainsKey(obj))
            {
                obj.transform.SetParent(this.parents[obj]); // set origianl parent
            }
            GOHelper.toggleActiveTwice(obj);
        }
    }

    /// <summary>
    /// Checks a block against the level goal. The range checks depend on enum order: MINERAL
    /// accepts TITANIUM and every later kind. Goals without their own case fall back to isTarget.
    /// </summary>
    private bool isBestTarget(EN_DOL dolKind)
    {
        switch (this.goal)
        {
            case EN_CND.BACT:
                if (dolKind >= EN_DOL.BAC1 && dolKind <= EN_DOL.BAC_PD_ARM)
                {
                    return true;
                }
                break;
            case EN_CND.BOSS:
                if (dolKind >= EN_DOL.BOSS1 && dolKind <= EN_DOL.BOSS6)
                {
                    return true;
                }
                break;
            case EN_CND.MINERAL:
                if (dolKind >= EN_DOL.TITANIUM)
                {
                    return true;
                }
                break;
            case EN_CND.TITANIUM:
                if (dolKind == EN_DOL.TITANIUM)
                {
                    return true;
                }
                break;
            case EN_CND.NEUTRON:
                if (dolKind == EN_DOL.NEUTRON)
                {
                    return true;
                }
                break;
            case EN_CND.URANIUM:
                if (dolKind == EN_DOL.URANIUM)
                {
                    return true;
                }
                break;
            default:
                if (isTarget(dolKind))
                {
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// True for the listed boss, bacteria, thunder, note, mineral, dry ice and producing kinds. All
    /// other kinds are false.
    /// </summary>
    private bool isTarget(EN_DOL dol)
    {
        switch (dol)
        {
            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:

            case EN_DOL.BAC1:
            case EN_DOL.BAC1_ARM:
            case EN_DOL.BAC2:
            case EN_DOL.BAC2_ARM:
            case EN_DOL.BAC3:
            case EN_DOL.BAC3_ARM:
            case EN_DOL.BAC4:
            case EN_DOL.BAC4_ARM:
            case EN_DOL.BAC5:
            case EN_DOL.BAC5_ARM:
            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_MV_ARM:
            case EN_DOL.BAC_PD:
            case EN_DOL.BAC_PD_ARM:

            case EN_DOL.THUNDER:
            case EN_DOL.MUSICNOTE:
            case EN_DOL.TITANIUM:
            case EN_DOL.DRYICE:
            case EN_DOL.URANIUM:
            case EN_DOL.NEUTRON:
            case EN_DOL.PRODUCING:
                return true;
            default:
                return false;
        }
    }

    public GameState getGameState()
    {
        return this.gameState;
    }

    /// <summary>
    /// ChangeGameStatus saves the current state first, so two reverts in a row swap back and forth.
    /// Example: PLAY then THUNDER, revert gives PLAY, and a second revert gives THUNDER.
    /// </summary>
    public void revertGameStatus()
    {
        this.ChangeGameStatus(this.prevState);
    }

    /// <summary>
    /// Outside the tutorial every cell is allowed. Step one allows rows validBtm and validBtm + 1,
    /// steps two and three allow validBtm + 2 and + 3, and any other step blocks everything.
    /// Example: validBtm 2 in step one allows rows 2 and 3.
    /// </summary>
    public bool checkTutorialInputBlock(Vector2 idx)
    {
        if (TutorialManager.type1Step == TutorialManager.Type1Step.noNeed)
        {
            return true;
        }

        if (TutorialManager.type1Step == TutorialManager.Type1Step.ingameDrawFirst)
        {
            if (idx.y == this.board.validBtm || idx.y == this.board.validBtm + 1)
            {
                return true;
            }
        }
        
        else if (TutorialManager.type1Step == TutorialManager.Type1Step.ingameDrawSecond)
        {
            if (idx.y == this.board.validBtm + 2 || idx.y == this.board.validBtm + 3)
            {
                return true;
            }
        }
        else if (TutorialManager.type1Step == TutorialManager.Type1Step.ingameDrawThird)
        {
            if (idx.y == this.board.validBtm + 2 || idx.y == this.board.validBtm + 3)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// During the tutorial, the blocks being drawn move onto the ForDimmed layer so they stay
    /// visible above the dim.
    /// </summary>
    public void processTutorialOnDraw()
    {
        if (TutorialManager.type1Step == TutorialManager.Type1Step.noNeed)
        {
            return;
        }

        foreach (Block block in this.shapeManager.drawingBlocks)
        {
            setFrontLayer(block.gameObject, true);
        }
    }

    /// <summary>
    /// During the tutorial, a finished draw hides every draw hint and advances the prologue one
    /// step.
    /// </summary>
    public void processTutorialOnDrawSuccess()
    {
        if (TutorialManager.type1Step == TutorialManager.Type1Step.noNeed)
        {
            return;
        }

        prologueUI.showBlockHighlight(false);
        prologueUI.showDrawI2(false);
        prologueUI.showDrawV3(false);
        prologueUI.showDrawO4(false);
        prologueUI.advanceStep();
    }
}
