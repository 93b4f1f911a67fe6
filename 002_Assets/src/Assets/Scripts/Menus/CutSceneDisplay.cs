/*
 * One entry in the cutscene list. It shows the title, description, case number and assignment
 * number once a cutscene is unlocked, and plays the cutscene when its button is pressed. Through
 * the owning CutSceneMenu it shares IsCutSceneInProgress with the other entries, so presses are
 * blocked for three seconds after a play starts.
 */
using UnityEngine;
using System.Collections;

public class CutSceneDisplay : MonoBehaviour 
{
    public TextProcessor title;
    public TextProcessor assignmentNum;
    public TextProcessor caseNum;
    public TextProcessor description;

    private CutSceneInfo myCutScene;

    private CutSceneMenu csm;
  
    public void Initialize(CutSceneMenu csm)
    {
        this.csm = csm;   
    }

    public void DisplayCutScene(CutSceneInfo csi, Assignment myAssignment)
    {
        myCutScene = csi;
        // Same unlock rule as CutSceneMenu: a "CUTSCENE_<name>_PLAYED" state entry, or a Done
        // assignment; otherwise the texts are left as they are.
        if (PlayerStateManager.Instance.ContainsEntry("CUTSCENE_" + csi.name + "_PLAYED")
            || (myAssignment != null && myAssignment.status == QuestStatus.Done))
        {
            title.OnSetText(myCutScene.title);
            description.OnSetText(myCutScene.description);
            caseNum.OnSetText("Case " + myCutScene.caseNum);
            assignmentNum.OnSetText("Assignment " + myCutScene.assignmentNum);
        }
    }

    void OnGUIButtonClicked(GUIButton b) 
    { 
        //dont' let the player press the button while in another cutscene since we are showing the same menu
        if (csm != null && csm.IsCutSceneInProgress)
        {
            return;
        }

        if (b.name == "btn_play" || b.name == "btn_watch")
        {
            MenuButtonClickSound.playButtonSound();
            SceneManager.Instance.LoadCutScene(myCutScene.name, null, string.Empty);
            // Sets the shared flag so every entry ignores presses while the scene loads.
            StartCoroutine(DisableTemporarily(b));
        } 
    }

    /// <summary>
    /// Without an owning menu there is no flag to set, so nothing is blocked.
    /// </summary>
    private IEnumerator DisableTemporarily(GUIButton b)
    {
        if (csm == null)
        {
            yield return null;
        }
        else
        {
            csm.IsCutSceneInProgress = true;
            yield return new WaitForSeconds(3);
            csm.IsCutSceneInProgress = false;
        }
    }
}
