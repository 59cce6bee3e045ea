/*
 * Handles the clearing and support side of a round. SplashVert, SplashHorz and AddSplash gather
 * the cells a line blast reaches into shared burst state: mBurstSplashPos, mBombHash/mBombNextPos
 * for chained bombs, and mBurstNeutronHash for neutron push directions. After a stage is cleared,
 * displayNormalLevelup runs the last-bonus sequence: it turns each remaining turn into a bomb
 * fired at a random empty cell, adds the sweep and character bonuses, reports the stage end to the
 * server, and then opens the clear screen with an optional rank-up popup. The supply methods feed
 * new lines from the top, the bottom or random cells while cycling idxSupply through mapSupply,
 * and CheckHurdle periodically adds shapes or shortens flushTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spine.Unity;
using DG.Tweening;


// 겜 매니져
// 보드 관리
// 조각 관리

public partial class GameManager : MonoBehaviour {

	/// <summary>
	/// Splashes every cell in column x except the source row y. A NEUTRON cell also gets a push
	/// direction in mBurstNeutronHash: Vector2.down when its row index is below y, Vector2.up when
	/// above. Hits from both sides cancel out, so (0,-1) followed by (0,1) sums to zero and the
	/// entry is dropped. The stuck flag is set only on a neutron's first entry and is not cleared
	/// here.
	/// </summary>
	void SplashVert(Vector2 pos)
	{
		int x = (int)pos.x;
		int y = (int)pos.y;
		
		// Only the column is range-checked; y is only compared against the loop index, so an
		// out-of-range row just means no cell is skipped.
		if(x < 0 || x >= IngameDefines.xSize) {
			return;
		}

		for(int i = 0; i < IngameDefines.ySize; i++) {
			if(i == y) {
				continue;
			}

			if(board.cells[x, i].dolKind == EN_DOL.NEUTRON) {
				Vector2 orig = new Vector2(x, i);
				Vector2 delta = (i < y) ? Vector2.down : Vector2.up;

				// mBurstNeutronHash is keyed by boxed Vector2 cell indices, so the same cell hit
				// by several blasts shares one accumulated entry.
				if(mBurstNeutronHash.Contains(orig)) {
					Vector2 prev = (Vector2)mBurstNeutronHash[orig];
					mBurstNeutronHash.Remove(orig);
					Vector2 res = prev + delta;

					// A zero sum means the pushes cancelled, so the key stays removed instead of
					// storing a zero direction.
					if(res != Vector2.zero) {
						mBurstNeutronHash.Add(orig, res);
					}
				}
				else {
					mBurstNeutronHash.Add(orig, delta);
					board.cells[x, i].stuck = true;
				}
			}

			// Runs for neutron cells as well; AddSplash does its own bounds and empty-cell checks.
			AddSplash(new Vector2(x, i));
		}
	}
	/// <summary>
	/// Row counterpart of SplashVert: it splashes row y except column x, and neutron pushes are
	/// Vector2.left for lower column indices and Vector2.right for higher ones, accumulated and
	/// cancelled the same way.
	/// </summary>
	void SplashHorz(Vector2 pos)
	{
		int x = (int)pos.x;
		int y = (int)pos.y;
		
		if(y < 0 || y >= IngameDefines.ySize) {
			return;
		}
		for(int i = 0; i < IngameDefines.xSize; i++) {
			if(i == x) {
				continue;
			}
            
			if(board.cells[i, y].dolKind == EN_DOL.NEUTRON) {
				Vector2 orig = new Vector2(i, y);
				Vector2 delta = (i < x) ? Vector2.left : Vector2.right;

				if(mBurstNeutronHash.Contains(orig)) {
					Vector2 prev = (Vector2)mBurstNeutronHash[orig];
					mBurstNeutronHash.Remove(orig);
					Vector2 res = prev + delta;

					if(res != Vector2.zero) {
						mBurstNeutronHash.Add(orig, res);
					}
				}
				else {
					mBurstNeutronHash.Add(orig, delta);
					board.cells[i, y].stuck = true;
				}
			}
			AddSplash(new Vector2(i, y));
		}
	}

	/// <summary>
	/// Picks an anchor cell through getRandomStarFallPosition and returns it plus three neighbours
	/// forming a 2x2 square. An anchor of (3,5) gives (3,5),(4,5),(4,4),(3,4). Returns null when no
	/// anchor is found, so callers must check. The neighbour cells are not range-checked here.
	/// </summary>
	public List<Vector2> SplashRandom4x4(List<Vector2> fallenList) {
		List<Vector2> returnValue = new List<Vector2>();

        Vector2 pos;
        bool find = board.getRandomStarFallPosition(out pos, fallenList);
        if (!find)
        {
            Logger.LogWarning("can't find position");
            return null;
        }
        returnValue.Add (pos);
		returnValue.Add (pos + new Vector2 (1, 0));
		returnValue.Add (pos + new Vector2 (1, -1));
		returnValue.Add (pos + new Vector2 (0, -1));

		Logger.Log("pos : " + pos);
		// The anchor is appended to the caller's list, so the next call in the same sequence
		// receives it in fallenList.
		fallenList.Add(pos);

		return returnValue;
	}

	/// <summary>
	/// Records pos in mBurstSplashPos whenever the index is on the board, even if the cell is
	/// empty. It returns true only when the cell holds a block. Bomb and cracker kinds are also
	/// queued in mBombNextPos, which makes them go off in a following wave rather than the current
	/// one.
	/// </summary>
	bool AddSplash(Vector2 pos)
	{
		if (!board.ValidIndex(pos))
			return false;

		CellInfo info = board.cells[(int)pos.x, (int)pos.y];

		Block block = info.block;
		mBurstSplashPos.Add(pos);

		if (block == null)
		{
			return false;
		}

		switch (info.dolKind)
		{
		case EN_DOL.BOMB_CUBE:
		case EN_DOL.BOMB_VERT:
		case EN_DOL.BOMB_HORZ:
		case EN_DOL.BOMB_SUPER:
		case EN_DOL.BOMB_THREEVERT:
		case EN_DOL.CRACKER_RED:
		case EN_DOL.CRACKER_BLUE:
		case EN_DOL.NUCLEAR:
			// mBombHash is shared with addBomb, so a bomb reached by two blasts, or already queued
			// for the current wave, is queued only once, and its first recorded kind stands.
			if (!mBombHash.Contains(pos))
			{
				mBombHash.Add(pos, info.dolKind);
				mBombNextPos.Add(pos);
			}
			break;
		}

		return true;
	}

	void PlayTriggerSupplyTween()
	{
		if (mTriggerBursts.Count <= 0)
			return;
		// Each mTriggerBursts entry maps a boxed Vector2 cell index to its GenInfo.
		foreach (DictionaryEntry pair in mTriggerBursts)
		{
			Vector2 pos = (Vector2)pair.Key;
			GenInfo genInfo = (GenInfo)pair.Value;

			int x = (int)pos.x;
			int y = (int)pos.y;
			if (board.AbleToTarget(pos))
			{
				CellInfo cellInfo = board.getCellInfo(pos);
				if (cellInfo.tile != null)
				{

				}
			}
		}


	}

	/// <summary>
	/// Handles thunder blocks in three timed phases. Each mThunderBlocks position gets a lightning
	/// effect and a sound. After 0.1 s, every FIRM, non-titanium cell in a three-column band around
	/// each position switches to its BORN animation and moves to the front layer. After
	/// bombWaitEndTime the board shakes and those cells are broken. The dimmed mode turned on at
	/// the start is turned off at the end.
	/// </summary>
	IEnumerator BreakAwayInBurst()
	{
		setDimmedMode(true,true,false);
		for(int i = 0; i < mThunderBlocks.Count; i++)
		{
			Vector2 pos = (Vector2)mThunderBlocks[i];
			GameObject lightning = EffectHelper.instantiateEffect("Item_castanetsbomb");
			lightning.transform.localPosition = Board.idxToPosition(pos);
			setFrontUILayer(lightning,true);

			Singleton<SoundManager>.instance.PlaySound("game_block_electric");
		}
		yield return new WaitForSeconds(0.1f);
		for(int i = 0; i < mThunderBlocks.Count; i++) {
			Vector2 pos = (Vector2)mThunderBlocks[i];
			int x = (int)pos.x;
			// This amounts to clamping x-1..x+1 to 0..board.xMax; for example x=0 gives columns
			// 0..1 and x=board.xMax gives board.xMax-1..board.xMax.
			int xMin = 0;
			int xMax = board.xMax;
			if(x > 1) {
				xMin = x - 1;
			}
			if(x < board.xMax - 1) {
				xMax = x + 1;
			}
			// Scans rows from board.yMax down to 0 inclusive.
			for(int y = board.yMax; y > -1; y--) {
				for(int j = xMin; j <= xMax; j++) {
					CellInfo cellInfo = board.getCellInfo(j, y);
					if(cellInfo.dolKind == EN_DOL.TITANIUM) {
						continue;
					}
					if(cellInfo.dolStat != EN_DSTAT.FIRM) {
						continue;
					}
					cellInfo.block.setBlockAnimation(BlockAnimationState.BORN);
					setFrontLayer(cellInfo.block.gameObject,true);
				}
			}

		}
		yield return new WaitForSeconds(bombWaitEndTime);
		blockAnimator.Play("Shake",0,0);
		// The band is recomputed with the same rules as the highlight pass, so the cells broken
		// here are picked by the same band and filters.
		for(int i = 0; i < mThunderBlocks.Count; i++) {
			Vector2 pos = (Vector2)mThunderBlocks[i];
			int x = (int)pos.x;
			int xMin = 0;
			int xMax = board.xMax;
			if(x > 1) {
				xMin = x - 1;
			}
			if(x < board.xMax - 1) {
				xMax = x + 1;
			}
			for(int y = board.yMax; y > -1; y--) {
				for(int j = xMin; j <= xMax; j++) {
					CellInfo cellInfo = board.getCellInfo(j, y);
					if(cellInfo.dolKind == EN_DOL.TITANIUM) {
						continue;
					}
					if(cellInfo.dolStat != EN_DSTAT.FIRM) {
						continue;
					}
					GameObject burst = EffectHelper.instantiateEffect("Destroy_block_castanets");
					burst.transform.localPosition = Board.idxToPosition(j, y);

					setFrontLayer(cellInfo.block.gameObject,false);
					// Post-decrement hands each broken cell the current tempDolId and then lowers
					// the counter, so every break in this pass gets a distinct id.
					board.BreakCell(j, y, board.tempDolId--);
				}
			}
            Singleton<SoundManager>.instance.PlaySound("game_block_down_electric");
		}
		setDimmedMode(false,true,false);
	}
	public void normalClear()
	{

		StartCoroutine(displayNormalLevelup());
	}

    /// <summary>
    /// The previous rank is read before the clear screen is shown. Everything else runs in the
    /// screen's close callback. The current rank is found by matching userID in the ranking list;
    /// it stays -1 if the user is absent, and the last match wins. The rank-up UI appears when
    /// there was no previous rank or the new rank number is smaller, and also 0 &lt; rank &lt;
    /// ranking.Count. It treats rank r as index r-1 and passes the next entry at index r: rank 3
    /// with 10 entries reads indices 2 and 3. Both paths end in ShowEventPopup exactly once.
    /// </summary>
    public void ProcessShowClearScreen(ToC_stageresult _resStageResult)
    {
        int prevMyRank = UIManager.instance.stageMyRank;
        int currMyRank = -1;
        Singleton<SoundManager>.instance.PlaySound("vc_ui_mission_clear");
        Singleton<SoundManager>.instance.PlaySound("game_mission_clear_firework");
        Singleton<SoundManager>.instance.StopSound("game_bomb_spark");


        setDimmedMode(true, false, true);//어둠
        setFrontUILayer(CFScreen.gameObject, true);

        string stopVoice = null;
      
        // setCharacter returns a sound name that the close callback later stops.
        stopVoice = CFScreen.setCharacter("CLEAR", new Vector3(0.6f, 0.6f, 0.6f));
        CFScreen.setLevelExp(_resStageResult.myBuddy.level, _resStageResult.myBuddy.tierNo, _resStageResult.myBuddy.prevExp, _resStageResult.myBuddy.exp);
        CFScreen.showClearScreen(() =>
                                 {
                                     Singleton<SoundManager>.instance.StopSound(stopVoice);
                                     Singleton<SoundManager>.instance.StopSound("game_EXP");
                                     if (!Singleton<SoundManager>.instance.IsPlayingSound("bgm_clear"))
                                         PlayClearBGM();
                                     CFScreen.gameObject.SetActive(false);
                                     blurUICam.enabled = false;

                                     setDimmedMode(false, true, false);//어둠아웃
                                     for (int i = 0; i < _resStageResult.ranking.Count; i++)
                                     {
                                         if (GlobalDataManager.UserData.userID == _resStageResult.ranking[i].userId)
                                         {
                                             currMyRank = _resStageResult.ranking[i].rank;
                                         }
                                     }
                                     if (prevMyRank == -1 || currMyRank < prevMyRank)
                                     {
                                         if (currMyRank > 0 && currMyRank < _resStageResult.ranking.Count)
                                         {
                                             rankUpUI.gameObject.SetActive(true);
                                             rankUpUI.ShowRankUpUI(_resStageResult.ranking[currMyRank - 1], _resStageResult.ranking[currMyRank],
                                                                   () => { ShowEventPopup(_resStageResult); });
                                             // The rank-up path hands ShowEventPopup to the popup
                                             // as its close callback and returns, so the direct
                                             // call below is skipped.
                                             return;
                                         }
                                     }
            ShowEventPopup(_resStageResult);


        });
    }

    public void playBonusBGM()
	{
        Singleton<SoundManager>.instance.PlayBGM ("bgm_bonus", true);
	}

    /// <summary>
    /// Values in (0, 1.2] are raised to 1.2, while larger values, zero and negatives pass through
    /// unchanged: 1.0 becomes 1.2, 1.5 stays 1.5, and -0.1 stays -0.1.
    /// </summary>
    void SetFlushTime(float tm)
    {
        flushTime = (tm > 0f && tm <= 1.2f) ? 1.2f : tm;
    }

    /// <summary>
    /// The last-bonus sequence after a clear. It settles and bursts the board and blocks input,
    /// then switches to GS_LVLUP. Each remaining turn becomes a bomb bullet sent to a shuffled
    /// empty cell. It then awards the sweep bonus if the bombs emptied the board, and the character
    /// bonus. Finally it reports the stage end and, from the server's reply, opens the clear
    /// screen.
    /// </summary>
    IEnumerator displayNormalLevelup()
    {
		this.b_LastBonusProcessing = true;

        yield return new WaitForSeconds(0.1f);


        for (int x = board.validLeft; x <= board.validRight; x++)
        {
            for (int y = board.validBtm; y <= board.validTop; y++)
            {
                // Every cell in the valid rectangle is passed to MakeDolFirm with its own current
                // dolID before the final BurstRoutine runs.
                MakeDolFirm(x, y, board.cells[x, y].dolID, 0);

            }
        }
		yield return StartCoroutine(BurstRoutine());
		// Whether the board is already swept is taken before the bonus bombs, so the sweep bonus
		// later is given only when the bombs themselves clear the board.
		bool alreadySweep = false;
		if (board.isSweeped())
		{
			alreadySweep = true;
		}

        shapeManager.inputStatus = IN_STAT.BLOCK;
        ChangeGameStatus(GameState.GS_LVLUP);
        Singleton<SoundManager>.instance.StopBGM();
        drawHelper.showOffHelper();
        Invoke("playBonusBGM", 1.9f);


        blockUI.setBlockLastBonus();

        GameObject lastBouns = EffectHelper.getEffectPreset("LastBonus_txt_pivot");
        Singleton<SoundManager>.instance.PlaySound("vc_ui_last_bounus");
        Singleton<SoundManager>.instance.PlaySound("fanfare_lastbounus");

       
        yield return new WaitForSeconds(1.5f);

        GameObject prefab = ResourceManager.instance.Load<GameObject>("ingameeffect", "LastBonus_SideEffect");
        GameObject leftSideEffect = ResourceManager.instance.Instantiate(prefab, uiRoot.Find("LeftAnchor"));
        GameObject rightSideEffect = ResourceManager.instance.Instantiate(prefab, uiRoot.Find("RightAnchor"));

        yield return new WaitForSeconds(0.5f);

     
      
        
        yield return new WaitForSeconds(0.5f);

        PrepareBurst(true);

        setDimmedMode(false, true, false);
        lastBonusCoinTime = true;
        blockUI.forceNormalTurnLabel = true;
        int bombCount = 0;
        // int.Parse throws FormatException if the master-table value is not integer text.
        int bombPoint = int.Parse(MasterData.instance.startTable["lastbonus_point"].startvalue);
        

        // The remaining turn count is copied first because the loop decrements the live counter on
        // every pass.
        bombCount = statistics.RemainTurnCount;
        // Targets are drawn in shuffled order. When they run out, the list is reshuffled and
        // restarted, so with 3 empty cells and 5 turns two cells are hit twice.
        List<Vector2> result =  board.GetListRandomEmptyPosition();
        board.shuffleList(result);
        int resultIdx = 0;
     

        for (int i = 0; i < bombCount; i++)
        {
            // Switching the object off and on restarts its effect for every shot.
            blockUI.lastTurnBombOut.SetActive(false); 
            blockUI.lastTurnBombOut.SetActive(true);
            statistics.addRemainTurnCount(-1);
            blockUI.setTurnCount(statistics.RemainTurnCount);
            blockUI.img_NextBlock.spriteName = string.Empty;
           

            GameObject lastBombBullet = EffectHelper.instantiateEffect("LastBonus_lastbomb_bullet");
            lastBombBullet.transform.localPosition = blockUI.getNextBlockSpriteWorldPos();
            setFrontUILayer(lastBombBullet,false);
			Vector3[] turnBombPos = new Vector3[1];
            // With no empty cell the bullet is destroyed and no bomb lands, but the turn is still
            // consumed and still scores below.
            if (result.Count == 0)
            {
                Destroy(lastBombBullet);
            }
            else
            {
            if (resultIdx >= result.Count)
            {
                board.shuffleList(result);
                resultIdx = 0;
            }
            // randomIdx is declared inside the loop, so each completion closure keeps its own
            // target cell.
            Vector2 randomIdx = result[resultIdx++];
			turnBombPos[0] = Board.idxToPosition(randomIdx);

			// A one-point path moves the bullet from its current local position to the cell in 0.6
			// s. The loop waits only 0.2 s per shot, so several bullets are in flight at once and
			// each bomb goes off when its own tween completes.
			Tweener tween = lastBombBullet.transform.DOLocalPath (turnBombPos, 0.6f, PathType.Linear,
				PathMode.Full3D, 10);
				tween.SetEase (Ease.InCirc);
				tween.onComplete = () => {
			         Singleton<SoundManager>.instance.PlaySound("game_lastbonus_bomb");
					ProcessLastBonusBomb(randomIdx);
					scoreUI.particle_lastBonusScore.SetActive (false); 
					scoreUI.particle_lastBonusScore.SetActive (true); 
					refreshScoreUI();
				};
            }
            
            yield return new WaitForSeconds(0.2f);
            // Every turn adds bombPoint through addScoreByRemainTurnCount, whether or not a bomb
            // landed.
            statistics.addScoreByRemainTurnCount(bombPoint);

            // When one turn is left, the second preview slot is shown as empty; after the loop the
            // first slot is emptied too.
            if (statistics.RemainTurnCount == 1)
            {
                blockUI.img_NextNextBlock.gameObject.SetActive(false);
                blockUI.obj_NextNextEmpty.SetActive(true);
            }
            
        }
        blockUI.img_NextBlock.gameObject.SetActive(false);
        blockUI.obj_NextEmpty.SetActive(true);
        
        yield return new WaitForSeconds(0.5f);
        
        if (!alreadySweep && board.isSweeped())
        {
            yield return StartCoroutine(DisplaySweepRoutine());
            yield return new WaitForSeconds(1.5f);     
        }
        yield return new WaitForSeconds(0.5f);

        Singleton<SoundManager>.instance.PlaySound("fanfare_characterbounus");
        Singleton<SoundManager>.instance.PlaySound("vc_ui_character_bounus");

        GameObject scoreBouns = EffectHelper.getEffectPreset("CharacterBonus_txt_pivot");
        // The character bonus is computed from the current character's data and added before its
        // score effects are shown.
        float chaBonusScore = PopupGameStart.computeSkillScoreBonus(GlobalDataManager.UserData.playChaData);
        statistics.addScoreByCharacterBonus(chaBonusScore);
        yield return new WaitForSeconds(1.5f);
        scoreUI.chaBonusFx.SetActive(true); 
        scoreUI.chaBonusScore.SetActive(true);
        scoreUI.CheckFillCharBonusScoreStar(true); 
        yield return new WaitForSeconds(1f);
        scoreUI.TweenScaleScoreText(true); 
        refreshScoreUI();
        scoreUI.particle_lastBonusScore.SetActive(false); 
        scoreUI.particle_lastBonusScore.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        scoreUI.CheckFillCharBonusScoreStar( true); 
        scoreUI.TweenScaleScoreText(false);
        lastBonusCoinTime = false;
        SkillManager.CheckSkill(SKILL_OPERATION_TYPE.GAMECLEAR);
        // In the server callback, a reply whose myBuddy is null returns early, so no clear screen
        // is opened.
        sendStageEnd(0, (res) =>
        {
            Singleton<SoundManager>.instance.StopBGM();

            leftSideEffect.SetActive(false);
            rightSideEffect.SetActive(false);

            ToC_stageresult resStageResult = res as ToC_stageresult;
            if (resStageResult.myBuddy == null)
            {
                return;
            }
            for (int i = 0; i < UIManager.instance.list_EventStageClearData.Count; i++)
            {
                EventStageClearData _TempClearData = UIManager.instance.list_EventStageClearData[i];
                // The event entry for the stage after userCurStage is marked cleared.
                if (_TempClearData.stage == GlobalDataManager.UserData.userCurStage + 1)
                {
                    _TempClearData.clearFlag = 1;
                }
            }
            // Stores the coins the server granted beyond those counted locally: 120 from the
            // server against 100 gained locally gives 20.
            statistics.addServerPlusCoin = resStageResult.freeCoin - statistics.GainCoin;
            SkillManager.SkillAddCoin();
            ProcessShowClearScreen(resStageResult);
        });
    }

	/// <summary>
	/// LastBonusSplashCube fills arrayList with groups of cells starting from pos, and these groups
	/// then burst in timed waves. A separate list of tiles gets the white flash 0.1 s later.
	/// </summary>
	void ProcessLastBonusBomb(Vector2 pos)
	{
		ArrayList arrayList = new ArrayList();
		List<Vector2> list = new List<Vector2>();
		list.Add(pos);
		LastBonusSplashCube(arrayList, list, pos);
		StartCoroutine(ProcessLastBonusBombEffect(arrayList));

        List<Tile> list_WhiteEffect = new List<Tile>();
		WhiteTileEffectLastBonusCube(list_WhiteEffect, pos);
        StartCoroutine (ProcessWhiteEffect (list_WhiteEffect));
	}

    IEnumerator ProcessWhiteEffect(List<Tile> list_WhiteEffect)
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < list_WhiteEffect.Count; i++)
        {
			list_WhiteEffect[i].PlayWhiteEffect (); 
        }
    }

	/// <summary>
	/// Each group spawns an effect for each of the six listed bomb kinds at its cells, then bursts
	/// the whole group and waits 0.2 s before the next group. An empty group is skipped without a
	/// wait.
	/// </summary>
	IEnumerator ProcessLastBonusBombEffect(ArrayList arrayList)
	{
		for(int i = 0; i < arrayList.Count; i++)
		{
			List<Vector2> _list = arrayList[i] as List<Vector2>;
			GameObject[] effects = new GameObject[_list.Count];
			GameObject effectObj = null;
			for(int j = 0 ; j < _list.Count; j ++)
			{
				switch(board.cells[(int)_list[j].x, (int)_list[j].y].dolKind)
				{
				case EN_DOL.BOMB_CUBE :
					effectObj = EffectHelper.instantiateEffect("Item_Cubebomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				case EN_DOL.NUCLEAR :
					effectObj = EffectHelper.instantiateEffect("Item_Nuclearbomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				case EN_DOL.BOMB_THREEVERT :
					effectObj = EffectHelper.instantiateEffect("Item_threevertbomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				case EN_DOL.BOMB_SUPER :
					effectObj = EffectHelper.instantiateEffect("Item_Superbomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				case EN_DOL.BOMB_VERT :
					effectObj = EffectHelper.instantiateEffect("Item_bluelinebomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				case EN_DOL.BOMB_HORZ :
					effectObj = EffectHelper.instantiateEffect("Item_redlinebomb");
					effectObj.transform.localPosition = Board.idxToPosition(_list[j]);
					break;
				}
				effects[j] = effectObj;
			}
			if(_list.Count > 0) {
				LastBonusBurstGem(_list);
				yield return new WaitForSeconds(0.2f);
			}
		}
		// The caller's list is emptied once all the waves have run.
		arrayList.Clear();

	}

	/// <summary>
	/// Bursts every cell of one wave with SPLASH, then shakes the board once for the whole wave.
	/// </summary>
	void LastBonusBurstGem(List<Vector2> list)
	{
		for(int i = 0; i < list.Count; i++)
		{
			Vector2 pos = list[i];
			BurstGem(pos, EN_BSTSQ.SPLASH);
		}
        blockAnimator.Play("Shake", 0, 0);
	}



	/// <summary>
	/// Converts the remaining turns into score, 300 points each, 0.3 s apart, while counting down
	/// the turn label. If remaining turns are at or above INFINITE_TURN, ComboBurstCount is used
	/// instead. With 4 turns the label shows 3,2,1,0 and 1200 points are added. Only the label
	/// counts down; the statistics counter is not decremented here.
	/// </summary>
	IEnumerator displayTemporaryComputeScore()
	{
		int turnCount = statistics.RemainTurnCount;
		if (statistics.RemainTurnCount >= IngameDefines.INFINITE_TURN)
		{
			turnCount = statistics.ComboBurstCount;
		}
        if (turnCount <= 0)
            yield break;
		// A copy is kept because turnCount is decremented inside the loop.
		int loopCount = turnCount;
		for (int i = 0; i < loopCount; i++)
		{
			GameObject turnToScore = EffectHelper.instantiateEffect("Particle_last_bullet_turn_to_score");
			turnCount--;
			blockUI.setTurnCount(turnCount);
            statistics.addScoreByRemainTurnCount(300);
            yield return new WaitForSeconds(0.3f);
			refreshScoreUI();
		}
	}

	void addBomb(int x, int y, EN_DOL bomb)
	{
		addBomb(new Vector2(x, y), bomb);
	}
	/// <summary>
	/// Queues a bomb for the current wave through mBombCurrPos, unlike AddSplash, which queues into
	/// mBombNextPos. Both share mBombHash, so a position already queued by either one is ignored.
	/// </summary>
	void addBomb(Vector2 pos, EN_DOL bomb)
	{
		if (mBombHash.Contains(pos))
		{
			return;
		}

		mBombHash.Add(pos, bomb);
		mBombCurrPos.Add(pos);
	}


	/// <summary>
	/// The checks run in order: an active tutorial step or a TIME goal never clears, and the
	/// missions must be complete. GameEnd is returned when the game is already in GS_LVLUP or
	/// GS_END, so callers can tell a finished stage from a fresh clear.
	/// </summary>
	CheckClearResult checkGameClear()
	{
        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
        {
            return CheckClearResult.NotClear;
        }
		if (goal == EN_CND.TIME)
		{
			return CheckClearResult.NotClear;
		}
		if (!statistics.isClearMissionCount())
		{
			return CheckClearResult.NotClear;
		}

		if (gameState == GameState.GS_LVLUP || gameState == GameState.GS_END)
		{
			return CheckClearResult.GameEnd;
		}

		return CheckClearResult.Clear;
	}

	/// <summary>
	/// Plays the good-job character, speech bubble and lighting sweep, then adds the 1000-point
	/// sweep score. The score UI refresh runs in a separate coroutine 1.5 s later. A caller that
	/// yields on this routine therefore resumes about one second plus a frame after it starts,
	/// before the refresh.
	/// </summary>
	public IEnumerator DisplaySweepRoutine()
	{
		yield return new WaitForSeconds(0.5f);
       
		SkeletonAnimation goodjob = GOHelper.InstantiateCharacter("GoodJob", uiRoot, new Vector3(-490,-442,0 ), new Vector3(1,1,1), 2);
      
		GameObject motionSpeech = EffectHelper.instantiateEffect("MotionSpeech");
		BTLabel txt_MotionSpeech = motionSpeech.transform.Find ("TXT_MotionSpeech").GetComponent<BTLabel> ();

        GameObject goodJobLighting = EffectHelper.getEffectPreset("Goodjob_lighting");
        TweenPosition tp = goodJobLighting.transform.Find("Panel/Lighting").GetComponent<TweenPosition>();
        tp.ResetToBeginning();
        tp.enabled = true;
        
    
        // Clearing first means that only this handler runs when the tween ends, even if the same
        // tween had handlers added by an earlier call.
        tp.onFinished.Clear();
        tp.onFinished.Add(new EventDelegate(delegate()
        {
           GoodJobLightingFinished(goodJobLighting);
        }));
        yield return new WaitForSeconds(0.5f);
        
		Singleton<SoundManager>.instance.PlaySound("vc_ui_good_job");
        GameObject flyGoodJob = EffectHelper.instantiateEffect("Particle_goodjob_bullet_char_to_score");
        statistics.addScoreBySweep(1000);
		Singleton<SoundManager>.instance.PlaySound("game_ct_run_goodjob",false,0.2f,true);
        StartCoroutine(GoodJobLightingScoreRefresh());
        yield return null;
	}
    IEnumerator GoodJobLightingScoreRefresh(){
		yield return new WaitForSeconds(1.5f);
        refreshScoreUI();
        yield break;
    }
    void GoodJobLightingFinished(GameObject obj)
    {
        obj.SetActive(false);
    }

	/// <summary>
	/// Supplies burstLineCount rows below validTop, from the lowest row upward: 3 lines with
	/// validTop=10 fill rows 8, 9, 10. It returns the total generated. With DELAY_FLUSH set, a
	/// non-firm supply that produced anything triggers CheckCoolDown.
	/// </summary>
	int SupplyLinesTop(int burstLineCount) {
		if(sizeSupply <= 0) {
			return 0;
		}
		int supplyCount = 0;
		for(int i = burstLineCount; i > 0; i--) {
			supplyCount += SupplyOneLineTop(i - 1, flagSupplyFirm);
		}
		if(DELAY_FLUSH) {
			if(flagSupplyFirm == false && supplyCount > 0) {
				CheckCoolDown();
			}
		}
		return supplyCount;
	}
	/// <summary>
	/// Fills row validTop-off from the current supply line. When the supply is firm, each supplied
	/// column whose cell directly below holds a firm DRYICE bursts that cell with a delay.
	/// idxSupply then advances and wraps, so a size of 4 cycles 0,1,2,3,0.
	/// </summary>
	int SupplyOneLineTop(int off, bool firm) {
		int supplyCount = 0;
		int posY = board.validTop - off;
		supplyCount = board.MakeCurrentSupplyLine(posY, firm);
		if(firm) {
			// top supply에서 초코얼음 폭발 처리
			for(int x = 0; x < IngameDefines.xSize; x++) {
				if(currentSupply[x] == null) {
					continue;
				}
				// Reads row posY-1, so the row must be at least 1.
				if(board.cells[x, posY - 1].dolKind == EN_DOL.DRYICE && board.cells[x, posY - 1].dolStat == EN_DSTAT.FIRM) {
					BurstGem(x, posY - 1, EN_BSTSQ.DELAY);
				}
			}
		}
		idxSupply++;
		if(idxSupply == sizeSupply) {
			idxSupply = 0;
		}
		return supplyCount;
	}

	/// <summary>
	/// For each line, an ITEM_ANY supply also generates one PRODUCING block on top of the mapped
	/// entries.
	/// </summary>
	int SupplyLinesAny(int burstLineCount) {
		if(sizeSupply <= 0) {
			return 0;
		}
		bool supplyProducing = supplyType == EN_SUPPLY.ITEM_ANY; 
		int supplyCount = 0;
		for(int i = burstLineCount; i > 0; i--) {
			supplyCount += SupplyOneLineAnywhere(i - 1, supplyProducing);
		}
		return supplyCount;
	}
	/// <summary>
	/// Each non-null mapSupply entry in the current column set idxSupply is generated at a random
	/// free cell; idxSupply then advances and wraps as in the top supply.
	/// </summary>
	int SupplyOneLineAnywhere(int off, bool genProducing) {
		int supplyCount = 0;
		if(genProducing) {
			supplyCount++;
			MustGenDolAnywhere(EN_CNST.PRODUCING, null);
		}
		for(int x = 0; x < IngameDefines.xSize; x++) {
			if(mapSupply[x, idxSupply] == null) {
				continue;
			}
			supplyCount++;
			MustGenDolAnywhere(mapSupply[x, idxSupply].cnst, mapSupply[x, idxSupply]);
		}
		idxSupply++;
		if(idxSupply == sizeSupply) {
			idxSupply = 0;
		}
		return supplyCount;
	}

	/// <summary>
	/// Generates at (tX,tY) only if AbleToGen allows it: a compound block when genInfo is given,
	/// otherwise a simple block of kind cnst. A new DRYICE bursts if the cell above holds a block,
	/// and a firm DRYICE below bursts too. It returns (tX,tY) on success and Vector2.zero
	/// otherwise.
	/// </summary>
	public Vector2 MustGenDolAnywhere(int tX, int tY, EN_CNST cnst, GenInfo genInfo) {
		if(board.AbleToGen(tX, tY)) {
			if(genInfo != null) {
				board.GenCompoundBlock(tX, tY, genInfo, true);
			} else {
				board.GenSimpleBlock(tX, tY, cnst, true);
			}
			// The tY < yMax and tY > 0 checks keep tY+1 and tY-1 inside the board.
			if(tY < board.yMax && board.cells[tX, tY].dolKind == EN_DOL.DRYICE && board.cells[tX, tY + 1].block != null) {
				BurstGem(tX, tY, EN_BSTSQ.DELAY);
			}
			if(tY > 0 && board.cells[tX, tY - 1].dolKind == EN_DOL.DRYICE && board.cells[tX, tY - 1].dolStat == EN_DSTAT.FIRM) {
				// bottom supply에서 초코얼음 폭발 처리
				BurstGem(tX, tY - 1, EN_BSTSQ.DELAY);
			}
			return new Vector2(tX, tY);
		}
		return Vector2.zero;
	}
	/// <summary>
	/// Starts from a random column and a random row in validBtm..validTop-1, because the integer
	/// Random.Range excludes its upper bound. It then scans all cells with wrap-around, columns
	/// changing fastest. With xSize 9 and initX 7, columns run 7,8,0..6. The first cell that passes
	/// AbleToGen is filled.
	/// </summary>
	public Vector2 MustGenDolAnywhere(EN_CNST cnst, GenInfo genInfo) {
		int initX = UnityEngine.Random.Range(0, IngameDefines.xSize);
		int initY = UnityEngine.Random.Range(board.validBtm, board.validTop);
		for(int y = 0; y < IngameDefines.ySize; y++) {
			for(int x = 0; x < IngameDefines.xSize; x++) {
				int tX = (initX + x) % IngameDefines.xSize;
				int tY = (initY + y) % IngameDefines.ySize;
				if(board.AbleToGen(tX, tY)) {
					MustGenDolAnywhere(tX, tY, cnst, genInfo);
					return new Vector2(tX, tY);
				}
			}
		}
		return Vector2.zero;
	}


	/// <summary>
	/// Supplies rows above validBtm, highest first: 3 lines with validBtm=0 fill rows 2, 1, 0.
	/// Bottom lines are always firm.
	/// </summary>
	int SupplyLinesBtm(int burstLineCount) {
		if(sizeSupply <= 0) {
			return 0;
		}
		int supplyCount = 0;
		for(int i = burstLineCount; i > 0; i--) {
			supplyCount += SupplyOneLineBottom(i - 1);
		}
		return supplyCount;
	}
	/// <summary>
	/// A supplied DRYICE bursts when the cell above it holds a block. idxSupply then moves
	/// backward, wrapping from 0 to sizeSupply-1.
	/// </summary>
	int SupplyOneLineBottom(int off) {
		int posY = board.validBtm + off;
		int supplyCount = board.MakeCurrentSupplyLine(posY, true);
		for(int x = 0; x < IngameDefines.xSize; x++) {
			if(currentSupply[x] == null) {
				continue;
			}
			if(board.cells[x, posY].dolKind == EN_DOL.DRYICE && board.cells[x, posY + 1].block != null) {
				BurstGem(x, posY, EN_BSTSQ.DELAY);
			}
		}
		idxSupply--;
		if(idxSupply < 0) {
			idxSupply = sizeSupply - 1;
		}
		return supplyCount;
	}

	/// <summary>
	/// Returns the live array reference, so changes made by callers affect the supply map.
	/// </summary>
	public GenInfo[,] GetMapSupply() {
		return mapSupply;
	}

	public int GetIdxSupply() {
		return idxSupply;
	}

	public int GetSizeSupply() {
		return sizeSupply;
	}

	/// <summary>
	/// hurdleIdx rises on every call. When it reaches hurdle, hurdle is subtracted and every
	/// hurdleShapeSet entry is applied. A COOLDOWN entry lowers flushTime by 0.1 s per step from
	/// COOLDOWN_01: COOLDOWN_03 takes 2.0 to 1.7, or 1.4 to 1.1, which SetFlushTime raises to 1.2.
	/// Other shapes with values 1..17 or 80..92 are queued in shapeManager, and the rest are
	/// ignored.
	/// </summary>
	void CheckHurdle() {
		if(hurdle <= 0) {
			return;
		}

		hurdleIdx++;

		if(hurdleIdx >= hurdle) {
			hurdleIdx -= hurdle;
			for(int i = 0; i < levelData.hurdleShapeSet.Length; i++) {
				EN_CNST cnst = EnumConverter.FileDataToShape(levelData.hurdleShapeSet[i]);
				switch(cnst) {
					case EN_CNST.COOLDOWN_01:
					case EN_CNST.COOLDOWN_02:
					case EN_CNST.COOLDOWN_03:
					case EN_CNST.COOLDOWN_04:
					case EN_CNST.COOLDOWN_05:
					case EN_CNST.COOLDOWN_06:
					case EN_CNST.COOLDOWN_07:
					SetFlushTime(this.flushTime - ((int)cnst - (int)EN_CNST.COOLDOWN_01 + 1) * 0.1f);
					break;
					default:
					if((int)cnst > 0 && (int)cnst < 18 ||
					   (int)cnst >= 80 && (int)cnst <= 92) {
						shapeManager.AddCnstToList(cnst);
					}
					break;
				}
			}
		}
	}
}
