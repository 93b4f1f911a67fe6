/*
 * Drives a burst of reward icons held in explosionNodes at indices 0 to 5. ItemCollected shows
 * only the coin and experience nodes, SpawnCenterScreenItems shows one node per supplied texture,
 * and SpawnItemFromCharacter shows a single item icon. The spawn methods give each shown icon's
 * RewardObject a fly target and the HUD camera. ItemCollected and SpawnItemFromCharacter either
 * schedule a ten-second destroy or, during certain tutorial steps, freeze the GUI, reset the
 * camera zoom and spawn a tutorial prompt instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RewardExplosion : MonoBehaviour
{
	public GameObject[] explosionNodes = null;
	
	public void ItemCollected()
	{
		// RewardObject later picks its pickup sound from these texture names.
		explosionNodes[1].renderer.material.mainTexture = Resources.Load("RewardIcons/Coins") as Texture2D;
		explosionNodes[2].renderer.material.mainTexture = Resources.Load("RewardIcons/Experience") as Texture2D;
		
		for(int i=3; i<6; ++i)
		{
			explosionNodes[i].SetActiveRecursively(false);
		}
		explosionNodes[0].SetActiveRecursively(false);
		// In this tutorial step the explosion is not destroyed; the player has to tap an icon,
		// which RewardObject handles by clearing the tutorial and sending every reward flying.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstRewardBlocker)
        {
			GUIController.Instance.IsActive = false;
			if(CameraZoomer.Instance != null)
			{
				CameraZoomer.Instance.InstantReset();
			}
            // The prompt is placed at the explosion, pulled 1000 units toward negative z.
            TutorialManager.Instance.OnSpawnTutorial(transform.position - new Vector3(0f, 0f, 1000), new Vector3(2f, 2f, 2f), 0.0f, 30.0f, new Vector3(0f, 80.45f, 2000f), "When you find an item, you are reward with coins, experience and energy.  Tap on the icons to collect them.", true, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
        }
		else
		{
			StartCoroutine(delayedDestroy());
		}
	}
	
	public void SpawnCenterScreenItems(List<Texture2D> items)
	{
		SpawnCenterScreenItems(items, Vector3.zero);
	}
	
	public void SpawnCenterScreenItems(List<Texture2D> items, Vector3 offset)
	{
		// Only the first six textures are used; for example, two textures fill nodes 0 and 1 and
		// hide nodes 2 to 5. No destroy is scheduled here.
		int itemCount = items.Count;
		gameObject.transform.position += new Vector3(offset.x, offset.y, offset.z);
		for(int i=0; i<6; i++)
		{
			if (i < itemCount)
			{
				explosionNodes[i].renderer.material.mainTexture = items[i];
				explosionNodes[i].layer = LayerMask.NameToLayer("HUD");
				RewardObject rScript = explosionNodes[i].GetComponent<RewardObject>();
				if(rScript == null)
				{
					Debug.LogError("Reward object script is null.");	
				}
				
				if(HUDBase.Instance.HUDCamera == null)
				{
					Debug.LogError("HUDCamera is null.");	
				}
				
				// On the map HUD the icons fly to the portrait mount point, otherwise to the right
				// zoom boundary; SetFlyTarget converts that world point to a HUD screen position.
				if( HUDBase.Instance is MapHUD )
				{
					rScript.SetFlyTarget((HUDBase.Instance as MapHUD).portaitMountPoint.transform.position);
				}
				else
				{
					rScript.SetFlyTarget(HUDBase.Instance.zoomBoundaryRight.position);
				}
				rScript.setCurrentCamera(HUDBase.Instance.HUDCamera);
			}
			else
			{
				explosionNodes[i].SetActiveRecursively(false);
			}
		}
	}
	
	public void SpawnItemFromCharacter(Item item)
	{
		int position = 0;
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthInterrogateBlocker)
        {
			position = 0;
		}
		for(int i = 0; i<6; i++)
		{
			if(i == position)
			{
				continue;
			}
			explosionNodes[i].SetActiveRecursively(false);
		}
		explosionNodes[position].renderer.material.mainTexture = (Texture)item.GetIcon();
		explosionNodes[position].layer = LayerMask.NameToLayer("HUD");
		RewardObject rScript = explosionNodes[position].GetComponent<RewardObject>();
		if( HUDBase.Instance is MapHUD )
		{
			rScript.SetFlyTarget((HUDBase.Instance as MapHUD).portaitMountPoint.transform.position);
		}
		else
		{
			rScript.SetFlyTarget(HUDBase.Instance.zoomBoundaryRight.position);
		}
		rScript.setCurrentCamera(HUDBase.Instance.HUDCamera);
		// In these three steps RewardObject does not fly on its own, so the prompt waits for a
		// tap. The tutorial flag lets the icon's arrival grant the step's item where one applies
		// and clear the tutorial.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.EighthWolfSenseBlocker)
		{
			rScript.tutorial = true;
			GUIController.Instance.IsActive = false;
			if(CameraZoomer.Instance != null)
			{
				CameraZoomer.Instance.InstantReset();
			}
            TutorialManager.Instance.OnSpawnTutorial(explosionNodes[position].transform.position + new Vector3(40f, -15f, 1000f), Vector3.one, 0.0f, 30.0f, new Vector3(0f, 250f, 1500f), "Recruiting Dyson has given you a new Fae Power to use.  Tap the icon to gain Wolf Sense!", false, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
		}
		else if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthKenzisPackageBlocker)
		{
			rScript.tutorial = true;
			GUIController.Instance.IsActive = false;
			if(CameraZoomer.Instance != null)
			{
				CameraZoomer.Instance.InstantReset();
			}
            TutorialManager.Instance.OnSpawnTutorial(explosionNodes[position].transform.position + new Vector3(40f, -15f, 1000f), Vector3.one, 0.0f, 30.0f, new Vector3(0f, -50f, 1500f), "The Kobalo dropped Kenzi's package, tap to pick it up.", false, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
		}
		else if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthSealedLetterBlocker)
		{
			rScript.tutorial = true;
			GUIController.Instance.IsActive = false;
			if(CameraZoomer.Instance != null)
			{
				CameraZoomer.Instance.InstantReset();
			}
            TutorialManager.Instance.OnSpawnTutorial(explosionNodes[position].transform.position + new Vector3(40f, -15f, 1000f), Vector3.one, 0.0f, 30.0f, new Vector3(0f, -50f, 1500f), "You solved the case, and received the Sealed Letter.  Tap to pick it up.", false, false, false, OneOffTutorials.NoOneOffTutorial, "Trick");
		}
        else
        {
            StartCoroutine(delayedDestroy());
        }
	}
	
	/// <summary>
	/// Removes the whole explosion after ten seconds, by which time an icon that flew on its own
	/// (2.5 s wait plus 1 s flight) has finished.
	/// </summary>
	IEnumerator delayedDestroy()
	{
		yield return new WaitForSeconds(10.0f);
		Destroy(gameObject);	
	}
}
