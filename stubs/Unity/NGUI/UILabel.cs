// Stand-in for NGUI's UILabel: holds text, font settings and effect colour, and measures text with a fixed glyph estimate; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public Font trueTypeFont;
	public UIFont bitmapFont;
	public int fontSize = 16;
	public int spacingX, spacingY;
	public float floatSpacingX, floatSpacingY;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			// Only ResizeFreely and ResizeHeight change the widget here; ShrinkContent does not
			// scale the text down to fit, as NGUI does.
			if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight)
			{
				Vector2 s = Measure(overflowMethod == Overflow.ResizeHeight, null, null);
				if (overflowMethod == Overflow.ResizeFreely) width = Mathf.CeilToInt(s.x);
				height = Mathf.CeilToInt(s.y);
			}
		}
	}

	public Vector2 printedSize { get { return Measure(overflowMethod != Overflow.ResizeFreely, null, null); } }

	float lineHeight { get { return fontSize + spacingY + floatSpacingY; } }

	// Lays the visible characters out in lines (markup stripped) and returns the printed size.
	Vector2 Measure(bool wrap, List<Rect> boxes, List<string> urls)
	{
		float x = 0f, maxX = 0f;
		int lines = 1;
		string url = null;
		string t = mText;
		for (int i = 0; i < t.Length; i++)
		{
			char c = t[i];
			if (c == '[')
			{
				int j = t.IndexOf(']', i);
				if (j > i)
				{
					string tag = t.Substring(i + 1, j - i - 1);
					if (tag.StartsWith("url=")) { url = tag.Substring(4); i = j; continue; }
					if (tag == "/url") { url = null; i = j; continue; }
					if (IsMarkup(tag)) { i = j; continue; }
				}
			}
			if (c == '\n') { x = 0f; lines++; continue; }
			// Characters from U+2E80 up count a full fontSize wide and all others half, plus
			// spacing, in place of the font's glyph widths; for fontSize 16 and no spacing, "ab"
			// measures 16 wide.
			float w = (c >= 0x2E80 ? fontSize : fontSize * 0.5f) + spacingX + floatSpacingX;
			// Wrapping breaks before any character that would pass the width, not at spaces as
			// NGUI does.
			if (wrap && x > 0f && x + w > width) { x = 0f; lines++; }
			if (boxes != null) { boxes.Add(new Rect(x, (lines - 1) * lineHeight, w, lineHeight)); urls.Add(url); }
			x += w;
			if (x > maxX) maxX = x;
		}
		return new Vector2(maxX, lines * lineHeight);
	}

	static bool IsMarkup(string tag)
	{
		switch (tag)
		{
			case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
			case "sub": case "/sub": case "sup": case "/sup": case "c": case "/c": return true;
		}
		if (tag.Length != 6 && tag.Length != 8) return false;
		foreach (char c in tag)
			if (!System.Uri.IsHexDigit(c)) return false;
		return true;
	}

	// The [url=...] link under a world position, or null when the point is not on a linked character.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		List<Rect> boxes = new List<Rect>();
		List<string> urls = new List<string>();
		Measure(overflowMethod != Overflow.ResizeFreely, boxes, urls);
		Vector3 p = transform.InverseTransformPoint(worldPos);
		Vector2 po = pivotOffset;
		Vector2 local = new Vector2(p.x + po.x * width, (1f - po.y) * height - p.y);
		for (int i = 0; i < boxes.Count; i++)
			if (boxes[i].Contains(local)) return urls[i];
		return null;
	}
}
