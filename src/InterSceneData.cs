using System.Collections.Generic;

/// <summary>
/// Values handed from one scene to the next; SceneManager clears the table after each change.
/// </summary>
public static class InterSceneData
{
	static Dictionary<string, object> table = new Dictionary<string, object>();

	public static void addData(string key, object value)
	{
		table[key] = value;
	}

	public static object getData(string key)
	{
		object value;
		table.TryGetValue(key, out value);
		return value;
	}

	public static void clearTable()
	{
		table.Clear();
	}
}
