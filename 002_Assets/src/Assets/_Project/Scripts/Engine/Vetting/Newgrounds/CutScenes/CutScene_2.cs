/*
 * Runs a click-driven cut scene: each press of myButton retires the current frame, shows the next
 * and brings a new person into the right or left slot. BeginCutScene seats people[0] on the right
 * and slides it in, OnGUIButtonClicked advances frameIndex, and SwitchSteps picks the slot from
 * the new index.
 */
using System.Collections;
using UnityEngine;

public class CutScene_2 : CutSceneBase
{
    public GameObject myButton;

    /// <summary>
    /// Indexes cutSceneFrames and people together, so people needs an entry for each frame reached.
    /// </summary>
    int frameIndex = 0;
    GUIButton btn;
    
    public GameObject[] cutSceneFrames;
    public GameObject[] people;
    public GameObject rightSlot;
    public GameObject leftSlot;

    public override void Awake()
    {	
		btn = myButton.GetComponent<GUIButton>();

		base.Awake();
    }

    public override void BeginCutScene()
    {
        btn.disable();
		myButton.SetActiveRecursively(false);

        SetInSlot(rightSlot, people[frameIndex]);
        StartCoroutine(AnimateInRight());
    }

    IEnumerator AnimateInRight()
    {
		rightSlot.animation.Play(MOUNT_RIGHT_IN);
        yield return new WaitForSeconds(rightSlot.animation[MOUNT_RIGHT_IN].length);

		myButton.SetActiveRecursively(true);
        btn.enable();
    }

    IEnumerator AnimateInLeft()
    {
        leftSlot.animation.Play(MOUNT_LEFT_IN);
        yield return new WaitForSeconds(leftSlot.animation[MOUNT_LEFT_IN].length);

        myButton.SetActiveRecursively(true);
        btn.enable();
    }
    
    void OnGUIButtonClicked(GUIButton b)
    {		
        if (b.gameObject.name == myButton.name)
        {
			MenuButtonClickSound.playButtonSound();
            btn.disable();
            myButton.SetActiveRecursively(false);
            
            // With 3 frames, clicks at index 0 and 1 advance, and the click at index 2 ends the
            // scene.
            if (frameIndex >= cutSceneFrames.Length - 1)
            {
                CutSceneFinished();
            }
            else
            {
				Destroy(cutSceneFrames[frameIndex]);
                frameIndex++;
                cutSceneFrames[frameIndex].SetActiveRecursively(true);
                StartCoroutine("SwitchSteps");
            }
        }
    }

    IEnumerator SwitchSteps()
    {
        switch (frameIndex)
        {
            // AnimateInLeft re-enables the button itself, so yield break skips the lines below.
            case 1:
                SetInSlot(leftSlot, people[frameIndex]);
                yield return StartCoroutine(AnimateInLeft());
                yield break;
            
            case 2:
            case 4:
            case 6:
                // Even steps pass the previous right-slot person (index minus 2) to Franoize and
                // seat the next one there, without animation. Odd steps do this for the left slot.
                Franoize(people[frameIndex - 2]);
                SetInSlot(rightSlot, people[frameIndex]);
            break;

            case 3:
            case 5:
            case 7:
                Franoize(people[frameIndex - 2]);
                SetInSlot(leftSlot, people[frameIndex]);
            break;
        }
        
        myButton.SetActiveRecursively(true);
        btn.enable();

        yield break;
    }
}
