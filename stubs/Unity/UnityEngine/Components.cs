// Stand-in for Unity's built-in components (Animator, AudioSource, Camera, renderers, colliders, ParticleSystem): they hold what the scripts set; nothing is drawn, simulated or played.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1;
		public string currentState { get; private set; }
		public void Play(string stateName) => Play(stateName, -1, 0);
		/// <summary>
		/// Layer and normalizedTime are ignored; only the state name is kept.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public int priority { get; set; } = 128;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		bool paused;
		/// <summary>
		/// isPlaying stays true until Stop or Pause, whereas Unity clears it when a non-looping
		/// clip ends.
		/// </summary>
		public void Play() { isPlaying = true; paused = false; }
		public void Stop() { isPlaying = false; paused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
		public void UnPause() { if (paused) { isPlaying = true; paused = false; } }
	}

	// Orthographic mapping: world = position + (screen - size / 2) / (height / 2) * orthographicSize.
	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public static Camera main
		{
			get
			{
				Camera any = null;
				// Unity gives null when no enabled camera is tagged MainCamera; this falls back to
				// the first enabled camera.
				foreach (var c in allCameras) { if (c.CompareTag("MainCamera")) return c; any ??= c; }
				return any;
			}
		}
		public static Camera[] allCameras => UnityHost.FindAll(typeof(Camera), false).FindAll(o => ((Camera)o).enabled).ConvertAll(o => (Camera)o).ToArray();
		static float W => Screen.width;
		static float H => Screen.height;
		float Unit => orthographicSize / (H / 2f);
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3(c.x + (p.x - W / 2f) * Unit, c.y + (p.y - H / 2f) * Unit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / Unit + W / 2f, (p.y - c.y) / Unit + H / 2f, p.z - c.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / W, p.y / H, p.z);
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}
	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class Collider : Component { public bool enabled { get; set; } = true; }
	public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }

	public sealed class ParticleSystem : Component
	{
		internal Vector3 m_box = Vector3.one;
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = true; }
		public ShapeModule shape => new ShapeModule(this);
		// Like Unity's module structs, a handle writing through to its particle system.
		public struct ShapeModule
		{
			readonly ParticleSystem m_ps;
			internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
			public Vector3 box { get => m_ps.m_box; set => m_ps.m_box = value; }
		}
	}
}
