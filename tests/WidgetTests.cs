/*
 * Component tests run inside the test process: each builds its own objects, feeds axes and keys
 * through Input and steps Application.Frame, then checks transforms, tween colours, sent messages,
 * camera rects or list items. The scene, input and UICamera focus are static and shared, so tests
 * run one at a time and the focus test resets its flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine's scene and input are static, so no tests run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WidgetTests
{
	static T Make<T>(string name = "test") where T : Component, new()
	{
		return new GameObject(name).AddComponent<T>();
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			Application.Frame();
	}

	// W1
	[Theory]
	[InlineData(MouseLook.RotationAxes.MouseXAndY, 345f, 15f)]
	[InlineData(MouseLook.RotationAxes.MouseX, 0f, 15f)]
	[InlineData(MouseLook.RotationAxes.MouseY, 345f, 0f)]
	public void MouseLookTurnsPerAxes(MouseLook.RotationAxes axes, float pitch, float yaw)
	{
		MouseLook look = Make<MouseLook>();
		look.axes = axes;
		Input.FeedAxis("Mouse X", 1f);
		Input.FeedAxis("Mouse Y", 1f);
		Application.Frame();
		Assert.Equal(new Vector3(pitch, yaw, 0f), look.transform.localEulerAngles);
	}

	[Fact]
	public void MouseLookClampsPitchAndPausesOnLeftAlt()
	{
		MouseLook look = Make<MouseLook>();
		look.axes = MouseLook.RotationAxes.MouseY;
		// -10 would tilt by +150, but pitch is held at 60.
		Input.FeedAxis("Mouse Y", -10f);
		Application.Frame();
		Assert.Equal(60f, look.transform.localEulerAngles.x);

		// Each LeftAlt press toggles a pause: the first freezes pitch at 60, the second resumes
		// it, and 60 - 5 × 15 = -15 wraps to 345.
		Input.FeedKeyDown(KeyCode.LeftAlt);
		Application.Frame();
		Input.FeedAxis("Mouse Y", 5f);
		Application.Frame();
		Assert.Equal(60f, look.transform.localEulerAngles.x);

		Input.FeedKeyDown(KeyCode.LeftAlt);
		Input.FeedAxis("Mouse Y", 5f);
		Application.Frame();
		Assert.Equal(345f, look.transform.localEulerAngles.x);
	}

	[Fact]
	public void MouseLookFreezesRigidbodyAtStart()
	{
		GameObject go = new GameObject("body");
		Rigidbody body = go.AddComponent<Rigidbody>();
		go.AddComponent<MouseLook>();
		// freezeRotation is set during the first frame, when MouseLook starts.
		Application.Frame();
		Assert.True(body.freezeRotation);
	}

	/// <summary>
	/// The Collider's enabled flag decides whether the button starts enabled; one frame lets it
	/// start.
	/// </summary>
	static UIButton Button(bool enabled)
	{
		UIButton button = Make<UIButton>();
		button.gameObject.AddComponent<Collider>().enabled = enabled;
		Application.Frame();
		return button;
	}

	static Color ColorOf(UIButton button)
	{
		return button.GetComponent<TweenColor>().color;
	}

	// W2
	[Fact]
	public void DisabledButtonShowsDisabledColorAtOnce()
	{
		// Grey at once, without a tween.
		UIButton button = Button(false);
		Assert.Equal(Color.grey, ColorOf(button));
	}

	[Fact]
	public void SettingIsEnabledTweensBetweenColors()
	{
		UIButton button = Button(true);
		button.isEnabled = false;
		Application.Frame();
		// One frame in, the colour is still between the two; twenty frames reach grey and switch
		// the tween off.
		Assert.NotEqual(Color.grey, ColorOf(button));
		Frames(20);
		Assert.Equal(Color.grey, ColorOf(button));
		Assert.False(button.GetComponent<TweenColor>().enabled);

		button.isEnabled = true;
		Frames(20);
		Assert.Equal(button.defaultColor, ColorOf(button));
	}

	[Fact]
	public void HoverAndPressDoNothingWhileDisabled()
	{
		UIButton button = Button(false);
		// While disabled, hover and press leave the button grey; after enabling, a press tweens to
		// the pressed colour.
		button.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Frames(20);
		Assert.Equal(Color.grey, ColorOf(button));

		button.isEnabled = true;
		Frames(20);
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Frames(20);
		Assert.Equal(button.pressed, ColorOf(button));
	}

	class Receiver : MonoBehaviour
	{
		public List<string> calls = new List<string>();
		void OnPress(bool isPressed) { calls.Add("press " + isPressed); }
		void OnClick() { calls.Add("click"); }
	}

	// W3
	[Fact]
	public void KeyBindingPressesAndClicks()
	{
		UIButtonKeyBinding binding = Make<UIButtonKeyBinding>();
		binding.keyCode = KeyCode.Return;
		Receiver receiver = binding.gameObject.AddComponent<Receiver>();
		// Key down sends OnPress(true) in that frame; key up sends OnPress(false) and then
		// OnClick.
		Input.FeedKeyDown(KeyCode.Return);
		Application.Frame();
		Assert.Equal(new[] { "press True" }, receiver.calls);
		Input.FeedKeyUp(KeyCode.Return);
		Application.Frame();
		Assert.Equal(new[] { "press True", "press False", "click" }, receiver.calls);
	}

	[Fact]
	public void KeyBindingIsSilentWhileInputHasFocus()
	{
		UIButtonKeyBinding binding = Make<UIButtonKeyBinding>();
		binding.keyCode = KeyCode.Return;
		Receiver receiver = binding.gameObject.AddComponent<Receiver>();
		UICamera.inputHasFocus = true;
		Input.FeedKeyDown(KeyCode.Return);
		Input.FeedKeyUp(KeyCode.Return);
		Application.Frame();
		// Reset before the assertion, so a failure cannot leave focus set for later tests.
		UICamera.inputHasFocus = false;
		Assert.Empty(receiver.calls);
	}

	// W4
	[Fact]
	public void ButtonActivateSetsTargetState()
	{
		UIButtonActivate activate = Make<UIButtonActivate>();
		activate.target = new GameObject("target");
		activate.state = false;
		activate.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
		Assert.False(activate.target.activeSelf);
	}

	// W5
	[Fact]
	public void ViewportFollowsAnchors()
	{
		UIViewport viewport = Make<UIViewport>("camera");
		Camera cam = viewport.gameObject.AddComponent<Camera>();
		Application.Frame();
		// With no anchors the camera covers the whole screen.
		Assert.Equal(new Rect(0, 0, 1, 1), cam.rect);

		viewport.topLeft = new GameObject("topLeft").transform;
		viewport.topLeft.position = new Vector3(100, 500, 0);
		viewport.bottomRight = new GameObject("bottomRight").transform;
		viewport.bottomRight.position = new Vector3(300, 200, 0);
		Application.Frame();
		// The expected rect fits an 800 × 600 screen: x 100/800, width 200/800, bottom 200/600,
		// height 300/600.
		Assert.Equal(new Rect(0.125f, 200f / 600f, 0.25f, 0.5f), cam.rect);
		Assert.Equal(0.5f, cam.orthographicSize);
	}

	// W6
	[Fact]
	public void LanguageSelectionListsAndPicks()
	{
		Localization localization = Make<Localization>();
		// The TextAssets' names become the popup items, in order.
		localization.languages = new[] { new TextAsset { name = "English" }, new TextAsset { name = "Deutsch" } };
		localization.currentLanguage = "English";
		UIPopupList list = Make<UIPopupList>();
		list.gameObject.AddComponent<LanguageSelection>();
		Application.Frame();
		Assert.Equal(new[] { "English", "Deutsch" }, list.items);
		Assert.Equal("English", list.selection);

		// Picking an item sets Localization.currentLanguage through LanguageSelection.
		list.selection = "Deutsch";
		Assert.Equal("Deutsch", localization.currentLanguage);
	}
}
