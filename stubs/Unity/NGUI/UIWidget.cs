// Stand-in for NGUI's UIWidget: holds colour, alpha, size, pivot and depth of a UI element; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth;
	int mWidth = 100, mHeight = 100;
	UIDrawCall mDrawCall;

	public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }
	public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }
	public Vector2 localSize { get { return new Vector2(width, height); } }

	public override float alpha { get { return color.a; } set { Color c = color; c.a = Mathf.Clamp01(value); color = c; } }

	// Offset of the pivot inside the rectangle: x 0 = left .. 1 = right, y 0 = bottom .. 1 = top.
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)pivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * width, y0 = -po.y * height, x1 = x0 + width, y1 = y0 + height;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	public UIDrawCall drawCall
	{
		get
		{
			if (mDrawCall == null) mDrawCall = new UIDrawCall();
			return mDrawCall;
		}
	}

	public virtual void MakePixelPerfect() { }

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// x, y is the bottom-left corner in the parent's space; the widget is moved so its pivot lands accordingly.
	public void SetRect(float x, float y, float w, float h)
	{
		Vector2 po = pivotOffset;
		width = Mathf.RoundToInt(w);
		height = Mathf.RoundToInt(h);
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(x + po.x * w, y + po.y * h, p.z);
	}

	// Bounds of the widget's rectangle in its own local space.
	public virtual Bounds CalculateBounds()
	{
		Vector2 po = pivotOffset;
		Vector3 size = new Vector3(width, height, 0f);
		Vector3 center = new Vector3((0.5f - po.x) * width, (0.5f - po.y) * height, 0f);
		return new Bounds(center, size);
	}
}
