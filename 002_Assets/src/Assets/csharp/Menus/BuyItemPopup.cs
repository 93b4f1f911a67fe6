/*
 * Shows a purchase popup for one item, then charges the player and hands the item over. Setup must
 * run first: it pauses the game HUD timer, picks coins or gems as the currency, and fills the
 * labels, stars and icons. OnGUIButtonClicked then either buys the item or, if the player is
 * short, opens the coin-and-gem store. It then polls until that store object is gone and refreshes
 * the balance labels. CloseMenu is the exit that unpauses the timer, so each close path goes
 * through it to keep the pause and unpause paired.
 */
using System.Collections;
using UnityEngine;
using System;

public class BuyItemPopup : MonoBehaviour
{
	private Item item;
	private int numItems;
	private int itemPrice;
	private bool canBuyWithCoins;
	private GameObject buyCoinsAndGemsMenu = null;
	
	public TextProcessor itemAmt;
	public TextProcessor price;
	public TextProcessor myCoins;
	public TextProcessor myGems;
	public TextProcessor itemName;
	public TextProcessor itemDescription;
	
	public Renderer itemIcon;
	public Renderer powerIcon;
	public Renderer currencyIcon;
	
	public Renderer priceCoinIcon;
	public Renderer priceGemIcon;

    private AudioClip useCoinSound;
    private AudioClip useGemSound;
	
	public GameObject[] activeStars;
	public GameObject[] inactiveStars;
	
	
	private GameObject referrerButton = null;
	public GameObject ReferrerButton {
		get {return referrerButton;} 
		set {referrerButton = value;}
	}
	
	
	public void Setup(string refName, int amount, GameObject referrer=null)
	{
		if(referrer != null) { ReferrerButton = referrer; }
		
        GameHUD hud = HUDBase.Instance as GameHUD;
        if(hud != null)
        {
            // The Game Hud effectively stops when going into the Buy Item menu
            hud.PauseGameTimer();
        }

        // The resolved definition is kept in item; pricing, icons, the buy step and the OnItemBuy
        // messages all read it later.
        item = DefinitionLoader.Instance.GetItem(refName, true);
        numItems = amount;
        itemAmt.OnSetText("x" + numItems);	
		
		// A coin cost wins when both are set. With neither set, the price is 0 and the gem path is
		// used, because canBuyWithCoins is then false.
		itemPrice = (item.coinCost.HasValue) ? item.coinCost.Value : ((item.gemCost.HasValue) ? item.gemCost.Value : 0);
		canBuyWithCoins = item.coinCost.HasValue;
		if(!canBuyWithCoins)
		{
			currencyIcon = priceGemIcon;
			priceCoinIcon.gameObject.SetActive(false);
		}
		else
		{
			currencyIcon = priceCoinIcon;
			priceGemIcon.gameObject.SetActive(false);
		}
		price.OnSetText(itemPrice.ToString());
		
		myCoins.OnSetText(PlayerManager.Instance.Coins.ToString());
		myGems.OnSetText(PlayerManager.Instance.Gems.ToString());
		
		itemName.OnSetText(item.name);

        useCoinSound = Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Coins") as AudioClip;
        useGemSound = Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Gems") as AudioClip;
		
		//if its a power, dont show the item icon and set the stars 
		if(item.type == ItemType.Power)
		{
			// A level of 0 is shown as level 1, so an unowned power still gets a spec and one
			// star. At level 3 with five stars, stars 3 and 4 are hidden and the first three stay
			// lit.
			int power_lev = CharacterManager.Instance.GetFaePowerLevel(item.name);
			if(power_lev == 0) { power_lev = 1; }
			FaePowerSpec item_spec = DefinitionLoader.Instance.GetFaePowerSpec(item.name, power_lev);
			itemDescription.OnSetText(item_spec.description);
			for(int i = power_lev; i < activeStars.Length; i++)
			{
				activeStars[i].SetActive(false);
			}
		}
		else
		{
			for(int i = 0; i < inactiveStars.Length; i++)
			{
				activeStars[i].SetActive(false);
				inactiveStars[i].SetActive(false);
			}
			
			itemDescription.OnSetText(item.description);
		}
		
		
		if(item.type.Equals(ItemType.Power))
		{
			string path = "Items/Power/" + item.name;
			powerIcon.material.mainTexture = Resources.Load(path) as Texture2D;
			// Powers hide the whole item-icon group and blank the amount label, so only the power
			// icon stays visible.
			itemIcon.transform.parent.gameObject.SetActiveRecursively(false);
			itemAmt.OnSetText(string.Empty);
		}
		else
		{
			itemIcon.material.mainTexture = item.GetIcon();
			powerIcon.gameObject.SetActive(false);
		}
    }
	
	public void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_X" || b.name == "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			CloseMenu();
		}
		else if(b.name == "btn_buy")
		{
			MenuButtonClickSound.playButtonSound();
			TutorialManager.Instance.OnClearTutorial();
			// The coin or gem balance is checked against itemPrice, in whichever currency Setup
			// chose.
			if(!PlayerHasEnoughCurrency()) // They didn't have enough
			{
				// Open the buy menu
				buyCoinsAndGemsMenu = Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu")) as GameObject;
				
				// Destroyed Unity objects compare equal to null, so the polling loop ends once the
				// store menu destroys itself.
				StartCoroutine("WaitForBuyCoinsAndGemsMenuToClose");
				
			}
			else // They did have enough
			{
				// The item is added before the balance drops; both happen in the same frame with
				// no rollback.
				InventoryManager.Instance.AddItem(item.name, numItems);
				if(canBuyWithCoins)
				{
					PlayerManager.Instance.Coins -= itemPrice;
                    // Key items deduct the price without the purchase sound.
                    if (!item.type.Equals(ItemType.Key))
                    {
                        SoundManager.Instance.PlayEffect(useCoinSound);
                    }
				}
				else
				{
					PlayerManager.Instance.Gems -= itemPrice;
                    if (!item.type.Equals(ItemType.Key))
                    {
                        SoundManager.Instance.PlayEffect(useGemSound);
                    }
				}
				
				if(!item.type.Equals(ItemType.Power))
				{
					Debug.Log("ITEM BUY, MOFO");
					// Every object under this popup's root can react to OnItemBuy. The referrer
					// gets its own copy because it may sit outside that hierarchy.
					transform.root.BroadcastMessage("OnItemBuy", item, SendMessageOptions.DontRequireReceiver);
					
					if(referrerButton != null)
					{
						referrerButton.SendMessage("OnItemBuy", item, SendMessageOptions.DontRequireReceiver);
					}
					
					CloseMenu();
				}
				else
				{
					if(referrerButton != null)
					{
						referrerButton.SendMessage("OnPowerBuy", SendMessageOptions.DontRequireReceiver);
					}
					
					// A bought power leaves the popup open, so the balances are refreshed here for
					// another purchase.
					myCoins.OnSetText(PlayerManager.Instance.Coins.ToString());
					myGems.OnSetText(PlayerManager.Instance.Gems.ToString());
				}
			}
		}
		else
		{
			Debug.LogError("Click not captured for button: " + b.name);
		}	
	}
	
	private bool PlayerHasEnoughCurrency()
	{
		if(canBuyWithCoins)
		{
			return PlayerManager.Instance.Coins >= itemPrice;
		}
		else
		{
			return PlayerManager.Instance.Gems >= itemPrice;
		}
	}
		
	
	private IEnumerator WaitForBuyCoinsAndGemsMenuToClose()
	{
		// Runs once per frame until the store menu is destroyed, then shows balances that may have
		// changed there.
		while(buyCoinsAndGemsMenu != null)
		{
			yield return null;
		}
		
		myCoins.OnSetText(PlayerManager.Instance.Coins.ToString());
		myGems.OnSetText(PlayerManager.Instance.Gems.ToString());
	}
	
	public void CloseMenu()
	{
        GameHUD hud = HUDBase.Instance as GameHUD;
        if(hud != null)
        {
            hud.UnpauseGameTimer();
        }

		Destroy(this.gameObject);
	}
	
}
