// Stand-in for NGUI's Localization: key lookup in the string table the host gives for each language.
using System.Collections.Generic;

public static class Localization
{
	static Dictionary<string, Dictionary<string, string>> mTables = new Dictionary<string, Dictionary<string, string>>();
	static string mLanguage = "EN";

	public static bool localizationHasBeenSet;

	public static string language
	{
		get { return mLanguage; }
		set
		{
			mLanguage = value;
			localizationHasBeenSet = true;
			UILocalize.OnLanguageChanged();
		}
	}

	// Host: the strings of one language.
	public static void Set(string lang, Dictionary<string, string> table)
	{
		mTables[lang] = table;
		if (lang == mLanguage) UILocalize.OnLanguageChanged();
	}

	public static bool Exists(string key)
	{
		Dictionary<string, string> t;
		return key != null && mTables.TryGetValue(mLanguage, out t) && t.ContainsKey(key);
	}

	// The text of key in the current language, or the key itself when the table lacks it.
	public static string Get(string key)
	{
		Dictionary<string, string> t;
		string v;
		if (key != null && mTables.TryGetValue(mLanguage, out t) && t.TryGetValue(key, out v)) return v;
		return key;
	}
}
