using UnityEngine;
using System.Collections.Generic;

public class AnimationPauser : MonoBehaviour {
	Animation myAnim;
	Dictionary<AnimationState, float> clipSpeeds = new Dictionary<AnimationState, float>();
	bool initialized = false;
	
	/// <summary>
	/// Speeds are captured once, on the first Pause. States added later are neither paused nor
	/// restored.
	/// </summary>
	void Initialize() {
		initialized = true;
		myAnim = gameObject.animation;
		// Store the default speeds of the animation
		if (myAnim != null) {
			foreach (AnimationState state in myAnim) {
				clipSpeeds.Add(state, state.speed);
			}
		}
		
	}
	
	public void Pause() {
		if (!initialized) {
			Initialize();
		}
		// Set all animations as paused
		foreach (KeyValuePair<AnimationState, float> clipAndSpeed in clipSpeeds) {

			myAnim[clipAndSpeed.Key.name].speed = 0;
		}
	}
	
	public void Play() {
		// Set all animations back to their previous default state
		foreach (KeyValuePair<AnimationState, float> clipAndSpeed in clipSpeeds) {

			// Restores the speeds captured at the first Pause, overwriting any speed set since.
			clipAndSpeed.Key.speed = clipAndSpeed.Value;
		}
	}
}
