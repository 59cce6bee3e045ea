/*
 * Shows one set-collection entry in a list. Set_AllCollectionInfo looks up the set's master data
 * by index and fills the tier, name, description and owned/total count. It takes the reward state
 * and remaining cooldown from the optional owned data. Set_BtnState then chooses a claimable or a
 * locked look, and for a running cooldown starts a coroutine that ticks once per second and
 * unlocks the button at zero. Clicked_Reward sends the claim; on the reply it updates the shared
 * collection entry in place, redraws this item, opens a gift popup and calls the callback stored
 * by Set_AcceptCallBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class AllCollectionItem : MonoBehaviour
{
    public BTLabel txt_Tier;
    public BTLabel txt_Name;
    public BTLabel txt_Desc;
    public BTLabel txt_Own;
    public BTButton btn_Reward;
    public GameObject obj_Timer;
    public GameObject obj_Get;
    public UISprite img_Icon;
    public BTLabel txt_Timer;

    /// <summary>
    /// Position in the master set list; it names the object and is reused to redraw this item after
    /// a claim.
    /// </summary>
    public int index;

    private string setId;
    private int charTotalCnt;
    private int charOwnCnt;
    /// <summary>
    /// Seconds left before the reward can be claimed again; the countdown coroutine decrements it
    /// in place.
    /// </summary>
    private int rewardRemainTime = 0;
    private long rewardUpdTime = 0;

    private Action acceptCallBack;

    public void Set_AllCollectionInfo(int _index, CollectionData _ownData = null)
    {
        // Stops any countdown from an earlier call, so a reused item never runs two coroutines on
        // the same rewardRemainTime.
        StopAllCoroutines();
        SetEffectData setData = MasterData.instance.getSetEffectData()[_index];
        
        index = _index;

        // The name suffix is one-based: index 0 gives suffix "1".
        name = Singleton<UIManager>.instance.StringAdder("AllCol_Item_", (index + 1).ToString());
        int tierNo = 0;
        int rewardState = 0;

        setId = setData.setid;
        rewardRemainTime = 0;
        rewardUpdTime = 0;
        charOwnCnt = 0;
        // Total is the size of the set's character list; the tier comes from its first entry and
        // stays 0 when the set has no characters.
        charTotalCnt = MasterData.instance.GetCharInfoDataCollection(setData.setid).Count;
        List<CharInfoData> lists = MasterData.instance.GetCharInfoDataCollection(setData.setid);
        if (lists.Count > 0)
            tierNo = lists[0].tier;

        txt_Tier.text = tierNo.ToString();
        txt_Name.text = setData.stringkey;
        txt_Desc.Format(setData.skillcode + "_DESC",
            new object[] { setData.seteffectvalue_1, setData.seteffectvalue_2});


        if (_ownData != null)
        {
            rewardState = _ownData.rwdState;
            // Remaining time is the stored time minus the seconds since updTime. For example,
            // rmnTime 3600 updated 100 seconds ago gives 3500. It can go negative, which
            // Set_BtnState treats as expired.
            rewardRemainTime = _ownData.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - _ownData.updTime);
            charOwnCnt = _ownData.characters.Count;
            rewardUpdTime = _ownData.updTime;
        }

        txt_Own.text = string.Format("[FCDB3D]{0}[-] / {1}", charOwnCnt, charTotalCnt);

        Set_BtnState(setData.skillcode, rewardState);

    }

    public void Set_AcceptCallBack(Action _acceptCallBack = null)
    {
        acceptCallBack = _acceptCallBack;
    }

    private void Set_BtnState(string _skillCode, int _rewardState)
    {
        // Drops the first eight characters of the skill code to get the icon name; a code shorter
        // than eight characters makes Remove throw.
        GOHelper.SetIcon(img_Icon, _skillCode.Remove(0, 8));

        // State 1, or state 2 with no time left, is claimable. Otherwise state 0 hides the timer
        // label and lowers the icon, and state 2 with time left starts the countdown.
        if (_rewardState == 1 || (_rewardState == 2 && rewardRemainTime <= 0))
        {
            img_Icon.transform.localPosition = new Vector3(45, 12, 0);

            btn_Reward.enabled = true;
            btn_Reward.GetComponent<Animator>().enabled = true;
            obj_Get.SetActive(true);
            obj_Timer.SetActive(false);
        }
        else
        {
            btn_Reward.enabled = false;
            btn_Reward.GetComponent<Animator>().enabled = false;
            obj_Get.gameObject.SetActive(false);
            obj_Timer.gameObject.SetActive(true);

            if (_rewardState == 0)
            {
                img_Icon.transform.localPosition = new Vector3(45, 0, 0);

                txt_Timer.gameObject.SetActive(false);
            }
            else
            {
                img_Icon.transform.localPosition = new Vector3(45, 12, 0);

                txt_Timer.gameObject.SetActive(true);

                StartCoroutine(Cor_EffectTimer());
            }
        }
    }

    private IEnumerator Cor_EffectTimer()
    {
        // Decrements before drawing, so a start of 3 shows 2, 1, 0. On reaching zero it unlocks
        // the button the same way as the claimable branch of Set_BtnState.
        while (rewardRemainTime > 0)
        {
            rewardRemainTime--;
            Set_EffectTimer();

            if (rewardRemainTime <= 0)
            {
                btn_Reward.enabled = true;
                btn_Reward.GetComponent<Animator>().enabled = true;
                obj_Get.gameObject.SetActive(true);
                obj_Timer.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(1.0f);
        }

    }

    private void Set_EffectTimer()
    {
        txt_Timer.text = GOHelper.GetTimeString(rewardRemainTime); 
    }

    public void Clicked_Reward()
    {
        ToS_buddysetreward req_BuddySetReward = new ToS_buddysetreward();
        req_BuddySetReward.sets = new List<string>();
        req_BuddySetReward.sets.Add(setId);
        // The reply body is not read. The entry is updated only if the set is in list_Collection;
        // state 2 with the full interval makes the redraw show a fresh countdown.
        Singleton<NetworkManager>.instance.sendPacket(req_BuddySetReward, (ToC_Base _res) => {
            if (CharacterSceneManager.characterList.list_Collection.ContainsKey(setId) == true)
            {
                CollectionData collectionData = CharacterSceneManager.characterList.list_Collection[setId];
                collectionData.rwdState = 2;
                collectionData.rmnTime = collectionData.rwdInterval;
                collectionData.updTime = GOHelper.GetUnixTimeAtNow();
                Set_AllCollectionInfo(index, collectionData);
                CharacterSceneManager.characterList.Set_NewCollectingBadge();

                SetEffectData setEffectData = MasterData.instance.setEffectData[setId];
                PopupGiftBox popupGiftBox = Singleton<PopupManager>.instance.Open<PopupGiftBox>();
                // The gift popup gets the same eight-character-trimmed skill code and the set's
                // reward count.
                popupGiftBox.initGiftBoxPopup(collectionData.skillCode.Remove(0, 8), collectionData.rwdCount);

                if (acceptCallBack != null)
                    acceptCallBack();
            }
        });
    }

}
