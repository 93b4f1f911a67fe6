/*
 * One row of the energy shop. OnDisplayItem fills in the item's title, description and icon, then
 * shows Use mode when the player holds the item (held quantity, no price, no banner) or Buy mode
 * otherwise (store quantity, coin or gem price, deal banner). A click buys or uses the item and
 * then calls OnDisplayItem again, so the row reflects the inventory after the action.
 */
using UnityEngine;

public class BuyEnergyDisplay : MonoBehaviour
{
    public TextProcessor titleText;
    public TextProcessor descriptionText;
    public Renderer iconRenderer;
    public TextMesh quantityText;

    public GameObject coinIcon;
    public GameObject gemIcon;
    public TextProcessor costText;

    public GameObject dealBanner;

    public GameObject buyButton;
    public GameObject useButton;

    private Item myItem;

    public AudioClip useEnergySound;
    public AudioClip buyEnergySound;

    /// <summary>
    /// Only fills references left empty; it searches direct children by name, and if several match,
    /// the last one wins.
    /// </summary>
    private void initializeButtonReferences()
    {
        if (buyButton == null)
        {
            foreach (Transform t in transform)
            {
                if (t.name == "btn_buy")
                {
                    buyButton = t.gameObject;
                }
            }
        }

        if (useButton == null)
        {
            foreach (Transform t in transform)
            {
                if (t.name == "btn_use")
                {
                    useButton = t.gameObject;
                }
            }
        }
    }

    public void OnDisplayItem(Item item)
    {
        myItem = item;

        titleText.OnSetText(myItem.name);
        descriptionText.OnSetText(myItem.description);
        iconRenderer.material.mainTexture = myItem.GetIcon();

        initializeButtonReferences();

        if (InventoryManager.Instance.HasItem(myItem))
        {
            useButton.SetActiveRecursively(true);
            buyButton.SetActiveRecursively(false);
            useButton.GetComponent<GUIButton>().enable();

            if (quantityText != null)
            {
                quantityText.text = "x" + InventoryManager.Instance.GetQuantityOfItem(myItem);
            }

            gemIcon.SetActive(false);
            coinIcon.SetActive(false);
            costText.OnSetText(string.Empty);
            dealBanner.SetActive(false);
        }
        else
        {
            useButton.SetActiveRecursively(false);
            buyButton.SetActiveRecursively(true);
            buyButton.GetComponent<GUIButton>().enable();
            if (quantityText != null)
            {
                quantityText.text = "x" + myItem.storeQuantity;
            }
            
            // Coins take priority when both costs are set. The format adds group separators, so
            // 12500 shows as 12,500.
            if (myItem.coinCost != null)
            {
                gemIcon.SetActive(false);
                coinIcon.SetActive(true);
                costText.OnSetText(string.Format("{0:#,0}", myItem.coinCost));
            }
            else if (myItem.gemCost != null)
            {
                gemIcon.SetActive(true);
                coinIcon.SetActive(false);
                costText.OnSetText(string.Format("{0:#,0}", myItem.gemCost));
            }
            
		
		    // Only a Deal status shows the banner; New and None hide it.
		    if (myItem.storeStatus == StoreStatus.Deal)
		    {
			    dealBanner.SetActive(true);
		    }
		    else if (myItem.storeStatus == StoreStatus.New)
		    {
			    dealBanner.SetActive(false);
		    }
		    else if (myItem.storeStatus == StoreStatus.None)
		    {
			    dealBanner.SetActive(false);
		    }
        }

        initializeButtonReferences();
	}

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_buy")
        {
			Debug.Log("trying to buy item: " + myItem.name);
			MenuButtonClickSound.playButtonSound();
            bool performedPurchase = PlayerManager.Instance.OnAttemptItemPurchase(myItem);
            if (performedPurchase)
            {
                SoundManager.Instance.PlayEffect(buyEnergySound);
            }
            else
            {
				// When the purchase doesn't go through, the BuyMenu prefab is opened.
				Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
            }
        }
        else if (b.name == "btn_use")
        {
			MenuButtonClickSound.playButtonSound();

            SoundManager.Instance.PlayEffect(useEnergySound);
			InventoryManager.Instance.UseItem(myItem);
        }

        // Redraws after either button, so a purchase turns the row to Use mode, and using the item
        // turns it back to Buy mode once it is no longer held.
        OnDisplayItem(myItem);
    }
}
