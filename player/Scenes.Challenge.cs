// The Challenge scene: what ChallengeUI finds in it; and the event popups' prefabs (roulette, mystery box, stage-clear events):
// cached Resources.Load templates with their buttons wired, array lengths the code reads, and key labels marked.
using UnityEngine;

public static partial class Scenes
{
    static void Challenge()
    {
        EventPrefabs();
        if (Object.FindObjectOfType<PopupManager>() == null) Obj("PopupManager", "PopupManager");
        const string cam = "UI Root/UICam";
        Obj(cam, "Camera");
        string root = cam + "/ChallengeUI";
        var ui = GetOrAdd<ChallengeUI>(Obj(root));
        ui.remainTimeLabel = GetOrAdd<BTLabel>(Obj(root + "/remainTimeLabel"));
        // One stage layout per stage count, each holding its stages named by index.
        ui.stageRoot = Obj(root + "/stageRoot").transform;
        for (int n = 1; n <= 6; n++)
            for (int i = 0; i < n; i++)
            {
                string s = root + "/stageRoot/" + n + "/" + i;
                GetOrAdd<BTButton>(Obj(s));
                Obj(s + "/active/Tooltip/Tooltip_body", "UISprite");
                Obj(s + "/inactive");
            }
        ui.scrollParent = GetOrAdd<UIGrid>(Obj(root + "/scrollParent")).transform;
        ui.dragCam = GetOrAdd<UIDraggableCamera>(Obj(root + "/dragCam"));
        ui.rewardPopup = Obj(root + "/rewardPopup");
        Wire(Obj(root + "/rewardPopup/btn_Close"), ui, "onRewardClose");
        Wire(Obj(root + "/btn_Reward"), ui, "onRewardBtn");
        Wire(Obj(root + "/btn_Close"), ui, "onCloseBtn");
        Obj(root + "/OBJ_MyRank/MyRank/User_list00");
        Obj(root + "/OBJ_MyRank/Bg/NoRanker");
        Activate();
        ui.rewardPopup.SetActive(false);
    }

    // The event popups' templates, set up once per device start (the lobby and the Challenge scene call it).
    public static void EventPrefabs()
    {
        var spin = Tmpl<PopupSpinEvent>("PopupSpinEvent");
        if (spin.results == null || spin.results.Length == 0)
        {
            // One result slot per roulette entry (8 in the server's data).
            spin.results = new Transform[8];
            for (int i = 0; i < 8; i++) spin.results[i] = UnityHost.Blank("result" + i, EvField<GameObject>(spin, "spinRoulettePanel").transform).transform;
        }
        Wire(EvField<GameObject>(spin, "btnGo"), spin, "onGoBtn");
        Wire(EvField<UIButton>(spin, "maxButton").gameObject, spin, "onProcBtn");
        Wire(spin, "btn_Close", spin, "onCloseBtn");

        var gift = Tmpl<PopupGiftBox>("PopupGiftBox");
        EvAtlas(EvField<UISprite>(gift, "rewardIcon"));
        Wire(gift, "btn_Okay", gift, "onOkayBtn");
        Wire(gift, "btn_GiftBox", gift, "onGiftBoxBtn");

        var inc = Tmpl<PopupBtBoxIncomplete>("PopupBtBoxIncomplete");
        Keys(inc, "title", "titleShadow");
        Wire(inc, "btn_Okay", inc, "onOnKay");
        Boxes(inc);

        var box = Tmpl<PopupReward>("PopupReward");
        Keys(box, "rewardName", "itemName");
        // setReward shows one result group; each holds its own parts.
        Under(EvField<GameObject>(box, "rewardResource"), EvField<UISprite>(box, "rewardIcon"), box.rewardName, EvField<BTLabel>(box, "rewardCount"));
        Under(EvField<GameObject>(box, "rewardItemType"), EvField<UISprite>(box, "itemIcon"), box.itemName, EvField<BTLabel>(box, "itemCount"));
        Under(EvField<GameObject>(box, "rewardCharacter"), EvField<UISprite>(box, "characterSprite"), EvField<BTLabel>(box, "charName"),
            EvField<BTLabel>(box, "charCount"), EvField<BTLabel>(box, "starCount"));
        EvAtlas(box.rewardIcon, box.itemIcon, box.characterSprite);
        Wire(box, "btn_Okay", box, "onOkay");
        Boxes(box);

        var done = Tmpl<PopupBtBoxComplete>("PopupBtBoxComplete");
        Wire(done, "btn_Okay", done, "onOnKay");

        var list = Tmpl<PopupEventStageClearList>("PopupEventStageClearList");
        var table = EvField<UITableView>(list, "obj_TableView");
        table.onUpdateCell = "OnUpdateTable";
        if (table.cellPrefab == null) table.cellPrefab = UnityHost.Blank("cellPrefab", table.transform);
        var row = GetOrAdd<StageClearEventItem>(table.cellPrefab);
        Wire(EvField<GameObject>(row, "obj_Go"), row, "Clicked_Go");
        EvAtlas(EvField<UISprite>(row, "img_RewardIcon"));
        Under(EvField<GameObject>(row, "obj_StageClear"), EvField<BTLabel>(row, "txt_StageClearNum"), EvField<BTLabel>(row, "txt_StageClearNumShadow"));
        Under(EvField<GameObject>(row, "obj_StageOn"), EvField<BTLabel>(row, "txt_stageOnNum"), EvField<BTLabel>(row, "txt_stageOnNumShadow"));
        Wire(list, "btn_Close", list, "Clicked_Close");

        GameStartPrefab();
        // The start popup the event list and the Challenge scene open: its labels apart, the booster icons' atlas, the challenge start button.
        var gs = Resources.Load<GameObject>("Prefabs/Popup/PopupGameStart").GetComponent<PopupGameStart>();
        foreach (var slot in gs.obj_Inventory.GetComponentsInChildren<ItemSetting>(true)) EvAtlas(EvField<UISprite>(slot, "img_Icon"));
        EvAtlas(EvField<UISprite>(gs, "img_EventStageClearRewardIcon"));
        Keys(gs, "txt_StageNum", "txt_StageNumShadow", "boostDesc", "txt_CHASkillValue", "txt_MissionComment", "txt_skillText");
        Wire(EvField<GameObject>(gs, "startBtnChallenge"), gs, "Clicked_Start_Challenge");
    }

    // The object a prefab holds in the field (made now when the blank fill has not run yet).
    static T EvField<T>(Component owner, string field) where T : Object
    {
        var f = owner.GetType().GetField(field);
        if (f.GetValue(owner) is T v && v != null) return v;
        var go = Child(owner, field);
        v = typeof(T) == typeof(GameObject) ? go as T : (go.GetComponent(typeof(T)) ?? go.AddComponent(typeof(T))) as T;
        f.SetValue(owner, v);
        return v;
    }

    // Icons hold an atlas in the prefab (GOHelper.SetIcon reads its name).
    static void EvAtlas(params UISprite[] icons)
    {
        foreach (var i in icons) if (i.atlas == null) i.atlas = Resources.Load<UIAtlas>("Atlas/uicommon");
    }

    // The box models under the pivot, Today_box01..05, each with its animator.
    static void Boxes(Component popup)
    {
        var t = popup.transform.Find("Today_popup_box_pivot/Today_popup_box/Today_box");
        for (int i = 1; i <= 5; i++) t.Find("Today_box0" + i);
    }
}
