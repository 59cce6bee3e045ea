/*
 * Runs the board's game loop: it loads the stage's supply rows, finds the playable area and supply
 * columns, moves falling pieces down one row per timed step, lands them, bursts full rows and
 * auto-burst blocks, and decides when the game ends. Update runs each frame once the state reaches
 * GS_INIT, ticks the time-limit countdown and calls processMoveBlock, which lands, drops and
 * matches in that order. All steps share the board cell grid, where a cell's dolStat goes from
 * FALL to FIRM. CheckSupplyBound and CheckSupplyColumn each read values the other writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// 게임의 진행상태(게임오버/ 클리어/ FEVER TIME 등)를 관리하는 게임매니져
/// </summary>
public partial class GameManager : MonoBehaviour
{
    //공급할 Supply 정보를 스테이지 데이터에서 읽어온다.
    void CheckSupplyBound()
    {
        // Only the first `width` columns are read, but the supply buffer and extensionCols are
        // sized for 8 columns.
        int width = levelData.width;
        int height = levelData.extensionHeight;

        // The buffer only grows. A shorter stage reuses the larger array, and sizeSupply, not the
        // array length, marks how many rows are live.
        if (height > sizeSupplyBuff)
        {
            mapSupply = new GenInfo[8, height];
            sizeSupplyBuff = height;
        }

        sizeSupply = height;

        bool randPosition = false;
        for (int x = 0; x < 8; x++)
            extensionCols[x] = false;

        // With no supply rows, every column stays marked as having no supply, and the position and
        // index setup below is skipped.
        if (sizeSupply == 0) return;

        bool stageCleared = Singleton<UIManager>.instance.Check_StageClear(GlobalDataManager.UserData.userCurStage);

        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // Rows are read upside down: with height 3, y = 0 reads file row 2 and y = 2 reads
                // file row 0.
                int srcY = height - y - 1;

                BlockType type = (BlockType)levelData.extensionType(x, srcY);
                byte grade = levelData.extensionGrade(x, srcY);
                EN_CNST cnst = EnumConverter.FileDataToBlock(type, grade);

                // Empty cells are skipped, so their mapSupply slot keeps whatever a previous stage
                // left in the reused buffer, so it is reset to the default first.
                if (cnst == default(EN_CNST))
                {
                    mapSupply[x, y] = default(GenInfo);
                    continue;
                }

                BlockOpt opt = (BlockOpt)levelData.extensionOption(x, srcY);
                BlockCap cap = (BlockCap)levelData.extensionCapsule(x, srcY);

                // Once the current stage has been cleared, coin boxes in the supply are replaced
                // by grade 1 junk.
                if (stageCleared && cnst == EN_CNST.COIN_BOX)
                {
                    cnst = EN_CNST.JUNK;
                    grade = 1;
                }

                mapSupply[x, y] = new GenInfo(cnst, grade, opt, cap);

                // Each flag is raised only by the first matching cell, with its index set to 0.
                // Because of the else-if, a cell that raises the moving flag does not also raise
                // the eating flag on the same pass.
                if (!board.flagMoving && EnumUtility.IsMovingObject(cnst))
                {
                    board.flagMoving = true;
                    board.movingIdx = 0;
                }
                else if (!board.flagEating && EnumUtility.IsEatingObject(cnst))
                {
                    board.flagEating = true;
                    board.eatingIdx = 0;
                }

                // A column counts as supplying once any of its cells holds a block.
                // CheckSupplyColumn uses this to decide which columns get an arrow.
                extensionCols[x] = true;

                if (!randPosition && GenInfo.OptRandPosition(opt))
                    randPosition = true;
            }

        // FILL_ANY and ITEM_ANY stop here, so they never widen the columns for random position and
        // never set idxSupply or the supply start position. TIME_ANY does not stop here.
        if (supplyType == EN_SUPPLY.FILL_ANY || supplyType == EN_SUPPLY.ITEM_ANY) return;

        // If any supply cell has the random-position option, every column up to width is opened
        // for supply, since its block may land anywhere.
        if (randPosition)
        {
            for (int x = 0; x < width; x++)
                extensionCols[x] = true;
        }

        // Bottom-fill supply is used from the last row down, so it starts at index sizeSupply - 1.
        // Every other type starts at row 0.
        if (supplyType == EN_SUPPLY.FILL_BTM)
            idxSupply = sizeSupply - 1;
        else
            idxSupply = 0;

        Logger.Log("supply type : " + supplyType);

        if (supplyType == EN_SUPPLY.FILL_BTM || supplyType == EN_SUPPLY.ITEM_BTM || supplyType == EN_SUPPLY.TIME_BTM)
        {
            // The spawn height comes from board.validBtm or board.validTop, so those bounds must
            // already hold this board's values when this runs.
            float btmY = Board.idxToPosition(new Vector2(0, board.validBtm)).y;
            Logger.Log("btm y : " + btmY);
            Block.InitSupplyPos(btmY);
        }
        else
        {
            Logger.Log(board.yMax);
            float topY = Board.idxToPosition(new Vector2(0, board.validTop)).y;
            Block.InitSupplyPos(topY);
        }
    }

    //유효 영역과 공급 가능한 열을 계산하고 공급 화살표를 표시한다.
    void CheckSupplyColumn()
    {
        // Both bounds start at -1. validBtm becomes the first row (lowest index) with any non-NA
        // cell, and validTop the last later row with one. If only one row has a live cell,
        // validTop stays -1.
        board.validBtm = -1;
        board.validTop = -1;

        for (int y = 0; y < IngameDefines.ySize; y++)
            for (int x = 0; x < IngameDefines.xSize; x++)
            {
                if (board.cells[x, y].dolStat == EN_DSTAT.NA) continue;

                if (board.validBtm == -1)
                    board.validBtm = y;
                else
                    board.validTop = y;
                // The break leaves the inner loop after the first live cell, so each row or column
                // is counted at most once.
                break;
            }

        board.validLeft = -1;
        board.validRight = -1;

        // Same scan by columns: validLeft is the first column with a live cell and validRight the
        // last later one.
        for (int x = 0; x < IngameDefines.xSize; x++)
            for (int y = 0; y < IngameDefines.ySize; y++)
            {
                if (board.cells[x, y].dolStat == EN_DSTAT.NA) continue;

                if (board.validLeft == -1)
                    board.validLeft = x;
                else
                    board.validRight = x;
                break;
            }

        // Bottom supply types test the bottom live row; all other types test the top live row. A
        // column can take supply only if its cell on that row is not NA.
        int supplyRow = (supplyType == EN_SUPPLY.FILL_BTM || supplyType == EN_SUPPLY.ITEM_BTM || supplyType == EN_SUPPLY.TIME_BTM) ? board.validBtm : board.validTop;
        for (int x = 0; x < IngameDefines.xSize; x++)
            validSupplyCols[x] = board.cells[x, supplyRow].dolStat != EN_DSTAT.NA;

        // Validity is recorded even without supply rows, but arrows and the firm flag are set only
        // when the stage has supply.
        if (sizeSupply <= 0) return;

        Logger.Log("*supply type : " + supplyType);

        switch (supplyType)
        {
            case EN_SUPPLY.FILL_TOP:
            case EN_SUPPLY.ITEM_TOP:
            case EN_SUPPLY.TIME_TOP:
                for (int x = 0; x < IngameDefines.xSize; x++)
                {
                    Tile tile = board.cells[x, board.validTop].tile;
                    // An arrow needs all three: the column has supply data, its cell on the supply
                    // row is live, and that cell has a tile. Each tile that gets an arrow is added
                    // to supplyTiles.
                    if (extensionCols[x] && validSupplyCols[x] && tile != null)
                    {
                        tile.showTopSupplyArrow(false, 1f);
                        supplyTiles.Add(tile);
                    }
                }
                break;

            case EN_SUPPLY.FILL_FALL:
            case EN_SUPPLY.ITEM_FALL:
            case EN_SUPPLY.TIME_FALL:
                for (int x = 0; x < IngameDefines.xSize; x++)
                {
                    Tile tile = board.cells[x, board.validTop].tile;
                    if (extensionCols[x] && validSupplyCols[x] && tile != null)
                    {
                        // Same as the top case, except the arrow is shown with true, which the
                        // fall types pass.
                        tile.showTopSupplyArrow(true, 1f);
                        supplyTiles.Add(tile);
                    }
                }
                break;

            case EN_SUPPLY.FILL_BTM:
            case EN_SUPPLY.ITEM_BTM:
            case EN_SUPPLY.TIME_BTM:
                for (int x = 0; x < IngameDefines.xSize; x++)
                {
                    Tile tile = board.cells[x, board.validBtm].tile;
                    if (extensionCols[x] && validSupplyCols[x] && tile != null)
                    {
                        tile.showBottomSupplyArrow();
                        supplyTiles.Add(tile);
                    }
                }
                break;
        }

        // Every type except the three FALL types sets flagSupplyFirm. Any FALL type, or any other
        // value, clears it.
        switch (supplyType)
        {
            case EN_SUPPLY.FILL_TOP:
            case EN_SUPPLY.FILL_BTM:
            case EN_SUPPLY.FILL_ANY:
            case EN_SUPPLY.ITEM_TOP:
            case EN_SUPPLY.ITEM_BTM:
            case EN_SUPPLY.ITEM_ANY:
            case EN_SUPPLY.TIME_TOP:
            case EN_SUPPLY.TIME_BTM:
            case EN_SUPPLY.TIME_ANY:
                flagSupplyFirm = true;
                break;

            default:
                flagSupplyFirm = false;
                break;
        }
    }

    public void Update()
    {
        // Nothing runs before GS_INIT, so the timer and the fall step cannot touch a board whose
        // blocks have not been loaded.
        if (gameState < GameState.GS_INIT) return;  //만약 블럭 읽지 않은 상태에서 확인을 하게 된다면 문제가 생길수있다?

        // 시간 제한 미션일때 게임이 끝났다면
        if (Singleton<UIManager>.instance.stageType == "TIMELIMIT")
        {
            if (gameState == GameState.GS_END || pause) return;
                        
            // Time builds up in timeSpan. When it passes timeCheck, one second is taken off the
            // clock and timeSpan restarts at 0, so any extra time over timeCheck in that frame is
            // dropped.
            timeSpan += Time.deltaTime;

            if (timeSpan > timeCheck)
            {
                timeSpan = 0.0f;
                statistics.minusTime(1);
                refreshTimeUI();

                // When the time mission enters its next period, the fall interval changes, so
                // later processMoveBlock steps run at the new speed.
                if (timeMission.checkNextPeriod())
                {
                    // Change Falling Period Time
                    actionTime = timeMission.getFallingTime();
                }

                // Supply
                if (timeMission.checkNextSupply())
                {
                    processTimeSupply();
                }

                // TimerOut
                if (statistics.remainTime == 0)
                {
                    // The timer is checked only at the tick that reaches zero. GameEnd moves the
                    // state to GS_END, and the early return above then stops further ticks.
                    GameEnd(EndReason.NoTime);
                }
            }
        }

        // This runs each frame in any stage type, but processMoveBlock waits until its own
        // interval has passed.
        processMoveBlock();

        if ((drawHelper != null) && (gameState != GameState.GS_LVLUP))
            drawHelper.processDrawHelper();
    }

    void MakeAllFalling()
    {
        bool b_FALL = false;
        // Rows are scanned from the bottom up to validTop. A falling cell moves at most one row
        // per call.
        for (int y = 0; y <= board.validTop; y++)
            for (int x = 0; x < IngameDefines.xSize; x++)
            {
                if (MakeOneFalling(x, y, board.blockDropTime))
                    b_FALL = true;
            }

        // The drop sound plays once per pass, however many cells moved.
        if (b_FALL)
            Singleton<SoundManager>.instance.PlaySound("game_block_down", false, 0f, true);
    }

    bool MakeOneFalling(int x, int y, float dropTime)
    {
        CellInfo Cell = board.cells[x, y];

        // A cell moves only while it is FALL and the cell below can take it. The block's tween
        // starts first, then the board data is updated.
        if (Cell.dolStat == EN_DSTAT.FALL && board.AbleToTarget(x, y - 1))
        {
            Cell.block.PlayMove(Board.idxToPosition(x, y - 1), dropTime);

            board.MoveCell(x, y - 1, x, y);

            return true;
        }

        return false;
    }

    bool CheckAnyObjectMatch(bool immed = true)
    {
        // Pieces that have just touched down are landed first, so the checks below see an
        // up-to-date FIRM state.
        CheckAllObjectFirm();

        if (gameState != GameState.GS_PLAY) return false;

        

        bool burstAutoBlock = false;

        // 자동 터짐 블럭을 확인하여 터뜨린다.
        for (int y = 0; y < IngameDefines.ySize; y++)
            for (int x = 0; x < IngameDefines.xSize; x++)
            {
                CellInfo cell = board.getCellInfo(x, y);

                if (cell.dolStat == EN_DSTAT.FIRM && cell.block.autoBurst)
                {
                    Logger.Log("auto burst occur");

                    // PrepareBurst runs once, before the first auto-burst block of this scan, and
                    // not again for later ones.
                    if (!burstAutoBlock)
                        PrepareBurst();

                    cell.block.autoBurst = false;
                    AddBurstSingleBlock(new Vector2(x, y), false, false);
                    burstAutoBlock = true;
                }
            }

        if (burstAutoBlock)
        {
            // Auto-burst blocks take priority: when any fire, the hammer routine runs, the row
            // check is skipped this call, and turnConsume stays set.
            StartCoroutine(BurstHammerRoutine());
            return true;
        }

        // 라인 스코어 검사
        if (gameState == GameState.GS_BURST) return false;

        if (IsAnyLineBurst())
        {
            // For a turn-consuming move, the blocks about to burst are collected so the skill
            // check can see them. The shared list is then emptied for the next call.
            if (turnConsume)
            {
                GetPreLoadLineBurstList(list_PreLoadBurstBlock);
                SkillManager.CheckSkill(SKILL_OPERATION_TYPE.CONSUMETURN);
                list_PreLoadBurstBlock.Clear();
            }

            ChangeGameStatus(GameState.GS_BURST);
            // During fever time the burst always starts at once. Otherwise a call with immed false
            // waits 0.5 s before bursting.
            if (feverTime > 0.0f) immed = true;

            short drawPos = -1;
            float  wattm = 0.5f;
            if (immed) wattm = 0f;

            StartCoroutine(BurstRoutine(drawPos, wattm));

            return true;
        }
        else if (turnConsume)
        {         
            SkillManager.CheckSkill(SKILL_OPERATION_TYPE.CONSUMETURN);
        }

        // turnConsume is cleared only when no burst started. When a burst did start, the flag
        // survives this call.
        turnConsume = false;

        return false;
    }

    public void AddBurstSingleBlock(Vector2 idx, bool executePrepare = true, bool executeCoroutine = true)
    {
        // Bursts the one cell with SPLASH, refreshes the mission count and checks for a clear
        // right away. When the check returns Clear, the normal clear runs.
        BurstGem(idx, EN_BSTSQ.SPLASH);
        refreshMissionCount();

        
        CheckClearResult r = checkGameClear();
        if (r == CheckClearResult.Clear)
        {
            normalClear();
        }
    }

    IEnumerator BurstRoutine(short drawPos = -1, float waitTime = 0f)
    {
        // **** 중요 - 블럭 터지는 사운드가 검색되기 직전 한 프레임에 대한 딜레이가 필요하다.
        yield return new WaitForSeconds(waitTime);

        PrepareBurst();     //Update Numbers of Corresponding line burst..

        int tIdx = 0;
        // CheckBurstIter returns the next index to go on from, or -1 when done. It is called until
        // it returns -1, starting from 0.
        while (tIdx != -1)
            tIdx = CheckBurstIter(tIdx);

        // The last-bonus path uses the loop below. Normal play uses BurstLoopRoutine.
        if (b_LastBonusProcessing)
            StartCoroutine(LastBonusBurstLoopRoutine(drawPos));
        else
            StartCoroutine(BurstLoopRoutine(drawPos));
    }

    IEnumerator LastBonusBurstLoopRoutine(short drawPos)
    {
        // With no burst lines the routine stops before touching the score or the combo.
        if (mBurstLine.Count <= 0) yield break;

        statistics.addBurstCount(mBurstLine.Count);

        int burstLineCount = mBurstLine.Count;
        // The line and position counts are saved before any block is burst, and the loops below
        // use these saved counts.
        int burstSize = mBurstPos.Count;
        lineBurstCnt = mBurstLine.Count;
        doLineDestroyEffect(mBurstLine, mBurstPos, false);

        yield return new WaitForSeconds(0.2f);

        for (int j = 0; j < burstSize; j++)
        {
            Vector2 pos = (Vector2)mBurstPos[j];
            CellInfo cell = board.getCellInfo(pos);

            // Cells whose block is already gone are skipped for the pop animation. BurstGem below
            // is still called for every position.
            if (cell.block == null) continue;

            cell.block.setBlockAnimation(BlockAnimationState.POP);
        }

        EN_BSTSQ bstSeq = EN_BSTSQ.SINGLE;
        
        for (int i = 0; i < burstSize; i++)
            BurstGem((Vector2)mBurstPos[i], bstSeq);

        // 50 turn 약속된 것은 Burst라인이 있을 때만 shake가 나타난다.
        if (mBurstLine.Count > 0)
            blockAnimator.Play("Shake", 0, 0f);

        computeScoreByLineCount(baseScore);  //burst score renewal..

        // The combo goes up by one per bursting pass, and processCombo gets this pass's line count
        // with the new combo value.
        comboCount++;

        processCombo(burstLineCount, comboCount);
        // Bombs are waited on before thunder break-away, key boxes and the supply tween, so those
        // act on the board after bomb damage.
        yield return processBomb(0.1f, bombWaitEndTime);

        if (mThunderBlocks.Count > 0)
            yield return BreakAwayInBurst();

        
        ProcessKeyBoxEffect();
        PlayTriggerSupplyTween();

        refreshMissionCount();

        yield return new WaitForSeconds(0.1f);
        refreshScoreUI();
    }

    /// <summary>
    /// Returns on the first row that would burst, scanning from row 0 up.
    /// </summary>
    bool IsAnyLineBurst()
    {
        for (int y = 0; y < IngameDefines.ySize; y++)
            if (TestBurstOneLine(y))       //Does It need to be checked at the furst??
                return true;

        return false;
    }

    /// <summary>
    /// Appends to the list passed in and returns that same list. Each bursting row adds its firm
    /// blocks whose kind is strictly between NONE and EFFECT_MAX.
    /// </summary>
    List<Vector2> GetPreLoadLineBurstList(List<Vector2> _list)
    {
        for (int y = 0; y < IngameDefines.ySize; y++)
        {
            if (TestBurstOneLine(y))       //Does It need to be checked at the furst??
            {
                for (int x = 0; x < IngameDefines.xSize; x++)
                {
                    if (board.cells[x, y].block == null) continue;

                    int kind = (int)board.cells[x, y].block.dolKind;

                    if (kind <= (int)EN_DOL.NONE) continue;
                    if (kind >= (int)EN_DOL.EFFECT_MAX) continue;
                    if (board.cells[x, y].block.isFirm != FirmType.firm) continue;

                    _list.Add(new Vector2(x, y));
                }
            }
        }

        return _list;
    }

    bool TestBurstOneLine(int idx)
    {
        // 이 함수 작동하기 전에 Line Cash해두기.
        if (arrNaRow[idx])          //행전체가 NA거나,
            return false;

        // A row bursts only if every live cell is FIRM, no counted cell is URANIUM, and at least
        // one counted cell is one of the kinds listed below. Cells whose block is a crush
        // exception are skipped entirely.
        bool bst = false;
        for (int k = 0; k < IngameDefines.xSize; k++)
        {
            // NA cells are ignored, but a single non-firm live cell (for example one still FALL)
            // rules the whole row out at once.
            if (board.cells[k, idx].dolStat == EN_DSTAT.NA)   continue;

            else if (board.cells[k, idx].dolStat != EN_DSTAT.FIRM)
                return false;

            if (board.cells[k, idx].block != null &&
                board.cells[k, idx].block.IsCrushException()) continue;

            // Kinds not listed here neither block nor trigger the burst. A row made only of such
            // kinds returns false.
            switch (board.cells[k, idx].dolKind)
            {
                case EN_DOL.URANIUM:
                    return false;

                case EN_DOL.D1:
                case EN_DOL.I2:
                case EN_DOL.V3:
                case EN_DOL.I3:
                case EN_DOL.O4:
                case EN_DOL.S4:
                case EN_DOL.Z4:
                case EN_DOL.J4:
                case EN_DOL.L4:
                case EN_DOL.O6:
                case EN_DOL.U5:
                case EN_DOL.J5:
                case EN_DOL.L5:
                case EN_DOL.S5:
                case EN_DOL.Z5:
                case EN_DOL.SG:
                case EN_DOL.DB:

                case EN_DOL.BOMB_CUBE:
                case EN_DOL.BOMB_VERT:
                case EN_DOL.BOMB_HORZ:
                case EN_DOL.BOMB_SUPER:
                case EN_DOL.BOMB_THREEVERT:

                case EN_DOL.NUCLEAR:
                    bst = true;
                    break;
            }
        }

        if (bst)
            return true;

        return false;
    }

    public bool CheckNoRoom()
    {
        // A bomb turn always counts as having room.
        if (shapeManager.isBombTurn())
            return false;

        // checkSpace latches: after the first full check, later calls return false until something
        // outside this method sets it back to false.
        if (shapeManager.checkSpace) return false;
        shapeManager.checkSpace = true;
        //상시 소환 타일을 미리 생성(무조건 있다고 가정)
        if (mTriggerAlways.Count > 0)
        {
            // Always-on trigger tiles produce their blocks on any cell that can take one before
            // the search, so the search sees them as filled.
            foreach (DictionaryEntry a in mTriggerAlways)
            {
                Vector2 idx = (Vector2)a.Key;
                GenInfo info = (GenInfo)a.Value;
                if (board.AbleToTarget(idx))
                    board.GenCompoundBlock(idx, info, true, false);
            }
        }

        //아직 자리를 찾지 못했다면 추가적인 검사를 진행한다
        for (int yy = board.yMax; yy > -1; --yy)
        {
            for (int xx = 0; xx < IngameDefines.xSize; ++xx)
            {
                if (shapeManager.FindSpace(xx, yy, shapeManager.cnst0))
                {
                    return false;
                }
            }
        }

        return true;
    }

    // 턴 소모 작업 - 1턴 소모
    void processMoveBlock()
    {
        // No step runs while paused or while a burst is playing.
        if (pause || gameState == GameState.GS_BURST) return;

        deltaTime = Time.time - moveDownTime;
        // Example: with actionTime 1.0 and moveDownTime 10.0, steps run only from Time.time 11.0
        // on.
        if (deltaTime < actionTime) return;

        CheckAllObjectFirm();       //제자리 블럭 확인..

        MakeAllFalling();			//제자리 블럭 이후로 움직여야함

        CheckAnyObjectMatch(false);    //이따 할 애들..Infinite Loop 하는 상태를 방지, 

        // The step timer restarts from now, after the landing and match checks above.
        moveDownTime = Time.time;

        // If this step started a burst, end checks wait until the burst is done.
        if (gameState == GameState.GS_BURST) return;
        //기물을 체크한 이후 FEVER타임이 지난 게임턴수 <= 목표 턴수가 같을 경우 목표 턴에서 끝나버림.
        //5,29일 피드백
        if (feverTime == 0 && !CellInfo.anyBlockFalling())
        {
            // TIME ATTACK 제외 - 체인 턴 개수 미션은 턴소모 I2-I3-I2 같은 상황에 동기화를 맞추기 어려워서 ㅜㅜ
            if (!statistics.isClearMissionCount() && CheckNoRoom())
                GameEnd(EndReason.NoRoom);
            else if (gameState == GameState.GS_PLAY && statistics.isTurnEnd()) // TIME ATTACK 포함 - 턴소모 남았으나 미션 완료시 클리어
                GameEnd(EndReason.TurnEnd);
        }        

        // The moving-objects coroutine starts on each step that reaches here while the board has
        // moving objects.
        if (board.hasMovingObj) StartCoroutine(board.MovingRoutine());
    }

    public void PlayFailBGM()
    {
        Singleton<SoundManager>.instance.PlayBGM("bgm_fail", true, false);
    }

    public void PlayClearBGM()
    {
        Singleton<SoundManager>.instance.PlayBGM("bgm_clear", true, false);
    }

    public IEnumerator CorPlayClearBGM(float _waitTime)
    {
        yield return new WaitForSeconds(_waitTime);
        PlayClearBGM();
    }

    public void GameEnd(EndReason er)
    {
        // An open item tip is closed first, with the dim and the next-block layer restored, so the
        // end screen starts from a plain UI.
        if (bottomItemTipUI.gameObject.activeSelf)
        {
            setDimmedMode(false);
            bottomItemTipUI.ActiveOffAllTipUI();
            setFrontUILayer(blockUI.getNextBlockObject(), false);
            bottomItemTipUI.gameObject.SetActive(false);
        }

        endReason = er;
        ChangeGameStatus(GameState.GS_END);
        // Input is blocked here, so no piece can be placed while the end popups show.
        shapeManager.inputStatus = IN_STAT.BLOCK;

        Singleton<SoundManager>.instance.StopBGM();
        Singleton<SoundManager>.instance.PlaySound("ui_game_fail", false, 0f, true);
        // Invoke finds the method by its name, so this string must match PlayFailBGM. The fail BGM
        // starts 1.5 s after the fail sound.
        Invoke("PlayFailBGM", 1.5f);

        if (endReason == EndReason.NoTime)
        {
            // A time-out ends the stage through a challenge request, and its response is passed to
            // the try-again popup cast as ToC_challengeend.
            sendStageEndChallenge(1, (ToC_Base res) =>
            {
                challengeTryAgain.showPopup(res as ToC_challengeend);
            });
        }
        else
        {
            CFScreen.showFailScreen(er, () =>
            {
                // After the fail screen, a forced fail goes straight to the try-again popup. Any
                // other reason shows the continue popup with the mission's current and goal
                // counts.
                if (GlobalDataManager.b_ForceFail)
                {
                    CFScreen.ResetFocusNextBlockUI();

                    setDimmedMode(true, false, true);
                    setFrontUILayer(failUI.gameObject);

                    failUI.gameObject.SetActive(true);

                    failUI.ShowTryAgainPopup();
                }
                else
                {
                    if (er == EndReason.NoRoom)
                    {
                        // The next-block focus is reset here only for NoRoom.
                        CFScreen.ResetFocusNextBlockUI();
                    }

                    setDimmedMode(true, false, true);

                    setFrontUILayer(failUI.gameObject);
                    failUI.FrontClearUICloseCallBack(() =>
                    {
                        blurUICam.enabled = false;
                        setDimmedMode(false);
                    });
                    failUI.setMission(goal, statistics.MissionCurCount, statistics.MissionGoalCount);
                    failUI.ShowContinuePopup(er);

                    TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.FAIL_OPEN, highlightObj);
                }
            });
        }        
    }

    /// <summary>
    /// Lands every falling cell whose cell below is firm, spreading to its whole piece. A falling
    /// cell that is not on firm ground but sits on a conveyor tile is landed alone. Returns whether
    /// anything landed.
    /// </summary>
    bool CheckAllObjectFirm(bool checkMove = true )
    {
        bool isFirm = false;

        for (int y = 0; y < IngameDefines.ySize; y++)
        {
            for (int x = 0; x < IngameDefines.xSize; x++)
            {
                if (board.cells[x, y].dolStat != EN_DSTAT.FALL) continue;

                if (board.IsDolFirm(x, y - 1))
                {
                    MakeDolFirm(x, y, board.cells[x, y].dolID, 0);
                    isFirm = true;
                }
                else if (board.IsConveyTile(x, y))
                {
                    board.MakeSingleDolFirm(x, y);
                    isFirm = true;
                }
            }
        }

        // The landing sound plays once per call, not once per cell.
        if (isFirm)
            Singleton<SoundManager>.instance.PlaySound("game_block_add", false, 0.4f, true);

        // With DELAY_FLUSH, the fall timer restarts only when something landed and checkMove is
        // true. Without it, every call restarts the timer.
        if (DELAY_FLUSH)
        {
            if (checkMove && isFirm)
                CheckCoolDown();
        }
        else
            CheckCoolDown();

        return isFirm;
    }

    /// <summary>
    /// Restarts the wait before the next fall step once blocks have landed or new falling blocks
    /// appeared. flushTime (0, lowered by COOLDOWN hurdles) moves the next step earlier.
    /// </summary>
    void CheckCoolDown()
    {
        // Pushing moveDownTime ahead delays processMoveBlock's next step. With actionTime 1.0 and
        // flushTime 0.5 set at time 10.0, the next step runs at 11.5. A negative flushTime brings
        // it earlier.
        moveDownTime = Time.time + flushTime;
    }

    //하강 가능한 위치 검색
    int FindBlankDown(int x, int y)
    {
        // Scans from row y downward and returns the first row that can take a block, which is the
        // highest open row at or below y, or -1 if none can.
        for (int y2 = y; y2 >= 0; --y2)
        {
            if (board.AbleToTarget(x, y2))
            {
                return y2;
            }
        }
        return -1;
    }

    /// <summary>재귀 호출을 통해 다른 deeper 재함수에게 위임하는 형태를 통해 firm 제자리 블록 다중 변경을 수행</summary>
    ///
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="id"></param>
    /// <param name="depth"></param>
    void MakeDolFirm(int x, int y, int id, int depth = 0)
    {
        // A cell with no block is not marked, and the spread stops there.
        if (board.cells[x,y].block == null)
        {
            return;
        }
        // The cell is marked FIRM before its neighbours are visited. Since the recursion only
        // enters FALL cells, no cell is visited twice.
        board.cells[x, y].dolStat = EN_DSTAT.FIRM;
        board.cells[x, y].block.SetFirm(FirmType.firm);

        //최상단 블럭인 경우
        if (depth == 0)
        {
            if (board.cells[x, y].dolKind == EN_DOL.TITANIUM)
                board.cells[x, y].stuck = true;

            if (board.cells[x, y].block.getChainStat() > 0)
                board.cells[x, y].stuck = true;
        }

        //7월18일 피드백, 측면 얼음 드라이아이스로 파괴된 블록 재평가 

        if (y > 0 && board.cells[x, y - 1].dolKind == EN_DOL.DRYICE && board.cells[x, y - 1].dolStat == EN_DSTAT.FIRM)  //위쪽 아니고 아래, 제자리 상태, touch
        {
            // A firm dry-ice cell right below any landed cell of the piece is burst with the DELAY
            // sequence.
            BurstGem(x, y - 1, EN_BSTSQ.DELAY);
        }

        // The spread reaches the four neighbours that share the piece's dolID and are still FALL,
        // within board bounds, so the whole piece lands together.
        if (x > 0 && board.cells[x - 1, y].dolID == id && board.cells[x - 1, y].dolStat == EN_DSTAT.FALL)
            MakeDolFirm(x - 1, y, id, depth + 1);
        if (x < board.xMax && board.cells[x + 1, y].dolID == id && board.cells[x + 1, y].dolStat == EN_DSTAT.FALL)
            MakeDolFirm(x + 1, y, id, depth + 1);
        if (y > 0 && board.cells[x, y - 1].dolID == id && board.cells[x, y - 1].dolStat == EN_DSTAT.FALL)
            MakeDolFirm(x, y - 1, id, depth + 1);
        if (y < board.yMax && board.cells[x, y + 1].dolID == id && board.cells[x, y + 1].dolStat == EN_DSTAT.FALL)
            MakeDolFirm(x, y + 1, id, depth + 1);
    }

    public void BurstGem(Vector2 pos, EN_BSTSQ seq)
    {
        // The float index is cast to int, so fractional parts are dropped.
        BurstGem((int)pos.x, (int)pos.y, seq);
    }
}
