// The settings popups' templates (cached Resources.Load): the toggle buttons are sprites, which show on or off.
// The loading popup's tip prefabs (one per tip code): their Sub_Label shows a string-table key.
using UnityEngine;

public static partial class Scenes
{
    public static void SettingsPrefabs()
    {
        var setting = Resources.Load<GameObject>("Prefabs/Popup/PopupSetting").GetComponent<PopupSetting>();
        foreach (var b in new[] { setting.btn_BGM, setting.btn_Effect, setting.btn_Battery })
            if (b.GetComponent<UISprite>() == null) b.gameObject.AddComponent<UISprite>();
        foreach (var tip in new[] { "TIP_01", "TIP_02", "TIP_03" })
            Keys(Resources.Load<GameObject>("ForLoadingPopup/" + tip).transform.Find("Sub_Label").GetComponent<BTLabel>());
    }
}
