// The Episode scene (the lobby): what EpisodeManager, PanelEpisode and the panels find in it.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    // Labels the prefab marks as showing string-table keys (BTLabel.usingStrTable), by field name.
    static readonly HashSet<string> keyLabels = new HashSet<string> { "txt_EpisodeNum", "txt_EpisodeNumShadow", "txt_Tap", "txt_Desc", "txt_DisableTitle", "txt_CurrentTitle", "txt_EnableTitle" };
    /// <summary>
    /// Goes through the component's public fields. For each field whose name is in keyLabels, it
    /// sets usingStrTable on that label. Names the component lacks are simply never met.
    /// </summary>
    static void StrTable(Component c)
    {
        foreach (var f in c.GetType().GetFields())
            if (keyLabels.Contains(f.Name)) EvField<BTLabel>(c, f.Name).usingStrTable = true;
    }

    /// <summary>
    /// Holds each prefab asset that has already been set up. It is static, so it lasts as long as
    /// the process and is shared by every scene build.
    /// </summary>
    static readonly HashSet<Object> setUp = new HashSet<Object>();

    // The cached Resources.Load template of a lobby prefab, set up once (per device start) as the prefab holds it.
    static T Template<T>(string path, System.Action<T> setup) where T : Component
    {
        var go = Resources.Load<GameObject>(path);
        var c = go.GetComponent<T>();
        // HashSet.Add returns false for an object already present, so setup and StrTable run only
        // on the first request for a given prefab. Later calls just return the component. StrTable
        // runs after setup, so fields that setup fills are seen.
        if (setUp.Add(go)) { setup(c); StrTable(c); }
        return c;
    }

    static void LobbyPrefabs()
    {
        Template<PopupQuestList>("Prefabs/Popup/PopupQuestList", q =>
        {
            // The bar's foreground is a UISprite added to the bar's own object.
            EvField<UIProgressBar>(q, "progressBar").foregroundWidget = q.progressBar.gameObject.AddComponent<UISprite>();
            Wire(q, "btn_Close", q, "Clicked_Close");
            // These lines add listeners directly rather than through Wire. The Template guard is
            // what keeps them from being added twice.
            EvField<UIButton>(q, "leftBtn").onClick.Add(new EventDelegate(q, "Clicked_Left"));
            EvField<UIButton>(q, "rightBtn").onClick.Add(new EventDelegate(q, "Clicked_Right"));
            EvField<UIButton>(q, "allQuestDoneBtn").onClick.Add(new EventDelegate(q, "onAllQuestRewardBtn"));
        });
        // The claim button sits three levels under the row (PopupQuestList.onReceiveBtn goes three parents up).
        Template<QuestItem>("Prefabs/Item/OBJ_QuestItem", qi =>
        {
            // Builds the chain row/inComplete/btn/receiveBtn, with the BTButton on the deepest
            // object.
            qi.inComplete = UnityHost.Blank("inComplete", qi.transform);
            qi.receiveBtn = UnityHost.Blank("receiveBtn", UnityHost.Blank("btn", qi.inComplete.transform).transform).AddComponent<BTButton>();
        });
        Template<PopupNotice>("Prefabs/Popup/PopupNotice", n =>
        {
            Wire(n, "btn_Close", n, "Clicked_Close");
            Wire(n, "btn_Today", n, "Clicked_Today");
            EvField<BTButton>(n, "btn_Back").onClick.Add(new EventDelegate(n, "Clicked_Back"));
            // The notice cell is made under the table view, wired to its own Clicked_Detail and
            // set as the table's cell prefab.
            var cell = UnityHost.Blank("cellPrefab", EvField<UITableView>(n, "obj_TableView").transform).AddComponent<NoticeItem>();
            Wire(cell.gameObject, cell, "Clicked_Detail");
            n.obj_TableView.cellPrefab = cell.gameObject;
            Under(EvField<GameObject>(n, "obj_NoticeList"), n.obj_TableView, EvField<GameObject>(n, "obj_TableViewShadow").transform);
            Under(EvField<GameObject>(n, "obj_NoticeDetail"), EvField<UI2DSprite>(n, "img_Detail"), EvField<BTLabel>(n, "txt_Timer"));
        });
        Template<PopupReview>("Prefabs/Popup/PopupReview", r =>
        {
            Wire(r, "btn_NotNow", r, "Clicked_NotNow");
            Wire(r, "btn_Ok", r, "Clicked_Ok");
        });
        Template<PopupUnlockEpisode>("Prefabs/Popup/PopupUnlockEpisode", u =>
        {
            Wire(u, "btn_Star", u, "Clicked_OpenTypeStar");
            Wire(u, "btn_Ruby", u, "Clicked_OpenTypeRuby");
            Wire(u, "btn_Close", u, "Clicked_Close");
        });
        Template<PushBoard>("Prefabs/Popup/PushBoard", b =>
        {
            Wire(b, "btn_Push", b, "onClick");
            Wire(b, "btn_Close", b, "Clicked_Close");
        });
        PrologueTemplate();
    }

    // The prologue's pages: Type0..Type11 (one per Type1Step), each with a page "0".."2" per text TUTORIAL_TYPE1_{step}_{page}
    // holding TextBG/text; Type10 (the gift) also holds the characters. A tap anywhere (bgBtn) turns the page; okayBtn takes the gift.
    // The Ingame builder uses the same prefab for the in-game steps.
    public static PrologueUI PrologueTemplate() => Template<PrologueUI>("Prefabs/Popup/PrologueUI", p =>
    {
        // Twelve types with three pages each make 36 pages. They are built only on the first call
        // through Template, so the Ingame builder's later call gets the same objects without
        // duplicates.
        for (int i = 0; i < 12; i++)
        {
            var type = UnityHost.Blank("Type" + i, p.transform).transform;
            for (int k = 0; k < 3; k++)
            {
                var page = UnityHost.Blank(k.ToString(), type).transform;
                UnityHost.Blank("text", UnityHost.Blank("TextBG", page).AddComponent<UISprite>().transform).AddComponent<BTLabel>();
            }
            if (i == 10) UnityHost.Blank("Characters", type);
        }
        EvField<UIButton>(p, "bgBtn").onClick.Add(new EventDelegate(p, "onClick"));
        EvField<UIButton>(p, "okayBtn").onClick.Add(new EventDelegate(p, "onCharSelOkay"));
        // nextIndicator is a new child that carries a TweenAlpha.
        p.nextIndicator = UnityHost.Blank("nextIndicator", p.transform).transform;
        p.nextIndicator.gameObject.AddComponent<TweenAlpha>();
    });

    // A stage's friend-profile node: the avatars it stacks and fans out, as many as one node shows.
    static FriendProfile Profiles(string path)
    {
        // The node at path gets five ProfileItem children named Profile0 to Profile4. For the
        // stage node ".../obj_FriendProfile/Profile3" they are ".../Profile3/Profile0" and so on.
        // The array is replaced on each call.
        var fp = GetOrAdd<FriendProfile>(Obj(path));
        fp.list_Profile = new ProfileItem[5];
        for (int k = 0; k < fp.list_Profile.Length; k++) fp.list_Profile[k] = GetOrAdd<ProfileItem>(Obj(path + "/Profile" + k));
        return fp;
    }

    // The panel's badges, each with its own label and sprites.
    static void Badges(Component panel, string path, params string[] fields)
    {
        // Each field name is also the child's name. For example, "obj_QuestNew" under Panel_UILeft
        // gets a BadgeEvent, which is stored in the panel's obj_QuestNew field.
        foreach (string f in fields) Set(panel, f, GetOrAdd<BadgeEvent>(Obj(path + "/" + f)));
    }

    static void Episode()
    {
        // The lobby templates are set up before the scene objects, and only on the first call,
        // through Template.
        LobbyPrefabs();
        // Started straight from the editor the scene holds its own PopupManager; after Title the kept one is used.
        if (Object.FindObjectOfType<PopupManager>() == null) Obj("PopupManager", "PopupManager");
        const string cam = "UI Root/UICam";
        Obj(cam, "Camera");

        // The episode map: a pool of 17 stage icons and 17 friend-profile nodes.
        string map = cam + "/Panel_Episode";
        var ep = GetOrAdd<PanelEpisode>(Obj(map));
        ep.obj_Stage = Obj(map + "/obj_Stage");
        ep.obj_FriendProfile = Obj(map + "/obj_FriendProfile");
        // Stage0 to Stage16 each get three Star sprites and three StarAni objects, with
        // list_Star[k] and list_StarAnimation[k] lined up. Each icon also gets a tap handler and a
        // matching Profile{i} node under obj_FriendProfile.
        for (int i = 0; i < 17; i++)
        {
            string s = map + "/obj_Stage/Stage" + i;
            var icon = GetOrAdd<StageIcon>(Obj(s));
            icon.list_Star = new List<UISprite>();
            icon.list_StarAnimation = new List<GameObject>();
            for (int k = 0; k < 3; k++)
            {
                icon.list_Star.Add(GetOrAdd<UISprite>(Obj(s + "/Star" + k)));
                icon.list_StarAnimation.Add(Obj(s + "/StarAni" + k));
            }
            Wire(Obj(s), icon, "Clicked_StageIcon");
            Profiles(map + "/obj_FriendProfile/Profile" + i);
        }
        ep.obj_MyProfile = GetOrAdd<MyProfile>(Obj(map + "/obj_MyProfile"));
        // The player's own profile gets a friend-profile node of the same shape.
        ep.obj_MyProfile.obj_FriendProfile = Profiles(map + "/obj_MyProfile/obj_FriendProfile");
        ep.obj_MyCha = GetOrAdd<MyCha>(Obj(map + "/obj_MyCha"));
        Wire(Obj(map + "/obj_MyCha"), ep.obj_MyCha, "Clicked_Cha");
        ep.obj_EpisodeLock = GetOrAdd<EpisodeLock>(Obj(map + "/obj_EpisodeLock"));
        Wire(Obj(map + "/obj_EpisodeLock"), ep.obj_EpisodeLock, "Clicked_EpisodeLock");

        // The world-map shortcut: its button and the table of episode cards.
        string sc = cam + "/Panel_ShortCut";
        var shortcut = GetOrAdd<PanelShortCut>(Obj(sc));
        shortcut.bc_ShortCutBtn = GetOrAdd<BoxCollider>(Obj(sc + "/btn_ShortCut"));
        Wire(Obj(sc + "/btn_ShortCut"), shortcut, "Clicked_ShortCut");
        shortcut.obj_Tp = GetOrAdd<TweenPosition>(Obj(sc + "/obj_Tp"));
        shortcut.obj_Tp.onFinished.Add(new EventDelegate(shortcut, "FinishedCallBack"));
        // Both tweens are disabled so they don't play on their own, and the alpha object also
        // starts hidden. The position tween's end calls FinishedCallBack.
        shortcut.obj_Tp.enabled = false;
        shortcut.obj_Ta = GetOrAdd<TweenAlpha>(Obj(sc + "/obj_Ta"));
        shortcut.obj_Ta.enabled = false;
        shortcut.obj_Ta.gameObject.SetActive(false);
        shortcut.tb_ShortCut = GetOrAdd<UITableView>(Obj(sc + "/obj_Tp/tb_ShortCut"));
        string cell = sc + "/obj_Tp/tb_ShortCut/cellPrefab";
        var card = GetOrAdd<ShortCutItem>(Obj(cell));
        // Each state of the card (locked, current, open) holds its own thumbnail, title, stars and stages.
        foreach (string st in new[] { "Disable", "Current", "Enable" })
            foreach (var f in typeof(ShortCutItem).GetFields())
                if (f.Name.Contains(st)) f.SetValue(card, f.Name == "obj_" + st ? Obj(cell + "/" + f.Name) : Add(Obj(cell + "/obj_" + st + "/" + f.Name), f.FieldType.Name));
        card.obj_FriendProfile = Profiles(cell + "/obj_FriendProfile");
        // StrTable runs after the fields are set, since it reads them. txt_DisableTitle,
        // txt_CurrentTitle and txt_EnableTitle are in keyLabels.
        StrTable(card);
        Wire(card.gameObject, card, "Clicked_ShortCutItem");
        shortcut.tb_ShortCut.cellPrefab = card.gameObject;

        Obj(cam + "/Panel_Cut", "PanelCut");

        string bottom = cam + "/Panel_UIBottom";
        var ub = GetOrAdd<PanelUIBottom>(Obj(bottom));
        Wire(Obj(bottom + "/OBJ_BTNs/BTN_Character"), ub, "Clicked_Character");
        Wire(Obj(bottom + "/OBJ_BTNs/BTN_Friends"), ub, "Clicked_Friends");
        Wire(Obj(bottom + "/OBJ_BTNs/BTN_Gacha"), ub, "Clicked_Gacha");
        Wire(Obj(bottom + "/OBJ_BTNs/BTN_GiftBox"), ub, "Clicked_GiftBox");
        Wire(Obj(bottom + "/OBJ_BTNs/BTN_Facebook"), ub, "Clicked_FacebookLogin");
        // The four new-item badges are direct children of Panel_UIBottom.
        Badges(ub, bottom, "obj_CharacterNew", "obj_FriendsNew", "obj_GachaNew", "obj_MailBoxNew");

        string right = cam + "/Panel_UIRight";
        var ur = GetOrAdd<PanelUIRight>(Obj(right));
        ur.obj_Btns = Obj(right + "/obj_Btns");
        // Wire returns the object it wired. btBtn and challengeBtn keep its transform, while
        // rouletteBtn and stageClearBtn keep the object itself.
        ur.btBtn = Wire(Obj(right + "/obj_Btns/TodayBTBtn"), ur, "onBtBoxClick").transform;
        ur.challengeBtn = Wire(Obj(right + "/obj_Btns/ChallengeBtn"), ur, "onChallengeBtn").transform;
        ur.rouletteBtn = Wire(Obj(right + "/obj_Btns/SpinEventBtn"), ur, "onRouletteBtn");
        ur.stageClearBtn = Wire(Obj(right + "/obj_Btns/StageClearEventtBtn"), ur, "onStageClearEventBtn");
        Wire(Obj(right + "/btn_Setting"), ur, "onSettingClick");
        Badges(ur, right, "obj_TodayBTNew");

        string left = cam + "/Panel_UILeft";
        var ul = GetOrAdd<PanelUILeft>(Obj(left));
        ul.questBtn = Wire(Obj(left + "/questBtn"), ul, "onQuestBtnClick");
        ul.packageFirst = Wire(Obj(left + "/packageFirst"), ul, "onFirstPackageClick");
        ul.packageCharacter = Wire(Obj(left + "/packageCharacter"), ul, "onCharacterPackageClick");
        ul.parent = Obj(left + "/parent").transform;
        Badges(ul, left, "obj_QuestNew");
        // The left panel's parent object gets two children named "0" and "1".
        Obj(left + "/parent/0"); Obj(left + "/parent/1");

        Obj(cam + "/Panel_Guard");
        // Activate runs only after every object above exists.
        Activate();
    }
}
