/*
 * Moves a separate zoom camera from another camera's position and orthographic size toward a
 * target point and zoom level, then loads a scene. SetZoomTarget copies the start state, turns GUI
 * input off and enables the component. While enabled, Update eases the camera's x, z and size each
 * frame. A coroutine stops the zoom and turns GUI input back on half a second before the duration
 * ends, then requests the scene load.
 */
using UnityEngine;
using System.Collections;

public class Zoomer : MonoBehaviour
{
	public Transform movePoint;
	
	public Camera zoomCamera;
	
	private Vector3 zoomTarget;
	
	public float zoomInOrtho = 120;

	void Awake()
	{
		this.enabled = false;
	}
	
	public void SetZoomTarget(Camera origCamera, Vector3 target, string sceneToLoad, float duration = 2f)
	{
		this.zoomCamera.transform.position = origCamera.transform.position;
		this.zoomCamera.orthographicSize = origCamera.orthographicSize;
		this.zoomTarget = target;
		this.movePoint.position = target;

		GUIController.Instance.IsActive = false;

		this.enabled = true;

		StartCoroutine(delayedDestroy(duration, sceneToLoad));
	}
	
	void Update()
	{
		// This is set every frame while zooming, so GUI input stays off until the coroutine turns
		// it back on.
		GUIController.Instance.IsActive = false;

		this.zoomCamera.orthographicSize = Mathf.Lerp(this.zoomCamera.orthographicSize, this.zoomInOrtho, Time.deltaTime * 4);
		
		Vector3 newCamPos = this.zoomCamera.transform.position;
		
		newCamPos.x = Mathf.Lerp(newCamPos.x, this.zoomTarget.x, Time.deltaTime * 4);
		newCamPos.z = Mathf.Lerp(newCamPos.z, this.zoomTarget.z, Time.deltaTime * 4);
		
		this.zoomCamera.transform.position = newCamPos;
	}

	private IEnumerator delayedDestroy(float duration, string sceneToLoad)
	{
		// With the default duration of 2, this waits 1.5 seconds.
		yield return new WaitForSeconds(duration - 0.5f);
		
		this.enabled = false;
		
		GUIController.Instance.IsActive = true;
		
		SceneManager.Instance.OnLoadScene(sceneToLoad, true, false, false);
	}
}
