using UnityEngine;
using System.Collections;


/// <summary>
/// RefreshAllyMenu extends AllyMenu to be able to recruit an ally to their team.
/// </summary>
public class RefreshAllyMenu : AllyMenu
{
	// timer that shows when the ally will expire
	public TextProcessor idleTimeRemaining;
	// timer that shows when the ally will expire
	public TextProcessor activeTimeRemaining;

	// Set of ally greeting strings for non-story characters.
	// The strings are pulled from this array at random to display.
	public string[] nonStoryHireTexts;

	protected override void showHireText()
	{
		// If this is a story character, normal things should happen.
		if (myAlly.isStoryCharacter)
		{
			hireText.OnSetText(myAlly.idleText);
		}
		// Otherwise, if it isn't this must be a non-story, and thus
		// it has generic Hire texts.  They have been provided, and are
		// given out at random.
		else
		{
			// Random.Range with int bounds excludes the upper bound, so the index runs 0 to
			// Length-1. The array must hold at least one entry.
			hireText.OnSetText(nonStoryHireTexts[Random.Range(0,nonStoryHireTexts.Length)]);
		}
	}

	/// <summary>
	/// Updates all the text and portrait
	/// </summary>
	new public void OnShowIdleAlly(Ally ally)
	{
		if(ally.isStoryCharacter)
		{
			// Story characters fill the screen from their character definition, looked up by the
			// ally's name, rather than from the ally data.
			Character c = DefinitionLoader.Instance.GetCharacterInstance(ally.name, true);
			base.FillCharacterScreen(c);
		}
		else
		{
			base.FillAllyScreen(ally);
		}
		
		// start timer
		StartCoroutine(showIdleTimeLeft(ally));
	}

	/// <summary>
	/// Polls once a second and keeps running while zero time is left. After that the ally is
	/// dropped from the manager and this menu is destroyed.
	/// </summary>
	IEnumerator showIdleTimeLeft(Ally ally)
	{
		// this allows us to see when the idle character is about to show up
		while (ally.getIdleTimeLeft().TotalSeconds >= 0)
		{
			if (idleTimeRemaining != null)
			{
				// if it is going to leave within an hour, tell people that!
				if (ally.getIdleTimeLeft().TotalHours < 1)
				{
					idleTimeRemaining.OnSetText("ABOUT TO LEAVE IN " + ally.getIdleTimeLeft().ToString());
				}
				else
				{
					idleTimeRemaining.OnSetText(ally.getIdleTimeLeft().ToString());
				}
			}
			
			yield return new WaitForSeconds(1);
		}
		
		// so it doesn't get stuck reappearing when the last allies screen is refreshed
		AllyManager.Instance.OnRemoveAlly(ally);
		
		// no time left!  get out
		Destroy(this.gameObject);
		
	}

	protected override void showCosts()
	{
		if(recruitCost != null)
		{
			// The cast truncates: with a cost of 999 and a discount factor of 0.75, the result
			// 749.25 shows as 749. "#,0" groups thousands, so 12345 shows as 12,345.
			int cost = (int)(myAlly.coinCost * AllyManager.Instance.ALLY_REFRESH_DISCOUNT);
			recruitCost.text = string.Format("{0:#,0}", cost);
			// The gem icon is removed whenever a coin cost is shown here.
			Destroy(gemIcon);
		}
	}


	protected override void OnGUIButtonClicked(GUIButton b)
	{
		// Base handling runs for every button before the dismiss and refresh cases below.
		base.OnGUIButtonClicked(b);
		
		if(b.name == "btn_dismiss")
		{
			MenuButtonClickSound.playButtonSound();

			// remove this guy immediately from the idler roster
			AllyManager.Instance.OnRemoveAlly(myAlly);
			
			// go away
			Destroy(gameObject);
		}
		
		else if(b.name == "btn_refresh")
		{
			MenuButtonClickSound.playButtonSound();

			// A null result means the rehire did not happen, and the buy menu opens instead.
			Ally ally = PlayerManager.Instance.OnAttemptAllyRehire(myAlly);
			if(ally != null)
			{
				// we are done here, if successfully hired
				Destroy(gameObject);
			}
			else
			{
				// or if not enough resources or fabulous, pop-up the buy menu
				Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
			}
		}
	}
}
