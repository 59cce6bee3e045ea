/*
 * Shows one stage in the stage-clear event list with its reward and state, and on Go sends the
 * player toward that stage. SetData hides every state object, then shows Go plus StageOn for the
 * current stage, Clear plus StageClear when clearFlag is 1, or Disable plus StageOn otherwise.
 * Clicked_Go checks whether the stage lies in the user's current episode. If not, a popup confirms
 * an episode switch; if so, MoveTargetStage opens the stage start popup. The optional goCallBack
 * set by SetGoCallBack runs on these paths.
 */
using UnityEngine;
using System;

public class StageClearEventItem : MonoBehaviour {

    public UISprite   img_RewardIcon;
    public BTLabel    txt_RewardCnt;
    public GameObject obj_Clear;
    public GameObject obj_Go;
    public GameObject obj_Disable;
    public GameObject obj_StageClear;
    public GameObject obj_StageOn;
    public BTLabel    txt_StageClearNum;
    public BTLabel    txt_StageClearNumShadow;
    public BTLabel    txt_stageOnNum;
    public BTLabel    txt_stageOnNumShadow;

    /// <summary>
    /// One-based stage taken from the event data; Clicked_Go converts it.
    /// </summary>
    int               stageNum = 0;
    System.Action goCallBack   = null;

    public void SetData(EventStageClearData _data, bool _curStage = false)
    {
        stageNum = _data.stage;
        // Item, boost and ticket rewards use rewardCode as the icon, characters use the character
        // icon, and other types use the type name itself as the icon key.
        if (_data.rewardType.Equals("ITEM") || _data.rewardType.Equals("BOOST") || _data.rewardType.Equals("TICKET"))
            GOHelper.SetIcon(img_RewardIcon, _data.rewardCode, false);
        else if (_data.rewardType.Equals("CHAR"))
            GOHelper.SetCharacterIcon(img_RewardIcon, _data.rewardCode);
        else
            GOHelper.SetIcon(img_RewardIcon, _data.rewardType, false);
        txt_RewardCnt.text = "x " + _data.rewardCount;
        txt_StageClearNum.text = _data.stage + "";
        txt_StageClearNumShadow.text = _data.stage + "";
        txt_stageOnNum.text = _data.stage + "";
        txt_stageOnNumShadow.text = _data.stage + "";

        obj_Clear.SetActive(false);
        obj_Go.SetActive(false);
        obj_Disable.SetActive(false);
        obj_StageClear.SetActive(false);
        obj_StageOn.SetActive(false);

        // _curStage takes priority over clearFlag.
        if (_curStage)
        {
            obj_Go.SetActive(true);
            obj_StageOn.SetActive(true);
        }
        else if (_data.clearFlag == 1)
        {
            obj_Clear.SetActive(true);
            obj_StageClear.SetActive(true);
        }
        else
        {
            obj_Disable.SetActive(true);
            obj_StageOn.SetActive(true);
        }
    }
    public void SetGoCallBack(System.Action _goCallBack = null)
    {
        goCallBack = _goCallBack;
    }

    public void Clicked_Go()
    {
        // Converts a one-based stage to a zero-based episode: with maxStageInEpisode 17, stage 17
        // gives 0 and stage 18 gives 1.
        int targetEpisode = (stageNum - 1) / Singleton<UIManager>.instance.maxStageInEpisode;
        if (targetEpisode != GlobalDataManager.UserData.userCurEpisode)
        {
            var sPopup = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
            // The callback runs before the episode switch, and only when the popup's handler
            // fires.
            sPopup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (obj) =>
            {
                if (goCallBack != null){
                    goCallBack();

                }
                GlobalDataManager.UserData.userCurEpisode = targetEpisode;
                EpisodeManager.episode.Init(targetEpisode, true);
            });
            sPopup.SetSystemText("EVENT_SC_EPISODE_GO", GlobalDataManager.UserData.userMaxStage + 1);
        }
        else
        {
            // Passes the zero-based stage.
            MoveTargetStage(stageNum - 1);
        }
    }

    void MoveTargetStage(int stage)
    {

        // A stage beyond the highest one reached is refused with a popup. When its handler fires,
        // it opens the highest reached stage instead.
        if (stage > GlobalDataManager.UserData.userMaxStage)
        {
            var sPopup = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
            sPopup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, null, (obj) =>
            {
                GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userMaxStage;
                PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, null, false);
            });
            sPopup.SetSystemText("EVENT_SC_STAGE", GlobalDataManager.UserData.userMaxStage+1);
        }
        else
        {
            GlobalDataManager.UserData.userCurStage = stage;
            PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, null, false);
        }
        // Runs at once on both paths, without waiting for the popup handler.
        if (goCallBack != null)
            goCallBack();

    }
}
