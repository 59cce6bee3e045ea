// Stand-in for DOTween's core (Tween, Tweener, Sequence, DOTween, eases, settings and control extensions): tweens interpolate over the simulated clock, stepped each frame by a hidden manager object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>
	/// DOTween has many more eases, plus LoopType.Incremental and PathType.CubicBezier; this stub
	/// offers only the members listed in these enums.
	/// </summary>
	public enum Ease { Linear, OutQuad, InSine, InCubic, OutCubic, InOutQuart, OutExpo, InCirc }
	public enum LoopType { Restart, Yoyo }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D }

	public abstract class Tween
	{
		public TweenCallback onComplete;
		internal object target;
		internal float duration, delay, position;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool started, active = true;
		internal Action startup;
		internal Action<float> apply;

		internal bool TargetGone()
		{
			var o = target as UnityEngine.Object;
			return target != null && o == null;
		}

		internal void Step(float dt)
		{
			if (!active) return;
			if (TargetGone()) { active = false; return; }
			if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
			if (!started) { started = true; if (!Safe(startup)) return; }
			position += dt;
			if (loops >= 0 && position >= duration * loops) { Finish(true); return; }
			int i = duration > 0 ? (int)(position / duration) : 0;
			float t = duration > 0 ? position / duration - i : 1f;
			Set(loopType == LoopType.Yoyo && i % 2 == 1 ? 1f - t : t);
		}

		internal void Finish(bool withCallbacks)
		{
			if (!active || loops < 0) return;
			if (!started) { started = true; if (!Safe(startup)) return; }
			Set(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
			active = false;
			if (withCallbacks && onComplete != null)
			{
				try { onComplete(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		void Set(float t)
		{
			if (apply != null) Safe(() => apply(DOTween.Evaluate(ease, t)));
		}

		// As DOTween's safe mode: a tween whose target throws is killed.
		bool Safe(Action a)
		{
			if (a == null) return true;
			try { a(); return true; }
			catch (Exception e) { active = false; Debug.LogWarning("DOTween: tween killed: " + e.Message); return false; }
		}
	}

	public class Tweener : Tween { internal Tweener() { } }

	public sealed class Sequence : Tween { internal Sequence() { } }

	internal class DOTweenComponent : MonoBehaviour
	{
		internal readonly List<Tween> tweens = new List<Tween>();

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var t in tweens.ToArray()) t.Step(dt);
			tweens.RemoveAll(t => !t.active);
		}
	}

	public static class DOTween
	{
		static DOTweenComponent host;

		internal static List<Tween> Live
		{
			get
			{
				if (host == null)
				{
					var go = new GameObject("[DOTween]");
					UnityEngine.Object.DontDestroyOnLoad(go);
					host = go.AddComponent<DOTweenComponent>();
				}
				return host.tweens;
			}
		}

		internal static T Add<T>(T t, object target, float duration, Action startup, Action<float> apply) where T : Tween
		{
			t.target = target; t.duration = duration; t.startup = startup; t.apply = apply;
			Live.Add(t);
			return t;
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			// Since the getter's owner becomes the target, DOComplete on that component finishes
			// this tween here, whereas DOTween's ToAlpha sets no target and DOComplete on the
			// component would not reach it.
			Color from = default(Color);
			// No target is given; a getter written on a component's own fields belongs to that component.
			return Add(new Tweener(), getter.Target as UnityEngine.Object, duration, () => from = getter(),
				e => { Color c = getter(); c.a = from.a + (endValue - from.a) * e; setter(c); });
		}

		internal static float Evaluate(Ease ease, float t)
		{
			const float HalfPi = (float)(Math.PI / 2);
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.OutQuad: return t * (2 - t);
				case Ease.InSine: return 1 - (float)Math.Cos(t * HalfPi);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: { float u = t - 1; return u * u * u + 1; }
				case Ease.InOutQuart: { if (t < 0.5f) return 8 * t * t * t * t; float u = t - 1; return 1 - 8 * u * u * u * u; }
				case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
				case Ease.InCirc: return 1 - (float)Math.Sqrt(Math.Max(0, 1 - t * t));
			}
			return t;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		/// <summary>
		/// Loops and delay are applied here even to a tween that has already started, while DOTween
		/// ignores SetLoops and SetDelay once a tween has started.
		/// </summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
	}

	public static class TweenExtensions
	{
		public static void Complete(this Tween t, bool withCallbacks) { t.Finish(withCallbacks); }
	}
}
