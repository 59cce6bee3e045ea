/*
 * Drives one gacha animation by scrubbing the "Gacha_simulation" state. Awake freezes the Animator
 * and raises the sorting order of every particle renderer and UIPanel below this object by 3000.
 * Start plays from a third of the way in, skip jumps to 90 percent, and restart returns to the
 * first frame, frozen.
 */
using UnityEngine;

public class GachaTemporary : MonoBehaviour {
	private AnimationClip clip;
	private Animator animator;

	void Awake () 
	{
		animator = GetComponent<Animator>();
		RuntimeAnimatorController ac = animator.runtimeAnimatorController;
		
		AnimationClip[] animationClips = ac.animationClips;
		clip = animationClips[0];

		animator.speed = 0;

		foreach( Transform trans in transform )
		{
			setSortorder(trans);
		}
	}

	public void onGachaStart(){
		animator.speed = 1;
		animator.Play("Gacha_simulation", 0, 0.333f);
	}

	public void onSkipBtn(){
		animator.Play("Gacha_simulation", 0, 0.9f);
	}

	public void onClose(){
		gameObject.SetActive(false);
	}

	public void onRestart(){
		animator.Play("Gacha_simulation", 0, 0.0f);
		animator.speed = 0;
	}

	private void setSortorder(Transform trans)
	{
		ParticleSystemRenderer pRenderer = trans.GetComponent<ParticleSystemRenderer>();
		UIPanel uiPanel = trans.GetComponent<UIPanel>();
		if( pRenderer != null )
		{
			pRenderer.sortingOrder += 3000;
		}
		
		if( uiPanel != null )
		{
			// This is applied once per descendant from Awake; calling it again would add another
			// 3000.
			uiPanel.sortingOrder += 3000;
			uiPanel.depth += 3000;
		}

		foreach( Transform childTrans in trans )
		{
			setSortorder(childTrans);
		}
	}
}
