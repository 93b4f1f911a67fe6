using UnityEngine;
using System.Collections;

// Subclass to allow for two spotlights, and a target for them
public class TutorialDoubleBlocker : TutorialBlocker {
	public Transform secondLight;
	public GameObject miniBlocker;
	
	private void OnSceneLoaded() {
		StartCoroutine(GetTarget());
	}
	
	IEnumerator GetTarget() {
		// Waits one frame, then polls every 0.1 seconds until the find-and-seek game reports it is
		// set up.
		yield return new WaitForEndOfFrame();
		// Wait until FindandSeek objects have been setup
		while (!FindAndSeekGame.Instance.IsSetUp) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// Both casts yield null if the HUD is not a FindSeekHUD with a FindAndSeekHUDComponent.
		Vector3 tarPos = ((HUDBase.Instance as FindSeekHUD).GetCurrentHUDComponent() as FindAndSeekHUDComponent).GetLocationOfItemName("fs_Helmet");
		secondLight.position = tarPos;
		
		// Move to the next tutorial if the spawn didn't happen in time
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstTwoItemArrows
			|| TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstRewardBlocker) {
				// Either earlier step jumps straight to FirstItemCollectBlocker.
				TutorialManager.Instance.CurrentTutorialStep = TutorialStep.FirstItemCollectBlocker;
		}
		
		// Remove the mini blocker shortly afterwards
		if (miniBlocker != null) {
			StartCoroutine(DestroyMiniBlocker());
		}
	}
	
	IEnumerator DestroyMiniBlocker() {
		// The mini blocker outlives target placement by 0.5 seconds.
		yield return new WaitForSeconds(0.5f);
		Destroy(miniBlocker);
	}
}
