// Stand-in for NGUI's UIScrollView: a drag (UI units) moves its transform and the opposite way its panel's clip offset; no momentum or bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	bool mPressed, mDragged, mStartKept;
	Vector3 mStartPos;

	public bool isDragging { get { return mPressed && mDragged; } }
	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Start() { KeepStart(); }

	void KeepStart()
	{
		if (mStartKept) return;
		mStartKept = true;
		mStartPos = transform.localPosition;
	}

	// Back to where the view started.
	public void ResetPosition()
	{
		KeepStart();
		MoveRelative(mStartPos - transform.localPosition);
	}

	// Content bounds are not measured, so there is nothing to recompute.
	public void InvalidateBounds() { }

	public void MoveRelative(Vector3 relative)
	{
		KeepStart();
		transform.localPosition += relative;
		UIPanel p = panel;
		p.clipOffset = p.clipOffset - new Vector2(relative.x, relative.y);
	}

	public void Press(bool pressed)
	{
		KeepStart();
		mPressed = pressed;
		if (!pressed) mDragged = false;
	}

	public void Drag(Vector2 delta)
	{
		mDragged = true;
		Vector3 d = delta;
		if (movement == Movement.Horizontal) d.y = 0f;
		else if (movement == Movement.Vertical) d.x = 0f;
		MoveRelative(d);
	}
}
