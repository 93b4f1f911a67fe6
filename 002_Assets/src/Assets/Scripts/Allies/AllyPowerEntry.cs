/*
 * Shows one ally row in a scroller. OnSetAlly picks a power layout or a percentage-bonus layout,
 * mounts the ally's avatar and calls updateEntry. updateEntry uses the ally's remaining active
 * time to choose between a countdown, a claim button and a refresh button, and OnTimeExpired
 * reruns that choice. OnGUIButtonClicked routes clicks by button name. myAlly is set only in
 * OnSetAlly and the other methods read it, so OnSetAlly must run first.
 */
using UnityEngine;
using System;

public class AllyPowerEntry : MonoBehaviour 
{
    private Ally myAlly;
	
	public GUIButton claimButton;
	public GUIButton refreshButton;
	
	public GameTimer timer;
	public TextProcessor bonusAmount;
	public TextProcessor allyName;

	public Renderer bonus_icon;
	public Renderer power_icon;
	
	public Transform avatarMountpoint;
	
	public void OnSetAlly( Ally ally, Scroller scroller)
	{
		myAlly = ally;
		
		// An ally with a power drops the bonus icon and shows a flat amount, e.g. 5 becomes "+ 5".
		// Otherwise the power icon's parent is destroyed, the icon is loaded from BonusIcons by
		// the bonus name, and the amount is a percentage, e.g. 10 becomes "+10%".
		if(ally.power != null)
		{
			Destroy(bonus_icon.gameObject);
			power_icon.material.mainTexture = ally.power.GetIcon();
		
			bonusAmount.OnSetText("+ " + ally.bonusAmount);
		}
		else
		{
			bonus_icon.material.mainTexture = Resources.Load("BonusIcons/" + ally.bonus.ToString()) as Texture;	
			Destroy (power_icon.transform.parent.gameObject);
			
			bonusAmount.OnSetText("+" + ally.bonusAmount + "%");
		}

		GameObject avatar = CharacterManager.GetAvatar( ally.config );
		avatar.transform.parent = avatarMountpoint;
		avatar.transform.localPosition = Vector3.zero;
		avatar.transform.localEulerAngles = Vector3.zero;
		avatar.transform.localScale = Vector3.one;
		
		allyName.OnSetText(ally.displayName);
		
	
		updateEntry();
	}

	private void OnTimeExpired()
	{
		updateEntry();
	}
	
	private void updateEntry()
	{
		TimeSpan timeTillActive = myAlly.getActiveTimeLeft();
		
		// While the ally is still active, a power ally counts down to its grant and shows the
		// claim button once that time is zero or less, and a bonus ally counts down its active
		// time. Once active time is used up, only the refresh button is left.
		if( timeTillActive.TotalSeconds > 0 )
		{
			timer.gameObject.SetActiveRecursively(true);
			claimButton.gameObject.SetActiveRecursively(false);
			refreshButton.gameObject.SetActive(false);
			
			if( myAlly.power != null )
			{
				long timeUntilPowerGrant = myAlly.TimeUntilPowerGranted();
				
				if( timeUntilPowerGrant <= 0 )
				{
					timer.gameObject.SetActiveRecursively(false);
					claimButton.gameObject.SetActiveRecursively(true);
					claimButton.enable();
					claimButton.OnSetUpState();
				}
				else
				{
					// The timer is given the remaining time plus 59, e.g. 120 becomes 179.
					timer.SetGameTime( (int)timeUntilPowerGrant + 59 , gameObject, 59 );
					timer.StartClock();					
				}				
			}
			else
			{
				timer.SetGameTime( (int)timeTillActive.TotalSeconds + 59 , gameObject, 59 );
				timer.StartClock();
			}
		}
		else
		{
			timer.gameObject.SetActive(false);
			refreshButton.gameObject.SetActive(true);
			claimButton.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Buttons are matched by name, so the refresh and claim buttons need distinct names; if they
	/// matched, the refresh branch would win.
	/// </summary>
	private void OnGUIButtonClicked( GUIButton b )
	{
		if( b.name == refreshButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			
			GameObject refreshAllyMenu = Instantiate(Resources.Load("Menus/RefreshAllyMenu")) as GameObject;
			
			RefreshAllyMenu currentMenu = refreshAllyMenu.GetComponent<RefreshAllyMenu>();
			
			currentMenu.OnShowIdleAlly(myAlly);
		}
		else if( b.name == claimButton.name )
		{
			MenuButtonClickSound.playButtonSound();
			
			if( myAlly.power != null )
			{
				myAlly.GrantPower();
				
				b.gameObject.SetActiveRecursively(false);
			}
		}
		else if( b.name == "btn_ally" )
		{
			MenuButtonClickSound.playButtonSound();
			
			if( myAlly.IsActive == false )
			{
				GameObject refreshAllyMenu = Instantiate(Resources.Load("Menus/RefreshAllyMenu") as GameObject) as GameObject;
				RefreshAllyMenu currentMenu = refreshAllyMenu.GetComponent<RefreshAllyMenu>();
				currentMenu.OnShowIdleAlly(myAlly);
				currentMenu.LoadBackground("Dal Riata-Lounge");
			}
			else
			{
				GameObject activeAllyMenu = Instantiate(Resources.Load("Menus/ActiveAllyMenu")) as GameObject;
				ActiveAllyMenu currentMenu = activeAllyMenu.GetComponent<ActiveAllyMenu>();
				currentMenu.OnShowActiveAlly(myAlly);
				currentMenu.LoadBackground("Dal Riata-Lounge");
			}
		}
	}
}
