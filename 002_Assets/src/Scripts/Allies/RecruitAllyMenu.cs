// Written for the missing RecruitAllyMenu from its callers: offers a story character, spawned fae or friend for hire.
using UnityEngine;
using System.Collections;

public class RecruitAllyMenu : AllyMenu
{
	public string[] nonStoryHireTexts;

	protected override void showHireText()
	{
		if (myAlly.isStoryCharacter || nonStoryHireTexts == null || nonStoryHireTexts.Length == 0)
		{
			hireText.OnSetText(myAlly.hireText);
		}
		else
		{
			hireText.OnSetText(nonStoryHireTexts[Random.Range(0, nonStoryHireTexts.Length)]);
		}
	}

	protected override void showCosts()
	{
		if (recruitCost != null)
		{
			recruitCost.text = string.Format("{0:#,0}", myAlly.coinCost);
			Destroy(gemIcon);
		}
	}

	protected override void OnGUIButtonClicked(GUIButton b)
	{
		base.OnGUIButtonClicked(b);

		if (b.name == "btn_recruit")
		{
			MenuButtonClickSound.playButtonSound();

			// recruiting Dyson in the tutorial leads on to his Wolf Sense power
			TutorialStep step = TutorialManager.Instance.CurrentTutorialStep;
			if (step == TutorialStep.EighthRecruitBlocker || step == TutorialStep.EighthRecruitArrow)
			{
				TutorialManager.Instance.OnClearTutorial();
				TutorialManager.Instance.CurrentTutorialStep = TutorialStep.EighthWolfSenseBlocker;
			}

			Ally ally = PlayerManager.Instance.OnAttemptAllyHire(myAlly);
			if (ally != null || AllyManager.Instance.IsAllyHired(myAlly))
			{
				Destroy(gameObject);
			}
			else
			{
				// not enough coins or ally slots
				Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
			}
		}
	}
}
