// Stand-in for Unity's asset types, Resources and AssetBundle: scenes, prefabs and art are missing, so loads give blank placeholders (see UnityHost.LoadBlankAsset).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object { public float length { get; set; } public int samples { get; set; } public int channels { get; set; } = 2; public int frequency { get; set; } = 44100; }
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public sealed class Texture2D : Texture
	{
		public byte[] bytes { get; private set; }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		internal Texture2D() { }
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
		public byte[] EncodeToPNG() => bytes ?? new byte[0];
		public void Apply() { }
		public void SetPixel(int x, int y, Color c) { }
		public Color GetPixel(int x, int y) => Color.white;
	}
	public sealed class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; } }
	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
	}
	public class Font : Object { public Material material { get; set; } }
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
	}
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public int renderQueue { get; set; } = -1;
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }
		internal Material() { }
		public void SetFloat(string name, float value) => props[name] = value;
		public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0;
		public void SetColor(string name, Color value) => props[name] = value;
		public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public void SetTexture(string name, Texture value) => props[name] = value;
		public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
		public bool HasProperty(string name) => true;
	}
	public class Mesh : Object { }
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
		public byte[] bytes => m_bytes;
	}
	public class Motion : Object { }
	public class AnimationClip : Motion { public float length { get; set; } public bool legacy { get; set; } }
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
		public static Object Load(string path, Type systemTypeInstance) => UnityHost.LoadBlankAsset(path, systemTypeInstance);
		public static T Load<T>(string path) where T : Object => UnityHost.LoadBlankAsset(path, typeof(T)) as T;
		// Folders of the missing art are unknown: nothing is listed.
		public static T[] LoadAll<T>(string path) where T : Object => new T[0];
		public static Object[] LoadAll(string path) => new Object[0];
		public static Object[] LoadAll(string path, Type systemTypeInstance) => new Object[0];
		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_asset = UnityHost.LoadBlankAsset(path, type) };
			UnityHost.CompleteNextFrame(r);
			return r;
		}
		public static AsyncOperation UnloadUnusedAssets() { var r = new AsyncOperation(); UnityHost.CompleteNextFrame(r); return r; }
		public static void UnloadAsset(Object assetToUnload) { }
	}

	// A bundle file that exists loads; its assets are blank placeholders named as asked.
	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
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
		public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle { name = "memory" };
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.ToArray()) b.Unload(unloadAllObjects); }
		internal static void ResetAll() => loaded.Clear();
		public Object LoadAsset(string name) => LoadAsset(name, typeof(GameObject));
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name, Type type)
		{
			string key = name + "|" + type.FullName;
			if (!assets.TryGetValue(key, out var o)) assets[key] = o = UnityHost.MakeBlankAsset(Path.GetFileNameWithoutExtension(name), type);
			return o;
		}
		public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(GameObject));
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var r = new AssetBundleRequest { m_all = new[] { LoadAsset(name, type) } };
			UnityHost.CompleteNextFrame(r);
			return r;
		}
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public Object[] LoadAllAssets() => new Object[0];
		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { var r = new AssetBundleRequest(); UnityHost.CompleteNextFrame(r); return r; }
		public string[] GetAllAssetNames() => new string[0];
		public bool Contains(string name) => true;
		public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); assets.Clear(); }
	}
}
