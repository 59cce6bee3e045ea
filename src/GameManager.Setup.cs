/*
 * Sets up the in-game scene and runs the start-of-round and hammer sequences for GameManager.
 * setupUIElements, setupCharacter and setupSound queue their work on SerialJobManager, so UI
 * lookups, effect presets and the character are created one job after another. setupLevel is a
 * coroutine that reads the episode file and fills goal, turn, score and time state into statistics
 * and into the UI components found by setupUIElements. processBooster then plays the chosen
 * boosters and the character's start skill while input is blocked. BigKingHammer, the two burst
 * methods and Cor_EndAllHammerBurst run the hammer flow, and highlightObj lifts named UI or board
 * objects above the dimmed layer for tutorials.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Picks the background and bottom-bar sprites for a stage style, then passes the same style
    /// string to the mission, score, block and time UIs. A style that matches no case leaves the
    /// sprites unchanged but still reaches those four calls. "normal" and "finale" stretch the
    /// bottom bar as a sliced 920x190 sprite, while "TIMELIMIT" uses a simple sprite at its native
    /// pixel size.
    /// </summary>
    private void SetUIStyle(string _style)
    {
        switch (_style)
        {
            case "normal":
                bg.SetSprite("bg");
                topUI.spriteName    = "top_bar";
                bottomUI.img_BG.spriteName = "bottom_bar";
                bottomUI.img_BG.type = UIBasicSprite.Type.Sliced;
                bottomUI.img_BG.SetDimensions(920, 190);
                bottomUI.img_Ban1.spriteName = "bottom_ban1";
                bottomUI.img_Ban2.spriteName = "bottom_ban2";
                break;
            case "TIMELIMIT":
                bg.SetSprite("bg");
                topUI.spriteName    = "top_bar";
                bottomUI.img_BG.spriteName = "bottom_bar";
                bottomUI.img_BG.type = UIBasicSprite.Type.Simple;
                bottomUI.img_BG.MakePixelPerfect();
                bottomUI.img_Ban1.spriteName = "bottom_ban1";
                bottomUI.img_Ban2.spriteName = "bottom_ban2";
                break;
            case "finale":
                bg.SetSprite("finalestage_bg");
                topUI.spriteName = "top_bar";
				bottomUI.img_BG.spriteName = "bottom_bar";
				bottomUI.img_BG.type = UIBasicSprite.Type.Sliced;
				bottomUI.img_BG.SetDimensions(920, 190);
				bottomUI.img_Ban1.spriteName = "bottom_ban1";
				bottomUI.img_Ban2.spriteName = "bottom_ban2";
		        // The neon background is parented to topUI and offset by the negative of topUI's
		        // local y. With an unscaled top bar, this places it at y zero of the top bar's
		        // parent.
		        GameObject finalstageBg = Singleton<ResourceManager>.instance.Load<GameObject>("ingameeffect", "Finalstage_neonBg");
                GameObject finalstageBgObj = Singleton<ResourceManager>.instance.Instantiate(finalstageBg, topUI.transform);
                finalstageBgObj.transform.localPosition = new Vector3(0, -topUI.transform.localPosition.y, 0);
                break;
        }
        missionUI.SetStyleMissionUI(_style);
        scoreUI.SetStyleScoreUI(_style);
        blockUI.SetStyleBlockUI(_style);
        timeUI.SetStyleTimeUI(_style);
    }
   
    /// <summary>
    /// Fills the skill description balloon and builds the character skill popup. It returns early
    /// when the playing character has no charCode, which leaves characterSkillPopup and the related
    /// fields unset. The balloon text comes from playChaData (charCode and breakCount). The popup
    /// text and portrait come from statistics.characterData, which setupCharacter assigns when
    /// userCharCode is set.
    /// </summary>
    private void initCharacterSkillUI()
    {
        if (GlobalDataManager.UserData.playChaData.charCode == null)
            return;
        BTLabel Label = skillDescBalloon.transform.Find("Label").GetComponent<BTLabel>();
        MasterData.instance.setSkillData(Label, GlobalDataManager.UserData.playChaData.charCode, GlobalDataManager.UserData.playChaData.breakCount);
        characterSkillPopup     = EffectHelper.getEffectPreset("Characterskill_popup");
        characterSkillPopupAnima = characterSkillPopup.transform.Find("Chaskillpopup_Anima").gameObject;
        skill_item_Label        = characterSkillPopupAnima.transform.Find("Skill_item_Label").GetComponent<BTLabel>();
        skill_item_Label.text   = MasterData.instance.GetCharacterSkillString2(statistics.characterData.skillcode);
        cha_pos                 = characterSkillPopupAnima.transform.Find("Cha_pos").GetComponent<UISprite>();

        // ParseCharacterType turns the character code into a type key. A key not listed here
        // leaves cha_pos with the sprite it already had.
        switch (GOHelper.ParseCharacterType(statistics.characterData.charcode))
        {
            case "C_RJ":
                cha_pos.spriteName = "Chaskill_popup_RJ";
                break;
            case "C_CH":
                cha_pos.spriteName = "Chaskill_popup_CH";
                break;
            case "C_MA":
                cha_pos.spriteName = "Chaskill_popup_MA";
                break;
            case "C_CK":
                cha_pos.spriteName = "Chaskill_popup_CK";
                break;
            case "C_SK":
                cha_pos.spriteName = "Chaskill_popup_SK";
                break;
            case "C_KY":
                cha_pos.spriteName = "Chaskill_popup_KY";
                break;
            case "C_TT":
                cha_pos.spriteName = "Chaskill_popup_TT";
                break;
        }

        skillPopupSound = "game_skill_use";

    }

    /// <summary>
    /// Does nothing while the type-1 tutorial still needs to run. When userCharCode is set, its
    /// master data must exist; otherwise the whole setup is abandoned, including set effects and
    /// the character spawn. The rest is queued as four serial jobs, so the character exists before
    /// the touch button is placed on it and before the skill UI reads statistics.characterData.
    /// </summary>
    void setupCharacter()
    {
        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
            return;

        if (!string.IsNullOrEmpty(GlobalDataManager.UserData.userCharCode))
        {
            characterData = MasterData.instance.GetCharInfoData(GlobalDataManager.UserData.userCharCode);
            if (characterData == null)
                return;
            statistics.characterData = characterData;
        }
        // Set effect data is looked up by the current set id. A null result is logged but is still
        // stored in statistics.
        SerialJobManager.AddJob(() => {
            if (!string.IsNullOrEmpty(GlobalDataManager.curSetId))
            {
                setEffectData = MasterData.instance.setEffectData[GlobalDataManager.curSetId];
                if (setEffectData == null)
                {
                    Logger.LogError("set effect data not exist. set id : " + GlobalDataManager.curSetId);
                }
                statistics.setEffectData = setEffectData;
            }
        });
        SerialJobManager.AddJob(() => {
            // uiRoot is assigned in the first job of setupUIElements, so that job must run before
            // this one. onCharacterAnimComplete is handed to the new character as its callback.
            character = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, uiRoot, new Vector3(-88f, 390f, 0f), new Vector3(0.4f, 0.4f, 0f), 2,
                onCharacterAnimComplete);
        });
        SerialJobManager.AddJob(() => {
            // The button is positioned from the character made in the previous job, which is why
            // this step runs as its own, later job.
            var btnCharacter = uiRoot.Find("BtnCharacter").GetComponent<TouchCharacter>();
            btnCharacter.SetPositionButton(character);
        });
        SerialJobManager.AddJob(() => initCharacterSkillUI());
    }

    /// <summary>
    /// Chooses the BGM list by stage type and plays a random entry. Random.Range with int bounds
    /// excludes the upper bound, so i is 0 or 1 for the two normal tracks and always 0 for the
    /// finale list.
    /// </summary>
    public void playGameBGM()
    {
        string[] bgmlist;
        if (Singleton<UIManager>.instance.stageType == "finale")
        {
            string[] finaleBGM = { "bgm_fn_ingame" };
            bgmlist = finaleBGM;
        }
        else
        {
            string[] normalBGM = { "bgm_ingame_1", "bgm_ingame_2" };
            bgmlist = normalBGM;
        }
        var i = UnityEngine.Random.Range(0, bgmlist.Length);
        Singleton<SoundManager>.instance.PlayBGM(bgmlist[i]);
    }

    /// <summary>
    /// Ingame sounds are imported in a serial job. Starting the BGM is registered as a callback for
    /// when the loading popup closes, so music begins once loading ends rather than right away.
    /// </summary>
    void setupSound()
    {
        SerialJobManager.AddJob(() => {
            Singleton<SoundManager>.instance.importIngameSound();
        });
        Singleton<SceneManager>.instance.setLoadingPopupClose(() => {
            playGameBGM();
        });
    }

    /// <summary>
    /// Loads the episode file from persistent data, takes the level at mapIndex, and derives the
    /// goal, supply type, hurdles, turn count, star score and time limit. It yields while loading
    /// and once more before the turn setup, so it must be driven by StartCoroutine or yielded on.
    /// It writes into missionUI, blockUI, scoreUI and timeUI, so setupUIElements must already have
    /// run.
    /// </summary>
    IEnumerator setupLevel()
    {
        ThemeFile _file = new ThemeFile();
        if (GlobalDataManager.episodeFilename.Equals("EpisodeTest"))
        {
            yield return _file.loadFromPersistentData(string.Format("{0}.ep", GlobalDataManager.episodeFilename));
        }
        else
        {
            yield return _file.loadFromPersistentData(string.Format("{0}.ep", GlobalDataManager.episodeFilename));
        }

        levelData = _file.GetLevel(GlobalDataManager.mapIndex);
        // The ThemeFile reference is dropped once the level is taken out, so only levelData is
        // kept.
        _file = null;

        goal                   = EnumConverter.dataToMission(levelData.mission);
        supplyType             = EnumConverter.dataToSupplyType((ExtensionType)levelData.extensiontype);
        
		statistics.MissionGoalCount = levelData.missionParam;
        // hurdle gets the line count only when there is at least one line and a non-empty shape
        // set. For example, 4 lines with an empty hurdleShapeSet gives 0.
        hurdle                 = ((levelData.hurdleLineCount > 0 && levelData.hurdleShapeSet != null && levelData.hurdleShapeSet.Length > 0) ? levelData.hurdleLineCount : 0);
        hurdleIdx              = 0;

        // Time-goal levels skip the mission counter and goal type setup.
        if (goal != EN_CND.TIME)
        {
            refreshMissionCount();
            missionUI.setGoalType(goal);
        }

        yield return null;

        statistics.RemainTurnCount = levelData.turnCount;
        // Zero, negative and very large counts all become INFINITE_TURN. For example, turnCount 0
        // is stored as INFINITE_TURN, and so is any value at or above it.
        if (levelData.turnCount <= 0 || levelData.turnCount >= IngameDefines.INFINITE_TURN)
            statistics.RemainTurnCount = IngameDefines.INFINITE_TURN;

        // Only map indexes 0 to 2 of Episode1 force the normal turn label.
        if (GlobalDataManager.mapIndex < 3 && GlobalDataManager.episodeFilename.Equals("Episode1"))
            blockUI.forceNormalTurnLabel = true;

        blockUI.setTurnCount(statistics.RemainTurnCount);
        // A star3point of 0 leaves the score UI's star score as it was.
        if (levelData.star3point != 0)
            scoreUI.SetStarScore(levelData.star3point);

        // The remaining time comes from GlobalDataManager.timeLimit rather than from levelData. It
        // is set for every level, not only time goals.
        statistics.remainTime = GlobalDataManager.timeLimit;
        timeUI.SetTimeUI(statistics.remainTime);
    }

    /// <summary>
    /// Shows the goal popup with its two sounds, holds it for 2.5 seconds of scaled time, then
    /// hides it.
    /// </summary>
    IEnumerator showMissionPopup()
    {
        missionPopup.setupPopup(goal);
        missionPopup.show();

        Singleton<SoundManager>.instance.PlaySound("game_misson_popup");
        Singleton<SoundManager>.instance.PlaySound("vc_ui_game_start");

        yield return new WaitForSeconds(2.5f);

        missionPopup.show(false);
    }

    /// <summary>
    /// Plays the swap booster effect under the effect root, waits two seconds, then shows the swap
    /// UI.
    /// </summary>
    private IEnumerator Cor_ProcessBosterSwap()
    {
        var prefab  = Singleton<ResourceManager>.instance.Load<GameObject>("ingameeffect", "Item_swap_UI");
        var obj     = Singleton<ResourceManager>.instance.Instantiate(prefab, EffectHelper.effectRoot);
        obj.SetActive(true);
        Singleton<SoundManager>.instance.PlaySound("bs_swap_use");

        yield return new WaitForSeconds(2);

        blockUI.ShowSwapUI();
    }

    /// <summary>
    /// Finds one cell where a nuclear block can be generated and flies it there, then stops after
    /// the first success. Each candidate that passes AbleToGen is marked FIRM while checking that
    /// the first window shape, cnst0, still has space. On success the mark is set back to NONE
    /// before the effect plays. If no cell qualifies, the loops end without an effect.
    /// </summary>
    private IEnumerator Cor_ProcessBoosterSuperBomb()
    {
        var pivotX = UnityEngine.Random.Range(0, IngameDefines.xSize);
        var pivotY = UnityEngine.Random.Range(board.validBtm, board.validTop);
        for (var y = 0; y < IngameDefines.ySize; ++y)
        {
            for (var x = 0; x < IngameDefines.xSize; ++x)
            {
                // Scanning starts at a random pivot and wraps with modulo, so each cell is tried
                // once in rotated order. For example, with xSize 10 and pivotX 7, x from 0 to 9
                // visits columns 7, 8, 9, 0 and on up to 6. pivotY is drawn from validBtm up to,
                // but not including, validTop.
                var tX = (pivotX + x) % IngameDefines.xSize;
                var tY = (pivotY + y) % IngameDefines.ySize;
                if (!board.AbleToGen(tX, tY))
                    continue;
                board.cells[tX, tY].dolStat = EN_DSTAT.FIRM;
                EN_CNST gen0 = shapeManager.cnst0;
                if (!shapeManager.isExistSpace(gen0))
                    continue;
                board.cells[tX, tY].dolStat = EN_DSTAT.NONE;
                Singleton<SoundManager>.instance.PlaySound("bs_ctbomb_fx");
                var obj   = EffectHelper.getEffectPreset("Item_Ssb_UI");
                // The 1.1 second wait lets the booster effect play first. GenFlyBlock is awaited,
                // so processBooster goes on only after it finishes.
                yield return new WaitForSeconds(1.1f);
                yield return StartCoroutine(board.GenFlyBlock(obj, tX, tY, EN_DOL.NUCLEAR, true, 0.6f));

                yield break;
            }
        }
    }

    /// <summary>
    /// Waits out the 2.1 second effect, then inserts a DB shape into window 0. ApplyCnstWindows
    /// then pushes the change, as SetInitialShapes also does after editing windows.
    /// </summary>
    private IEnumerator Cor_ProcessBoosterDoubleBlock()
    {
        var obj = EffectHelper.getEffectPreset("Item_dbblock_UI");
        Singleton<SoundManager>.instance.PlaySound("bs_dblblock_use");

        yield return new WaitForSeconds(2.1f);

        shapeManager.InsertCnstToWindow(0, EN_CNST.DB, true);
        shapeManager.ApplyCnstWindows();
    }

    /// <summary>
    /// Runs each chosen pre-game booster in a fixed order: turn plus 3, swap, super bomb, then
    /// double block. The character's start_addturn skill comes last. Input stays BLOCK throughout
    /// and turns READY at the end. Each step is awaited, so the effects do not overlap.
    /// </summary>
    IEnumerator processBooster()
    {
        shapeManager.inputStatus = IN_STAT.BLOCK;

        if (GlobalDataManager.plus3)
            yield return Cor_ProcessBoosterTurnPlus(3, false);

        if (GlobalDataManager.swap)
        {
            // The swap booster grants three swaps, and the count is set before its effect plays.
            GlobalDataManager.swap_Count = 3;
            yield return StartCoroutine(Cor_ProcessBosterSwap());
        }

        if (GlobalDataManager.superBomb)
            yield return StartCoroutine(Cor_ProcessBoosterSuperBomb());

        if (GlobalDataManager.boosterDoubleBlk)
            yield return StartCoroutine(Cor_ProcessBoosterDoubleBlock());

        if (characterData != null && characterData.skillcode == "start_addturn")
        {
            var obj = EffectHelper.getEffectPreset("Item_turn_UI").GetComponent<ObjectDestroyer>();
            // The wait is the effect's destroyTime less 0.8 seconds, or 2.7 when it has no
            // ObjectDestroyer. With the fallback that gives 2.7 - 0.8 = 1.9 seconds, so the turns
            // are added before the effect is removed.
            float waitTime = 2.7f;
            if (obj != null)
                waitTime = obj.destroyTime;
            waitTime -= 0.8f;
            yield return new WaitForSeconds(waitTime);
            if (characterData != null)
                statistics.addRemainTurnCount(characterData.skillvalue_1);
            blockUI.setTurnCount(statistics.RemainTurnCount);
        }

        shapeManager.inputStatus = IN_STAT.READY;
    }

    /// <summary>
    /// Enters GS_BIGKINGHAMMER, dims the scene, and lifts the board border and every block and tile
    /// above the dim. It then shows hammerUI and waits until the UI has closed and no hammer burst
    /// is pending. Afterwards it either resumes play (from game end) or reverts the previous state,
    /// then undoes the dim and the layering. Cor_EndAllHammerBurst waits for the state to leave
    /// GS_BIGKINGHAMMER, so the state change made here is what lets it go on.
    /// </summary>
    public IEnumerator BigKingHammer(bool fromGameEnd)
    {
        ChangeGameStatus(GameState.GS_BIGKINGHAMMER);
        setDimmedMode(true, true);
        setFrontLayer(board.borderRoot.gameObject, true);

        for (int x = 0; x < IngameDefines.xSize; x++)
        {
            for (int y = 0; y < IngameDefines.ySize; y++)
            {
                var cell = board.getCellInfo(x, y);
                if (cell == null)
                    continue;
                if (cell.block != null)
                    setFrontLayer(cell.block.gameObject, true);
                if (cell.tile != null)
                    setFrontLayer(cell.tile.gameObject, true);
            }
        }

        hammerUI.gameObject.SetActive(true);

        // Both checks are needed, because the UI can close while a burst is still resolving.
        // b_UseKingHammer is cleared in Cor_EndAllHammerBurst only after processBomb finishes.
        yield return new WaitUntil(() => !hammerUI.gameObject.activeInHierarchy && //종료후의
                                                !hammerUI.b_UseKingHammer);        //폭파대기

        // When b_ExistBomb is set, a further 0.3 seconds pass before the state changes.
        if (b_ExistBomb)
            yield return new WaitForSeconds(0.3f);

        if (fromGameEnd)
        {
            // A GS_LVLUP state reached during the hammer is kept. Otherwise play resumes with the
            // end reason cleared and input ready.
            if (gameState != GameState.GS_LVLUP)
            {
                ChangeGameStatus(GameState.GS_PLAY);
                endReason = EndReason.NA;
                shapeManager.inputStatus = IN_STAT.READY;
            }
        }
        else
        {
            revertGameStatus();
        }

        setDimmedMode(false, true);
        setFrontLayer(board.borderRoot.gameObject, false);

        for (int x = 0; x < IngameDefines.xSize; x++)
        {
            for (int y = 0; y < IngameDefines.ySize; y++)
            {
                var cell = board.getCellInfo(x, y);
                if (cell == null)
                    continue;
                if (cell.block != null)
                    setFrontLayer(cell.block.gameObject, false);
                if (cell.tile != null)
                    setFrontLayer(cell.tile.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Plays the add-turn effect with the increase on both number sprites and waits 1.9 seconds
    /// (2.7 less 0.8). It then turns on the turn particle, adds the turns to statistics and
    /// refreshes the turn label. When fromGameEnd is true, it also blocks input at the start and
    /// returns to GS_PLAY at the end, with the end reason cleared and input READY, so a game that
    /// was ending goes on. When false, the caller owns state and input.
    /// </summary>
    public IEnumerator Cor_ProcessBoosterTurnPlus(int increaseTurnCount, bool fromGameEnd)
    {
        if (fromGameEnd)
        {
            shapeManager.inputStatus = IN_STAT.BLOCK;
        }

		// 사운드처리 
        Singleton<SoundManager>.instance.PlaySound("bs_addturn_use");
        
        //템 연출처리
		var obj = EffectHelper.getEffectPreset("Item_turn_UI");
        UISprite num_StartTurnCount = obj.transform.Find("Bubble/Num_3").GetComponent<UISprite>();
        UISprite num_EndTurnCount = obj.transform.Find("Num_3 (1)").GetComponent<UISprite>();

        // Both number sprites use the same name, built from the "item_turn_num" prefix and the
        // increase.
        num_StartTurnCount.spriteName = Singleton<UIManager>.instance.StringAdder("item_turn_num", increaseTurnCount.ToString());
        num_EndTurnCount.spriteName = Singleton<UIManager>.instance.StringAdder("item_turn_num", increaseTurnCount.ToString());

        float waitTime = 2.7f;
		waitTime -= 0.8f;
        

		yield return new WaitForSeconds(waitTime);

        // 턴남아있는숫자에 이펙트먹이게함.
        var paricleTurnPlus = blockUI.transform.Find("OBJ_Turn/Particle_TurnPlus");

        paricleTurnPlus.gameObject.SetActive(true);

        // 카운트 변경
        Singleton<SoundManager>.instance.PlaySound("game_turn_add");

        statistics.addRemainTurnCount(increaseTurnCount);
		blockUI.setTurnCount(statistics.RemainTurnCount);

        obj.SetActive(false);

        if (fromGameEnd)
        {
            ChangeGameStatus(GameState.GS_PLAY);
            endReason = EndReason.NA;
            shapeManager.inputStatus = IN_STAT.READY;
        }
        yield break;
    }

    /// <summary>
    /// 3x3범위의 폭파
    /// </summary>
    /// <param name="hitPos">중앙의</param>
    public void kingHammerBurst3By3(Vector3 hitPos)
    {
        PrepareBurst(true);
        // hitPos x and y are cut down to int cell indices, and the loops cover that cell and its
        // eight neighbours. For example, hitPos (4.7, 2.2) visits x 3 to 5 and y 1 to 3. Positions
        // where getCellInfo gives null, or where the cell has no block, are skipped.
        for (int x = (int)hitPos.x - 1; x <= (int)hitPos.x + 1; x++)
        {
            for (int y = (int)hitPos.y - 1; y <= (int)hitPos.y + 1; y++)
            {
                var cell = board.getCellInfo(x, y);
                if (cell == null)
                    continue;
                if (cell.block == null)
                    continue;

                processAllHammerBurst(new Vector2(x, y), cell.block.dolKind);
            }
        }
        // EndAllHammerBurst starts the follow-up coroutine without waiting for it, so this method
        // returns before the bombs resolve.
        EndAllHammerBurst();
    }

    /// <summary>
    /// 세로 3줄 폭파
    /// </summary>
    /// <param name="hitPos">중앙</param>
    public void kingHammerBurst3Line(Vector3 hitPos)
    {
        // Bursts every block in the three rows around hitPos.y, across the board. The int row
        // index is compared with the float bound. For example, hitPos.y 4.5 starts at row 3 and
        // stops after row 5, since 5 <= 5.5 but 6 is not.
        PrepareBurst(true);
        for (int x = 0; x <= IngameDefines.xSize; x++)
        {
            for (int y = (int)hitPos.y - 1; y <= hitPos.y + 1; y++)
            {
                var cell = board.getCellInfo(x, y);
                if (cell == null)
                    continue;
                if (cell.block == null)
                    continue;

                processAllHammerBurst(new Vector2(x, y), cell.block.dolKind);
            }
        }

        EndAllHammerBurst();
    }

    /// <summary>
    /// Raises or lowers one tutorial target, named by objName, above the dimmed layer. ENT_ names
    /// point into the game-start popup and BS_ names to its booster buttons. IGM_ names point to
    /// in-game UI and IT_ names to bottom item buttons. Any other non-empty name is read as board
    /// coordinates "x,y", and an empty name only changes the dim.
    /// </summary>
    public void highlightObj(string objName, bool isHighlight)
    {
        // The dim is skipped only when forceDimmed is set and isHighlight is false, so a forced
        // dim stays on when a target is lowered.
        if (!(TutorialManager.forceDimmed && !isHighlight)) 
        {
            setDimmedMode(isHighlight);
        }

        if (objName == "ENT_MISSION")
        {
            var popupGS = Singleton<PopupManager>.instance.Open<PopupGameStart>();
            setPopupLayer(popupGS.mission, isHighlight);
        }
        else if (objName == "ENT_CHAR")
        {
            var popupGS = Singleton<PopupManager>.instance.Open<PopupGameStart>();
            setPopupLayer(popupGS.mainCharacterPos.gameObject, isHighlight);
        }
        else if (objName == "BS_ADDTURN" || objName == "BS_DBLBLOCK" || objName == "BS_CTBOMB" || objName == "BS_SWAP")
        {
            var popupGS = Singleton<PopupManager>.instance.Open<PopupGameStart>();
            var booster = popupGS.getBoosterBtnObj(objName);

            // When the start popup has no button for this booster, the ForDimmedUIPanel's
            // ItemSetting children are searched by item type name. If neither has it, the method
            // returns after the dim has already been changed.
            if (booster == null) 
            {
                var itemSetting = forDimmedUIPanel.GetComponentsInChildren<ItemSetting>();

                foreach(ItemSetting item in itemSetting) 
                {
                    if (item.itemType.ToString() == objName) 
                    {
                        booster = item.gameObject;
                        break;
                    }
                }

                if(booster == null) 
                {
                    return;
                }
            }
            setPopupLayer(booster, isHighlight);
        }
        else if (objName == "IGM_MISSION")
        {
            if (Singleton<UIManager>.instance.stageType == "finale")
            {
                setPopupLayer(missionUI.IMG_Board_Finale.gameObject, isHighlight);
                setPopupLayer(missionUI.neon_02, isHighlight);
            }
            else
            {
                setPopupLayer(missionUI.img_Board, isHighlight);
                missionUI.img_Board.transform.Find("High").gameObject.SetActive(isHighlight);
            }
            setPopupLayer(missionUI.txt_Current.gameObject, isHighlight);
            setPopupLayer(missionUI.txt_Goal.gameObject, isHighlight);
            setPopupLayer(missionUI.img_GoalIcon.gameObject, isHighlight);
        }
        else if (objName == "IGM_SCORE")
        {
            setPopupLayer(scoreUI.gameObject, isHighlight);
            // The score panel depths are raised recursively while highlighted and set to 5
            // otherwise.
            if (isHighlight)
                GOHelper.setPanelDepthRecursive(scoreUI.transform, 12001);
            else
                GOHelper.setPanelDepthRecursive(scoreUI.transform, 5);
            scoreUI.transform.Find("High").gameObject.SetActive(isHighlight);
        }
        else if (objName == "IGM_CHAR")
        {
            var popupFrontPanel = Singleton<PopupManager>.instance.frontPanel.GetComponent<UIPanel>();
            setPopupLayer(character.gameObject, isHighlight);
            // The character draws with a MeshRenderer rather than a panel. Its sorting order is
            // put one above the popup front panel while highlighted, and set to 2 otherwise.
            if (isHighlight)
                character.GetComponent<MeshRenderer>().sortingOrder = popupFrontPanel.sortingOrder + 1;
            else
                character.GetComponent<MeshRenderer>().sortingOrder = 2;
        }
        else if (objName == "IGM_CURR_SHAPE")
        {
            setPopupLayer(blockUI.obj_NextBlock, isHighlight);
            blockUI.obj_NextBlock.transform.Find("High").gameObject.SetActive(isHighlight);
            blockUI.obj_NextBlock.transform.Find("IMG_NextBlockBGShadow").gameObject.SetActive(!isHighlight);
        }
        else if (objName == "IGM_NEXT_SHAPE")
        {
            setPopupLayer(blockUI.obj_NextNextBlock, isHighlight);
            blockUI.obj_NextNextBlock.transform.Find("High").gameObject.SetActive(isHighlight);
        }
        else if (objName == "IGM_PAUSE")
        {
            setPopupLayer(pauseBtn, isHighlight);
        }
        else if (objName == "IGM_TURN")
        {
            blockUI.tutorialTurnBG.SetActive(isHighlight);
            setPopupLayer(blockUI.obj_Turn, isHighlight);
        }
        else if (objName == "IGM_ITEMS")
        {
            // Input is set to BLOCK whether the items are being highlighted or lowered.
            shapeManager.inputStatus = IN_STAT.BLOCK;
            foreach (var btn in bottomUI.btns)
            {
                setPopupLayer(btn, isHighlight);
            }
        }
        else if(objName == "IGM_SWAP")
        {
            setPopupLayer(blockUI.obj_Swap, isHighlight);
        }
        else if (objName == "IT_CTPWR" || objName == "IT_MINIHAM" || objName == "IT_SGLBLOCK" || objName == "IT_CHANGER" || objName == "IT_CLBOMB")
        {
            var item = bottomUI.getItemBtnObj(objName);

            if (item == null) 
            {
                return;
            }

            // The item's count display is hidden in both directions before the button is layered.
            BottomUI.showItemCount(item.transform, false);
            setPopupLayer(item, isHighlight);
            shapeManager.inputStatus = IN_STAT.BLOCK;
        }
        else if (!string.IsNullOrEmpty(objName))
        {
            // A name like "3,2" gives column 3 and row validBtm + 2, so tutorial rows count from
            // the bottom of the valid area. A name without a comma or with non-numeric parts makes
            // int.Parse or the index throw.
            var pos    = objName.Split(',');
            var blockX = int.Parse(pos[0]);
            var blockY = board.validBtm + int.Parse(pos[1]);

            // The skill sound and particle play when the highlight is removed. The particle is
            // placed at Board.idxToPosition of the target and layered above the dim.
            if (!isHighlight)
            {
                Singleton<SoundManager>.instance.PlaySound("game_charskill");
                var blockPos     = Board.idxToPosition(blockX, blockY);
                var obj          = EffectHelper.instantiateEffect("Particle_charskill_create");
                obj.transform.localPosition = blockPos;
                setPopupLayer(obj, true);
            }

            var block = board.getBlock(blockX, blockY);
            if (block != null)
                setFrontLayer(block.gameObject, isHighlight);
        }
    }

    private void EndAllHammerBurst()
    {
        StartCoroutine(Cor_EndAllHammerBurst());
    }

    /// <summary>
    /// Resolves the hammer's bursts through processBomb, then clears b_UseKingHammer so
    /// BigKingHammer's wait can finish. It waits for the state to leave GS_BIGKINGHAMMER before any
    /// follow-up checks. After key box effects and the mission count, it starts the thunder
    /// break-away and the sweep display without waiting for them. It then ends the round with
    /// normalClear or GameEnd(NoRoom) when those hold, and otherwise play simply continues.
    /// </summary>
    private IEnumerator Cor_EndAllHammerBurst()
    {
        yield return StartCoroutine(processBomb(0, bombWaitEndTime));

        hammerUI.b_UseKingHammer = false;
        // When the state is already something else, this wait passes without waiting for a state
        // change.
        yield return new WaitUntil(() => gameState != GameState.GS_BIGKINGHAMMER);

        ProcessKeyBoxEffect();
        refreshMissionCount();

        if (mThunderBlocks.Count > 0)
        {
            StartCoroutine(BreakAwayInBurst());
        }
        if (board.isSweeped())
        {
            StartCoroutine(DisplaySweepRoutine());
        }
        // Clear is checked before room, so a result that both meets the goal and leaves no room
        // counts as a clear.
        CheckClearResult ccr = checkGameClear();
        if (ccr == CheckClearResult.Clear)
        {
            normalClear();
            yield break;
        }
        else if (CheckNoRoom())
        {
            GameEnd(EndReason.NoRoom);
            yield break;
        }
    }

    /// <summary>
    /// Finds the in-game UI components by their paths under "UI Root" across three serial jobs.
    /// Later setup reads these fields, so this must be queued first. The second job hides overlays
    /// and instantiates the BG prefab under GameRoot. The third prepares the combo and line clear
    /// popups. A missing path makes Transform.Find return null, and the GetComponent call on it
    /// then throws.
    /// </summary>
    private void setupUIElements()
    {
        SerialJobManager.AddJob(() => {
            uiRoot = GameObject.Find("UI Root").transform;

            blockUI  = uiRoot.Find("NextBlockUI").GetComponent<BlockUI>();
            scoreUI  = uiRoot.Find("ScoreUI").GetComponent<ScoreUI>();
            missionUI = uiRoot.Find("MissionUI").GetComponent<MissionUI>();
            timeUI   = uiRoot.Find("TimeUI").GetComponent<TimeUI>();

            failUI   = uiRoot.Find("FailUI").GetComponent<FailUI>();
            clearUI  = uiRoot.Find("ClearUI").GetComponent<ClearUI>();
            rankUpUI = uiRoot.Find("RankUpUI").GetComponent<RankUpUI>();
            topUI    = uiRoot.Find("TopUI").GetComponent<UISprite>();
            bottomUI = uiRoot.Find("BottomUI").GetComponent<BottomUI>();
            
            hammerUI = uiRoot.Find("ForDimmedUIPanel/SuperHammerUI").GetComponent<HammerUI>();
            
            pocketUI = uiRoot.Find("PocketUI").GetComponent<PocketUI>();
            bottomItemTipUI = uiRoot.Find("ForDimmedUIPanel/BottomItemTipUI").GetComponent<BottomItemTipUI>();

            CFScreen              = uiRoot.Find("ClearFailScreen").GetComponent<ClearFailScreen>();
            missionPopup     = uiRoot.Find("MissionPopup").GetComponent<MissionPopup>();
            challengeTryAgain     = uiRoot.Find("ChallengeTryAgain").GetComponent<ChallengeTryAgain>();
            starPointUI           = uiRoot.Find("StarPoint").gameObject;
            pauseBtn              = uiRoot.Find("PauseBtn").gameObject;
            leftAnchor            = uiRoot.Find("LeftAnchor");
            rightAnchor           = uiRoot.Find("RightAnchor");
        });
        SerialJobManager.AddJob(() => {
            failUI.gameObject.SetActive(false);
            clearUI.gameObject.SetActive(false);
            hammerUI.gameObject.SetActive(false);
            bottomItemTipUI.gameObject.SetActive(false);
            missionPopup.gameObject.SetActive(false);
            challengeTryAgain.gameObject.SetActive(false);

            gameRoot                  = GameObject.Find("GameRoot").transform;
	        var bgPrefab    = Singleton<ResourceManager>.instance.Load<GameObject>("ingametk", "BG", true);
            var bgObj       = GameObject.Instantiate(bgPrefab, gameRoot);
            bg              = bgObj.GetComponent<tk2dSprite>();
            blockAnimator   = gameRoot.Find("Blocks").GetComponent<Animator>();
            skillDescBalloon = uiRoot.Find("CharacterSkill_TextUI/Balloon").gameObject;
        });
        SerialJobManager.AddJob(() => {
            var comboPopup  = EffectHelper.getEffectPreset("Combo");
            comboPopup.SetActive(false);
            comboTxt        = comboPopup.transform.Find("Combo_Ani/Combo_text/Combo_num/Num_Label (1)").GetComponent<BTLabel>();

            //라인 클리어 팝업
            switch (Singleton<Localizer>.instance.getCurrentLocale())
            {
                case Localizer.Locale.JP:
                    obj_LineClearName = "Lineclear_jp";

                    break;
                case Localizer.Locale.TW:
                    obj_LineClearName = "Lineclear_tw";

                    break;

                default:
                    obj_LineClearName = "Lineclear";

                    break;
            }
            var lineClearPopup  = EffectHelper.getEffectPreset(obj_LineClearName);
            lineClearPopup.SetActive(false);

            // Each popup holds three line-clear labels and three bonus-turn labels, stored in
            // index order 0 to 2.
            lineClearCount    = new BTLabel[3];
            bonusTurnCount    = new BTLabel[3];

            lineClearCount[0] = lineClearPopup.transform.Find("Lineclear_Ani/LineClear/Main_title/Title_Label (1)").GetComponent<BTLabel>();
            lineClearCount[1] = lineClearPopup.transform.Find("Lineclear_Ani/LineClear/Main_title/Title_Label (2)").GetComponent<BTLabel>();
            lineClearCount[2] = lineClearPopup.transform.Find("Lineclear_Ani/LineClear/Main_title/Title_Label (3)").GetComponent<BTLabel>();
            bonusTurnCount[0] = lineClearPopup.transform.Find("Lineclear_Ani/Bonusturn/Bonus/Title_Label (1)").GetComponent<BTLabel>();
            bonusTurnCount[1] = lineClearPopup.transform.Find("Lineclear_Ani/Bonusturn/Bonus/Title_Label (2)").GetComponent<BTLabel>();
            bonusTurnCount[2] = lineClearPopup.transform.Find("Lineclear_Ani/Bonusturn/Bonus/Title_Label (3)").GetComponent<BTLabel>();
        });
    }

    /// <summary>
    /// Caches the two front-depth cameras used for dimming and turns them off, then finds the dim
    /// layer and ForDimmedUIPanel. It reads uiRoot directly rather than in a job, so it must run
    /// after the first job of setupUIElements has assigned uiRoot.
    /// </summary>
    private void setupDimmedRealtes()
    {
        dimmedTk2dCam = GameObject.Find("FrontDepthCamera").GetComponent<Camera>();
        dimmedUICam = GameObject.Find("FrontDepthUICam").GetComponent<Camera>();
        dimmedTk2dCam.gameObject.SetActive(false);
        dimmedUICam.gameObject.SetActive(false);
        dimmedLayer = uiRoot.Find("DimmedLayer").gameObject;
        forDimmedUIPanel = uiRoot.Find("ForDimmedUIPanel");
    }

    /// <summary>
    /// Needs levelData from setupLevel. Without initialShapes, nothing changes and the windows are
    /// not reapplied.
    /// </summary>
    private void SetInitialShapes()
    {
        if (levelData.initialShapes != null)
        {
            // At most three shapes are placed, one per window index. For example, two entries fill
            // windows 0 and 1 and leave window 2 as it was; the windows are then applied once.
            for (int i = 0; i < 3 && i < levelData.initialShapes.Length; ++i)
                shapeManager.SetCnstOnce(i, EnumConverter.FileDataToShape(levelData.initialShapes[i]));
            shapeManager.ApplyCnstWindows();
        }
    }
}
