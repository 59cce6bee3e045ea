using UnityEngine;
using System;

/// <summary>
/// 이어하기 팝업 스크립트
/// PopupUserAccount.cs
/// </summary>
public class PopupUserAccount : MonoBehaviour 
{
	/// <summary>
	/// 현재 에피소드, 스테이지 정보 라벨
	/// </summary>
	public BTLabel txt_curEpisode = null;
	public BTLabel txt_curStage = null;	

	/// <summary>
	/// 이전 에피소드, 스테이지 정보 라벨
	/// </summary>
	public BTLabel txt_befEpisode = null;
	public BTLabel txt_befStage = null;

	/// <summary>
	/// 현재, 과거 에피소드의 배경, 셀렉트 텍스쳐
	/// </summary> 
	public GameObject obj_curBgNormal = null;   
	public GameObject obj_curBgSelected = null;

	public GameObject obj_befBgNormal = null;
	public GameObject obj_befBgSelected = null;

	public GameObject obj_curSelectEffect = null;
	public GameObject obj_befSelectEffect = null;

	/// <summary>
	/// 닫기, 확인 버튼 콜백
	/// </summary>
	private Action closeCallback;
	private Action<int> okCallback;

	// 선택중인 버튼 체크
	private bool b_SelectBefore = false;


	/// <summary>
	/// Init the specified closecallback and okcallback.
	/// </summary>
	/// <param name="_closeCallback">Closecallback.</param>
	/// <param name="_okCallback">Okcallback.</param>
	public void Init(Action _closeCallback , Action<int> _okCallback)
	{
		b_SelectBefore = false;
		closeCallback = _closeCallback;
		okCallback = _okCallback;
	}


	/// <summary>
    /// 이전 에피소드 표시 메소드
    /// </summary>
    /// <param name="_beforeEp">Before ep.</param>
    /// <param name="_beforeSt">Before st.</param>

	public void SetInfo(int _beforeEp, int _beforeSt)
	{
		// 현재 episode, stage 정보
		txt_curEpisode.Format("COM_EPISODENUM", GlobalDataManager.UserData.userMaxEpisode + 1);
		txt_curStage.Format("COM_STAGENUM", GlobalDataManager.UserData.userMaxStage + 1);

		// 옛날 episode, stage 정보

		txt_befEpisode.Format("COM_EPISODENUM", _beforeEp);
		txt_befStage.Format("COM_STAGENUM", _beforeSt);

		// Refreshes the toggle visuals so a reused popup starts on the current entry, since Init
		// resets the choice.
		SetToggleBtn();
	}

	/// <summary> 
    /// 계정별 에피소드 선택 버튼 토글 처리
    /// </summary>
    public void SetToggleBtn()
    {
        // The two entries always show opposite states: the chosen one gets its selected background
        // and effect, the other its normal background.
        obj_curBgNormal.SetActive(b_SelectBefore);
        obj_befBgNormal.SetActive(!b_SelectBefore);

		obj_curSelectEffect.SetActive(!b_SelectBefore);
		obj_befSelectEffect.SetActive(b_SelectBefore);

		obj_curBgSelected.SetActive(!b_SelectBefore);
		obj_befBgSelected.SetActive(b_SelectBefore);
    }

	/// <summary>
	/// 닫기 버튼 함수
	/// </summary>
	public void Clicked_Close()
	{
		// The callback runs before the popup is closed, so it can still read this popup's state.
		if (closeCallback != null)
			closeCallback();

		Singleton<PopupManager>.instance.Close(transform.gameObject);
	}

	/// <summary>
    /// 이전 에피소드 선택 시 호출
    /// </summary>
	public void Clicked_Before()
	{

		// Re-selecting the already chosen entry does nothing, so the visuals are not redone.
		if(b_SelectBefore == true)
			return;

		b_SelectBefore = true;
		SetToggleBtn();
	}

    /// <summary>
    /// 현재 에피소드 선택 시 호출
    /// </summary>
	public void Clicked_Current()
	{
		if(b_SelectBefore == false)
			return;

		b_SelectBefore = false;
		SetToggleBtn();
	}

	/// <summary>
    /// 이어하기 팝업 확인 버튼 함수
    /// </summary>
	public void Clicked_OK()
	{
		// 확인 버튼
		// false : 현재 에피소드 정보를 선택한 경우
		if(b_SelectBefore == false)
		{
			if(okCallback != null)
				okCallback(0);

		}
		// true : 이전 에피소드 정보를 선택한 경우
		else if(b_SelectBefore == true)
		{
			if(okCallback != null)
				okCallback(1); 

		}

		Singleton<PopupManager>.instance.Close(transform.gameObject);
	}

}
