using UnityEngine;

/// <summary>
/// Similar to UIImageButton, but works with sprites instead of textures.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
	/// <summary>
	/// The color when the button becomes disabled.
	/// </summary>

	public Color disabledColor = Color.grey;

	/// <summary>
	/// Cache OnEnable() functionality, as we want to do something different when disabled.
	/// </summary>

	protected override void OnEnable()
	{
		// A disabled button snaps straight to disabledColor instead of going through the normal
		// enable path.
		if (isEnabled) base.OnEnable();
		else UpdateColor(false, true);
	}

	/// <summary>
	/// Ignore hover events if disabled.
	/// </summary>

	protected override void OnHover (bool isOver) { if (isEnabled) base.OnHover(isOver); }

	/// <summary>
	/// Ignore press events if disabled.
	/// </summary>

	protected override void OnPress (bool isPressed) { if (isEnabled) base.OnPress(isPressed); }

	/// <summary>
	/// Whether the button will be enabled at the moment.
	/// </summary>

	public bool isEnabled
	{
		get
		{
			Collider col = collider;
			// A missing collider counts as disabled, and the setter then does nothing.
			return col && col.enabled;
		}
		set
		{
			Collider col = collider;
			if (!col) return;

			// The colour is tweened only when the state actually changes.
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, false);
			}
		}
	}

	/// <summary>
	/// Update the button state (enabled vs disabled) depending on whether it's been set to be enabled.
	/// </summary>

	public void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		// Without a tween target, this call changes nothing.
		if (tweenTarget)
		{
			// Init runs first so that defaultColor is set up before it is read.
			if (!mInitDone) Init();
			Color color = shouldBeEnabled ? defaultColor : disabledColor;
			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, color);
			// Jumps to the final colour and stops the 0.15 s tween, so no fade is seen.
			if (immediate) { tc.color = color; tc.enabled = false; }
		}
	}
}
