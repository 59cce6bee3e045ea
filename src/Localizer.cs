using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's language: saved in PlayerPrefs "Language" (first taken from the device), one font
/// per language, and the BTLabels to refresh when it changes. Once the master data is loaded it
/// hands the StringData table to NGUI's Localization.
/// </summary>
public class Localizer : Singleton<Localizer>
{
	public enum Locale { EN, KR, JP, TW }

	public Font[] fonts;

	Locale locale;
	bool fed;
	List<BTLabel> elements = new List<BTLabel>();

	protected override void Awake()
	{
		base.Awake();
		if (!Enum.TryParse(PlayerPrefs.GetString("Language", ""), out locale))
		{
			locale = Locale.EN;
			PlayerPrefs.SetString("Language", locale.ToString());
		}
		fonts = new Font[4];
		for (int i = 0; i < fonts.Length; i++)
			fonts[i] = Resources.Load<Font>("Font/Font_" + (Locale)i);
		Localization.language = locale.ToString();
	}

	void Update()
	{
		if (!fed && MasterData.instance.isLoaded)
			feedLocalization();
	}

	// MasterData keeps the StringData rows private; they are read once, after loading.
	void feedLocalization()
	{
		fed = true;
		var table = typeof(MasterData).GetField("stringTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MasterData.instance) as Dictionary<string, StringData>;
		if (table == null)
			return;
		foreach (Locale l in Enum.GetValues(typeof(Locale)))
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (var kv in table)
			{
				switch (l)
				{
				case Locale.EN: strings[kv.Key] = kv.Value.EN; break;
				case Locale.KR: strings[kv.Key] = kv.Value.KR; break;
				case Locale.JP: strings[kv.Key] = kv.Value.JP; break;
				case Locale.TW: strings[kv.Key] = kv.Value.TW; break;
				}
			}
			Localization.Set(l.ToString(), strings);
		}
	}

	public Locale getCurrentLocale()
	{
		return locale;
	}

	/// <summary>
	/// Saves the language and changes every registered label to it at once.
	/// </summary>
	public void setLocale(Locale _locale)
	{
		locale = _locale;
		PlayerPrefs.SetString("Language", locale.ToString());
		Localization.language = locale.ToString();
		foreach (BTLabel label in elements.ToArray())
		{
			if (label != null)
				label.onChangeLocale(locale);
		}
	}

	public void registerElement(BTLabel label)
	{
		if (!elements.Contains(label))
			elements.Add(label);
	}

	public void unregisterElement(BTLabel label)
	{
		elements.Remove(label);
	}
}
