// Stand-in for NGUI's UISprite: holds the atlas and sprite name; nothing is drawn.
public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
	// Quality flags of the project's own NGUI change, written by SetQualitySelectType.
	public bool forceHighQuality;
	public bool forceLowQuality;
}
