/*
 * Shows one purchasable fae power row. FillItem sets icon, level stars, title, description, price
 * and owned quantity, and BuyFaePowerMenu reads MyItem when the buy button sends BuyFaePower
 * upward.
 */
using UnityEngine;

public class BuyFaePowerMenuEntry : MonoBehaviour 
{
	public TextProcessor currentPowerDescription;
	public TextProcessor currentPowerTitle;
	public TextProcessor currentPowerPrice;
	
	public GameObject gemIcon;
	public GameObject coinIcon;
	
	public Renderer currentPowerIcon;
	
	public GameObject[] currentPowerStars;
	
	public TextProcessor quantity;
	
	private Item myItem;
	public Item MyItem 
	{
		get { return myItem; }
	}
	
	public void FillItem(Item entry)
	{
		myItem = entry;
		
		currentPowerIcon.material.mainTexture = entry.GetIcon();
		
		int faePowerLevel = CharacterManager.Instance.GetFaePowerLevel(entry.name);
		
		// The first faePowerLevel stars are lit and the rest dimmed, e.g. level 2 with five stars
		// lights indices 0 and 1; the level must not exceed the number of stars.
		for (int i = 0; i < faePowerLevel; i++)
		{
			currentPowerStars[i].transform.Find("active").gameObject.SetActive(true);	
			currentPowerStars[i].transform.Find("inactive").gameObject.SetActive(false);	
		}
		
		for (int i = faePowerLevel; i < currentPowerStars.Length; i++)
		{
			currentPowerStars[i].transform.Find("active").gameObject.SetActive(false);	
			currentPowerStars[i].transform.Find("inactive").gameObject.SetActive(true);	
		}
		
		// A power not yet owned has level 0, so the level-1 spec supplies its description.
		if(faePowerLevel == 0)
			faePowerLevel = 1;
		
		FaePowerSpec spec = DefinitionLoader.Instance.GetFaePowerSpec(entry.name, faePowerLevel);
		
		currentPowerTitle.OnSetText( entry.name );
		currentPowerDescription.OnSetText( spec.description );
		// A set gem cost takes priority and shows the gem icon; otherwise the coin cost is shown.
		if( entry.gemCost != null ) 
		{
			gemIcon.SetActive(true);
			coinIcon.SetActive(false);
			
			currentPowerPrice.OnSetText( entry.gemCost.ToString() );
		}
		else
		{
			gemIcon.SetActive(false);
			coinIcon.SetActive(true);
			
			currentPowerPrice.OnSetText( entry.coinCost.ToString() );
		}
		
		OnRefreshQuantity();
	}
	
	private void OnGUIButtonClicked( GUIButton b ) 
	{
		if(b.name == "btn_buy") 
		{
			SendMessageUpwards("BuyFaePower", this);	
		}
	}
	
	public void OnRefreshQuantity()
	{
		quantity.OnSetText( "x" + InventoryManager.Instance.GetQuantityOfInventoryItem(myItem).ToString() );
	}
}
