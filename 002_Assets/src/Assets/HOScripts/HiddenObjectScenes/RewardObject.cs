/*
 * Reward icon that flies in screen space over flyDuration seconds from where it appears to a point
 * on the HUD, then destroys itself. Update stays off until OnStartFlying runs. That happens 2.5
 * seconds after Start outside the four tutorial blocker steps, on StartFly, or at once when the
 * icon is tapped. SetFlyTarget and setCurrentCamera should run first, because OnStartFlying reads
 * the camera to convert the start point and Update reads the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class RewardObject : MonoBehaviour
{
	GUIButton guiButton;
	float flyDuration = 1.0f;
	float startFlyingTime = 0.0f;
	
	/// <summary>
	/// Screen-space destination; SetFlyTarget replaces it with the HUD-camera projection of a world
	/// point, dropping its depth.
	/// </summary>
	Vector2 targetPosition = new Vector2(Screen.width, 0);

	/// <summary>
	/// Camera that currently renders the icon; its screen projection gives the flight's start
	/// point.
	/// </summary>
	private Camera firstCameraToUse = Camera.mainCamera;
	
	Vector2 startPosition = new Vector2();
	Transform myTransform = null;
	
	void Awake()
	{
		myTransform = transform;
		GetComponent<GUIButton>().allowHold = true;
	}
	
	void Start()
	{
		if(TutorialManager.Instance.CurrentTutorialStep != TutorialStep.FirstRewardBlocker && TutorialManager.Instance.CurrentTutorialStep != TutorialStep.EighthWolfSenseBlocker && TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TenthKenzisPackageBlocker && TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TenthSealedLetterBlocker)
		{
			StartCoroutine(delayedFly());
		}
		enabled = false; //Turn it off until its time to Fly
	}

	// Called from outside of the script we would like an immediate fly
	public void StartFly()
	{
		StartCoroutine(delayedFly());
	}

	public void SetFlyTarget(Vector3 targetPoint)
	{
		targetPosition = HUDBase.Instance.HUDCamera.WorldToScreenPoint(targetPoint);
	}

	public void setCurrentCamera(Camera cam)
	{
		firstCameraToUse = cam;
	}

	void OnGUIButtonUp(GUIButton b)
	{
		// The sound is chosen by texture name, matching the Coins, Experience and gem icons loaded
		// elsewhere; any other texture plays a swish.
		string tex = this.renderer.material.mainTexture.name;
		if (tex == "Coins")
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Coins") as AudioClip);
		}
		else if (tex == "gem")
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Gems") as AudioClip);
		}
		else if (tex == "Experience")
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Tap Hidden Object/Tap Hidden Object 5") as AudioClip);
		}
		else
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Slashes/Swish") as AudioClip);
		}
		// Stops a pending delayedFly so the flight started by this tap is not restarted later.
		StopAllCoroutines();
		OnStartFlying();
		// Tapping during the first reward tutorial clears it, sends every other reward icon
		// flying, and marks fs_Book and fs_Raven with tutorial arrows on the Default layer;
		// FindAndSeekObject removes such an arrow by name when grabbed.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstRewardBlocker)
		{
			TutorialManager.Instance.OnClearTutorial();
			RewardObject [] allRewardObjects = FindObjectsOfType(typeof(RewardObject)) as RewardObject[];
			foreach (RewardObject rScript in allRewardObjects)
			{
				if (rScript != this)
				{
					rScript.StartFly();
				}
			}
			Component [] allFaeObjects = FindObjectsOfType(typeof(FindAndSeekObject)) as FindAndSeekObject[];
			for (int i = 0; i < allFaeObjects.Length; ++i)
			{
				if (allFaeObjects[i].name == "fs_Book")
				{
					GameObject arrow = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow")) as GameObject;
                    	arrow.transform.parent = allFaeObjects[i].transform;
                   		arrow.transform.localPosition = new Vector3(55f, 117f, 0f);
                   		arrow.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						arrow.name = "tutorialArrow";
						arrow.layer = LayerMask.NameToLayer("Default");
						arrow.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Default");
				}
				if (allFaeObjects[i].name ==  "fs_Raven")
				{
					GameObject arrow = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow")) as GameObject;
                    	arrow.transform.parent = allFaeObjects[i].transform;
                   		arrow.transform.localPosition = new Vector3(-32f, 16f, 0f);
                   		arrow.transform.eulerAngles = new Vector3(0f, 0f, 0f);
						arrow.name = "tutorialArrow";
						arrow.layer = LayerMask.NameToLayer("Default");
						arrow.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Default");
				}
			}
		}
	}
	
	IEnumerator delayedFly()
	{
		yield return new WaitForSeconds(0.5f);
		// The two waits give a total 2.5-second delay before the automatic flight.
		yield return new WaitForSeconds(2.0f);
		
		OnStartFlying();
	}

	/// <summary>
	/// Set by RewardExplosion for items shown in tutorial steps; only flagged icons grant items or
	/// clear the tutorial on arrival.
	/// </summary>
	public bool tutorial = false;
	void OnStartFlying()
	{
		// If we are flying, takle away the ability for this item to resize:
		ZoomScaler zoomScript = GetComponent<ZoomScaler>();
		if(zoomScript != null)
		{
			zoomScript.CleanRemoval();
		}
		// if on map screen keep gem right-side-up
		if( HUDBase.Instance is MapHUD )
		{
			transform.localEulerAngles = new Vector3(0,0,0);
		}
		
		gameObject.layer = LayerMask.NameToLayer("HUD");
		// Takes the icon's on-screen spot under the old camera and places it at the same spot for
		// the HUD camera, so it does not jump when it moves to the HUD layer.
		startPosition = firstCameraToUse.WorldToScreenPoint(myTransform.position);
		transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(startPosition);
		
		startFlyingTime = Time.time;
		enabled = true;
		
	}
	
	void Update()
	{
		// Arrival is time-based: once flyDuration has passed, the icon handles the tutorial steps
		// and destroys itself instead of moving.
		if(Time.time >= startFlyingTime + flyDuration)
		{
			// The FTUE steps
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.EighthWolfSenseBlocker && tutorial)
			{
				InventoryManager.Instance.AddItem(DefinitionLoader.Instance.GetItem("Wolf Sense", true), 1, false);
				TutorialManager.Instance.OnClearTutorial();
			}
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthSealedLetterBlocker && tutorial)
			{
				TutorialManager.Instance.OnClearTutorial();
			}
			if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthKenzisPackageBlocker && tutorial)
			{
				InventoryManager.Instance.AddItem("Kenzi's Package", 1);
				TutorialManager.Instance.OnClearTutorial();
			}
			Destroy(gameObject);
			return;
		}
		
		// Linear screen-space interpolation; e.g. from (100,100) toward (500,0) at progress 0.5
		// gives (300,50), which is then converted to a HUD world point.
		float slopeProgress = (Time.time - startFlyingTime)/flyDuration;
		Vector3 relativePos = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(startPosition + (targetPosition - startPosition)*slopeProgress);
		relativePos.z -= 50.0f;//Move it closer to the HUDCamera by 50f
		myTransform.position = relativePos;
	}

}
