/*
 * Shows an unlocked location's description and runs the explore-popup tutorial as a coroutine.
 * Each stage spawns its tutorial only if the step has not passed it, then polls every 0.1 s until
 * something else advances the step, so a player further along passes straight through. Stages 7 to
 * 10 spotlight popup widgets found by object name, and stage 11 places an arrow and advances the
 * step itself.
 */
using UnityEngine;
using System.Collections;

public class LocationUnlocked : MonoBehaviour
{
    public TextProcessor descriptionText;

    public void SetupComponent(Location loc)
    {
        StartCoroutine(handleTutorialsPoppingUp());
        descriptionText.OnSetText(loc.description);
    }

    IEnumerator handleTutorialsPoppingUp()
    {
        // The coroutine yields before any tutorial check, so SetupComponent returns before
        // anything spawns.
        yield return new WaitForSeconds(0.1f);
        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 6)
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "When you Search a Room, you will have to uncover a number of items hidden in the scene to complete the search.", false, "Trick", OneOffTutorials.NoOneOffTutorial);
        }
        // Stage 6 has no spotlight; this loop holds the later stages until the step passes 6.
        while ((int)TutorialManager.Instance.CurrentTutorialStep <= 6)
        {
            yield return new WaitForSeconds(0.1f);
        }


        // GameObject.Find returns an active object with that name anywhere in the scene, or null.
        // The spotlight stages need both cameras and the rank icon, or the coroutine ends and no
        // later stage runs.
        GameObject spotlightGameObject = GameObject.Find("rankIcon");
		Camera popupCam = PopupManager.Instance.GetActivePopupCamera();
        if (popupCam == null || HUDBase.Instance == null || HUDBase.Instance.HUDCamera == null || spotlightGameObject == null)
        {
            yield break;
        }

        // Maps the widget from the popup camera to the HUD camera through screen space, rescales
        // by the ratio of their orthographic sizes and shifts by -600 on z, e.g. sizes 400 and 200
        // double the point.
        Vector3 spotlightTarget = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(popupCam.WorldToScreenPoint(spotlightGameObject.transform.position));
        spotlightTarget = spotlightTarget * (popupCam.orthographicSize / HUDBase.Instance.HUDCamera.orthographicSize) + new Vector3(0f, 0f, -600f);
        Debug.Log("spotlightTarget = " + spotlightTarget);

        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 7)
        {
            TutorialManager.Instance.OnSpawnTutorial(spotlightTarget, new Vector3(1f, 1.1f, 1f), 0f, 0f, new Vector3(0,0,1000), "These items increase in number as your level rises at that Location. This will also increase the amount of Energy you have to spend, and your reward in Coins and XP.", false, true, true, OneOffTutorials.NoOneOffTutorial, "Trick");
        }
        while ((int)TutorialManager.Instance.CurrentTutorialStep <= 7)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The chance, change-item and add-chance stages reuse the cameras checked above and repeat
        // the same conversion for their widget.
        spotlightGameObject = GameObject.Find("chanceIcon");
        spotlightTarget = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(popupCam.WorldToScreenPoint(spotlightGameObject.transform.position));
        spotlightTarget = spotlightTarget * (popupCam.orthographicSize / HUDBase.Instance.HUDCamera.orthographicSize) + new Vector3(0f, 0f, -600f);

        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 8)
        {
            TutorialManager.Instance.OnSpawnTutorial(spotlightTarget, new Vector3(5f, 1.75f, 1f), 0f, 0f, new Vector3(0f, 250f, 1000f), "Every time you complete a search, you have a chance to find the item shown here. You can see your odds of finding the item here as well.", false, true, true, OneOffTutorials.NoOneOffTutorial, "Trick");
        }

        while ((int)TutorialManager.Instance.CurrentTutorialStep <= 8)
        {
            yield return new WaitForSeconds(0.1f);
        }

        spotlightGameObject = GameObject.Find("btn_changeItem");
        spotlightTarget = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(popupCam.WorldToScreenPoint(spotlightGameObject.transform.position));
        spotlightTarget = spotlightTarget * (popupCam.orthographicSize / HUDBase.Instance.HUDCamera.orthographicSize) + new Vector3(0f, 0f, -600f);
        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 9)
        {
            TutorialManager.Instance.OnSpawnTutorial(spotlightTarget, new Vector3(2f,1f,1f), 0f, 0f, new Vector3(0f, 150f, 0f), "You can select which item you're looking for from the available list by tapping here.  Different items have different odds of being found.", false, true, true, OneOffTutorials.NoOneOffTutorial, "Trick");
        }

        while ((int)TutorialManager.Instance.CurrentTutorialStep <= 9)
        {
            yield return new WaitForSeconds(0.1f);
        }

        spotlightGameObject = GameObject.Find("btn_addChance");
        spotlightTarget = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(popupCam.WorldToScreenPoint(spotlightGameObject.transform.position));
        spotlightTarget = spotlightTarget * (popupCam.orthographicSize / HUDBase.Instance.HUDCamera.orthographicSize) + new Vector3(0f, 0f, -600f);
        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 10)
        {
            TutorialManager.Instance.OnSpawnTutorial(spotlightTarget, new Vector3(1.5f, 1f, 1f), 0f, 0f, new Vector3(0f, 150f, 0f), "To increase your chance to find an item, you can Level Up a Location, or buy a Luck Boosting Charm from the Store.  You can also spend extra energy to increase your chances by tapping this button.", false, true, true, OneOffTutorials.NoOneOffTutorial, "Trick");
        }

        while ((int)TutorialManager.Instance.CurrentTutorialStep <= 10)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The last stage parents an arrow to this component and advances the step itself instead
        // of waiting.
        if ((int)TutorialManager.Instance.CurrentTutorialStep <= 11)
        {
            GameObject tutorialArrow = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow")) as GameObject;
            tutorialArrow.transform.parent = this.transform;
            tutorialArrow.transform.localPosition = new Vector3(-300f,-275f,0f);
            tutorialArrow.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            TutorialManager.Instance.IncrementTutorialStep();
        }
    }
}
