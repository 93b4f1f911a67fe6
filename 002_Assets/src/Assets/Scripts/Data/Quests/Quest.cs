/*
 * Base data for quests: rewards, unlocks and locks applied before or after the quest, an optional
 * intermission, and a status. Assign and Complete stamp UTC times whose difference questTime
 * reports in whole seconds. ToJSON and FromJSON carry only the status and assigned time through
 * LitJson.
 */
using System;
using System.Collections.Generic;
using LitJson;

public abstract class Quest 
{
	[VELTAVIK.VELTAVIKDataAttribute()]
	public int id;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public int xpReward;
	[VELTAVIK.VELTAVIKDataAttribute()]
	public int cashReward;
	public List<Item> itemRewards = new List<Item>();
	public List<Item> itemRemovals = new List<Item>();
	public List<Location> locationUnlocks = new List<Location>();
	public List<Character> characterUnlocksBefore = new List<Character>();
	public List<Character> characterUnlocksAfter = new List<Character>();
	public List<Location> locationLocks = new List<Location>();
	public List<Character> characterLocksBefore = new List<Character>();
	public List<Character> characterLocksAfter = new List<Character>();
	public bool setLockdownAfter;
	public string intermission = string.Empty;
	public IntermissionPlacement intermissionTime;
	
	public QuestStatus status;
	
	private DateTime assignedTime;
	private DateTime completedTime;
	[VELTAVIK.VELTAVIKDataAttribute()]
	protected int questTime()
	{
		// Rounds the interval to the nearest second, so 90.6 s gives 91; called before Complete it
		// uses completedTime's previous or default value.
		int result = UnityEngine.Mathf.RoundToInt((float)(completedTime - assignedTime).TotalSeconds);
		return result;
	}
	
	public void Assign()
	{
		assignedTime = DateTime.UtcNow;
	}
	
	public void Complete()
	{
		completedTime = DateTime.UtcNow;
	}
	
	/// <summary>
	/// Snapshot type for JSON; completedTime is not in it, so FromJSON leaves that field as it was.
	/// </summary>
	private class SerializeData
	{
		public QuestStatus status;
		public System.DateTime assignedTime;
	}
	
	public string ToJSON()
	{
		SerializeData tmpSD = new SerializeData();
		
		tmpSD.status = status;
		tmpSD.assignedTime = assignedTime;
		return JsonMapper.ToJson(tmpSD);
	}
	
	public void FromJSON(string obj)
	{
		SerializeData tmpSD = JsonMapper.ToObject<SerializeData>(obj);
		
		status = tmpSD.status;
		assignedTime = tmpSD.assignedTime;
	}
	
	public override string ToString ()
	{
		string result = string.Empty; 
		result = result + "\n\tXP Reward: " + xpReward;
		result = result + "\n\tCash Reward: " + cashReward;
		
		result += "\n\tItems Rewards: ";
		foreach (Item item in itemRewards) {
			result = result + (item.name + ", ");
		}
		
		result += "\n\tLocation Unlocks: ";
		foreach (Location item in locationUnlocks) {
			result = result + (item.GetFullName() + ", ");
		}
		
		result += "\n\tCharacter Unlocks: ";
		result += "\n\t\tBefore: ";
		foreach (Character item in characterUnlocksBefore) {
			result = result + (item.name + ", ");
		}
		result += "\n\t\tAfter: ";
		foreach (Character item in characterUnlocksAfter) {
			result = result + (item.name + ", ");
		}
		
		result += "\n\tLocation Locks: ";
		foreach (Location item in locationLocks) {
			result = result + (item.area + "-" + item.name + ", ");
		}
		
		result += "\n\tCharacter Locks: ";
		result += "\n\t\tBefore: ";
		foreach (Character item in characterLocksBefore) {
			result = result + (item.name + ", ");
		}
		result += "\n\t\tAfter: ";
		foreach (Character item in characterLocksAfter) {
			result = result + (item.name + ", ");
		}
		
		result = result + "\n\tIntermission: " + intermission;
		
		return result;
	}
}
