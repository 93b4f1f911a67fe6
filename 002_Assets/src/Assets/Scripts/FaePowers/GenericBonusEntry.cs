/*
 * Shows one timed generic bonus as a countdown. Once expired, the row removes itself from the
 * scroller passed to OnSetBonus, destroys itself and has PlayerManager drop expired bonuses.
 */
using UnityEngine;

public class GenericBonusEntry : MonoBehaviour 
{
	private GenericBonus myBonus;
	
	private Scroller parentScroller;
	
	public GameTimer timer;
	public TextProcessor bonusAmount;
	
	public Renderer icon;
	
	public void OnSetBonus( GenericBonus bonus, Scroller scroller )
	{
		myBonus = bonus;
		parentScroller = scroller;
		
		icon.material.mainTexture = Resources.Load("BonusIcons/" + myBonus.bonusType.ToString()) as Texture;	
		bonusAmount.OnSetText("+" + bonus.bonusAmount + " %");
		
		updateEntry();
	}
	
	private void OnTimeExpired()
	{
		updateEntry();
	}
	
	private void updateEntry()
	{
		long timeUntilTimeLimit = myBonus.timeRemaining();
		// Either check counts as expiry: zero or less time remaining, or hasExpired.
		if( timeUntilTimeLimit <= 0 || myBonus.hasExpired() ) 
		{
			parentScroller.OnRemoveEntry(gameObject);
			Destroy(gameObject);
			PlayerManager.Instance.clearExpiredGenericBonuses();
		}
		else
		{
			timer.SetGameTime(timeUntilTimeLimit + 59, gameObject, 59 );
			timer.StartClock();		
		}		
	}
}
