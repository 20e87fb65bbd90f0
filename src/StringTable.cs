using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's text by key, read from the current language's file Resources/Languages/&lt;language&gt;.txt
/// ("KEY = value" lines, "//" comments, "\n" in a value for a line break). The table is read again
/// when the language changes.
/// </summary>
public static class StringTable
{
	private static string _language;
	private static Dictionary<string, string> _strings = new Dictionary<string, string>();

	/// <summary>
	/// The text for the key in the current language, or the key itself when the table lacks it.
	/// </summary>
	public static string GetString(string key)
	{
		string value;
		if (key != null && Strings.TryGetValue(key, out value))
		{
			return value;
		}
		return key;
	}

	/// <summary>
	/// The key whose text in the current language is the given text, or the text itself when no
	/// key has it.
	/// </summary>
	public static string GetKey(string text)
	{
		foreach (KeyValuePair<string, string> entry in Strings)
		{
			if (entry.Value == text)
			{
				return entry.Key;
			}
		}
		return text;
	}

	private static Dictionary<string, string> Strings
	{
		get
		{
			string language = Localization.instance.currentLanguage;
			if (language != _language)
			{
				_language = language;
				_strings = Load(language);
			}
			return _strings;
		}
	}

	private static Dictionary<string, string> Load(string language)
	{
		var strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Languages/" + language, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			Bridaro.Common.Logger.LogMessage("StringTable: no text for language " + language, Bridaro.Common.Logger.LogType.Warning);
			return strings;
		}

		foreach (string rawLine in asset.text.Split('\n'))
		{
			string line = rawLine.Trim();
			int separator = line.IndexOf('=');
			if (line.Length == 0 || line.StartsWith("//") || separator <= 0)
			{
				continue;
			}
			string key = line.Substring(0, separator).Trim();
			strings[key] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
		}
		return strings;
	}
}
