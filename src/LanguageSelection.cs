using UnityEngine;

/// <summary>
/// Attaching this script to a popup list will make it show a list of all the available languages.
/// Don't forget to specify the names for each language in the Localization file.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();
		UpdateList();
		
		// Wired after UpdateList so that setting the initial selection does not route back into
		// OnLanguageSelection.
		mList.eventReceiver = gameObject;
		// The method is looked up by this name, so renaming OnLanguageSelection breaks the link.
		mList.functionName = "OnLanguageSelection";
	}

	/// <summary>
	/// Update the contents of the list.
	/// </summary>

	void UpdateList ()
	{
		// With no instance or no language list, the popup keeps its existing items.
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset ta = Localization.instance.languages[i];
				// Null entries are skipped, so the list can be shorter than the languages array.
				if (ta != null) mList.items.Add(ta.name);
			}

			mList.selection = Localization.instance.currentLanguage;
		}
	}

	/// <summary>
	/// Call the localization's OnLocalize function when a new item gets selected.
	/// </summary>

	void OnLanguageSelection (string language)
	{
		if (Localization.instance != null)
		{
			Localization.instance.currentLanguage = language;
		}
	}
}
