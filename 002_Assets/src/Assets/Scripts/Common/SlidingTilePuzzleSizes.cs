/// <summary>
/// Numbers puzzle sizes from 1, so p3x3 is 1, p4x4 is 2, and the default value zero has no name.
/// </summary>
public enum SlidingTilePuzzleSizes
{
	p3x3 = 1,
	p4x4
}
