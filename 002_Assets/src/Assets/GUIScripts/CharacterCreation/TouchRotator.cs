// Written for the missing TouchRotator class from its callers: spins the character model about y with a horizontal drag.
using UnityEngine;

public class TouchRotator : MonoBehaviour
{
	public float degreesPerPixel = 0.5f;
	private bool dragging = false;
	private float lastX;

	void Update()
	{
		if (Input.GetMouseButton(0) && (GUIController.Instance == null || GUIController.Instance.IsActive))
		{
			if (dragging)
			{
				transform.Rotate(new Vector3(0f, (lastX - Input.mousePosition.x) * degreesPerPixel, 0f));
			}
			dragging = true;
			lastX = Input.mousePosition.x;
		}
		else
		{
			dragging = false;
		}
	}

	public void OnForceReturnZero()
	{
		dragging = false;
		transform.localRotation = Quaternion.identity;
	}
}
