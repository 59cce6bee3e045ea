// Stand-in for NGUI's UILocalize: sets the label beside it to the localized text of its key when enabled and when the language changes.
using System.Collections.Generic;
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	static List<UILocalize> mActive = new List<UILocalize>();

	public string key;

	void OnEnable()
	{
		mActive.Add(this);
		Apply();
	}

	void OnDisable() { mActive.Remove(this); }

	void Apply()
	{
		if (string.IsNullOrEmpty(key)) return;
		UILabel label = GetComponent<UILabel>();
		if (label != null) label.text = Localization.Get(key);
	}

	internal static void OnLanguageChanged()
	{
		foreach (UILocalize l in mActive.ToArray())
			if (l != null) l.Apply();
	}
}
