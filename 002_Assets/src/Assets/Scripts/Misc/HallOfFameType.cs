/// <summary>
/// Numbers Hall of Fame categories from 1, so xp is 1 and treasures is 3, and zero has no name.
/// </summary>
public enum HallOfFameType
{
	xp = 1,
	assignments,
	treasures
}
