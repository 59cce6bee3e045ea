/*
 * Two consent toggles gate a completion callback. Agree-all ticks both, locks the toggles, waits
 * 0.5 s, then runs the callback and closes. If both are already ticked, it finishes at once.
 */
using System;
using UnityEngine;

public class PopupTermsOfUse : MonoBehaviour
{
	public GameObject agreeBtn0;

	public GameObject agreeBtn1;

	private bool agree0;

	private bool agree1;

	private bool doingEnd;

	private Action agreeEnd;

	/// <summary>
	/// Shows the initial toggle state; a later init call replaces the null callback.
	/// </summary>
	private void Awake()
	{
		init(null);
	}

	public void init(Action onAgreeEnd)
	{
		agreeEnd = onAgreeEnd;
		refreshBtns();
	}

	public void onAgree0Btn()
	{
		if (!doingEnd)
		{
			agree0 = !agree0;
			refreshBtns();
		}
	}

	public void onAgree1Btn()
	{
		if (!doingEnd)
		{
			agree1 = !agree1;
			refreshBtns();
		}
	}

	public void onAgreeAllBtn()
	{
		if (!doingEnd)
		{
			if (agree0 && agree1)
			{
				doEnd();
				return;
			}
			// doingEnd stops the toggles and a repeat agree-all from changing anything during the
			// 0.5 s delay.
			doingEnd = true;
			agree0 = true;
			agree1 = true;
			refreshBtns();
			Invoke("doEnd", 0.5f);
		}
	}

	public void doEnd()
	{
		if (agreeEnd != null)
		{
			agreeEnd();
		}
		Singleton<PopupManager>.instance.Close(base.gameObject);
	}

	public void refreshBtns()
	{
		agreeBtn0.SetActive(agree0);
		agreeBtn1.SetActive(agree1);
	}

	public void viewMore0()
	{
		string locURL = string.Format("https://terms.example/terms/?lang={0}&open=01", Singleton<Localizer>.instance.getCurrentLocale());
		Application.OpenURL(locURL);
	}

	public void viewMore1()
	{
		string locURL = string.Format("https://terms.example/terms/?lang={0}&open=02", Singleton<Localizer>.instance.getCurrentLocale());
		Application.OpenURL(locURL);
	}
}
