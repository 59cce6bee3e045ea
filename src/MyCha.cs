/*
 * Drives the player's character on the stage map: it spawns the Spine skeleton, sizes the click
 * collider from a per-character height table, and moves or jumps the character between stage
 * positions with DOTween. Once spawned, a coroutine plays a random one-shot animation every five
 * seconds and queues a looping IDLE after it. Clicking restarts that loop. Set_MyChaSpine must run
 * before the idle loop or Clicked_Cha can act, because both use sp_MyCha.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Spine.Unity;

public class MyCha : MonoBehaviour {
	public SkeletonAnimation sp_MyCha;
	public TweenAlpha ta_MyCha;
	public TweenScale ts_MyCha;

	/// <summary>
	/// Handle of the running idle loop, kept so it can be stopped before another loop is started.
	/// </summary>
	private Coroutine cor_LoopAni = null;

	public void Set_MyChaSpine(string _charCode) {

		// Destroying the old skeleton first keeps repeated calls from stacking several characters
		// under this transform.
		if(sp_MyCha != null) {
			Destroy(sp_MyCha.gameObject);
		}

		sp_MyCha = GOHelper.InstantiateCharacter(GlobalDataManager.UserData.userCharCode, this.transform, Vector3.zero, new Vector3(0.24f, 0.24f, 1.0f), 103, null);
		// Stopping the previous loop keeps only one loop running on each call.
		if(cor_LoopAni != null) StopCoroutine(cor_LoopAni);
		cor_LoopAni = StartCoroutine(Cor_LoopAni());

		// Takes the two characters at index 2 and 3 as the height-table key, so _charCode needs at
		// least four characters or Substring throws.
		string str_code = _charCode.Substring( 2 , 2 );
		float height = 0f;

		if( STAGEPOSITION.StageChaHeight.list_StatgeChaHeight.ContainsKey( str_code ) ) {
			height = STAGEPOSITION.StageChaHeight.list_StatgeChaHeight[str_code];
		}
		// With height h the box is 2h+41 tall and centred at h+39.5; for example h=10 gives size
		// 61 and centre 49.5, and a missing key leaves h=0, giving 41 and 39.5.
		gameObject.GetComponent<BoxCollider>().size = new Vector3( 100f , (height*2.0f)+41.0f , 0 );
		gameObject.GetComponent<BoxCollider>().center = new Vector3( 0 , height + 20.5f + 19.0f , 0 );
	}

	public void Set_MyChaPosition( int _index ) {

		Vector3 startPosition = STAGEPOSITION.StagePosition.GetStagePosition( _index );
		Set_MyChaPosition( startPosition );
	}
	public void Set_MyChaPosition( Vector3 _pos ) {
		// The 8-unit lift is the same offset the move and jump methods add to stage positions.
		transform.localPosition = _pos + new Vector3( 0 , 8f , 0 );
	}

	#region MoveTo

	public void MoveTo_Cha( int _startIndex , int _purIndex ) {

		Vector3 startPosition = STAGEPOSITION.StagePosition.GetStagePosition( _startIndex );
		Vector3 purPosition = STAGEPOSITION.StagePosition.GetStagePosition( _purIndex );

		MoveTo_Cha(startPosition, purPosition);
	}

	public void MoveTo_Cha( Vector3 _start , Vector3 _end ) {
		transform.localPosition = _start + new Vector3( 0 , 8f , 0 );
		// Snaps to the start first, then eases to the target over one second.
		transform.DOLocalMove( _end + new Vector3( 0 , 8f , 0 ) , 1 ).SetEase(Ease.InCubic );

	}
	#endregion

	#region JumpTo

	public void JumpTo_Cha( int _startIndex ) {

		Vector3 startPosition = STAGEPOSITION.StagePosition.GetStagePosition( _startIndex ) + new Vector3(0,8.0f,0);
		// Integer division maps a stage index to its episode lock, so index 35 gives lock 2; the
		// target sits 34 units below that lock.
		Vector3 purPosition = STAGEPOSITION.EpisodeLockPosition.GetLockPosition ( (_startIndex / 17) ) + new Vector3(0,-34,0);

		transform.localPosition = startPosition;
		transform.DOLocalJump (purPosition, 50f, 1, 1 ).SetEase(Ease.InOutQuart);

		// Alpha and scale wait 0.5 s and then run for 0.5 s, so the fade and shrink end together
		// with the one-second jump.
		ta_MyCha.from = 1.0f;
		ta_MyCha.to = 0.0f;
		ta_MyCha.delay = 0.5f;
		ta_MyCha.duration = 0.5f;
		ta_MyCha.enabled = true;
		ta_MyCha.ResetToBeginning ();

		ts_MyCha.from = Vector3.one;
		ts_MyCha.to = Vector3.zero;
		ts_MyCha.delay = 0.5f;
		ts_MyCha.duration = 0.5f;
		ts_MyCha.enabled = true;
		ts_MyCha.ResetToBeginning ();

	}

	#endregion

	public void Set_Visible(bool _visible) {
		if(_visible) {
			transform.localScale = Vector3.one;
			gameObject.GetComponent<UIWidget>().alpha = 1.0f;
		} else {
			transform.localScale = Vector3.zero;
			gameObject.GetComponent<UIWidget>().alpha = 0.0f;
		}
	}

	IEnumerator Cor_LoopAni() {

		while(true) {

			// The wait comes before the first pick, so no random animation plays in the first five
			// seconds.
			yield return new WaitForSeconds(5f);

			// The integer Range excludes its upper bound, so rand is 0, 1 or 2 and one of the
			// three cases always runs.
			int rand = UnityEngine.Random.Range(0, 3);
			string str_aniName = "IDLE";

			switch(rand) {
			case 0:
				str_aniName = "CLEAR";
				break;
			case 1:
				str_aniName = "JOY";
				break;
			case 2:
				str_aniName = "TODAY";
				break;
			}

			GOHelper.setCharacterAnimation(sp_MyCha, str_aniName, false, false, 0);
			// Queues a looping IDLE on track 0, so the character returns to idle after the
			// one-shot ends.
			sp_MyCha.state.AddAnimation( 0, "IDLE" , true , 0f );

		}

	}

	public void Clicked_Cha() {

		if(sp_MyCha == null) {
			return;
		}

		// Restarting the loop after the click gives a full five-second wait before the next random
		// animation.
		StopCoroutine(cor_LoopAni);

		GOHelper.setCharacterAnimation(sp_MyCha, "TODAY", false, true, 0);
		sp_MyCha.state.AddAnimation( 0, "IDLE" , true , 0f );

		cor_LoopAni = StartCoroutine(Cor_LoopAni());
	}
}
