/// <summary>
/// Lists two treasure kinds, with Trinket as 0 and the default value, and Weapon as 1.
/// </summary>
public enum TreasureType
{
	Trinket,
	Weapon
}
