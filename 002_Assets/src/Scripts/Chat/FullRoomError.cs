/*
 * Error popup that closes itself on any button click.
 */
using UnityEngine;

public class FullRoomError : MonoBehaviour {
	
	private void OnGUIButtonClicked(GUIButton b) {
		Destroy(gameObject);
	}
}
