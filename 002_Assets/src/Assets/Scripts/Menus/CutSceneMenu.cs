/*
 * Builds a scrollable list of every cutscene definition. Unlocked cutscenes become CutSceneDisplay
 * entries linked back to this menu; locked ones become a placeholder prefab. Start loads the
 * definitions, builds the list and shows a one-off tutorial. A coroutine waits until the menu sits
 * under a camera, then hooks up its ScreenPinner. IsCutSceneInProgress is the flag the entries set
 * and check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CutSceneMenu : MonoBehaviour {

    public Transform scrollerRoot;
    public GameObject scrollerPrefab;

    public GameObject displayPrefab;
    public GameObject unknownPrefab;

    private Scroller myScroller;
    private Dictionary<string, CutSceneInfo> cutScenes;
    public bool IsCutSceneInProgress;

    // Use this for initialization
    void Start () {
        StartCoroutine ("InitializeScreenPinner");
        cutScenes = DefinitionLoader.Instance.GetAllCutScenes ();
        DisplayCutScenes ();
        if (TutorialManager.Instance.hasntSeenOneOffTutorial (OneOffTutorials.CutsceneMenuTutorial)) {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(
                new Vector3(0,0,0), "From the Cutscene menu you can view cutscenes that you have already seen in the game.", false, "Trick", OneOffTutorials.CutsceneMenuTutorial);
        }
    }

    /// <summary>
    /// Exits if there is no ScreenPinner; otherwise waits frame by frame until the parent has a
    /// Camera, then hands it to the pinner.
    /// </summary>
    protected System.Collections.IEnumerator InitializeScreenPinner() {
        ScreenPinner myPinner = GetComponent<ScreenPinner>();
        if (myPinner == null)
            yield break;	  

        while (transform.parent == null || transform.parent.GetComponent<Camera>() == null)
            yield return new WaitForEndOfFrame();

        myPinner.myCamera = transform.parent.GetComponent<Camera>();
        myPinner.updateRightNow = true;
    }
	
	void OnGUIButtonClicked(GUIButton b) 
    { 
        if (b.name == "btn_close")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Rebuilding first destroys the previous scroller, so entries are not duplicated.
    /// </summary>
    private void DisplayCutScenes()
    {
        //first of all destroy any scroller if it exists
        if (myScroller != null)
        {
            Destroy(myScroller.gameObject);
        }
        GameObject scroller = Instantiate(scrollerPrefab) as GameObject;
        //parent under the root
        scroller.transform.parent = scrollerRoot;
        //set position
        scroller.transform.localPosition = Vector3.zero;
        scroller.transform.localEulerAngles = Vector3.zero;

        myScroller = scroller.GetComponent<Scroller>();

        foreach(var entry in cutScenes)
        {
            GameObject prefab;
            CutSceneInfo csi = entry.Value;
            // May return null when no assignment matches; the unlock test then relies only on the
            // played-state entry.
            Assignment fromCsi = DefinitionLoader.Instance.GetAssignment(csi.assignmentNum);

            if (PlayerStateManager.Instance.ContainsEntry("CUTSCENE_" + csi.name + "_PLAYED")
                || (fromCsi != null && fromCsi.status == QuestStatus.Done))
            {
                prefab = Instantiate(displayPrefab) as GameObject;     
                CutSceneDisplay cs = prefab.GetComponent<CutSceneDisplay>();
                // Gives the entry this menu, so it can read and set the shared in-progress flag.
                cs.Initialize(this);
                cs.DisplayCutScene(csi, fromCsi);
            }
            else
            {
                prefab = Instantiate(unknownPrefab) as GameObject;
            }
            myScroller.OnAddEntry(prefab);
        }

    }
}
