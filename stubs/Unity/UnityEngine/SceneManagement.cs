// Stand-in for UnityEngine.SceneManagement: scene loads run the builder the host registered for the scene's name (UnityHost.RegisterScene).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Scenes other than the active one give a default Scene here, and loads queue the builder
	/// registered with the host.
	/// </summary>
	public struct Scene
	{
		internal string m_name;
		public string name => m_name;
		public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			if (m_name != null && m_name == UnityHost.ActiveScene)
				foreach (var g in UnityHost.RootObjects) if (!g.m_keep) rootGameObjects.Add(g);
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene { m_name = UnityHost.ActiveScene };
		public static Scene GetSceneByName(string name) => name == UnityHost.ActiveScene ? new Scene { m_name = name } : default;
		public static void LoadScene(string sceneName) => UnityHost.QueueScene(sceneName, null);
		public static AsyncOperation LoadSceneAsync(string sceneName) { var op = new AsyncOperation(); UnityHost.QueueScene(sceneName, op); return op; }
	}
}
