// Stand-in for Unity's built-in components (Animator, Animation, AudioSource, Camera, renderers, colliders, ParticleSystem): they hold what the scripts set; nothing is drawn, simulated or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1;
		public bool applyRootMotion { get; set; }
		public string currentState { get; private set; }
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly HashSet<string> triggers = new HashSet<string>();
		public void Play(string stateName) => Play(stateName, -1, 0);
		public void Play(string stateName, int layer) => Play(stateName, layer, 0);
		public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
		public void CrossFade(string stateName, float transitionDuration) { currentState = stateName; }
		public void SetTrigger(string name) => triggers.Add(name);
		public void ResetTrigger(string name) => triggers.Remove(name);
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
		public void Rebind() { parameters.Clear(); triggers.Clear(); currentState = null; }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public bool isPlaying { get; private set; }
		public string playing { get; private set; }
		public bool Play() { isPlaying = true; playing = clip?.name; return true; }
		public bool Play(string animation) { isPlaying = true; playing = animation; return true; }
		public bool IsPlaying(string name) => isPlaying && playing == name;
		public void Stop() { isPlaying = false; }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public int priority { get; set; } = 128;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public bool isPlaying { get; private set; }
		public bool paused { get; private set; }
		public AudioClip lastOneShot { get; private set; }
		public void Play() { isPlaying = true; paused = false; }
		public void Play(ulong delay) => Play();
		public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
		public void PlayOneShot(AudioClip clip, float volumeScale) => lastOneShot = clip;
		public void Stop() { isPlaying = false; paused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
		public void UnPause() { if (paused) { isPlaying = true; paused = false; } }
	}
	public sealed class AudioListener : Behaviour { public static float volume { get; set; } = 1; public static bool pause { get; set; } }

	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }
	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public float aspect => (float)pixelWidth / pixelHeight;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public static Camera main
		{
			get
			{
				Camera any = null;
				foreach (var c in allCameras) { if (c.CompareTag("MainCamera")) return c; any ??= c; }
				return any;
			}
		}
		public static Camera[] allCameras => UnityHost.FindAll(typeof(Camera), false).FindAll(o => ((Camera)o).isActiveAndEnabled).ConvertAll(o => (Camera)o).ToArray();
		public static int allCamerasCount => allCameras.Length;
		float Unit => orthographicSize / (pixelHeight / 2f);
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * Unit, c.y + (p.y - pixelHeight / 2f) * Unit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / Unit + pixelWidth / 2f, (p.y - c.y) / Unit + pixelHeight / 2f, p.z - c.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
		public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
		public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(ViewportToScreenPoint(p));
		public Vector3 WorldToViewportPoint(Vector3 p) => ScreenToViewportPoint(WorldToScreenPoint(p));
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
		public void Render() { }
	}
	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float d) => origin + direction * d;
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public Material material { get; set; }
		public Material sharedMaterial { get => material; set => material = value; }
		public Material[] materials { get; set; } = new Material[0];
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
		public bool isVisible => enabled && gameObject.activeInHierarchy;
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}
	public class ParticleSystemRenderer : Renderer { }
	public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}
	public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
	public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; public Vector3 center { get; set; } }
	public class Collider2D : Behaviour { public bool isTrigger { get; set; } public Vector2 offset { get; set; } }
	public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; }
	public class Rigidbody : Component { public bool isKinematic { get; set; } public bool useGravity { get; set; } = true; }
	public class Rigidbody2D : Component { public bool isKinematic { get; set; } public float gravityScale { get; set; } = 1; }

	public sealed class ParticleSystem : Component
	{
		internal Vector3 m_box = Vector3.one;
		public bool isPlaying { get; private set; }
		public bool isStopped => !isPlaying;
		public bool playOnAwake { get; set; } = true;
		public void Play() => Play(true);
		public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.isPlaying = true; }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { isPlaying = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) p.isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void Clear() { }
		public void Simulate(float t) { }
		public void Emit(int count) { }
		public ShapeModule shape => new ShapeModule(this);
		public struct ShapeModule
		{
			readonly ParticleSystem m_ps;
			internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
			public Vector3 box { get => m_ps.m_box; set => m_ps.m_box = value; }
			public Vector3 scale { get => m_ps.m_box; set => m_ps.m_box = value; }
		}
	}
}
