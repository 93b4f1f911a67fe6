/*
 * Builds the awards screen on Start: it loads every achievement, keeps one group per distinct
 * achievementID, and fills a fresh scroller with one display per group. It then counts the groups
 * that have any finished step for the earned-of-total label, and spawns a one-off tutorial if it
 * hasn't been seen. A coroutine hooks the ScreenPinner to the camera once the menu is parented
 * under one, and the close button destroys the whole menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class AchievementsMenu : MonoBehaviour
{
	public TextProcessor medalsProgress;
	public GameObject scrollerPrefab;
	public Transform scrollerRoot;
	public GameObject displayPrefab;

	private List<Achievement> achievementList;
	private Dictionary<int, AchievementGroup> achievementGroupList;

	private GameObject myScroller;
	
	// Use this for initialization
	void Start ()
	{
        StartCoroutine("InitializeScreenPinner");

		achievementList = DefinitionLoader.Instance.GetAllAchievements();
		achievementGroupList = new Dictionary<int, AchievementGroup>();
		
		// improvised Distinct()
		foreach( Achievement a in achievementList )
		{
			// Several achievements can share one ID; only the first one seen triggers the group
			// lookup, so each group is fetched once and the dictionary holds one entry per ID.
			if (!achievementGroupList.ContainsKey(a.achievementID))
			{
				achievementGroupList.Add(a.achievementID, DefinitionLoader.Instance.GetAchievementGroup(a.achievementID));
			}
		}

		// Runs only after the dictionary is filled, because the display walks its values.
		DisplayAchievements();

		int medalCount = 0;

		foreach( AchievementGroup achList in achievementGroupList.Values)
		{
			if (AchievementIsUnlocked(achList))
			{
				medalCount++;
			}
		}

		// The total counts distinct groups, not steps: 12 achievements in 4 groups with 1 group
		// earned shows AWARDS EARNED: 1 OF 4.
		medalsProgress.OnSetText("AWARDS EARNED: " + medalCount + " OF " + achievementGroupList.Count);

		if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.MedalsMenuTutorial))
		{
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0f,0f,0f), "In the Awards menu you can see the various achievements you can earn and review what you need to do to complete the next stage.  Earning an Award will garner you a nice reward!", false,"Trick", OneOffTutorials.MedalsMenuTutorial);
		}
	}

    protected IEnumerator InitializeScreenPinner()
    {
        ScreenPinner myPinner = gameObject.GetComponent<ScreenPinner>();
        // Without a ScreenPinner the coroutine ends at once; otherwise it checks at the end of
        // each frame until the parent carries a Camera.
        if (myPinner == null) yield break;

        while (transform.parent == null || transform.parent.GetComponent<Camera>() == null)
        {
            yield return new WaitForEndOfFrame();
        }

        myPinner.myCamera = transform.parent.GetComponent<Camera>();
        myPinner.updateRightNow = true;
    }
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name ==  "btn_close")
		{
			MenuButtonClickSound.playButtonSound();
			// close
			Destroy(this.gameObject);
		}
	}
	
	private void DisplayAchievements()
	{
		if (myScroller != null)
		{
			Destroy(myScroller);
		}

		myScroller = Instantiate(scrollerPrefab) as GameObject;
		myScroller.transform.parent = scrollerRoot;
		myScroller.transform.localPosition = Vector3.zero;
		myScroller.transform.localEulerAngles = Vector3.zero;
		
		Scroller currentScroller = myScroller.GetComponent<Scroller>();

		foreach( AchievementGroup achList in achievementGroupList.Values)
		{
			GameObject goNewDisplay = Instantiate(displayPrefab) as GameObject;
			AchievementDisplay display = goNewDisplay.GetComponent<AchievementDisplay>();
			display.DisplayAchievement(achList);
            currentScroller.OnAddEntry(goNewDisplay);
		}

		currentScroller.OnUpdate(true);
	}

	/// <summary>
	/// A group counts as earned as soon as any one step is complete or at 100 percent or more;
	/// steps at 40 and 100 give true, and a group with no steps gives false.
	/// </summary>
	private bool AchievementIsUnlocked(AchievementGroup achList)
	{
		foreach (Achievement list in achList.steps)
		{
			if (list.complete || list.progressPercent >= 100)
				return true;
		}
		return false;
	}
}
