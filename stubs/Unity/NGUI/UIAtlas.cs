// Stand-in for NGUI's UIAtlas: a list of named sprite entries; the art itself is missing.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	// A blank atlas (art not shipped, list never filled) holds any sprite asked of it, as the real one would.
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData d in spriteList)
			if (d.name == name) return d;
		return spriteList.Count == 0 ? new UISpriteData { name = name } : null;
	}
}
