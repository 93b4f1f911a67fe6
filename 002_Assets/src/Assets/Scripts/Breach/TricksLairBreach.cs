using UnityEngine;

public class TricksLairBreach : SlidingPuzzle {
	protected override void Start () {
		base.Start();
		LoadPuzzle( SlidingTilePuzzles.Second , SlidingTilePuzzleSizes.p3x3);
	}
}
