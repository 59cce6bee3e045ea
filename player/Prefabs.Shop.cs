// The shop, package and gacha prefabs (cached Resources.Load templates): buttons wired as the prefabs wire them,
// table cell callbacks named, array fields given the lengths the code reads. Set up outside scene builders (Scenes.Register).
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Loads the popup prefab asset by name from Resources and returns its component. Changes made
    /// through it land on the asset, so every popup later created from that asset carries them.
    /// </summary>
    static T Tmpl<T>(string name) where T : Component => Resources.Load<GameObject>("Prefabs/Popup/" + name).GetComponent<T>();

    // A UIButton on go (made under parent when go is a name) whose onClick calls target.method; once per object.
    static GameObject Wire(GameObject go, MonoBehaviour target, string method)
    {
        // Adds a listener only when onClick is empty. Calling again changes nothing, and a button
        // that already has any listener keeps it instead of the given method. Returning go lets
        // callers assign the object in the same expression.
        var b = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
        if (b.onClick.Count == 0) b.onClick.Add(new EventDelegate(target, method));
        return go;
    }
    static GameObject Wire(Component parent, string child, MonoBehaviour target, string method) => Wire(Child(parent, child), target, method);
    /// <summary>
    /// Finds name under parent, and a slash path works too. When nothing is found it makes an empty
    /// object of that name there, so wiring never stops on a missing child.
    /// </summary>
    static GameObject Child(Component parent, string name) => (parent.transform.Find(name) ?? UnityHost.Blank(name, parent.transform).transform).gameObject;

    // PopupSystem's buttons as the prefab wires them (the title, shop, mail and character paths open it).
    static PopupSystem SystemPrefab()
    {
        var sys = Tmpl<PopupSystem>("PopupSystem");
        // The four confirm-style buttons share Clicked_Ok, and the two dismiss buttons share
        // Clicked_Close.
        foreach (var b in new[] { sys.btn_SystemOK, sys.btn_SystemConfirm, sys.btn_BuyCashOK, sys.btn_BuyCashShop }) Wire(b.gameObject, sys, "Clicked_Ok");
        foreach (var b in new[] { sys.btn_SystemClose, sys.btn_SystemCancel }) Wire(b.gameObject, sys, "Clicked_Close");
        Wire(sys.btn_BuyCashFriend.gameObject, sys, "Clicked_Friend");
        EvAtlas(sys.img_GachaIcon);
        Keys(sys, "txt_BuyCashDesc", "txt_CharacterBreakPrevLv");
        Under(sys.obj_BuyNoCash, sys.txt_BuyCashDesc);
        Under(sys.obj_CharacterBreak, sys.txt_CharacterBreakPrevLv);
        return sys;
    }

    public static void ShopPrefabs()
    {
        // SystemPrefab is also reached from CharacterPopups. Whichever call comes second, its Wire
        // calls change nothing.
        SystemPrefab();

        ShopTopBar(Resources.Load<GameObject>("Prefabs/Popup/Panel_UITop").GetComponent<PanelUITop>());

        var goods = Tmpl<PopupGoods>("PopupGoods");
        // SetParent with false keeps each table's local position. Under its tab object, the table
        // is shown or hidden along with that tab.
        goods.obj_RubyTable.transform.SetParent(goods.obj_Ruby.transform, false);
        goods.obj_CoinTable.transform.SetParent(goods.obj_Coin.transform, false);
        // The heart tab's parts move under obj_Heart the same way.
        foreach (var h in new[] { goods.obj_HeartContent, goods.obj_HeartCoinChance.gameObject, goods.btn_HeartCoin, goods.btn_HeartCoinDisable })
            h.transform.SetParent(goods.obj_Heart.transform, false);
        // The tables call back by method name. The ruby table fills its rows through
        // OnUpdateTableForRuby and the coin table through OnUpdateTableForCoin.
        goods.obj_RubyTable.onUpdateCell = "OnUpdateTableForRuby";
        goods.obj_CoinTable.onUpdateCell = "OnUpdateTableForCoin";
        foreach (var t in new[] { goods.obj_RubyTable, goods.obj_CoinTable })
        {
            // Each table's cell prefab gets its own buy button, wired to that cell's GoodsItem.
            var item = t.cellPrefab.GetComponent<GoodsItem>();
            Wire(item, "btn_Buy", item, "Clicked_Buy");
            Keys(item, "txt_Badge");
            Under(item.obj_Badge, item.img_BadgeShadow, item.img_BadgeInner, item.img_BadgeOutline, item.img_BadgeArrowInner, item.img_BadgeArrowOutline, item.txt_Badge);
        }
        Wire(goods, "btn_TabRuby", goods, "Clicked_TabRuby");
        Wire(goods, "btn_TabCoin", goods, "Clicked_TabCoin");
        Wire(goods, "btn_TabHeart", goods, "Clicked_TabHeart");
        Wire(goods, "btn_Close", goods, "Clicked_Close");
        Wire(goods.obj_HeartContent.transform, "btn_BuyHeart", goods, "Clicked_BuyHeart");
        Wire(goods.btn_HeartCoin, goods, "Clicked_BuyCoinHeart");
        Wire(goods.btn_HeartCoinDisable, goods, "Clicked_BuyCoinHeartDisable");

        var first = Tmpl<PopupFirstPackage>("PopupFirstPackage");
        Wire(first, "btn_Purchase", first, "onPurchaseBtn");
        Wire(first, "btn_Close", first, "onCloseBtn");

        var chars = Tmpl<PopupCharPackage>("PopupCharPackage");
        // The panels and stars are built only when the array is empty, so a second call adds no
        // more. Each of the seven panels gets a btn_Select that calls onClickCharacter.
        if (chars.characterPanels.Length == 0)
        {
            chars.characterPanels = new Transform[7];
            for (int i = 0; i < 7; i++)
            {
                chars.characterPanels[i] = UnityHost.Blank("Panel" + i, chars.transform).transform;
                Wire(chars.characterPanels[i], "btn_Select", chars, "onClickCharacter");
            }
            chars.stars = new Transform[5];
            for (int i = 0; i < 5; i++) chars.stars[i] = UnityHost.Blank("Star" + i, chars.transform).transform;
        }
        Wire(chars.enablePriceBtn, chars, "onPurchaseBtn");
        Keys(chars, "titleDesc", "product2NameLabel", "disableProduct2NameLabel");
        Wire(chars, "btn_Close", chars, "onCloseBtn");

        var g = Tmpl<PopupGacha>("PopupGacha");
        // The coin and C ticket buttons both start the normal draw. The ruby and P ticket buttons
        // start the premium one.
        foreach (var b in new[] { g.obj_BtnCoin, g.obj_BtnCTicket }) Wire(b, g, "Clicked_Normal");
        foreach (var b in new[] { g.obj_BtnRuby, g.obj_BtnPTicket }) Wire(b, g, "Clicked_Premium");
        Wire(g.btn_Special, g, "Clicked_Special");
        Wire(g.btn_Tutorial, g, "Clicked_Tutorial");
        Wire(g.obj_IdleUI.transform, "btn_Close", g, "Clicked_Close");
        // Each of the four animation stages has its own btn_Skip, and all of them call
        // Clicked_Skip.
        foreach (var ui in new[] { g.obj_StartUI, g.obj_WaitUI, g.obj_GrayUI, g.obj_GoldUI }) Wire(ui.transform, "btn_Skip", g, "Clicked_Skip");
        Wire(g.obj_BtnOk, g, "Clicked_OK");
        Wire(g.obj_BtnOkSpecial, g, "Clicked_OK");
        Wire(g.obj_BtnOnceMore, g, "Clicked_OneMore");
        Wire(g.obj_BtnNext, g, "Clicked_Next");
        Wire(g.obj_BtnGoIdle, g, "Clicked_GoIdle");
        Wire(g.obj_BtnGiftBox, g, "Clicked_GiftBox");
        Wire(g.obj_Break.transform, "btn_BreakOk", g, "Clicked_BreakOk");
        Wire(g.btn_ExpOk.gameObject, g, "Clicked_ExpOk");
        Keys(g, "txt_ResultName", "txt_ResultSkill", "txt_BreakChaName", "txt_BreakDesc", "txt_Lv", "txt_LvBefore", "txt_LvAfter", "txt_SkillBefore", "txt_SkillAfter");
        // The break and exp views are parts of obj_ChaMax, which the code hides outside them.
        Under(g.obj_ChaMax, g.obj_Break.transform, g.obj_Exp.transform);
        Under(g.obj_Break, g.txt_BreakChaName, g.txt_BreakDesc, g.txt_LvBefore, g.txt_LvAfter, g.txt_SkillCntBefore, g.txt_SkillCntAfter, g.txt_SkillBefore, g.txt_SkillAfter,
            g.obj_BreakMax.transform, g.obj_BreakEffectBadge.transform, g.obj_BreakMaxEffect.transform);
        Under(g.obj_Exp, g.txt_GainExp, g.txt_Lv, g.txt_Exp, g.pb_ExpGauge, g.obj_LvUpScore.transform, g.obj_LvUpEffect.transform, g.obj_LvMaxEffect.transform,
            g.obj_ExpGaugeMoveEffect.transform, g.obj_ExpGaugeEndEffect.transform, g.btn_ExpOk, g.btn_ExpOKDisable);
        Under(g.obj_LvUpScore, g.txt_LvUpScoreBefore, g.txt_LvUpScoreAfter);
        // Children named "1Star_anima" to "5Star_anima" are made under obj_ResultStar only when
        // absent, so repeated setup adds none.
        for (int t = 1; t <= 5; t++)
            if (g.obj_ResultStar.transform.Find(t + "Star_anima") == null) UnityHost.Blank(t + "Star_anima", g.obj_ResultStar.transform);
        // The same guard applies to the three step objects under the gacha root.
        foreach (var n in new[] { "Gacha_step01_introNidle", "Gacha_step01_start", "Gacha_step02_idle" })
            if (g.transform.Find(n) == null) UnityHost.Blank(n, g.transform);

        // The first visit's tutorial pages (gacha, characters): a tap turns the page, the last closes it.
        var pages = Resources.Load<GameObject>("Prefabs/Popup/TextureScroller");
        // The button sits on the TextureScroller's root object, so a tap anywhere on it calls
        // onClick.
        Wire(pages, pages.GetComponent<TextureScroller>(), "onClick");
    }

    // The top bar's currency buttons open the shop.
    public static void ShopTopBar(PanelUITop top)
    {
        Wire(top.obj_Coin, top, "Clicked_Coin");
        Wire(top.obj_Ruby, top, "Clicked_Ruby");
        Wire(top.obj_Heart, top, "Clicked_Heart");
    }
}
