// Written for the missing GUIKnobControl class from its callers: turns its object about z as the finger circles it.
using UnityEngine;

/// <summary>
/// Turns this object about its z axis by however far the pointer has swung around the object's
/// screen position, from a press on its collider until the mouse button is let go.
/// </summary>
public class GUIKnobControl : MonoBehaviour
{
	private bool turning = false;
	private float lastAngle;

	void OnMouseDown()
	{
		if (enabled && (GUIController.Instance == null || GUIController.Instance.IsActive))
		{
			turning = true;
			// Seeding lastAngle here means the first Update adds no jump.
			lastAngle = PointerAngle();
		}
	}

	void OnMouseUp()
	{
		endKnobChange();
	}

	void Update()
	{
		if (!turning)
		{
			return;
		}
		// Letting go away from the collider sends no OnMouseUp, so the held-button check also ends
		// the turn.
		if (!Input.GetMouseButton(0))
		{
			endKnobChange();
			return;
		}
		float angle = PointerAngle();
		float delta = angle - lastAngle;
		// Wraps the step into -180..180: moving from 170° to -170° gives a raw -340, which becomes
		// +20.
		delta += delta > 180f ? -360f : (delta < -180f ? 360f : 0f);
		transform.Rotate(new Vector3(0f, 0f, delta));
		lastAngle = angle;
	}

	public void endKnobChange()
	{
		turning = false;
	}

	private float PointerAngle()
	{
		Camera cam = Camera.mainCamera;
		Vector3 centre = cam != null ? cam.WorldToScreenPoint(transform.position) : Vector3.zero;
		Vector3 d = Input.mousePosition - centre;
		// Atan2 returns radians, and this factor turns them into degrees to match Rotate and the
		// wrap in Update.
		return (float)System.Math.Atan2(d.y, d.x) * 57.29578f;
	}
}
