/*
 * Runs one board piece as a Unity component. It builds a tk2d clip name from the piece kind, hit
 * points and animation state, and trims the sprite to the board's visible rows every frame. It
 * tracks hit points and moves the piece with DOTween tweens or a coroutine. setBlockType sets the
 * kind and then the hit points, animation and effects, in that order; dealDamage lowers the hit
 * points and replays the current state. A FIRM animation asked for while the piece moves is queued
 * and played when the move ends. GameManager.instance.sparkBlockCount is shared across blocks to
 * start and stop one looping spark sound.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Block : MonoBehaviour
{
    /// <summary>
    /// Clipped sprite whose ClipRect processClipping recomputes every frame, so parts outside the
    /// board's valid rows are hidden.
    /// </summary>
    private tk2dClippedSprite sprite;    
    private tk2dSprite selectedSprite;
    private tk2dSpriteAnimator spriteAnimator;
    /// <summary>
    /// Last state requested, kept even when no clip matched, so refreshAnimation can replay it
    /// after the kind or hit points change.
    /// </summary>
    private BlockAnimationState blockState;

    public int idx;
    public FirmType isFirm;
    public EN_DOL dolKind;
    public Vector3 currPos;    

    /// <summary>
    /// Hit points. For JUNK, TITANIUM, the red and blue crackers and MUSICNOTE this value is also
    /// part of the clip name, so each damage step selects a different clip.
    /// </summary>
    private int vitalStat;

    private int iceStat;
    private int chainStat;
    private int paperBoxStat;
    private int metalBoxStat;

    [NonSerialized]
    public bool autoBurst;

    
#region VARIABLES
    [NonSerialized]
    public static float supplyPosY;
    /// <summary>
    /// Particle owned by this block. Update keeps it on the block's local position, and
    /// destroyExtraEffect removes it.
    /// </summary>
    public GameObject extraEffect;
    
    /// <summary>
    /// Reset to 10 by setupVitalStat. setVital sets it to the given value instead.
    /// </summary>
    private int vitalFull = 10;
    /// <summary>
    /// FIFO of deferred states: SetFirm adds to it while the block moves or a clip plays, and one
    /// entry is taken per animation completion or move end.
    /// </summary>
    private List<BlockAnimationState> animStateQueue = new List<BlockAnimationState>();

    /// <summary>
    /// The coroutine runs on GameManager rather than on this block because passingAnim deactivates
    /// this GameObject, which would stop a coroutine started on the block itself.
    /// </summary>
    private Coroutine passingCoroutine;
    /// <summary>
    /// True while a move, supply drop or passing animation is running. SetFirm reads it to decide
    /// whether FIRM must be queued.
    /// </summary>
    private bool isBlockMoving;
#endregion

    private void Awake()
    {
        setupTk2dElements();
    }

    private void setupTk2dElements()
    {
        sprite = GetComponent<tk2dClippedSprite>();
        spriteAnimator = GetComponent<tk2dSpriteAnimator>();

        // Assigning replaces any handler set earlier, so this block's queue logic is the only
        // completion callback.
        spriteAnimator.AnimationCompleted = onAnimationComplete;

        // Needs a child named "select" that carries a tk2dSprite. The overlay starts hidden.
        selectedSprite = transform.Find("select").GetComponent<tk2dSprite>();
        selectedSprite.gameObject.SetActive(false);

        // A zero rect hides the sprite until the first processClipping call gives it a real rect.
        sprite.ClipRect = new Rect(0, 0, 0, 0);
    }
    
    void Update()
    {
        if (extraEffect != null)
        {
            extraEffect.transform.localPosition = transform.localPosition;
        }
        // Runs every frame because the block may be mid-tween, and the visible portion changes as
        // it moves.
        processClipping();
    }

    //---------
    void processClipping()
    {
        // Nothing to clip against before the board exists or before the sprite has a frame.
        Board board = GameManager.instance.board;
        if (board == null)
            return;

        if (sprite == null)
            return;

        if (sprite.CurrentSprite == null)
            return;

        // calulate top
        float blockSizeY = sprite.CurrentSprite.GetUntrimmedBounds().size.y;
        float halfBlockSize = blockSizeY * 0.5f;

        // The top limit sits half a gap above the centre of the board's top valid row. The diff
        // turns negative when the block's top edge rises past it.
        Vector3 topLine = Board.idxToPosition(0, board.validTop);
        float clipTopLine = topLine.y + IngameDefines.halfGap;
        float clipTopLineDiff = clipTopLine - (transform.position.y + halfBlockSize);

        if(clipTopLineDiff < 0)
        {
            // Keeps the lower part of the sprite. Example: size 1.0 and top edge 0.25 above the
            // line gives diff -0.25, diffR 0.75, and Rect(0,0,1,0.75). The top case returns early,
            // so a block past both limits is clipped only at the top.
            float diffR = 1.0f - clipTopLineDiff / blockSizeY * -1;
            sprite.ClipRect = new Rect(0, 0, 1, diffR);
            return;
        }

        Vector3 btmLine = Board.idxToPosition(0, board.validBtm);
        float clipBtmLine = btmLine.y - IngameDefines.halfGap;
        // Positive when the block's bottom edge is below the line half a gap under the bottom
        // valid row.
        float clipBtmLineDiff = clipBtmLine - (transform.position.y - halfBlockSize);

        if(clipBtmLineDiff > 0)
        {
            // Example: size 1.0 and bottom edge 0.3 below the line gives diffR 0.3, so the visible
            // part starts 30% up the sprite.
            float diffR = clipBtmLineDiff / blockSizeY;
            sprite.ClipRect = new Rect(0, diffR, 1, 1);
            return;
        }

        // The block is fully inside, so the whole sprite shows.
        sprite.ClipRect = new Rect(0, 0, 1, 1);
    }

    //--------
    private void onAnimationComplete(tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip)
    {
        if (clip == null)
        {
            return;
        }

        // Plays the oldest queued state directly, with placeQ false, so the queue drains one entry
        // per finished clip.
        if (animStateQueue.Count > 0)
        {
            BlockAnimationState nextState = animStateQueue[0];
            animStateQueue.RemoveAt(0);
            setBlockAnimation(nextState, false);
        }
    }

    /// <summary>
    /// Toggles the sprite, animator and renderer together. When showing, Play resumes the animator.
    /// </summary>
    private void showBaseSprite(bool show)
    {
        sprite.enabled = show;
        spriteAnimator.enabled = show;
        sprite.GetComponent<MeshRenderer>().enabled = show;

        if (show)
        {
            spriteAnimator.Play();
        }
    }

#region ANIMATION_FUNCTIONS

    /// <summary>
    /// Builds the clip name and looks it up. A missing clip plays "None" and returns false. With
    /// placeQ the clip plays at once only if the animator has no current clip; otherwise the state
    /// waits in animStateQueue.
    /// </summary>
    public bool setBlockAnimation(BlockAnimationState animState, bool placeQ = false)
    {
        blockState = animState;
        string animName = makeAnimationName(blockState);

        tk2dSpriteAnimationClip clip = spriteAnimator.GetClipByName(animName);
        if (clip == null)
        {
            spriteAnimator.Play("None");
            return false;
        }
        else
        {
            if( false == placeQ )
            {
                playAnimation(clip);
            }
            else
            {
                if(spriteAnimator.CurrentClip == null)
                {
                    playAnimation(clip);
                    
                }
                else
                {
                    animStateQueue.Add(animState);
                }
            }
        }
        
        return true;
    }

    public void playAnimation(tk2dSpriteAnimationClip clip)
    {
        // Any clip whose name ends in FIRM resets the block to the base depth, with the selection
        // overlay one level above it.
        if(clip.name.EndsWith("FIRM"))
        {
            sprite.SortingOrder = IngameDefines.blockBaseDepth;
            selectedSprite.SortingOrder = IngameDefines.blockBaseDepth + 1;
        }

        spriteAnimator.Play(clip);
    }

    public void setSortingOrder(int order)
    {
        sprite.SortingOrder = order;
        selectedSprite.SortingOrder = order + 1;
    }

    public void showSelectImg(bool show)
    {
        // BONUS blocks never show the selection overlay.
        if (dolKind == EN_DOL.BONUS)
        {
            return;
        }

        selectedSprite.gameObject.SetActive(show);
    }
    
    /// <summary>
    /// Besides returning the name, this hides the base sprite for BONUS and shows and resumes it
    /// for every other kind. Example: JUNK with vitalStat 2 and state FIRM gives "JUNK_2_FIRM";
    /// BOMB_VERT with MOVE gives "BOMB_VERT_MOVE".
    /// </summary>
    public string makeAnimationName(BlockAnimationState animState)
    {
        EN_DOL dolKind = this.dolKind;
        string kindName = dolKind.ToString();

        if (dolKind == EN_DOL.BONUS)
        {
            showBaseSprite(false);
        }
        else
        {
            showBaseSprite(true);
        }

        if (dolKind == EN_DOL.JUNK
            || dolKind == EN_DOL.TITANIUM
            || dolKind == EN_DOL.CRACKER_RED
            || dolKind == EN_DOL.CRACKER_BLUE
            || dolKind == EN_DOL.MUSICNOTE)
        {
            return string.Format("{0}_{1}_{2}", kindName, vitalStat, animState.ToString());
        }

        return string.Format("{0}_{1}", kindName, animState.ToString());
    }
#endregion
    
    //--------------------------

    public static void InitSupplyPos(float posY)
    {
        supplyPosY = posY;
    }

    /// <summary>
    /// Only JUNK, MUSICNOTE and the four cracker kinds read grade. A JUNK grade of 0 or less
    /// becomes 2, a MUSICNOTE one becomes 1, and crackers take grade as given. Electron, bomb and
    /// fever kinds keep their previous vitalStat. Unlisted kinds get 10.
    /// </summary>
    void setupVitalStat(int grade)
    {
        switch (dolKind)
        {
            case EN_DOL.JUNK:
                if (grade <= 0)
                    grade = 2;
                vitalStat = grade;
                break;

            case EN_DOL.BAC1:
            case EN_DOL.BAC1_ARM:
                vitalStat = 2;
                break;

            case EN_DOL.BAC2:
            case EN_DOL.BAC2_ARM:
                vitalStat = 4;
                break;

            case EN_DOL.BAC3:
            case EN_DOL.BAC3_ARM:
                vitalStat = 6;
                break;

            case EN_DOL.BAC4:
            case EN_DOL.BAC4_ARM:
                vitalStat = 8;
                break;

            case EN_DOL.BAC5:
            case EN_DOL.BAC5_ARM:
                vitalStat = 10;
                break;

            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_MV_ARM:
                vitalStat = 3;
                break;

            case EN_DOL.BAC_PD:
            case EN_DOL.BAC_PD_ARM:
                vitalStat = 5;
                break;

            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:
                vitalStat = 100;
                break;

            case EN_DOL.MUSICNOTE:
                if (grade <= 0)
                    grade = 1;
                vitalStat = grade;
                break;

            case EN_DOL.TITANIUM:
                vitalStat = 5;
                break;

            case EN_DOL.ELECTRON:
                break;

            case EN_DOL.BOMB_CUBE:
                break;

            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_SUPER:
                break;

            case EN_DOL.FEVER_F:
            case EN_DOL.FEVER_E:
            case EN_DOL.FEVER_V:
            case EN_DOL.FEVER_R:
                break;

            case EN_DOL.CRACKER_RED:
            case EN_DOL.CRACKER_BLUE:
            case EN_DOL.CRACKER_TURN:
            case EN_DOL.CRACKER_THUNDER:
                vitalStat = grade;
                break;

            default:
                vitalStat = 10;
                break;
        }
        
        vitalFull = 10;
    }

    //---------------------------
    public void setBlockType(EN_DOL dol, int grade, bool b_GenSound)
    {
        if (isSparkBlock())
        {
            decreaseSparkBlockCount();
        }

        dolKind = dol;
        
        if (b_GenSound)
            genSound();

        setupVitalStat(grade);
        refreshAnimation();
        setupBornEffect();
        setupExtraParticle(b_GenSound);
    }

    void setupBornEffect()
    {
        // Only KEYBOX has a creation effect.
        string effectName = null;

        switch (dolKind)
        {    
            case EN_DOL.KEYBOX:
                effectName = "Characterbox_create_effect";                            
                break;
        }

        if (!string.IsNullOrEmpty(effectName))
        {
            GameObject castEffect = EffectHelper.instantiateEffect(effectName);
            castEffect.transform.localPosition = transform.localPosition;
        }
    }

    void setupExtraParticle(bool genSound)
    {
        // Removes the previous kind's particle first, so changing type never leaves a stray effect
        // behind.
        destroyExtraEffect();

        string effectName = null;
        // The count is read before the increment below. Comparing the two values finds the change
        // from zero to one, the only case that starts the looping spark sound, and only when
        // genSound is true.
        int sparkBlockCount = GameManager.instance.sparkBlockCount;

        switch (dolKind)
        {
            case EN_DOL.MUSICNOTE:
                effectName = "Particle_noteitem_bubble";
                break;

            case EN_DOL.BOMB_VERT:
                effectName = "Cubebomb_spark";
                break;

            case EN_DOL.BOMB_HORZ:
                effectName = "Cubebomb_spark";
                break;

            case EN_DOL.BOMB_SUPER:
                effectName = "Superbomb_spark";
                break;

            case EN_DOL.BOMB_CUBE:
                effectName = "Cubebomb_spark";
                break;
            
            case EN_DOL.BOMB_THREEVERT:
                effectName = "SbsBomb_spark";
                break;
            
            case EN_DOL.RANDOMBOX:
                effectName = "Particle_randombox";
                break;

            case EN_DOL.BONUS:
                effectName = "Star360_create";
                break;
        }

        // BOMB_HORZ gets a spark particle above but is not one of the kinds that isSparkBlock
        // counts.
        if (isSparkBlock())
        {
            GameManager.instance.sparkBlockCount++;

            if (sparkBlockCount == 0
                && GameManager.instance.sparkBlockCount > 0
                && genSound)
            {
               SoundManager.instance.PlaySound("game_bomb_spark", true, 0.0f, true);
            }
        }


        if (!string.IsNullOrEmpty(effectName))
        {
            extraEffect = EffectHelper.instantiateEffect(effectName);
            extraEffect.transform.localPosition = transform.localPosition;
        }
    }

    /// <summary>
    /// True for BOMB_VERT, BOMB_CUBE, BOMB_THREEVERT and BOMB_SUPER only.
    /// </summary>
    public bool isSparkBlock()
    {
        if (dolKind == EN_DOL.BOMB_VERT
            || dolKind == EN_DOL.BOMB_CUBE
            || dolKind == EN_DOL.BOMB_THREEVERT
            || dolKind == EN_DOL.BOMB_SUPER
        )
        {
            return true;
        }

        return false;
    }

    public int getIceStat()
    {
        return iceStat;
    }

    public int getChainStat()
    {
        return chainStat;
    }

    public int GetPaperBoxStat()
    {
        return paperBoxStat;
    }

    public int GetMetalBoxStat()
    {
        return metalBoxStat;
    }

    /// <summary>
    /// True when either box layer still has a positive stat.
    /// </summary>
    public bool IsCrushException()
    {
        return (paperBoxStat > 0 || metalBoxStat > 0);
    }
    //---------------------------

    public void setVital(int vt)
    {
        // Sets current and full hit points to the same value.
        vitalFull = vitalStat = vt;
    }

    public int getVitalStat()
    {   
        return vitalStat;
    }

    /// <summary>
    /// Subtracts dm, straightens the rotation, plays kind-specific feedback, then refreshes the
    /// clip so its name matches the new hit points. Returns true while hit points stay above zero.
    /// Example: BAC2 at 4 hit for 3 drops to 1, is forced to 0, and returns false.
    /// </summary>
    public bool dealDamage(int dm = 1)
    {
        vitalStat -= dm;

        transform.rotation = Quaternion.identity;

        switch (dolKind)
        {
            case EN_DOL.JUNK:
                // The brick step effect and sound play only when the JUNK block survives the hit.
                if (1 <= vitalStat)
                {
                    GameObject effect = EffectHelper.instantiateEffect("Brick_destroy_step");
                    effect.transform.localPosition = transform.localPosition;

                    SoundManager.instance.PlaySound("game_block_brick", false, 0.0f, true);
                }
                break;

            case EN_DOL.BAC1:
            case EN_DOL.BAC2:
            case EN_DOL.BAC3:
            case EN_DOL.BAC4:
            case EN_DOL.BAC5:
                // These kinds treat 1 as dead, so BAC1, which starts at 2, is removed by a single
                // hit of 1.
                if (vitalStat == 1)
                {
                    vitalStat = 0;
                }
                break;

            case EN_DOL.BAC_MV:
            case EN_DOL.BAC_PD:
                break;

            case EN_DOL.BOSS1:
            case EN_DOL.BOSS2:
            case EN_DOL.BOSS3:
            case EN_DOL.BOSS4:
            case EN_DOL.BOSS5:
            case EN_DOL.BOSS6:
                break;

            case EN_DOL.TITANIUM:
                // Example: TITANIUM at 5 hit once drops to 4, so only the child named
                // "Particle_spake04" is left active in the effect.
                if (1 <= vitalStat)
                {
                    SoundManager.instance.PlaySound("game_block_steel", false, 0.0f, true);
                    GameObject effect = EffectHelper.instantiateEffect("Iron_destroy_step");
                    effect.transform.localPosition = transform.localPosition;

                    foreach (Transform child in effect.transform)
                    {
                        string c_name = "Particle_spake0" + vitalStat;
                        if (child.name == c_name)
                            child.gameObject.SetActive(true);
                        else
                            child.gameObject.SetActive(false);
                    }
                }
                break;
        }

        refreshAnimation();

        if (vitalStat <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For firm, the dim effect plays now unless the block is moving. When moving, FIRM is passed
    /// with placeQ, and the effect is deferred to onMoveEnd or onSupplyEnd, which drain the queue.
    /// </summary>
    public void SetFirm(FirmType firm)
    {
        isFirm = firm;
        switch (isFirm)
        {
            case FirmType.fall:
                break;

            case FirmType.firm:
                bool placeQ = false;
                if (isBlockMoving)
                    placeQ = true;

                if (false == placeQ)
                {
                    doFirmEffect();
                }

                setBlockAnimation(BlockAnimationState.FIRM, placeQ);

                break;
        }
    }

    //--------
    private void refreshAnimation()
    {
        setBlockAnimation(blockState);
    }

    public void destroyExtraEffect()
    {
        if (extraEffect != null)
        {
            // Clearing the reference stops Update from moving the effect after it is destroyed.
            Destroy(extraEffect);
            extraEffect = null;
        }
    }

    /// <summary>
    /// The looping spark sound stops when the last counted spark block goes away.
    /// </summary>
    void decreaseSparkBlockCount()
    {
        GameManager.instance.sparkBlockCount--;

        if (GameManager.instance.sparkBlockCount == 0)
        {
            SoundManager.instance.StopSound("game_bomb_spark", false);
        }
    }

    /// <summary>
    /// destroySound runs first, while dolKind still names this block's kind, so the right explosion
    /// sound plays and the spark count drops once.
    /// </summary>
    void destroyBlock()
    {
        destroySound(); //터지는 소리

        isFirm = FirmType.none;
        transform.localScale = Vector3.one;
        destroyExtraEffect();

        GameObject.Destroy(gameObject);
    }

    //------------
    public void Burst()
    {
        destroyBlock();
    }

    /// <summary>
    /// Completes any running tween, firing its callbacks, then moves with snapping and destroys the
    /// block on arrival.
    /// </summary>
    public void PlayBlackHole(Vector3 toPos, float tm)
    {
        currPos = toPos;

        transform.DOComplete(true);

        var tweener = transform.DOMove(toPos, tm, true);
        tweener.OnComplete(Burst);
    }

    /// <summary>
    /// currPos records the target so later snaps and onMoveEnd use it. The MOVE clip plays only
    /// when moveAnim is true.
    /// </summary>
    public void PlayMove(Vector3 toPos, float tm, bool scaleDown = false, bool moveAnim = false)
    {

        isBlockMoving = true;
        currPos = toPos;

        if (moveAnim)
        {
            setBlockAnimation(BlockAnimationState.MOVE);
        }

        transform.DOComplete(true);

        var tweener = transform.DOMove(toPos, tm, true);
        tweener.OnComplete(onMoveEnd);
    }

    /// <summary>
    /// Snaps to currPos so the block ends exactly on its target. For firm blocks with queued
    /// states, it plays the dim effect and the next state.
    /// </summary>
    private void onMoveEnd()
    {
        isBlockMoving = false;

        transform.position = currPos;

        if (isFirm == FirmType.firm)
        {
            if (animStateQueue.Count > 0)
            {
                doFirmEffect();

                BlockAnimationState nextState = animStateQueue[0];
                animStateQueue.RemoveAt(0);

                setBlockAnimation(nextState, false);
            }
        }
    }

    /// <summary>
    /// Same as onMoveEnd for firm blocks. A block that is not firm instead gets a landing effect at
    /// its target.
    /// </summary>
    private void onSupplyEnd()
    {
        isBlockMoving = false;
        transform.position = currPos;

        if (isFirm == FirmType.firm)
        {
            if (animStateQueue.Count > 0)
            {
                doFirmEffect();

                BlockAnimationState nextState = animStateQueue[0];
                animStateQueue.RemoveAt(0);

                setBlockAnimation(nextState, false);
            }
        }
        else
        {
            GameObject supply_effCtr = EffectHelper.instantiateEffect("Destroy_block_castanets");
            supply_effCtr.transform.localPosition = currPos;
        }
    }

    /// <summary>
    /// BONUS and MUSICNOTE blocks get no dim effect.
    /// </summary>
    private void doFirmEffect()
    {
        if (dolKind == EN_DOL.BONUS || dolKind == EN_DOL.MUSICNOTE)
        {
            return;
        }

        GameObject firmEffect = EffectHelper.instantiateEffect("Particle_block_dim");
        firmEffect.transform.localPosition = transform.position;
    }

    /// <summary>
    /// Drops the block from supplyPosY in its target column over 0.5 s. A block that is not firm
    /// plays MOVE and ends in onSupplyEnd. A firm one ends in onMoveEnd, so a queued FIRM state
    /// gets played.
    /// </summary>
    public void PlaySupply(Vector3 toPos, bool firm)
    {
        isBlockMoving = true;
        transform.position = new Vector3(toPos.x, supplyPosY, 0.0f);

        transform.DOComplete(true);

        currPos = toPos;

        if (false == firm)
        {
            setBlockAnimation(BlockAnimationState.MOVE);

            var tweener = transform.DOMove(toPos, 0.5f);
            tweener.OnComplete(onSupplyEnd);
        }
        else
        {
            var tweener = transform.DOMove(toPos, 0.5f);
            tweener.OnComplete(onMoveEnd);
        }
    }

    /// <summary>
    /// Only swaps the kind. Hit points and animation stay as they are until something calls
    /// refreshAnimation or setBlockType.
    /// </summary>
    public void RemoveArmor(EN_DOL toStat)
    {
        dolKind = toStat;
    }

    /// <summary>
    /// Keeps currPos in step so later snaps return here.
    /// </summary>
    public void InitPosition(Vector3 _pos)
    {
        transform.position = _pos;
        currPos = _pos;
    }

    public void doPassingAnimation(Vector3 targetPos)
    {
        GameManager gm = GameManager.instance;
        isBlockMoving = true;

        passingCoroutine = gm.StartCoroutine(passingAnim(targetPos));
    }

    /// <summary>
    /// Completes tweens, stops the coroutine, snaps to the target and reactivates the block,
    /// because the coroutine may have been stopped while the block was hidden.
    /// </summary>
    public void stopPassingAnimation()
    {
        if (passingCoroutine != null)
        {
            transform.DOComplete(true);

            GameManager.instance.StopCoroutine(passingCoroutine);

            transform.position = currPos;
            gameObject.SetActive(true);

            passingCoroutine = null;
        }
    }

    /// <summary>
    /// Timeline: wait 0.066 s, then sink 10 units and shrink to 0.85 over 0.1 s, then hide for 0.1
    /// s. The block reappears 10 units below the target, then rises and scales back to 1 over 0.033
    /// s. The flag clears as soon as the last tweens start, without waiting for them to finish.
    /// </summary>
    IEnumerator passingAnim(Vector3 targetPos)
    {
        transform.DOComplete(true);
        currPos = targetPos;

        yield return new WaitForSeconds(0.066f);

        transform.DOMove(transform.position - new Vector3(0.0f, 10.0f, 0.0f), 0.1f);
        transform.DOScale(0.85f, 0.1f);

        yield return new WaitForSeconds(0.1f);

        gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);

        gameObject.SetActive(true);

        Vector3 targetWorldPos = targetPos;
        transform.position = targetWorldPos + new Vector3(0.0f, -10.0f, 0.0f);


        transform.DOMove(targetWorldPos, 0.033f);
        transform.DOScale(1.0f, 0.033f);

        isBlockMoving = false;
        passingCoroutine = null;
    }

    /// <summary>
    /// Also lowers the spark count for spark kinds, so every destroyBlock keeps the shared count
    /// consistent.
    /// </summary>
    void destroySound()
    {
        if (isSparkBlock())
        {
            decreaseSparkBlockCount();
        }

        switch (dolKind)
        {
            case EN_DOL.BOMB_SUPER:
                SoundManager.instance.PlaySound("game_redbomb_explosion", false, 0.0f, true);
                break;

            case EN_DOL.BOMB_VERT:
                SoundManager.instance.PlaySound("game_heightbomb_explosion", false, 0.0f, true);
                break;

            case EN_DOL.BOMB_CUBE:
                SoundManager.instance.PlaySound("game_blackbomb_explosion", false, 0.0f, true);
                break;

            case EN_DOL.KEYBOX:
                SoundManager.instance.PlaySound("game_score_plus", false, 0.2f, true);
                break;

            case EN_DOL.NUCLEAR:
                SoundManager.instance.PlaySound("bs_ctbomb_use", false, 0.0f, true);
                break;

            case EN_DOL.CRACKER_RED: case EN_DOL.CRACKER_BLUE:
                SoundManager.instance.PlaySound("game_block_cracker", false, 0.0f, true);
                break;

            case EN_DOL.BOMB_THREEVERT:
                SoundManager.instance.PlaySound("game_bombstar_explosion", false, 0.0f, true);
                break;
        }
    }

    /// <summary>
    /// All five bomb kinds share one drop sound. KEYBOX, COIN_BOX and RANDOMBOX have their own
    /// sounds, and other kinds play none.
    /// </summary>
    void genSound()
    {
        switch (dolKind)
        {
            case EN_DOL.BOMB_CUBE:
            case EN_DOL.BOMB_VERT:
            case EN_DOL.BOMB_HORZ:
            case EN_DOL.BOMB_SUPER:
            case EN_DOL.BOMB_THREEVERT:
                SoundManager.instance.PlaySound("game_bomb_drop", false, 0.0f, true);
                break;
            case EN_DOL.KEYBOX:
                SoundManager.instance.PlaySound("game_key", false, 0.0f, true);
                break;
            case EN_DOL.COIN_BOX:
                SoundManager.instance.PlaySound("game_skill_coinblock", false, 0.0f, true);
                break;
            case EN_DOL.RANDOMBOX:
                SoundManager.instance.PlaySound("game_skill_randombox", false, 0.0f, true);
                break;
        }
    }
}
