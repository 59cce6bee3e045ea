/*
 * Draws one episode tile in the shortcut list and jumps to that episode when tapped.
 * Set_ShortCutItem picks one of four panels: coming soon, locked (index beyond the user's highest
 * episode), current, or unlocked. The matching Set_*Info method then fills that panel from
 * EpisodeData. The index is zero-based, while names, titles and sprites use index + 1.
 * Clicked_ShortCutItem moves the user's episode and stage, reinitialises the episode view and
 * closes the shortcut list, and a short coroutine ends the tap lockout.
 */
using UnityEngine;
using System.Collections;


public class ShortCutItem : MonoBehaviour
{
    public GameObject obj_CommingSoon;
    public GameObject obj_Enable;
    public GameObject obj_Current;
    public GameObject obj_Disable;

    public UISprite   img_DisableThumb;
    public BTLabel    txt_DisableTitle;
    public BTLabel    txt_DisableCurrStar;
    public BTLabel    txt_DisableMaxStar;
    public BTLabel    txt_DisableStage;
    public UISprite img_DisableLockBg;

    public UISprite   img_CurrentThumb;
    public BTLabel    txt_CurrentTitle;
    public BTLabel    txt_CurrentCurrStar;
    public BTLabel    txt_CurrentMaxStar;
    public BTLabel    txt_CurrentStage;

    public UISprite   img_EnableThumb;
    public BTLabel    txt_EnableTitle;
    public BTLabel    txt_EnableCurrStar;
    public BTLabel    txt_EnableMaxStar;
    public BTLabel    txt_EnableStage;

    public FriendProfile obj_FriendProfile;

    public int        index;

    /// <summary>
    /// Blocks repeated taps until Cor_EnableBtn clears it or the tile is set up again.
    /// </summary>
    private bool      b_Send = false;

    /// <summary>
    /// Equals 51: three stars for each of the 17 stages per episode, which the stage ranges below
    /// also assume.
    /// </summary>
    private int       maxStar = 17 * 3;

    public void Set_ShortCutItem(int _index, EpisodeData _data, bool _commingSoon)
    {
        b_Send = false;
        index = _index;
        transform.name = Singleton<UIManager>.instance.StringAdder("SC_Item_", (_index + 1).ToString());

        if (_commingSoon)
        {
            obj_CommingSoon.SetActive(true);
            obj_Enable.SetActive(false);
            obj_Disable.SetActive(false);
            obj_Current.SetActive(false);
            // Coming-soon tiles pass -1 instead of an episode index.
            obj_FriendProfile.SetProfilesForEpisode(-1);
        }
        else
        {
            // All panels are hidden first so that only the one chosen below stays visible.
            obj_CommingSoon.SetActive(false);
            obj_Enable.SetActive(false);
            obj_Disable.SetActive(false);
            obj_Current.SetActive(false);
            
            obj_FriendProfile.SetProfilesForEpisode(_index);
            // The locked check runs before the current check, so a current episode above
            // userMaxEpisode still shows as locked.
            if (index > GlobalDataManager.UserData.userMaxEpisode)
            {
                obj_Disable.SetActive(true);
                Set_DisableInfo(_data);
            }
            else if (index == GlobalDataManager.UserData.userCurEpisode)
            {
                Set_CurrentInfo(_data);
                obj_Current.SetActive(true);
            }
            else
            {
                Set_EnableInfo(_data);
                obj_Enable.SetActive(true);
            }
        }

        
    }

    void Set_DisableInfo(EpisodeData _data)
    {
        // With null data the caller still activates the panel, but its widgets keep their old
        // values.
        if (_data == null)
            return;

        // The shortcut_new atlas is loaded only when the widget has none, so an atlas assigned in
        // the prefab is kept.
        if (img_DisableThumb.atlas == null)
            img_DisableThumb.atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>("shortcut", "shortcut_new", false);
        if (img_DisableLockBg.atlas == null)
            img_DisableLockBg.atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>("shortcut", "shortcut_new", false);

        // Index 0 gives ep_map_01 and the title key WORLDMAP_EPI_NM_1.
        img_DisableThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);
        img_DisableLockBg.spriteName = string.Format("ep_map_{0:00}", index + 1);
        txt_DisableTitle.GetComponent<BTLabel>().text = string.Format("WORLDMAP_EPI_NM_{0}", (index + 1));
        txt_DisableCurrStar.text = _data.star.ToString();
        txt_DisableMaxStar.text = maxStar.ToString();
        // The range comes from _data.episode, not from index: episode 2 gives "18~34".
        txt_DisableStage.text = ((_data.episode - 1) * 17 + 1) + "~" + ((_data.episode) * 17);
    }

    void Set_CurrentInfo(EpisodeData _data)
    {
        if (_data == null)
            return;

        if (img_CurrentThumb.atlas == null)
            img_CurrentThumb.atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>("shortcut", "shortcut_new", false);

        img_CurrentThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);
        txt_CurrentTitle.GetComponent<BTLabel>().text = string.Format("WORLDMAP_EPI_NM_{0}", (index + 1));
        txt_CurrentCurrStar.text = _data.star.ToString();
        txt_CurrentMaxStar.text = maxStar.ToString();
        txt_CurrentStage.text = ((_data.episode - 1) * 17 + 1) + "~" + ((_data.episode) * 17);

    }

    /// <summary>
    /// Public, unlike the other two fillers, but it runs the same steps against the unlocked
    /// panel's widgets.
    /// </summary>
    public void Set_EnableInfo(EpisodeData _data)
    {
        if (_data == null)
            return;

        if (img_EnableThumb.atlas == null)
            img_EnableThumb.atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>("shortcut", "shortcut_new", false);

        img_EnableThumb.spriteName = string.Format("ep_map_{0:00}", index + 1);
        txt_EnableTitle.GetComponent<BTLabel>().text = string.Format("WORLDMAP_EPI_NM_{0}", (index + 1));
        txt_EnableCurrStar.text = _data.star.ToString();
        txt_EnableMaxStar.text = maxStar.ToString();
        txt_EnableStage.text = ((_data.episode - 1) * 17 + 1) + "~" + ((_data.episode) * 17);
    }


    public void Clicked_ShortCutItem()
    {
        if (b_Send)
            return;
        b_Send = true;

        // The stage becomes the first zero-based stage of the episode, so index 2 gives 2 *
        // maxStageInEpisode.
        GlobalDataManager.UserData.userCurEpisode = index;
        EpisodeManager.episode.focusEpisode = index;
        GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userCurEpisode * Singleton<UIManager>.instance.maxStageInEpisode;
        EpisodeManager.episode.Init(GlobalDataManager.UserData.userCurEpisode, true);
        
        EpisodeManager.shortcut.Close_ShortCut();
        // Unlocks after 0.4 seconds of scaled time, because WaitForSeconds uses scaled time.
        StartCoroutine(Cor_EnableBtn());
    }

    IEnumerator Cor_EnableBtn()
    {
        yield return new WaitForSeconds(0.4f);
        b_Send = false;
    }
}
