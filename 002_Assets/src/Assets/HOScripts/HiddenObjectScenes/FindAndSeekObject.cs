/*
 * Hidden-scene object that is collected when tapped while it is neither disabled nor inactive. It
 * drops any tutorial arrow, attaches a sparkle effect, moves forward and spins, and reports the
 * grab to FindAndSeekGame. It also spawns a reward explosion that shows coins and experience. A
 * coroutine then waits waitingTime seconds, destroys the sparkles, and removes the object 0.2
 * seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FindAndSeekObject : SceneObject
{
	GameObject flyingStarEffect = null;
	float waitingTime = 1.5f;

	protected override void Start()
	{
		base.Start();
		if(FindAndSeekGame.Instance == null)
		{
			Debug.LogError("The FindAndSeekObject: " + name + " is not in a FindAndSeekScene.");	
		}
	}

	public override void grabObject()
	{
		base.grabObject();
		
		if(transform.Find("tutorialArrow") != null)
		{
			Destroy(transform.Find("tutorialArrow").gameObject);
		}
		flyingStarEffect = Instantiate(Resources.Load("Prefabs/sparkles")) as GameObject;
		flyingStarEffect.transform.parent = myTransform;
		flyingStarEffect.transform.localPosition = new Vector3(0,0,-5);
		
		//bring to front
		myTransform.localPosition += new Vector3(0,0,Z_AXIS_PUSH);
		
		myAnimation.Play(SPIN_ANIMATION);
		FindAndSeekGame.Instance.OnSceneObjectGrabbed(name);
		// Turning the component off does not stop the coroutine started next, so the delayed
		// destroy still runs.
		enabled = false;

		StartCoroutine("WaitThenDestroy");
		GameObject rewardExplosion = Instantiate(Resources.Load("Prefabs/rewardExplode"), new Vector3(myTransform.position.x, myTransform.position.y, 2350f), Quaternion.identity) as GameObject;
		RewardExplosion rScript = rewardExplosion.GetComponent<RewardExplosion>();
		rScript.ItemCollected();
	}
	
	IEnumerator WaitThenDestroy()
	{
		yield return new WaitForSeconds(waitingTime);
		StartCoroutine(gracefulDestroy());
	}

	IEnumerator gracefulDestroy()
	{
		flyingStarEffect.GetComponent<ParticleSystem>().transform.parent = null;
		Destroy(flyingStarEffect);
		yield return new WaitForSeconds(0.2f);
		Destroy(gameObject);
	}
	
	protected override void OnButtonClicked()
	{
		// Taps are ignored unless both flags from the base class are clear.
		if(disabled || inactive)
		{
			return;
		}
	
		SendMessageUpwards("FindAndSeekObjectFlyStarted", this, SendMessageOptions.DontRequireReceiver);
		grabObject();
	}
	
	public Transform getLocation()
	{
		return transform.parent;
	}
}
