// Host helper (not part of NGUI): one line telling what an object's NGUI components show, for the player's show command.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIShow
{
	public static string Describe(GameObject go)
	{
		if (go == null) return "";
		List<string> parts = new List<string>();
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is UILabel) parts.Add("label \"" + ((UILabel)c).text.Replace("\n", "\\n") + "\"");
			else if (c is UISprite) parts.Add("sprite " + (((UISprite)c).spriteName ?? "-"));
			else if (c is UI2DSprite) parts.Add("sprite2D " + (((UI2DSprite)c).sprite2D != null ? ((UI2DSprite)c).sprite2D.name : "-"));
			else if (c is UITexture) parts.Add("texture " + (((UITexture)c).mainTexture != null ? ((UITexture)c).mainTexture.name : "-"));
			else if (c is UIButton) parts.Add(((UIButton)c).isEnabled ? "button" : "button(disabled)");
			else if (c is UIProgressBar) parts.Add("value " + ((UIProgressBar)c).value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
			else if (c is UIInput) parts.Add("input \"" + ((UIInput)c).value + "\"");
		}
		return string.Join(", ", parts);
	}
}
