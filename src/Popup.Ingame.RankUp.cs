/*
 * Shows a rank-up popup comparing the player's rank entry with the entry just passed, then reports
 * closing to the caller. ShowRankUpUI stores the close callback, fills both rank rows, spawns each
 * character under its tween anchor with a looping joy or fail animation and starts three sounds;
 * Clicked_Okay hides the popup and runs the stored callback.
 */
using UnityEngine;
using System;

public class RankUpUI : MonoBehaviour
{
    public BottomRankItem myRankData;
    public BottomRankItem otherRankData;
    public Transform tweenMe;
    public Transform tweenOther;

    /// <summary>
    /// Held until Clicked_Okay; if the caller passes null, closing only hides the popup.
    /// </summary>
    Action closeCallBack;
    public void ShowRankUpUI(StageRankData _myData,StageRankData _otherData, Action _closeCallBack)
    {
        closeCallBack = _closeCallBack;
        myRankData.Set_Rank(_myData);
        otherRankData.Set_Rank(_otherData);

        Spine.Unity.SkeletonAnimation myChara = GOHelper.InstantiateCharacter(_myData.charCode, tweenMe, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), 25);
        Spine.Unity.SkeletonAnimation otherChara = GOHelper.InstantiateCharacter(_otherData.charCode, tweenOther, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), 25);
        GOHelper.setCharacterAnimation(myChara, "JOY", true);
        GOHelper.setCharacterAnimation(otherChara, "FAIL", true);
        Singleton<SoundManager>.instance.PlaySound("fanfare_rankup", false, 0.0f);
        Singleton<SoundManager>.instance.PlaySound("rankup_sfx", false, 1.1f);
        Singleton<SoundManager>.instance.PlaySound("rankup_fireworks", false, 2.5f);
    }

    public void Clicked_Okay()
    {
        this.transform.gameObject.SetActive(false);
        if (closeCallBack != null)
            closeCallBack();
    }
}
