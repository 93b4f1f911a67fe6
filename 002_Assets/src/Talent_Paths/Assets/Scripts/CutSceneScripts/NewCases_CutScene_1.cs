/*
 * Steps through cutscene frames one button click at a time while people slide into alternating
 * right and left slots. BeginCutScene places people[0] on the right. Each click destroys the
 * current frame, shows the next one and runs SwitchSteps to place the next person. The button
 * stays hidden and disabled while a person is entering, and a click on the last frame finishes the
 * cutscene.
 */
using UnityEngine;
using System;
using System.Collections;

public class NewCases_CutScene_1 : CutSceneBase {
	public GameObject myButton; // The button used to continue to the next frame
	public GameObject[]		cutSceneFrames;	// The frames of the cutscene
	public GameObject[]		people;
	
	public GameObject		rightSlot;
	public GameObject 		leftSlot;
	
	/// <summary>
	/// This is the index of the shown frame, and it also picks the entering person from people.
	/// </summary>
	private int				frameIndex = 0;
	
	private GUIButton 		btn;
	
	public override void Awake() {
		btn = myButton.GetComponent<GUIButton>();
		base.Awake();
	}
	
	
	//----------------------------------
	//  Mandatory Overrides Here
	//----------------------------------
	public override void BeginCutScene() {
		btn.disable();			// Can't click on the button immediately
		myButton.SetActiveRecursively(false);
		
		// Setup the people in the branch
		SetInSlot(rightSlot, people[frameIndex]);
		// Play the Mount's animation to slide in, then activate the button to continue
		StartCoroutine(AnimateInRight());
	}
	
	private IEnumerator AnimateInRight(){
		rightSlot.animation.Play( MOUNT_RIGHT_IN );
		
			// The button returns only after the slide-in clip's full length.
			yield return new WaitForSeconds(rightSlot.animation[MOUNT_RIGHT_IN].length);
			myButton.SetActiveRecursively(true);
			btn.enable();
	}
	private IEnumerator AnimateInLeft(){
		leftSlot.animation.Play( MOUNT_LEFT_IN );
		
			yield return new WaitForSeconds(leftSlot.animation[MOUNT_LEFT_IN].length);
			myButton.SetActiveRecursively(true);
			btn.enable();
	}
	//----------------------------------
	//  Delegate Responders Here
	//----------------------------------
	private void OnGUIButtonClicked(GUIButton b){
		if(b.gameObject.name == myButton.name){
			MenuButtonClickSound.playButtonSound();
			
			btn.disable();
			myButton.SetActiveRecursively(false);
			
			// A click on the last frame finishes the cutscene; with 8 frames that is index 7.
			if (frameIndex >= cutSceneFrames.Length-1) {
				CutSceneFinished();
			}
			else {
				Destroy(cutSceneFrames[frameIndex]);
				frameIndex++;
				cutSceneFrames[frameIndex].SetActiveRecursively(true);
				
				StartCoroutine("SwitchSteps");
			}
		}
	}
	
	private IEnumerator SwitchSteps(){
		// Case 1 slides the new person in on the left and then returns early, because
		// AnimateInLeft re-enables the button itself. Cases 2 to 7 pass the person from two frames
		// earlier to Franoize and put the new person in that same side's slot, so frame 4 uses
		// people[2] and the right slot.
		switch (frameIndex) {
		case 1:
			SetInSlot(leftSlot, people[frameIndex]);
			yield return StartCoroutine(AnimateInLeft());
			yield break;
		case 2:
			Franoize(people[frameIndex-2]);
			SetInSlot(rightSlot, people[frameIndex]);
			break;
		case 3:
			Franoize(people[frameIndex-2]);
			SetInSlot(leftSlot, people[frameIndex]);
			break;
		case 4:
			Franoize(people[frameIndex-2]);
			SetInSlot(rightSlot, people[frameIndex]);
			break;
		case 5:
			Franoize(people[frameIndex-2]);
			SetInSlot(leftSlot, people[frameIndex]);
			break;
		case 6:
			Franoize(people[frameIndex-2]);
			SetInSlot(rightSlot, people[frameIndex]);
			break;
		case 7:
			Franoize(people[frameIndex-2]);
			SetInSlot(leftSlot, people[frameIndex]);
			break;
		}
		myButton.SetActiveRecursively(true);
		btn.enable();
	}
}
