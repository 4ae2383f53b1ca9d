/*
 * Makes a key act as a click on this GameObject. Key down sends OnPress(true), and key up sends
 * OnPress(false) followed by OnClick. Nothing is sent while UICamera.inputHasFocus is true or no
 * key is set.
 */
using UnityEngine;

/// <summary>
/// This script, when added to a button, makes it possible to click the button by pressing on a keyboard key.
/// </summary>

[AddComponentMenu("Game/UI/Button Key Binding")]
public class UIButtonKeyBinding : MonoBehaviour
{
	/// <summary>
	/// Key that will trigger the OnClick event.
	/// </summary>

	public KeyCode keyCode;

	/// <summary>
	/// Check the input on every update.
	/// </summary>

	void Update ()
	{
		if (!UICamera.inputHasFocus && keyCode != KeyCode.None)
		{
			// DontRequireReceiver keeps SendMessage from logging an error when no component
			// handles the message.
			if (Input.GetKeyDown(keyCode)) SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			if (Input.GetKeyUp(keyCode))
			{
				SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
