/*
 * In a build, starts one full-motion video through Bootloader and ends the cut scene at the end of
 * the frame. In the editor it waits half a second, shows closeButton and ends when that button is
 * clicked.
 */
using System.Collections;
using UnityEngine;

public class FMV_Cutscene_14 : CutSceneBase
{
    public GameObject closeButton;
    public TextMesh[] text;

    public override void Awake()
    {
        base.Awake();

		if(!Application.isEditor) {
			foreach(TextMesh t in text) {
				Destroy(t);
			}
		}
    }

    public override void BeginCutScene()
    {
        if (Application.isEditor)
        {
            StartCoroutine(DelayedClose());
        }
        else
        {
            StartCoroutine(PlayVideo());
        }
    }

    IEnumerator DelayedClose()
    {
        yield return new WaitForSeconds(.5f);
        closeButton.SetActiveRecursively(true);
    }

    IEnumerator PlayVideo()
    {
        Bootloader.Instance.PlayVideo("FMV-Cutscene 14");

        // The finish waits for the end of the current frame instead of running right after the
        // PlayVideo call.
        yield return new WaitForEndOfFrame();

        CutSceneFinished();
    }

    void OnGUIButtonClicked(GUIButton b)
    {
        if (b.gameObject.name == closeButton.name)
        {
			MenuButtonClickSound.playButtonSound();
            CutSceneFinished();
        }
    }
}
