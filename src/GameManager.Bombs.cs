/*
 * Runs the game's response to a placed drawing: detecting line bursts, playing each wave of
 * clears, scoring and combos, bombs, new block rows, special boxes and the end-of-stage popup.
 * CheckBurstDrawing switches the game into GS_BURST and starts BurstRoutine. BurstLoopRoutine
 * plays one wave from the shared lists mBurstLine and mBurstPos, then PrepareBurst and
 * CheckBurstIter refill them; while positions remain it restarts itself, so comboCount grows
 * across waves. Bomb handling shares mBombCurrPos, mBombHash and the normalBombEnd, threeBombEnd
 * and crackerBombEnd flags that processBomb waits on before continuing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using DG.Tweening;
using Spine.Unity;

#pragma warning disable 618, 649, 0169

public partial class GameManager : MonoBehaviour {
#region Show popup in game
    /// <summary>
    /// An EV_STAGE_CLEAR event reward opens the gacha reward popup, and showEndUI runs from that
    /// popup's second callback instead of at once. Any other result, including a null eventReward,
    /// goes straight to showEndUI.
    /// </summary>
    void ShowEventPopup(ToC_stageresult _resStageResult)
    {
        if (_resStageResult.eventReward != null && _resStageResult.eventReward.eventType == "EV_STAGE_CLEAR")
        {
            // The reward is tagged with the next stage number (current + 1), the same value shown
            // in the popup text below.
            _resStageResult.eventReward.stage = GlobalDataManager.UserData.userCurStage + 1;
            var popup = Singleton<PopupManager>.instance.Open<PopupSystem>();
            popup.Init(SYSTEMPOPUP_TYPE.GACHA_REWARD_COIN, false, 0.0f, () =>
            {

            }, obj =>
            {
                showEndUI(_resStageResult);
            });
            popup.SetGachaReward("EVENT_SC_ALERT01", (GlobalDataManager.UserData.userCurStage + 1).ToString(), _resStageResult.eventReward.rewardType, _resStageResult.eventReward.rewardCode, _resStageResult.eventReward.rewardCount, true);
        }
        else
        {
            showEndUI(_resStageResult);
        }
    }

    private void processDrawBlock(Vector2 idx)
    {
        // A failed draw returns here, so neither the item-use report nor onDrawSuccess happens for
        // it.
        if (DrawSingleObj() == false)
        {
            return;
        }

        // Only a drawing made with the SINGLE option reports use of the single-block item.
        if (shapeManager.optCnst == EN_OPT.SINGLE)
        {
            bottomUI.ItemUseSuccess("IT_SGLBLOCK");
        }
        onDrawSuccess();
    }

    private void resetCombo()
    {
        // Both counters are zeroed together. BurstLoopRoutine raises comboCount before
        // processCombo reads it, so the next burst after a reset counts as combo 1.
        comboCount = 0;
        statistics.CurrentComboCount = 0;
    }

    /// <summary>
    /// Returns true as soon as one drawn cell has a firm cell at y - 1; only that first cell goes
    /// to MakeDolFirm. Otherwise it returns whether any conveyor tile on the route was made firm.
    /// The conveyor pass runs first, so those cells are already firm when the second pass checks.
    /// </summary>
    private bool CheckDrawingDolFirm()
    {
        bool tutoFirm = false;
        if (board.flagConvey)
        {
            // Only the first drawIdx entries of drawRoute belong to the current drawing.
            for (int i = 0; i < shapeManager.drawIdx; i++)
            {
                Vector2 tIdx = shapeManager.drawRoute[i];
                int x = (int)tIdx.x;
                int y = (int)tIdx.y;
                if (board.IsConveyTile(x, y))
                {
                    board.MakeSingleDolFirm(x, y);
                    tutoFirm = true;
                }
            }
        }
        for (int i = 0; i < shapeManager.drawIdx; i++)
        {
            Vector2 tIdx = shapeManager.drawRoute[i];
            int x = (int)tIdx.x;
            int y = (int)tIdx.y;

            if (board.IsDolFirm(x, y - 1))
            {
                MakeDolFirm(x, y, board.cells[x, y].dolID);
                return true;
            }
        }
        return tutoFirm;
    }

    /// <summary>
    /// Returns the number of bursting cells found for the drawing, or 0 when nothing bursts or the
    /// state no longer allows it. Only a call made in GS_PLAY that finds bursts starts a new
    /// BurstRoutine.
    /// </summary>
    private int CheckBurstDrawing(EN_CNST cnst)
    {
        Logger.Log("CheckBurstDrawing: " + cnst);
        // Drawing above a firm cell fixes every object at once; any other drawing goes through
        // CheckCoolDown instead.
        if (shapeManager.IsDrawingUpperDolFirm())
        {
            CheckAllObjectFirm(true);
        }
        else
        {
            CheckCoolDown();
        }

        // The firm and cooldown calls above can change gameState, so it is checked after them. Any
        // state other than play or burst stops the burst.
        if (gameState != GameState.GS_PLAY && gameState != GameState.GS_BURST)
        {
            Logger.Log("CheckBurstDrawing: " + gameState);
            return 0;
        }

        int burstCnt = GetDrawingDolBurstCnt();
        if (burstCnt == 0)
        {
            Logger.Log("CheckBurstDrawing: !GetDrawingDolBurstCnt()");

            return 0;
        }
        else if (gameState == GameState.GS_BURST)
        {
            return burstCnt;
        }

        ChangeGameStatus(GameState.GS_BURST);

        turnConsume = true;
        // Records the turn count this move will reach, one past the turns used so far.
        preUseTurnCount = statistics.UsedTurnCount + 1;

        // The preload list is filled only for the CONSUMETURN skill check and emptied right after,
        // so it holds data only during that call.
        GetPreLoadLineBurstList(list_PreLoadBurstBlock);

        SkillManager.CheckSkill(SKILL_OPERATION_TYPE.CONSUMETURN);

        list_PreLoadBurstBlock.Clear();

        StartCoroutine(BurstRoutine(shapeManager.drawPosX, 0.0f));

        return burstCnt;
    }

    /// <summary>
    /// Finds the span of burst cells on row y and turns it into a screen centre and two shrink
    /// amounts. Example: cells at x = 2..5 give xCenter 3.5 and length 4, so reduceValue = (xSize -
    /// 4) * 67 and reduceValue2 = (xSize - 4) * 0.29. A row burst across its full width (length ==
    /// xSize) gives 0 for both. minX and maxX only get real values from cells on row y, so callers
    /// pass rows that hold burst cells.
    /// </summary>
    public void computeBurstWidth(ArrayList burstPos, ref float center, ref int reduceValue, ref float reduceValue2, int y)
    {
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        foreach (Vector2 pos in burstPos)
        {
            if ((int)pos.y != y)
            {
                continue;
            }

            if (pos.x < minX)
            {
                minX = pos.x;
            }
            if (pos.x > maxX)
            {
                maxX = pos.x;
            }
        }
        float xCenter = (minX + maxX) * 0.5f;
        // Only the x part of the converted position is used, so the y index is left at 0.
        float yCenter = 0.0f;

        Vector3 burstPosition = Board.idxToPosition(xCenter, yCenter);
        center = burstPosition.x;
        int length = ((int)maxX) - ((int)minX) + 1;

        reduceValue = (IngameDefines.xSize - length) * 67;
        reduceValue2 = (IngameDefines.xSize - length) * 0.29f;
    }

    /// <summary>
    /// When a non-looping animation ends, the character returns to a looping IDLE. Looping entries
    /// are ignored, so IDLE itself never starts this again.
    /// </summary>
    public void onCharacterAnimComplete( Spine.TrackEntry entry )
    {
        if ( entry.Loop )
        {
            return;
        }
        GOHelper.setCharacterAnimation( character, "IDLE", true, false );
    }

    /// <summary>
    /// Plays one wave of line clears and everything it triggers. It ends either by starting a new
    /// copy of itself for the next wave, by ending the stage, or by returning to GS_PLAY. The line
    /// and cell counts are read before any yield, because PrepareBurst and CheckBurstIter refill
    /// the shared lists later.
    /// </summary>
    IEnumerator BurstLoopRoutine(short drawPos)
    {
        GOHelper.setCharacterAnimation( character, "JOY", false, false );
        statistics.addBurstCount(mBurstLine.Count);
        int burstLineCount = mBurstLine.Count;
        int burstSize = mBurstPos.Count;
        lineBurstCnt = mBurstLine.Count;

        // The line effect plays first; after 0.2 s, every burst cell that still holds a block gets
        // the POP animation.
        doLineDestroyEffect(mBurstLine, mBurstPos);
        yield return new WaitForSeconds(0.2f);

        for (int i = 0; i < burstSize; ++i)
        {
            Vector2 pos = (Vector2)mBurstPos[i];
            CellInfo ci = board.getCellInfo(pos);
            if (ci.block == null)
            {
                continue;
            }
            ci.block.setBlockAnimation(BlockAnimationState.POP);
        }

        // The lamp mission reads the burst lines before the gems are removed. Its result later
        // adds a sound and a 1.3 s wait before a new light line is made.
        bool isLightBurst = lampMission.processLampMission(mBurstLine);

        yield return new WaitForSeconds(0.3f);

        if (isLightBurst)
        {
            Singleton<SoundManager>.instance.PlaySound("game_bulb_lighton", false, 0f, true);
        }

        EN_BSTSQ bstSeq = EN_BSTSQ.SINGLE;
        for (int i = 0; i < burstSize; ++i)
        {
            BurstGem((Vector2)mBurstPos[i], bstSeq);
        }

        blockAnimator.Play("Shake", 0, 0f);

        computeScoreByLineCount(baseScore);
        // The counter goes up on every wave. The first wave after resetCombo gives 1, which
        // processCombo treats as a plain clear.
        ++(comboCount); //It always bigger than 0

        processCombo(burstLineCount, comboCount);

        // Bombs are made only when flagGenDynam is set and at least two lines burst.
        // processBombGen runs alongside and is not waited for.
        bool bombGen = flagGenDynam && burstLineCount > 1;
        if (bombGen)
        {
            StartCoroutine(processBombGen(burstLineCount, mBurstLine));
        }

        yield return processBomb(0.1f, 0.428f);

        ProcessKeyBoxEffect();

        PlayTriggerSupplyTween();

        // The extra 0.3 s pause is left out during fever time.
        if (feverTime == 0)
        {
            yield return new WaitForSeconds(0.3f);
        }

        refreshMissionCount();

        yield return new WaitForSeconds(0.1f);
        SlideAllDown();

        board.clearNeutronStuck();

        CheckGenCasual(comboCount);
        CheckHurdle();

        // Random boxes, key boxes, supply and black holes run in this order, each finishing before
        // the next starts.
        yield return processRandomBox();
        yield return processKeyBox();

        yield return processSupply(burstLineCount);

        yield return checkBlackHole();

        if (isLightBurst)
        {
            yield return new WaitForSeconds(1.3f);
            lampMission.generateLightLine(false);
        }

        // After PrepareBurst, CheckBurstIter is called again with its own last result until it
        // returns -1.
        PrepareBurst(false);

        int burstIterResult = 0;
        while (burstIterResult != -1)
        {
            burstIterResult = CheckBurstIter(burstIterResult);
        }
        SkillManager.CheckSkill(SKILL_OPERATION_TYPE.LINECLEAR);

        lineBurstCnt = 0;

        // New burst positions start the next wave as a fresh coroutine and end this one. gameState
        // stays GS_BURST and comboCount keeps its value.
        if (mBurstPos.Count > 0)
        {
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(BurstLoopRoutine(drawPos));
            yield break;
        }

        if (board.isSweeped())
        {
            StartCoroutine(DisplaySweepRoutine());
        }

        // CHECK_AGAIN means play goes on. Any other result ends the routine here, and only Clear
        // breaks the remaining thunder blocks and calls normalClear.
        CheckClearResult ccr = checkGameClear();
        if (ccr != CheckClearResult.CHECK_AGAIN)
        {
            if (ccr == CheckClearResult.Clear)
            {
                if (mThunderBlocks.Count > 0)
                {
                    yield return BreakAwayInBurst();
                }
                normalClear();
            }

            yield break;
        }

        if (mThunderBlocks.Count > 0)
        {
            yield return BreakAwayInBurst();
        }         

        // Only a wave that leaves nothing to burst and no final result hands control back to the
        // player.
        refreshScoreUI();
        ChangeGameStatus(GameState.GS_PLAY);

        yield return null;
    }

    /// <summary>
    /// Shows the key-box gain effect once per gain, then zeroes the counter. The grade is capped at
    /// 4, so the child path runs from Today_box01 to Today_box05; grade 2, for example, turns on
    /// "Today_box03".
    /// </summary>
    private void ProcessKeyBoxEffect()
    {
        if (statistics.GetCurrentGainKeyBoxCount <= 0)
        {
            return;
        }

        Singleton<SoundManager>.instance.PlaySound("game_box_key_get", false, 0f, true);

        GameObject effect = EffectHelper.getEffectPreset("Item_mysterybox");
        if (GlobalDataManager.keyBoxGrade >= 4)
        {
            GlobalDataManager.keyBoxGrade = 4;
        }
        Transform trans = effect.transform.Find(string.Format("Bubble/Today_box/Today_box0{0}", GlobalDataManager.keyBoxGrade + 1));
        trans.gameObject.SetActive(true);

        BTLabel btLabel = effect.transform.Find("Panel_depth/Num_txt").GetComponent<BTLabel>();
        BTLabel btLabelShadow = effect.transform.Find("Panel_depth/Num_txt_shadow").GetComponent<BTLabel>();
        btLabel.text = Singleton<UIManager>.instance.StringAdder("+", statistics.GetCurrentGainKeyBoxCount.ToString());
        btLabelShadow.text = Singleton<UIManager>.instance.StringAdder("+", statistics.GetCurrentGainKeyBoxCount.ToString());

        statistics.GetCurrentGainKeyBoxCount = 0;
    }

    /// <summary>
    /// Scans every cell row by row, and each NEUTRON block on a BLACKHOLE sub-tile plays its
    /// black-hole animation toward the cell at y - 1, using the board's drop time. It does not wait
    /// for the animations, so the caller goes on at once.
    /// </summary>
    IEnumerator checkBlackHole()
    {
        for (int i = 0; i < IngameDefines.ySize; i++)
        {
            for (int j = 0; j < IngameDefines.xSize; j++)
            {
                if (board.isEmptyCell(j, i))
                {
                    continue;
                }

                CellInfo ci = board.getCellInfo(j, i);

                if (ci.subType != EN_SUB.BLACKHOLE)
                {
                    continue;
                }

                if (ci.dolKind != EN_DOL.NEUTRON)
                {
                    continue;
                }

                Block bl = ci.block;
                Vector2 checkPos = new Vector2(j, i - 1);
                bl.PlayBlackHole(Board.idxToPosition(checkPos), board.blockDropTime);
            }
        }
        yield break;
    }

    /// <summary>
    /// Only a character with the boxmaker skill, still under its skillvalue_1 cap, can turn a
    /// normal block into a random box. Each miss raises currentRandomBoxRatio by 0.03 up to 0.4,
    /// and a success sets it back to 0.1. Example: at 0.1 a roll of 0.5 misses and the ratio
    /// becomes 0.13; ten misses in a row reach the 0.4 cap.
    /// </summary>
    IEnumerator processRandomBox()
    {
        if (this.characterData == null)
        {
            yield break;
        }

        if (this.characterData.skillcode != "boxmaker")
        {
            yield break;
        }

        if (statistics.RandomBoxCreatedCount >= this.characterData.skillvalue_1)
        {
            yield break;
        }

        float val = UnityEngine.Random.Range(0f, 1f);
        if (this.currentRandomBoxRatio < val)
        {
            this.currentRandomBoxRatio += 0.03f;
            this.currentRandomBoxRatio = Mathf.Min(0.4f, this.currentRandomBoxRatio);
            yield break;
        }

        Vector2 pos = Vector2.zero;
        // Having no normal block to convert counts as a miss, so the chance still rises.
        bool result = board.findRandomNormalBlock(ref pos);
        if (result == false)
        {
            this.currentRandomBoxRatio += 0.03f;
            this.currentRandomBoxRatio = Mathf.Min(0.4f, this.currentRandomBoxRatio);
            yield break;
        }

        Logger.Log("random box occur");
        statistics.addRandomBoxCount(1);

        CellInfo info = board.getCellInfo(pos);
        info.setBlockType(EN_DOL.RANDOMBOX, 0, true);
        yield return new WaitForSeconds(0.05f);

        this.currentRandomBoxRatio = 0.1f;
    }

    /// <summary>
    /// A key box can appear only when key blocks are enabled, the grade is below 5 and fewer than
    /// maxKeyBlockCount were made. The integer Random.Range(0, 2) returns 0 or 1, giving a
    /// one-in-two chance per wave.
    /// </summary>
    IEnumerator processKeyBox()
    {
        if (GlobalDataManager.keyBlockGen == false)
        {
            yield break;
        }

        if (GlobalDataManager.keyBoxGrade >= 5)
        {
            yield break;
        }

        if (statistics.KeyBoxCreatedCount >= GlobalDataManager.maxKeyBlockCount)
        {
            yield break;
        }

        int randomNum = UnityEngine.Random.Range(0, 2);
        if (randomNum == 0)
        {
            yield break;
        }

        var pos = Vector2.zero;
        bool result = board.findRandomNormalBlock(ref pos);
        if (result == false)
        {
            yield break;
        }

        Logger.Log("key box generated!!");
        statistics.addCreatedKeyBoxCount(1);

        var info = board.getCellInfo(pos);
        info.setBlockType(EN_DOL.KEYBOX, 0, true);
        yield return new WaitForSeconds(0.05f);
    }

    /// <summary>
    /// Sets maxKeyBlockCount from the last played stage's stars and episode, and leaves it
    /// unchanged when no stage data is loaded. On a starred stage in the highest episode, rolls 0-1
    /// give 0 (20%) and 2-9 give 1 (80%). In the episode before it, rolls 0-6 give 0 (70%) and 7-9
    /// give 1 (30%); older episodes give 0. A stage without stars gets 1 or 2, since the integer
    /// upper bound 3 is excluded.
    /// </summary>
    void SetMaxKeyCount()
    {
        int curEpisode = GlobalDataManager.UserData.userMaxEpisode;
        int lastPlayEpisode = GlobalDataManager.UserData.userCurEpisode;
        int curStage = GlobalDataManager.UserData.userMaxStage;
        int lastPlayStage = GlobalDataManager.UserData.userCurStage;

        if (Singleton<UIManager>.instance.list_StageData.Count > 0)
        {
            if (Singleton<UIManager>.instance.GetStageData(lastPlayStage).star > 0)
            {
                if (lastPlayEpisode == curEpisode)
                {
                    var keyBlockRate = UnityEngine.Random.Range(0, 10);            //0 ~ 9

                    if (keyBlockRate <= 1)
                    {
                        GlobalDataManager.maxKeyBlockCount = 0;
                    }
                    else
                    {
                        GlobalDataManager.maxKeyBlockCount = 1;
                    }
                }
                else if (lastPlayEpisode == curEpisode - 1)
                {
                    var keyBlockRate = UnityEngine.Random.Range(0, 10);            //0 ~ 9

                    if (keyBlockRate <= 6)
                    {
                        GlobalDataManager.maxKeyBlockCount = 0;
                    }
                    else
                    {
                        GlobalDataManager.maxKeyBlockCount = 1;
                    }
                }
                else
                {
                    GlobalDataManager.maxKeyBlockCount = 0;
                }
            }
            else
            {
                GlobalDataManager.maxKeyBlockCount = UnityEngine.Random.Range(1, 3);           //1 ~ 2
            }
        }
    }

    /// <summary>
    /// Adds turns and score for one wave. comboScore = (comboCount - 1) * baseScore, so combo 3
    /// with baseScore 10 adds 20 and the label shows "2". A nuclear burst adds 3 turns, and any
    /// comboCount of 1 or more adds as many bonus turns as lines burst.
    /// </summary>
    void processCombo(int burstLineCount, int comboCount)
    {
        int comboScore = (comboCount - 1) * baseScore;

        if (flagNuclearBurst == true)
        {
            statistics.addRemainTurnCount(3);
        }

        int lineClearBonus = 0;

        if (comboCount == 1)
        {
            lineClearBonus = burstLineCount;
        }
        else if (comboCount > 1)
        {
            statistics.addComboBurstCount(1, comboCount - 1);

            lineClearBonus = burstLineCount;

            GameObject comboEffect = EffectHelper.getEffectPreset("Combo");
            // Effects go to the front UI layer while bombs are pending, so they stay visible over
            // the dimmed board.
            if (mBombCurrPos.Count > 0)
            {
                setFrontUILayer(comboEffect, true);
            }
            else
            {
                setFrontUILayer(comboEffect, false);
            }

            comboTxt.text = (comboCount - 1).ToString();
            Singleton<SoundManager>.instance.PlaySound("game_combo_sfx", false, 0f, true);

            // The integer range gives 1 to 4, and D2 pads it, so a roll of 3 plays
            // "vc_ui_combo_03".
            int soundNumber = UnityEngine.Random.Range(1, 5);
            Singleton<SoundManager>.instance.PlaySound(string.Format("vc_ui_combo_{0:D2}", soundNumber), false, 0.0f, true);

            statistics.addScoreByCombo(comboScore);
            refreshScoreUI();
        }

        if (lineClearBonus > 0)
        {
            GameObject effect = EffectHelper.getEffectPreset(obj_LineClearName);
            if (mBombCurrPos.Count > 0)
            {
                setFrontUILayer(effect, true);
            }
            else
            {
                setFrontUILayer(effect, false);
            }

            // Each label appears as three copies, and all three get the same text.
            string txt = burstLineCount.ToString();
            lineClearCount[0].text = txt;
            lineClearCount[1].text = txt;
            lineClearCount[2].text = txt;

            txt = string.Format("+{0}", lineClearBonus);
            bonusTurnCount[0].text = txt;
            bonusTurnCount[1].text = txt;
            bonusTurnCount[2].text = txt;

            statistics.addRemainTurnCount(lineClearBonus);
            // The constraint windows are applied again after the turn count changes.
            shapeManager.ApplyCnstWindows();
        }
    }

    /// <summary>
    /// Resets the move-down timer and adds one line at the top.
    /// </summary>
    void processTimeSupply()
    {
        deltaTime = 0;
        moveDownTime = Time.time;

        SupplyLinesTop(1);
    }

    /// <summary>
    /// Adds new blocks after a wave according to supplyType. Enum values below LINE are fill modes
    /// sized by burstLineCount, or 1 for FILL_BTM. Values from LINE up to 8 are item modes sized by
    /// producingCnt and run only when it is above 0. The bottom modes wait 0.3 s and shift the
    /// board up first, making room for the rows added below.
    /// </summary>
    IEnumerator processSupply(int burstLineCount)
    {
        deltaTime = 0;
        moveDownTime = Time.time;

        int supplyBlockCount = 0;

        // The numeric comparisons depend on the declared order of EN_SUPPLY.
        if ((int)supplyType < (int)EN_SUPPLY.LINE)
        {
            if (supplyType == EN_SUPPLY.FILL_BTM)
            {
                yield return new WaitForSeconds(0.3f);
                board.ShiftAllUp(1);
                supplyBlockCount = SupplyLinesBtm(1);
                Singleton<SoundManager>.instance.PlaySound("game_block_down", false, 0f, true);
            }
            else if (supplyType == EN_SUPPLY.FILL_ANY)
            {
                supplyBlockCount = SupplyLinesAny(burstLineCount);
            }
            else
            {
                supplyBlockCount = SupplyLinesTop(burstLineCount);
            }
        }
        else if ((int)supplyType < 9 && producingCnt > 0)
        {
            if (supplyType == EN_SUPPLY.ITEM_BTM)
            {
                yield return new WaitForSeconds(0.3f);
                board.ShiftAllUp(producingCnt);
                supplyBlockCount = SupplyLinesBtm(producingCnt);
            }
            else if (supplyType == EN_SUPPLY.ITEM_ANY)
            {
                supplyBlockCount = SupplyLinesAny(producingCnt);
            }
            else
            {
                supplyBlockCount = SupplyLinesTop(producingCnt);
            }
        }

        if (supplyBlockCount > 0)
        {
            Singleton<SoundManager>.instance.PlaySound("game_block_add", false, 0.8f, true);

            // FILL_FALL adds a second sound on top of the usual one.
            if (supplyType == EN_SUPPLY.FILL_FALL)
            {
                Singleton<SoundManager>.instance.PlaySound("game_block_down_electric", false, 0.8f, true);
            }
        }

        onSupplyEndForTutorial();
    }

    /// <summary>
    /// Two or more lines multiply the base score by (2n - 1): with base 100, one line gives 100,
    /// two give 300 and three give 500. A count of 0 still adds the base score.
    /// </summary>
    void computeScoreByLineCount(int baseScore)
    {
        int lineScore = baseScore;
        switch (mBurstLine.Count)
        {
            case 0:
            case 1:
                break;
            default:
                lineScore *= (mBurstLine.Count * 2 - 1);
                break;
        }
        statistics.addScoreByLineBurst(lineScore);

        refreshScoreUI();
    }

    /// <summary>
    /// Spawns one line effect per burst row, centred on that row's burst cells and narrowed by
    /// computeBurstWidth's amounts. It returns the destroyTime of the last effect, or 0 with no
    /// lines. flyPos is left at the last row's centre for the fly particle.
    /// </summary>
    float doLineDestroyEffect(ArrayList linePosList, ArrayList burstPos, bool b_FrontUI = false)
    {
        int lineCount = linePosList.Count;
        float totalDelay = 0.0f;

        flyPos = Vector3.zero;
        
        for (int i = 0; i < lineCount; ++i)
        {
            int lineY = (int)linePosList[i];

            float xCenter = -1;
            int burstWidth = 0;
            float burstWidth2 = 0;
            computeBurstWidth(burstPos, ref xCenter, ref burstWidth, ref burstWidth2, lineY);

            Vector3 effectPos = Board.idxToPosition(0, lineY);
            effectPos.x = xCenter;

            flyPos = Board.idxToPosition(0, lineY);
            flyPos.x = xCenter;

            GameObject effect = EffectHelper.instantiateEffect("Destroy_block_line_1");

            // Effects move to the front layer during any tutorial step, or when b_FrontUI is set
            // while the board is dimmed.
            if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
            {
                setFrontUILayer(effect, true);
            }

            if (b_FrontUI)
            {
                if (isDimmedMode())
                {
                    setFrontUILayer(effect, true);
                }
            }

            ObjectDestroyer destroyer = effect.GetComponent<ObjectDestroyer>();
            totalDelay = destroyer.destroyTime;

            effect.transform.localPosition = effectPos;

            UISprite effectSprite = effect.transform.Find("Destroy_linegrow").GetComponent<UISprite>();
            // Both glow sprites lose the pixel amount, while the four particle boxes below shrink
            // by the smaller world-size amount.
            effectSprite.width = effectSprite.width - burstWidth;

            effectSprite = effect.transform.Find("Destroy_whitegrow").GetComponent<UISprite>();
            effectSprite.width = effectSprite.width - burstWidth;

            ParticleSystem particle = effect.transform.Find("Block_destroy_Particle_blue").GetComponent<ParticleSystem>();
            ParticleSystem.ShapeModule particleShape = particle.shape;
            Vector3 vec = particleShape.box;
            vec.x = vec.x - burstWidth2;
            particleShape.box = vec;

            particle = effect.transform.Find("Block_destroy_Particle_star").GetComponent<ParticleSystem>();
            particleShape = particle.shape;
            vec = particleShape.box;
            vec.x = vec.x - burstWidth2;
            particleShape.box = vec;

            particle = effect.transform.Find("Block_destroy_Particle_violet").GetComponent<ParticleSystem>();
            particleShape = particle.shape;
            vec = particleShape.box;
            vec.x = vec.x - burstWidth2;
            particleShape.box = vec;

            particle = effect.transform.Find("Block_destroy_Particle_blue2").GetComponent<ParticleSystem>();
            particleShape = particle.shape;
            vec = particleShape.box;
            vec.x = vec.x - burstWidth2;
            particleShape.box = vec;
        }
 
        // The fly particle toward the fixed UI point is left out for TIMELIMIT stages and nuclear
        // bursts.
        if (Singleton<UIManager>.instance.stageType != "TIMELIMIT" && !flagNuclearBurst)
        {
            processFlyParticle(flyPos, new Vector3 (268f,440f,0), true);
        }

        Singleton<SoundManager>.instance.PlaySound("game_crush", false, 0f, true);

        return totalDelay;
    }

    /// <summary>
    /// Turns the picked positions into bombs of type _dol and plays the character skill effect at
    /// each one. The list is cleared afterwards, so the next call starts empty. A search that stops
    /// early converts fewer than _count blocks.
    /// </summary>
    public void ProcessSkillBomb(EN_DOL _dol, int _count)
    {
        SetSkillBombPosition(_dol, _count);

        if (list_SkillChangeBombPos.Count > 0)
        {
            for (int i = 0; i < list_SkillChangeBombPos.Count; i++)
            {
                Vector2 pos = list_SkillChangeBombPos[i];
                CellInfo ci = board.getCellInfo(pos);
                ci.setBlockType(_dol, 0, true);
                SetChaSkillEffect(true, Board.idxToPosition(pos));
            }

            list_SkillChangeBombPos.Clear();
        }
    }

    /// <summary>
    /// Fills list_SkillChangeBombPos up to _count. (15, 15) is kept as the value for "not found",
    /// and it ends the search for any pick. For row or column bombs a pick that shares a row
    /// or column with an earlier pick is retried, at most once per board cell in total.
    /// </summary>
    void SetSkillBombPosition(EN_DOL _dol, int _count)
    {
        if (list_SkillChangeBombPos.Count == _count)
        {
            return;
        }

        int retryCount = 0;
        for (int i = list_SkillChangeBombPos.Count; i < _count; i++)
        {
            Vector2 pos = new Vector2(15f, 15f);
            board.FineRandomFirmNormalBlockPosition(ref pos, true);
            if ( list_SkillChangeBombPos.Count == 0 )
            {
                if (pos.x == 15f)
                {
                    return;
                }

                list_SkillChangeBombPos.Add(pos); 
            }
            else
            {
                if (pos.x == 15f)
                {
                    return;
                }

                bool b_similar = false;

                // Only row and column bombs check for a shared line; other bomb types accept any
                // pick.
                if (_dol == EN_DOL.BOMB_HORZ)
                {
                    foreach (Vector2 item in list_SkillChangeBombPos)
                    {
                        if (item.y == pos.y)
                        {
                            b_similar = true;
                        }
                    }
                }
                else if (_dol == EN_DOL.BOMB_VERT)
                {
                    foreach (Vector2 item in list_SkillChangeBombPos)
                    {
                        if (item.x == pos.x)
                        {
                            b_similar = true;
                        }
                    }
                }

                if (b_similar == true)
                {
                    if (++retryCount < IngameDefines.xSize * IngameDefines.ySize)
                    {
                        i--;
                        continue;
                    }
                    break;
                }
                else
                {
                    list_SkillChangeBombPos.Add(pos);
                }
            }

        }
    }

    /// <summary>
    /// Runs only while bombs are pending. It resets two end flags, dims the board unless
    /// lastBonusCoinTime is set, and runs normalBomb and then crackerBomb. It then waits for all
    /// three end flags; threeBombEnd is not reset here. Chained bombs in mBombNextPos go through
    /// BurstBombIter until that list is empty.
    /// </summary>
    IEnumerator processBomb(float burstDelay, float waitTimePerBomb)
    {
        if (mBombCurrPos.Count <= 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(burstDelay);

        normalBombEnd = false;
        crackerBombEnd = false;

        if (!lastBonusCoinTime)
        {
            setDimmedMode(true); 
        }

        yield return StartCoroutine(normalBomb( burstDelay, waitTimePerBomb));
        yield return StartCoroutine(crackerBomb());
        yield return new WaitUntil(() => normalBombEnd && threeBombEnd && crackerBombEnd == true);

        if (mBombNextPos.Count > 0)
        {
            yield return new WaitForSeconds(burstDelay);
            while (mBombNextPos.Count > 0)
            {
                yield return BurstBombIter();
            }
        }

        // In GS_LVLUP the routine ends without removing the dim.
        if (gameState == GameState.GS_LVLUP)
        {
            yield break;
        }

        // The dim is removed only after splashing ends, and not in GS_BIGKINGHAMMER.
        yield return new WaitUntil(() => b_Splashing == false);

        if (gameState != GameState.GS_BIGKINGHAMMER)
        {
            if (objBombGen != null)
            {
                if (objBombGen.activeSelf)
                {
                    setFrontUILayer(objBombGen, false);
                }
            }

            setDimmedMode(false); 
        }
    }

    /// <summary>
    /// Spawns each pending bomb's effect and marks its splash cells, then shows those cells in
    /// front and bursts them together after waitTimePerBomb. A NUCLEAR bomb runs
    /// NuclearBurstRoutine, sets normalBombEnd and ends at once, so the bombs after it in the list
    /// are not handled here.
    /// </summary>
    IEnumerator normalBomb(float burstDelay, float waitTimePerBomb)
    {
        if (mBombCurrPos.Count <= 0)
        {
            yield break;
        }

        GameObject[] effects = new GameObject[mBombCurrPos.Count];
        GameObject effectObj = null;
        b_ExistBomb = false;

        for (int i = 0; i < mBombCurrPos.Count; i++)
        {
            Vector2 tIdx = (Vector2)mBombCurrPos[i];
            // mBombHash maps a bomb's board position to its type.
            EN_DOL bombType = (EN_DOL)mBombHash[tIdx];
            switch (bombType)
            {
                case EN_DOL.BOMB_CUBE:
                    effectObj = EffectHelper.instantiateEffect("Item_Cubebomb");
                    effectObj.transform.localPosition = Board.idxToPosition(tIdx);
                    SplashCube(tIdx);
                    b_ExistBomb = true;
                    break;

                case EN_DOL.BOMB_THREEVERT:
                    effectObj = EffectHelper.instantiateEffect("Item_threevertbomb");
                    effectObj.transform.localPosition = Board.idxToPosition(tIdx);
                    // A three-column bomb splashes columns x - 1, x and x + 1.
                    SplashVert(new Vector2(tIdx.x - 1, tIdx.y));
                    SplashVert(tIdx);
                    SplashVert(new Vector2(tIdx.x + 1, tIdx.y));
                    b_ExistBomb = true;
                    break;

                case EN_DOL.BOMB_SUPER:
                    effectObj = EffectHelper.instantiateEffect("Item_Superbomb");
                    effectObj.transform.localPosition = Board.idxToPosition(tIdx);
                    SplashVert(tIdx);
                    SplashCube(tIdx);
                    b_ExistBomb = true;
                    break;

                case EN_DOL.BOMB_VERT:
                    effectObj = EffectHelper.instantiateEffect("Item_bluelinebomb");
                    effectObj.transform.localPosition = Board.idxToPosition(tIdx);
                    SplashVert(tIdx);
                    b_ExistBomb = true;
                    break;

                case EN_DOL.BOMB_HORZ:
                    effectObj = EffectHelper.instantiateEffect("Item_redlinebomb");
                    effectObj.transform.localPosition = Board.idxToPosition(tIdx);
                    SplashHorz(tIdx);
                    b_ExistBomb = true;
                    break;

                case EN_DOL.NUCLEAR:
                    flagNuclearBurst = true;
                    nuclearPos = tIdx;
                    yield return StartCoroutine(NuclearBurstRoutine());
                    normalBombEnd = true;
                    yield break;
            }

            effects[i] = effectObj;
        }

        // With no handled bomb type, the flag is still set so that processBomb's wait can finish.
        if (!b_ExistBomb)
        {
            normalBombEnd = true;
            yield break;
        }

        yield return new WaitForSeconds(0.1f);

        foreach (GameObject effect in effects)
        {
            if (effect != null)
            {
                setFrontUILayer(effect, true);
            }
        }

        for (int i = 0; i < mBurstSplashPos.Count; ++i)
        {
            CellInfo ci = board.getCellInfo(mBurstSplashPos[i]);
            if (ci.block != null)
            {
                ci.block.setBlockAnimation(BlockAnimationState.BORN);
                setFrontLayer(ci.block.gameObject, true);
            }
        }
        yield return new WaitForSeconds(waitTimePerBomb);


        burstCustomList(mBurstSplashPos, b_ExistBomb);
        normalBombEnd = true;
    }

    /// <summary>
    /// Handles each BOMB_THREEVERT in turn. threeBombEnd is cleared before each one and set again
    /// by threeVertBombProcess, so the flag is true only between bombs and after the last.
    /// </summary>
    IEnumerator threeVertBomb()
    {
        for (int i = 0; i < mBombCurrPos.Count; i++)
        {
            Vector2 tIdx = (Vector2)mBombCurrPos[i];
            EN_DOL bombType = (EN_DOL)mBombHash[tIdx];
            if (bombType == EN_DOL.BOMB_THREEVERT)
            {
                GameObject effectObj = null;
                effectObj = EffectHelper.instantiateEffect("Sbs_bomb_Explosion");
                effectObj.transform.localPosition = Board.idxToPosition(tIdx);

                if (effectObj != null)
                {
                    setFrontUILayer(effectObj, true);
                }

                threeBombEnd = false;
                yield return threeVertBombProcess(tIdx);
            }
        }
    }

    /// <summary>
    /// Splashes the three columns around centerPos and sets threeBombEnd after a fixed 1 s wait.
    /// </summary>
    IEnumerator threeVertBombProcess(Vector2 centerPos)
    {
        GameObject[] effects = new GameObject[mBombCurrPos.Count];
        GameObject effectObj = null;
        effectObj = EffectHelper.instantiateEffect("Item_threevertbomb");
        effectObj.transform.localPosition = Board.idxToPosition(centerPos);
        setFrontUILayer(effectObj, true);

        SplashVert(new Vector2(centerPos.x - 1, centerPos.y));
        SplashVert(centerPos);
        SplashVert(new Vector2(centerPos.x + 1, centerPos.y));

        yield return new WaitForSeconds(1.0f);
        threeBombEnd = true;
    }

    /// <summary>
    /// Runs a three-rocket starfall for each BOMB_THREEVERT entry, one bomb after another, clearing
    /// threeBombEnd before each.
    /// </summary>
    IEnumerator starfallBomb()
    {
        for (int i = 0; i < mBombCurrPos.Count; i++)
        {
            Vector2 tIdx = (Vector2)mBombCurrPos[i];
            EN_DOL bombType = (EN_DOL)mBombHash[tIdx];
            if (bombType == EN_DOL.BOMB_THREEVERT)
            {
                GameObject effectObj = null;
                effectObj = EffectHelper.instantiateEffect("Sbs_bomb_Explosion");
                effectObj.transform.localPosition = Board.idxToPosition(tIdx);

                if (effectObj != null)
                {
                    setFrontUILayer(effectObj, true);
                }

                threeBombEnd = false;
                yield return starFallProcess(tIdx, 3);
            }
        }
    }

    /// <summary>
    /// Launches repeatCount rockets 0.1 s apart from one source, all sharing resultVectorList. Only
    /// the last rocket gets the onStarFallEnd callback. The routine does not wait for the rockets
    /// to land.
    /// </summary>
    IEnumerator starFallProcess(Vector2 pos, int repeatCount)
    {
        Vector3 srcPos = Board.idxToPosition(pos);
        List<Vector2> resultVectorList = new List<Vector2>();

        if (!lastBonusCoinTime)
        {
            setDimmedMode(true);
        }

        for (int i = 0; i < repeatCount; ++i)
        {
            if (repeatCount - 1 == i)
            {
                StartCoroutine(processOneRocket(resultVectorList, srcPos, onStarFallEnd));
            }
            else
            {
                StartCoroutine(processOneRocket(resultVectorList, srcPos, null));
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
#endregion
}
