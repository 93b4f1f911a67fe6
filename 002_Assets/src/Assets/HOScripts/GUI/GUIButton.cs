// Written for the missing GUIButton class from its callers: a collider button that reports its clicks upwards.
using UnityEngine;

/// <summary>
/// Sends OnGUIButtonPressed on press and OnGUIButtonClicked on release to this object and its
/// parents. A release counts as a click only if the press was accepted.
/// </summary>
public class GUIButton : MonoBehaviour
{
	public bool disabled = false;
	public bool allowHold = false;
	private bool isDown = false;

	public void enable()
	{
		disabled = false;
		OnSetUpState();
	}

	public void disable()
	{
		disabled = true;
		isDown = false;
	}

	public bool isDisabled()
	{
		return disabled;
	}

	public void OnSetUpState()
	{
		isDown = false;
	}

	private bool CanPress()
	{
		// A press needs the disabled flag clear, the component enabled, and the GUI controller
		// active or absent.
		return !disabled && enabled && (GUIController.Instance == null || GUIController.Instance.IsActive);
	}

	void OnMouseDown()
	{
		isDown = CanPress();
		if (isDown)
		{
			SendMessageUpwards("OnGUIButtonPressed", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnMouseUp()
	{
		if (isDown && allowHold && !disabled)
		{
			SendMessageUpwards("OnGUIButtonUp", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnMouseUpAsButton()
	{
		// The check repeats on release, so disabling the button or the GUI between press and
		// release swallows the click.
		if (!isDown || !CanPress())
		{
			return;
		}
		isDown = false;
		SendMessageUpwards("OnGUIButtonClicked", this, SendMessageOptions.DontRequireReceiver);
	}
}
