/*
 * Init stores the tutorial data and highlight callback, fills the text from tutorcode and
 * TutorialManager.missionCount, and switches on every object TutorialManager names for this data.
 * A tap ends the window once: it sets ended, switches the same objects off, closes the window and
 * then runs the end action. waitForTutorEnd lets a coroutine wait for that tap, and the static
 * helpers tell which side a pivot sits on.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The window of one type-2 tutorial: its text, with the named objects highlighted until the
/// window is tapped.
/// </summary>
public class TutorType2 : MonoBehaviour
{
	public BTLabel txt_Desc;

	TutorialData data;
	Action<string, bool> highlight;
	Action endAction;
	bool ended;

	public void Init(TutorialData _data, Action<string, bool> _highlight)
	{
		data = _data;
		highlight = _highlight;
		// Init clears any earlier end action, so setTutorialEndAction must be called after Init.
		endAction = null;
		ended = false;
		txt_Desc.Format(data.tutorcode, TutorialManager.missionCount);
		setHighlight(true);
	}

	void setHighlight(bool on)
	{
		// Without a callback nothing is highlighted, and the tutorial still works.
		if (highlight == null)
			return;
		foreach (string name in TutorialManager.getHighlightObjects(data))
			highlight(name, on);
	}

	public void setTutorialEndAction(Action a)
	{
		endAction = a;
	}

	public IEnumerator waitForTutorEnd()
	{
		while (!ended)
			yield return null;
	}

	void OnClick()
	{
		// Guards against a second tap closing again or running the end action twice.
		if (ended)
			return;
		ended = true;
		setHighlight(false);
		Singleton<PopupManager>.instance.Close(gameObject);
		if (endAction != null)
			endAction();
	}

	public static bool isLeft(UIWidget.Pivot p)
	{
		return p == UIWidget.Pivot.Left || p == UIWidget.Pivot.TopLeft || p == UIWidget.Pivot.BottomLeft;
	}

	public static bool isRight(UIWidget.Pivot p)
	{
		return p == UIWidget.Pivot.Right || p == UIWidget.Pivot.TopRight || p == UIWidget.Pivot.BottomRight;
	}

	public static bool isTop(UIWidget.Pivot p)
	{
		return p == UIWidget.Pivot.Top || p == UIWidget.Pivot.TopLeft || p == UIWidget.Pivot.TopRight;
	}

	public static bool isBottom(UIWidget.Pivot p)
	{
		return p == UIWidget.Pivot.Bottom || p == UIWidget.Pivot.BottomLeft || p == UIWidget.Pivot.BottomRight;
	}
}
