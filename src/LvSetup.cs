/*
 * Configures the Lv language system from the LangFiles folder under the data path and picks a
 * language. The choice is the "language" PlayerPrefs entry or the OS UI language, falling back to
 * "en", then "de", then the first available language. SwitchToLang changes the language at run
 * time and stores it as the preference. GetLocalizedString reads a key in the current language.
 */
using UnityEngine;
using System.Globalization;
using System.IO;
using GAS.GameIndependent.Shared.Lang;

public class LvSetup : Lv {

	private LvSetup() { }

	public static void Init() {
		try {
			Lv.ThrowIOException = true;
			Lv.ThrowSetValueException = true;
			Lv.ImportAllKeysToUpper = true;
			string filepath = Path.Combine (Application.dataPath, "LangFiles");
			// Without the folder, Init returns before any language is selected, and the error is
			// only logged.
			if(!Directory.Exists(filepath)) {
				UnityEngine.Debug.LogError("Could not find LangFiles folder in assets");
				return;
			}
			Lv.Init(filepath);
			
			string preferedLang = string.Empty;
			if (PlayerPrefs.HasKey ("language")) {
				preferedLang = PlayerPrefs.GetString ("language");
			} else {
				// Example: a German OS UI culture gives "de".
				preferedLang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLower ();
			}
			
			if (!Lv.IsLangAvailable (preferedLang)) {
				if (Lv.IsLangAvailable ("en"))
					preferedLang = "en";
				else if (Lv.IsLangAvailable ("de"))
					preferedLang = "de";
				else if(Lv.AvailableLangs.Count > 0)
					preferedLang = Lv.AvailableLangs[0];
			}
			
			Lv.ImportLang (preferedLang);
			Lv.SetCurrentLang (preferedLang);
		} catch (System.Exception e) {
			// Any failure during setup is logged and swallowed, so callers continue with whatever
			// state Lv reached.
			UnityEngine.Debug.LogError("Exception caught: " + e);
		}
	}

	public static void SwitchToLang(string lang) {
		string lastLang = Lv.CurrentLang;
		if (!Lv.IsLangAvailable (lang)) {
			return;
		}
		Lv.ImportAllKeysToUpper = true;
		Lv.ImportLang (lang);
		Lv.SetCurrentLang (lang);
		// The preference is saved only when the current language actually changed. An unavailable
		// code returns earlier and leaves everything untouched.
		if (Lv.CurrentLang == lastLang) {
			return;
		}
		PlayerPrefs.SetString ("language", Lv.CurrentLang);
		PlayerPrefs.Save ();
	}
	
	public static string GetLocalizedString(string id) {
		return Lv.Get(id, Lv.CurrentLang).Format;
	}
}
