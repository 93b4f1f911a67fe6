/*
 * Plays the intro video. Outside the editor, Awake destroys the TextMesh components in text, and
 * BeginCutScene plays the video through Bootloader, then reports the cutscene finished at the next
 * frame end. In the editor the text stays, the close button appears after half a second, and
 * clicking it finishes the cutscene.
 */
using UnityEngine;
using System;
using System.Collections;

public class Intro_Cutscene : CutSceneBase {
	public GameObject closeButton; // The button to displayed when done with the cutscene
	public TextMesh[] 	text;

	public override void Awake() {
		base.Awake();
		if (!Application.isEditor) {
			foreach (TextMesh t in text){
				Destroy(t);
			}
		}
	}
	
	//----------------------------------
	//  Mandatory Overrides Here
	//----------------------------------
	public override void BeginCutScene() {
		
		if (Application.isEditor) {
			StartCoroutine(DelayedClose());
		}
		else {
			StartCoroutine(PlayVideo());
		}
	}
	private IEnumerator DelayedClose(){
		yield return new WaitForSeconds(0.5f);
		closeButton.SetActiveRecursively(true);
	}
	private IEnumerator PlayVideo(){
		
		Bootloader.Instance.PlayVideo("Lost Girl - Intro");
		
		// Finishing waits only for this frame end, not for the video's length.
		yield return new WaitForEndOfFrame();

		
		CutSceneFinished();
	}
	
	
	//----------------------------------
	//  Delegate Responders Here
	//----------------------------------
	private void OnGUIButtonClicked(GUIButton b){
		// The button is matched by GameObject name, not by reference.
		if(b.gameObject.name == closeButton.name){
			MenuButtonClickSound.playButtonSound();
			CutSceneFinished();
		}
	}

}
