/*
 * Sets the target GameObject's active state to the value of state on each click. The object is not
 * toggled, and a null target is ignored.
 */
using UnityEngine;

/// <summary>
/// This script can be used to activate a game object when the button is clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// Game object whose active state will be toggled when this button is clicked.
	/// </summary>

	public GameObject target;

	/// <summary>
	/// Whether to activate or deactivate the specified game object.
	/// </summary>

	public bool state = true;

	/// <summary>
	/// Activate (or deactivate) the target game object.
	/// </summary>

	void OnClick ()
	{
		if (target != null)
		{
			 NGUITools.SetActive(target, state);
		}
	}
}
