// Stand-in for Unity's asset types, Resources and AssetBundle: scenes, prefabs and art are missing, so loads give blank placeholders (see UnityHost.LoadBlankAsset).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object { }
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
	public sealed class Texture2D : Texture
	{
		public byte[] bytes { get; private set; }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// Unlike Unity, which decodes PNG or JPG pixels and fails on other data, this keeps the
		/// bytes, reads only a PNG's size and returns true for any non-empty data.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			bytes = data;
			// PNG: width/height in the IHDR chunk.
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			return data != null && data.Length > 0;
		}
	}
	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
	}
	public class Font : Object { }
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
	}
	public class Material : Object
	{
		public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Shader shader { get; }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		internal Material() { }
		public void SetFloat(string name, float value) => floats[name] = value;
	}
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text ?? ""; }
		public string text { get; }
	}
	public class Motion : Object { }
	public class AnimationClip : Motion { }
	public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }

	public class ResourceRequest : AsyncOperation { internal Object m_asset; public Object asset => m_asset; }
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] m_all = new Object[0];
		public Object asset => m_all.Length > 0 ? m_all[0] : null;
		public Object[] allAssets => m_all;
	}
	public class AssetBundleCreateRequest : AsyncOperation { internal AssetBundle m_bundle; public AssetBundle assetBundle => m_bundle; }

	public static class Resources
	{
		public static Object Load(string path) => UnityHost.LoadBlankAsset(path, null);
		public static T Load<T>(string path) where T : Object => UnityHost.LoadBlankAsset(path, typeof(T)) as T;
		// Folders of the missing art are unknown: a folder of prefabs (pages read by their names "0", "1", ...) lists one blank
		// page "0"; other folders list nothing.
		public static T[] LoadAll<T>(string path) where T : Object =>
			typeof(T) == typeof(GameObject) ? new[] { Load<T>(path.TrimEnd('/') + "/0") } : new T[0];
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_asset = UnityHost.LoadBlankAsset(path, type) };
			UnityHost.CompleteNextFrame(r);
			return r;
		}
		public static AsyncOperation UnloadUnusedAssets() { var r = new AsyncOperation(); UnityHost.CompleteNextFrame(r); return r; }
	}

	// A bundle file that exists loads; its assets are blank placeholders named as asked.
	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			// Unity spots a duplicate from the bundle's own data; here only file names are
			// compared.
			foreach (var b in loaded) if (b.name == Path.GetFileName(path)) { Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
			var ab = new AssetBundle { name = Path.GetFileName(path) };
			loaded.Add(ab);
			return ab;
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var r = new AssetBundleCreateRequest { m_bundle = LoadFromFile(path) };
			UnityHost.CompleteNextFrame(r);
			return r;
		}
		internal static void ResetAll() => loaded.Clear();
		/// <summary>
		/// Unity's untyped LoadAsset asks for any Object type; this asks for a GameObject.
		/// </summary>
		public Object LoadAsset(string name) => LoadAsset(name, typeof(GameObject));
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		Object LoadAsset(string name, Type type)
		{
			string key = name + "|" + type.FullName;
			if (!assets.TryGetValue(key, out var o)) assets[key] = o = UnityHost.MakeBlankAsset(Path.GetFileNameWithoutExtension(name), type);
			return o;
		}
		public AssetBundleRequest LoadAssetAsync(string name)
		{
			var r = new AssetBundleRequest { m_all = new[] { LoadAsset(name) } };
			UnityHost.CompleteNextFrame(r);
			return r;
		}
		/// <summary>
		/// Always empty, unlike Unity, which returns every asset of that type in the bundle.
		/// </summary>
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { var r = new AssetBundleRequest { m_all = new T[0] }; UnityHost.CompleteNextFrame(r); return r; }
		/// <summary>
		/// The flag is ignored, whereas Unity destroys objects already loaded from the bundle when
		/// it is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); assets.Clear(); }
	}
}
