/*
 * A lockable area with a key, an unlock level, enemy and ally ranges and an unlock item; setting
 * IsLocked saves the state to PlayerStateManager under the room's full name plus '_LOCKED'.
 */
using UnityEngine;

public class Room : Area
{
	public Item key;
	public int unlockLevel;
	
	public string enemyType;
	public int enemyMin;
	public int enemyMax;
	public int enemyPenalty;
	
	public int allyMin;
	public int allyMax;
	
	public Item unlockItem;
	public string unlockDescription;
	private bool isLocked = false;
	
	public bool IsLocked
	{
		set
		{
			isLocked = value;
			PlayerStateManager.Instance.AddEntry(GetFullName() + "_LOCKED", isLocked.ToString());
		}
		get
		{
			return isLocked;
		}
	}
	
	public override string ToString ()
	{
		string toReturn = string.Empty;
		
		toReturn += base.ToString();
		toReturn += "\nIsLocked: " + isLocked.ToString();
		toReturn += "\nKey: ";
		if (key == null) {
			toReturn += "None";
		} else {
			toReturn += key.name;
		}
		toReturn += "\nUnlocked at Level: " + unlockLevel;
		
		return toReturn;
	}
}
