/*
 * Loads the First puzzle at 4x4 after the base Start builds the mount grid.
 */
using UnityEngine;

public class RitualMap : SlidingPuzzle {
	protected override void Start () {
		base.Start();
		LoadPuzzle( SlidingTilePuzzles.First , SlidingTilePuzzleSizes.p4x4);
	}
}
