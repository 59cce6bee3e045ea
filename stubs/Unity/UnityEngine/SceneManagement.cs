// Stand-in for UnityEngine.SceneManagement: scene loads run the builder the host registered for the scene's name (UnityHost.RegisterScene).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal string m_name;
		public string name => m_name;
		public string path => m_name == null ? null : "Assets/Scenes/" + m_name + ".unity";
		public bool isLoaded => m_name != null && m_name == UnityHost.ActiveScene;
		public bool IsValid() => m_name != null;
		public int buildIndex => -1;
		public int rootCount => GetRootGameObjects().Length;
		public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			if (isLoaded) foreach (var g in UnityHost.RootObjects) if (!g.m_keep) rootGameObjects.Add(g);
		}
		public static bool operator ==(Scene a, Scene b) => a.m_name == b.m_name;
		public static bool operator !=(Scene a, Scene b) => a.m_name != b.m_name;
		public override bool Equals(object o) => o is Scene s && s == this;
		public override int GetHashCode() => m_name?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;
		internal static void RaiseLoaded(Scene old, Scene s)
		{
			if (old.m_name != null) sceneUnloaded?.Invoke(old);
			sceneLoaded?.Invoke(s, LoadSceneMode.Single);
			activeSceneChanged?.Invoke(old, s);
		}
		public static int sceneCount => UnityHost.ActiveScene == null ? 0 : 1;
		public static Scene GetActiveScene() => new Scene { m_name = UnityHost.ActiveScene };
		public static Scene GetSceneByName(string name) => name == UnityHost.ActiveScene ? new Scene { m_name = name } : default;
		public static void LoadScene(string sceneName) => UnityHost.QueueScene(sceneName, null);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => UnityHost.QueueScene(sceneName, null);
		public static AsyncOperation LoadSceneAsync(string sceneName) { var op = new AsyncOperation(); UnityHost.QueueScene(sceneName, op); return op; }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName);
	}
}
