/*
 * Light sprite that is placed depthFromCamera along z at start. Fae powers either enlarge it or
 * hide the blocker renderer, and each effect lasts until its spawned effect object is destroyed,
 * which the coroutines detect by polling every frame.
 */
using UnityEngine;
using System.Collections;

public class Flashlight : MonoBehaviour
{	
	Transform myTransform = null;
	public Camera myCamera = null;
	public Renderer blocker;
	public float depthFromCamera = 0.0f;
	Vector3 originalScale;

	void Start()
	{
		myTransform = transform;
		originalScale = myTransform.localScale;
		myTransform.position += new Vector3(0, 0, depthFromCamera);
	}
	
	public void ScaleFlashlight(Vector3 size)
	{
		myTransform.localScale = size;
	}
	
	public void FaePowerScaleLight(float scaleFactor, float duration, string effectName)
	{
		StopCoroutine("TimedLightScale");
		ScaleFlashlight(originalScale);
		// Scales from the stored original, so scaleFactor 2 on an original of (1,1,1) gives
		// (2,2,2) whatever the current size is; TimedLightScale later restores the original.
		ScaleFlashlight(scaleFactor*originalScale);
		GameObject relatedObject = Instantiate(Resources.Load("Effects/" + effectName) as GameObject) as GameObject;
		relatedObject.transform.parent = blocker.transform;
		relatedObject.transform.localPosition = Vector3.zero;
		// The effect's own DelayedDestroy lifetime sets how long the enlarged light lasts.
		relatedObject.GetComponent<DelayedDestroy>().Delay = duration;
		StartCoroutine("TimedLightScale", relatedObject);
	}
	
	public void FaePowerLightRoom(GameObject relatedObject)
	{
		StopCoroutine("TimedLightRoom");
		StartCoroutine("TimedLightRoom", relatedObject);
	}
	
	IEnumerator TimedLightRoom(GameObject relatedObject)
	{
		blocker.enabled = false;
		while(relatedObject != null)
		{
			yield return null;
		}
		blocker.enabled = true;
	}
	
	IEnumerator TimedLightScale(GameObject relatedObject)
	{
		while(relatedObject != null)
		{
			yield return null;
		}
		ScaleFlashlight(originalScale);
	}
	
	void Update()
	{
		
	}
}
