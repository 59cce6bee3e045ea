// The Episode scene (the lobby): what EpisodeManager, PanelEpisode and the panels find in it.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static T EpC<T>(string path) where T : Component { var go = Obj(path); return go.GetComponent<T>() ?? go.AddComponent<T>(); }

    // A UIButton on the object at path whose onClick calls target.method, as the prefab wires it.
    static GameObject EpBtn(string path, MonoBehaviour target, string method)
    {
        var b = EpC<UIButton>(path);
        b.onClick.Add(new EventDelegate(target, method));
        return b.gameObject;
    }

    static void Episode()
    {
        // Started straight from the editor the scene holds its own PopupManager; after Title the kept one is used.
        if (Object.FindObjectOfType<PopupManager>() == null) Obj("PopupManager", "PopupManager");
        const string cam = "UI Root/UICam";
        Obj(cam, "Camera");

        // The episode map: a pool of 17 stage icons and 17 friend-profile nodes.
        string map = cam + "/Panel_Episode";
        var ep = EpC<PanelEpisode>(map);
        ep.obj_Stage = Obj(map + "/obj_Stage");
        ep.obj_FriendProfile = Obj(map + "/obj_FriendProfile");
        for (int i = 0; i < 17; i++)
        {
            string s = map + "/obj_Stage/Stage" + i;
            var icon = EpC<StageIcon>(s);
            icon.list_Star = new List<UISprite>();
            icon.list_StarAnimation = new List<GameObject>();
            for (int k = 0; k < 3; k++)
            {
                icon.list_Star.Add(EpC<UISprite>(s + "/Star" + k));
                icon.list_StarAnimation.Add(Obj(s + "/StarAni" + k));
            }
            EpBtn(s, icon, "Clicked_StageIcon");
            EpC<FriendProfile>(map + "/obj_FriendProfile/Profile" + i);
        }
        ep.obj_MyCha = EpC<MyCha>(map + "/obj_MyCha");
        EpBtn(map + "/obj_MyCha", ep.obj_MyCha, "Clicked_Cha");
        ep.obj_EpisodeLock = EpC<EpisodeLock>(map + "/obj_EpisodeLock");
        EpBtn(map + "/obj_EpisodeLock", ep.obj_EpisodeLock, "Clicked_EpisodeLock");

        // The world-map shortcut: its button and the table of episode cards.
        string sc = cam + "/Panel_ShortCut";
        var shortcut = EpC<PanelShortCut>(sc);
        shortcut.bc_ShortCutBtn = EpC<BoxCollider>(sc + "/btn_ShortCut");
        EpBtn(sc + "/btn_ShortCut", shortcut, "Clicked_ShortCut");
        shortcut.obj_Tp = EpC<TweenPosition>(sc + "/obj_Tp");
        shortcut.obj_Tp.onFinished.Add(new EventDelegate(shortcut, "FinishedCallBack"));
        shortcut.tb_ShortCut = EpC<UITableView>(sc + "/obj_Tp/tb_ShortCut");
        var card = EpC<ShortCutItem>(sc + "/obj_Tp/tb_ShortCut/cellPrefab");
        EpBtn(sc + "/obj_Tp/tb_ShortCut/cellPrefab", card, "Clicked_ShortCutItem");
        shortcut.tb_ShortCut.cellPrefab = card.gameObject;

        Obj(cam + "/Panel_Cut", "PanelCut").SetActive(false);

        string bottom = cam + "/Panel_UIBottom";
        var ub = EpC<PanelUIBottom>(bottom);
        EpBtn(bottom + "/OBJ_BTNs/BTN_Character", ub, "Clicked_Character");
        EpBtn(bottom + "/OBJ_BTNs/BTN_Friends", ub, "Clicked_Friends");
        EpBtn(bottom + "/OBJ_BTNs/BTN_Gacha", ub, "Clicked_Gacha");
        EpBtn(bottom + "/OBJ_BTNs/BTN_GiftBox", ub, "Clicked_GiftBox");
        EpBtn(bottom + "/OBJ_BTNs/BTN_Facebook", ub, "Clicked_FacebookLogin");

        string right = cam + "/Panel_UIRight";
        var ur = EpC<PanelUIRight>(right);
        ur.obj_Btns = Obj(right + "/obj_Btns");
        ur.btBtn = EpBtn(right + "/obj_Btns/TodayBTBtn", ur, "onBtBoxClick").transform;
        ur.challengeBtn = EpBtn(right + "/obj_Btns/ChallengeBtn", ur, "onChallengeBtn").transform;
        ur.rouletteBtn = EpBtn(right + "/obj_Btns/SpinEventBtn", ur, "onRouletteBtn");
        ur.stageClearBtn = EpBtn(right + "/obj_Btns/StageClearEventtBtn", ur, "onStageClearEventBtn");
        EpBtn(right + "/btn_Setting", ur, "onSettingClick");

        string left = cam + "/Panel_UILeft";
        var ul = EpC<PanelUILeft>(left);
        ul.questBtn = EpBtn(left + "/questBtn", ul, "onQuestBtnClick");
        ul.packageFirst = EpBtn(left + "/packageFirst", ul, "onFirstPackageClick");
        ul.packageCharacter = EpBtn(left + "/packageCharacter", ul, "onCharacterPackageClick");
        ul.parent = Obj(left + "/parent").transform;
        Obj(left + "/parent/0"); Obj(left + "/parent/1");

        Obj(cam + "/Panel_Guard");
        Activate();
    }
}
