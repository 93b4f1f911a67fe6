/*
 * Keeps the close button hidden for five seconds, then shows and enables it. Clicking it (matched
 * by name) plays the click sound and finishes the cutscene.
 */
using UnityEngine;
using System;
using System.Collections;

public class SealedLetterCutscene : CutSceneBase {
	public GameObject closeButton; // The button to displayed when done with the cutscene
	
	//----------------------------------
	//  Mandatory Overrides Here
	//----------------------------------
	public override void BeginCutScene() {
		StartCoroutine(DelayedClose());
	}
	private IEnumerator DelayedClose(){
		// The button is hidden first, so it cannot be clicked during the wait.
		closeButton.SetActiveRecursively(false);
		yield return new WaitForSeconds(5.0f);
		closeButton.SetActiveRecursively(true);
		closeButton.GetComponent<GUIButton>().enable();
	}
	
	
	//----------------------------------
	//  Delegate Responders Here
	//----------------------------------
	private void OnGUIButtonClicked(GUIButton b){
		if(b.name == closeButton.name){
			MenuButtonClickSound.playButtonSound();
			CutSceneFinished();
		}
	}

}
