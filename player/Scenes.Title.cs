// The Title scene: what PopupTitle, PopupManager, the Logo and DataDownloader find in it, with the buttons wired as the scene wires them.
using UnityEngine;

public static partial class Scenes
{
    static void Title()
    {
        TitlePrefabs();
        var intro = Obj("UI Root/Intro");
        var skip = Obj("UI Root/Intro/Skip", "UIButton");
        Obj("UI Root/Camera", "Camera");
        Obj("PopupManager", "PopupManager");
        var tm = Obj("TitleManager");
        var title = (MonoBehaviour)Add(tm, "PopupTitle");
        foreach (string b in new[] { "btn_FBLogin", "btn_GSLogin", "img_Tap", "btn_ResetUserData" }) Set(title, b, Obj("TitleManager/" + b, "UIButton"));
        foreach (string l in new[] { "txt_ID", "txt_Token", "txt_LoadingBar", "lowQuility" }) Set(title, l, Add(Obj("TitleManager/" + l), "BTLabel"));
        Set(Add(Obj("TitleManager/lowQuility"), "UILocalize"), "key", "TITLE_LOWQUALITY");
        Set(title, "introPanel", intro);
        Click(skip, title, "onIntroSkip");
        Click(Obj("TitleManager/btn_FBLogin"), title, "Clicked_FacebookLogin");
        Click(Obj("TitleManager/btn_GSLogin"), title, "Clicked_GuestLogin");
        var logo = Add(Obj("TitleManager/logoPanel"), "Logo");
        Set(logo, "popupTitle", title);
        Activate();
    }

    // A button whose onClick calls target's method by name, as the scene's serialized EventDelegate does.
    static void Click(GameObject go, MonoBehaviour target, string method)
    {
        var b = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
        if (b.onClick.Count == 0) b.onClick.Add(new EventDelegate(target, method));
    }

    // The popups on the Title path (cached Resources.Load templates): each button and label field its own child, buttons wired as the prefabs wire them.
    public static void TitlePrefabs()
    {
        var sys = Resources.Load<GameObject>("Prefabs/Popup/PopupSystem").GetComponent<PopupSystem>();
        if (sys.btn_SystemOK == sys.btn_SystemClose)
            foreach (var f in typeof(PopupSystem).GetFields())
                if (f.FieldType == typeof(BTButton) || f.FieldType == typeof(BTLabel))
                    f.SetValue(sys, UnityHost.Blank(f.Name, sys.transform).AddComponent(f.FieldType));
        foreach (var b in new[] { sys.btn_SystemOK, sys.btn_SystemConfirm, sys.btn_BuyCashOK, sys.btn_BuyCashShop }) Click(b.gameObject, sys, "Clicked_Ok");
        foreach (var b in new[] { sys.btn_SystemClose, sys.btn_SystemCancel }) Click(b.gameObject, sys, "Clicked_Close");
        Click(sys.btn_BuyCashFriend.gameObject, sys, "Clicked_Friend");
        var terms = Resources.Load<GameObject>("Prefabs/Popup/PopupTermsOfUse").GetComponent<PopupTermsOfUse>();
        foreach (string m in new[] { "onAgree0Btn", "onAgree1Btn", "onAgreeAllBtn", "viewMore0", "viewMore1" }) Click(Button(terms, "btn_" + m.Replace("Btn", "").Replace("on", "")), terms, m);
        var quality = Resources.Load<GameObject>("Prefabs/Popup/PopupQualityselect").GetComponent<PopupQualityselect>();
        foreach (string m in new[] { "Clicked_Low", "Clicked_High", "Clicked_Ok" }) Click(Button(quality, "btn_" + m.Substring(8)), quality, m);
    }

    static GameObject Button(Component parent, string name)
    {
        var t = parent.transform.Find(name);
        return t != null ? t.gameObject : UnityHost.Blank(name, parent.transform);
    }
}
