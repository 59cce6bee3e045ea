// The Ingame scene: what GameManager, GameInput and the in-game UI find in it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static void Ingame()
    {
        // GameRoot is a plain object: every null field of GameManager is set by the game's own code.
        var gameRoot = new GameObject("GameRoot");
        // GameRoot starts inactive, so components added to it do not get Awake until it is
        // activated. GameManager and GameInput are added last, once all the UI below exists.
        gameRoot.SetActive(false);
        roots.Add(gameRoot);
        // Blocks carries an Animator, while Tiles and Borders are plain children. SetParent with
        // false keeps their local origin.
        GetOrAdd<Animator>(new GameObject("Blocks")).transform.SetParent(gameRoot.transform, false);
        new GameObject("Tiles").transform.SetParent(gameRoot.transform, false);
        new GameObject("Borders").transform.SetParent(gameRoot.transform, false);

        // One screen pixel = one board unit: cell (i,j) of a full map is at screen (360-231+66i, 640-372+66j).
        var cam = Obj("Camera", "Camera");
        // Tagged MainCamera, it is what Camera.main returns. Commands.ScreenPoint uses Camera.main
        // to turn an object's position into a screen point.
        cam.tag = "MainCamera";
        // An orthographic size of half the screen height makes the view exactly Screen.height
        // units tall. For example, 1280 pixels give a size of 640 and a view from -640 to 640.
        cam.GetComponent<Camera>().orthographicSize = Screen.height / 2f;
        // At z = -10 the camera sits in front of objects at z = 0 and looks along +z.
        cam.transform.position = new Vector3(0, 0, -10);
        Obj("FrontDepthCamera", "Camera");
        Obj("FrontDepthUICam", "Camera");

        Obj("UI Root/EffectPresets");
        var blockUI = GetOrAdd<BlockUI>(Obj("UI Root/NextBlockUI"));
        var score = GetOrAdd<ScoreUI>(Obj("UI Root/ScoreUI"));
        score.img_Bar = GetOrAdd<UISprite>(Obj("UI Root/ScoreUI/img_Bar"));
        score.img_Bar.width = 300;
        score.list_Star = new List<UISprite>();
        for (int i = 0; i < 3; i++)
        {
            // Each star gets Star{i}/On and Star{i}/Bonus. Star{i} itself moves to x = 100·(i+1),
            // giving 100, 200 and 300, and Star{i}'s UISprite, not On's, goes into list_Star.
            var s = Obj("UI Root/ScoreUI/Star" + i + "/On");
            Obj("UI Root/ScoreUI/Star" + i + "/Bonus");
            s.transform.parent.localPosition = new Vector3(100 * (i + 1), 0, 0);
            score.list_Star.Add(GetOrAdd<UISprite>(s.transform.parent.gameObject));
        }
        GetOrAdd<MissionUI>(Obj("UI Root/MissionUI"));
        GetOrAdd<TimeUI>(Obj("UI Root/TimeUI"));
        var fail = GetOrAdd<FailUI>(Obj("UI Root/FailUI"));
        fail.BottomFriendRank = RankStrip(Obj("UI Root/FailUI/BottomFriendRank"));
        Keys(fail, "txt_StageNum", "txt_shadow", "txt_HelpItemName", "txt_HelpItemDesc", "txt_MotionSpeech");
        Wire(Obj("UI Root/FailUI/continuePopup/Btn_Continue"), fail, "Clicked_Continue");
        Wire(Obj("UI Root/FailUI/continuePopup/Btn_Close"), fail, "Clicked_ContinuePopupClose");
        Wire(Obj("UI Root/FailUI/tryagainPopup/Btn_TryAgain"), fail, "Clicked_TryAgain");
        Wire(Obj("UI Root/FailUI/tryagainPopup/Btn_Close"), fail, "Clicked_TryAgainPopupClose");
        fail.continuePopup = Obj("UI Root/FailUI/continuePopup");
        fail.tryagainPopup = Obj("UI Root/FailUI/tryagainPopup");
        // Each popup's parts sit in it (the code shows one of the two), the key box speech in its bubble.
        Under(EvField<Transform>(fail, "motionSpeech").gameObject, fail.txt_MotionSpeech);
        Under(fail.continuePopup, fail.motionSpeech, EvField<Transform>(fail, "characterPos"), EvField<Transform>(fail, "speech"), EvField<UISprite>(fail, "img_MissionIcon"),
            EvField<BTLabel>(fail, "txt_MissionCurrent"), EvField<BTLabel>(fail, "txt_MissionGoal"), EvField<UISprite>(fail, "img_HelpItemIcon"), fail.txt_HelpItemName, fail.txt_HelpItemDesc);
        Under(fail.tryagainPopup, fail.txt_StageNum, fail.txt_shadow, fail.BottomFriendRank);
        var clear = GetOrAdd<ClearUI>(Obj("UI Root/ClearUI"));
        clear.list_Star = new List<GameObject> { Obj("UI Root/ClearUI/Star0"), Obj("UI Root/ClearUI/Star1"), Obj("UI Root/ClearUI/Star2") };
        clear.BottomFriendRank = RankStrip(Obj("UI Root/ClearUI/BottomFriendRank"));
        Keys(clear, "txt_StageNum", "txt_shadow", "txt_ChaBonusScoreNum", "txt_SkillBonusRewardNum", "txt_NextBtn");
        clear.btns = Obj("UI Root/ClearUI/btns");
        Wire(Obj("UI Root/ClearUI/btns/Btn_Next"), clear, "Clicked_NextStage");
        Wire(Obj("UI Root/ClearUI/btns/Btn_TryAgain"), clear, "Clicked_TryAgain");
        Wire(Obj("UI Root/ClearUI/btns/Btn_Close"), clear, "Clicked_Close");
        var rankUp = Obj("UI Root/RankUpUI");
        Wire(Obj("UI Root/RankUpUI/Btn_Ok"), GetOrAdd<RankUpUI>(rankUp), "Clicked_Okay");
        // RankUpUI is wired first and then hidden, so it starts off.
        rankUp.SetActive(false);
        GetOrAdd<UISprite>(Obj("UI Root/TopUI"));
        var bottom = GetOrAdd<BottomUI>(Obj("UI Root/BottomUI"));
        // Item0Btn to Item3Btn call onItem0Btn to onItem3Btn on the BottomUI.
        for (int i = 0; i < 4; i++) Wire(Obj("UI Root/BottomUI/Item" + i + "Btn"), bottom, "onItem" + i + "Btn");
        GetOrAdd<UIPanel>(Obj("UI Root/ForDimmedUIPanel"));
        var hammer = GetOrAdd<HammerUI>(Obj("UI Root/ForDimmedUIPanel/SuperHammerUI"));
        Wire(Obj("UI Root/ForDimmedUIPanel/SuperHammerUI/Btn_Ok"), hammer, "onOkayBtn");
        var tip = GetOrAdd<BottomItemTipUI>(Obj("UI Root/ForDimmedUIPanel/BottomItemTipUI"));
        Wire(Obj("UI Root/ForDimmedUIPanel/BottomItemTipUI/Btn_Close"), tip, "Clicked_Close");
        // The block change's picker: its slots Block0..6, each a button picking its shape.
        tip.changeTipUI = GetOrAdd<BlockChangeUI>(Obj("UI Root/ForDimmedUIPanel/BottomItemTipUI/changeTipUI"));
        for (int i = 0; i < 7; i++)
        {
            var slot = Obj("UI Root/ForDimmedUIPanel/BottomItemTipUI/changeTipUI/Block" + i, "UISprite", "BlockChangeItem");
            Wire(slot, tip.changeTipUI, "onBlockSelect");
        }
        var pocket = GetOrAdd<PocketUI>(Obj("UI Root/PocketUI"));
        Wire(Obj("UI Root/PocketUI/Btn"), pocket, "onCloseBtn");
        var cfs = GetOrAdd<ClearFailScreen>(Obj("UI Root/ClearFailScreen"));
        cfs.Btn_Next = Obj("UI Root/ClearFailScreen/Btn_Next");
        Wire(cfs.Btn_Next, cfs, "onClick");
        Keys(cfs, "txt_Level", "txt_CharName");
        // The character's level and exp are the clear screen's (hidden until a clear shows it).
        Under(EvField<GameObject>(cfs, "clearScreen"), new[] { "txt_Level", "txt_Tier", "txt_ExpValue", "txt_ExpUpAmount", "txt_CharName", "txt_Before", "txt_After", "txt_LevelUpDesc" }
            .Select(f => EvField<BTLabel>(cfs, f)).ToArray());
        Keys(GetOrAdd<MissionPopup>(Obj("UI Root/MissionPopup")), "desc");
        GetOrAdd<ChallengeTryAgain>(Obj("UI Root/ChallengeTryAgain"));
        // StarPoint, LeftAnchor and RightAnchor are only created, with no component added here.
        foreach (var n in new[] { "StarPoint", "LeftAnchor", "RightAnchor" }) Obj("UI Root/" + n);
        Keys(GetOrAdd<BTLabel>(Obj("UI Root/CharacterSkill_TextUI/Balloon/Label")));
        // The pause button calls onPauseBtn on the same BottomUI that handles the item buttons.
        Wire(Obj("UI Root/PauseBtn"), bottom, "onPauseBtn");
        // The swap button shows only with the swap booster; its tween's end lets it swap again.
        blockUI.obj_Swap = Obj("UI Root/NextBlockUI/obj_Swap");
        Wire(blockUI.obj_Swap, blockUI, "Clicked_Swap");
        blockUI.ts_Swap = GetOrAdd<TweenScale>(Obj("UI Root/NextBlockUI/obj_Swap/ts_Swap"));
        blockUI.ts_Swap.enabled = false;
        blockUI.ts_Swap.onFinished.Add(new EventDelegate(blockUI, "TSSwapOnFinished"));
        Under(blockUI.obj_Swap, EvField<BTLabel>(blockUI, "txt_SwapCount"));
        blockUI.obj_Swap.SetActive(false);
        var uicam = Obj("UI Root/UICam", "Camera");
        GetOrAdd<UnityStandardAssets.ImageEffects.BlurOptimized>(uicam);
        var ch = Obj("UI Root/BtnCharacter");
        Wire(ch, GetOrAdd<TouchCharacter>(ch), "Clicked_Character");
        // Makes DimmedLayer/Sprite and then hides DimmedLayer, so the layer starts off with its
        // sprite already in place.
        Obj("UI Root/DimmedLayer/Sprite").transform.parent.gameObject.SetActive(false);

        // The popup templates are set up before GameRoot's components are added. Each setup method
        // returns at once if its template is already done.
        PauseUIPrefab();
        Keys(Resources.Load<GameObject>("Prefabs/Popup/TutorType2").GetComponent<TutorType2>(), "txt_Desc");
        GameStartPrefab();
        // GameStartPrefab already ran BuyItemPrefab, so this call stops at its guard.
        BuyItemPrefab();

        gameRoot.AddComponent<GameManager>();
        gameRoot.AddComponent<GameInput>();
        Activate();
    }

    /// <summary>
    /// Looks only at direct children, by exact name.
    /// </summary>
    static bool HasChild(GameObject go, string name)
    {
        for (int i = 0; i < go.transform.childCount; i++) if (go.transform.GetChild(i).name == name) return true;
        return false;
    }

    // The pause popup (a prefab PopupManager opens): its buttons, once, on the cached template.
    static void PauseUIPrefab()
    {
        var pause = Resources.Load<GameObject>("Prefabs/Popup/PauseUI");
        var ui = pause.GetComponent<PauseUI>();
        // The template counts as set up once it has a Btn_Continue child, which the next line
        // creates first. Btn_Continue, Btn_Restart, Btn_Main and Btn_Close call Clicked_Continue,
        // Clicked_Restart, Clicked_Main and Clicked_Close.
        if (HasChild(pause, "Btn_Continue")) return;
        foreach (var b in new[] { "Continue", "Restart", "Main", "Close" }) Wire(UnityHost.Blank("Btn_" + b, pause.transform), ui, "Clicked_" + b);
        Wire(EvField<UIButton>(ui, "soundButton").gameObject, ui, "onSoundToggle");
        Wire(EvField<UIButton>(ui, "effectButton").gameObject, ui, "onEffectToggle");
        Keys(ui, "txt_StageNum", "txt_shadow", "txt_Help", "txt_HintDesc");
    }

    // The stage-start popup (a prefab): four booster slots under its inventory, the start and close buttons, the friends' strip, once, on the cached template.
    public static void GameStartPrefab()
    {
        // This runs before the guard, so the purchase template is set up whether or not this one
        // already is.
        BuyItemPrefab();
        var popup = Resources.Load<GameObject>("Prefabs/Popup/PopupGameStart");
        var gs = popup.GetComponent<PopupGameStart>();
        // Btn_Close is made near the end of this method, and its presence marks the template as
        // done.
        if (HasChild(popup, "Btn_Close")) return;
        // Makes Booster0 to Booster3 under obj_Inventory. Each one is an ItemSetting whose
        // img_Icon uses the uicommon atlas.
        for (int i = 0; i < 4; i++)
            EvField<UISprite>(GetOrAdd<ItemSetting>(UnityHost.Blank("Booster" + i, EvField<GameObject>(gs, "obj_Inventory").transform)), "img_Icon").atlas = Resources.Load<UIAtlas>("atlas/uicommon");
        Wire(EvField<GameObject>(gs, "startBtn"), gs, "Clicked_Start");
        Wire(UnityHost.Blank("Btn_Close", popup.transform), gs, "Clicked_Close");
        // The existing strip object is completed in place and stored back in the field.
        gs.BottomFriendRank = RankStrip(EvField<BottomFriendRank>(gs, "BottomFriendRank").gameObject);
    }

    // The item purchase popup (a prefab): 2 offers, the confirm panel's buy and close buttons, once, on the cached template.
    public static void BuyItemPrefab()
    {
        var popup = Resources.Load<GameObject>("Prefabs/Popup/PopupBuyItem");
        var buy = popup.GetComponent<PopupBuyItem>();
        // Only a Btn_Close directly under the popup root counts. The one made under
        // selectBuyItemUI does not, and the root's Btn_Close is made last.
        if (HasChild(popup, "Btn_Close")) return;
        var atlas = Resources.Load<UIAtlas>("atlas/uicommon");
        EvField<UISprite>(buy, "img_MainItemIcon").atlas = atlas;
        Keys(buy, "txt_MainItemName", "txt_MainItemDesc");
        // The offers Offer0 and Offer1 are added in index order. Each offer's obj_Item gets a
        // UIButton with no listener here.
        buy.list_BuyItemInfo = new List<BuyItemInfo>();
        for (int i = 0; i < 2; i++)
        {
            var offer = GetOrAdd<BuyItemInfo>(UnityHost.Blank("Offer" + i, popup.transform));
            GetOrAdd<UIButton>(EvField<GameObject>(offer, "obj_Item"));
            EvField<UISprite>(offer, "img_Icon").atlas = atlas;
            buy.list_BuyItemInfo.Add(offer);
        }
        var select = EvField<SelectBuyItemUI>(buy, "selectBuyItemUI");
        EvField<UISprite>(select, "img_Icon").atlas = atlas;
        Keys(select, "txt_Name", "txt_Desc");
        Wire(UnityHost.Blank("Btn_Buy", select.transform), select, "Clicked_BuyItem");
        Wire(UnityHost.Blank("Btn_Close", select.transform), select, "Clicked_Close");
        Wire(UnityHost.Blank("Btn_Close", popup.transform), buy, "Clicked_Close");
    }

    // The friends' strip under the start popup and the fail and clear screens: a pool of 5 rank items in the scroll, the guest's row in its own group.
    static BottomFriendRank RankStrip(GameObject go)
    {
        // list_FrinedRank is replaced on each call and refilled with Rank0 to Rank4 under
        // obj_Scroll. Child finds these or makes them, so repeated calls reuse the same five
        // objects instead of growing the list.
        var strip = GetOrAdd<BottomFriendRank>(go);
        strip.list_FrinedRank = new List<BottomRankItem>();
        for (int i = 0; i < 5; i++) strip.list_FrinedRank.Add(GetOrAdd<BottomRankItem>(Child(EvField<GameObject>(strip, "obj_Scroll").transform, "Rank" + i)));
        Under(EvField<GameObject>(strip, "obj_Guest"), EvField<BTLabel>(strip, "txt_GuestMyScore"), EvField<BTLabel>(strip, "txt_GuestMyName"), EvField<BTLabel>(strip, "txt_GuestDesc"));
        Keys(GetOrAdd<BTLabel>(Child(EvField<GameObject>(strip, "obj_NoFriend").transform, "TXT_NoFriend")));
        return strip;
    }
}
