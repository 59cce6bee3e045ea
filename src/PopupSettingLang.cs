/*
 * Awake binds the four language buttons to Clicked_Language, which sets the Localizer locale
 * immediately, and binds Ok and Close to close with the action stored by Init. The actions are
 * read at click time, so Init may run after Awake, and close hands the chosen action to
 * PopupManager.Close with no delay.
 */
using System;
using UnityEngine;

/// <summary>
/// Language choice: a language button switches every label at once; Ok and Close end the choice.
/// </summary>
public class PopupSettingLang : MonoBehaviour
{
	public UIButton btn_EN;
	public UIButton btn_KR;
	public UIButton btn_JP;
	public UIButton btn_TW;
	public UIButton btn_Ok;
	public UIButton btn_Close;

	Action okAction;
	Action closeAction;

	void Awake()
	{
		btn_EN.onClick.Add(new EventDelegate(() => Clicked_Language(Localizer.Locale.EN)));
		btn_KR.onClick.Add(new EventDelegate(() => Clicked_Language(Localizer.Locale.KR)));
		btn_JP.onClick.Add(new EventDelegate(() => Clicked_Language(Localizer.Locale.JP)));
		btn_TW.onClick.Add(new EventDelegate(() => Clicked_Language(Localizer.Locale.TW)));
		btn_Ok.onClick.Add(new EventDelegate(() => close(okAction)));
		btn_Close.onClick.Add(new EventDelegate(() => close(closeAction)));
	}

	public void Init(Action _okAction, Action _closeAction)
	{
		okAction = _okAction;
		closeAction = _closeAction;
	}

	public void Clicked_Language(Localizer.Locale locale)
	{
		Singleton<Localizer>.instance.setLocale(locale);
	}

	void close(Action action)
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0f, action);
	}
}
