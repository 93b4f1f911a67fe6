/*
 * Shows one daily fae power row. OnSetFaePower looks up the power's spec at the player's level and
 * its item for icon and name, then updateEntry shows a claim button or a countdown to claim time
 * plus recharge. Claiming adds one power item and stores the new claim time.
 */
using UnityEngine;

public class FaePowerClaimEntry : MonoBehaviour 
{
	public Renderer icon;
	
	private FaePowerData myClaimData;
	private FaePowerSpec faePowerSpec;
	
	public GameObject claimObject;
	public GameObject timeObject;
	
	public TextProcessor powerName;
	
	public GUIButton claimButton;
	
	public GameTimer timer;
	
	public void OnSetFaePower( FaePowerData claimData )
	{
		myClaimData = claimData;
		
		int powerLevel = CharacterManager.Instance.GetFaePowerLevel(claimData.faePowerName);
		if( powerLevel > 0 )
		{
			faePowerSpec = DefinitionLoader.Instance.GetFaePowerSpec(claimData.faePowerName, powerLevel);
		}
		else
		{
			// we should never have an entry if we don't have the power
			Debug.LogError("should never have a claim on time for a power you don't have: " + claimData.faePowerName);
		}
		
		Item item = DefinitionLoader.Instance.GetItem(myClaimData.faePowerName, false);
		
		icon.material.mainTexture = item.GetIcon();
		
		powerName.OnSetText( item.GetDisplayName() );
		
		updateEntry();
	}
	
	private void updateEntry()
	{
		// E.g. claim time 1000, recharge 3600 and server time 2000 give 2600, so the timer gets
		// 2659; from server time 4600 on, the result is zero or less and the claim button shows.
		long timeUntilClaimTime = (myClaimData.claimTime + faePowerSpec.recharge) - TimeManager.Instance.getCurrentServerTime();
		
		if( timeUntilClaimTime <= 0 )
		{
			timeObject.SetActiveRecursively(false);
			claimObject.SetActiveRecursively(true);
			claimButton.OnSetUpState();
		}
		else
		{
			timeObject.SetActiveRecursively(true);
			claimObject.SetActiveRecursively(false);
			
			timer.SetGameTime(timeUntilClaimTime + 59, gameObject, 59 );
			timer.StartClock();				
		}	
	}
	
	private void OnTimeExpired()
	{
		updateEntry();	
	}
	
	private void OnGUIButtonClicked( GUIButton b )
	{
		if( b.name == claimButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			
			Item powerItem = DefinitionLoader.Instance.GetItem(myClaimData.faePowerName, false);

			InventoryManager.Instance.AddItem( powerItem, 1, false );
			
			// The following updateEntry counts from this returned claim time, so the row switches
			// back to the countdown.
			myClaimData.claimTime = CharacterManager.Instance.SetFaePowerClaimTime(myClaimData.faePowerName);
			
			RewardExplosionManager.Instance.AddExplosionItem(powerItem.GetIcon());
			updateEntry();
		}
	}
}
