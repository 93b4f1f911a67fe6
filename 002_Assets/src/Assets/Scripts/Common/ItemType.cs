/// <summary>
/// Lists eleven item categories, numbered 0 to 10, so Misc is the default and Internal is 10.
/// </summary>
public enum ItemType
{
	Misc,
	Charm,
	Clothing,
	Energy,
	Trinket,
	Weapon,
	Key,
	Power,
	Treasure,
	Clue,
	Internal
}
