using UnityEngine;

/// <summary>
/// 포켓 UI
/// </summary>
public class PocketUI : MonoBehaviour
{
	/// <summary> 포켓 </summary>
	private GameObject pocket;

	/// <summary> 포켓 설명 </summary>
	private GameObject tip;

	/// <summary> 돌아가기 버튼 </summary>
	private GameObject backBtn;

	/// <summary> 블록 UI </summary>
	private UISprite blockSprite;


	#region Methods : Public

	/// <summary>
	/// 포켓 초기화
	/// </summary>
	public void Awake()
	{
		// The child paths "PocketBG", "Tip", "Btn" and "PocketBG/Block" must exist under this
		// object, or Find returns null and the next line throws.
		pocket = transform.Find( "PocketBG").gameObject;
		tip = transform.Find( "Tip").gameObject;
		backBtn = transform.Find( "Btn").gameObject;

		blockSprite = transform.Find( "PocketBG/Block").GetComponent<UISprite>();

		// showTip also activates this object, so the pocket UI stays enabled while the tip, pocket
		// and back button all start hidden.
		showTip( false);
		showPocket( false);
		backBtn.gameObject.SetActive( false);

		// Passing NA hides the block sprite, so no stale block shows before a block is equipped.
		applyPocketAnim( EN_CNST.NA);
	}

	/// <summary>
	/// 블록 장착 UI
	/// </summary>
	public void showTip( bool show)
	{
		// 활성화
		gameObject.SetActive( true);
		tip.gameObject.SetActive( show);
		backBtn.SetActive( show);
	}

	/// <summary>
	/// 포켓 UI
	/// </summary>
	public void showPocket( bool show)
	{
		// 활성화
		pocket.SetActive( show);
		if( show)
			enablePocketBtn(true);
	}

	/// <summary>
	/// 블록 장착 적용
	/// </summary>
	public void onApplyPocket()
	{
		GameManager gameMgr = GameManager.instance;

		// STEP : 설명 끄기
		showTip( false);
		// Showing the pocket also re-enables its button, which onPocketClick disables while a swap
		// is animating.
		showPocket( true);

		// STEP : 광역 효과 켜기
		gameMgr.setDimmedMode( false, true, false);

		// STEP : UI 레이어 조정
		gameMgr.setFrontUILayer(gameMgr.blockUI.gameObject , false);
		// The block UI and this UI are both pushed back from the front layer, reversing the
		// highlight used while the tip was open.
		gameMgr.setFrontUILayer(gameObject , false);

		// STEP : UI 동기화
		applyPocketAnim( gameMgr.shapeManager.cnst0);
		// 6218 :: 예상 블록 연출 조정
		gameMgr.shapeManager.setPocketBlock();
		gameMgr.shapeManager.changeCurrentCnst();

		// STEP : 게임 재개
		gameMgr.revertGameStatus();
	}

	/// <summary>
	/// 꺼꾸로 돌아가기 버튼
	/// </summary>
	public void onCloseBtn()
	{
		GameManager gameMgr = GameManager.instance;

		// STEP : UI 복원
		gameMgr.setDimmedMode( false, true, false);
		gameMgr.setFrontUILayer(gameMgr.blockUI.gameObject , false);
		gameMgr.setFrontUILayer(gameObject , false);

		// STEP : UI 끄기
		showTip( false);

		// STEP : 게임 재개
		gameMgr.revertGameStatus();
	}

	public void enablePocketBtn(bool enable)
	{
		pocket.GetComponent<UIButton>().enabled = enable;
	}

	/// <summary>
	/// 포켓 블록 클릭 이벤트
	/// </summary>
	public void onPocketClick()
	{
		GameManager gameMgr = GameManager.instance;

		// 블록 교체 가능 여부 체크
		if( !gameMgr.shapeManager.isPocketEnable())
			return;
		// The swap is refused if the pocket is disabled or the pocket block has no space on the
		// board. In that case nothing changes and the button stays enabled.
		if( !gameMgr.shapeManager.isExistSpace( gameMgr.shapeManager.pocketBlock))
			return;

		// The button is disabled before the swap so repeated taps cannot apply the pocket twice
		// while the tween plays.
		enablePocketBtn(false);

		// 포켓 로직 적용
		gameMgr.shapeManager.applyPocket();

		TweenPosition position = blockSprite.GetComponent<TweenPosition>();
		TweenScale scale = blockSprite.GetComponent<TweenScale>();

		// The tweens are reset to their from values and then reversed, so the block animates back
		// from the pocket.
		scale.value = scale.from;
		position.value = position.from;

		scale.PlayReverse();
		position.PlayReverse();


		// applyEnd is scheduled by name after the position tween's duration. If the tween
		// durations differ, the scale tween may still be running when the panel is hidden.
		Invoke("applyEnd", position.duration);									//이동 연출 끝난 후 꺼주는 처리
	}

	/// <summary>
	/// 포켓 사용 완료 시 처리
	/// </summary>
	public void applyEnd()
	{
		// 포켓 연출 초기화
		applyPocketAnim( EN_CNST.NA);

		// 포켓 UI 변경
		GameManager gameMgr = GameManager.instance;

		// 5659 :: 예상 블록과 현재의 블록 동기화
		gameMgr.shapeManager.refreshNextblockSprite();

		// 패널 끄기
		showPocket( false);
	}

	/// <summary>
	/// 블록 연출
	/// </summary>
	public void applyPocketAnim( EN_CNST cnst)
	{
		// NA means there is no pocket block, so the sprite is hidden and no tween is started.
		if( cnst == EN_CNST.NA)
		{
			blockSprite.gameObject.SetActive( false);
			return;
		}

		// 초기화
		blockSprite.gameObject.SetActive( true);

		// 스프라이트 동기화
		string spreiteName = BlockUI.getBlockSpriteName( cnst);
		blockSprite.spriteName = spreiteName;
		// MakePixelPerfect resizes the sprite to the new atlas sprite, since block shapes differ
		// in size.
		blockSprite.MakePixelPerfect();

		TweenPosition position = blockSprite.GetComponent<TweenPosition>();
		TweenScale scale = blockSprite.GetComponent<TweenScale>();

		scale.value = scale.from;
		position.value = position.from;

		scale.PlayForward();
		position.PlayForward();
	}
	#endregion
}
