// Stand-in for NGUI's UICamera: the event sequence of a touch (press, release, click, drag) sent to an object by the host; nothing is ray-cast.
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

	// A press on go, a drag by delta (UI units) and the release; a scroll view above go follows the drag.
	public static void Drag(GameObject go, Vector2 delta)
	{
		MouseOrTouch t = Begin(go);
		if (t == null) return;
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(go);
		if (sv != null) sv.Press(true);
		t.dragStarted = true;
		t.delta = delta;
		t.totalDelta = delta;
		Send(go, "OnDragStart", null);
		Send(go, "OnDrag", delta);
		if (sv != null) sv.Drag(delta);
		Send(go, "OnDragEnd", null);
		if (sv != null) sv.Press(false);
		End(go);
	}
}
