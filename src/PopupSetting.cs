/*
 * Awake wires each button to its handler once; Init and every toggle then call refresh, which
 * repaints the toggle sprites from SoundManager's flags and the stored SaveBattery value, so the
 * buttons show the saved state rather than a local copy. The sound toggles go through
 * SoundManager's setters and, when switching on, play music or a tap. The language button only
 * opens PopupSettingLang, with no ok or close action.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Settings: background music and effect sound on/off (SoundManager saves them), battery saving
/// (30 instead of 60 frames a second, saved as "SaveBattery") and the language.
/// </summary>
public class PopupSetting : MonoBehaviour
{
	public static string shareURL = "http://127.0.0.1/share";

	public UIButton btn_BGM;
	public UIButton btn_Effect;
	public UIButton btn_Battery;
	public UIButton btn_Language;
	public UIButton btn_Close;

	void Awake()
	{
		btn_BGM.onClick.Add(new EventDelegate(Clicked_BGM));
		btn_Effect.onClick.Add(new EventDelegate(Clicked_Effect));
		btn_Battery.onClick.Add(new EventDelegate(Clicked_Battery));
		btn_Language.onClick.Add(new EventDelegate(Clicked_Language));
		btn_Close.onClick.Add(new EventDelegate(Clicked_Close));
	}

	public void Init()
	{
		refresh();
	}

	void refresh()
	{
		SoundManager sound = Singleton<SoundManager>.instance;
		btn_BGM.normalSprite = sound.bgmEnable ? "toggle_on" : "toggle_off";
		btn_Effect.normalSprite = sound.sfxEnable ? "toggle_on" : "toggle_off";
		// Any stored value other than 1 counts as off.
		btn_Battery.normalSprite = PlayerPrefs.GetInt("SaveBattery", 0) == 1 ? "toggle_on" : "toggle_off";
	}

	public void Clicked_BGM()
	{
		SoundManager sound = Singleton<SoundManager>.instance;
		sound.setBgmEnable(!sound.bgmEnable);
		if (sound.bgmEnable)
			sound.PlayBGM();
		refresh();
	}

	public void Clicked_Effect()
	{
		SoundManager sound = Singleton<SoundManager>.instance;
		sound.setSfxEnable(!sound.sfxEnable);
		if (sound.sfxEnable)
			sound.PlaySound("tap");
		refresh();
	}

	public void Clicked_Battery()
	{
		// Flips between 0 and 1; a missing key reads as 0, so the first tap turns saving on.
		int saveBattery = PlayerPrefs.GetInt("SaveBattery", 0) == 1 ? 0 : 1;
		PlayerPrefs.SetInt("SaveBattery", saveBattery);
		// The new rate applies at once, and the stored value is what refresh reads back.
		Application.targetFrameRate = saveBattery == 1 ? 30 : 60;
		refresh();
	}

	public void Clicked_Language()
	{
		PopupSettingLang popup = Singleton<PopupManager>.instance.Open<PopupSettingLang>();
		popup.Init(null, null);
	}

	public void Clicked_Close()
	{
		Singleton<PopupManager>.instance.Close(gameObject);
	}

	/// <summary>
	/// Shares the invitation address after the frame that asked for it.
	/// </summary>
	public static IEnumerator delayedShare(string url)
	{
		// Waiting for the end of the frame lets the current frame finish before the address is
		// opened.
		yield return new WaitForEndOfFrame();
		Application.OpenURL(url);
	}
}
