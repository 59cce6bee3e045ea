// Stand-in for NGUI's UIProgressBar: a 0..1 value that fills its foreground sprite and raises onChange; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			UIBasicSprite s = foregroundWidget as UIBasicSprite;
			if (s != null && s.type == UIBasicSprite.Type.Filled) s.fillAmount = v;
			UIProgressBar prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}
