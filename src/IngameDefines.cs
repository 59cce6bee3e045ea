/*
 * Holds board-wide layout values and a per-game statistics tally. IngameDefines exposes static,
 * assignable board size and placement numbers. IngameStatistics accumulates coin, score, heart,
 * star point, box, mission, combo and turn counters through its add methods. Coin and star point
 * gains also add bonus shares taken from the optional character and set-effect data. Two score
 * bonuses are computed from totals already accumulated, so the order of calls changes the result.
 */
using UnityEngine;
using System.Collections.Generic;

public static class IngameDefines{

    /// <summary>
    /// Board width and height in cells; these are plain static fields rather than const, so they
    /// can be reassigned at run time, and loops over the board read the current values.
    /// </summary>
    public static int xSize = 8;
    public static int ySize = 12;

    public static float suffGenAltRate = 0.5f;
    public static float pivotX = -231f;
    public static float pivotY = -372f;
    public static float baseX = -231f;
    public static float baseY = -445f;
    public static float gap = 66;// 설계시 사각형 한변의 길이가 60 인데 판의 해상도가  720 이어서 배율을 1.1씩 곱해서 66가 된다.
    /// <summary>
    /// Computed once at type initialization from gap's initial value (66 gives 33), so later
    /// assignments to gap do not update it.
    /// </summary>
    public static float halfGap = gap * 0.5f;
    public static Vector2 vNULL = new Vector2(-100, -100);

    public static int INFINITE_TURN = 999;

    public static int blockBaseDepth = 10;

    public static int maxStarCnt = 3;
}


/// <summary>
/// Per-game tally with no reset member, so clearing it means creating a new instance.
/// </summary>
public class IngameStatistics
{
    /// <summary>
    /// Both are optional; when either is null its ratio method returns 0 and no bonus is added from
    /// it.
    /// </summary>
    public CharInfoData characterData;
    public SetEffectData setEffectData;

    float gainCoinBySetEffect = 0;
    float gainCoinByCharacterSkill = 0;
    float serverPlusCoin = 0;
    float gainCoin = 0;
    float gainCoinByGameClearCharacterSkill = 0;
    /// <summary>
    /// Total coin is the base amount plus both bonus shares plus the server amount; the game-clear
    /// skill coin is tracked separately and is not part of this sum.
    /// </summary>
    public float GainCoin { get { return gainCoin + gainCoinByCharacterSkill + gainCoinBySetEffect + serverPlusCoin; } }
    /// <summary>
    /// Bonuses use the ratios at call time, e.g. val 100 with a coin skill of skillvalue_1 20 and
    /// SE_bonus_coin of seteffectvalue_1 10 adds 100 base, 20 skill and 10 set-effect coin.
    /// </summary>
    public void addGainCoin(float val) {
        gainCoin += val;
        gainCoinByCharacterSkill += val * computeCoinByCharacterSkillRatio();
        gainCoinBySetEffect += val * computeCoinBySetEffectRatio();
    }

    /// <summary>
    /// Despite its name, the setter replaces the server amount rather than adding to it.
    /// </summary>
    public float addServerPlusCoin {
        get { return serverPlusCoin; }
        set { serverPlusCoin = value; }
    }
    /// <summary>
    /// The setter treats the value as a percentage and adds that share of the current GainCoin
    /// instead of storing it; with GainCoin 200, assigning 10 adds 20.
    /// </summary>
    public float addCoinByGameClearCharacterSkill { 
        get { return gainCoinByGameClearCharacterSkill; } 
        set { gainCoinByGameClearCharacterSkill += GainCoin * (value / 100f); }
    }
    
    int gameTime = 0;
    /// <summary>
    /// Shares one counter with addTime and minusTime; no clamp is applied, so minusTime can take it
    /// below zero.
    /// </summary>
    public int remainTime{ get { return gameTime; } set { gameTime = value; } }
    public void addTime(int _add){ gameTime += _add; }
    public void minusTime(int _minus){ gameTime -= _minus; }

    Dictionary<string, int> itemUsed = new Dictionary<string, int>();
    
    float scoreByCombo = 0;
    float scoreByChaBox = 0;
    float scoreByBurstBlock = 0;
    float scoreByLineBurst = 0;
    float scoreBySweep = 0;
    float scoreByRemainTurnCount = 0;
    float scoreByChaBonus = 0;
    float scoreByLineClearChaSkill = 0;
    float preCharacterSkillRatio = 0;
    /// <summary>
    /// Holds only the most recent line burst value, overwritten by each addScoreByLineBurst call,
    /// for the line-clear skill bonus.
    /// </summary>
    float currentLineClearScore = 0;
    
    /// <summary>
    /// Includes the character bonus itself, so a second addScoreByCharacterBonus call also takes a
    /// percentage of the earlier bonus.
    /// </summary>
    public float lastScore
    {
        get
        {
            return scoreBySweep + scoreByCombo + scoreByChaBox 
                + scoreByBurstBlock + scoreByLineBurst + scoreByRemainTurnCount
                + scoreByChaBonus + scoreByLineClearChaSkill;
        }
    }

    public void addScoreByLineBurst(float val) {
        scoreByLineBurst += val;
        currentLineClearScore = val;
    }
    public void addScoreByCharacterBox(float val) {
        scoreByChaBox += val;
    }
    public void addScoreByBurstBlock(float val) {
        scoreByBurstBlock += val;
    }
    public void addScoreBySweep(float val) {
        scoreBySweep += val;
    }
    public void addScoreByCombo(float val) {
        scoreByCombo += val;
    }   
   
    public void addScoreByRemainTurnCount(float val) {
        scoreByRemainTurnCount += val;
    }
    public void addScoreByLineClearCharacterSkill(float val) {
        // Adds a percentage of only the last line burst, e.g. last burst 500 and val 20 adds 100;
        // before any line burst it adds 0.
        scoreByLineClearChaSkill += currentLineClearScore * (val / 100f);
    }
    public void addScoreByCharacterBonus(float val) {
        // Remembers the ratio for GetPreCharacterSkillRatio and adds a percentage of the whole
        // current score, e.g. score 1000 and val 10 adds 100; score added after this call gets no
        // share of it.
        preCharacterSkillRatio = val;
        scoreByChaBonus += lastScore * (val / 100f);
    }
    public float GetPreCharacterSkillRatio() {
        return preCharacterSkillRatio;
    }
    
    int gainHeartByRandomBox = 0;
    int gainHeart = 0;
    int infinityChallengeMin = 0;

    public int GainHeart {
        get { return gainHeart + gainHeartByRandomBox; }        
    }
    public void addHeart(int heart)
    {       
        gainHeart += heart;
    }
    public void addHeartByRandomBox(int val) {
        gainHeartByRandomBox += val;
    }
    public int GainHeartByRandomBox { get { return gainHeartByRandomBox; } }
    public int InfinityChallengeMin { get { return infinityChallengeMin; } }
    public void addInfinityChallengeMin(int val) {
        infinityChallengeMin += val;
    }
    public Dictionary<string, int> ItemUsed { get { return itemUsed; } }
    /// <summary>
    /// Counts uses per item code, starting a missing code at 0 before incrementing; a null code
    /// throws as a Dictionary key.
    /// </summary>
    public void itemUse(string itemCode)
    {
        if (!itemUsed.ContainsKey(itemCode))
        {
            itemUsed[itemCode] = 0;
        }
        itemUsed[itemCode]++;
    }

    float gainStarPointBySetEffect = 0;
    float gainStarPointByCharacterSkill = 0;
    float gainStarPoint = 0;
    public float GainStarPoint { get { return gainStarPoint + gainStarPointByCharacterSkill + gainStarPointBySetEffect; } }
    /// <summary>
    /// Same split as addGainCoin: the skill share applies only when skillcode is exactly
    /// bonus_star, the set share only for SE_bonus_star.
    /// </summary>
    public void addStarPoint(float val) {
        gainStarPoint += val;
        gainStarPointByCharacterSkill += val * computeStarPointByCharcterSkillRatio();
        gainStarPointBySetEffect += val * computeStarPointBySetEffectRatio();
    }
    
    int randomBoxCreatedCount = 0;
    public int RandomBoxCreatedCount { get { return randomBoxCreatedCount; } }
    public void addRandomBoxCount(int val) {
        randomBoxCreatedCount += val;
    }
    int keyBoxCreatedCount = 0;
    public int KeyBoxCreatedCount { get { return keyBoxCreatedCount; } }
    public void addCreatedKeyBoxCount(int val) {
        keyBoxCreatedCount += val;
    }
    int totalGainKeyBoxCount = 0;
    public int GainKeyBoxCount { get { return totalGainKeyBoxCount; } }
    /// <summary>
    /// Adds to both the game total and the current count; the current count can be overwritten
    /// through its setter while the total keeps growing.
    /// </summary>
    public void addGainKeyBoxCount(int val) {
        totalGainKeyBoxCount += val;
        currentGainKeyBoxCount += val;
    }    
    int currentGainKeyBoxCount = 0;
    public int GetCurrentGainKeyBoxCount { set { currentGainKeyBoxCount = value; } get { return currentGainKeyBoxCount; } }

    int missionCurrentCount = 0;
    public int MissionCurCount { get { return missionCurrentCount; } }
    public void addCurrentMissionCount(int addVal) {
        missionCurrentCount += addVal;
    }
    
    int missionGoalCount = 0;
    public int MissionGoalCount { get { return missionGoalCount; } set { missionGoalCount = value; } }
    

    int burstCount = 0;
    public int BurstCount { get { return burstCount; } }
    public void addBurstCount(int val) {
        burstCount += val;
    }

    int maxComboCount = 0;

    int comboBurstCount = 0;
    public int ComboBurstCount { get { return comboBurstCount; } }
    int currentComboCount = 0;
    public int CurrentComboCount { get { return currentComboCount; } set { currentComboCount = value; } }
    /// <summary>
    /// Stores the given combo count as current and raises the maximum only when it is exceeded.
    /// </summary>
    public void addComboBurstCount(int val, int _currentComboCount) {
        comboBurstCount += val;
        CurrentComboCount = _currentComboCount;
        if (maxComboCount < _currentComboCount)
        {
            maxComboCount = _currentComboCount;
        }
    }
    /// <summary>
    /// True whenever the goal is 0, which is its starting value until MissionGoalCount is set; 5 of
    /// 5 also counts as cleared.
    /// </summary>
    public bool isClearMissionCount() {
        return (missionCurrentCount >= missionGoalCount);
    }
    
    int usedTurnCount = 0;
    public int UsedTurnCount { get { return usedTurnCount; } }
    public void addUsedTurnCount(int val) {
        usedTurnCount += val;
    }

    int remainTurnCount = 0;
    public int RemainTurnCount { get { return remainTurnCount; } set { remainTurnCount = value; } }

    public void addRemainTurnCount(int val) {
        remainTurnCount += val;
    }
    /// <summary>
    /// remainTurnCount starts at 0, so this reports true until a count is set or added.
    /// </summary>
    public bool isTurnEnd() {
        return remainTurnCount <= 0 ? true : false;
    }

    /// <summary>
    /// Converts a percentage to a ratio: skillvalue_1 25 gives 0.25.
    /// </summary>
    public float computeStarPointByCharcterSkillRatio() 
    {
        if (characterData == null)
            return 0;
        float ret = 0;
        if (characterData.skillcode == "bonus_star")
        {
            ret += characterData.skillvalue_1 * 0.01f;
        }
        return ret;
    }

    public float computeStarPointBySetEffectRatio()
    {
        if (setEffectData == null)
        {
            return 0;
        }
        float ret = 0;
        if (setEffectData.seteffectcode == "SE_bonus_star")
        {
            ret += setEffectData.seteffectvalue_1 * 0.01f;
        }
        return ret;
    }

    /// <summary>
    /// Which skills count is decided by isCoinSkill; the value is again a percentage scaled by
    /// 0.01.
    /// </summary>
    public float computeCoinByCharacterSkillRatio() 
    {
        if (characterData == null)
            return 0;
        float ret = 0;
        if (characterData.isCoinSkill())
        {
            ret += characterData.skillvalue_1 * 0.01f;
        }
        return ret;
    }

    public float computeCoinBySetEffectRatio()
    {
        if (setEffectData == null)
        {
            return 0;
        }
        float ret = 0;
        if (setEffectData.seteffectcode == "SE_bonus_coin")
        {
            ret += setEffectData.seteffectvalue_1 * 0.01f;
        }
        return ret;
    }
}
