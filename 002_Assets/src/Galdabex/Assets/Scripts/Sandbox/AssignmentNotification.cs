using UnityEngine;
using System.Collections;

/// <summary>
/// Map icon for one assignment. OnShowAssignment must run before any click, because
/// OnGUIButtonClicked reads currentAssignment's status.
/// </summary>
public class AssignmentNotification : MonoBehaviour {
    //the assignment we were sent
    Assignment currentAssignment;

    public Assignment CurrentAssignment {
        get { return currentAssignment; }
    }

    //the child renderers we enable and disable depending on what kind of assignment we have
    public Renderer backgroundRenderer;
    public Renderer itemRenderer;

    //this is the assignment type icon
    public Renderer assignmentTypeRenderer;

    public GameObject exclamationMark;
    GameObject currentTutorialArrow;

    void Start() {
        StartCoroutine(delayedAnimations());
    }

    /// <summary>
    /// Plays the intro clip, waits for its full length, then blends into the idle loop.
    /// </summary>
    IEnumerator delayedAnimations() {
        animation.Play("quest_icon_in");
        yield return new WaitForSeconds(animation["quest_icon_in"].length);
        animation.CrossFade("quest_icon_idle");
    }

    public void OnShowAssignment(Assignment assignment) {
        currentAssignment = assignment;

        // The exclamation mark only stays visible for assignments that are still Available.
        if (currentAssignment.status != QuestStatus.Available) {
            exclamationMark.SetActive(false);
        }

        Objective o = assignment.primaryObjective;
        //depending on what type of assignment we have we want to enable and disable certain
        //child GameObject renderers
        if (o.activity == QuestActivity.Access) {
            if (o.objAreas.Count != 1) {
                Debug.LogError("Access quest #" + assignment.id + " has more than one location!");
            }
            // Access quests show the area icon on the background renderer. Other types hide the
            // background and show the item icon, except Breach, which hides both.
            backgroundRenderer.material.mainTexture = o.objAreas[0].GetIcon();
            itemRenderer.enabled = false;
        } else if (o.activity == QuestActivity.Recruitment) {
            //use the item renderer since it is an item quest
            backgroundRenderer.enabled = false;
            itemRenderer.material.mainTexture = (o.itemsRequested[0].GetIcon());
        } else if (o.activity == QuestActivity.Questioning) {
            backgroundRenderer.enabled = false;
            // The Questioning icon comes from the definition looked up by the requested item's
            // name, not from the item itself.
            itemRenderer.material.mainTexture = (DefinitionLoader.Instance.GetQuestioning(o.itemsRequested[0].name).GetIcon());
        } else if (o.activity == QuestActivity.Inventory) {
            backgroundRenderer.enabled = false;
            itemRenderer.material.mainTexture = (o.itemsRequested[0].GetIcon());
        }else if(o.activity == QuestActivity.Breach) {
            itemRenderer.enabled = false;
            backgroundRenderer.enabled = false;
        }        
        else {
            //otherwise use the item renderer
            backgroundRenderer.enabled = false;
            itemRenderer.material.mainTexture = (o.itemsRequested[0].GetIcon());
        }

        //set the assignment type renderer to the correct icon
        assignmentTypeRenderer.material.mainTexture = Resources.Load("AssignmentTypes/" + o.activity.ToString()) as Texture2D;

        //if the assignment is assignment #2 or #3 then we want to display
        //a tutorial arrow that will prompt the user to click this assignment.
        if (assignment.id == 2 || assignment.id == 3) {
            // Started by name so that the string form of StopCoroutine in OnGUIButtonClicked can
            // cancel it.
            StartCoroutine("delayedTutorialArrow");
        }
    }

    /// <summary>
    /// Waits 8 seconds, then polls every half second until a pass is completed. It then parents the
    /// arrow to this icon at local x -100, turned 180 degrees about z.
    /// </summary>
    IEnumerator delayedTutorialArrow() {
        yield return new WaitForSeconds(8.0f);
        while (!AreaMap.Instance.IsOnePassCompleted()) {
            yield return new WaitForSeconds(0.5f);
        }

        currentTutorialArrow = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow")) as GameObject;
        currentTutorialArrow.transform.parent = transform;
        currentTutorialArrow.transform.localPosition = new Vector3(-100, 0, 0);
        currentTutorialArrow.transform.localEulerAngles = new Vector3(0, 0, 180);

    }

    void OnGUIButtonClicked(GUIButton b) {
        // Clicks do nothing unless the assignment is Accepted or Available.
        if (currentAssignment.status == QuestStatus.Accepted || currentAssignment.status == QuestStatus.Available) {
            MenuButtonClickSound.playButtonSound();


            DisableExclamationMark();

            AreaMap.Instance.DisplayMissionGiver(currentAssignment);
	        
            // If no arrow exists yet, the coroutine may still be waiting, so it is stopped to keep
            // an arrow from appearing later.
            if(currentTutorialArrow != null) {
                Destroy(currentTutorialArrow);
            }else {
                StopCoroutine("delayedTutorialArrow");
            }
	
        }
    }

    //this is a function that will disable the exclamation mark animation that indicates
    //an available quest. 
    public void DisableExclamationMark() {
        exclamationMark.SetActive(false);
    }

}
