// Stand-in for NGUI's UIBasicSprite: holds the sprite draw type and fill amount; nothing is drawn.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	public Type type = Type.Simple;
	float mFill = 1f;

	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}
