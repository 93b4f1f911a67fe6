/// <summary>
/// Numbers five puzzles from 1 to 5, so the default value zero matches none of them.
/// </summary>
public enum SlidingTilePuzzles
{
	First = 1,
	Second,
	Third,
	Fourth,
	Fifth
}
