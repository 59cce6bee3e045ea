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
        Wire(skip, title, "onIntroSkip");
        Wire(Obj("TitleManager/btn_FBLogin"), title, "Clicked_FacebookLogin");
        Wire(Obj("TitleManager/btn_GSLogin"), title, "Clicked_GuestLogin");
        var logo = Add(Obj("TitleManager/logoPanel"), "Logo");
        Set(logo, "popupTitle", title);
        Activate();
    }

    // The popups on the Title path (cached Resources.Load templates): buttons wired as the prefabs wire them.
    public static void TitlePrefabs()
    {
        SystemPrefab();
        var terms = Resources.Load<GameObject>("Prefabs/Popup/PopupTermsOfUse").GetComponent<PopupTermsOfUse>();
        foreach (string m in new[] { "onAgree0Btn", "onAgree1Btn", "onAgreeAllBtn", "viewMore0", "viewMore1" }) Wire(terms, "btn_" + m.Replace("Btn", "").Replace("on", ""), terms, m);
        var quality = Resources.Load<GameObject>("Prefabs/Popup/PopupQualityselect").GetComponent<PopupQualityselect>();
        foreach (string m in new[] { "Clicked_Low", "Clicked_High", "Clicked_Ok" }) Wire(quality, "btn_" + m.Substring(8), quality, m);
    }
}
