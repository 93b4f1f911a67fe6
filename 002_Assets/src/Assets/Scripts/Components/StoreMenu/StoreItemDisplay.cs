/*
 * Draws one store entry and handles its buy, equip, try-on and details clicks. OnDisplayItem fills
 * the labels and destroys whichever cost icon, status banner and buy controls do not apply.
 * OnRecheckEquipped then sets the equip and try-on indicators from the inventory and the player's
 * clothing. A purchase either unpacks a treasure into a shuffled batch of items shown in bursts of
 * six, or redraws the entry. A failed purchase opens the currency BuyMenu, and a coroutine
 * re-enables the scroller once it closes. Parents learn about changes through OnUpdatePlayerInfo
 * and OnEquipChange messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoreItemDisplay : MonoBehaviour {
    public TextProcessor titleText;
    public TextProcessor descriptionText;
    public Renderer iconRenderer;
    public TextMesh quantityText;
    public GameObject coinIcon;
    public GameObject gemIcon;
    public TextProcessor costText;
    public GameObject dealBanner;
    public GameObject newBanner;
    public GameObject levelRestrictionBanner;
    public TextProcessor levelRestrictionText;
    public GameObject buyButton;
    public GameObject equipButton;
    public GameObject equippedIndicator;
    public GameObject tryingIndicator;
    public Scroller parentScroller;
    public StoreMenu storeMenu;

    /// <summary>
    /// BuyMenu opened on a failed purchase; checkForBuyMenu polls it until Unity reports it
    /// destroyed.
    /// </summary>
    private BuyMenu currentBuyMenu;

    /// <summary>
    /// True only when an equip button was assigned or found; it gates all of the equip and try-on
    /// indicator logic.
    /// </summary>
    private bool equippableItem = false;
    Item myItem;

    /// <summary>
    /// Set in initializeButtonReferences to 768 over the screen height; it scales the reward burst
    /// offsets.
    /// </summary>
    protected float deviceMultiplier;
    
    private void OnStart() {
    }

    /// <summary>
    /// Falls back to direct children named btn_buy and btn_equip when the inspector left them
    /// empty; the loops keep the last match. A screen 1536 pixels high gives deviceMultiplier 0.5.
    /// </summary>
    void initializeButtonReferences() {
        if(buyButton == null) {
            foreach(Transform child in this.transform) {
                if(child.name == "btn_buy")
                    buyButton = child.gameObject;
            }
        }

        if(equipButton == null)
        {
            foreach (Transform child in this.transform)
            {
                if (child.name == "btn_equip")
                    equipButton = child.gameObject;
            }
        }

        if(equipButton != null)
        {
            equippableItem = true;
        }
        deviceMultiplier = 768.0f/Screen.height;
    }
    
    public void OnDisplayItem(Item item) {
        myItem = item;
        titleText.OnSetText(myItem.name);
        if(descriptionText != null) {
            descriptionText.OnSetText(myItem.description);
        }
        if(quantityText != null) {
            quantityText.text = "x" + myItem.storeQuantity;
        }   
        iconRenderer.material.mainTexture = myItem.GetIcon();

        // Either the item is purchasable with coins, or it's purchasable with gems, depending on it's defined values 
        if(myItem.coinCost != null) {
            // A coin cost wins when both are set; with neither set, both icons stay and the cost
            // text is left as it was. The format adds thousands separators, so 12345 shows as
            // 12,345.
            Destroy(gemIcon);
            gemIcon = null;
            costText.OnSetText(string.Format("{0:#,0}", myItem.coinCost));
        } else if(myItem.gemCost != null) {
            Destroy(coinIcon);
            coinIcon = null;
            costText.OnSetText(string.Format("{0:#,0}", myItem.gemCost));
        }

        // Deal keeps only the deal banner, New keeps only the new banner and None removes both;
        // any other status keeps both.
        if(myItem.storeStatus == StoreStatus.Deal) {
            Destroy(newBanner);
        } else if(myItem.storeStatus == StoreStatus.New) {
            Destroy(dealBanner);
        } else if(myItem.storeStatus == StoreStatus.None) {
            Destroy(newBanner);
            Destroy(dealBanner);
        }
        // Buttons are resolved here, before the level and ownership checks below that need
        // buyButton and equippableItem.
        initializeButtonReferences();
        // has the player reached the requisite level for this item?
        if(myItem.levelRestriction > PlayerManager.Instance.CurrentLevel) {
            // Below the item's level, the banner shows the required level and the buy button is
            // disabled, not removed.
            levelRestrictionBanner.SetActiveRecursively(true);
            levelRestrictionText.OnSetText(string.Format("{0:#,0}", myItem.levelRestriction));
            buyButton.GetComponent<GUIButton>().disable();
        } else {
            Destroy(levelRestrictionBanner);
            
            // An equippable item that is already owned loses its cost and buy controls, leaving
            // only the equip state; every other item gets its buy button activated.
            if (equippableItem && InventoryManager.Instance.GetQuantityOfItem(myItem) > 0)
            {
                if (costText != null)
                {
                    Destroy(costText.gameObject);
                }
                if (gemIcon != null)
                {
                    Destroy(gemIcon);
                }
                if (coinIcon != null)
                {
                    Destroy(coinIcon);
                }
                if (buyButton != null)
                {
                    Destroy(buyButton);
                }
            }
            else
            {
                buyButton.SetActiveRecursively(true);
            }
            
        }
        OnRecheckEquipped();
    }

    /// <summary>
    /// Does nothing for entries that are not equippable. An owned item shows the equipped marker
    /// when the player's clothes contain it, and the equip button otherwise. An unowned item shows
    /// only the try-on marker, and only while CharacterManager is trying this item. The cast
    /// requires an equippable entry to hold a ClothingItem.
    /// </summary>
    public void OnRecheckEquipped()
    {
        if (equippableItem)
        {
            if (InventoryManager.Instance.GetQuantityOfItem(myItem) > 0)
            {
                tryingIndicator.SetActiveRecursively(false);
                if (CharacterManager.Instance.PlayerConfiguration.clothes.ContainsValue((ClothingItem)myItem))
                {
                    equipButton.SetActiveRecursively(false);
                    equippedIndicator.SetActiveRecursively(true);
                }
                else
                {
                    equipButton.SetActiveRecursively(true);
                    equippedIndicator.SetActiveRecursively(false);
                }
            }
            else
            {
                if (CharacterManager.Instance.TryingClothingItem == myItem)
                {
                    tryingIndicator.SetActiveRecursively(true);
                }
                else
                {
                    tryingIndicator.SetActiveRecursively(false);
                }
                equipButton.SetActiveRecursively(false);
                equippedIndicator.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Handles clicks by button name; a click on a button that itself carries a StoreItemDisplay
    /// opens the details menu without a use button.
    /// </summary>
    private void OnGUIButtonClicked(GUIButton b) {
        if(b.name == "btn_buy") {
            MenuButtonClickSound.playButtonSound();
            Debug.Log("trying to buy item: " + myItem.name);
            // OnAttemptItemPurchase decides success; the treasure branch below adds the contained
            // items to inventory itself.
            bool buySuccess = PlayerManager.Instance.OnAttemptItemPurchase(myItem);
            if(buySuccess) {
                // receive item
                if(myItem.type == ItemType.Treasure) { // if it's a treasure, they get a bunch of stuff
                    Treasure tr = DefinitionLoader.Instance.GetTreasure(myItem.name, true);    
                    List<Item> randomitems = new List<Item>();
                    int i = 1; //number of items chosen
                    int countItems = tr.containedItems.Count;
                    Debug.Log(countItems + " " + tr.numberOfItems);
                    List<Item> remainingItems = new List<Item>();
                    // Each pass moves one random item from remainingItems into randomitems, so the
                    // loop ends once every contained item is taken and randomitems is a shuffled
                    // copy; an empty treasure only logs.
                    remainingItems.AddRange(tr.containedItems);
                    
                    if(countItems > 0)
                    {
                        while (remainingItems.Count > 0 && i-1 < countItems)
                        {
                            Item toAdd = remainingItems[Random.Range(0, remainingItems.Count)];
                            randomitems.Add(toAdd);
                            remainingItems.Remove(toAdd);
                            i++; 
                        }
                    }
                    else
                    {
                        Debug.Log("Treasure contained items is less than number of random items to choose or is 0");
                    }
                    // One burst for each six granted items, where the count granted is the smaller
                    // of numberOfItems and the shuffled count: 8 and 10 give ceil(8/6) = 2 bursts.
                    int maxExplosions = Mathf.CeilToInt(Mathf.Min(tr.numberOfItems, randomitems.Count)/6.0f); //6 items a row
                    int start = 0; // last item index that doesn't need to be displayed
                    for(int bigDisplayIndex = 0; bigDisplayIndex < maxExplosions; bigDisplayIndex++)
                    {
                        GameObject go = Instantiate(Resources.Load("Prefabs/rewardExplode") as GameObject) as GameObject;
					    RewardExplosion re = go.GetComponent<RewardExplosion>();
					    List<Texture2D> icons = new List<Texture2D>();
                        // Each burst ends at the next multiple of six, clamped to both limits, and
                        // starts after the previous end. With 8 and 10, burst 0 covers items 1 to
                        // 6 and burst 1 covers items 7 and 8, so 8 of the 10 shuffled items go
                        // into inventory.
                        int totalEnd = (bigDisplayIndex + 1) * 6;
                        totalEnd = totalEnd > tr.numberOfItems ? tr.numberOfItems : totalEnd;
                        totalEnd = totalEnd > randomitems.Count ? randomitems.Count : totalEnd;
                        int endTotalPerBigDisplay = totalEnd - start;
                        
                        int s = start + 1; //start index
                        Debug.Log(endTotalPerBigDisplay / 6f + " " + totalEnd + " " + s);
                        
                        for (int c = s; c <= totalEnd; c++)
                        {
                            Debug.Log(c);
                            icons.Add(randomitems[c-1].GetIcon());
                            InventoryManager.Instance.AddItem(randomitems[c-1], 1, false);
                        }
                        start = totalEnd;
                        // Bursts are offset left by 100 times deviceMultiplier times the index,
                        // over the burst count: with a multiplier of 1 and 2 bursts the offsets
                        // are 0 and -50. Each burst object is destroyed after 5 seconds.
                        re.SpawnCenterScreenItems(icons, new Vector2((-100*deviceMultiplier * bigDisplayIndex)/maxExplosions , 0));
					    Destroy(go, 5);
                    }
                    // The treasure item itself is removed in its store quantity, then the whole
                    // store menu is destroyed. Destroy takes effect at the end of the frame, so
                    // the message below still reaches the parents.
                    InventoryManager.Instance.RemoveItem(myItem, myItem.storeQuantity);
                    Destroy(storeMenu.gameObject);
                    SendMessageUpwards("OnUpdatePlayerInfo", SendMessageOptions.DontRequireReceiver);
				} else {
                    // A normal item just redraws this entry so its ownership and equip state
                    // update.
                    OnDisplayItem(myItem);
                    SendMessageUpwards("OnUpdatePlayerInfo", SendMessageOptions.DontRequireReceiver);
                }
            } else {
                // spawn buy more currency menu
                transform.parent.parent.GetComponent<Scroller>().enabled = false;
                // The grandparent Scroller is disabled while the BuyMenu is open and is re-enabled
                // by checkForBuyMenu.
                currentBuyMenu = (Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu")) as GameObject).GetComponent<BuyMenu>();
                StartCoroutine(checkForBuyMenu());
            }
        }
        else if(b.name == "btn_equip")
        {
            MenuButtonClickSound.playButtonSound();
            // Equipping adds the clothing item to the player configuration, and parents are told
            // through OnEquipChange.
            CharacterManager.Instance.PlayerConfiguration.AddClothingItem((ClothingItem)myItem);
            SendMessageUpwards("OnEquipChange", SendMessageOptions.DontRequireReceiver);
        }
        else if (b.name == "btn_tryOn")
        {
            MenuButtonClickSound.playButtonSound();
            // An owned item is equipped directly and any try-on is cleared; an unowned one toggles
            // between being the tried item and none.
            if (InventoryManager.Instance.GetQuantityOfItem(myItem) > 0)
            {
                CharacterManager.Instance.TryingClothingItem = null;
                CharacterManager.Instance.PlayerConfiguration.AddClothingItem((ClothingItem)myItem);
            }
            else
            {
                if (CharacterManager.Instance.TryingClothingItem == myItem)
                {
                    CharacterManager.Instance.TryingClothingItem = null;
                }
                else
                {
                    CharacterManager.Instance.TryingClothingItem = myItem as ClothingItem;
                }
            }
            SendMessageUpwards("OnEquipChange", SendMessageOptions.DontRequireReceiver);
        }
        else if(b.GetComponent<StoreItemDisplay>() != null) {
            GameObject itemDetailsMenu = Instantiate(Resources.Load("Menus/ItemDescriptionMenu")) as GameObject;
            ItemDetailsMenu menu = itemDetailsMenu.GetComponent<ItemDetailsMenu>();
            menu.HideUseButton();
            menu.itemName.OnSetText(myItem.name);
            menu.itemDescription.OnSetText(myItem.longDescription);
            menu.itemIcon.material.mainTexture = myItem.GetIcon();
        }
    }

    /// <summary>
    /// Polls every 0.1 s; a destroyed BuyMenu compares equal to null in Unity, which ends the loop.
    /// The root then broadcasts OnUpdatePlayerInfo so currency labels such as StoreMenu's can
    /// refresh.
    /// </summary>
    private IEnumerator checkForBuyMenu() {
        while(currentBuyMenu != null) {
            yield return new WaitForSeconds(0.1f);
        }
        transform.parent.parent.GetComponent<Scroller>().enabled = true;
         gameObject.transform.root.BroadcastMessage("OnUpdatePlayerInfo", SendMessageOptions.DontRequireReceiver);
    }
}
