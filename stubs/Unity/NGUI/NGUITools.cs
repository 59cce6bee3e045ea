// Stand-in for NGUI's NGUITools: the hierarchy helpers the scripts call (add/destroy children, find in parents, activate).
using UnityEngine;

public static class NGUITools
{
	// Nearest T on go or its parents; never makes placeholder components.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : go.GetComponentInParent<T>();
	}

	// First T already on go; unlike GetComponent it never makes a placeholder component on a blank object.
	internal static T Own<T>(GameObject go) where T : class
	{
		T[] a = go.GetComponents<T>();
		return a.Length > 0 ? a[0] : null;
	}

	// A copy of prefab under parent with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.name = prefab.name;
		if (parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Children are detached at once and destroyed at the end of the frame.
	public static void DestroyChildren(this Transform t)
	{
		while (t.childCount > 0)
		{
			Transform c = t.GetChild(0);
			c.SetParent(null, false);
			Object.Destroy(c.gameObject);
		}
	}

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go != null) go.SetActive(state);
	}
}
