/*
 * Runs a frame-by-frame cut scene like CutScene_1 but hides and disables the button on every
 * click, re-enabling it only once the next frame and person are in place. The right mount slides
 * in at the start, and the final click ends the cut scene through the base class.
 */
using UnityEngine;
using System.Collections;

public class CutScene_10 : CutSceneBase {

    public GameObject myButton;
    public GameObject[] cutSceneFrames;

    public GameObject[] people;
    public GameObject rightSlot;
    public GameObject leftSlot;

    private int frameIndex = 0;
    private GUIButton btn;
    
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

    private IEnumerator AnimateInRight()
    {
        rightSlot.animation.Play(MOUNT_RIGHT_IN);
        yield return new WaitForSeconds(rightSlot.animation[MOUNT_RIGHT_IN].length);
        myButton.SetActiveRecursively(true);
        btn.enable();
    }

    /// <summary>
    /// Plays the left mount's slide-in clip and restores the button after that clip's length.
    /// </summary>
    private IEnumerator AnimateInLeft()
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
            // The button is disabled before branching, so a second click cannot arrive while the
            // step changes.
            btn.disable();
            myButton.SetActiveRecursively(false);
            if (frameIndex >= cutSceneFrames.Length - 1)
            {
                CutSceneFinished();
            }
            else 
            {
                Destroy(cutSceneFrames[frameIndex]);
                frameIndex++;
                cutSceneFrames[frameIndex].SetActiveRecursively(true);
                // Started by name, SwitchSteps does all its work before its yield break, so the
                // swap finishes within this call.
                StartCoroutine("SwitchSteps");
            }
        }
    }

    IEnumerator SwitchSteps()
    {    
        // frameIndex has already moved on, so frameIndex - 1 is the person from the frame just
        // destroyed.
        Franoize(people[frameIndex - 1]);
        SetInSlot(rightSlot, people[frameIndex]);
        myButton.SetActiveRecursively(true);
        btn.enable();
        yield break;
    }
}
