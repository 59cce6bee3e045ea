// Stand-in for NGUI's UITexture: holds a texture; nothing is drawn.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}
