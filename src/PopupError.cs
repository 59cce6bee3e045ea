/*
 * Shows error text, with an optional stack trace on the next line, cut to its first 80000
 * characters. The copy button copies that same cut text, and closing runs the optional callback
 * after asking the popup manager to close.
 */
using System;
using UnityEngine;

public class PopupError : MonoBehaviour {

	private string log;
	private Action onClose;

	public void setText(string _log, string _stacktrace, Action _action = null) {
		log = string.Format("{0}\n{1}", _log, _stacktrace);
		if (log.Length > 80000) {
			log = log.Substring(0, 80000);
		}
		
		transform.Find("Label").GetComponent<UILabel>().text = log;
		onClose = _action;
	}

	public void setText(string _log, Action _action = null) {
		log = _log;
		
		if (log.Length > 80000) {
			log = log.Substring(0, 80000);
		}

		transform.Find("Label").GetComponent<UILabel>().text = log;
		onClose = _action;
	}

	public void onCopyBtn() {
		Clipboard.copyTextToClipboard(log);
	}

	public void onCloseBtn() {
		Singleton<PopupManager>.instance.Close(gameObject);

		if (onClose != null) {
			onClose();
		}
	}

}
