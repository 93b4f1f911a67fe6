/*
 * A location the player revisits, with a level from 0 to MAX_LEVEL - 1, progress toward the next
 * level, a cycling activity index and a list of found items. Each public setter and addFoundItem
 * write the new value to PlayerStateManager under the location's full name plus a suffix, while
 * writing the private fields directly skips that. Per-level arrays hold energy costs, progress
 * gains, hidden object counts and availability. The reward, XP and coin methods read them at the
 * current level and activity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Location : Area
{
	private int currentLevel;
	private int currentProgressPercent;
	private int currentActivityIndex;
	private List<string> foundItems = new List<string>();
	private bool claimedAllItemsFoundAchievement;
	
	public int baseXPReward;
	public int baseCoinReward;
	
	public bool isHidden = true;
	public List<Item> availableRewardItems = new List<Item>();
	
	public LocationActivity overrideActivity;
	public List<LocationActivity> activityList = new List<LocationActivity>();
	/// <summary>
	/// Each per-level array has MAX_LEVEL entries and is indexed by CurrentLevel, so levels run 0
	/// to 4.
	/// </summary>
	public int[] energyCosts = new int[MAX_LEVEL];
	public int[] progressPercentagePerPlay = new int[MAX_LEVEL];
	public int[] minHiddenObjects = new int[MAX_LEVEL];
	public int[] maxHiddenObjects = new int[MAX_LEVEL];
	public int[] timesAvailable = new int[MAX_LEVEL];
	public static int MAX_LEVEL = 5;

	[VELTAVIK.VELTAVIKDataAttribute()]
	public List<string> AvailableRewardIDs()
	{
		List<string> ids = new List<string>();
		foreach (Item item in availableRewardItems) {
			// Each entry joins name and find chance, e.g. 'Lamp_chance:0.25'.
			ids.Add(item.name + "_chance:" + item.chanceToFind);
		}
		return ids;
	}
	public int CurrentLevel
	{
		set 
		{
			currentLevel = value;
			// Saved as a string under the full name plus '_LEVEL'.
			PlayerStateManager.Instance.AddEntry(GetFullName() + "_LEVEL", currentLevel.ToString());
		}
		get
		{
			return currentLevel;
		}
	}
	[VELTAVIK.VELTAVIKDataAttribute("CurrentLevel", false, "*")]
	private int GetCurrentLevel(){
		return currentLevel;
	}
	
	public int CurrentProgressPercent
	{
		set 
		{
			currentProgressPercent = value;
			PlayerStateManager.Instance.AddEntry(GetFullName() + "_LEVEL_PROGRESS", currentProgressPercent.ToString());
		}
		get
		{
			return currentProgressPercent;
		}
	}
	[VELTAVIK.VELTAVIKDataAttribute("CurrentLevelProgress", false, "*")]
	private int GetCurrentProgressPercent(){
		return currentProgressPercent;
	}
	
	public int CurrentActivityIndex
	{
		set 
		{
			currentActivityIndex = value;
			PlayerStateManager.Instance.AddEntry(GetFullName() + "_CURRENT_ACTIVITY", currentActivityIndex.ToString());
		}
		get
		{
			return currentActivityIndex;
		}
	}
	
	/// <summary>
	/// Inverse of makeStringForFoundItems: 'a:b' becomes [a, b]; an empty string clears the list.
	/// </summary>
	public void parseFoundItems(string unparsedContent) {
		if (unparsedContent.Length > 0) {
			foundItems = new List<string>(unparsedContent.Split(':'));
		} else { 
			foundItems.Clear();
		}
	}
	
	public void addFoundItem(string newItem) {
		// A duplicate returns early and is not saved again; otherwise the whole list is rewritten.
		if (foundItems.Contains(newItem)) { 
			return;
		}
		foundItems.Add(newItem);
		PlayerStateManager.Instance.AddEntry(GetFullName() + "_FOUND_ITEMS", makeStringForFoundItems());
	}
	
	/// <summary>
	/// True for an empty list.
	/// </summary>
	public bool foundAllItems(IEnumerable<string> itemsList) {
		foreach (string item in itemsList) {
			if (!foundItems.Contains(item)) 
				return false;
		}
		return true;
	}
	
	public string makeStringForFoundItems() {
		string toReturn = string.Empty;
		// Builds ':a:b' and then drops the leading colon, giving 'a:b', or the empty string for no
		// items.
		foreach (string item in foundItems) {
			toReturn = toReturn + ":" + item;
		}
		if (toReturn.Length > 0) 
			toReturn = toReturn.Substring(1);
		return toReturn;
	}
	
	public bool ClaimedAllItemsFoundAchievement
	{
		set
		{
			claimedAllItemsFoundAchievement = value;
			PlayerStateManager.Instance.AddEntry(GetFullName() + "_CLAIMED_ACHIEVEMENT", claimedAllItemsFoundAchievement.ToString());
		}
		get
		{
			return claimedAllItemsFoundAchievement;
		}
	}
	
	public LocationActivity getCurrentActivity() {
		return activityList[currentActivityIndex];
	}
	
	/// <summary>
	/// Wraps to 0 after the last activity, then assigns through the property so the index is saved.
	/// </summary>
	public void goToNextActivity() {
		currentActivityIndex++;
		if (currentActivityIndex >= activityList.Count) {
			currentActivityIndex = 0;
		}
		CurrentActivityIndex = currentActivityIndex;
	}
	
	public override string ToString ()
	{
		string toReturn = string.Empty;
		
		toReturn += base.ToString();
		toReturn += "\nCurrent Level: " + CurrentLevel;
		toReturn += "\nBase XP Reward: " + baseXPReward;
		toReturn += "\nBase Coin Reward: " + baseCoinReward;
		
		toReturn += "\nAvailable Items: ";
		foreach (Item itemReward in availableRewardItems) {
			toReturn += "\n\tItem: " + itemReward.name;
		}
		
		toReturn += "\nActivity List: ";
		foreach (LocationActivity activity in activityList) {
			toReturn += "\n\tActivity: " + activity.ToString();
		}
		
		toReturn += "\nEnergy Costs: ";
		for (int i = 0; i < energyCosts.Length; ++i) {
			toReturn += "\n\tCost[" + i + "] is: " + energyCosts[i];
		}
		
		toReturn += "\nProgress Percentages: ";
		for (int i = 0; i < progressPercentagePerPlay.Length; ++i) {
			toReturn += "\n\tProgress Percentage[" + i + "] is: " + progressPercentagePerPlay[i];
		}

		toReturn += "\nNumbers of Hidden Objects: ";
		for (int i = 0; i < MAX_LEVEL; ++i) {
			toReturn += "\n\tLevel: " + i + " " + minHiddenObjects[i] + "-" + maxHiddenObjects[i];
		}
		
		toReturn += "\nTime Available: ";
		for (int i = 0; i < MAX_LEVEL; ++i) {
			toReturn += "\n\tTime: " + i + " " + timesAvailable[i];
		}
		
		return toReturn;
	}
	
	public List<Item> GetUnlockedAvailableItems()
	{
		List<Item> unlockedItems = new List<Item>();
		
		foreach (Item reward in availableRewardItems) {
			// Unlocked means difficulty at most the current level and findable in the current
			// activity; GetLockedItemsLevel reverses the level test, and GetLockedItemsActivity
			// ignores level.
			if (reward.appearsAtDifficulty <= CurrentLevel && reward.IsAvailable(getCurrentActivity()))
			{
				unlockedItems.Add(reward);
			}
		}
		
		return unlockedItems;
	}
		
	public List<Item> GetLockedItemsLevel()
	{
		List<Item> lockedItems = new List<Item>();
		
		foreach (Item reward in availableRewardItems) {
			if (reward.appearsAtDifficulty > CurrentLevel && reward.IsAvailable(getCurrentActivity()))
			{
				lockedItems.Add(reward);
			}
		}
		
		return lockedItems;
	}
	
	public List<Item> GetLockedItemsActivity()
	{
		List<Item> lockedItems = new List<Item>();
		
		foreach (Item reward in availableRewardItems) {
			if (!reward.IsAvailable(getCurrentActivity()))
			{
				lockedItems.Add(reward);
			}
		}
		
		return lockedItems;
	}
	
	public int GetCurrentXPValue()
	{
		switch (activityList[currentActivityIndex])
		{
		case LocationActivity.FindAndSeek:
		case LocationActivity.DarkFindAndSeek:
			// Hidden object modes pay per object at the level's maximum: 8 objects at 10 XP each
			// give 80; other activities pay the base value once.
			return maxHiddenObjects[CurrentLevel] * baseXPReward;
		default:
			return baseXPReward;
		}
	}
	
	public int GetCurrentCoinValue()
	{
		switch (activityList[currentActivityIndex])
		{
		case LocationActivity.FindAndSeek:
		case LocationActivity.DarkFindAndSeek:
			return maxHiddenObjects[CurrentLevel] * baseCoinReward;
		default:
			return baseCoinReward;
		}
	}
	
	public int GetRandomNumHiddenObjects()
	{
		// The int Range excludes its upper bound, so the +1 makes the maximum reachable: min 3 and
		// max 5 give 3, 4 or 5.
		return UnityEngine.Random.Range(minHiddenObjects[CurrentLevel],maxHiddenObjects[CurrentLevel] + 1);
	}
	
	public Texture2D GetRankIcon()
	{
		// Level 0 loads 'rank01', level 4 'rank05'.
		return Resources.Load("Locations/rankIcons/rank0"+(currentLevel+1)) as Texture2D;
	}
	
	/// <summary>
	/// Example at 25 per play: 90 becomes 115, the level goes up and 15 carries over; at the top
	/// level progress is held at 100. Each step goes through the setters, so every value is saved.
	/// </summary>
	public void GainProgress() {
		CurrentProgressPercent += progressPercentagePerPlay[CurrentLevel];
		
		if (CurrentProgressPercent >= 100) {
			if (CurrentLevel < MAX_LEVEL - 1) {
				CurrentLevel++;
				CurrentProgressPercent -= 100;
			} else {
				CurrentProgressPercent = 100;
			}
		}
	}
	
	public int GetItemFindBonus()
	{
		// Five per level, counting from 1: level 0 gives 5, level 4 gives 25.
		return (currentLevel + 1) * 5;
	}
}
