/*
 * Describes one step of a tiered achievement: its definition fields, its progress and how to find
 * its icon. GetIcon tries three resources under AchievementIcons in turn. SetCompletionPercent
 * records progress. On reaching 100 it also advances the owning AchievementGroup, which it finds
 * through DefinitionLoader by achievementID, so the step and its group share the current step
 * position.
 */
using UnityEngine;

public class Achievement  {
	// Achievement blocks (achievementID in the achievement definitions) that callers name
	public enum Goal
	{
		SpentCoins = 2,
		UnlockedGems = 3,
		ItemsBought = 11,
		CharmsBought = 12,
		WeaponBought = 13,
		HugeGrind = 15,
		FacebookPosts = 16
	}
	/// <summary>
	/// These constants alias six of the seven Goal members so callers can write
	/// Achievement.SpentCoins; FacebookPosts has no alias.
	/// </summary>
	public const Goal SpentCoins = Goal.SpentCoins;
	public const Goal UnlockedGems = Goal.UnlockedGems;
	public const Goal ItemsBought = Goal.ItemsBought;
	public const Goal CharmsBought = Goal.CharmsBought;
	public const Goal WeaponBought = Goal.WeaponBought;
	public const Goal HugeGrind = Goal.HugeGrind;

	public int id;
	public int achievementID;
	public string name = string.Empty;
	public string description = string.Empty;
	public int targetAmount;
	public Item reward;
	
	
	public float progressPercent;
	public bool complete;
	
	public int stepNum = 1;
	
	public override string ToString ()
	{
		string achievementString = string.Empty;
		achievementString += "ID: " + id.ToString ();
		achievementString += "\nAchievement ID: " + achievementID.ToString ();
		achievementString += "\nStep #: " + stepNum.ToString ();
		achievementString += "\nName: " + name;
		achievementString += "\nDescription: " + description;
		achievementString += "\nTarget Amount" + targetAmount;
		achievementString += "\nReward: " + reward.name;
		return achievementString;
	}

	public Texture2D GetIcon() {
		Texture2D texture = Resources.Load("AchievementIcons/" + name) as Texture2D;
		// Load Base Icon if level doesn't exist
		if(texture == null) {
			// Example: a name "Saver - Level 3" with no icon of its own falls back to the icon
			// named "Saver".
			int levelIndex = name.IndexOf(" - Level ");
			if(levelIndex >= 0) {
				string dirtyName = name.Substring(0, levelIndex);
				Debug.Log(dirtyName);
				texture = Resources.Load("AchievementIcons/" + dirtyName) as Texture2D;
			}
		}
		// Load Tomato if not found
		if(texture == null) {
			texture = Resources.Load("AchievementIcons/TomatoDyson") as Texture2D;
		}
		return texture;
	}
	
	public void SetCompletionPercent(float percent)
	{
		progressPercent = percent;
		// Each call at or above 100 bumps the group's currentStepNum again, so repeated completion
		// reports advance it by more than one step.
		if(percent>=100f)
		{
			complete = true;
			AchievementGroup current = DefinitionLoader.Instance.GetAchievementGroup(achievementID);
			current.currentStepNum++;
		}
	}
}
