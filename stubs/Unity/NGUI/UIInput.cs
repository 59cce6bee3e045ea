// Stand-in for NGUI's UIInput: a text field value shown on its label, or the default text while empty; no keyboard.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	string mValue = "";
	string mDefault = "";

	public string defaultText { get { return mDefault; } set { mDefault = value ?? ""; UpdateLabel(); } }
	public string value { get { return mValue; } set { mValue = value ?? ""; UpdateLabel(); } }

	void UpdateLabel()
	{
		if (label != null) label.text = mValue.Length > 0 ? mValue : mDefault;
	}
}
