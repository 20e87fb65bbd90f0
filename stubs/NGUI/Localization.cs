// Stand-in for NGUI's localization manager: the language files found and the one chosen.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Kept across levels. Its languages are the text assets under Resources/Languages, each named after
/// its language; only a language with a file can be chosen.
/// </summary>
public class Localization : MonoBehaviour
{
	static Localization mInstance;

	public TextAsset[] languages;

	[SerializeField] string mLanguage = "English";

	/// <summary>
	/// The manager, created on first use.
	/// </summary>
	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("Localization");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Localization>();
			}
			return mInstance;
		}
	}

	void Awake()
	{
		if (mInstance == null) mInstance = this;
		if (languages == null || languages.Length == 0)
		{
			Object[] assets = Resources.LoadAll("Languages");
			List<TextAsset> found = new List<TextAsset>();
			foreach (Object asset in assets)
			{
				TextAsset ta = asset as TextAsset;
				if (ta != null) found.Add(ta);
			}
			languages = found.ToArray();
		}
	}

	/// <summary>
	/// The chosen language; setting a name without a language file keeps the current one.
	/// </summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (languages == null) return;
			foreach (TextAsset ta in languages)
			{
				if (ta != null && ta.name == value)
				{
					mLanguage = value;
					return;
				}
			}
		}
	}
}
