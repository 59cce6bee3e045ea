/*
 * Shows a notice banner image fetched from a URL and runs an optional callback when the detail
 * action is triggered.
 */
using UnityEngine;
using System;

public class NoticeItem : MonoBehaviour {

	public UI2DSprite img_Banner;

	Action detailCallBack;

	public void Set_Notice(string _url, Action _detailCallBack = null) {

		Singleton<NetworkManager>.instance.sendDownloadImg(_url, img_Banner, true);
		this.detailCallBack = _detailCallBack;
	}

	public void Clicked_Detail() {

		// With no callback given, clicking does nothing.
		if (detailCallBack != null) {
			detailCallBack();
		}
	}
}
