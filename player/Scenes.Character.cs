// The Character scene: what CharacterSceneManager and PanelCharacterList find in it, with the buttons, tables and
// cell prefabs the panel's inspector wires, and the same for the popups this scene opens (detail, all sets, dialogs).
using UnityEngine;

public static partial class Scenes
{
    const string CharPanel = "UI Root/UICam/Panel_CharacterList";

    static T ChComp<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

    static void Character()
    {
        Obj("UI Root/UICam", "Camera");
        var panel = ChComp<PanelCharacterList>(Obj(CharPanel));
        string[] taps = { "btn_Back:Clicked_Back", "btn_TabMyBuddy:Clicked_TabMyBuddy", "btn_TabBuddyList:Clicked_TabBuddyList",
            "btn_ToggleTotal:Clicked_ToggleTotal", "btn_ToggleOwn:Clicked_ToggleOwn", "btn_Gacha:Clicked_Gacha", "btn_Tutorial:Clicked_Tutorial",
            "obj_OnceLook/btn_AllCollection:Clicked_AllCollection", "btn_Cha:Clicked_Cha", "bg_Unselect:Clicked_UnselectedCharacter",
            "obj_MyChaInfo/obj_LevelLook:Clicked_LookLv", "obj_SortList/btn_Sort:Clicked_SortStart" };
        foreach (string t in taps)
            Wire(Obj(CharPanel + "/" + t.Split(':')[0]), panel, t.Split(':')[1]);
        panel.obj_MyChaInfo = Obj(CharPanel + "/obj_MyChaInfo");
        panel.obj_LevelLook = Obj(CharPanel + "/obj_MyChaInfo/obj_LevelLook");
        panel.obj_OnceLook = Obj(CharPanel + "/obj_OnceLook");
        panel.obj_SortList = Obj(CharPanel + "/obj_SortList");
        panel.tp_SortList = ChComp<TweenPosition>(Obj(CharPanel + "/obj_SortList/tp_SortList"));
        panel.tp_SortList.enabled = false;
        panel.tp_SortList.duration = 0.3f;
        panel.tp_SortList.onFinished.Add(new EventDelegate(panel, "OnFinishedSortList"));
        string[] sorts = { "Latest", "Grade", "Level" };
        panel.list_SortTypeTxt = new BTLabel[3];
        panel.list_SortTypeBtn = new BoxCollider[3];
        for (int i = 0; i < 3; i++)
        {
            var b = Obj(CharPanel + "/obj_SortList/tp_SortList/btn_Sort" + sorts[i]);
            panel.list_SortTypeBtn[i] = ChComp<BoxCollider>(b);
            panel.list_SortTypeTxt[i] = ChComp<BTLabel>(Obj(CharPanel + "/obj_SortList/tp_SortList/btn_Sort" + sorts[i] + "/txt"));
            Wire(b, panel, "Clicked_Sort" + sorts[i]);
        }

        // The character grid: one cell per character, tapped to select it.
        panel.tb_Buddy = ChComp<UITableView>(Obj(CharPanel + "/tb_Buddy"));
        panel.tb_Buddy.onUpdateCell = "UpdateCellForBuddy";
        var cha = Obj(CharPanel + "/tb_Buddy/CHA_Item");
        Wire(cha, ChOwn(ChComp<CharacterItem>(cha)), "Clicked_CHAItem");
        panel.tb_Buddy.cellPrefab = cha;

        // The card over the selected cell: use it, or open its detail.
        var sel = Obj(CharPanel + "/obj_BuddySelectItem");
        var selItem = ChComp<CharacterSelectItem>(sel);
        panel.obj_BuddySelectItem = selItem;
        selItem.obj_SelectOwn = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn");
        selItem.obj_SelectNoOwn = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectNoOwn");
        selItem.btn_OwnUse = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUse");
        selItem.btn_OwnUseDisable = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUseDisable");
        Wire(selItem.btn_OwnUse, selItem, "Clicked_Use");
        Wire(Obj(CharPanel + "/obj_BuddySelectItem/btn_Detail"), selItem, "Clicked_Detail");

        // The set cards: each holds slots for the set's characters and the reward button.
        panel.tb_Collection = ChComp<UITableView>(Obj(CharPanel + "/tb_Collection"));
        panel.tb_Collection.onUpdateCell = "UpdateCellForCollection";
        var col = Obj(CharPanel + "/tb_Collection/Col_Item");
        var colItem = ChComp<CollectionItem>(col);
        colItem.obj_ChaList = ChComp<UIGrid>(Obj(CharPanel + "/tb_Collection/Col_Item/obj_ChaList"));
        for (int i = 0; i < 5; i++)
        {
            var slot = Obj(CharPanel + "/tb_Collection/Col_Item/obj_ChaList/Cha_Item_" + (i + 1));
            Wire(slot, ChKeys(ChOwn(ChComp<CollectionChaData>(slot)), "txt_Cha"), "Clicked_Cha");
        }
        colItem.btn_EffectBtn = ChComp<BTButton>(Obj(CharPanel + "/tb_Collection/Col_Item/btn_EffectBtn"));
        Wire(colItem.btn_EffectBtn.gameObject, colItem, "Clicked_Reward");
        panel.tb_Collection.cellPrefab = col;
        ChKeys(ChOwn(colItem), "txt_Name", "txt_EffectTitle", "txt_EffectDesc");
        EvAtlas(colItem.img_EffectIcon = ChComp<UISprite>(Obj(CharPanel + "/tb_Collection/Col_Item/img_EffectIcon")));
        ChOwn(selItem);
        ChKeys(ChOwn(panel), "txt_Lv", "txt_SortList", "txt_Name", "txt_Skill");

        // Started straight from the editor the scene holds its own PopupManager; after Title the kept one is used.
        if (Object.FindObjectOfType<PopupManager>() == null) Obj("PopupManager", "PopupManager");
        CharacterPopups();
        Activate();
    }

    // The prefabs PopupManager opens from this scene, wired once on the cached templates (their fields set here, as the
    // scene's own blanks are filled only once it is built).
    static void CharacterPopups()
    {
        var dgo = Resources.Load<GameObject>("Prefabs/Popup/PopupCharacterDetail");
        var detail = ChKeys(ChOwn(dgo.GetComponent<PopupCharacterDetail>()), "txt_Level", "txt_Use", "txt_Name", "txt_Skill");
        Wire(ChF(ref detail.btn_Use, dgo, "btn_Use").gameObject, detail, "Clicked_Use");
        Wire(ChF(ref detail.btn_PrevEnable, dgo, "btn_PrevEnable").gameObject, detail, "Clicked_PrevChar");
        Wire(ChF(ref detail.btn_NextEnable, dgo, "btn_NextEnable").gameObject, detail, "Clicked_NextChar");
        Wire(ChG(ref detail.obj_LevelLock, dgo, "obj_LevelLock"), detail, "Clicked_LockLv");
        Wire(ChG(ref detail.screen, dgo, "screen"), detail, "Clicked_Cha");
        Wire(ChChild(dgo, "btn_Close"), detail, "Clicked_Close");

        var ago = Resources.Load<GameObject>("Prefabs/Popup/PopupAllCollection");
        var all = ChOwn(ago.GetComponent<PopupAllCollection>());
        Wire(ChF(ref all.btn_AcceptAllEnable, ago, "btn_AcceptAllEnable").gameObject, all, "Clicked_AllReward");
        Wire(ChChild(ago, "btn_Close"), all, "Clicked_Close");
        var tb = ChF(ref all.tb_AllCollection, ago, "tb_AllCollection");
        if (tb.cellPrefab == null)
        {
            tb.onUpdateCell = "UpdateCellForAllCollection";
            var cell = ChChild(tb.gameObject, "AllCol_Item");
            var item = ChKeys(ChOwn(ChComp<AllCollectionItem>(cell)), "txt_Name", "txt_Desc");
            Wire(ChF(ref item.btn_Reward, cell, "btn_Reward").gameObject, item, "Clicked_Reward");
            EvAtlas(ChF(ref item.img_Icon, cell, "img_Icon"));
            tb.cellPrefab = cell;
        }

        var sys = SystemPrefab();
        var sgo = sys.gameObject;
        var brk = ChG(ref sys.obj_CharacterBreak, sgo, "obj_CharacterBreak");
        Wire(ChChild(brk, "btn_BreakOK"), sys, "Clicked_Ok");
        Wire(ChChild(brk, "btn_BreakClose"), sys, "Clicked_Close");

        var ggo = Resources.Load<GameObject>("Prefabs/Popup/PopupGiftBox");
        var gift = ChOwn(ggo.GetComponent<PopupGiftBox>());
        Wire(ChChild(ggo, "btn_Ok"), gift, "onOkayBtn");
        EvAtlas(ChF(ref gift.rewardIcon, ggo, "rewardIcon"));
    }

    static T ChF<T>(ref T field, GameObject owner, string name) where T : Component
    {
        if (field == null) field = ChComp<T>(ChChild(owner, name));
        return field;
    }

    static GameObject ChG(ref GameObject field, GameObject owner, string name)
    {
        if (field == null) field = ChChild(owner, name);
        return field;
    }

    // The game components a prefab holds as its own parts (labels, buttons, badges), each on a child named after its field
    // (and so on below); the blank fill would link every field of one type to the same instance nearby. A type found on the
    // object or above it is its owner's link and is kept.
    static T ChOwn<T>(T c) where T : Component
    {
        for (var t = c.GetType(); t != null && t.Assembly == typeof(PanelCharacterList).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) || f.FieldType.Assembly != t.Assembly) continue;
                var v = f.GetValue(c) as Component;
                if (v != null && v.name == f.Name) continue;
                Component up = null;
                for (var p = c.transform; p != null && up == null; p = p.parent)
                    foreach (var x in p.GetComponents<Component>()) if (x != c && f.FieldType.IsInstanceOfType(x)) up = x;
                if (up != null) { f.SetValue(c, up); continue; }
                var go = ChChild(c.gameObject, f.Name);
                f.SetValue(c, ChOwn(go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType)));
            }
        return c;
    }

    // Labels the prefab has looking their text up in the string table (the code gives them keys).
    static T ChKeys<T>(T c, params string[] labels) where T : Component
    {
        foreach (string l in labels) ((BTLabel)c.GetType().GetField(l).GetValue(c)).usingStrTable = true;
        return c;
    }

    static GameObject ChChild(GameObject parent, string name)
    {
        var t = parent.transform.Find(name);
        return t != null ? t.gameObject : UnityHost.Blank(name, parent.transform);
    }
}
