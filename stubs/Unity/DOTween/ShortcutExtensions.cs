// Stand-in for DOTween's shortcut extensions on Transform (DOMove, DOLocalMove, DOScale, DOPath, DOLocalPath, DOLocalJump, DOComplete).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Vector3 Lerp(Vector3 a, Vector3 b, float e, bool snap)
		{
			var v = a + (b - a) * e;
			return snap ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			Vector3 from = default(Vector3);
			return DOTween.Add(new Tweener(), target, duration, () => from = target.position, e => target.position = Lerp(from, endValue, e, snapping));
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			Vector3 from = default(Vector3);
			return DOTween.Add(new Tweener(), target, duration, () => from = target.localPosition, e => target.localPosition = Lerp(from, endValue, e, snapping));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			Vector3 from = default(Vector3);
			return DOTween.Add(new Tweener(), target, duration, () => from = target.localScale, e => target.localScale = Lerp(from, Vector3.one * endValue, e, false));
		}

		public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			Vector3 from = default(Vector3);
			int n = Math.Max(1, numJumps);
			return DOTween.Add(new Sequence(), target, duration, () => from = target.localPosition, e =>
			{
				float f = e * n - (float)Math.Floor(e * n);
				if (e >= 1) f = 0;
				target.localPosition = Lerp(from, endValue, e, snapping) + new Vector3(0, jumpPower * 4 * f * (1 - f), 0);
			});
		}

		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			// pathMode and gizmoColor are not used in this stub; in DOTween they only steer
			// look-at orientation and the editor gizmo, so the position along the path comes out
			// the same.
			return Path(target, path, pathType, resolution, duration, false);
		}

		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return Path(target, path, pathType, resolution, duration, true);
		}

		// The path starts where the target is when the tween starts and runs at constant speed through the points.
		static Tweener Path(Transform target, Vector3[] path, PathType type, int resolution, float duration, bool local)
		{
			List<Vector3> pts = null;
			float[] len = null;
			return DOTween.Add(new Tweener(), target, duration, () =>
			{
				var wp = new List<Vector3> { local ? target.localPosition : target.position };
				wp.AddRange(path);
				pts = type == PathType.CatmullRom ? CatmullRom(wp, Math.Max(1, resolution)) : wp;
				len = new float[pts.Count];
				for (int i = 1; i < pts.Count; i++) len[i] = len[i - 1] + (pts[i] - pts[i - 1]).magnitude;
			}, e =>
			{
				float d = Math.Max(0f, Math.Min(1f, e)) * len[len.Length - 1];
				int i = 1;
				while (i < pts.Count - 1 && len[i] < d) i++;
				Vector3 p = pts.Count == 1 ? pts[0] : pts[i - 1];
				if (pts.Count > 1)
				{
					float seg = len[i] - len[i - 1];
					p = Lerp(pts[i - 1], pts[i], seg > 0 ? (d - len[i - 1]) / seg : 1f, false);
				}
				if (local) target.localPosition = p; else target.position = p;
			});
		}

		static List<Vector3> CatmullRom(List<Vector3> w, int res)
		{
			var r = new List<Vector3> { w[0] };
			for (int i = 0; i + 1 < w.Count; i++)
			{
				Vector3 p0 = i > 0 ? w[i - 1] : w[i], p1 = w[i], p2 = w[i + 1], p3 = i + 2 < w.Count ? w[i + 2] : w[i + 1];
				for (int k = 1; k <= res; k++)
				{
					float t = k / (float)res, t2 = t * t, t3 = t2 * t;
					r.Add((p1 * 2 + (p2 - p0) * t + (p0 * 2 - p1 * 5 + p2 * 4 - p3) * t2 + (p1 * 3 - p0 - p2 * 3 + p3) * t3) * 0.5f);
				}
			}
			return r;
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			int n = 0;
			foreach (var t in DOTween.Live.ToArray())
				if (t.active && ReferenceEquals(t.target, target) && t.loops >= 0) { t.Finish(withCallbacks); n++; }
			return n;
		}
	}
}
