// The settings popups' templates (cached Resources.Load): the toggle buttons are sprites, which show on or off.
using UnityEngine;

public static partial class Scenes
{
    public static void SettingsPrefabs()
    {
        var setting = Resources.Load<GameObject>("Prefabs/Popup/PopupSetting").GetComponent<PopupSetting>();
        foreach (var b in new[] { setting.btn_BGM, setting.btn_Effect, setting.btn_Battery })
            if (b.GetComponent<UISprite>() == null) b.gameObject.AddComponent<UISprite>();
    }
}
