using System;
using UnityEngine;
using System.Collections.Generic;
using Coherent.UI;
using GAS.GameIndependent.Shared.Lang;
using LaunchieControllerNmsp;


public class QRLaunchieGUI : MonoBehaviour {
	public LaunchieController launchie;

	// you can add more fields to be used in other places in the GUI here, the same way the others are done.
	#region Object References
	public UIButton bigButton;
	public UIPopupList languageSelect;
	public UILabel versionInfo;
	public UISlider totalProgressBar;
	public UISlider partialProgressBar;
	public UILabel stateInfo;
	public UILabel loadinglabel;

	CoherentUIView webTex;

	string standardUrl;

	UILabel bigButtonLabel;
	LangToUrl[] langToUrls = new LangToUrl[0];
	Dictionary<string, string> langDict = new Dictionary<string,string>();

	string buttonText;
	string stateText;
	#endregion

	// note: use the keywords as defined in LvManager unless you know what you're doing
	#region LV Keywords
	const string varLauncherVersion = "VAR_LAUNCHERVERSION";
	const string varGameVersion = "VAR_GAMEVERSION";
	const string varCurrPatchNum = "VAR_CURRPATCHNUM";
	const string varCurrPatchSize = "VAR_CURRPATCHSIZE";
	const string varTotalPatchNum = "VAR_TOTALPATCHNUM";
	const string varPartialProgress = "VAR_PARTIALPROGRESS";
	const string varTotalProgress = "VAR_TOTALPROGRESS";
	const string varLatestVersion = "VAR_LATESTVERSION";
	const string varCurrWorkVersion = "VAR_CURRWORKVERSION";
	const string varErrorMessage = "VAR_ERRORMESSAGE";
	#endregion

	#region Loading / Unloading
	void Start () {

		Debug.Log("Development is OFF");

		// This caps Update at about 20 calls per second, and every GUI refresh below runs at that
		// rate.
		Application.targetFrameRate = 20;

		webTex = gameObject.GetComponentInChildren<CoherentUIView>();
		LvSetup.Init();

		if (launchie != null) {
			// Seeding oldState here means the starting state is not seen as a change, so Update's
			// one-shot actions fire only on a later transition.
			oldState = launchie.State;
		}

		if (webTex != null) {
			langToUrls = webTex.GetComponents<LangToUrl>();
			// This is captured before any language switch changes Page, so it stays the fallback
			// URL.
			standardUrl = webTex.Page;
			webTex.Listener.ViewCreated += HandleViewCreated;
			webTex.Listener.StopLoading += HandleStopLoad;
			webTex.Listener.NavigateTo += HandleUrlChanged;
		}

		if (bigButton != null) {
			UIEventListener.Get (bigButton.gameObject).onClick += OnBigButtonClicked;
			bigButtonLabel = bigButton.GetComponentInChildren<UILabel> ();
		}


		if (languageSelect != null) {
			languageSelect.onSelectionChange += OnLanguageSelect;
			languageSelect.items.Clear();
			foreach (string lang in Lv.AvailableLangs) {
				// The caption is the localised language name plus its code, e.g. "Name (de)".
				// langDict maps it back to the code, and a duplicate caption makes Add throw.
				string caption = Lv.Get("LV_LANG_" + lang.ToUpper(), null).ToString() + " (" + lang + ")";
				langDict.Add(caption, lang);
				languageSelect.items.Add(caption);
				if(lang.Equals(Lv.CurrentLang)) {
					languageSelect.selection = caption;
				}
			}
		}
	}
	#endregion


	void OnLanguageSelect(string lang) {
		Debug.Log("Lang changed");
		// The popup passes the caption, not the code. langChanged is consumed by the next Update.
		LvSetup.SwitchToLang(langDict[lang]);
		langChanged = true;
	}

	#region Coherent WebView
	string GetWebURL() {
		if (webTex == null) {
			return string.Empty;
		}
		string newLang;
		if (languageSelect != null && langDict.ContainsKey(languageSelect.selection)) {
			newLang = langDict[languageSelect.selection];
		} else {
			newLang = string.Empty;
		}
		// The first entry with a non-empty URL whose languageName matches the selected code wins.
		// With no selection or no match, standardUrl is used.
		foreach (LangToUrl tmpLangToUrl in langToUrls) {
			// only change the url if we're allowed to
			if (!string.IsNullOrEmpty(newLang) && !string.IsNullOrEmpty(tmpLangToUrl.websiteUrl)) {
				// if the selected language exists, load the corresponding url
				if (tmpLangToUrl.languageName.Equals(newLang)) {
					return tmpLangToUrl.websiteUrl;
				}
			}
		}

		// if there is none for our selected language or our language still wasn't determined,
		// load the standard url that was prefilled in Unity
		return standardUrl;
	}

	void LoadWebsite() {
		string tmpUrl = GetWebURL();
		// An empty URL means there is no view or no standard URL, so the page is left as is.
		if (!string.IsNullOrEmpty (tmpUrl)) {
			webTex.Page = tmpUrl;
		}
	}

	void HandleStopLoad() {
		// activate renderer and collider only when site has finished loading
		// collider is used for shoveling the mouse data over to Coherent, renderer for rendering the results.
		webTex.collider.enabled = true;
		webTex.renderer.enabled = true;
	}
	void HandleViewCreated(View view) {
		view.Load(webTex.Page);
	}

	void HandleUrlChanged(string url) {
		// when the browser navigates to another url, we generate a HandleUrlChanged event.
		// here we check if it's just the language change or if it actually should be opened in the default external browser
		string tmpUrl = url.Trim(Convert.ToChar(0));	// the url may contain trailing null characters, so we only take the part that's actually important for us.
		string webUrl = GetWebURL();
		// When navigation leaves the current language page, URLs not listed in any LangToUrl go to
		// the system browser. The view is then pointed back at the language page.
		if (string.IsNullOrEmpty(tmpUrl) || !tmpUrl.Equals(webUrl)) {
			// if yes, open it in external browser
			bool openExternalURL = true;
			foreach(LangToUrl tmpLangToUrl in langToUrls) {
				if(tmpLangToUrl.websiteUrl.Equals(tmpUrl)) {
					openExternalURL = false;
				}
			}
			if(openExternalURL) {
				Application.OpenURL(tmpUrl);
			}

			LoadWebsite();
		}
	}
	#endregion

	#region Update
	void OnBigButtonClicked(GameObject go) {
		// change behaviour according to the state we're in
		switch (launchie.State) {
		case QRLaunchieStates.CAN_LAUNCH_GAME: // if we can already play, launch the game process and finish this app
		case QRLaunchieStates.CAN_RESTART:	// if update was finished, restart
			launchie.ExitWithStart ();
			break;
		}
	}

	private string CreateLvPhrase(string lvKey) {
		// Placeholders are filled by variable name. Names not listed below stay unset.
		Lv tmpLv = Lv.Get (lvKey, Lv.CurrentLang);
		// fill in possible codes
		for (int i=0; i < tmpLv.VarCount; i++) {
			switch(tmpLv.Vars[i]) {
			case varCurrPatchNum:
				tmpLv.SetValue(i, launchie.CurrPatchNum);
				continue;
			case varCurrPatchSize:
				tmpLv.SetValue(i, launchie.CurrPatchSize);
				continue;
			case varCurrWorkVersion:
				tmpLv.SetValue(i, LaunchieController.GetFullVersionNumber(launchie.CurrProcessingVersion));
				continue;
			case varGameVersion:
				string gameVersionAsString = LaunchieController.GetFullVersionNumber(launchie.GameVersion);
				// If the full number were "V1.2.3", this yields "1.2": leading 'V's are stripped,
				// then the last dot-separated part is dropped.
				gameVersionAsString = gameVersionAsString.TrimStart('V');
				if(gameVersionAsString.Contains(".")) {
					gameVersionAsString = gameVersionAsString.Substring(0, gameVersionAsString.LastIndexOf('.'));
				}
				tmpLv.SetValue(i, gameVersionAsString);
				continue;
			case varLatestVersion:
				tmpLv.SetValue(i, LaunchieController.GetFullVersionNumber(launchie.LatestGameVersion));
				continue;
			case varLauncherVersion:
				tmpLv.SetValue(i, launchie.launcherVersion);
				continue;
			case varPartialProgress:
				// The progress is a 0..1 fraction, shown as a truncated percent, so 0.257 becomes
				// 25.
				tmpLv.SetValue(i, (int)(launchie.PartProgress * 100));
				continue;
			case varTotalPatchNum:
				tmpLv.SetValue(i, launchie.TotalPatchNum);
				continue;
			case varTotalProgress:
				tmpLv.SetValue(i, (int)(launchie.TotalProgress * 100));
				continue;
			case varErrorMessage:
				tmpLv.SetValue(i, launchie.ErrorMessage);
				continue;
			}
		}
		return tmpLv.ToString ();
	}

	private void UpdateGuiStrings() {

		// update the what's happening info
		switch (launchie.State) {
		case QRLaunchieStates.CAN_LAUNCH_GAME:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_CANPLAY");
			stateText = CreateLvPhrase("LV_STATETEXT_CANPLAY");
			break;
		case QRLaunchieStates.CAN_RESTART:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_CANRESTART");
			stateText = CreateLvPhrase("LV_STATETEXT_CANRESTART");
			break;
		case QRLaunchieStates.DOWNLOADING:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_DOWNLOADING");
			if(launchie.IsInitialInstallation) {
				stateText = CreateLvPhrase("LV_STATETEXT_INIT_DOWNLOADING");
			} else {
				stateText = CreateLvPhrase("LV_STATETEXT_DOWNLOADING");
			}
			break;
		case QRLaunchieStates.EXTRACTING:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_EXTRACTING");
			if(launchie.IsInitialInstallation) {
				stateText = CreateLvPhrase("LV_STATETEXT_INIT_EXTRACTING");
			} else {
				stateText = CreateLvPhrase("LV_STATETEXT_EXTRACTING");
			}
			break;
		case QRLaunchieStates.FINISHING:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_FINISHING");
			if(launchie.IsInitialInstallation) {
				stateText = CreateLvPhrase("LV_STATETEXT_INIT_FINISHING");
			} else {
				stateText = CreateLvPhrase("LV_STATETEXT_FINISHING");
			}
			break;
		// Outdated states show checking text because Update starts the download itself.
		case QRLaunchieStates.INITIALIZING:
		case QRLaunchieStates.CHECKING_LAUNCHER:
		case QRLaunchieStates.CHECKING_GAME:
		case QRLaunchieStates.LAUNCHER_OUTDATED:
		case QRLaunchieStates.GAME_OUTDATED:
			buttonText = CreateLvPhrase("LV_BIGBUTTON_CHECKING");
			stateText = CreateLvPhrase("LV_STATETEXT_CHECKING");
			break;
		// Any state not listed above counts as an error.
		default: // aka error
			buttonText = CreateLvPhrase("LV_BIGBUTTON_ERROR");
			stateText = CreateLvPhrase("LV_STATETEXT_ERROR");
			break;
		}
	}
	
	private void UpdateVersionInfo() {
		// update version info
		if (versionInfo != null && launchie != null) {
			if(launchie.GameVersion.Equals(LaunchieController.EmptyGameVersion)) {
				versionInfo.text = CreateLvPhrase("LV_VERSIONINFO_UNKNOWNGAME");
			} else {
				versionInfo.text = CreateLvPhrase("LV_VERSIONINFO");
			}
		}
	}

	private void UpdateStateInfo() {
		if (stateInfo != null) {
			stateInfo.text = stateText;
		}
	}

	private void UpdateBigButton() {
		if (bigButton != null) {
			// The label is written only when the text differs.
			if (bigButtonLabel != null && !bigButtonLabel.text.Equals(buttonText)) {
				bigButtonLabel.text = buttonText;
			}
			// The button is enabled only in the two states that OnBigButtonClicked acts on.
			if (launchie.State == QRLaunchieStates.CAN_LAUNCH_GAME || launchie.State == QRLaunchieStates.CAN_RESTART) {
				bigButton.isEnabled = true;
			} else {
				bigButton.isEnabled = false;
			}
		}
	}

	private void UpdateTotalProgressBar() {
		if (totalProgressBar != null) {
			totalProgressBar.sliderValue = launchie.TotalProgress;
		}
	}

	private void UpdatePartialProgressBar() {
		if (partialProgressBar != null) {
			partialProgressBar.sliderValue = launchie.PartProgress;
		}
	}

	private QRLaunchieStates oldState;
	private bool langChanged;
	void Update () {
		if (launchie != null) {
			#region Generate Strings for UI
			// This runs first every frame because UpdateStateInfo and UpdateBigButton read the
			// strings it sets.
			UpdateGuiStrings();
			#endregion
		
			// This must run before langChanged is cleared in the block below.
			if (langChanged) {
				LoadWebsite();
				if (loadinglabel != null) {
					// The label's GameObject name doubles as its Lv key.
					loadinglabel.text = Lv.Get (loadinglabel.name, Lv.CurrentLang).ToString ();
				}
			}

			// the following are only evaluated if something changes:
			if (oldState != launchie.State || langChanged) {

				// oldState is updated first so each transition triggers its actions only once.
				oldState = launchie.State;
				langChanged = false;

				// Version text is rebuilt only on a state or language change.
				UpdateVersionInfo();
				
				if (launchie.State == QRLaunchieStates.GAME_OUTDATED || launchie.State == QRLaunchieStates.LAUNCHER_OUTDATED) {
					// The download is started once per entry into an outdated state, because this
					// block runs only on a change.
					launchie.StartPatchDownload();
				}
				
				if (launchie.State == QRLaunchieStates.CAN_RESTART) {
					// Entering CAN_RESTART restarts at once, without waiting for the big button.
					launchie.ExitWithStart();
				}

			} // end of things that only need to be updated on a state change

			UpdateStateInfo();
			UpdateBigButton();
			UpdatePartialProgressBar();
			UpdateTotalProgressBar();
		}
	}
	#endregion
}
