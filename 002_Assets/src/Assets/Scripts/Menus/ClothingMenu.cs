/*
 * Clothing store screen built on TabbedScrollerMenu. Each tab, named "tab_<ClothingType>", fills
 * the current scroller with store entries of that type for the player's body type. A preview model
 * shows the player's configuration, plus any item currently being tried on. Start opens on the
 * Hats tab, positions the character preview, shows coin and gem balances and may show a tutorial.
 * Closing saves the configuration and hands loading to Bootloader.
 */
using UnityEngine;

public class ClothingMenu : TabbedScrollerMenu
{	
	public CharacterModel modelToUpdate;
    public LerpPinner characterPositioner;
    public BoxCollider mainCollider;
    public ScreenPinner myPinner;
    public ScreenPinner characterPinner;

    public TextProcessor coinsValue;
    public TextProcessor gemsValue;

	// Use this for initialization
	void Start()
	{
        // Assigned before base.Start() runs, so it is already in place when the base class starts.
        currentTabName = "tab_Hats";
        base.Start();

        float leftPos = myPinner.transform.FindChild("MidL").position.x;
        float rightPos = myPinner.transform.FindChild("MidR").position.x;
        // The preview is shifted by half the width left free beside the collider, as a fraction of
        // the full width: MidL at -5 and MidR at 5 give width 10; a collider 4 wide leaves 6, half
        // is 3, so the factor is 0.3.
        float wholeWidth = Mathf.Abs(leftPos - rightPos);
        float roomLeft = wholeWidth - mainCollider.size.x;
        float moveAmount = roomLeft / 2;
        characterPositioner.OnSetFactor(moveAmount / wholeWidth);

        characterPinner.updateRightNow = true;
        Debug.Log(string.Format("l:{0} r:{1} w:{2} room:{3} dist:{4}", leftPos, rightPos, wholeWidth, roomLeft, moveAmount));

        // "{0:#,0}" adds group separators, so 12345 shows as "12,345" in cultures that use commas.
        coinsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Coins));
        gemsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Gems));

        //check for tutorial!
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.ClothingShopBlocker)
        {
            StartCoroutine(WaitForPopupsToClose());
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, "You can browse through different types of clothing on each tab. Purchase cool new outfits or change back into old favourites.", false, "Kenzi", OneOffTutorials.NoOneOffTutorial);
        }
    }

    private System.Collections.IEnumerator WaitForPopupsToClose()
    {
        while (PopupManager.Instance.HasPopups())
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return null;
    }

    /// <summary>
    /// Each tab button has "active" and "inactive" children; only the current tab shows its active
    /// one.
    /// </summary>
    protected override void updateTabButtonActives()
    {
        foreach (GUIButton b in tabButtons)
        {
            if (b.name == currentTabName)
            {
                b.transform.Find("active").gameObject.SetActiveRecursively(true);
                b.transform.Find("inactive").gameObject.SetActiveRecursively(false);
            }
            else
            {
                b.transform.Find("active").gameObject.SetActiveRecursively(false);
                b.transform.Find("inactive").gameObject.SetActiveRecursively(true);

            }
        }
    }

    protected override void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_X")
        {
            MenuButtonClickSound.playButtonSound();
            CharacterManager.Instance.SavePlayerConfiguration();
            Debug.Log("X clicked");
            Bootloader.Instance.DoTutorialDrivenLoading();
        }
        else if (b.name.StartsWith("tab_") && b.name != currentTabName)
        {
            MenuButtonClickSound.playButtonSound();
            OnSwitchToTab(b.name);
        }
    }

    protected override void OnSwitchToTab(string tabName)
    {
        base.OnSwitchToTab(tabName);
        // "tab_Hats" splits to "Hats" and parses to that ClothingType; Enum.Parse throws if the
        // suffix is not a member name.
        ClothingType type = (ClothingType)System.Enum.Parse(typeof(ClothingType), tabName.Split('_')[1]);

        System.Collections.Generic.List<ClothingItem> items;

        BodyType currentBodyType = CharacterManager.Instance.PlayerConfiguration.GetBodyType();
        items = DefinitionLoader.Instance.GetClothingItemsOfType(type, currentBodyType);

        for (int i = 0; i < items.Count; i++)
        {
            // Only items marked inStore that have at least one price, coins or gems, get an entry.
            if (items[i].inStore && (items[i].coinCost != null || items[i].gemCost != null))
            {
                GameObject instance = Instantiate(itemDisplayPrefab) as GameObject;
                StoreItemDisplay myDisplay = instance.GetComponent<StoreItemDisplay>();
                myDisplay.OnDisplayItem(items[i]);
                currentScroller.OnAddEntry(instance);
            }
        }

        // Switching tabs resets the preview to the saved configuration and clears any item being
        // tried on.
        if (modelToUpdate != null)
        {
            modelToUpdate.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
            CharacterManager.Instance.TryingClothingItem = null;
        }
        currentScroller.OnUpdate(true);
    }

    private void OnRefreshEquipped()
    {
        StoreItemDisplay [] displaysInScroller = currentScroller.scrollObjects.GetComponentsInChildren<StoreItemDisplay>();
        foreach (StoreItemDisplay d in displaysInScroller)
        {
            d.OnRecheckEquipped();   
        }
    }

    /// <summary>
    /// Refreshes the equipped marks on every entry, then redraws the preview.
    /// </summary>
    public void OnEquipChange()
    {
        OnRefreshEquipped();

        if (modelToUpdate != null)
        {
            ClothingItem tryingClothingItem = CharacterManager.Instance.TryingClothingItem;
            if (tryingClothingItem != null)
            {
                // The preview is built from a new configuration parsed from the player's string
                // form, so the tried item is added to that new object, not to PlayerConfiguration.
                CharacterConfiguration config = new CharacterConfiguration(CharacterManager.Instance.PlayerConfiguration.ToString());
                config.AddClothingItem(tryingClothingItem);
                modelToUpdate.SetConfiguration(config);
            }
            else
            {
                modelToUpdate.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
            }
        }
    }

    /// <summary>
    /// Re-reads coin and gem balances, with the same formatting as Start.
    /// </summary>
    public void OnUpdatePlayerInfo()
    {
        coinsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Coins));
        gemsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Gems));
    }
}
