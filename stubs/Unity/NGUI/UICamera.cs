// Stand-in for NGUI's UICamera: the event sequence of a touch (press, release, click, drag), a tap sent to an object by the host, the mouse to the drag handler under it.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject pressed;
		public GameObject current;
		public bool dragStarted;
	}

	public static UICamera current;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static Vector3 lastWorldPosition;
	public static GameObject hoveredObject;
	public static GameObject selectedObject;

	public static bool IsPressed(GameObject go)
	{
		return go != null && currentTouch != null && currentTouch.pressed == go;
	}

	// What a touch on go sends, or null when a disabled button on it would have let the touch through.
	static MouseOrTouch Begin(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return null;
		foreach (UIButton b in go.GetComponents<UIButton>())
			if (!b.isEnabled) return null;
		if (current == null) current = FindObjectOfType<UICamera>();
		lastWorldPosition = go.transform.position;
		hoveredObject = go;
		currentTouchID = -1;
		currentTouch = new MouseOrTouch { pressed = go, current = go };
		Send(go, "OnPress", true);
		return currentTouch;
	}

	static void End(GameObject go)
	{
		if (go != null) Send(go, "OnPress", false);
		currentTouch = null;
		currentTouchID = -1;
	}

	static void Send(GameObject go, string msg, object arg)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (arg == null) go.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
	}

	// A press and release on go followed by a click, as a tap on its collider gives.
	public static void Tap(GameObject go)
	{
		MouseOrTouch t = Begin(go);
		if (t == null) return;
		End(go);
		selectedObject = go;
		currentTouch = t;
		Send(go, "OnClick", null);
		currentTouch = null;
	}

	// The mouse (the host's touch) as UICamera handles it: a press on the object under it, past the drag threshold
	// OnDragStart and OnDrag(delta) to that object each frame it moves, then OnDragEnd and the release.
	const float DragThreshold = 4f;
	MouseOrTouch mTouch;
	Vector3 mLast;

	void Update()
	{
		if (Input.GetMouseButtonDown(0) && (currentTouch == null || currentTouch.pressed == null))
		{
			mLast = Input.mousePosition;
			mTouch = Begin(Raycast(mLast));
		}
		if (mTouch == null) return;
		currentTouch = mTouch;
		Vector2 delta = Input.mousePosition - mLast;
		mLast = Input.mousePosition;
		if (delta != Vector2.zero)
		{
			mTouch.delta = delta;
			mTouch.totalDelta += delta;
			if (!mTouch.dragStarted && mTouch.totalDelta.magnitude > DragThreshold)
			{
				mTouch.dragStarted = true;
				mTouch.delta = mTouch.totalDelta;
				Send(mTouch.pressed, "OnDragStart", null);
			}
			if (mTouch.dragStarted) Send(mTouch.pressed, "OnDrag", mTouch.delta);
		}
		if (!Input.GetMouseButtonUp(0)) return;
		if (mTouch.dragStarted) Send(mTouch.pressed, "OnDragEnd", null);
		End(mTouch.pressed);
		mTouch = null;
	}

	// The object under a screen point. Widgets have no size here (no layout), so what a touch can hit is a drag handler:
	// the UIDragScrollView of the topmost panel whose clipping region holds the point (the UI root's units, as NGUI lays them).
	static GameObject Raycast(Vector3 pos)
	{
		GameObject hit = null;
		int depth = int.MinValue;
		foreach (UIDragScrollView d in UnityHost.FindAll(typeof(UIDragScrollView), false))
		{
			UIPanel p = NGUITools.FindInParents<UIPanel>(d.gameObject);
			UIRoot root = NGUITools.FindInParents<UIRoot>(d.gameObject);
			if (p == null || root == null || p.depth < depth) continue;
			float s = (float)root.manualHeight / Screen.height;
			Vector3 at = p.transform.InverseTransformPoint(root.transform.TransformPoint(new Vector3((pos.x - Screen.width * 0.5f) * s, (pos.y - Screen.height * 0.5f) * s)));
			Vector4 r = p.finalClipRegion;
			if (Mathf.Abs(at.x - r.x) > r.z * 0.5f || Mathf.Abs(at.y - r.y) > r.w * 0.5f) continue;
			hit = d.gameObject;
			depth = p.depth;
		}
		return hit;
	}
}
