// Stand-in for NGUI's UIDragScrollView: passes the presses and drags UICamera sends to its object on to its scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnEnable()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (enabled && scrollView != null) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null) scrollView.Drag(delta);
	}
}
