// Stand-in for NGUI's AnimatedAlpha: an animatable alpha copied to the widget or panel on its object each frame.
using UnityEngine;

public class AnimatedAlpha : MonoBehaviour
{
	public float alpha = 1f;

	void LateUpdate()
	{
		UIWidget w = NGUITools.Own<UIWidget>(gameObject);
		if (w != null) w.alpha = alpha;
		UIPanel p = NGUITools.Own<UIPanel>(gameObject);
		if (p != null) p.alpha = alpha;
	}
}
