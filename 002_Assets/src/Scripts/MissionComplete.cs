/*
 * Fills a mission-complete paper from an Assignment: its title, outro text, coin and XP rewards
 * raised by active ally bonuses, and one slot per objective. SetupPaperForComplete drives the
 * work, calling ProcessRequestedItem for the secondary objective (or hiding that slot when there
 * is none) and then for the primary one. Each call chooses icons by the objective's activity,
 * loads a backer texture named after the activity and marks the slot complete. Setup also adds a
 * tutorial arrow at one tutorial step and asks for a featured offer.
 */
using UnityEngine;

public class MissionCompletePaper : PaperRoot
{
    public TextProcessor rewardCoins;
    public TextProcessor rewardXP;
    public TextProcessor shareReward;
    public TextMesh waxCharacter;

    public void SetupPaperForComplete(Assignment myAssignment)
    {
        Debug.Log("SetupPaperForComplete called");

        SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Fae Powers/Warm Touch") as AudioClip);

        title.OnSetText(myAssignment.title);
        dialogue.OnSetText(myAssignment.outroText);

        // handle ally bonus rewards
        int bonusCash = 0;
        int bonusXp = 0;

        // Sums bonus amounts of active allies by type. Example: active coin allies worth 20 and 30
        // on a 100 coin reward show 150.
        foreach (Ally a in AllyManager.Instance.GetAllies())
        {
            if (a.bonus == BonusType.Experience && a.IsActive)
                bonusXp += a.bonusAmount;
            if (a.bonus == BonusType.Coins && a.IsActive)
                bonusCash += a.bonusAmount;
        }

        // Green marks a total that includes a bonus; with no bonus the material color is left
        // unchanged.
        if (bonusCash > 0)
            rewardCoins.MyTextRenderer.material.color = Color.green;
        if (bonusXp > 0)
            rewardXP.MyTextRenderer.material.color = Color.green;

        rewardCoins.OnSetText((myAssignment.cashReward + bonusCash).ToString());
        rewardXP.OnSetText((myAssignment.xpReward + bonusXp).ToString());

        if (myAssignment.secondaryObjective == null)
        {
            item2.SetActiveRecursively(false);
        }
        else
        {
            ProcessRequestedItem(myAssignment.secondaryObjective, item2Name, item2Icon, item2Backer, item2LocBG, item2Count, item2Check);
        }

        // The primary objective is processed after the secondary, so the single waxCharacter text
        // ends up showing the primary objective's letter.
        ProcessRequestedItem(myAssignment.primaryObjective, item1Name, item1Icon, item1Backer, item1LocBG, item1Count, item1Check);

        // At the FirstOutroArrow step an arrow is parented to this paper and the step is advanced,
        // so the arrow is added only while that step is current.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstOutroArrow)
        {
            GameObject goImpactEffect = Instantiate(Resources.Load("Prefabs/Tutorial/tutorialArrow")) as GameObject;
            goImpactEffect.transform.parent = this.transform;
            goImpactEffect.transform.localPosition = new Vector3(-60, -320, 0);
            goImpactEffect.transform.localEulerAngles = new Vector3(0, 0, 0);
            TutorialManager.Instance.IncrementTutorialStep();
        }
        LGW3IManager.Instance.showFeaturedOffer();
    }

    private void ProcessRequestedItem(Objective objective, TextProcessor itemName, GameObject itemIcon,  GameObject itemBacker, GameObject locBG, TextProcessor itemCount, GameObject itemCheck)
    {
        //we're temporarilly only using the first item

        Item currentItem = objective.itemsRequired[0];
        itemName.OnSetText(objective.outroDescription);

        // Takes the first character of the activity enum name; for example, Collection gives "C".
        waxCharacter.text = "" + objective.activity.ToString()[0];
        // Most branches set the item icon and hide the location background. Access instead hides
        // the icon and shows its first area's icon, and Breach hides both.
        if (objective.activity == QuestActivity.Collection)
        {
            itemIcon.renderer.material.mainTexture = currentItem.GetIcon();
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.Investigation)
        {
            itemIcon.renderer.material.mainTexture = currentItem.GetIcon();
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.NightInvestigation)
        {
            itemIcon.renderer.material.mainTexture = currentItem.GetIcon();
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.Access)
        {
            itemIcon.SetActive(false);

            if (objective.objAreas.Count != 1)
            {
                Debug.LogError("Access quest has more than one location!");
            }

            locBG.renderer.material.mainTexture = objective.objAreas[0].GetIcon();
        }
        else if (objective.activity == QuestActivity.Recruitment)
        {
            // The first required item's name is looked up as a character; if none exists, the
            // first requested item is looked up as a unique quest item instead.
            Character recruited = DefinitionLoader.Instance.GetCharacterInstance(objective.itemsRequired[0].name, false);
            if (recruited == null)
            {
                //Unique Quest Item
                Item uItem = DefinitionLoader.Instance.GetItem(objective.itemsRequested[0].name, true);
                if (uItem != null)
                {
                    itemIcon.renderer.material.mainTexture = uItem.GetIcon();
                }
            }
            else
            {
                itemIcon.renderer.material.mainTexture = recruited.GetIcon();
            }
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.Questioning)
        {
            locBG.renderer.enabled = false;
            // When the requested and required names match, the icon comes from the questioning
            // definition of that name rather than from the item.
            if (objective.itemsRequested[0].name != currentItem.name)
            {
                itemIcon.renderer.material.mainTexture = currentItem.GetIcon();
            }
            else
            {
                itemIcon.renderer.material.mainTexture = DefinitionLoader.Instance.GetQuestioning(currentItem.name).GetIcon();
            }
        }
        else if (objective.activity == QuestActivity.Inventory)
        {
            itemIcon.renderer.material.mainTexture = (objective.itemsRequired[0]).GetIcon();
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.ApprehensionForced)
        {
            itemIcon.renderer.material.mainTexture = objective.itemsRequired[0].GetIcon();
            locBG.renderer.enabled = false;
        }
        else if (objective.activity == QuestActivity.Breach)
        {
            itemIcon.SetActive(false);
            locBG.renderer.enabled = false;
        }

        // The texture path is built from the activity name; for example, Breach loads
        // "AssignmentTypes/Breach".
        itemBacker.renderer.material.mainTexture = Resources.Load("AssignmentTypes/" + objective.activity) as Texture;

        int countind = objective.itemsRequired.Count;
        // Shows the required count on both sides, so three items give "3/3", as the paper reports
        // a finished objective.
        itemCount.OnSetText(countind.ToString() + "/" + countind.ToString());

        itemCheck.SetActive(true);
    }
}
