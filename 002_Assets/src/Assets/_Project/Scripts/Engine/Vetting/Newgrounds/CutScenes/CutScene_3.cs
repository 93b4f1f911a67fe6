/*
 * Runs a click-driven cut scene with two slots: each press of myButton retires the current frame,
 * shows the next, and changes who sits in Slot1 or Slot2 according to frameIndex. People are
 * parented to a slot by hand, and their local position and rotation are zeroed so they sit exactly
 * on it. The button stays disabled and hidden from each click until SwitchSteps, or AnimateIn at
 * the start, turns it back on.
 */
using System.Collections;
using UnityEngine;

public class CutScene_3 : CutSceneBase
{
    public GameObject myButton;

    int frameIndex = 0;
    GUIButton btn;
    
    public GameObject[] cutSceneFrames;
    public GameObject[] people;
    public GameObject Slot1;
    public GameObject Slot2;

    public override void Awake()
    {	
		btn = myButton.GetComponent<GUIButton>();

		base.Awake();
    }

    public override void BeginCutScene()
    {
        btn.disable();
		myButton.SetActiveRecursively(false);

        // people[0] goes into Slot1, which then plays the left-side mount animation.
        people[frameIndex].transform.parent = Slot1.transform;
        people[frameIndex].transform.localPosition = Vector3.zero;
        people[frameIndex].transform.localEulerAngles = Vector3.zero;
        StartCoroutine(AnimateIn());
    }

    IEnumerator AnimateIn()
    {
		Slot1.animation.Play(MOUNT_LEFT_IN);
        yield return new WaitForSeconds(Slot1.animation[MOUNT_LEFT_IN].length);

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
            
            // Frames run from 0 to Length - 1. With 5 frames, four clicks advance and the fifth
            // ends the scene.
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
        // Step 1 fills Slot2 and waits out its mount-in animation before the button returns.
        if (frameIndex == 1)
        {
            people[frameIndex].transform.parent = Slot2.transform;
            people[frameIndex].transform.localPosition = Vector3.zero;
            people[frameIndex].transform.localEulerAngles = Vector3.zero;
            
            Slot2.animation.Play(MOUNT_RIGHT_IN);
            yield return new WaitForSeconds(Slot2.animation[MOUNT_RIGHT_IN].length);
        }

        if (frameIndex == 2 || frameIndex == 4)
        {
            // GetChild(0) throws if Slot1 has no child. The old occupant is destroyed before the
            // new person is parented, so index 0 still refers to it.
            Destroy(Slot1.transform.GetChild(0).gameObject);
            
            people[frameIndex].transform.parent = Slot1.transform;
            people[frameIndex].transform.localPosition = Vector3.zero;
            people[frameIndex].transform.localEulerAngles = Vector3.zero;
        }


        // Step 3 plays Slot2's mount-out animation and waits for it. It then replaces the occupant
        // and plays mount-in again, so the button returns only after both clips.
        if (frameIndex == 3)
        {
            Slot2.animation.Play(MOUNT_RIGHT_OUT);
            yield return new WaitForSeconds(Slot2.animation[MOUNT_RIGHT_OUT].length);
            Destroy(Slot2.transform.GetChild(0).gameObject);
            
            people[frameIndex].transform.parent = Slot2.transform;
            people[frameIndex].transform.localPosition = Vector3.zero;
            people[frameIndex].transform.localEulerAngles = Vector3.zero;
            
            Slot2.animation.Play(MOUNT_RIGHT_IN);
            yield return new WaitForSeconds(Slot2.animation[MOUNT_RIGHT_IN].length);
        }
        

        // Steps not matched above, such as 5 and beyond, change nothing but the button.
        myButton.SetActiveRecursively(true);
        btn.enable();

        yield break;
    }
}
