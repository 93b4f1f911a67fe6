/*
 * Shows an ally that is already active. Story characters get the full character screen with the
 * dismiss button removed, while others get the ally screen plus a countdown of their remaining
 * active time. Costs are left blank, dismiss removes the ally through AllyManager and closes the
 * menu, and follow only closes it.
 */
using UnityEngine;
using System.Collections;

public class ActiveAllyMenu : AllyMenu
{
	public TextProcessor activeTimeRemaining;
	public string[] nonStoryHireTexts;

    protected override void showHireText()
    {
        if (myAlly.isStoryCharacter)
        {
            hireText.OnSetText(myAlly.hireText);
        }
        else
        {
            // The integer overload of Random.Range excludes its upper bound, so the index stays
            // inside the array.
            hireText.OnSetText(nonStoryHireTexts[Random.Range(0, nonStoryHireTexts.Length)]);
        }
    }

    public void OnShowActiveAlly(Ally ally)
	{
		myAlly = ally;

        if (myAlly.isStoryCharacter)
        {
            Character myChar = DefinitionLoader.Instance.GetCharacterInstance(myAlly.name, true);

            FillCharacterScreen(myChar);

            GameObject goDismissButton = null;
		    
            GUIButton[] guiButtons = gameObject.GetComponentsInChildren<GUIButton>();

		    foreach (GUIButton button in guiButtons)
		    {
			    if (button.name == "btn_dismiss")
                {
                    goDismissButton = button.gameObject;
                    break;
                }
		    }

            // Story characters end up with no dismiss button on this screen.
            if (goDismissButton != null)
            {
                Destroy(goDismissButton);
            }
        }
        else
        {
            FillAllyScreen(myAlly);
            StartCoroutine(showActiveTimeLeft(myAlly));
        }
	}

	
	/// <summary>
	/// Refreshes the label once a second from a fresh reading of the time left, and shows EXPIRED
	/// once that reaches zero.
	/// </summary>
	IEnumerator showActiveTimeLeft(Ally ally)
	{
		while (ally.getActiveTimeLeft().TotalSeconds > 0)
		{
			activeTimeRemaining.OnSetText(ally.getActiveTimeLeft().ToString());
			yield return new WaitForSeconds(1f);
		}
		activeTimeRemaining.OnSetText("EXPIRED");
	}

    protected override void showCosts()
    {
    }

	protected override void OnGUIButtonClicked(GUIButton b)
	{
        // The base class handles btn_close first.
        base.OnGUIButtonClicked(b);

		if (b.name == "btn_dismiss")
		{
			AllyManager.Instance.OnRemoveAlly(myAlly);
			Destroy(this.gameObject);
		}
        else if (b.name == "btn_follow")
        {
            Debug.Log("we're following you again, but right now, that does nothing");
            Destroy(this.gameObject);
        }
	}


}
