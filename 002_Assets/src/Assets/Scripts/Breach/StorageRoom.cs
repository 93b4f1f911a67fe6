using UnityEngine;

public class StorageRoom : SlidingPuzzle {
	protected override void Start () {
		base.Start();
		LoadPuzzle( SlidingTilePuzzles.Fifth , SlidingTilePuzzleSizes.p4x4);
	}
}
