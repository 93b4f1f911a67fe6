/// <summary>
/// Numbers Hall of Fame periods from 1, so weekly is 1 and findme is 3, and zero has no name.
/// </summary>
public enum HallOfFamePeriod
{
	weekly = 1,
	alltime,
	findme
}
