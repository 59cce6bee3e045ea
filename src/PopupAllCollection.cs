/*
 * Popup listing every set-effect collection in a UITableView. Its cell count comes from
 * MasterData, and UpdateCellForAllCollection fills each cell from the player's matching collection
 * entry. It shows either an enabled or a disabled accept-all button, depending on whether any
 * collection reward can be claimed. The accept-all action sends every claimable set id in one
 * request. The response updates the local entries, after which the table is rebuilt, the button is
 * rechecked and a confirmation is shown. Closing runs the optional callback first and then closes
 * through PopupManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupAllCollection : MonoBehaviour
{
	public UITableView tb_AllCollection;
    public GameObject obj_AllCollectionShadow; // tb_AllCollection dynamic duration set shadow 
	public BTButton btn_AcceptAllEnable;
	public BTButton btn_AcceptAllDisable;

    System.Action closeCallBack;

    public void Init(System.Action _closeCallBack = null)
    {
        closeCallBack = _closeCallBack;
        tb_AllCollection.SetCellCount(MasterData.instance.getSetEffectData().Count);
        tb_AllCollection.SetFocusCellItemIndex(0);
        // The shadow object is shown only when there is at least one set effect.
        if (MasterData.instance.getSetEffectData().Count > 0)
        {
			obj_AllCollectionShadow.SetActive (true);
        }
        else
        {
			obj_AllCollectionShadow.SetActive (false);
        }
		CheckAcceptAllBtn ();
    }

	/// <summary>
	/// A reward can be claimed when rwdState is 1, or when rwdState is 2 and its remaining time has
	/// fully elapsed since updTime. This is the same test Clicked_AllReward uses.
	/// </summary>
	public void CheckAcceptAllBtn()
	{
        bool enable = false;
        // Example: rmnTime 3600, updTime 1000 and now 4700 give 3600 - 3700 = -100, which is at
        // most 0, so the reward counts as claimable.
        foreach (KeyValuePair<string, CollectionData> item in CharacterSceneManager.characterList.list_Collection)
        {
            // 보상 받기 가능한지
            if (item.Value.rwdState == 1 || (item.Value.rwdState == 2 && item.Value.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - item.Value.updTime) <= 0)) 
            {
                enable = true;
                break;
            }
        }
		btn_AcceptAllEnable.gameObject.SetActive(enable);
		btn_AcceptAllDisable.gameObject.SetActive(!enable);
	}


	public void Clicked_Close()
	{
		if (closeCallBack != null)
        {
            closeCallBack();
        }
		Singleton<PopupManager>.instance.Close(gameObject);
	}

    public void Clicked_AllReward()
    {
        List<string> setIDs = new List<string>();
        foreach (KeyValuePair<string, CollectionData> item in CharacterSceneManager.characterList.list_Collection)
        {
            // 보상 받기 가능한지
            if (item.Value.rwdState == 1 || (item.Value.rwdState == 2 && item.Value.rmnTime - (int)(GOHelper.GetUnixTimeAtNow() - item.Value.updTime) <= 0))
            {
                setIDs.Add(item.Value.setId);
            }
        }
        // When nothing is claimable, no request is sent.
        if (setIDs.Count == 0)
            return;

        ToS_buddysetreward req = new ToS_buddysetreward();
        req.sets = setIDs;
		Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base _res) => {
            ToC_buddysetreward toc = (ToC_buddysetreward)_res;
            foreach (var tempSet in toc.sets)
            {
                // Sets in the response with no local entry are skipped. Each updated entry goes
                // back to state 2, with the server's remaining time and updTime set to now, which
                // restarts the countdown used by the claim test.
                if (CharacterSceneManager.characterList.list_Collection.ContainsKey(tempSet.setId))
                {
                    CollectionData updateData = CharacterSceneManager.characterList.list_Collection[tempSet.setId];
                    updateData.rwdState = 2;
                    updateData.rmnTime = tempSet.rmnTime;
                    updateData.updTime = GOHelper.GetUnixTimeAtNow();
                }
            }
            // The table is rebuilt so the visible cells show the new states. The button check then
            // uses the updated local data.
            tb_AllCollection.SetCellCount(MasterData.instance.getSetEffectData().Count);
            tb_AllCollection.SetFocusCellItemIndex(0);
            CheckAcceptAllBtn();
            PopupSystem _popSystem = Singleton<PopupManager>.instance.Open<PopupSystem>();
            _popSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, (obj) =>
            {
                return;
            });
			_popSystem.SetSystemText ("QUEST_EP_CLEAR_DESC");
            return;
        });
    }

	/// <summary>
	/// Cell fill callback. Indexes past the set-effect count are ignored. setInfo stays null when
	/// the player has no entry for that set. Each cell gets CheckAcceptAllBtn as its accept
	/// callback, so claiming one reward rechecks the accept-all button.
	/// </summary>
	public void UpdateCellForAllCollection(int index, GameObject obj)
	{
        if (index < MasterData.instance.getSetEffectData().Count)
        {
            AllCollectionItem item = obj.GetComponent<AllCollectionItem>();
            if (item != null)
            {
                item.Set_AcceptCallBack(CheckAcceptAllBtn);

                CollectionData setInfo = null;
				if (CharacterSceneManager.characterList.list_Collection.ContainsKey(MasterData.instance.getSetEffectData()[index].setid))
				{
					setInfo = CharacterSceneManager.characterList.list_Collection[MasterData.instance.getSetEffectData()[index].setid];
				}
                item.Set_AllCollectionInfo(index, setInfo);
            }
        }
	}
}
