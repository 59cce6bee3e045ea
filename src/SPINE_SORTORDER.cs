/// <summary>
/// Sorting orders of Spine characters drawn over the UI.
/// </summary>
public static class SPINE_SORTORDER
{
	public const int LOADING_SORTORDER = 10000;
}
