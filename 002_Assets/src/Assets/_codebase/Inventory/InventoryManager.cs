/*
 * Keeps the player's owned item counts in a dictionary keyed by item name. The dictionary is
 * rebuilt when definitions load, from the saved "ITEMS" JSON entry plus any equipped clothing the
 * player does not yet own, and then ally loading is started. Adds and removes go through
 * AddInventoryItem and RemoveItem, which write the whole dictionary back to PlayerStateManager as
 * name-to-count JSON. Queries read counts by name, and an entry whose count is zero is kept but
 * treated as not owned. UseItem applies an item's effect according to its type, sends analytics
 * events and usually consumes one of the item. Instance is only assigned in Awake, so it is null
 * until this component wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTAVIK;
using LitJson;
using Prime31;
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several of these components wake, the last one to wake replaces the
    /// earlier ones.
    /// </summary>
    private static InventoryManager instance;

    /// <summary>
    /// Keyed by Item.name. RemoveItem lowers amounts to zero but never deletes entries, so a key
    /// can stay present with a count of 0.
    /// </summary>
    private Dictionary<string, ItemQuantity> ownedInventoryItems = new Dictionary<string, ItemQuantity>();

    public static InventoryManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    //Function is SendMessaged from Definition Loader
    private void OnDefinitionsLoaded()
    {
        // Replaces the dictionary outright, so calling this again rebuilds it from the save
        // instead of adding to the current counts.
        ownedInventoryItems = new Dictionary<string, ItemQuantity>();

        //load inventory items
        Dictionary<string, int> inventoryItemsSaved = JsonMapper.ToObject<Dictionary<string, int>>(PlayerStateManager.Instance.GetEntry("ITEMS","{}"));
        // The saved entry maps item names to counts, and the "{}" default gives an empty map when
        // nothing has been stored yet.
        foreach (KeyValuePair<string, int> nextInventoryPair in inventoryItemsSaved)
        {
            // A name that no longer resolves is logged and skipped. The next save rebuilds "ITEMS"
            // from this dictionary alone, so that name is dropped from storage at that point.
            Item nextInventoryItem = DefinitionLoader.Instance.GetItem(nextInventoryPair.Key, true);

            if (nextInventoryItem == null)
            {
                Debug.LogError("Found null item: " + nextInventoryPair.Key + ". Skipping.");
                continue;
            }

            int quantity = nextInventoryPair.Value;


			// Keys by the resolved definition's name, so two saved keys that resolve to items with
			// the same name have their counts summed.
			if(ownedInventoryItems.ContainsKey(nextInventoryItem.name)){
				ownedInventoryItems[nextInventoryItem.name].amount += quantity;
			}else{
	            ownedInventoryItems.Add(nextInventoryItem.name, new ItemQuantity(nextInventoryItem, quantity));
			}
        }

        // Each equipped clothing item not already owned gets one copy, but only in memory. It
        // reaches "ITEMS" the next time an add or remove saves.
        foreach (ClothingItem clothingItem in CharacterManager.Instance.PlayerConfiguration.clothes.Values)
        {
            // Only the items loaded from the save are visible at this point. A clothing item saved
            // with count 0 fails HasItem, so its count becomes 1 here.
            if (!HasItem(clothingItem))
            {
                Item nextInventoryItem = clothingItem;
                int quantity = 1;


				if(ownedInventoryItems.ContainsKey(nextInventoryItem.name)){
					ownedInventoryItems[nextInventoryItem.name].amount += quantity;
				}else{
					ownedInventoryItems.Add(nextInventoryItem.name, new ItemQuantity(nextInventoryItem, quantity));
				}
            }
        }

        // Allies are loaded only once the inventory has been rebuilt.
        AllyManager.Instance.LoadAllies();
    }

    public bool HasItem(string itemName)
    {
        // Both checks read the same dictionary, so this is true exactly when the resolved item's
        // count is above zero.
        return HasQuestItem(itemName) || HasInventoryItem(itemName);
    }

    public bool HasItem(Item i)
    {
        return HasQuestItem(i) || HasInventoryItem(i);
    }

    public bool HasQuestItem(string itemName)
    {
        // Resolves the name through DefinitionLoader before the lookup, so the result is keyed by
        // the definition's name rather than the string passed in.
        return HasQuestItem(DefinitionLoader.Instance.GetItem(itemName, true));
    }

    public bool HasQuestItem(Item i){
    	// A used-up item keeps its entry with amount 0 and reports false.
    	if(ownedInventoryItems.ContainsKey(i.name))
			return ownedInventoryItems[i.name].amount > 0;
    	return false;
    }

    public bool HasInventoryItem(string itemName)
    {
        return HasInventoryItem(DefinitionLoader.Instance.GetItem(itemName, true));
    }

    public bool HasInventoryItem(Item i){
    	if(ownedInventoryItems.ContainsKey(i.name))
			return ownedInventoryItems[i.name].amount > 0;
    	return false;
    }

    /// <summary>
    /// Every save-after-add passes through here. It grants the gift send permission before the
    /// count changes.
    /// </summary>
    private void AddInventoryItem(Item i, int quantity=1){
        // Add Send Permission for item if necessary
        GiftManager.Instance.AddSendPermissionForItem(i.name);

	    if(ownedInventoryItems.ContainsKey(i.name)){
	        ownedInventoryItems[i.name].amount+=quantity;
	    }else{
	        ownedInventoryItems.Add(i.name, new ItemQuantity(i, quantity));
	    }

        //first compile the items into a json string
        Dictionary<string, int> itemList = new Dictionary<string, int>();
        // Serializes every entry, including zero counts. For example, 2 of A and 0 of B is saved
        // as {"A":2,"B":0}.
        foreach (ItemQuantity iq in ownedInventoryItems.Values)
        {
            itemList[iq.item.name] = iq.amount;
        }

        //build the JSON object
        string inventoryString = JsonMapper.ToJson(itemList);

        //save to user defaults
        PlayerStateManager.Instance.AddEntry("ITEMS", inventoryString,false);
    }

    public void AddItem(string itemName, int quantity = 1)
    {
        // Through this overload, purchased is always reported as false.
        AddItem(DefinitionLoader.Instance.GetItem(itemName, true), quantity);
    }

    public void AddItem(Item item, int quantity=1, bool purchased=false)
    {
        // Stores and saves first. The purchased flag only goes into the analytics payloads below.
        DoAddItem(item, quantity);

        // Adds the whole quantity to achievement block 1, so adding 3 increments it by 3.
        if (item.name == "Tomato Juice")
            AchievementSystem.Instance.IncrementAchievementBlock(1, quantity);

        Debug.Log(item.name + " Was added");
        Dictionary<string, string> flurryArgs = FlurryDictionaryCreator.createFlurryDictionary();
        flurryArgs.Add("Item.Name", item.name);
        flurryArgs.Add("purchased", purchased.ToString());
        flurryArgs.Add("quantity", quantity.ToString());

        // Sends the Item object along with quantity and purchased. The Flurry event carries the
        // same values as strings.
        UnityVeltavikPlugin.SendGeneralEvent("item_added", new object[] { item }, new Dictionary<string, object> { { "quantity", quantity }, { "purchased", purchased } });
        FlurryAndroid.logEvent("item_added", flurryArgs, false);
    }

	private void DoAddItem(Item item, int quantity = 1)
	{
		// AddItem and CheatAddItem both save through this method, but CheatAddItem skips the
		// achievement and analytics steps in AddItem.
		AddInventoryItem(item, quantity);
	}
    
	public void CheatAddItem(Item item, int quantity=1)
	{
		DoAddItem(item, quantity);
	}

    public void AddApprehensionItem(string name)
    {
        // For each active apprehension quest, looks up an item named name followed by the
        // assignment id. For example, "Suspect" with id 7 gives "Suspect7". Lookups that return
        // null are skipped.
        List<Assignment> apprehQuests = QuestManager.Instance.GetActiveApprenehsionQuests();

        foreach (Assignment assign in apprehQuests)
        {
            Item apprehItem = DefinitionLoader.Instance.GetItem(name + assign.id, false);
            if (apprehItem != null)
            {
                    AddItem(apprehItem);
            }
        }
    }

    public void AddRandomInventoryItem()
    {
        Item nextInventoryItem = DefinitionLoader.Instance.GetRandomItem();
        // Gives 1 to 3, because the upper bound of the integer Random.Range is exclusive. The
        // count changes only in memory, with no save and no analytics.
        int quantity = UnityEngine.Random.Range(1, 4);

		if(ownedInventoryItems.ContainsKey(nextInventoryItem.name)){
			ownedInventoryItems[nextInventoryItem.name].amount+=quantity;
		}else{
	        ownedInventoryItems.Add(nextInventoryItem.name, new ItemQuantity(nextInventoryItem, quantity));
		}
    }

    public int RemoveItem(string itemName, int quantity = 1)
    {
        // The name is resolved through DefinitionLoader first, as in AddItem.
        return RemoveItem(DefinitionLoader.Instance.GetItem(itemName, true), quantity);
    }

    public int RemoveItem(Item i, int quantity = 1){
        if(ownedInventoryItems.ContainsKey(i.name)){
            // Clamps at zero: removing 5 from 3 leaves 0. The full inventory is saved only when
            // the item was present, and the remaining count is returned.
            ownedInventoryItems[i.name].amount = Mathf.Max(ownedInventoryItems[i.name].amount - quantity, 0);
			Dictionary<string, int> itemList = new Dictionary<string, int>();
			foreach (ItemQuantity iq in ownedInventoryItems.Values)
			{
				itemList[iq.item.name] = iq.amount;
			}
			string inventoryString = JsonMapper.ToJson(itemList);

			//save to user defaults
			PlayerStateManager.Instance.AddEntry("ITEMS", inventoryString,false);
			return ownedInventoryItems[i.name].amount;
        }
        // An absent item logs a warning, saves nothing and reports 0.
        Debug.LogWarning("trying to remove item: "+i.name+" from the inventory, but you don't have it!");
        return 0;
    }

    public override string ToString()
    {
        string ret = "INVENTORY - Items";

        foreach(KeyValuePair<string, ItemQuantity> iq in ownedInventoryItems){
            // Each entry is appended as "Name: key: amount", including zero counts.
            ret+="\nName: "+iq.Key+": "+iq.Value.amount;
        }

        return ret;
    }

    public bool HasItemOfType(ItemType t)
    {
        foreach (ItemQuantity i in ownedInventoryItems.Values)
        {
            // Zero-count entries are ignored, so a used-up item does not satisfy the type check.
            if (i.item.type == t && i.amount > 0)
            {
                return true;
            }
        }
        return false;
    }

    public int GetQuantityOfInventoryItem(Item item)
    {
        if (ownedInventoryItems.ContainsKey(item.name))
        {
            return ownedInventoryItems[item.name].amount;
        }
        return 0;
    }

    public int GetQuantityOfInventoryItem(string itemName)
    {
        // Uses the raw string as the key with no definition lookup, so it must match Item.name
        // exactly.
        if (ownedInventoryItems.ContainsKey(itemName))
        {
            return ownedInventoryItems[itemName].amount;
        }
        return 0;
    }

    public List<ItemQuantity> GetItemsOfType(ItemType type)
    {
        // Returns every entry of the type, zero counts included, unlike HasItemOfType.
        List<ItemQuantity> ret = new List<ItemQuantity>();
        foreach (ItemQuantity iq in ownedInventoryItems.Values)
        {
            if (iq.item.type == type)
                ret.Add(iq);
        }
        return ret;
    }

    public List<ItemQuantity> GetInventoryItemsOfType(ItemType type)
    {
        // Uses the same filter as GetItemsOfType, so it also includes zero-count entries.
        List<ItemQuantity> ret = new List<ItemQuantity>();
        foreach (ItemQuantity iq in ownedInventoryItems.Values)
        {
            if (iq.item.type == type)
                ret.Add(iq);
        }
        return ret;
    }

    public int GetQuantityOfItem(Item item)
    {
        return GetQuantityOfItem(item.name);
    }

    public int GetQuantityOfItem(string itemName)
    {
        // Reads only the dictionary entry for the given name and is 0 when that name is absent.
        int quantity = 0;

        if (ownedInventoryItems.ContainsKey(itemName))
        {
            quantity += ownedInventoryItems[itemName].amount;
        }


        return quantity;
    }

    public int UseItem(Item myItem)
    {
        // Returns the remaining count after one is removed, with two exceptions in the Misc
        // branch. Returning 0 there means the item could not be used here, and returning 1 means
        // its ":Use" companion was granted or already held. In both cases nothing is consumed.
        Debug.Log("trying to use item: " + myItem.name + " of type: " + myItem.type);
        //since we can use charms here, we need to process for that
        if (myItem.type == ItemType.Charm)
        {
            // Reads powerString as "Kind:amount:duration". For example, "XP:50:3600" adds an
            // Experience bonus of 50 for 3600. Missing parts stay 0, non-numeric parts throw in
            // int.Parse, and an unknown kind does nothing while the item is still consumed.
            string[] params1 = myItem.powerString.Split(new char[] { ':' });
            int amount = 0;
            int duration = 0;
            if (params1.Length > 1)
                amount = int.Parse(params1[1]);
            if (params1.Length > 2)
                duration = int.Parse(params1[2]);


            switch (params1[0])
            {
                case "XP":
                    PlayerManager.Instance.AddNewBonus(BonusType.Experience, amount, duration);
                    break;
                case "Coins":
                    PlayerManager.Instance.AddNewBonus(BonusType.Coins, amount, duration);
                    break;
                case "Item":
                    PlayerManager.Instance.AddNewBonus(BonusType.ItemFind, amount, duration);
                    break;
                case "Explore":
                    PlayerManager.Instance.AddNewBonus(BonusType.ExploreDiscount, amount, duration);
                    break;
                case "Restore":
                    PlayerManager.Instance.AddNewBonus(BonusType.EnergyRegeneration, amount, duration);
                    break;
                case "Gems":
                    PlayerManager.Instance.AddNewBonus(BonusType.Gems, amount, duration);
                    break;
                // Ignores amount and duration and rehires every ally.
                case "Refresh":
                    foreach (Ally a in AllyManager.Instance.GetAllies())
                    {
                        AllyManager.Instance.OnRehireAlly(a);
                    }
                    break;
            }

        }//if (myItem.type == ItemType.Charm)
        else if (myItem.type == ItemType.Energy)
        {
            string[] params1 = myItem.powerString.Split(new char[] { ':' });
            // With three or more parts, the third part (a leading '+' is trimmed) raises MaxEnergy
            // and refills CurrentEnergy, so "x:y:+10" adds 10 to the maximum. Otherwise only an
            // "Energy:n" string adds n to current energy.
            if (params1.Length >= 3)
            {
                string str = params1[2];
                PlayerManager.Instance.MaxEnergy += int.Parse(str.TrimStart(new char[1] { '+' }));
                PlayerManager.Instance.CurrentEnergy = PlayerManager.Instance.MaxEnergy;
            }
            else if (params1[0] == "Energy")
            {
                PlayerManager.Instance.CurrentEnergy += int.Parse(params1[1]);
            }

            // Runs for every energy item, whichever branch above applied.
            AchievementSystem.Instance.IncrementAchievementBlock(14, 1);
        }
		else if(myItem.type == ItemType.Misc)
		{
			//check if there are any quests that need this item and can use it in this room
			//if so, GetItem:Use and use that one instead
		    TutorialManager.Instance.OnClearTutorial();
			//check if the item is already a :Use version
			if(GetQuantityOfInventoryItem(myItem.name+":Use")>0){
				// If the companion ":Use" item is already held, this returns at once and keeps the
				// original.
				return 1;
			}

			// Quest objectives list this ":Use" companion in itemsRequired, not the plain item.
			Item qi = DefinitionLoader.Instance.GetItem(myItem.name+":Use",true);
			
			List<Area> areas = new List<Area>();
            //get all of the areas that require this qi
            foreach (Assignment myAssign in QuestManager.Instance.getActiveAssignments())
            {
                // Gathers areas from the primary objective and the optional secondary objective of
                // every active assignment that needs the companion.
                if (myAssign.primaryObjective.itemsRequired.Contains(qi))
                {
                    areas.AddRange(myAssign.primaryObjective.objAreas);
                }
                if (myAssign.secondaryObjective != null && myAssign.secondaryObjective.itemsRequired.Contains(qi))
                {
                    areas.AddRange(myAssign.secondaryObjective.objAreas);
                }
            }
            bool canBeUsedHere = false;
            // For example, a scene named "Harbor" matches only an area whose full name is
            // "Harbor-Main Room".
            string curAreaName = Application.loadedLevelName + "-Main Room";
            foreach (Area curArea in areas)
            {
                if (curArea.GetFullName() == curAreaName)
                {
                    canBeUsedHere = true;
                    break;
                }
            }
            if (!canBeUsedHere)
            {
				// Shows the restriction menu and returns 0 without consuming the item.
				Instantiate(Resources.Load("Menus/MiscItemRestriction"));
				return 0;
            }
			if(myItem.name == "Sealed Letter"){
				// Returns 1 straight away while the coroutine plays the cutscene, and the
				// companion arrives only after the cutscene ends. The letter itself is not
				// removed.
				StartCoroutine(SealedLetter());
				return 1;
			}
			if(myItem.name == "Binding Dust"){
				// Each named item below grants its companion and returns 1 without removing
				// itself. Misc names not listed fall through to the analytics and RemoveItem
				// below.
				AddItem("Binding Dust:Use",1);
				return 1;
			}
			if(myItem.name == "Antidote"){
				AddItem("Antidote:Use",1);
				return 1;
			}
			if(myItem.name == "Key to Lion's Cage"){
				AddItem("Key to Lion's Cage:Use",1);
				return 1;
			}

			if(myItem.name == "Slab of Meat"){
				AddItem("Slab of Meat:Use",1);
				return 1;
			}
			
			if(myItem.name == "Clan of the Dead Ouija Board"){
				AddItem("Clan of the Dead Ouija Board:Use",1);
				return 1;
			}
			if(myItem.name == "Medicine"){
				AddItem("Medicine:Use",1);
				return 1;
			}
			if(myItem.name == "Devenny's Clue"){
				AddItem("Devenny's Clue:Use",1);
				return 1;
			}
			if(myItem.name == "The Bug"){
				AddItem("The Bug:Use",1);
				return 1;
			}
			if(myItem.name == "Spineless Kobalo Confession"){
				AddItem("Spineless Kobalo Confession:Use",1);
				return 1;
			}
			if(myItem.name == "Copy of Police File #DK1981"){
				AddItem("Copy of Police File #DK1981:Use",1);
				return 1;
			}
			if(myItem.name == "Protection Spell"){
				AddItem("Protection Spell:Use",1);
				return 1;
			}
			if(myItem.name == "Trick's Vial of Blood"){
				AddItem("Trick's Vial of Blood:Use",1);
				return 1;
			}
			if(myItem.name == "Blood of Agurzil"){
				AddItem("Blood of Agurzil:Use",1);
				return 1;
			}
			if(myItem.name == "Loki's Bracelet"){
				AddItem("Loki's Bracelet:Use",1);
				return 1;
			}
			if(myItem.name == "Theia's Eyes"){
				AddItem("Theia's Eyes:Use",1);
				return 1;
			}
			if(myItem.name == "Trick's Mysterious Item"){
				AddItem("Trick's Mysterious Item:Use",1);
				return 1;
			}
				
		}
		else if (myItem.type == ItemType.Treasure)
		{
			// Draws the contained items in random order, then awards the first numberOfItems of
			// them.
			Treasure t = DefinitionLoader.Instance.GetTreasure(myItem.name, true);
			List<Item> opts = new List<Item>();
			int i = 1;
			int numRewards = t.containedItems.Count; 
			Debug.Log(numRewards+" "+t.numberOfItems);
			List<Item> temp = new List<Item>();
			temp.AddRange(t.containedItems);
			if (numRewards > 0)
			{
				// The bound equals the list size, so every contained item is drawn exactly once.
				// With 5 contained and numberOfItems 2, all 5 are shuffled and 2 distinct ones are
				// awarded.
				while (temp.Count > 0 && i-1 < numRewards)
				{
					Item r = temp[UnityEngine.Random.Range(0, temp.Count)];
					opts.Add(r);
					temp.Remove(r);
					i++;
				}
			}
			else
			{
				Debug.Log("Treasure contained items is less than number of random items to choose or is 0");
			}
			for (int j = 0; j < opts.Count && j < t.numberOfItems; j++)
			{
				Item s = opts[j];
				// Goes through the full AddItem, so each reward is saved and logged on its own.
				instance.AddItem(s);
				RewardExplosionManager.Instance.AddExplosionItem(s.GetIcon());
			}
			// Notifies parent objects to refresh the player display and does not need a receiver.
			base.SendMessageUpwards("OnUpdatePlayerInfo",SendMessageOptions.DontRequireReceiver);
		}
		Dictionary<string, string> flurryArgs = FlurryDictionaryCreator.createFlurryDictionary();
		flurryArgs.Add("Item.name", myItem.name);

        // The analytics payload depends on context: combat elapsed time, find-and-seek remaining
        // time, or nothing. The Flurry event carries only the item name in every case.
        if(CombatManager.Instance != null && CombatManager.Instance.CurrentlyInFight()) {
            Debug.Log(myItem.name + " was used with " + CombatManager.Instance.getElapsedTime() + " elapsed");
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {myItem}, new Dictionary<string, object> { { "elapsedTime", CombatManager.Instance.getElapsedTime().ToString() }});
            FlurryAndroid.logEvent("item_used", flurryArgs, false);
        } else if(FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.CurrentlyInFindAndSeek()) {
            Debug.Log(myItem.name + " was used with " + (((GameHUD)HUDBase.Instance).getRemainingTime()) + " left");
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {myItem}, new Dictionary<string, object> { { "remainingTime", ((GameHUD)HUDBase.Instance).getRemainingTime() }});
            FlurryAndroid.logEvent("item_used", flurryArgs, false);
        } else {
            Debug.Log(myItem.name + " was used");
            UnityVeltavikPlugin.SendGeneralEvent("item_used", new object[] {myItem}, null);
            FlurryAndroid.logEvent("item_used", flurryArgs, false);
        }
		// Consumes one of the item and returns what remains.
		return RemoveItem(myItem, 1);
	}

	private IEnumerator SealedLetter(){
        // Waits for the whole cutscene before granting "Sealed Letter:Use".
        yield return StartCoroutine(CutSceneFromItem("Sealed_Letter_Cutscene"));
        AddItem("Sealed Letter:Use", 1);
    }
    
    private IEnumerator CutSceneFromItem(string sceneName)
    {
        // After the scene has loaded, polls every half second until no CutSceneBase is left.
        yield return StartCoroutine(SceneManager.Instance.CoroutineLoadCutScene(sceneName));
        do
        {
            yield return new WaitForSeconds(.5f);
        }while(FindObjectOfType(typeof(CutSceneBase)));
    }
}
