// Stand-in for NGUI's TweenAlpha: fades the widget or panel on its object (or below it) over the tween.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get { UIRect r = Target(); return r != null ? r.alpha : 1f; }
		set { UIRect r = Target(); if (r != null) r.alpha = value; }
	}

	UIRect Target()
	{
		UIRect r = NGUITools.Own<UIRect>(gameObject);
		if (r != null) return r;
		UIRect[] below = GetComponentsInChildren<UIRect>(true);
		return below.Length > 0 ? below[0] : null;
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}
