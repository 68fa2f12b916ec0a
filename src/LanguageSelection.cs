using UnityEngine;

/// <summary>
/// Attaching this script to a popup list will make it respond to changes in localization.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Awake () 
	{
		mList = GetComponent<UIPopupList>();	
		// Filled in Awake so the list holds languages before other scripts read it in Start.
		Refresh();
	}

	void Start ()
	{
		// Reads UIPopupList.current, which refers to the list raising the change.
		EventDelegate.Add(mList.onChange, delegate () { Localization.language = UIPopupList.current.value; });
	}

	/// <summary>
	/// Update the popup list's contents to match the known list of languages.
	/// </summary>

	public void Refresh ()
	{
		if (mList != null && Localization.knownLanguages != null)
		{
			// Cleared first so repeated refreshes do not duplicate entries.
			mList.Clear();

			for (int i = 0, b = Localization.knownLanguages.Length; i < b; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			// Selects the active language after the items are added.
			mList.value = Localization.language;
		}
	}
}
