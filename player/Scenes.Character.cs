// The Character scene: what CharacterSceneManager and PanelCharacterList find in it, with the buttons, tables and
// cell prefabs the panel's inspector wires, and the same for the popups this scene opens (detail, all sets, dialogs).
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Every path below starts here, so moving the panel in the hierarchy means changing only this
    /// constant.
    /// </summary>
    const string CharPanel = "UI Root/UICam/Panel_CharacterList";

    static void Character()
    {
        Obj("UI Root/UICam", "Camera");
        var panel = GetOrAdd<PanelCharacterList>(Obj(CharPanel));
        // Each entry has the form "relative path:method". For example,
        // "obj_SortList/btn_Sort:Clicked_SortStart" becomes a button at
        // CharPanel/obj_SortList/btn_Sort that calls panel.Clicked_SortStart.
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
        panel.tp_SortList = GetOrAdd<TweenPosition>(Obj(CharPanel + "/obj_SortList/tp_SortList"));
        // NGUI tweens play while they are enabled, so this one starts disabled and runs only when
        // the panel turns it on. When it ends, it calls OnFinishedSortList.
        panel.tp_SortList.enabled = false;
        panel.tp_SortList.duration = 0.3f;
        panel.tp_SortList.onFinished.Add(new EventDelegate(panel, "OnFinishedSortList"));
        string[] sorts = { "Latest", "Grade", "Level" };
        // The label and collider arrays line up by index with sorts: 0 is Latest, 1 is Grade and 2
        // is Level. Each sort has its own btn_Sort{name} object, a child txt label and a
        // Clicked_Sort{name} handler.
        panel.list_SortTypeTxt = new BTLabel[3];
        panel.list_SortTypeBtn = new BoxCollider[3];
        for (int i = 0; i < 3; i++)
        {
            var b = Obj(CharPanel + "/obj_SortList/tp_SortList/btn_Sort" + sorts[i]);
            panel.list_SortTypeBtn[i] = GetOrAdd<BoxCollider>(b);
            panel.list_SortTypeTxt[i] = GetOrAdd<BTLabel>(Obj(CharPanel + "/obj_SortList/tp_SortList/btn_Sort" + sorts[i] + "/txt"));
            Wire(b, panel, "Clicked_Sort" + sorts[i]);
        }

        // The character grid: one cell per character, tapped to select it.
        panel.tb_Buddy = GetOrAdd<UITableView>(Obj(CharPanel + "/tb_Buddy"));
        // onUpdateCell names the panel method that fills a cell. CHA_Item becomes the cell prefab
        // after its own button is wired.
        panel.tb_Buddy.onUpdateCell = "UpdateCellForBuddy";
        var cha = Obj(CharPanel + "/tb_Buddy/CHA_Item");
        var chaItem = GetOrAdd<CharacterItem>(cha);
        Wire(cha, chaItem, "Clicked_CHAItem");
        Under(EvField<GameObject>(chaItem, "obj_Frame"), EvField<UISprite>(chaItem, "img_Frame"));
        panel.tb_Buddy.cellPrefab = cha;

        // The card over the selected cell: use it, or open its detail.
        var sel = Obj(CharPanel + "/obj_BuddySelectItem");
        var selItem = GetOrAdd<CharacterSelectItem>(sel);
        panel.obj_BuddySelectItem = selItem;
        selItem.obj_SelectOwn = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn");
        selItem.obj_SelectNoOwn = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectNoOwn");
        selItem.btn_OwnUse = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUse");
        selItem.btn_OwnUseDisable = Obj(CharPanel + "/obj_BuddySelectItem/obj_SelectOwn/btn_OwnUseDisable");
        Wire(selItem.btn_OwnUse, selItem, "Clicked_Use");
        Wire(Obj(CharPanel + "/obj_BuddySelectItem/btn_Detail"), selItem, "Clicked_Detail");

        // The set cards: each holds slots for the set's characters and the reward button.
        panel.tb_Collection = GetOrAdd<UITableView>(Obj(CharPanel + "/tb_Collection"));
        panel.tb_Collection.onUpdateCell = "UpdateCellForCollection";
        var col = Obj(CharPanel + "/tb_Collection/Col_Item");
        var colItem = GetOrAdd<CollectionItem>(col);
        colItem.obj_ChaList = GetOrAdd<UIGrid>(Obj(CharPanel + "/tb_Collection/Col_Item/obj_ChaList"));
        // Slots are named Cha_Item_1 to Cha_Item_5 (i + 1), and each has its own CollectionChaData
        // and tap handler.
        for (int i = 0; i < 5; i++)
        {
            var slot = Obj(CharPanel + "/tb_Collection/Col_Item/obj_ChaList/Cha_Item_" + (i + 1));
            var chaData = GetOrAdd<CollectionChaData>(slot);
            Keys(chaData, "txt_Cha");
            Wire(slot, chaData, "Clicked_Cha");
        }
        // The reward button gets a BTButton on its object and calls the collection item's
        // Clicked_Reward.
        colItem.btn_EffectBtn = GetOrAdd<BTButton>(Obj(CharPanel + "/tb_Collection/Col_Item/btn_EffectBtn"));
        Wire(colItem.btn_EffectBtn.gameObject, colItem, "Clicked_Reward");
        panel.tb_Collection.cellPrefab = col;
        Keys(colItem, "txt_Name", "txt_EffectTitle", "txt_EffectDesc");
        EvAtlas(colItem.img_EffectIcon = GetOrAdd<UISprite>(Obj(CharPanel + "/tb_Collection/Col_Item/img_EffectIcon")));
        Keys(panel, "txt_Lv", "txt_SortList", "txt_Name", "txt_Skill");

        // Started straight from the editor the scene holds its own PopupManager; after Title the kept one is used.
        if (Object.FindObjectOfType<PopupManager>() == null) Obj("PopupManager", "PopupManager");
        // The popups this scene opens are wired on their prefab assets before Activate runs last.
        CharacterPopups();
        Activate();
    }

    // The prefabs PopupManager opens from this scene, wired once on the cached templates (their fields set here, as the
    // scene's own blanks are filled only once it is built).
    static void CharacterPopups()
    {
        // Each popup's template is fetched with Resources.Load and edited in place. After the
        // first build the Wire calls change nothing, because a button that already has a listener
        // is left alone.
        var dgo = Resources.Load<GameObject>("Prefabs/Popup/PopupCharacterDetail");
        var detail = dgo.GetComponent<PopupCharacterDetail>();
        Keys(detail, "txt_Level", "txt_Use", "txt_Name", "txt_Skill");
        Wire(EvField<BTButton>(detail, "btn_Use").gameObject, detail, "Clicked_Use");
        Wire(EvField<BTButton>(detail, "btn_PrevEnable").gameObject, detail, "Clicked_PrevChar");
        Wire(EvField<BTButton>(detail, "btn_NextEnable").gameObject, detail, "Clicked_NextChar");
        Wire(EvField<GameObject>(detail, "obj_LevelLock"), detail, "Clicked_LockLv");
        Wire(EvField<GameObject>(detail, "screen"), detail, "Clicked_Cha");
        Wire(detail, "btn_Close", detail, "Clicked_Close");

        var ago = Resources.Load<GameObject>("Prefabs/Popup/PopupAllCollection");
        var all = ago.GetComponent<PopupAllCollection>();
        Wire(EvField<BTButton>(all, "btn_AcceptAllEnable").gameObject, all, "Clicked_AllReward");
        Wire(all, "btn_Close", all, "Clicked_Close");
        var tb = EvField<UITableView>(all, "tb_AllCollection");
        // The cell is built only while the table has no cellPrefab, so entering the scene again
        // does not make a second AllCol_Item.
        if (tb.cellPrefab == null)
        {
            tb.onUpdateCell = "UpdateCellForAllCollection";
            var item = GetOrAdd<AllCollectionItem>(Child(tb, "AllCol_Item"));
            Keys(item, "txt_Name", "txt_Desc");
            Wire(EvField<BTButton>(item, "btn_Reward").gameObject, item, "Clicked_Reward");
            EvAtlas(EvField<UISprite>(item, "img_Icon"));
            tb.cellPrefab = item.gameObject;
        }

        // SystemPrefab runs again here, so its common buttons are wired whether or not ShopPrefabs
        // has run. The break view's two buttons are then found or made under obj_CharacterBreak.
        var sys = SystemPrefab();
        var brk = EvField<GameObject>(sys, "obj_CharacterBreak").transform;
        Wire(brk, "btn_BreakOK", sys, "Clicked_Ok");
        Wire(brk, "btn_BreakClose", sys, "Clicked_Close");

        var ggo = Resources.Load<GameObject>("Prefabs/Popup/PopupGiftBox");
        var gift = ggo.GetComponent<PopupGiftBox>();
        // The gift box's ok button calls onOkayBtn.
        Wire(gift, "btn_Ok", gift, "onOkayBtn");
        EvAtlas(EvField<UISprite>(gift, "rewardIcon"));
    }
}
