/*
 * Fills a location's explore popup and launches the search. SetCurrentLocation must be called
 * first: it stores the location, mounts the unlocked-location prefab and computes rewards, item
 * lists and cost. The selected item, boost count and energy cost are shared state. Choosing an
 * item resets boosts, and each change recomputes the cost and then the find chance. Exploring
 * checks the total cost against current energy and passes the item and chance to SearchManager.
 * zoomToLocation then spends the energy, starts the camera zoom and destroys the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocationInfoFiller : MonoBehaviour 
{
	public TextProcessor title;
    public Renderer locationImage;
    public Renderer challengeLevelIcon;
	public TextProcessor energyCostValue;
	public TextProcessor xpValue;
	public TextProcessor coinValue;

    public GameObject myAddedPrefab;
    public Transform addedPrefabMountPoint;
    public GameObject unlockedPrefab;

    public GameObject apprehensionPopin;

    public Renderer itemIcon;
    public TextProcessor itemName;
    public TextProcessor findChance;
    public TextProcessor extraEnergyCost;
    public TextProcessor extraEnergyBonus;

    private Location currLoc;
    private List<Item> locationItems;
    private List<Item> locationQuestItems;
    private List<Item> lockedItemsLevel;
    private List<Item> lockedItemsActivity;
    private Item myItem;
    /// <summary>
    /// Find chance in percent, capped at 100, handed to SearchManager on explore.
    /// </summary>
    private float myFindChance;
    private int numBoost;
    /// <summary>
    /// Total energy for one explore, including the enemy and boost parts, set by
    /// CalculateEnergyCost.
    /// </summary>
    private int myCost;

	public void SetCurrentLocation(Location loc, Texture2D locImage = null)
    {
        currLoc = loc;
        AddLocationPrefab();
        PopulateBaseInfo(locImage);

        // With no enemies in the area the apprehension inset is removed, and CalculateEnergyCost
        // adds no enemy cost.
        if (ApprehensionManager.Instance.enemiesInArea.Count == 0)
        {  
            Destroy(apprehensionPopin);
        }
    }

    public void AddLocationPrefab()
    {
        myAddedPrefab = Instantiate(unlockedPrefab) as GameObject;
        myAddedPrefab.transform.parent = addedPrefabMountPoint;
        myAddedPrefab.transform.localPosition = Vector3.zero;
        myAddedPrefab.transform.localEulerAngles = Vector3.zero;

        LocationUnlocked unlocked = myAddedPrefab.GetComponent<LocationUnlocked>();
        if(unlocked != null)
        {
            // LocationUnlocked's setup also starts its tutorial coroutine.
            unlocked.SetupComponent(currLoc);
        }
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_X" || b.name == "btn_close" || b.name == "btn_apprehend")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(this.gameObject);
        }
        else if (b.name == "btn_explore")
        {
            MenuButtonClickSound.playButtonSound();
            if (PlayerManager.Instance.CurrentEnergy >= myCost)
            {
                if (currLoc.GetFullName() == "Dal Riata-Lounge")
                {
                    // For this one location, the tutorial jumps to NinthFlashlightBlocker if it
                    // has not yet reached step 34.
                    if ((int)TutorialManager.Instance.CurrentTutorialStep < 34)
                    {
                        TutorialManager.Instance.CurrentTutorialStep = TutorialStep.NinthFlashlightBlocker;
                    }
                }
                MapHUD mhud = HUDBase.Instance as MapHUD;
                mhud.LockHUD();
                SearchManager.Instance.searchItem = myItem;
                SearchManager.Instance.findChance = myFindChance;
                zoomToLocation();
            } 

            else
            {
                Instantiate(Resources.Load("Menus/BuyEnergyMenu")  as GameObject);
            }
        }

        else if (b.name == "btn_changeItem")
        {
            GameObject gob = Instantiate(Resources.Load("Menus/mapSub_searchItems")) as GameObject;
            ItemSelectMenu ism = gob.GetComponent<ItemSelectMenu>();
            // Picking an item in that menu calls SetCurrentItem, which clears any boosts.
            ism.Setup(locationItems, lockedItemsActivity, lockedItemsLevel, new System.Action<Item>(SetCurrentItem));
        }

        else if (b.name == "btn_addChance")
        {
            // A boost is refused once the chance reaches 100, or when one more undiscounted
            // exploreCost would exceed MaxEnergy, e.g. cost 40, exploreCost 10 and max 45 blocks
            // it.
            if (myItem != null && myFindChance < 100f && ((myCost + SearchManager.Instance.exploreCost) <= PlayerManager.Instance.MaxEnergy))
            {
                numBoost ++;
                CalculateEnergyCost();
                CalculateFindChance();
            }
        }
    }

    /// <summary>
    /// Attempts to find the currently active location and zoom to it after despawning any tutorial arrows.
    /// </summary>
    private void zoomToLocation()
    {
        //despawn any tutorial arrows
        List<Object> activeArrows = new List<Object> (FindObjectsOfType (typeof(TutorialArrow)));
        foreach (Object o in activeArrows)
        {
            (o as TutorialArrow).DestroySelf ();
        }
        
        Transform zoomTarget = null;
        AreaLocation[] locs = FindObjectsOfType(typeof(AreaLocation)) as AreaLocation[];
        // Every AreaLocation is deactivated, and the one whose object name matches the location's
        // name supplies the zoom point.
        foreach(AreaLocation loc in locs)
        {
            loc.gameObject.SetActiveRecursively(false);
            if(loc.name == currLoc.name)
            {
                zoomTarget = loc.transform.Find("marker/zoomPoint");
            }
        }

        // Energy is deducted only when a zoom target exists; without one, no zoom starts, the
        // locations stay deactivated and the popup still closes.
        if(zoomTarget != null)
        {
            string sendString = string.Empty;

            PlayerManager.Instance.CurrentEnergy -= myCost;
            // Early in the tutorial, while assignment 1 is not done, the target string gets a
            // suffix, e.g. area A and name B give "A-B#Tutorial".
            if((int)TutorialManager.Instance.CurrentTutorialStep < 15 && DefinitionLoader.Instance.GetAssignment(1).status != QuestStatus.Done)
            {
                sendString = currLoc.area + "-" + currLoc.name + "#Tutorial";
            }

            else
            {
                sendString = currLoc.area + "-" + currLoc.name;
            }

            GameObject cam = Instantiate(Resources.Load("Zoomer") as GameObject) as GameObject;
            Zoomer zoomer = cam.GetComponent<Zoomer>();
            zoomer.SetZoomTarget(Camera.main, zoomTarget.position, sendString, 2.0f);

        }
        
        Destroy(gameObject);
    }

    private void PopulateBaseInfo(Texture2D locImage)
    {
        int coinBonus = 0;
        int xpBonus = 0;
        float xpMult = 1f, coinMult = 1f;
        // Percentage bonuses from active allies are summed by type, e.g. 20 and 5 XP give 25, so
        // xpMult is 1.25 and a base of 40 XP shows 50 in green.
        foreach (Ally ally in AllyManager.Instance.GetAllies())
        {
            if (ally.bonus == BonusType.Experience && ally.IsActive)
            {
                xpBonus += ally.bonusAmount;

            }
            else if (ally.bonus == BonusType.Coins && ally.IsActive)
            {
                coinBonus += ally.bonusAmount;
            }
        }
        if (xpBonus > 0)
        {
            xpValue.MyTextRenderer.material.color = Color.green;
            xpMult = ((float)(xpBonus + 100) / 100);
        }
        if (coinBonus > 0)
        {
            coinValue.MyTextRenderer.material.color = Color.green;
            coinMult =((float)(coinBonus + 100) / 100);
        }
        CalculateEnergyCost();
        xpValue.OnSetText("" + Mathf.RoundToInt(currLoc.GetCurrentXPValue() * xpMult));
        coinValue.OnSetText("" + Mathf.RoundToInt(currLoc.GetCurrentCoinValue() * coinMult));
        title.OnSetText(currLoc.title);
        locationImage.material.mainTexture = (locImage==null)? currLoc.GetImage() : locImage;
        // SearchManager gets only the override image, which is null when none was passed.
        SearchManager.Instance.locationImage = locImage;
        challengeLevelIcon.material.mainTexture = currLoc.GetRankIcon();

        // Before tutorial step 15 only quest items are offered.
        if ((int)TutorialManager.Instance.CurrentTutorialStep < 15)
        {
            locationItems = new List<Item>();
            lockedItemsLevel = new List<Item>();
            lockedItemsActivity = new List<Item>();
        } else {
			locationItems = currLoc.GetUnlockedAvailableItems ();
			lockedItemsLevel = currLoc.GetLockedItemsLevel ();
			lockedItemsActivity = currLoc.GetLockedItemsActivity ();
		}

        // First add in quest items, then add all the items that are in the other lists but dont add them twice, ever!
        locationQuestItems = QuestManager.Instance.GetQuestItemsAddedToLocation(currLoc);
        // Quest items are stripped from every list and the locked lists lose anything already
        // unlocked, so no quest item is duplicated and no unlocked item also shows as locked.
        locationItems.RemoveAll(x => locationQuestItems.Contains(x));
        lockedItemsLevel.RemoveAll(x => locationQuestItems.Contains(x));
        lockedItemsActivity.RemoveAll(x => locationQuestItems.Contains(x));

        lockedItemsLevel.RemoveAll(x => locationItems.Contains(x));
        lockedItemsActivity.RemoveAll(x => locationItems.Contains(x));

        foreach (Item item in locationQuestItems)
        {
            // Inserting each at index 0 puts quest items first in reverse order, e.g. [A, B] ahead
            // of [X] gives [B, A, X], so the last quest item is selected by default.
            locationItems.Insert(0, item);
        }

        if (locationItems.Count > 0)
        {
            SetCurrentItem(locationItems[0]);
        }

        else
        {
            SetCurrentItem(null);
        }

        extraEnergyCost.OnSetText(SearchManager.Instance.exploreCost.ToString());
        extraEnergyBonus.OnSetText("+" + SearchManager.Instance.exploreReward + "%");
    }

    private void CalculateEnergyCost()
    {
        // Get dem bonuses
        float bonus = 0f;
        foreach (GenericBonus gb in PlayerManager.Instance.genericBonuses)
        {
            if (gb.bonusType == BonusType.ExploreDiscount && gb.isActive())
            {
                bonus += gb.bonusAmount;
            }
        }

        bonus = bonus / 100f;  // Convert to Percent

        // A discount divides the cost rather than subtracting from it, e.g. a summed
        // ExploreDiscount of 25 turns a base of 20 into 20 / 1.25 = 16 after truncation.
        myCost = (int)((float)currLoc.energyCosts[currLoc.CurrentLevel] / (1f + bonus));
        string label = "" + myCost;
        // Enemy and boost costs are discounted the same way and appended to the label, e.g. an
        // enemy cost of 10 and one boost of 10 give "16 + 8 + 8" and myCost 32.
        if (ApprehensionManager.Instance.enemiesInArea.Count > 0)
        {
            int rawEnergyCost = (int)((float) ApprehensionManager.Instance.energyCost / (1f + bonus));
            label = myCost + " + " + rawEnergyCost;
            myCost += rawEnergyCost;
        }

        // add extra for the number of boosts
        if (numBoost > 0)
        {
            int add = (int)((float)(numBoost * SearchManager.Instance.exploreCost) / (1f + bonus));
            myCost += add;
            label = label + " + " + add;
        }

        energyCostValue.OnSetText(label);
    }

    private void SetCurrentItem(Item itemToFind)
    {
        // Any item change, including to none, clears boosts before the cost is recalculated.
        numBoost = 0;

        myItem = itemToFind;

        CalculateEnergyCost();

        if (myItem != null)
        {
            CalculateFindChance();
            itemIcon.enabled = true;
            itemIcon.material.mainTexture = itemToFind.GetIcon();
            itemName.OnSetText(itemToFind.GetDisplayName());
        }

        else
        {
            itemIcon.enabled = false;
            itemName.OnSetText("None");
            findChance.OnSetText("None");
        }

    }

    private void CalculateFindChance()
    {
        // A zero chance is only logged; the bonuses still apply.
        if (myItem.chanceToFind == 0f)
        {
            Debug.LogError("There is a 0% chance to find item: " + myItem.name);
        }

        // Needs a selected item. Adds 5 per location level and exploreReward per boost, capped at
        // 100, e.g. 30 + 2*5 + 1*10 = 50.
        myFindChance = Mathf.Min(100f, myItem.chanceToFind + currLoc.CurrentLevel * 5 + numBoost * SearchManager.Instance.exploreReward);

        findChance.OnSetText(Mathf.RoundToInt(myFindChance) + "%");
    }
}
