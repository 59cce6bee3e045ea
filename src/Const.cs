/// <summary>
/// Build settings shared by several scripts. pk is the AES-256 key (32 characters) for the data
/// this build keeps on the device: downloaded databases and the saved user keys.
/// </summary>
public static class Const
{
	public const string pk = "skFckovAIQc4FICQvdjCRRKGFbhVHSGm";
}
