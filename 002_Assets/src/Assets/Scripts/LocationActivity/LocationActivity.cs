/// <summary>
/// Lists location activities, with NONE as zero and the default, followed by eight activities
/// numbered 1 to 8.
/// </summary>
public enum LocationActivity
{
	NONE,
	Combat,
	FindAndSeek,
	DarkFindAndSeek,
	SilhouetteFindAndSeek,
	SafeCracking,
	SlidingTile,
	MemoryGame,
	Riddle
}
