// Stand-in for 2D Toolkit's tk2dSpriteAnimator and tk2dSpriteAnimationClip: plays named clips over simulated time and reports the end of a non-looping clip.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }
	public string name;
	public WrapMode wrapMode;
	public float duration = 1f;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	readonly Dictionary<string, tk2dSpriteAnimationClip> clips = new Dictionary<string, tk2dSpriteAnimationClip>();
	tk2dSpriteAnimationClip last;
	float clipTime;

	public tk2dSpriteAnimationClip CurrentClip { get; private set; }
	public bool Playing { get { return CurrentClip != null; } }

	// The clip library is art and is missing: any name gives a clip, looping when the name says idle or loop.
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		if (name == null) return null;
		tk2dSpriteAnimationClip clip;
		if (!clips.TryGetValue(name, out clip))
		{
			string n = name.ToLowerInvariant();
			bool loops = n.Contains("idle") || n.Contains("loop");
			clips[name] = clip = new tk2dSpriteAnimationClip { name = name, wrapMode = loops ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once };
		}
		return clip;
	}

	public void Play() { Play(CurrentClip ?? last); }

	public void Play(string name) { Play(GetClipByName(name)); }

	public void Play(tk2dSpriteAnimationClip clip)
	{
		if (clip == null) return;
		CurrentClip = last = clip;
		clipTime = 0f;
	}

	void Update()
	{
		var clip = CurrentClip;
		if (clip == null || clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) return;
		clipTime += Time.deltaTime;
		if (clipTime < clip.duration) return;
		CurrentClip = null;
		if (AnimationCompleted != null) AnimationCompleted(this, clip);
	}
}
