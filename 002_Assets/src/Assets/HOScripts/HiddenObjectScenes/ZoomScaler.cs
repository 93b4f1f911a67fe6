// Written for the missing ZoomScaler class from its callers: keeps its object's on-screen size as the main camera zooms.
using UnityEngine;

public class ZoomScaler : MonoBehaviour
{
	private Vector3 startScale;
	private float startSize;
	private Camera cam;

	void Start()
	{
		startScale = transform.localScale;
		cam = Camera.mainCamera;
		startSize = cam != null ? cam.orthographicSize : 0f;
	}

	void LateUpdate()
	{
		if (cam != null && startSize > 0f)
		{
			transform.localScale = startScale * (cam.orthographicSize / startSize);
		}
	}

	public void CleanRemoval()
	{
		if (startSize > 0f)
		{
			transform.localScale = startScale;
		}
		Destroy(this);
	}
}
