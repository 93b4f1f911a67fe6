/*
 * Store popup that turns each tab into a list of StoreItemDisplay entries and keeps the coin and
 * gem labels current.
 */
using System.Collections.Generic;

public class StoreMenu : ButtonMenu {

    public UnityEngine.GameObject noItemsText;
    public TextProcessor coinsValue;
    public TextProcessor gemsValue;

    /// <summary>
    /// base.Start runs before menuTitle is set and the labels are filled; the coin and gem counts
    /// use thousands separators.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        menuTitle = "STORE";
        noItemsText.SetActive(false);
        coinsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Coins));
        gemsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Gems));

        if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.ShopMenuTutorial))
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new UnityEngine.Vector3(0, 0, 0),
                "In the Shop you can purchase all sorts of items to help you over the course of the game. Press the icons at the top of the shop to switch between categories, and tap on their image to see a detailed description.",
                false,
                "Trick",
                OneOffTutorials.ShopMenuTutorial);
        }
    }

    /// <summary>
    /// Specials lists the items on special. Any other tab name must spell an ItemType member
    /// exactly, since Enum.Parse here is case-sensitive and throws on unknown names. Only
    /// non-clothing items marked inStore with a coin or gem cost become entries, and noItemsText
    /// shows when none qualify.
    /// </summary>
    protected override void PopulateScroller(string tabName)
    {
        bool populated = false;
        List<Item> itemsToLoop;
        if (tabName == "Specials")
        {
            titleText.OnSetText("Deals");
            itemsToLoop = DefinitionLoader.Instance.GetItemsOnSpecial();
        }
        else
        {
            ItemType type = (ItemType)(int)System.Enum.Parse(typeof(ItemType), tabName);
            titleText.OnSetText(type.ToString());
            itemsToLoop = DefinitionLoader.Instance.GetItemsOfType(type);
        }

        for (int i = 0; i < itemsToLoop.Count; i++)
        {
            if (itemsToLoop[i].type != ItemType.Clothing && itemsToLoop[i].inStore)
            {
                if (itemsToLoop[i].coinCost != null || itemsToLoop[i].gemCost != null)
                {
                    UnityEngine.GameObject storeItemPrefab = Instantiate(UnityEngine.Resources.Load("Menus/StoreItemDisplay")) as UnityEngine.GameObject;
                    StoreItemDisplay storeDisplay = storeItemPrefab.GetComponent<StoreItemDisplay>();

                    storeDisplay.parentScroller = currentScroller;
                    storeDisplay.storeMenu = this;
                    storeDisplay.OnDisplayItem(itemsToLoop[i]);

                    currentScroller.OnAddEntry(storeItemPrefab);
                    populated = true;
                }
            }
        }
        noItemsText.SetActive(!populated);
    }

    /// <summary>
    /// Target of the OnUpdatePlayerInfo messages that StoreItemDisplay sends; it rereads both
    /// balances.
    /// </summary>
    public void OnUpdatePlayerInfo() {
        coinsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Coins));
        gemsValue.OnSetText(string.Format("{0:#,0}", PlayerManager.Instance.Gems));
	}

    /// <summary>
    /// Hides the empty-list text whenever the tabs are re-enabled.
    /// </summary>
    protected override void EnableTabs()
    {
        base.EnableTabs();
        noItemsText.gameObject.SetActive(false);
    }
}
