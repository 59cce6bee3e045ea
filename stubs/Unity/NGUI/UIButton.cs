// Stand-in for NGUI's UIButton: runs its onClick list on a click while enabled, with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	public static UIButton current;
	// The project's own NGUI change calls NGUIClickListener.prevClick/afterClick around a click; the host links them here.
	public static System.Action<UIButton> beforeClick, afterClick;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	string mNormalSprite;

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite s = NGUITools.Own<UISprite>(tweenTarget != null ? tweenTarget : gameObject);
			if (s != null) s.spriteName = value;
		}
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		if (beforeClick != null) beforeClick(this);
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
		if (afterClick != null) afterClick(this);
	}
}
