// The Title scene: what PopupTitle, PopupManager, the Logo and DataDownloader find in it.
using UnityEngine;

public static partial class Scenes
{
    static void Title()
    {
        Obj("UI Root/Intro/Skip");
        Obj("UI Root/Camera", "Camera");
        Obj("PopupManager", "PopupManager");
        var title = Obj("TitleManager", "PopupTitle");
        var logo = Add(Obj("TitleManager/logoPanel"), "Logo");
        Set(logo, "popupTitle", title.GetComponent(GameType("PopupTitle") ?? typeof(Transform)));
        Activate();
    }
}
