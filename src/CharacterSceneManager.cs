/*
 * Keeps the character list panel in a static field so scene items can reach it.
 * InitCharacterManager finds the panel by scene path and must run before they use it;
 * ClearCharacterManager drops it.
 */
using UnityEngine;

public class CharacterSceneManager : MonoBehaviour
{
    public static PanelCharacterList characterList;

    public static void InitCharacterManager()
    {
        Singleton<PopupManager>.instance.initPopupManager();
        characterList = GameObject.Find("UI Root/UICam/Panel_CharacterList").GetComponent<PanelCharacterList>();

        Singleton<PopupManager>.instance.addBlur(GameObject.Find("UI Root/UICam"));
    }


    public static void ClearCharacterManager()
    {
        characterList = null;
    }



}
