/*
 * Fills one scroller in a fixed order: an ACTIVE POWERS header, generic bonuses, fae power claim
 * entries, an ALLY POWERS header, the add-friend entry and one row per ally. Because everything
 * sits in one list, an ally change found by the once-a-second poll rebuilds every row, bonuses and
 * fae power entries included, from current data.
 */
using UnityEngine;
using System.Collections;

public class DailyFaePowersMenuNew : MonoBehaviour
{
	public Scroller currentScroller;
	public GameObject dailyFaePowerEntry;
	public GameObject genericBonusEntry;
	public GameObject textEntry;
	
	public GameObject addFriendPrefab;
	public GameObject allyEntryPrefab;
	
	void Start()
	{
		PopulateScroller();
		
		StartCoroutine(checkForAllyChange());
	}
	
	private void PopulateScroller()
	{
		// Clearing first keeps each rebuild from duplicating rows.
		currentScroller.OnClearEntries();
		
		GameObject textInstance = Instantiate(textEntry) as GameObject;
		// Header rows come from the same textEntry prefab; the text is set on the first
		// TextProcessor found in its children.
		textInstance.GetComponentInChildren<TextProcessor>().OnSetText("ACTIVE POWERS");
		currentScroller.OnAddEntry(textInstance);
		
		
		foreach (GenericBonus bonus in PlayerManager.Instance.genericBonuses)
		{
			GameObject bonusDisplayInstance = Instantiate(genericBonusEntry) as GameObject;
			GenericBonusEntry displayScript = bonusDisplayInstance.GetComponent<GenericBonusEntry>();
			displayScript.OnSetBonus(bonus, currentScroller);
			
			currentScroller.OnAddEntry(bonusDisplayInstance);
		}
		
		// Daily Fae Powers
		System.Collections.Generic.List<FaePowerData> faePowerList = CharacterManager.Instance.GetAllFaePowerClaimTimes();
			
		foreach(FaePowerData faePowerdata in faePowerList)
		{
			GameObject faePowerInstance = Instantiate(dailyFaePowerEntry) as GameObject;
			FaePowerClaimEntry faePowerScript = faePowerInstance.GetComponent<FaePowerClaimEntry>();
			faePowerScript.OnSetFaePower(faePowerdata);
			
			currentScroller.OnAddEntry(faePowerInstance);
		}
		
		
		GameObject allyTextInstance = Instantiate(textEntry) as GameObject;
		allyTextInstance.GetComponentInChildren<TextProcessor>().OnSetText("ALLY POWERS");
		currentScroller.OnAddEntry(allyTextInstance);
		
		
		GameObject addFriendInstance = Instantiate(addFriendPrefab) as GameObject;	
		currentScroller.OnAddEntry(addFriendInstance);
		
		
		foreach (Ally ally in AllyManager.Instance.GetAllies())
		{
			GameObject allyEntryInstance = Instantiate(allyEntryPrefab) as GameObject;	
			AllyPowerEntry allyEntryScript = allyEntryInstance.GetComponent<AllyPowerEntry>();
			allyEntryScript.OnSetAlly(ally, currentScroller);
			
			currentScroller.OnAddEntry(allyEntryInstance);
		}
		

		currentScroller.OnUpdate( true );
	}
	
	IEnumerator checkForAllyChange()
	{
		// The loop has no exit and stops only when this component's GameObject is destroyed or
		// deactivated.
		while (true)
		{
			if( AllyManager.Instance.CheckIfAlliesChanged() )
			{	
				PopulateScroller();
			}
			
			yield return new WaitForSeconds(1f);
		}
	}
	
	protected void OnGUIButtonClicked( GUIButton b )
	{
		// Ally changes made in the selection menu appear after the next poll detects them.
		if( b.name == "btn_add" )
		{
			MenuButtonClickSound.playButtonSound();
			
			Instantiate( Resources.Load("Menus/SelectAllyMenu") );
		}
	}
}
