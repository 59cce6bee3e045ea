/*
 * Tap target over a Spine character: SetPositionButton stores the skeleton and sits 70 units above
 * it; a tap re-shows the skill balloon for skilled characters and plays "TODAY".
 */
using System;
using UnityEngine;

public class TouchCharacter : MonoBehaviour
{
	#region Fields

	Spine.Unity.SkeletonAnimation	skeletonAnimation;

	#endregion

	#region Methods : Public

	public void SetPositionButton(Spine.Unity.SkeletonAnimation _skel)
	{
		skeletonAnimation = _skel;
		transform.localPosition = new Vector3(_skel.transform.localPosition.x, _skel.transform.localPosition.y + 70, _skel.transform.localPosition.z);
	}

	public void Clicked_Character()
	{
		GameManager gameMgr = GameManager.instance;

		// 튜토리얼 중엔 효과 없음
		if( !gameMgr.statistics.characterData.skillcode.Equals( "NONE_SKILL"))
		{
			// Deactivating first makes the next activation fire OnEnable again, even if the
			// balloon was already showing.
			gameMgr.skillDescBalloon.SetActive( false);
			gameMgr.skillDescBalloon.SetActive( true);
		}

        GOHelper.setCharacterAnimation(skeletonAnimation, "TODAY", false, true);
	}

	#endregion
}
