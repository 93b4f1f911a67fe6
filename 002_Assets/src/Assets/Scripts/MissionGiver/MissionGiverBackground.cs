/*
 * Holds which background the object shows, set from the Inspector; it has no behavior of its own.
 */
using UnityEngine;

public class MissionGiverBackground : MonoBehaviour {
	
	public Backgrounds location;
	
}
