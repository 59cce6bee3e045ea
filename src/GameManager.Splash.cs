using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using JsonFx.Json;
using DG.Tweening;
#if UNITY_IPHONE
using UnityEngine.iOS;
#endif

public partial class GameManager : MonoBehaviour
{
    IEnumerator crackerBomb()
    {
        List<Vector2> redOpenList = new List<Vector2>();
        List<Vector2> blueOpenList = new List<Vector2>();
        List<Vector2> redCloseList = new List<Vector2>();
        List<Vector2> blueCloseList = new List<Vector2>();
        Queue<Vector2> redResultList = new Queue<Vector2>();
        Queue<Vector2> blueResultList = new Queue<Vector2>();
        for (int i = 0; i < mBombCurrPos.Count; i++)
        {
            Vector2 pos = (Vector2)mBombCurrPos[i];
            EN_DOL type = (EN_DOL)mBombHash[pos];
            if (type == EN_DOL.CRACKER_BLUE)
            {
                Vector3 crackerPos = new Vector3(pos.x, pos.y);
                blueOpenList.Add(crackerPos);
                SplashCracker(type, blueOpenList, blueCloseList, blueResultList, true);
            }
            if (type == EN_DOL.CRACKER_RED)
            {
                Vector3 crackerPos = new Vector3(pos.x, pos.y);
                redOpenList.Add(crackerPos);
                SplashCracker(type, redOpenList, redCloseList, redResultList, true);
            }
        }
        foreach (Vector2 redPos in redResultList)
        {
            if (board.cells[(int)redPos.x, (int)redPos.y].block != null)
                setFrontLayer(board.cells[(int)redPos.x, (int)redPos.y].block.gameObject, isDimmedMode());
        }
        foreach (Vector2 bluePos in blueResultList)
        {
            if (board.cells[(int)bluePos.x, (int)bluePos.y].block != null)
                setFrontLayer(board.cells[(int)bluePos.x, (int)bluePos.y].block.gameObject, isDimmedMode());
        }
        while (true)
        {
            if(redResultList.Count != 0)
            {
                Vector2 redPos = redResultList.Dequeue();
                BurstGem(redPos, EN_BSTSQ.SPLASH);
            }
            if (blueResultList.Count != 0)
            {
                Vector2 bluePos = blueResultList.Dequeue();
                BurstGem(bluePos, EN_BSTSQ.SPLASH);
            }
            yield return new WaitForSeconds(0.2f);
            if (redResultList.Count == 0 && blueResultList.Count == 0)
                break;
        }
        crackerBombEnd = true;
    }

    IEnumerator processColorBomb(Vector2 _selectBlockPos)
    {
        bottomItemTipUI.gameObject.SetActive(false);

        Dictionary<Vector2, GameObject> dic_ColorBomb = new Dictionary<Vector2, GameObject>();

        GameObject colorBombLoop = EffectHelper.getEffectPreset("Item_colorbomb_display_loop");
        colorBombLoop.transform.localPosition = blockUI.getNextBlockSpriteWorldPos();

        board.cells[(int)_selectBlockPos.x, (int)_selectBlockPos.y].block.setBlockAnimation(BlockAnimationState.COLOR, false);
        StartCoroutine(CreateColorBombBlockEffect(dic_ColorBomb, _selectBlockPos));
        yield return new WaitForSeconds(0.5f);
        for (int i = IngameDefines.xSize - 1; i >= 0; i--)
        {
            for (int j = IngameDefines.ySize - 1; j >= 0; j--)
            {
                if (EnumUtility.isEqualDolColor(board.cells[i, j].dolKind, colorBombType))
                {
                    if (_selectBlockPos.x == i && _selectBlockPos.y == j)
                        continue; 

                    Singleton<SoundManager>.instance.PlaySound("IT_colorbomb_use");

                    board.cells[i, j].block.setBlockAnimation(BlockAnimationState.COLOR, false);
                    StartCoroutine(CreateColorBombBlockEffect(dic_ColorBomb, new Vector2(i, j)));
                    yield return new WaitForSeconds(0.07f);
                }
            }
        }
        yield return new WaitForSeconds(0.5f);

        foreach (var dic in dic_ColorBomb)
        {
            Singleton<SoundManager>.instance.PlaySound("IT_colorbomb_explosion");
            BurstGem((int)dic.Key.x, (int)dic.Key.y, EN_BSTSQ.COLORBOMB);
            GameObject colorBombBlockDestroy = EffectHelper.instantiateEffect("ColorBomb_Block_destroy");
            colorBombBlockDestroy.transform.localPosition = Board.idxToPosition(dic.Key);
            Destroy(dic.Value);
            yield return new WaitForSeconds(0.1f);
        }
        dic_ColorBomb.Clear();
        
        colorBombLoop.SetActive(false);
        GameObject colorBombDisplayEnd = EffectHelper.getEffectPreset("Item_colorbomb_display_end");
        colorBombDisplayEnd.transform.localPosition = blockUI.getNextBlockSpriteWorldPos();

        yield return new WaitForSeconds(0.5f);
        refreshMissionCount();
        bottomUI.ItemUseSuccess("IT_CLBOMB");
        b_usingColorBomb = false;
        CheckClearResult ccr = checkGameClear();
        if (ccr == CheckClearResult.Clear)
        {
            normalClear();
        }
    }

    IEnumerator CreateColorBombBlockEffect(Dictionary<Vector2, GameObject> _dic_ColorBomb, Vector2 _createPos)
    {
        yield return new WaitForSeconds(0.5f);

        GameObject colorBombBlockEffect = EffectHelper.instantiateEffect("ColorBomb_Block_effect");
        colorBombBlockEffect.transform.localPosition = Board.idxToPosition(_createPos);
        _dic_ColorBomb.Add(_createPos, colorBombBlockEffect);
    }

    IEnumerator processBombGen(int lineCount, ArrayList burstLines)
    {
        float bombStartPos = 156f;
        EN_CNST newBomb = EN_CNST.NA;
        if (lineCount == 2)
        {
            newBomb = EN_CNST.BOMB_CUBE;
        }
        else if (lineCount == 3)
        {
            newBomb = EN_CNST.BOMB_SUPER;
        }
        else
        {
            newBomb = EN_CNST.BOMB_THREEVERT;
        }
        string spriteName = BlockUI.getBlockSpriteName(newBomb);

        Singleton<SoundManager>.instance.PlaySound("game_bomb_use");

        objBombGen = EffectHelper.getEffectPreset("BombGen");
        if (mBombCurrPos.Count > 0 || isDimmedMode())
            setFrontUILayer(objBombGen, true);
        else
            setFrontUILayer(objBombGen, false);
        objBombGen.transform.Find("Lineclear_item_create/IMG_Bomb").GetComponent<UISprite>().spriteName = spriteName;
        Transform bombGenSprite = objBombGen.transform.Find("Lineclear_item_create/IMG_Bomb");
        objBombGen.transform.localPosition = new Vector3(0, bombStartPos, 0);
        bombGenSprite.localScale = new Vector3(1.7f, 1.7f, 1f);
        bombGenSprite.localPosition = Vector3.zero;
        yield return new WaitForSeconds(1.0f);
        objBombGen.transform.DOLocalMove(blockUI.getNextNextBlockSpriteWorldPos(), 0.3f).SetEase(Ease.OutExpo);
        bombGenSprite.DOScale(0.5f, 0.3f).SetEase(Ease.OutExpo);
        Singleton<SoundManager>.instance.PlaySound("game_block_change");
        yield return new WaitForSeconds(0.2f);
        objBombGen.SetActive(false);
        if (gameState != GameState.GS_LVLUP)
        {
            shapeManager.InsertCnstToWindow(1, newBomb, false);
            shapeManager.ApplyCnstWindows();
        }
    }

    void refreshMissionCount()
    {
        if (goal != EN_CND.TIME)
            missionUI.setMissionCount(statistics.MissionCurCount, statistics.MissionGoalCount);
    }
    IEnumerator BurstHammerRoutine()
    {
        Logger.Log("BurstHammerRoutine: " + this.gameState);

        yield return processBomb(0.1f, bombWaitEndTime);

        SupplyObjects();

        if (flagNuclearBurst == true)
        {
            yield return StartCoroutine(NuclearBurstRoutine());
            yield return processBomb(0f, 0f);
            if (mThunderBlocks.Count > 0)
                StartCoroutine(BreakAwayInBurst());

            nuclearPos = Vector2.zero;
            refreshMissionCount();
        }

        if (statistics.lastScore > 0 && board.isSweeped())
            StartCoroutine(DisplaySweepRoutine());

        CheckClearResult clearResult = checkGameClear();

        if (clearResult != CheckClearResult.NOT_YET)
        {
            if (clearResult == CheckClearResult.Clear)
            {
                normalClear();
            }
            yield break;
        }
        ChangeGameStatus(GameState.GS_PLAY);

        CheckCoolDown();
    }

    void SupplyObjects()
    {
        if (supplyType > EN_SUPPLY.NONE && producingCnt > 0)
        {
            if (supplyType == EN_SUPPLY.ITEM_BTM)
            {
                board.ShiftAllUp(producingCnt);
                SupplyLinesBtm(producingCnt);
            }
            else if (supplyType == EN_SUPPLY.ITEM_ANY)
                SupplyLinesAny(producingCnt);
            else
                SupplyLinesTop(producingCnt);
        }
    }

    void burstCustomList(List<Vector2> splashList, bool _existBomb)
    {
        for (int i = 0; i < splashList.Count; i++)
        {
            Vector2 pos = splashList[i];
            switch (board.cells[(int)pos.x, (int)pos.y].dolKind)
            {
                case EN_DOL.CRACKER_RED:
                case EN_DOL.CRACKER_BLUE:
                    BurstGem(pos, EN_BSTSQ.SINGLE);
                    break;

                default:
                    BurstGem(pos, EN_BSTSQ.SPLASH);
                    break;
            }
        }

        if (_existBomb == true)
            blockAnimator.Play("Shake", 0, 0);

        DealNeutronMove();
    }

    Vector2 NeuturonTargetDir(Vector2 dir)
    {
        int x = Mathf.Abs((int)dir.x);
        int y = Mathf.Abs((int)dir.y);
        if (x != 0 && y != 0)
        {
            if (x > y)
                return new Vector2(dir.x, 0);
            else if (x < y)
                return new Vector2(0, dir.y);
            else
                return Vector2.zero;
        }
        return dir;
    }

    bool AbleToNeutronMove(Vector2 pos)
    {
        int x = (int)pos.x;
        int y = (int)pos.y;
        if (!board.ValidIndex(x, y))
            return false;

        CellInfo info = board.getCellInfo(x, y);
        if (info.dolStat != EN_DSTAT.NONE)
        {
            if (info.dolKind == EN_DOL.NEUTRON && mBurstNeutronHash.Contains(pos))
            {
                Vector2 dir = (Vector2)mBurstNeutronHash[pos];
                if (dir != Vector2.zero && AbleToNeutronMove(pos + NeuturonTargetDir(dir)))
                    return true;
            }
            return false;
        }
        return true;
    }

    bool MoveNeutron(int dir, Vector2 pos)
    {
        Vector2 next = Vector2.zero;
        switch (dir)
        {
            case 0: // left
                next = pos + Vector2.left;
                break;
            case 1: // up
                next = pos + Vector2.up;
                break;
            case 2: // right
                next = pos + Vector2.right;
                break;
            case 3: // down
                next = pos + Vector2.down;
                break;
        }

        int nx = (int)next.x;
        int ny = (int)next.y;
        if (board.ValidIndex(nx, ny) && board.cells[nx, ny].dolKind == EN_DOL.NEUTRON && board.cells[nx, ny].block)
        {
            board.cells[nx, ny].block.PlayMove(Board.idxToPosition(pos), board.blockDropTime, true, false);
            board.MoveCell(pos, next);
            return true;
        }
        return false;
    }

    void DealNeutronSucks(Vector2 pos)
    {
        int first = UnityEngine.Random.Range(0, 4);
        for (int i = 0; i < 4; i++)
        {
            if (MoveNeutron((first + i) % 4, pos))
                break;
        }
    }

    void DealNeutronMove()
    {
        if (mBurstNeutronHash.Count <= 0)
            return;

        mNeutronMoveHash.Clear();

        // try move
        foreach (DictionaryEntry entry in mBurstNeutronHash)
        {
            Vector2 pos = (Vector2)entry.Key;
            Vector2 dir = (Vector2)entry.Value;
            if (dir == Vector2.zero)
                continue;

            Logger.Log("Neutron " + pos + " :" + dir);

            Vector2 target = NeuturonTargetDir(dir);
            if (target == Vector2.zero)
                continue;

            Vector2 targetPos = pos + target;
            if (!AbleToNeutronMove(targetPos))
                continue;

            int x = (int)pos.x;
            int y = (int)pos.y;
            if (!board.cells[x, y].block)
                continue;

            mNeutronMoveHash.Add(pos, targetPos);

            board.MakeSnapshot(x, y);
            board.cells[x, y].block.PlayMove(Board.idxToPosition(targetPos), board.blockDropTime, true, false);
            board.cells[x, y].setBlock(null);
        }

        // recover snapshot
        foreach (DictionaryEntry entry in mNeutronMoveHash)
        {
            Vector2 pos = (Vector2)entry.Key;
            Vector2 target = (Vector2)entry.Value;
            board.RecoverSnapshot(target, pos);
        }
    }

    IEnumerator BurstBombIter()
    {
        // swap temp
        ArrayList temp = mBombCurrPos;
        mBombCurrPos = mBombNextPos;
        mBombNextPos = temp;
        mBombNextPos.Clear();
        mBurstSplashPos.Clear();
        mBurstNeutronHash.Clear();
        normalBombEnd = false;
        crackerBombEnd = false;

        if (!lastBonusCoinTime)
        {
            setDimmedMode(true, true);
        }

        yield return StartCoroutine(normalBomb(0.1f, 0.7f));
        yield return StartCoroutine(crackerBomb());
        yield return new WaitUntil(() => (normalBombEnd && threeBombEnd && crackerBombEnd == true));

        if (gameState != GameState.GS_BIGKINGHAMMER)
            setDimmedMode(false, true);

    }

    public void onMissileEnd(GameObject obj, List<Vector2> splashList, Action onMissionEndAction)
    {
        burstCustomList(splashList, true);

        GameObject effect = EffectHelper.instantiateEffect("");
        effect.transform.position = obj.transform.position;
        setFrontUILayer(effect, true);

        Destroy(obj);

        if (onMissionEndAction != null)
            onMissionEndAction();
    }

    public void onStarFallEnd()
    {
        threeBombEnd = true;
    }

    void processFlyParticle(Vector3 srcPos, Vector3 destPos, bool b_AddTurn)
    {
        float addFlyTime = 0;
        if (b_AddTurn == true)
            addFlyTime = 1.5f;
        else
            addFlyTime = 0.8f;
        srcPos.x *= uiRoot.localScale.x;
        srcPos.y *= uiRoot.localScale.y;
        srcPos.z *= uiRoot.localScale.z;
        destPos.x *= uiRoot.localScale.x;
        destPos.y *= uiRoot.localScale.y;
        destPos.z *= uiRoot.localScale.z;

        Vector3[] path = VectorHelper.GetRandomPath(srcPos, destPos);
        GameObject addTurnFlyParticle = EffectHelper.instantiateEffect("LineClear_flyparticle", srcPos);
        Tweener tween = addTurnFlyParticle.transform.DOPath(path, addFlyTime, PathType.CatmullRom, PathMode.Full3D);
        if (b_AddTurn == true)
            tween.OnComplete(() => { onAddTurnFlyParticleEnd(addTurnFlyParticle); });
        else
            tween.OnComplete(() => { onLampFlyParticleEnd(addTurnFlyParticle); });
        tween.SetEase(Ease.InCirc);
    }

    public void onAddTurnFlyParticleEnd(GameObject obj)
    {
        blockUI.setTurnCount(statistics.RemainTurnCount);
        TweenScale tween = blockUI.transform.Find("OBJ_Turn").GetComponent<TweenScale>();
        tween.enabled = true;
        tween.ResetToBeginning();
        Transform objParticle = blockUI.transform.Find("OBJ_Turn/Particle_TurnPlus");
        objParticle.gameObject.SetActive(true);
        Singleton<SoundManager>.instance.PlaySound("game_turn_add");
    }

    public void onLampFlyParticleEnd(GameObject obj)
    {
        obj.SetActive(false);
    }

    IEnumerator processOneRocket(List<Vector2> resultVectorList, Vector3 srcPos, Action missileEnd)
    {
        float flyTime = 0.7f;
        List<Vector2> splashList = SplashRandom4x4(resultVectorList);
        if (splashList == null)
        {
            if (missileEnd != null)
                missileEnd();
            Logger.Log("no space for starfall");
            yield break;
        }
        srcPos.x *= uiRoot.localScale.x;
        srcPos.y *= uiRoot.localScale.y;
        srcPos.z *= uiRoot.localScale.z;

        GameObject missile = EffectHelper.instantiateEffect("", srcPos);
        missile.AddComponent<UIRotator>();
        setFrontUILayer(missile, true);
        Vector3 dest = Board.idxToPosition(splashList[0]);
        dest.x += IngameDefines.halfGap;
        dest.y -= IngameDefines.halfGap;

        dest.x *= uiRoot.localScale.x;
        dest.y *= uiRoot.localScale.y;
        dest.z *= uiRoot.localScale.z;

        Vector3[] path = VectorHelper.GetRandomPath(srcPos, dest);
        Tweener tween = missile.transform.DOPath(path, flyTime, PathType.CatmullRom, PathMode.Full3D);
        tween.OnComplete(() => { onMissileEnd(missile, splashList, missileEnd); });
        tween.SetEase(Ease.InCirc);

        yield return new WaitForSeconds(flyTime * 0.75f);

        for (int i = 0; i < splashList.Count; i++)
        {
            CellInfo info = board.getCellInfo(splashList[i]);
            if (info.block != null)
            {
                info.block.showSelectImg(true);
                setFrontLayer(info.block.gameObject, true);
            }
        }
    }

    void AddLastBonusBombList(ArrayList arrayList, List<Vector2> list, Vector2 pos)
    {
        if (!board.ValidIndex(pos))
            return;

        CellInfo cell = board.cells[(int)pos.x, (int)pos.y];
        Block block = cell.block;
        if (block == null)
            return;

        // check opened
        for (int i = 0; i < arrayList.Count; i++)
        {
            List<Vector2> opened = arrayList[i] as List<Vector2>;
            for (int j = 0; j < opened.Count; j++)
            {
                if (opened[j] == pos)
                    return;
            }
        }
        list.Add(pos);
    }

    void AddWhiteTile(List<Tile> _list, Vector2 _pos, float _delay)
    {
        if (!board.ValidIndex(_pos))
            return;

        CellInfo cell = board.cells[(int)_pos.x, (int)_pos.y];

        Tile tile = cell.tile;
        if (tile == null)
            return;
        tile.whiteEffectDelay = _delay;
        _list.Add(tile);
    }

    List<Tile> WhiteTileEffectLastBonusCube(List<Tile> _list, Vector2 _pos)
    {
        float whiteEffectDelay = 0.15f;

        AddWhiteTile(_list, _pos, 0.0f);

        AddWhiteTile(_list, _pos + new Vector2(-1, 1), whiteEffectDelay * 2);
        AddWhiteTile(_list, _pos + Vector2.up, whiteEffectDelay);
        AddWhiteTile(_list, _pos + new Vector2(1, 1), whiteEffectDelay * 2);
        AddWhiteTile(_list, _pos + Vector2.right, whiteEffectDelay);
        AddWhiteTile(_list, _pos + new Vector2(1, -1), whiteEffectDelay * 2);
        AddWhiteTile(_list, _pos + Vector2.down, whiteEffectDelay);
        AddWhiteTile(_list, _pos + new Vector2(-1, -1), whiteEffectDelay * 2);
        AddWhiteTile(_list, _pos + Vector2.left, whiteEffectDelay);

        return _list;
    }

    void LastBonusSplashCube(ArrayList arrayList, List<Vector2> list, Vector2 pos)
    {
        AddLastBonusBombList(arrayList, list, pos + new Vector2(-1, 1));
        AddLastBonusBombList(arrayList, list, pos + Vector2.up);
        AddLastBonusBombList(arrayList, list, pos + new Vector2(1, 1));
        AddLastBonusBombList(arrayList, list, pos + Vector2.right);
        AddLastBonusBombList(arrayList, list, pos + new Vector2(1, -1));
        AddLastBonusBombList(arrayList, list, pos + Vector2.down);
        AddLastBonusBombList(arrayList, list, pos + new Vector2(-1, -1));
        AddLastBonusBombList(arrayList, list, pos + Vector2.left);

        arrayList.Add(list);

        for (int i = 0; i < list.Count; i++)
        {
            List<Vector2> next = new List<Vector2>();
            LastBonusAddSplash(arrayList, next, list[i]);
        }
    }

    void LastBonusSplashVert(ArrayList arrayList, List<Vector2> list, Vector2 pos)
    {
        int x = (int)pos.x;
        int y = (int)pos.y;

        for (int iy = 0; iy < IngameDefines.ySize; iy++)
        {
            if (iy == y) continue;
            AddLastBonusBombList(arrayList, list, new Vector2(x, iy));
        }
        arrayList.Add(list);

        for (int i = 0; i < list.Count; i++)
        {
            List<Vector2> next = new List<Vector2>();
            LastBonusAddSplash(arrayList, next, list[i]);
        }
    }

    void LastBonusSplashHorz(ArrayList arrayList, List<Vector2> list, Vector2 pos)
    {
        int x = (int)pos.x;
        int y = (int)pos.y;

        for (int ix = 0; ix < IngameDefines.xSize; ix++)
        {
            if (ix == x) continue;
            AddLastBonusBombList(arrayList, list, new Vector2(ix, y));
        }
        arrayList.Add(list);

        for (int i = 0; i < list.Count; i++)
        {
            List<Vector2> next = new List<Vector2>();
            LastBonusAddSplash(arrayList, next, list[i]);
        }
    }

    void LastBonusAddSplash(ArrayList arrayList, List<Vector2> list, Vector2 pos)
    {
        int x = (int)pos.x;
        int y = (int)pos.y;
        switch (board.cells[x, y].dolKind)
        {
            case EN_DOL.NUCLEAR:
                LastBonusSplashHorz(arrayList, list, new Vector2(pos.x, pos.y - 2));
                LastBonusSplashHorz(arrayList, list, new Vector2(pos.x, pos.y - 1));
                LastBonusSplashHorz(arrayList, list, pos);
                LastBonusSplashHorz(arrayList, list, new Vector2(pos.x, pos.y + 1));
                LastBonusSplashHorz(arrayList, list, new Vector2(pos.x, pos.y + 2));

                break;

            case EN_DOL.BOMB_CUBE:
                LastBonusSplashCube(arrayList, list, pos);
                break;

            case EN_DOL.BOMB_VERT:
                LastBonusSplashVert(arrayList, list, pos);
                break;

            case EN_DOL.BOMB_HORZ:
                LastBonusSplashHorz(arrayList, list, pos);
                break;

            case EN_DOL.BOMB_SUPER:
                LastBonusSplashCube(arrayList, list, pos);
                LastBonusSplashVert(arrayList, list, pos);
                break;

            case EN_DOL.BOMB_THREEVERT:
                LastBonusSplashVert(arrayList, list, new Vector2(pos.x - 1, pos.y));
                LastBonusSplashVert(arrayList, list, pos);
                LastBonusSplashVert(arrayList, list, new Vector2(pos.x + 1, pos.y));
                break;

            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
                break;

            default:
                break;
        }
    }

    void SplashCube(Vector2 pos)
    {
        AddSplash(pos + new Vector2(-1, 1));
        AddSplash(pos + Vector2.up);
        AddSplash(pos + new Vector2(1, 1));
        AddSplash(pos + Vector2.right);
        AddSplash(pos + new Vector2(1, -1));
        AddSplash(pos + Vector2.down);
        AddSplash(pos + new Vector2(-1, -1));
        AddSplash(pos + Vector2.left);
    }

    void SplashCracker(EN_DOL crackerType, List<Vector2> openList, List<Vector2> closeList, Queue<Vector2> resultVec, bool passCheck)
    {
        List<Vector2> nextOpenList = new List<Vector2>();
        foreach (Vector2 pos in openList)
        {
            CellInfo info = board.getCellInfo(pos);
            if (passCheck == true || info.dolKind == crackerType)
            {
                if (closeList.Contains(pos) == false)
                {
                    resultVec.Enqueue(pos);

                    Vector3 crackerPosLeft = new Vector3(pos.x - 1, pos.y);
                    Vector3 crackerPosRight = new Vector3(pos.x + 1, pos.y);
                    Vector3 crackerPosTop = new Vector3(pos.x, pos.y - 1);
                    Vector3 crackerPosBottom = new Vector3(pos.x, pos.y + 1);

                    if (closeList.Contains(crackerPosLeft) == false && board.isEmptyCell(crackerPosLeft) == false)
                        nextOpenList.Add(crackerPosLeft);
                    if (closeList.Contains(crackerPosRight) == false && board.isEmptyCell(crackerPosRight) == false)
                        nextOpenList.Add(crackerPosRight);
                    if (closeList.Contains(crackerPosTop) == false && board.isEmptyCell(crackerPosTop) == false)
                        nextOpenList.Add(crackerPosTop);
                    if (closeList.Contains(crackerPosBottom) == false && board.isEmptyCell(crackerPosBottom) == false)
                        nextOpenList.Add(crackerPosBottom);
                }
                closeList.Add(pos);
            }
        }

        openList = nextOpenList;

        if (openList.Count != 0)
        {
            SplashCracker(crackerType, openList, closeList, resultVec, false);
        }
    }

}
