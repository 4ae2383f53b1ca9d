// The start: does the Unity player's part for the launcher's scene and no more. It builds the
// scene's objects as the Inspector sets them, runs the engine loop until Application.Quit, prints
// the screen whenever it changes and takes typed input, one line a frame.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Coherent.UI;
using LaunchieControllerNmsp;
using UnityEngine;

static class Program
{
	const string EnglishPage = "http://127.0.0.1:8000/news/en.html";
	const string GermanPage = "http://127.0.0.1:8000/news/de.html";

	static void Main()
	{
		LaunchieController launchie = new GameObject("Launchie").AddComponent<LaunchieController>();
		launchie.launcherVersion = "1.0";
		launchie.launcherPatchUrl = "http://127.0.0.1:8000/launcher";
		launchie.gamePatchUrl = "http://127.0.0.1:8000/game";

		GameObject root = new GameObject("GUI");
		QRLaunchieGUI gui = root.AddComponent<QRLaunchieGUI>();
		gui.launchie = launchie;
		gui.bigButton = Child<UIButton>("BigButton", root);
		// The WidgetTests Button helper starts a button disabled by disabling its Collider, so the
		// big button carries one.
		gui.bigButton.gameObject.AddComponent<Collider>();
		// A typed "Return" parses as this key below, and the binding turns that key into a press
		// and click of the big button.
		gui.bigButton.gameObject.AddComponent<UIButtonKeyBinding>().keyCode = KeyCode.Return;
		UILabel buttonLabel = Child<UILabel>("BigButtonLabel", gui.bigButton.gameObject);
		gui.languageSelect = Child<UIPopupList>("LanguageSelect", root);
		gui.versionInfo = Child<UILabel>("VersionInfo", root);
		gui.stateInfo = Child<UILabel>("StateInfo", root);
		gui.loadinglabel = Child<UILabel>("LV_LOADING", root);
		gui.totalProgressBar = Child<UISlider>("TotalProgress", root);
		gui.partialProgressBar = Child<UISlider>("PartialProgress", root);

		CoherentUIView view = Child<CoherentUIView>("WebView", root);
		view.gameObject.AddComponent<Collider>().enabled = false;
		view.gameObject.AddComponent<Renderer>().enabled = false;
		view.Page = EnglishPage;
		// One LangToUrl per language names the page for that language; L7 waits for de.html after
		// German is picked.
		LangToUrl en = view.gameObject.AddComponent<LangToUrl>();
		en.languageName = "en";
		en.websiteUrl = EnglishPage;
		LangToUrl de = view.gameObject.AddComponent<LangToUrl>();
		de.languageName = "de";
		de.websiteUrl = GermanPage;

		// ReadLine blocks, so it runs on a background thread that cannot keep the process alive;
		// the thread ends when ReadLine gives null at the end of input.
		ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				typed.Enqueue(line.Trim());
		});
		reader.IsBackground = true;
		reader.Start();

		int frame = 0;
		string screen = null;
		Application.Run(() => {
			// True only on the second call, after one frame has let the components start.
			if (frame++ == 1)
				Console.WriteLine("languages: " + string.Join(" | ", gui.languageSelect.items));
			// Slider fractions are cut to whole percent: 0.456 prints as 45.
			string now = string.Format("{0} | button: {1} ({2}) | {3} | total {4}% | part {5}% | {6}",
				gui.stateInfo.text, buttonLabel.text, gui.bigButton.isEnabled ? "enabled" : "disabled",
				gui.versionInfo.text, (int)(gui.totalProgressBar.sliderValue * 100),
				(int)(gui.partialProgressBar.sliderValue * 100), gui.loadinglabel.text);
			// Screen lines start on the second frame, just after the language line, and repeat
			// only when the text changes.
			if (frame > 1 && now != screen)
				Console.WriteLine(screen = now);
			string input;
			KeyCode key;
			if (!typed.TryDequeue(out input))
				return;
			// Key names are tried first; Enum.TryParse is case-sensitive here and also takes a
			// bare number. The key goes down and up within one frame.
			if (Enum.TryParse(input, out key))
			{
				Input.FeedKeyDown(key);
				Input.FeedKeyUp(key);
			}
			else if (gui.languageSelect.items.Contains(input))
				gui.languageSelect.selection = input;
			else if (input.StartsWith("http://") || input.StartsWith("https://"))
				view.FollowLink(input);
		});
	}

	static T Child<T>(string name, GameObject parent) where T : Component, new()
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}
}
