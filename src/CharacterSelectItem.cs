/*
 * Shows one character's select card and lets the player make it the active character. Set_Info
 * looks the character up by index in the shared list and shows the owned or not-owned layout. It
 * disables the use button when the character is already in use. Clicked_Use asks for confirmation
 * and RequestBuddyUse sends the request. The reply stores the new code in PlayerPrefs and user
 * data, and then Cor_SuccessUse hides the card, shows a success popup and refreshes the list
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelectItem : MonoBehaviour
{
    public GameObject obj_SelectOwn;
    public GameObject obj_SelectNoOwn;

    // Own
    public BTLabel txt_OwnTier;
    public BTLabel txt_OwnName;
    public UISprite img_OwnCha;
    public UISprite img_OwnFrame;
    public GameObject btn_OwnUse;
    public GameObject btn_OwnUseDisable;

    // NoOwn
    public BTLabel txt_NoOwnTier;
    public BTLabel txt_NoOwnName;
    public UISprite img_NoOwnCha;

    public int index;

    /// <summary>
    /// Blocks a second confirmation popup while one is open; either popup button clears it.
    /// </summary>
    private bool b_Send = false;

    public void Set_Info(int _index)
    {
        index = _index;

        CharInfoData charInfo = CharacterSceneManager.characterList.list_TargetBuddy[index];
        CharacterData ownData = CharacterSceneManager.characterList.list_Buddy.ContainsKey(charInfo.charcode) ?
            CharacterSceneManager.characterList.list_Buddy[charInfo.charcode] : null;

        // Both layouts are hidden first, and then only the one that applies is shown.
        gameObject.SetActive(true);
        obj_SelectOwn.SetActive(false);
        obj_SelectNoOwn.SetActive(false);

        

        if (ownData != null)
        {
            obj_SelectOwn.SetActive(true);

            txt_OwnName.text = MasterData.instance.getString(charInfo.getMainCharName());
            txt_OwnTier.text = charInfo.tier.ToString();
            GOHelper.SetCharacterIcon(img_OwnCha, charInfo.tier, charInfo.charcode);
            img_OwnCha.color = new Color(1.0000f, 1.0000f, 1.0000f, 1.0000f);

            // There is no default case, so a tier outside 1 to 5 keeps whatever frame colour the
            // card already had.
            switch (charInfo.tier)
            {
                case 1: img_OwnFrame.color = new Color(0.0000f, 0.8941f, 1.0000f, 1.0000f); break;
                case 2: img_OwnFrame.color = new Color(0.3333f, 0.8863f, 0.0000f, 1.0000f); break;
                case 3: img_OwnFrame.color = new Color(1.0000f, 0.4706f, 0.0000f, 1.0000f); break;
                case 4: img_OwnFrame.color = new Color(0.5647f, 0.0000f, 1.0000f, 1.0000f); break;
                case 5: img_OwnFrame.color = new Color(1.0000f, 0.8000f, 0.0000f, 1.0000f); break;
            }

            if (ownData.charCode.Equals(GlobalDataManager.UserData.userCharCode))
            {
                btn_OwnUse.SetActive(false);
                btn_OwnUseDisable.SetActive(true);
            }
            else
            {
                btn_OwnUse.SetActive(true);
                btn_OwnUseDisable.SetActive(false);
            }
                
        }
        else
        {
            obj_SelectNoOwn.SetActive(true);

            txt_NoOwnName.text = MasterData.instance.getString(charInfo.getMainCharName());
            txt_NoOwnTier.text = charInfo.tier.ToString();
            GOHelper.SetCharacterIcon(img_NoOwnCha, charInfo.tier, charInfo.charcode);
            img_NoOwnCha.color = new Color(0.4000f, 0.4000f, 0.4000f, 1.0000f);
        }
    }

    public void Clicked_Detail()
    {
        CharInfoData charInfo = CharacterSceneManager.characterList.list_TargetBuddy[index];
        // An unowned character passes null owned data to the detail popup.
        CharacterData charData = CharacterSceneManager.characterList.list_Buddy.ContainsKey(charInfo.charcode) ? CharacterSceneManager.characterList.list_Buddy[charInfo.charcode] : null;

        PopupCharacterDetail popup_CharDetail = Singleton<PopupManager>.instance.Open<PopupCharacterDetail>();
        popup_CharDetail.Init(charInfo, charData, 0);
    }

    public void Clicked_Use()
    {
        if (b_Send == true)
            return;
        else
            b_Send = true;

        PopupSystem popup_SystemOkClose = Singleton<PopupManager>.instance.Open<PopupSystem>();
        // Closing and confirming both release the flag, and only confirming sends the request.
        popup_SystemOkClose.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0f, () =>
        {
            b_Send = false;
        }, (obj) =>
        {
            b_Send = false;
            RequestBuddyUse(index);
        });
        popup_SystemOkClose.SetSystemText("BUDDY_INUSE_ING");
    }

    public void RequestBuddyUse(int index)
    {
        ToS_buddyinuse req_BuddyInUse = new ToS_buddyinuse();
        CharInfoData charInfo = CharacterSceneManager.characterList.list_TargetBuddy[index];
        req_BuddyInUse.charCode = charInfo.charcode;

        Singleton<NetworkManager>.instance.sendPacket(req_BuddyInUse, (ToC_Base res) =>
        {
            // Clears the NEW flag of the character now in use, if it is in the owned list.
            ToC_buddyinuse inuseRes = res as ToC_buddyinuse;

            if (CharacterSceneManager.characterList.list_Buddy.ContainsKey(inuseRes.myBuddy.charCode))
                CharacterSceneManager.characterList.list_Buddy[inuseRes.myBuddy.charCode].newFlag = 0;

            PlayerPrefs.SetString("UserCharCode", inuseRes.myBuddy.charCode);
            GlobalDataManager.UserData.userCharCode = inuseRes.myBuddy.charCode;

            StartCoroutine(Cor_SuccessUse());
        });
    }

    private IEnumerator Cor_SuccessUse()
    {
        obj_SelectNoOwn.SetActive(false);
        obj_SelectOwn.SetActive(false);

        // Waits for the end of the frame, turns on the input guard, and shows the success popup
        // 0.2 seconds later. The guard stays on until that popup's OK handler turns it off.
        yield return new WaitForEndOfFrame();

        Singleton<PopupManager>.instance.enableGuard(true);
        yield return new WaitForSeconds(0.2f);

        PopupSystem popup_Success = Singleton<PopupManager>.instance.Open<PopupSystem>();
        popup_Success.Init(SYSTEMPOPUP_TYPE.EQUIP_CHARACTER, false, 0f, null, (obj) =>
        {
            Singleton<PopupManager>.instance.enableGuard(false);
        });
        popup_Success.SetSystemText("BUDDY_INUSE_DONE");

        // The list panel is refreshed after the success popup has opened.
        CharacterSceneManager.characterList.Callback_UseCharacter();
        CharacterSceneManager.characterList.Set_MyCha();
    }


}
