/*
 * Shows a sequence of frames advanced with one button, with people[i] standing in the right slot
 * for frame i. The button stays hidden until the right mount's slide-in animation finishes, then
 * each click moves to the next frame and person, and a click on the last frame ends the cut scene.
 */
using UnityEngine;
using System.Collections;

public class CutScene_1 : CutSceneBase {

    public GameObject myButton;
    public GameObject[] cutSceneFrames;

    public GameObject[] people;
    public GameObject rightSlot;

    private int frameIndex = 0;
    private GUIButton btn;
    
    /// <summary>
    /// The button component is cached before base.Awake disables the other cameras.
    /// </summary>
    public override void Awake()
    {
        btn = myButton.GetComponent<GUIButton>();
        base.Awake();
    }

    public override void BeginCutScene()
    {
        btn.disable();
        myButton.SetActiveRecursively(false);
        people[frameIndex].transform.parent = rightSlot.transform;
        people[frameIndex].transform.localPosition = Vector3.zero;
        people[frameIndex].transform.localEulerAngles = Vector3.zero;
        StartCoroutine(AnimateIn());
    }

    private IEnumerator AnimateIn()
    {
        rightSlot.animation.Play(MOUNT_RIGHT_IN);
        // Waits for the clip's full length so the button cannot be pressed mid-animation.
        yield return new WaitForSeconds(rightSlot.animation[MOUNT_RIGHT_IN].length);
        myButton.SetActiveRecursively(true);
        btn.enable();
    }

    void OnGUIButtonClicked(GUIButton b)
    {
        if (b.gameObject.name == myButton.name)
        {
            MenuButtonClickSound.playButtonSound();
            // With three frames, the first two clicks advance frameIndex to 1 and then 2, and the
            // third click finishes.
            if (frameIndex >= cutSceneFrames.Length - 1)
            {
                myButton.SetActiveRecursively(false);
                btn.disable();
                CutSceneFinished();
                
            } else {
                Destroy(cutSceneFrames[frameIndex]);
                Franoize(people[frameIndex]);
                frameIndex++;
                // people must have at least as many entries as cutSceneFrames, since each new
                // frame index is also used for people.
                cutSceneFrames[frameIndex].SetActiveRecursively(true);
                SetInSlot(rightSlot, people[frameIndex]);
            }
        }
    }
}
