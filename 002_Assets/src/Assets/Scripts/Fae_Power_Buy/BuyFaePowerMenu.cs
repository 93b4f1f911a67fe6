/*
 * Lists every Power item that CharacterManager allows for purchase and shows the player's coins
 * and gems. Entries send BuyFaePower upward on a buy click. A successful purchase refreshes the
 * currency and that entry's quantity. A failed one opens the BuyMenu prefab and polls once a
 * second until it's gone, then refreshes the currency.
 */
using UnityEngine;
using System.Collections;

public class BuyFaePowerMenu : MonoBehaviour 
{
	public TextProcessor currentCoins;
	public TextProcessor currentGems;
	
	public Scroller faePowersScroller;
	public GameObject faePowerEntry;
	
	private GameObject currentBuyMenu;
	
	void Start()
	{
		populateScroller();
		updatePlayerCurrency();
	}
	
	private void populateScroller() 
	{
		Item[] allFaePowers = DefinitionLoader.Instance.GetItemsOfType(ItemType.Power).ToArray();
		
		foreach (Item power in allFaePowers) 
		{
			Debug.Log(power.name);
			
			if(CharacterManager.Instance.IsFaePowerValidForPurchase(power) == false)
				continue;
				
			GameObject go = Instantiate(faePowerEntry) as GameObject;
			BuyFaePowerMenuEntry entry = go.GetComponent<BuyFaePowerMenuEntry>();
			entry.FillItem(power);
			faePowersScroller.OnAddEntry(go);
		}
		
		faePowersScroller.OnUpdate(true);
	}
	
	private void updatePlayerCurrency() 
	{
		currentCoins.OnSetText(PlayerManager.Instance.Coins.ToString());
		currentGems.OnSetText(PlayerManager.Instance.Gems.ToString());
	}
	
	
	void BuyFaePower(BuyFaePowerMenuEntry power) 
	{
		MenuButtonClickSound.playButtonSound();

		if(power != null && power.MyItem != null) 
		{
			bool success = PlayerManager.Instance.OnAttemptItemPurchase( power.MyItem );
			MenuButtonClickSound.playButtonSound();
			
			if (success) 
			{
				updatePlayerCurrency();
				power.OnRefreshQuantity();
			}
			else
			{
				currentBuyMenu = Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu")) as GameObject;
				StartCoroutine(checkForBuyMenu());
			}
		}	
	}
	
	IEnumerator checkForBuyMenu() 
	{	
		// A destroyed Unity object compares equal to null, so closing the buy menu ends the loop.
		while(currentBuyMenu != null) 
		{
			yield return new WaitForSeconds(1f);	
		}
		
		updatePlayerCurrency();
	}
}
