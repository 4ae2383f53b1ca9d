/*
 * Extends UIButtonColor so that the button's enabled state is the enabled state of its collider.
 * Hover and press effects run only while the collider is enabled. Disabling the collider tweens
 * the tween target to disabledColor, and enabling it tweens back to defaultColor. OnEnable snaps
 * straight to the disabled color when the collider is already off.
 */
using UnityEngine;

/// <summary>
/// A button color script that also shows a faded color while the button's collider is disabled.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton: UIButtonColor
{
	/// <summary>
	/// When disabled the button will be faded out slightly.
	/// </summary>

	public Color disabledColor = Color.grey;

	/// <summary>
	/// Apply the enabled or disabled color when the component becomes enabled.
	/// </summary>

	protected override void OnEnable ()
	{
		if (isEnabled)
		{
			base.OnEnable();
		}
		else
		{
			UpdateColor(false, true);
		}
	}
	
	/// <summary>
	/// Hover event.
	/// </summary>

	protected override void OnHover (bool isOver) { if (isEnabled) base.OnHover(isOver); }


	/// <summary>
	/// Press event.
	/// </summary>

	protected override void OnPress (bool isPressed) { if (isEnabled) base.OnPress(isPressed); }
		
	/// <summary>
	/// Whether the button is currently enabled.
	/// </summary>

	public bool isEnabled
	{
		get
		{
			// A missing collider counts as disabled, so a button without one ignores hover and
			// press.
			Collider col = collider;
			return col && col.enabled;
		}
		set
		{
			Collider col = collider;
			if (!col) return;

			// Only a real change tweens the color, so setting the current value again does
			// nothing.
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, false);
			}
		}
	}

	/// <summary>
	/// Update the button's color and scale, tweening them if possible.
	/// </summary>

	public void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget)
		{
			Color c = shouldBeEnabled ? defaultColor : disabledColor;
			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
					
			// Sets the final color at once and stops the tween. OnEnable uses this so a disabled
			// button shows no fade.
			if (immediate)
			{
				tc.color = c;
				tc.enabled = false;
			}
		}
	}
}
