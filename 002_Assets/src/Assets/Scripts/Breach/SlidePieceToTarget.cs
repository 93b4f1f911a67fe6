/*
 * Animates a tile's local position from a start point to a target, then removes itself so a
 * waiting coroutine can tell the slide has ended.
 */
using UnityEngine;

public class SlidePieceToTarget : MonoBehaviour {
	private Vector3 startPos;
	private Vector3 tarPos;
	private float slideSpeed;
	private float progress;
	private bool begin = false;
	
	public void Init (Vector3 start, Vector3 end, float speed) {
		startPos = start;
		tarPos = end;
		slideSpeed = speed;
		progress = 0;
		begin = true;
	}
	
	private void Update () {
		if (begin) {
			// Lerp clamps progress at 1, so at speed 2.5 the slide takes about 0.4 seconds; it
			// does nothing until Init sets begin.
			progress += Time.deltaTime * slideSpeed;
			transform.localPosition = Vector3.Lerp (startPos, tarPos, progress);
			
			if ( Vector3.Distance(transform.localPosition, tarPos) < 0.1f) {
				transform.localPosition = tarPos;
				Destroy(this);
			}
		}
	}
}
