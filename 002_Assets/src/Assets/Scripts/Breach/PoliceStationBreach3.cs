/*
 * Loads the Second puzzle at 4x4 after the base Start builds the mount grid.
 */
using UnityEngine;

public class PoliceStationBreach3 : SlidingPuzzle {
	protected override void Start () {
		base.Start();
		LoadPuzzle( SlidingTilePuzzles.Second , SlidingTilePuzzleSizes.p4x4);
	}
}
