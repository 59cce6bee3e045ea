// Stand-in for NGUI's UIPanel: holds alpha, depth, sorting order and the clipping region with its offset; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
	public delegate void OnClippingMoved(UIPanel panel);

	public OnClippingMoved onClipMove;
	public Clipping clipping = Clipping.None;
	// Centre (x, y) and size (z, w) of the clipping rectangle in the panel's space; the screen when not clipping.
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 720f, 1280f);
	public int depth;
	public int sortingOrder;
	float mAlpha = 1f;
	Vector2 mClipOffset;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	public Vector4 finalClipRegion { get { return new Vector4(baseClipRegion.x + mClipOffset.x, baseClipRegion.y + mClipOffset.y, baseClipRegion.z, baseClipRegion.w); } }

	public override Vector3[] worldCorners
	{
		get
		{
			Vector4 r = finalClipRegion;
			float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	public void Refresh() { }
}
