// Stand-in for Spine-Unity's SkeletonRenderer and SkeletonAnimation: components holding a Skeleton and an AnimationState that Update advances on simulated time; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
	[RequireComponent(typeof(MeshRenderer))]
	public class SkeletonRenderer : MonoBehaviour
	{
		Skeleton skel;
		// A clone made by Instantiate gets its own skeleton and state, not the original's.
		public Skeleton skeleton
		{
			get { if (skel == null || skel.owner != (object)this) skel = new Skeleton(this); return skel; }
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		AnimationState st;

		public AnimationState AnimationState
		{
			get { if (st == null || st.owner != (object)this) st = new AnimationState(this); return st; }
		}

		public AnimationState state { get { return AnimationState; } }

		void Update()
		{
			AnimationState.Update(Time.deltaTime);
		}
	}
}
