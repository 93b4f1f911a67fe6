/*
 * Fills a quest detail panel with a title, five required-item slots and reward icons, for either a
 * Case or a Mystery. OnDisplayCase and OnDisplayMystery first store the quest in myQuest. Then,
 * for each slot, they choose one of three looks: the item's icon as collected, a greyed icon, or
 * an unknown placeholder. The choice depends on completion, inventory and giftability.
 * UpdateButtons reads myQuest to switch the gift and request buttons on Case slots, so myQuest
 * must be set first; OnDisplayCase calls it after filling the slots. Slot arrays are indexed 0 to
 * 4, and itemRewards 0 to 1.
 */
using UnityEngine;

public class CaseDisplayPrefab : MonoBehaviour {

    public TextProcessor title;
    public TextProcessor[] itemNames;
    public Renderer[] activeItemsCollected;
    public Renderer[] inactiveItemsCollected;
    public GameObject[] giftButtons;
    public GameObject[] requestButtons;
    public Renderer clueRewardItem;
    public TextProcessor coinRewardText;
    public Renderer[] itemRewards;
    public Texture2D unknownItemIcon;

    public Quest myQuest; //Either a Case or a Mystery, depending on the button that was presses

    /// <summary>
    /// An index of -1 means the case id is used as the displayed number.
    /// </summary>
    public void OnDisplayCase(Case caseToDisplay, int index = -1, bool isCompleted = false)
    {
        if (index == -1)
        {
            index = caseToDisplay.id;
        }
        
        myQuest = caseToDisplay;
        string overridenDisplayString = string.Empty;
        
        // Indices of 1000 and up are shown as grind quests: 1004 gives (4)/2+1 = 3, so the title
        // reads "Grind Quest 3. <title>"; by integer division 1005 also gives 3.
        if(index >= 1000){
            index = (index % 1000)/2+1;
            overridenDisplayString = "Grind Quest ";
        }
        
        // For grind cases, a missing non-giftable item still shows its greyed icon and name
        // instead of the Unknown placeholder.
        bool isGrindCase = DefinitionLoader.Instance.CaseIsGrindCase(caseToDisplay);
        
        title.OnSetText(overridenDisplayString + index.ToString() + ". " + caseToDisplay.title + (isCompleted ? " - COMPLETED" : string.Empty));

        // There are always five slots. Slots past itemsRequired.Count get the "Unknown Item" label
        // and have both their buttons hidden.
        for (int i = 0; i < 5; i++)
        {
            if (i < caseToDisplay.itemsRequired.Count)
            {
                Item item = caseToDisplay.itemsRequired[i];
                //If the player has the item, or the client says the quest is done, display it as already gathered
                if (isCompleted || InventoryManager.Instance.HasItem(item))
                {
                    // Collected look: the icon goes on the active renderer and the greyed renderer
                    // is hidden.
                    activeItemsCollected[i].material.mainTexture = item.GetIcon();
                    inactiveItemsCollected[i].gameObject.SetActive(false);
                    itemNames[i].OnSetText(item.GetDisplayName());
                }
                else
                {
                    //Otherwise, it is inactive, and we need to check if it is giftable
                    if (!item.giftable && !isGrindCase)
                    {
                        activeItemsCollected[i].gameObject.SetActive(true);
                        inactiveItemsCollected[i].gameObject.SetActive(false);
                        activeItemsCollected[i].material.mainTexture = unknownItemIcon; //If it is not giftable, it can never be collected, and we don't know what it is.
                        itemNames[i].OnSetText("Unknown");
                    }
                    else
                    {
                        // Gatherable but not yet owned: the active renderer is hidden and the
                        // item's icon and name are shown on the greyed renderer.
                        activeItemsCollected[i].gameObject.SetActive(false);
                        inactiveItemsCollected[i].material.mainTexture = item.GetIcon();
                        itemNames[i].OnSetText(item.GetDisplayName());
                    }
                }
            }
            else
            {
                itemNames[i].OnSetText("Unknown Item");
                giftButtons[i].SetActive(false);
                requestButtons[i].SetActive(false);
            }
        }

        // Runs after myQuest was set above, and changes the gift and request buttons on each
        // required slot.
        UpdateButtons();
        clueRewardItem.renderer.material.mainTexture = caseToDisplay.clueReward.GetIcon();
        coinRewardText.OnSetText(caseToDisplay.cashReward.ToString());
        int j;
        // At most two reward icons are filled. The next loop hides the unused slots: one reward
        // leaves slot 1 hidden, none hides both, and three or more hides neither.
        for (j = 0; j < Mathf.Min(2, caseToDisplay.itemRewards.Count); j++)
            itemRewards[j].material.mainTexture = caseToDisplay.itemRewards[j].GetIcon();

        for (j = caseToDisplay.itemRewards.Count; j < 2; j++)
            itemRewards[j].gameObject.SetActive(false);
    }

    /// <summary>
    /// The slot count is the smaller of itemsRequired and itemsRequested. itemsRequired decides
    /// whether a slot counts as collected, while itemsRequested supplies the icon and name shown
    /// when it is not.
    /// </summary>
    public void OnDisplayMystery(Mystery mysteryToDisplay, bool isCompleted)
    {
        myQuest = mysteryToDisplay;
        title.OnSetText("Mystery " + mysteryToDisplay.id + (isCompleted ? " - COMPLETED" : string.Empty));

        for (int i = 0; i < 5; i++)
        {
            if (i < Mathf.Min(mysteryToDisplay.itemsRequired.Count, mysteryToDisplay.itemsRequested.Count))
            {
                Item item = mysteryToDisplay.itemsRequired[i];
                Item questItemForDisplay = mysteryToDisplay.itemsRequested[i];

                //if we have the item display it as collected
                if (isCompleted || InventoryManager.Instance.HasItem(item))
                {
                    activeItemsCollected[i].material.mainTexture = item.GetIcon();
                    inactiveItemsCollected[i].gameObject.SetActive(false);
                    itemNames[i].OnSetText(item.GetDisplayName());
                }
                else
                {
                    activeItemsCollected[i].gameObject.SetActive(false);
                    if (!questItemForDisplay.giftable)
                    {
                        // A non-giftable requested item is revealed only while an active
                        // assignment with Accepted status requests it; otherwise it shows the
                        // unknown icon.
                        if (!QuestManager.Instance.ActiveAssignmentRequestsItem(questItemForDisplay, QuestStatus.Accepted))
                        {
                            activeItemsCollected[i].gameObject.SetActive(true);
                            inactiveItemsCollected[i].gameObject.SetActive(false);
                            activeItemsCollected[i].material.mainTexture = unknownItemIcon; //If it is not giftable, it can never be collected, and we don't know what it is.
                            itemNames[i].OnSetText("Unknown");
                        }
                        else
                        {
                            inactiveItemsCollected[i].material.mainTexture = questItemForDisplay.GetIcon();
                            itemNames[i].OnSetText(questItemForDisplay.GetDisplayName());
                        }
                    }
                    else
                    {
                        // A giftable requested item shows its greyed icon, but its name stays
                        // "Unknown".
                        inactiveItemsCollected[i].material.mainTexture = questItemForDisplay.GetIcon();
                        itemNames[i].OnSetText("Unknown");
                    }
                }              

                // Mystery slots never show request or gift buttons; UpdateButtons also returns
                // early for mysteries.
                requestButtons[i].SetActive(false);
                giftButtons[i].SetActive(false);
            }
            else
            {
                itemNames[i].OnSetText("Unknown Item");
                giftButtons[i].SetActive(false);
                requestButtons[i].SetActive(false);
            }
        }

        coinRewardText.OnSetText(mysteryToDisplay.cashReward.ToString());
        // For mysteries, the clue reward renderer shows the first item reward, or is disabled if
        // there is none; both itemRewards slots are always hidden.
        if (mysteryToDisplay.itemRewards.Count > 0)
        {
            clueRewardItem.renderer.material.mainTexture = mysteryToDisplay.itemRewards[0].GetIcon();
        }
        else
        {
            clueRewardItem.renderer.enabled = false;
        }
        for (int i = 0; i < 2; i++)
            itemRewards[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// The checks run in order, and later ones override earlier ones. As a result, the gift button
    /// stays on only for a giftable item the player owns while holding at least one gift token. The
    /// request button stays on only for a giftable item the player lacks that is not already on the
    /// request list.
    /// </summary>
    public void UpdateButtons()
    {
        if (myQuest is Mystery)
        {
            return;
        }
        
        Case caseDisplayed = myQuest as Case;
        RequestList playerRequestList = RequestList.Instance;
        System.Collections.Generic.List<Item> requestList = playerRequestList.GetRequestList();
        bool playerHasGiftTokens = (GiftManager.Instance.GiftTokenCount > 0);

        // Loops over every required item of the case, not a fixed five.
        for (int i = 0; i < caseDisplayed.itemsRequired.Count; i++)
        {
            requestButtons[i].SetActive(true);
            giftButtons[i].SetActive(playerHasGiftTokens); //false is default but still need to handle for gift tokens
            Item item = caseDisplayed.itemsRequired[i];

            //If the item is not giftable, you don't need neither a gift nor a request to gather it
            if (!item.giftable)
            {
                requestButtons[i].SetActive(false);
                giftButtons[i].SetActive(false);
            }

            if (InventoryManager.Instance.HasItem(item))
            {
                requestButtons[i].SetActive(false);
            }
            else
            {
                giftButtons[i].SetActive(false);
            }

            if (requestList.Contains(item))
            {
                requestButtons[i].SetActive(false);
            }
        }
    }
}
