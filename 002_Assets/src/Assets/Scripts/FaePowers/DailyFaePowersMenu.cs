/*
 * Builds two scrollers when the menu starts. The active one lists the player's generic bonuses,
 * then one claim entry per fae power claim time. The ally one starts with an add-friend entry,
 * then one AllyPowerEntry per ally. A coroutine asks AllyManager once a second whether allies
 * changed and rebuilds only the ally scroller; the active-powers list is built once.
 */
using UnityEngine;
using System.Collections;

public class DailyFaePowersMenu : MonoBehaviour
{	
	public Scroller activePowersScroller;
	public GameObject dailyFaePowerEntry;
	public GameObject genericBonusEntry;
	
	public Scroller allyPowersScroller;
	public GameObject addFriendPrefab;
	public GameObject allyEntryPrefab;
	
	void Start()
	{
		populateActivePowersScroller();
		populateAllyPowersScroller();
		StartCoroutine(checkForAllyChange());
	}
	
	private void populateActivePowersScroller()
	{
		// Clearing first keeps a rebuild from duplicating rows.
		activePowersScroller.OnClearEntries();
		
		foreach (GenericBonus bonus in PlayerManager.Instance.genericBonuses)
		{
			GameObject bonusDisplayInstance = Instantiate(genericBonusEntry) as GameObject;
			GenericBonusEntry displayScript = bonusDisplayInstance.GetComponent<GenericBonusEntry>();
			displayScript.OnSetBonus(bonus, activePowersScroller);
			
			activePowersScroller.OnAddEntry(bonusDisplayInstance);
		}
		
		// Daily Fae Powers
		System.Collections.Generic.List<FaePowerData> faePowerList = CharacterManager.Instance.GetAllFaePowerClaimTimes();
			
		foreach(FaePowerData faePowerdata in faePowerList)
		{
			GameObject faePowerInstance = Instantiate(dailyFaePowerEntry) as GameObject;
			FaePowerClaimEntry faePowerScript = faePowerInstance.GetComponent<FaePowerClaimEntry>();
			faePowerScript.OnSetFaePower(faePowerdata);
			
			activePowersScroller.OnAddEntry(faePowerInstance);
		}
		
		
		activePowersScroller.OnUpdate( true );
	}
	
	private void populateAllyPowersScroller()
	{
		allyPowersScroller.OnClearEntries();
		
		GameObject addFriendInstance = Instantiate(addFriendPrefab) as GameObject;	
		allyPowersScroller.OnAddEntry(addFriendInstance);
		
		foreach (Ally ally in AllyManager.Instance.GetAllies())
		{
			GameObject allyEntryInstance = Instantiate(allyEntryPrefab) as GameObject;	
			AllyPowerEntry allyEntryScript = allyEntryInstance.GetComponent<AllyPowerEntry>();
			allyEntryScript.OnSetAlly(ally, allyPowersScroller);
			
			allyPowersScroller.OnAddEntry(allyEntryInstance);
		}
		
		allyPowersScroller.OnUpdate( true );
	}
	
	/// <summary>
	/// Any change the ally selection menu makes to allies is picked up by the once-a-second poll in
	/// checkForAllyChange.
	/// </summary>
	void OnGUIButtonClicked( GUIButton b )
	{
		if( b.name == "btn_add" )
		{
			MenuButtonClickSound.playButtonSound();
			
			Instantiate( Resources.Load("Menus/SelectAllyMenu") );
		}
	}
	
	IEnumerator checkForAllyChange()
	{
		// The loop has no exit; like any coroutine, it stops when this component's GameObject is
		// destroyed or deactivated.
		while (true)
		{
			if( AllyManager.Instance.CheckIfAlliesChanged() )
			{	
				populateAllyPowersScroller();
			}
			
			yield return new WaitForSeconds(1f);
		}
	}
}
