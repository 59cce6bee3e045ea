// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dClippedSprite, tk2dSpriteDefinition): they hold sprite name, colour, scale, sorting order and clip rect; nothing is drawn.
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	// Art is missing: every sprite measures one board cell (66 units) until a builder says otherwise.
	public Bounds untrimmedBounds = new Bounds(Vector3.zero, new Vector3(66f, 66f, 0f));
	public Bounds GetUntrimmedBounds() { return untrimmedBounds; }
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	tk2dSpriteDefinition current;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return current ?? (current = new tk2dSpriteDefinition()); }
	}

	public bool SetSprite(string spriteName)
	{
		current = new tk2dSpriteDefinition { name = spriteName };
		return true;
	}

	// No camera works out pixel sizes here, so pixel-perfect is the natural scale.
	public void MakePixelPerfect() { scale = Vector3.one; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0, 0, 1, 1);
}
