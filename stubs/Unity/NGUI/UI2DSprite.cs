// Stand-in for NGUI's UI2DSprite: holds a Unity Sprite; nothing is drawn.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	public Sprite sprite2D;
}
