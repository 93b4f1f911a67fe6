using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Paper for an assignment still in progress. title, dialogue and the item1/item2 fields are
/// inherited from PaperRoot.
/// </summary>
public class MissionGiverPaper : PaperRoot {
	
	
	public TextProcessor		tip;
	
	public TextProcessor		item1Price;
	public TextProcessor		item2Price;
	
	public Renderer				item1CostMaterial;
	public Renderer				item2CostMaterial;
	
	public GameObject			item1BuyBtn;
	public GameObject			item2BuyBtn;
	
	public Material 			gemMaterial;
	public Material 			coinMaterial;
	public Material 			redFont;
	public Material 			greenFont;

	public TextMesh				waxCharacter;
	public GameObject			leftButton;
	public GameObject			rightButton;

	
	public void SetupPaperForInProgress(Assignment myAss){
		// The tutorial step advances here, so the arrow appears only the first time.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstMissionGiverArrow){
		    GameObject temp = Instantiate (Resources.Load ("Prefabs/Tutorial/tutorialArrow")) as GameObject;
		    temp.transform.parent = this.transform;
		    temp.transform.localPosition = new Vector3 (-200, -320, 0);
		    temp.transform.localEulerAngles = new Vector3 (0, 0, 180);
		    TutorialManager.Instance.IncrementTutorialStep ();
		}
		if (myAss.id == 3)
        {
            // Granted only when not already held, so reopening the paper gives no duplicates.
            Item stablet = DefinitionLoader.Instance.GetItem("Dream Visions", true);
            if (!InventoryManager.Instance.HasInventoryItem(stablet))
            {
                InventoryManager.Instance.AddItem(stablet, 1);
            } 
		}
		
		title.OnSetText(myAss.title);

		tip.OnSetText(myAss.tipText);
		dialogue.OnSetText(myAss.introText);
		
		// Secondary objective does not exist for this assignment, so hide it.
		if(myAss.secondaryObjective == null) {
			item2.SetActiveRecursively(false);
		} else {
			// We have a secondary objective that needs to be dealt with.
			ProcessRequestedItem(myAss.secondaryObjective, item2Name, item2Icon, item2Backer, item2LocBG, item2Count, item2Check, item2BuyBtn, item2Price, item2CostMaterial);
		}
		
		// Process the primary objective of this quest.
		ProcessRequestedItem(myAss.primaryObjective, item1Name, item1Icon, item1Backer, item1LocBG, item1Count, item1Check, item1BuyBtn, item1Price, item1CostMaterial);
		
		if(myAss.id == 16 && myAss.status == QuestStatus.Available) {
			StartCoroutine(CollectionTutorial());
		}
		// With one assignment, or with the single-assignment overload that gives 0, there is
		// nothing to browse.
		if(MissionGiver.Instance.getAssignementCount() < 2) {
		 	Destroy(leftButton);
			Destroy(rightButton);
		}
	}
	
	private IEnumerator CollectionTutorial() {
		// The tutorial spawns one frame after the paper is set up.
		yield return new WaitForEndOfFrame();
		
		if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SixteenthCollectionMissionGiver) {
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(175.0f, -100.0f, 0.0f), "You may need to search a location several times to find the right Collection Item, so finding it will take persistence. You can also purchase the Collection item through the assignment menu.", false, "The Collector", OneOffTutorials.NoOneOffTutorial);
		}
	}
	
	// Sets up what items the player has, and what items the player needs for a given objective.
	//
	// objective        - The Objective we're accessing the required items from
	// itemCost         - Renderer showing if the missing item costs coins or gems
	// buyBtn           - Button to buy more of an item if we need it
	private void ProcessRequestedItem(Objective objective, TextProcessor itemName, GameObject itemIcon, GameObject itemBacker, GameObject locBG, TextProcessor itemCount, GameObject itemCheck, GameObject buyBtn, TextProcessor itemPrice, Renderer itemCost) {
		// Grabbing the first item required for the objective
		Item requestedItem = objective.itemsRequired[0];
		// First letter of the activity name, for example Collection gives "C". itemsRequired must
		// not be empty.
		waxCharacter.text = "" + objective.activity.ToString()[0];
		
		// If the player doesn't have the required item, lets display the one they need.
		// Most of the time they should just need the requested item...though not always
		if(!InventoryManager.Instance.HasItem(requestedItem)) {
			// When the required item is missing, the displayed, counted and priced item falls back
			// to the first requested one.
			requestedItem = objective.itemsRequested[0];
		}
		
		// Quantity of requested items required, and maximum player can equip
		int requestedQty = objective.itemsRequested.Count;
		// The count is capped at the number requested: holding 5 with 3 requested shows "3/3".
		int currentQty = System.Math.Min(InventoryManager.Instance.GetQuantityOfItem(requestedItem), requestedQty);
		
		// Description of what the player needs to do
		itemName.OnSetText(objective.introDescription);
		
		// Set over the icon on the back of the paper
		// based on what type of objective the player
		// is undertaking for an assignment
		if(objective.activity == QuestActivity.Collection) {
			// Showing item player needs to collect along with its name and number of requested items
			// by putting icon over a background icon
			itemIcon.renderer.material.mainTexture = requestedItem.GetIcon();
			locBG.renderer.enabled = false;
		} else if(objective.activity == QuestActivity.Investigation) {
			// Showing item the player needs to look for clues
			// and item they need to find clues within
			itemIcon.renderer.material.mainTexture = requestedItem.GetIcon();
			locBG.renderer.enabled = false;
		} else if (objective.activity == QuestActivity.NightInvestigation) {
			// Showing item the player needs to look for clues
			// and item they need to find clues within
			itemIcon.renderer.material.mainTexture = requestedItem.GetIcon();
			locBG.renderer.enabled = false;
		} else if(objective.activity == QuestActivity.Access) {
			// Showing the icon for the location the player will be going to
			itemIcon.SetActive(false);

			// We should only have one access thing here as we can't go to more than one place at a time
			if(objective.objAreas.Count != 1) {
				Debug.LogError("Access quest has more than one location!");
			}
			
			// Only the first area's icon is shown, even after the error is logged.
			locBG.renderer.material.mainTexture = objective.objAreas[0].GetIcon();
		} else if(objective.activity == QuestActivity.Recruitment) {
			// Showing icon of character the player needs to recruit
			Character c = DefinitionLoader.Instance.GetCharacterInstance(objective.itemsRequested[0].name,false);
			if(c == null) {
				Item itemCharacter = DefinitionLoader.Instance.GetItem(objective.itemsRequested[0].name, true);
				if(itemCharacter != null) {
					itemIcon.renderer.material.mainTexture = itemCharacter.GetIcon();
				}
			} else {
				itemIcon.renderer.material.mainTexture = c.GetIcon();
			}
			locBG.renderer.enabled = false;
		} else if(objective.activity == QuestActivity.Questioning) {
			// Showing icon for the character the player is questioning
			// and who the prime suspect is
			locBG.renderer.enabled = false;
			itemIcon.renderer.material.mainTexture = DefinitionLoader.Instance.GetQuestioning(requestedItem.name).GetIcon();
		} else if(objective.activity == QuestActivity.Inventory){
			// Showing icon of item player needs
			// and placing it in the center of the item icon
			itemIcon.renderer.material.mainTexture = objective.itemsRequested[0].GetIcon();
			locBG.renderer.enabled = false;
		} else if(objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.ApprehensionForced) {
			// Showing icon of character the player needs to
			// apprehend
			itemIcon.renderer.material.mainTexture = objective.itemsRequired[0].GetIcon();
			locBG.renderer.enabled = false;
		} else if(objective.activity == QuestActivity.Breach) {
			itemIcon.SetActive(false);
			locBG.renderer.enabled = false;
		}
		
		// A missing AssignmentTypes texture leaves the backer without a texture.
		itemBacker.renderer.material.mainTexture = Resources.Load("AssignmentTypes/" + objective.activity.ToString()) as Texture;
		
		itemCount.OnSetText(currentQty + "/" + requestedQty);
		
		// Everything is satisfied, hide the buy button
		if(currentQty == requestedQty) {
			itemCheck.SetActive(true);
			itemCount.renderer.material = greenFont;
			
			buyBtn.SetActiveRecursively(false);
		} else {
			// Player is not ready, so show what is needed.
			itemCheck.SetActive(false);
			itemCount.renderer.material = redFont;
			// Power items and items with no price never show a buy button. When both prices are
			// set, the coin price is shown.
			if(requestedItem.type == ItemType.Power) {
				buyBtn.SetActiveRecursively(false);
			} else if(requestedItem.coinCost != null || requestedItem.gemCost != null){
				if(requestedItem.coinCost != null) {
					itemPrice.OnSetText(requestedItem.coinCost.ToString());
					itemCost.material = coinMaterial;
				} else {
					itemPrice.OnSetText(requestedItem.gemCost.ToString());
					itemCost.material = gemMaterial;
				}
			} else {
				buyBtn.SetActiveRecursively(false);
			}
		}
	}
	
}
