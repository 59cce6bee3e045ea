/*
 * Asks the player for a store review: OK closes, sets ReviewComplete to 1 and opens the store
 * page, while Not Now only closes. The stored callback runs from onPopupClose, not from either
 * button.
 */
using UnityEngine;

public class PopupReview : MonoBehaviour
{
	System.Action closeCallBack;

	public void SetCallBack(System.Action _closeCallBack)
	{
		closeCallBack = _closeCallBack;
	}

	public void Clicked_NotNow()
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0f, null, false);
	}

	public void Clicked_Ok()
	{
		Singleton<PopupManager>.instance.Close(gameObject, 0f, null, false);
		PlayerPrefs.SetInt ("ReviewComplete", 1);
		Application.OpenURL("market://details?id=com.example.puzzlegame");
	}

	public void onPopupClose()
	{
		if( closeCallBack != null )
			closeCallBack();
	}
}
