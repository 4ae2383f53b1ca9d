/*
 * Fills an NGUI popup list with the names of the language text assets from Localization.instance
 * and selects the current language. It registers OnLanguageSelection by name as the popup's
 * callback, so each choice is written back to Localization.instance.currentLanguage.
 */
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// This script can be used to select the language using a popup list.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// Unity's Start function.
	/// </summary>

	void Start ()
	{
		mList = GetComponent<UIPopupList>();
		UpdateList();
		mList.eventReceiver = this.gameObject;
		mList.functionName = "OnLanguageSelection";
	}

	/// <summary>
	/// Refresh the contents of the list.
	/// </summary>

	void UpdateList ()
	{
		// Without a Localization instance or language list the popup keeps its items unchanged.
		// Null assets are skipped, so the item count can be lower than languages.Length.
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset asset = Localization.instance.languages[i];
				if (asset != null) mList.items.Add(asset.name);
			}
			mList.selection = Localization.instance.currentLanguage;
		}
	}

	/// <summary>
	/// Set the language and update the UI.
	/// </summary>

	void OnLanguageSelection (string language)
	{
		if (Localization.instance != null)
		{
			Localization.instance.currentLanguage = language;
		}
	}
}
