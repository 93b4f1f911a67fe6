/*
 * Loads the First puzzle at 3x3 after the base Start builds the mount grid.
 */
using UnityEngine;

public class OmenPuzzle : SlidingPuzzle {
	protected override void Start () {
		base.Start();
		LoadPuzzle( SlidingTilePuzzles.First , SlidingTilePuzzleSizes.p3x3);
	}
}
