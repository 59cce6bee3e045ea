// Stand-in for Unity's object model: Object, Component, GameObject, Transform, RectTransform (hierarchy kept in memory).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int nextId;
		internal int m_id = ++nextId;
		internal static int NewId() => ++nextId;
		internal string m_name = "";
		internal bool m_destroyed, m_dying;
		public virtual string name { get => m_name; set => m_name = value; }
		/// <summary>
		/// Gives the short type name, as in "Cube (GameObject)"; Unity's Object.ToString gives the
		/// full one, "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override int GetHashCode() => m_id;
		public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
		static bool Alive(Object o) => o is not null && !o.m_destroyed;
		public static bool operator ==(Object a, Object b) { bool x = Alive(a), y = Alive(b); return x && y ? ReferenceEquals(a, b) : x == y; }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		public static void Destroy(Object obj) => UnityHost.DestroyLater(obj, 0);
		public static void Destroy(Object obj, float t) => UnityHost.DestroyLater(obj, t);
		public static void DontDestroyOnLoad(Object target) { var go = target as GameObject ?? (target as Component)?.gameObject; if (go != null) go.m_keep = true; }
		public static T Instantiate<T>(T original) where T : Object => (T)UnityHost.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)UnityHost.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)UnityHost.Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)UnityHost.Clone(original, parent, false, position, rotation);
		public static Object FindObjectOfType(Type type) { foreach (var o in UnityHost.FindAll(type, false)) return o; return null; }
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}

	public class Component : Object
	{
		internal GameObject m_go;
		public GameObject gameObject => m_go;
		public Transform transform => m_go?.m_transform;
		public override string name { get => m_go?.m_name; set { if (m_go != null) m_go.m_name = value; } }
		public bool CompareTag(string tag) => m_go.CompareTag(tag);
		public T GetComponent<T>() => m_go.GetComponent<T>();
		public Component GetComponent(Type type) => m_go.GetComponent(type);
		public T[] GetComponents<T>() => m_go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => m_go.GetComponentsInParent<T>(includeInactive);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_comps = new List<Component>();
		internal Transform m_transform;
		internal bool m_active = true, m_inScene, m_keep, m_blank;
		internal int m_blankDepth;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene, bool rect = false)
		{
			m_name = name;
			m_inScene = inScene;
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_go = this;
			m_comps.Add(m_transform);
			UnityHost.Register(this);
		}

		public GameObject gameObject => this;
		public Transform transform => m_transform;
		public bool activeSelf => m_active;
		public bool activeInHierarchy => !m_destroyed && m_active && (m_transform.m_parent != null ? m_transform.m_parent.m_go.activeInHierarchy : m_inScene);
		internal bool activeLocal => m_active && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeLocal);
		public int layer { get; set; }
		/// <summary>
		/// Any string is taken as a tag here and null becomes "Untagged"; Unity throws when a tag
		/// is not defined in its tag manager.
		/// </summary>
		public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
		public bool CompareTag(string tag) => m_tag == tag;
		public void SetActive(bool value)
		{
			if (m_active == value) return;
			m_active = value;
			UnityHost.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => UnityHost.AddComponent(this, componentType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in m_comps) if (type.IsInstanceOfType(c)) return c;
			// On an object with m_blank set, a missing component goes to UnityHost.BlankAdd
			// instead of giving null, which is what Unity returns.
			return m_blank ? UnityHost.BlankAdd(this, type) : null;
		}
		public T[] GetComponents<T>() => m_comps.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<Component>();
			Collect(typeof(T), includeInactive, l);
			return l.ConvertAll(c => (T)(object)c).ToArray();
		}
		internal void Collect(Type type, bool includeInactive, List<Component> into)
		{
			if (!includeInactive && !activeLocal) return;
			foreach (var c in m_comps) if (type.IsInstanceOfType(c)) into.Add(c);
			foreach (var t in m_transform.m_children.ToArray()) t.m_go.Collect(type, includeInactive, into);
		}
		/// <summary>
		/// Components on inactive objects are found too; Unity's GetComponentInParent without
		/// includeInactive skips them.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (var t = m_transform; t != null; t = t.m_parent)
				foreach (var c in t.m_go.m_comps) if (c is T x) return x;
			return default;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			for (var t = m_transform; t != null; t = t.m_parent)
				if (includeInactive || t.m_go.activeLocal)
					foreach (var c in t.m_go.m_comps) if (c is T x) l.Add(x);
			return l.ToArray();
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!UnityHost.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) => UnityHost.FindByPath(name);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_pos, m_scale = Vector3.one;
		internal Quaternion m_rot = Quaternion.identity;

		public Vector3 localPosition { get => m_pos; set => m_pos = value; }
		public Quaternion localRotation { get => m_rot; set => m_rot = value; }
		public Vector3 localScale { get => m_scale; set => m_scale = value; }
		public Vector3 position { get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		public Quaternion rotation { get => m_parent == null ? m_rot : m_parent.rotation * m_rot; set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		internal Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
		public Vector3 TransformPoint(Vector3 p) { var v = m_pos + m_rot * Vector3.Scale(m_scale, p); return m_parent == null ? v : m_parent.TransformPoint(v); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(m_rot) * (p - m_pos);
			return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		public void Rotate(Vector3 eulers) => m_rot = m_rot * Quaternion.Euler(eulers);

		public Transform parent { get => m_parent; set => SetParent(value, true); }
		internal Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays) => UnityHost.Reparent(this, parent, worldPositionStays);
		internal bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }
		public Transform Find(string n)
		{
			var t = this;
			foreach (var seg in n.Split('/'))
			{
				if (seg.Length == 0) continue;
				var next = t.m_children.Find(c => c.m_go.m_name == seg);
				if (next == null)
				{
					// Only under an object with m_blank set does a missing segment go to
					// UnityHost.Blank; elsewhere the result is null, as in Unity.
					if (!t.m_go.m_blank) return null;
					next = UnityHost.Blank(seg, t).transform;
				}
				t = next;
			}
			return t;
		}
		public void SetAsLastSibling() { if (m_parent != null) { m_parent.m_children.Remove(this); m_parent.m_children.Add(this); } }
		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform { }
}
