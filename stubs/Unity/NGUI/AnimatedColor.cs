// Stand-in for NGUI's AnimatedColor: an animatable colour copied to the widget on its object each frame.
using UnityEngine;

public class AnimatedColor : MonoBehaviour
{
	public Color color = Color.white;

	void LateUpdate()
	{
		UIWidget w = NGUITools.Own<UIWidget>(gameObject);
		if (w != null) w.color = color;
	}
}
