/*
 * Popup whose okay handler closes it through the popup manager, with nothing to clean up on close.
 */
using UnityEngine;

public class PopupBtBoxComplete : MonoBehaviour {

	public Transform 	character;

	public void onOnKay() {
		Singleton<PopupManager>.instance.Close(gameObject);
	}

	public void onPopupClose() {
	}
}
