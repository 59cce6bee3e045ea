/*
 * Shows an idle hint. After five idle seconds while input is ready, a character head appears and
 * the recommended placement tiles are highlighted for 3.5 seconds. initDrawHelper must run first
 * to cache the managers and the seven character objects. processDrawHelper is then polled and
 * starts the showHelper coroutine, which ends through showOffHelper. The idle timer is reset by
 * falling blocks and by any caller that sets LastTouchTime.
 */
using System.Collections;
using UnityEngine;

public class DrawHelper
{
    private GameManager gm;
    private ShapeManager shapeManager;
    private Board board;

    private GameObject[] characters;
    private Characters currentShowingChar = Characters.NA;

    private float lastTouchTime;
    public float LastTouchTime
    {
        get { return lastTouchTime; }

        set { lastTouchTime = value; }
    }

    const float showingTime = 3.5f; // 등장 시간 factor

    const float straightWaitTime = 2.5f;
    const float normalWaitTime = 5f;

    bool charOutSoundPlayed;

    public void initDrawHelper()
    {
        gm = GameManager.instance;
        shapeManager = gm.shapeManager;
        board = gm.board;

        var charCache = EffectHelper.getEffectPreset("Character_head");
        // One child for each Characters value from 0 to 6, found by enum name under the
        // Character_head preset.
        characters = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            string obj = $"{(Characters)i}";
            characters[i] = charCache.transform.Find(obj).gameObject;
        }

        LastTouchTime = Time.time;
    }

    public void processDrawHelper()
    {
        if (shapeManager.inputStatus != IN_STAT.READY)
            return;
        if (shapeManager.optCnst != EN_OPT.NA)
            return;
        if (gm.gameState != GameState.GS_PLAY && gm.gameState != GameState.GS_READY)
            return;

        // Falling blocks keep pushing the timer forward, so only idle time on a settled board
        // counts.
        if (CellInfo.anyBlockFalling())
        {
            LastTouchTime = Time.time;
            return;
        }

        float inactiveTime = Time.time - lastTouchTime;
        if (inactiveTime >= normalWaitTime)
        {
            gm.StartCoroutine(showHelper());
            // Moves the timer one second ahead (3.5 - 2.5), so the next hint starts 6 seconds
            // after this one: 3.5 seconds shown plus 2.5 seconds idle.
            lastTouchTime = Time.time + showingTime - straightWaitTime;
        }

    }

    IEnumerator showHelper()
    {
        Singleton<SoundManager>.instance.PlaySound("game_character_in");
        currentShowingChar = EnumConverter.cnstToCharacter(shapeManager.cnst0);
        characters[(int)currentShowingChar].gameObject.SetActive(true);

        shapeManager.RecommendPosition();

        foreach (Vector2 pos in shapeManager.bestRcdPosition)
        {
            var tile = board.getCellInfo(pos).tile;
            tile.showHitLayer(true);
        }

        charOutSoundPlayed = false;

        // At 2.8 seconds the out sound plays if the hint is still showing. The second wait of 0.7
        // seconds brings the total to 3.5.
        yield return new WaitForSeconds(straightWaitTime + 0.3f);

        if (currentShowingChar != Characters.NA)
        {
            Singleton<SoundManager>.instance.PlaySound("game_character_out");
            charOutSoundPlayed = true;
        }

        yield return new WaitForSeconds(showingTime - straightWaitTime - 0.3f);

        showOffHelper();
    }

    /// <summary>
    /// May also be called early. It does nothing when no hint is showing, and it plays the out
    /// sound only if the coroutine has not already played it.
    /// </summary>
    public void showOffHelper()
    {
        if (currentShowingChar == Characters.NA)
            return;

        if (!charOutSoundPlayed)
        {
            Singleton<SoundManager>.instance.PlaySound("game_character_out");
        }

        foreach (Vector2 pos in shapeManager.bestRcdPosition)
        {
            var tile = board.getCellInfo(pos).tile;
            tile.showHitLayer(false);
        }

        characters[(int)currentShowingChar].gameObject.SetActive(false);
        currentShowingChar = Characters.NA;
    }

}
