// Written for the missing Character from its callers: a character defined in the Character definitions.
using UnityEngine;

public class Character : BaseCharacter
{
	public string name;
	public Room room;
	public CharacterMode mode;
	public FaeType type;
	public int level;
	public int reputation;
	/// <summary>
	/// Nullable, so a cost that was never given stays apart from a cost of zero.
	/// </summary>
	public int? coinCost;
	public int? gemCost;
	public Item power;
	public BonusType bonus = BonusType.None;
	public int bonusAmount;
	public string hireText;
	public string whileHiredText;
	public string idleText;
	public CombatInfo myCombatInfo;
	public Item combatReward;
	public string defaultText;
	public bool IsLocked = true;

	public Room getRoom()
	{
		return room;
	}

	public int getReputation()
	{
		return reputation;
	}

	public override string GetBaseName()
	{
		// Falls back to name when baseName is null or empty.
		return string.IsNullOrEmpty(baseName) ? name : baseName;
	}
}
