/*
 * Holds static references to the episode scene's panels for other code to reach.
 * InitEpisodeManager looks the panels up by hierarchy path, so it must run once the scene exists.
 * It also creates the push board under the top popup panel, adds the blur, imports the episode
 * sounds and sets the lobby music to start when the loading popup closes. clearEpisodeManger drops
 * the references and destroys the push board. The badge helpers do nothing while uiBottom is null.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EpisodeManager
{
    public static PanelEpisode      episode;
    public static PanelShortCut     shortcut;
    public static PanelUIBottom     uiBottom;
    public static PanelUIRight      uiRight;
    public static PanelUILeft       uiLeft;
    public static PanelCut          cut;
    public static GameObject        Guard;
    public static PushBoard         pushBoard;

    private static System.Action pu;



    public static void InitEpisodeManager()
    {
        // PopupManager is initialised first because its panelUITop is used below as the push
        // board's parent.
        Singleton<PopupManager>.instance.initPopupManager();

        episode     = GameObject.Find("UI Root/UICam/Panel_Episode").GetComponent<PanelEpisode>();
        shortcut    = GameObject.Find("UI Root/UICam/Panel_ShortCut").GetComponent<PanelShortCut>();
        cut         = GameObject.Find("UI Root/UICam/Panel_Cut").GetComponent<PanelCut>();
        uiBottom    = GameObject.Find("UI Root/UICam/Panel_UIBottom").GetComponent<PanelUIBottom>();
        uiRight     = GameObject.Find("UI Root/UICam/Panel_UIRight").GetComponent<PanelUIRight>();
        uiLeft      = GameObject.Find("UI Root/UICam/Panel_UILeft").GetComponent<PanelUILeft>();
        Guard       = GameObject.Find("UI Root/UICam/Panel_Guard");

        GameObject board    = Resources.Load<GameObject>("Prefabs/Popup/PushBoard");
        GameObject pushBoardInstance    = Singleton<ResourceManager>.instance.Instantiate(board, Singleton<PopupManager>.instance.panelUITop.transform, false, false);
        GOHelper.setLayerRecursive(pushBoardInstance, LayerMask.NameToLayer("PopupLayer"));
        pushBoard = pushBoardInstance.GetComponent<PushBoard>();

        Singleton<PopupManager>.instance.addBlur(GameObject.Find("UI Root/UICam"));

        Singleton<SoundManager>.instance.importingEpisodeSound();

        Singleton<SceneManager>.instance.setLoadingPopupClose(
            () =>
            {
                // A reserved music name is played once and then cleared, so later loads fall back
                // to bgm_lobby.
                if (string.IsNullOrEmpty(GlobalDataManager.reservecdLobbyBGM) == true)
                {
                    Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true, true);
                }
                else
                {
                    Singleton<SoundManager>.instance.PlayBGM(GlobalDataManager.reservecdLobbyBGM, true, false);
                    GlobalDataManager.reservecdLobbyBGM = null;
                }
            }
        );

    }

    public static void clearEpisodeManger()
    {
        episode     = null;
        shortcut    = null;
        uiBottom    = null;
        uiLeft      = null;
        cut         = null;
        Guard       = null;

        if (pushBoard != null)
        {
            GameObject.Destroy(pushBoard.gameObject);
            pushBoard = null;
        }
    }

    public static void SetMailBoxBadge()
    {
        if(uiBottom == null)
        {
            return;
        }
        // Any unread gift count above zero shows the NEW badge; zero hides it through NONE.
        if(Singleton<UIManager> .instance.newGiftCount > 0)
        {
            uiBottom.obj_MailBoxNew.Set_Badge(GoodsBadgeType.NEW);
        }
        else
        {
            uiBottom.obj_MailBoxNew.Set_Badge(GoodsBadgeType.NONE);
        }
        
    }

    public static void SetCharacterBadge(bool newFlag)
    {
        if (uiBottom == null)
        {
            return;
        }
        if(newFlag)
        {
            uiBottom.obj_CharacterNew.Set_Badge(GoodsBadgeType.NEW);
        }
        else
        {
            uiBottom.obj_CharacterNew.Set_Badge(GoodsBadgeType.NONE);
        }
    }

}
