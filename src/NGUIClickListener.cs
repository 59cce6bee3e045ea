/*
 * Plays a tap sound for a pressed NGUI button before its click is handled, picking the clip from
 * the button's name and its attached components. prevClick checks in order: the static enable
 * switch, then a UIPlaySound component, then isSoundPassBtn, and any of these ends it with no
 * sound from here. Otherwise the clip mapped by getSoundFilename wins, then "tap_back" for a close
 * button, then plain "tap".
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class NGUIClickListener
{
    /// <summary>
    /// Shared by all buttons; while false, prevClick and afterClick both return at once and no
    /// sound is played.
    /// </summary>
    public static bool enable = true;
    public static Dictionary<string, string> exceptionMap = new Dictionary<string, string>();

    public static void prevClick(UIButton button)
    {
        if(!enable)
            return;

        // 버튼 사운드 재생기가 있으면 사운드를 재생하지 않고 바로 종료한다.
        if( button.GetComponent<UIPlaySound>() != null)
            return;

        if (isSoundPassBtn(button))
            return;

        string TapSound = getSoundFilename(button);
        if (TapSound != null)
        {
            Singleton<SoundManager>.instance.PlaySound(TapSound);
        }
        else if (isCloseBtn(button))
        {
            Singleton<SoundManager>.instance.PlaySound("tap_back");
        }
        else
        {
            Singleton<SoundManager>.instance.PlaySound("tap");
        }
    }
    public static void afterClick(UIButton button)
    {
        if (!enable)
            return;
    }

    /// <summary>
    /// Matching is exact and case-sensitive on the GameObject name. A null return means no mapped
    /// clip, which sends prevClick on to the close-button and default checks; for example
    /// "BTN_Coin" and "BTN_Heart" both map to "butten_tap".
    /// </summary>
    public static string getSoundFilename(UIButton button)
    {
        switch (button.name)
        {
            case "BTN_Character":
                return "character_tap";
            case "BTN_Friends":
                return "ranking_tap";
            case "BTN_Gacha":
                return "gacha_tap";
            case "BTN_GiftBox":
                return "giftbox_tap";
            case "BTN_Setting":
                return "setting_tap";
            case "BTN_Stage":
            case "BTN_Star":
            case "BTN_Game":
            case "BTN_Support":
            case "BTN_Gift":
            case "BTN_Message":
            case "BTN_Heart":
            case "BTN_Ruby":
            case "BTN_Coin":
            case "BTN_MyBuddy":
            case "BTN_BuddyList":
                return "butten_tap";
            case "TS_Swap":
                return "it_change_block_use";
        }
        return null;
    }

    /// <summary>
    /// True means the button stays silent here, so other code attached to it is left to handle any
    /// sound.
    /// </summary>
    public static bool isSoundPassBtn(UIButton button)
    {
        // 스테이지 버튼 클릭 소리 재생 안됨...
        if (button.GetComponent<StageIcon>() != null)
            return true;
        if (button.GetComponent<ItemSetting>() != null)
            return true;
        if (button.GetComponent<BlockChangeItem>() != null)
            return true;
        if (button.name.Equals("OBJ_MyBuddy"))
            return true;
        // Looks at the grandparent rather than the button itself; each parent is null-checked
        // first so a button near the hierarchy root gives false instead of throwing.
        if (button.transform.parent != null && button.transform.parent.parent != null && button.transform.parent.parent.GetComponent<ShortCutItem>() != null)
            return true;
        switch (button.name)
        {
            case "BTN_ShortCut":
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only the exact name "BTN_Close" counts, so it gets "tap_back" only when getSoundFilename has
    /// no clip for it.
    /// </summary>
    public static bool isCloseBtn(UIButton button)
    {
        if (button.name == "BTN_Close")
            return true;
        return false;
    }
}
