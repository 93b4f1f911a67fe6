/// <summary>
/// Lists seven spawnable animations, numbered 0 to 6, so TopStanding1 is the default value.
/// </summary>
public enum SpawnableAnimation
{
	TopStanding1,
	TopStanding2,
	TopStanding3,
	TopSitting1,
	TopSitting2,
	TopSitting3,
	TopGesticulating
}
