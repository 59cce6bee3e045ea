// Stand-in for Unity's player loop and engine internals: the host's driver (frames, clock, scenes, input) plus life cycle, coroutines, Destroy/Instantiate and blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Drives a single-threaded imitation of Unity's player loop from static state. Each Frame
	/// advances a simulated clock and the queued input, and loads a queued scene through its
	/// registered builder. It then sends Start, Update, due Invokes, coroutine steps, LateUpdate
	/// and end-of-frame coroutine steps, and finally runs the destroys that are due. Life-cycle
	/// messages are found by reflection and called by name, with their exceptions logged. While a
	/// scene builder runs, the suspend counter holds back Awake/OnEnable and the filling of blank
	/// placeholders until the whole scene exists, and Reset clears all state except the registered
	/// scenes.
	/// </summary>
	public static class UnityHost
	{
		// ---- settings ----
		public static string DataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "run", "data");
		public static int ScreenWidth = Env("UNITY_SCREEN_WIDTH", 720), ScreenHeight = Env("UNITY_SCREEN_HEIGHT", 1280);
		public static bool QuitRequested;
		public static string LastOpenedURL;
		public static string ActiveScene { get; private set; }
		static int Env(string n, int d) => int.TryParse(Environment.GetEnvironmentVariable(n), out int v) ? v : d;

		// ---- state ----
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Inv> invokes = new List<Inv>();
		static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
		static readonly List<AsyncOperation> nextFrameOps = new List<AsyncOperation>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static string pendingScene;
		static AsyncOperation pendingOp;
		static int suspend;
		static readonly List<Component> pendingFill = new List<Component>();
		class Inv { public MonoBehaviour mb; public string method; public double at; public int frame; public bool dead; }

		// ---- input ----
		static readonly Queue<(Vector3 pos, bool down)> mouseQueue = new Queue<(Vector3, bool)>();
		static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
		internal static Vector3 MousePos;
		internal static bool MouseHeld, MouseDown, MouseUp, TouchActive;
		internal static HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>(), KeysUp = new HashSet<KeyCode>();

		// ---- driver ----
		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		public static IEnumerable<GameObject> RootObjects
		{
			get { foreach (var g in objects.ToArray()) if (!g.m_destroyed && g.m_inScene && g.m_transform.m_parent == null) yield return g; }
		}
		/// <summary>Feeds the mouse (and touchCount): each call is one state, consumed one per frame.</summary>
		public static void SetMouse(Vector3 screenPos, bool down) => mouseQueue.Enqueue((screenPos, down));
		/// <summary>The key goes down next frame and up (GetKeyUp) the frame after.</summary>
		public static void PressKey(KeyCode key) => pendingKeys.Add(key);
		/// <summary>Sends OnApplicationPause(paused) to every MonoBehaviour.</summary>
		public static void Pause(bool paused)
		{
			foreach (var mb in behaviours.ToArray()) if (Live(mb)) CallMethod(mb, "OnApplicationPause", paused, out _);
		}
		/// <summary>Sends OnApplicationQuit to every MonoBehaviour, as Unity does when the application closes (Frame does it after Application.Quit).</summary>
		public static void ApplicationQuit()
		{
			foreach (var mb in behaviours.ToArray()) if (Live(mb)) CallMethod(mb, "OnApplicationQuit", null, out _);
		}
		/// <summary>A placeholder object standing for part of a scene or prefab: its missing parts appear on first use.</summary>
		public static GameObject Blank(string name, Transform parent = null)
		{
			var g = new GameObject(name, true) { m_blank = true };
			if (parent != null) Reparent(g.m_transform, parent, false);
			return g;
		}

		static readonly List<Task> requests = new List<Task>();
		static bool realtime;
		/// <summary>Frames not paced to the real clock wait for this task first (WWW registers its requests here).</summary>
		public static void TrackRequest(Task t) { lock (requests) requests.Add(t); }
		static void AwaitRequests()
		{
			Task[] l;
			lock (requests) { requests.RemoveAll(t => t.IsCompleted); l = requests.ToArray(); }
			// Unpaced frames (tests) wait for requests in flight, so a local server's answer comes within a frame.
			if (l.Length > 0 && !realtime) Task.WaitAll(l, TimeSpan.FromSeconds(30));
		}

		/// <summary>Runs one frame: clock, input, scene load, Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, destroys.</summary>
		public static void Frame()
		{
			AwaitRequests();
			// Each frame advances the clock by a fixed step of 1/targetFrameRate seconds (1/30,
			// about 0.0333, when unset), not by measured time as Unity does, and FixedUpdate is
			// never sent.
			float step = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
			Time.m_frame++;
			Time.m_unscaledDelta = step;
			Time.m_unscaledTime += step;
			Time.m_real += step;
			Time.m_delta = step * Time.timeScale;
			Time.m_time += Time.m_delta;
			AdvanceInput();
			if (pendingScene != null) LoadPendingScene();
			var ops = nextFrameOps.ToArray();
			nextFrameOps.Clear();
			foreach (var op in ops) op.Finish();

			var snap = behaviours.ToArray();
			foreach (var mb in snap)
				if (Live(mb) && mb.m_onEnabled && !mb.m_started) { mb.m_started = true; Call(mb, "Start"); }
			foreach (var mb in snap)
				if (Live(mb) && mb.m_onEnabled && mb.m_started) Call(mb, "Update");
			RunInvokes();
			foreach (var co in coroutines.ToArray())
				if (!co.m_done && !co.m_endOfFrame && Ready(co)) Step(co);
			foreach (var mb in snap)
				if (Live(mb) && mb.m_onEnabled && mb.m_started) Call(mb, "LateUpdate");
			foreach (var co in coroutines.ToArray())
				if (!co.m_done && co.m_endOfFrame) Step(co);
			coroutines.RemoveAll(c => c.m_done);
			var due = destroyQueue.FindAll(d => d.at <= Time.m_time + 1e-6);
			destroyQueue.RemoveAll(d => d.at <= Time.m_time + 1e-6);
			foreach (var d in due) DestroyNow(d.obj);
			if (QuitRequested && !quitSent) { quitSent = true; ApplicationQuit(); }
		}
		static bool quitSent;

		/// <summary>Runs frames until this much unscaled simulated time has passed, not paced to the real clock (for tests).</summary>
		public static void Run(float seconds)
		{
			double end = Time.m_unscaledTime + seconds - 1e-6;
			while (Time.m_unscaledTime < end) Frame();
		}

		/// <summary>Runs frames for this long (at least one frame), paced to the real clock.</summary>
		public static void RunRealtime(float seconds)
		{
			double end = Time.m_unscaledTime + seconds - 1e-6;
			// Frames run unpaced before (tests) don't make the clock wait for the real time to catch up.
			if ((Time.m_unscaledTime - anchorSim) - (clock.Elapsed.TotalSeconds - anchorReal) > 0.1) { anchorSim = Time.m_unscaledTime; anchorReal = clock.Elapsed.TotalSeconds; }
			realtime = true;
			try
			{
				do
				{
					Frame();
					double ahead = (Time.m_unscaledTime - anchorSim) - (clock.Elapsed.TotalSeconds - anchorReal);
					if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
					else if (ahead < -0.25) { anchorSim = Time.m_unscaledTime; anchorReal = clock.Elapsed.TotalSeconds; }
				} while (Time.m_unscaledTime < end);
			}
			finally { realtime = false; }
		}
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double anchorSim, anchorReal;

		/// <summary>Destroys every object and clears the clock, input, loads and caches, and starts Random's sequence again; registered scenes stay.</summary>
		public static void Reset()
		{
			suspend = 0;
			// OnDestroy handlers may make new objects (lazy singletons): sweep a few times, then drop the rest silently.
			for (int pass = 0; pass < 4 && objects.Count > 0; pass++)
				foreach (var g in objects.ToArray()) if (!g.m_destroyed && g.m_transform.m_parent == null) DestroyGameObject(g);
			foreach (var g in objects) { g.m_destroyed = true; foreach (var c in g.m_comps) c.m_destroyed = true; }
			objects.Clear(); pendingFill.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); nextFrameOps.Clear(); resources.Clear();
			pendingScene = null; pendingOp = null; ActiveScene = null; suspend = 0; anchorSim = 0; anchorReal = clock.Elapsed.TotalSeconds;
			lock (requests) requests.Clear();
			Time.m_time = Time.m_unscaledTime = Time.m_real = 0; Time.m_delta = Time.m_unscaledDelta = 0; Time.m_frame = 0; Time.timeScale = 1;
			Application.targetFrameRate = -1;
			mouseQueue.Clear(); pendingKeys.Clear(); KeysHeld.Clear(); KeysUp.Clear();
			MousePos = Vector3.zero; MouseHeld = MouseDown = MouseUp = TouchActive = false;
			QuitRequested = quitSent = false; LastOpenedURL = null;
			// Random's sequence went on from start to start, so each start's rolls (a 1% skill turn at a stage start) hung on all the runs before it.
			Random.InitState(0);
			PlayerPrefs.Unload();
			AssetBundle.ResetAll();
		}

		static void AdvanceInput()
		{
			bool want = MouseHeld;
			if (mouseQueue.Count > 0) { var s = mouseQueue.Dequeue(); MousePos = s.pos; want = s.down; }
			MouseDown = want && !MouseHeld;
			MouseUp = !want && MouseHeld;
			MouseHeld = want;
			TouchActive = MouseHeld || MouseUp;
			var held = new HashSet<KeyCode>(pendingKeys);
			pendingKeys.Clear();
			KeysUp = new HashSet<KeyCode>(KeysHeld); KeysUp.ExceptWith(held);
			KeysHeld = held;
		}

		// ---- scenes ----
		internal static void QueueScene(string name, AsyncOperation op)
		{
			pendingOp?.Finish();
			pendingScene = name;
			pendingOp = op;
		}

		static void LoadPendingScene()
		{
			string name = pendingScene;
			var op = pendingOp;
			pendingScene = null; pendingOp = null;
			foreach (var g in objects.ToArray())
				if (!g.m_destroyed && g.m_inScene && !g.m_keep && g.m_transform.m_parent == null) DestroyGameObject(g);
			ActiveScene = name;
			// Unity keeps the current scene when a name is not in the build, but this stub has
			// already destroyed the old roots and made the unknown name the active scene before it
			// logs the error.
			if (!scenes.TryGetValue(name, out var build))
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			else
			{
				suspend++;
				try
				{
					build();
					// Serialized references are filled once the whole scene exists, so they can point at what the builder made.
					while (pendingFill.Count > 0)
					{
						var l = pendingFill.ToArray();
						pendingFill.Clear();
						foreach (var c in l) if (!c.m_destroyed) FillBlank(c);
					}
				}
				catch (Exception e) { Debug.LogException(e); }
				finally { suspend--; pendingFill.Clear(); }
				foreach (var g in RootObjects) RefreshTree(g);
			}
			op?.Finish();
		}

		// ---- objects ----
		internal static void Register(GameObject g) => objects.Add(g);
		static bool Live(Component c) => !c.m_destroyed && c.m_go != null && !c.m_go.m_destroyed;

		internal static List<Object> FindAll(Type type, bool includeInactive)
		{
			var l = new List<Object>();
			foreach (var g in objects.ToArray())
			{
				if (g.m_destroyed || !(includeInactive ? Root(g).m_inScene : g.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(g)) l.Add(g);
				foreach (var c in g.m_comps) if (type.IsInstanceOfType(c)) l.Add(c);
			}
			return l;
		}
		static GameObject Root(GameObject g) => g.m_transform.root.m_go;

		internal static GameObject FindByPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var segs = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (segs.Length == 0) return null;
			foreach (var g in objects.ToArray())
			{
				if (g.m_destroyed || g.m_name != segs[segs.Length - 1] || !g.activeInHierarchy) continue;
				var t = g.m_transform;
				int i = segs.Length - 2;
				for (; i >= 0; i--) { t = t.m_parent; if (t == null || t.m_go.m_name != segs[i]) break; }
				if (i < 0 && (!path.StartsWith("/") || t.m_parent == null)) return g;
			}
			return null;
		}

		internal static void Reparent(Transform t, Transform parent, bool worldStays)
		{
			if (parent == t.m_parent) return;
			if (parent != null && parent.IsChildOf(t)) { Debug.LogError("Can't parent a transform to its own child."); return; }
			var wp = t.position; var wr = t.rotation; var ws = t.lossyScale;
			bool inScene = Root(t.m_go).m_inScene;
			t.m_parent?.m_children.Remove(t);
			t.m_parent = parent;
			if (parent != null) parent.m_children.Add(t); else t.m_go.m_inScene = inScene;
			if (worldStays)
			{
				t.position = wp; t.rotation = wr;
				var ps = parent != null ? parent.lossyScale : Vector3.one;
				t.m_scale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
			}
			RefreshTree(t.m_go);
		}

		internal static Component AddComponent(GameObject go, Type t)
		{
			if (typeof(Transform).IsAssignableFrom(t)) return t.IsInstanceOfType(go.m_transform) ? go.m_transform : null;
			if (t.IsAbstract || t.IsInterface || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("AddComponent: can't add " + t.Name); return null; }
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (!go.m_comps.Exists(r.m_Type0.IsInstanceOfType)) AddComponent(go, r.m_Type0);
			Component c;
			try { c = (Component)Activator.CreateInstance(t, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			c.m_go = go;
			go.m_comps.Add(c);
			if (go.m_blank) { if (suspend > 0) pendingFill.Add(c); else FillBlank(c); }
			RefreshComponent(c);
			return c;
		}

		// ---- life cycle ----
		internal static void RefreshTree(GameObject go)
		{
			if (suspend > 0) return;
			foreach (var c in go.m_comps.ToArray()) RefreshComponent(c);
			foreach (var t in go.m_transform.m_children.ToArray()) RefreshTree(t.m_go);
		}

		internal static void RefreshComponent(Component c)
		{
			if (suspend > 0 || !(c is MonoBehaviour mb) || mb.m_destroyed || mb.m_dying || mb.m_go.m_dying) return;
			var go = mb.m_go;
			bool act = go.activeInHierarchy;
			if (act && !mb.m_awoken)
			{
				mb.m_awoken = true;
				behaviours.Add(mb);
				Call(mb, "Awake");
				if (!Live(mb)) return;
				act = go.activeInHierarchy;
			}
			bool on = act && mb.m_enabled && mb.m_awoken;
			if (on != mb.m_onEnabled) { mb.m_onEnabled = on; Call(mb, on ? "OnEnable" : "OnDisable"); }
			if (!act) StopCoroutines(mb, co => true);
		}

		internal static void DestroyLater(Object o, float t)
		{
			if (o is null || o.m_destroyed) return;
			destroyQueue.Add((o, Time.m_time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.m_destroyed || o.m_dying) return;
			if (o is GameObject g) DestroyGameObject(g);
			else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (o is Component c) DestroyComponent(c);
			else o.m_destroyed = true;
		}

		static void DestroyGameObject(GameObject g)
		{
			var all = new List<GameObject>();
			void Collect(GameObject x) { if (x.m_dying || x.m_destroyed) return; x.m_dying = true; all.Add(x); foreach (var t in x.m_transform.m_children.ToArray()) Collect(t.m_go); }
			Collect(g);
			foreach (var x in all)
				foreach (var c in x.m_comps.ToArray())
					if (c is MonoBehaviour mb && mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
			foreach (var x in all)
				foreach (var c in x.m_comps.ToArray()) { c.m_dying = true; if (c is MonoBehaviour mb) Finish(mb); }
			g.m_transform.m_parent?.m_children.Remove(g.m_transform);
			foreach (var x in all)
			{
				x.m_destroyed = true;
				foreach (var c in x.m_comps) c.m_destroyed = true;
				objects.Remove(x);
			}
		}

		static void DestroyComponent(Component c)
		{
			c.m_dying = true;
			if (c is MonoBehaviour mb)
			{
				if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
				Finish(mb);
			}
			c.m_destroyed = true;
			c.m_go.m_comps.Remove(c);
		}

		static void Finish(MonoBehaviour mb)
		{
			StopCoroutines(mb, co => true);
			CancelInvoke(mb, null);
			if (mb.m_awoken) Call(mb, "OnDestroy");
			behaviours.Remove(mb);
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
		static MethodInfo[] Methods(Type t, string name)
		{
			if (methodCache.TryGetValue((t, name), out var m)) return m;
			var l = new List<MethodInfo>();
			for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(object); x = x.BaseType)
				foreach (var mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition && !l.Exists(o => o.GetBaseDefinition() == mi.GetBaseDefinition())) l.Add(mi);
			return methodCache[(t, name)] = l.ToArray();
		}

		/// <summary>Calls a message method by name (any visibility); exceptions are logged as Unity does.</summary>
		internal static object CallMethod(Component c, string name, object arg, out bool found)
		{
			found = false;
			MethodInfo pick = null;
			foreach (var m in Methods(c.GetType(), name))
			{
				var ps = m.GetParameters();
				if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { pick = m; break; }
				if (ps.Length == 0 && (pick == null || arg == null)) { pick = m; if (arg == null) break; }
			}
			if (pick == null) return null;
			found = true;
			try { return pick.Invoke(c, pick.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		static void Call(MonoBehaviour mb, string name)
		{
			if (CallMethod(mb, name, null, out _) is IEnumerator e && Live(mb) && mb.m_go.activeInHierarchy) StartCoroutine(mb, e, name);
		}

		internal static bool SendMessage(GameObject g, string name, object value)
		{
			if (!g.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in g.m_comps.ToArray())
				if (c is MonoBehaviour mb && Live(mb)) { CallMethod(mb, name, value, out bool f); any |= f; }
			return any;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!Live(mb) || !mb.m_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_owner = mb, m_method = method };
			co.m_stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (var co in coroutines) if (co.m_owner == mb && !co.m_done && which(co)) co.m_done = true;
		}

		static bool Ready(Coroutine co)
		{
			if (!Live(co.m_owner)) { co.m_done = true; return false; }
			try { return co.m_wait == null || co.m_wait(); }
			catch (Exception e) { Debug.LogException(e); co.m_done = true; return false; }
		}

		static void Step(Coroutine co)
		{
			co.m_wait = null;
			co.m_endOfFrame = false;
			while (!co.m_done)
			{
				var top = co.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.m_done = true; return; }
				if (co.m_done) return;
				if (!more)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0) { co.m_done = true; return; }
					continue;
				}
				int frame = Time.m_frame;
				switch (top.Current)
				{
					case WaitForSeconds w: { double until = Time.m_time + w.m_seconds; co.m_wait = () => Time.m_time + 1e-6 >= until; return; }
					case WaitForEndOfFrame _: co.m_endOfFrame = true; return;
					case Coroutine c: if (c.m_done) continue; co.m_wait = () => c.m_done; return;
					case AsyncOperation op: co.m_wait = () => op.isDone; return;
					case IEnumerator e: co.m_stack.Push(e); continue;
					default: co.m_wait = () => Time.m_frame > frame; return;
				}
			}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float time) =>
			invokes.Add(new Inv { mb = mb, method = method, at = Time.m_time + time, frame = Time.m_frame });
		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			foreach (var i in invokes) if (i.mb == mb && (method == null || i.method == method)) i.dead = true;
			invokes.RemoveAll(i => i.dead);
		}
		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (i.dead || i.at > Time.m_time + 1e-6 || i.frame >= Time.m_frame) continue;
				i.dead = true;
				if (!Live(i.mb)) continue;
				CallMethod(i.mb, i.method, null, out bool found);
				if (!found) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.method + " couldn't be called.");
			}
			invokes.RemoveAll(i => i.dead);
		}

		internal static void CompleteNextFrame(AsyncOperation op) { op.m_progress = 0.5f; nextFrameOps.Add(op); }

		// ---- serialized fields ----
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
		static bool StandIn(Type t) => t.Assembly == typeof(Object).Assembly;

		/// <summary>Fields Unity would serialize (public or [SerializeField]); for the stand-ins' own components, all their state.</summary>
		static FieldInfo[] SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var r)) return r;
			var l = new List<FieldInfo>();
			for (var t = type; t != null && !IsCore(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (StandIn(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))) l.Add(f);
				}
			return fieldCache[type] = l.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
			return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) || StandIn(t) && t.IsSerializable;
		}

		// ---- Instantiate ----
		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.m_go;
			if (src == null)
			{
				var copy = (Object)memberwise.Invoke(original, null);
				copy.m_id = Object.NewId();
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(src, map);
			root.m_name = src.m_name + "(Clone)";
			foreach (var kv in map)
				if (kv.Key is Component c && !(c is Transform))
					foreach (var f in SerializedFields(c.GetType())) f.SetValue(kv.Value, CopyValue(f.GetValue(c), map, 0));
			var rt = root.m_transform;
			if (parent != null) Reparent(rt, parent, worldStays);
			if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot ?? Quaternion.identity; }
			if (parent == null) { root.m_inScene = true; RefreshTree(root); }
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.m_name, false, src.m_transform is RectTransform)
			{ m_active = src.m_active, layer = src.layer, tag = src.tag, m_blank = src.m_blank, m_blankDepth = src.m_blankDepth };
			map[src] = g;
			Transform st = src.m_transform, gt = g.m_transform;
			map[st] = gt;
			gt.m_pos = st.m_pos; gt.m_rot = st.m_rot; gt.m_scale = st.m_scale;
			foreach (var c in src.m_comps)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component n;
				try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
				catch (TargetInvocationException e) { throw e.InnerException ?? e; }
				n.m_go = g;
				if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
				g.m_comps.Add(n);
				map[c] = n;
			}
			foreach (var ch in src.m_transform.m_children)
			{
				var cg = CloneTree(ch.m_go, map);
				cg.m_transform.m_parent = gt;
				gt.m_children.Add(cg.m_transform);
			}
			return g;
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Array a:
					{
						var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
						for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
						return n;
					}
			}
			var t = v.GetType();
			if (t.IsValueType || depth > 8 || v is Delegate) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) n.Add(CopyValue(x, map, depth + 1));
				return n;
			}
			if (v is IDictionary d && StandIn(t) == false && t.GetConstructor(Type.EmptyTypes) != null)
			{
				var n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) n[e.Key] = CopyValue(e.Value, map, depth + 1);
				return n;
			}
			// Nested [Serializable] objects are copied field by field, including private fields
			// without [SerializeField] and fields of types Unity does not serialize, whereas
			// Unity's Instantiate copies only the public and [SerializeField] fields its
			// serializer keeps.
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
			{
				var n = RuntimeHelpers.GetUninitializedObject(t);
				var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				ctor?.Invoke(n, null);
				for (var x = t; x != null && x != typeof(object); x = x.BaseType)
					foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}

		// ---- blank placeholders ----
		const int MaxFillDepth = 6;

		/// <summary>Gives a component asked of a blank object, adding it on first use.</summary>
		internal static Component BlankAdd(GameObject go, Type type)
		{
			// A blank object answers a request for a missing component by adding it, where Unity's
			// GetComponent would give null. Only Transform, abstract and interface types, and a
			// second game script on an object that already has one, get null here.
			if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || typeof(Transform).IsAssignableFrom(type)) return null;
			// A blank object that already carries one of the game's scripts (a prefab's root) held no other: type tests see null.
			if (!StandIn(type) && go.m_comps.Exists(c => !StandIn(c.GetType()))) return null;
			return AddComponent(go, type);
		}

		/// <summary>A component on a blank object gets what its prefab would hold: empty arrays/lists/strings, and blank children for null object references.</summary>
		static void FillBlank(Component c)
		{
			var go = c.m_go;
			if (StandIn(c.GetType())) return;
			foreach (var f in SerializedFields(c.GetType()))
			{
				var ft = f.FieldType;
				var cur = f.GetValue(c);
				if (cur is Object o ? o : cur != null) continue;
				if (ft == typeof(string)) { f.SetValue(c, ""); continue; }
				if (ft.IsArray) { f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0)); continue; }
				if (ft.IsGenericType || !typeof(Object).IsAssignableFrom(ft))
				{
					if (!ft.IsValueType && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
					continue;
				}
				// Unity leaves an unassigned object reference null, but here a GameObject or
				// component field gets a matching component found up the parents, in the tree or
				// in the scene, or else a new blank child, down to MaxFillDepth (6) levels.
				if (go.m_blankDepth >= MaxFillDepth || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))) continue;
				bool rect = ft == typeof(RectTransform);
				if (ft.IsAbstract || typeof(Transform).IsAssignableFrom(ft) && ft != typeof(Transform) && !rect) continue;
				// Several fields of one type (labels, buttons) are several objects: each gets its own child.
				if (typeof(MonoBehaviour).IsAssignableFrom(ft) && !StandIn(ft) && Array.FindAll(SerializedFields(c.GetType()), x => x.FieldType == ft).Length == 1)
				{
					// A game component the scene or prefab already holds is the one referred to: first up the parents (a child's link
					// to its owner), then an object named after the field in the same tree, then in the scene. This also ends cycles.
					// An object named after the field that is another component's own part (a sibling badge's label) is not it.
					Component up = null;
					for (var t = go.m_transform; t != null && up == null; t = t.m_parent) up = t.m_go.m_comps.Find(x => x != c && ft.IsInstanceOfType(x));
					var root = Root(go);
					var inTree = new List<Component>();
					root.Collect(ft, true, inTree);
					Predicate<Component> named = x => x != c && x.m_go.m_name == f.Name && (x.m_go.m_transform.m_parent is not Transform p
						|| !p.m_go.m_comps.Exists(o => o != c && !StandIn(o.GetType()) && SerializedFields(o.GetType()).Any(g => g.Name == f.Name)));
					if (up == null) up = inTree.Find(named);
					if (up == null && root.m_inScene) up = (Component)FindAll(ft, true).Find(x => named((Component)x));
					if (up != null) { f.SetValue(c, up); continue; }
				}
				var child = new GameObject(f.Name, true, rect) { m_blank = true, m_blankDepth = go.m_blankDepth + 1 };
				child.m_transform.m_parent = go.m_transform;
				go.m_transform.m_children.Add(child.m_transform);
				object value = ft == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(ft) ? child.m_transform : (object)AddComponent(child, ft);
				f.SetValue(c, value);
			}
		}

		static readonly Dictionary<string, Type> gameTypes = new Dictionary<string, Type>();
		static Type GameType(string name)
		{
			if (gameTypes.TryGetValue(name, out var t)) return t;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic) continue;
				var x = asm.GetType(name, false);
				if (x != null && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract) { t = x; break; }
			}
			return gameTypes[name] = t;
		}

		static Type GuessType(string path)
		{
			string p = path.ToLowerInvariant();
			if (p.Contains("prefab")) return typeof(GameObject);
			if (p.Contains("texture") || p.Contains("image")) return typeof(Texture2D);
			if (p.StartsWith("animation") || p.Contains("/animation") || p.Contains("animator")) return typeof(RuntimeAnimatorController);
			if (p.Contains("sound") || p.Contains("audio") || p.Contains("bgm") || p.Contains("sfx")) return typeof(AudioClip);
			if (p.Contains("material")) return typeof(Material);
			return typeof(GameObject);
		}

		/// <summary>Resources.Load: a blank placeholder of the asked type, cached per path.</summary>
		internal static Object LoadBlankAsset(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (type == null || type == typeof(Object)) type = GuessType(path);
			string key = path + "|" + type.FullName;
			// Unlike Unity's Resources.Load, which gives null for a path with no asset, every
			// non-empty path yields a blank placeholder. A null or Object type is guessed from
			// words in the path: "Prefabs/Hero" contains "prefab" and gives a GameObject.
			if (!resources.TryGetValue(key, out var o) || !o) resources[key] = o = MakeBlankAsset(Path.GetFileName(path), type);
			return o;
		}

		internal static Object MakeBlankAsset(string name, Type type)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var g = new GameObject(name, false) { m_blank = true };
				if (type == typeof(GameObject))
				{
					var t = GameType(name);
					if (t != null) AddComponent(g, t);
					return g;
				}
				return type == typeof(Transform) ? g.m_transform : g.GetComponent(type);
			}
			// Textures are always 256 by 256 and text assets are empty, whatever the path.
			if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(256, 256) { name = name };
			if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}
	}
}
