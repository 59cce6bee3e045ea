/*
 * Shows one character of a collection set, greyed unless its code is in the owned list passed in.
 * A click opens its detail popup with the owned record, or with null when it is not owned.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionChaData : MonoBehaviour
{
    public UISprite img_Cha;
    public BTLabel txt_Cha;

    private CharInfoData data;

    public void SetChaData(CharInfoData _data, List<string> _own)
    {
        data = _data;        
        gameObject.SetActive(true);

        GOHelper.SetCharacterIcon(img_Cha, data.tier, data.charcode);
        txt_Cha.text = data.getMainCharName();
        // The greyed colours are the default. The loop brightens both on the first matching code,
        // so an empty owned list leaves the character greyed.
        txt_Cha.color = new Color(0.0000f, 0.1451f, 0.3255f, 1.0000f);
        img_Cha.color = new Color(0.4000f, 0.4000f, 0.4000f, 1.0000f);
        foreach (string own in _own)
        {
            if (own == data.charcode)
            {
                txt_Cha.color = new Color(1.0000f, 1.0000f, 1.0000f, 1.0000f);
                img_Cha.color = new Color(1.0000f, 1.0000f, 1.0000f, 1.0000f);
                break;
            }
        }
    }

    public void Clicked_Cha()
    {
        PopupCharacterDetail popup_CharDetail = Singleton<PopupManager>.instance.Open<PopupCharacterDetail>();
        popup_CharDetail.Init(data, CharacterSceneManager.characterList.list_Buddy.ContainsKey(data.charcode) ?
            CharacterSceneManager.characterList.list_Buddy[data.charcode] : null, 0);
    }
}
