// Stand-in for the Spine runtime's AnimationState, TrackEntry and Skeleton: tracks of named animations over simulated time (each lasts 1 s, art being missing), queued entries, Complete callbacks.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string Name { get; internal set; }
		public float Duration { get; internal set; }
	}

	public class TrackEntry
	{
		public Animation Animation { get; internal set; }
		public int TrackIndex { get; internal set; }
		public bool Loop { get; set; }
		public float TrackTime { get; internal set; }
		internal float delay;
	}

	public class Skeleton
	{
		internal readonly object owner;
		public float R = 1, G = 1, B = 1, A = 1;
		internal Skeleton(object owner) { this.owner = owner; }
		public void SetColor(UnityEngine.Color color) { R = color.r; G = color.g; B = color.b; A = color.a; }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public const float DefaultDuration = 1f;
		public event TrackEntryDelegate Complete;

		internal readonly object owner;
		readonly List<TrackEntry> current = new List<TrackEntry>();
		readonly List<List<TrackEntry>> queued = new List<List<TrackEntry>>();

		internal AnimationState(object owner) { this.owner = owner; }

		void Grow(int track)
		{
			while (current.Count <= track) { current.Add(null); queued.Add(new List<TrackEntry>()); }
		}

		TrackEntry NewEntry(int track, string name, bool loop)
		{
			return new TrackEntry { Animation = new Animation { Name = name, Duration = DefaultDuration }, TrackIndex = track, Loop = loop };
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < current.Count ? current[trackIndex] : null;
		}

		/// <summary>
		/// Any name is accepted here, while the Spine runtime throws an ArgumentException for an
		/// animation its skeleton data lacks.
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Grow(trackIndex);
			queued[trackIndex].Clear();
			return current[trackIndex] = NewEntry(trackIndex, animationName, loop);
		}

		// A delay of 0 or less counts from the end of the entry before it, as in Spine.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			// Unknown names are accepted here too, unlike the Spine runtime.
			Grow(trackIndex);
			var e = NewEntry(trackIndex, animationName, loop);
			var q = queued[trackIndex];
			var prev = q.Count > 0 ? q[q.Count - 1] : current[trackIndex];
			float end = prev == null ? 0 : prev.Animation.Duration;
			if (prev != null && prev == current[trackIndex] && prev.Loop && end > 0 && prev.TrackTime > 0) end *= 1 + (int)(prev.TrackTime / end);
			e.delay = delay <= 0 ? end + delay : delay;
			if (prev == null) { current[trackIndex] = e; e.TrackTime = -System.Math.Max(0f, delay); }
			else q.Add(e);
			return e;
		}

		/// <summary>
		/// Entries are dropped without the Interrupt and End events that the runtime raises.
		/// </summary>
		public void ClearTracks()
		{
			current.Clear();
			queued.Clear();
		}

		internal void Update(float delta)
		{
			for (int t = 0; t < current.Count; t++)
			{
				var e = current[t];
				if (e == null) continue;
				float before = e.TrackTime;
				e.TrackTime += delta;
				float d = e.Animation.Duration;
				int completions = 0;
				if (e.Loop && d > 0) completions = System.Math.Max(0, (int)(e.TrackTime / d) - (before < 0 ? 0 : (int)(before / d)));
				else if (before < d && e.TrackTime >= d) completions = 1;
				var q = queued[t];
				TrackEntry next = q.Count > 0 && e.TrackTime >= q[0].delay ? q[0] : null;
				if (next != null)
				{
					q.RemoveAt(0);
					next.TrackTime = System.Math.Min(e.TrackTime - next.delay, delta);
					current[t] = next;
				}
				// Complete is the only event raised, while the runtime also raises Start, End and
				// Event.
				for (int i = 0; i < completions && Complete != null; i++) Complete(e);
			}
		}
	}
}
