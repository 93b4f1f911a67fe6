/*
 * Steps through the clips of a child Animation using inspector toggles. Update waits until an
 * Animation appears under this object. Setup then gathers its clips once and plays the first.
 * After that, the reset, previous, next and play flags act as one-shot buttons that Update handles
 * and clears, and the loop flag is kept in sync with the wrap mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationCycler : MonoBehaviour {
	
	List<AnimationClip> clips = new List<AnimationClip>();
	Animation myAnimation;
	CharacterModel myCharacterModel;
	int numClips = 0;
	int index = 0;
	public bool flip_X = false;

	public bool reset_Animation = false;
	public bool prev_Animation = false;
	public bool next_Animation = false;
	public bool play = false;
	public bool loop = true;
	
	public string currentAnimationName;
	
	// Update is called once per frame
	void Update () {	
		if (myAnimation == null && GetComponentInChildren<Animation>()) {
			Setup();
		}
		if (reset_Animation) {
			index = 0;
			myAnimation.Play(clips[index].name);
			reset_Animation = false;
		}
		if (prev_Animation) {
			// Adding numClips before subtracting keeps the index non-negative: with 3 clips, index
			// 0 becomes (0+3-1)%3 = 2.
			index = (index + numClips - 1)%numClips;
			myAnimation.Play(clips[index].name);
			prev_Animation = false;
		}
		if (next_Animation) {
			index = (index + 1)%numClips;
			myAnimation.Play(clips[index].name);
			next_Animation = false;
		}
		
		// The current clip is replayed after a wrap-mode change so the new mode takes effect; this
		// runs only when the flag and the mode disagree.
		if (loop && myAnimation.wrapMode != WrapMode.Loop) {
			myAnimation.wrapMode = WrapMode.Loop;
			myAnimation.Play(clips[index].name);
		} else if (!loop && myAnimation.wrapMode == WrapMode.Loop) {
			myAnimation.wrapMode = WrapMode.Once;
			myAnimation.Play(clips[index].name);
		}
		
		if (play) {
			myAnimation.Play(clips[index].name);
			play = false;
		}
		
		currentAnimationName = clips[index].name;
	}
	
	void Setup() {
		myAnimation = GetComponentInChildren<Animation>();
		myCharacterModel = GetComponent<CharacterModel>();
		
		numClips = myAnimation.GetClipCount();
		foreach(AnimationState state in myAnimation ) {
			Debug.Log(state.name);
			clips.Add(state.clip);
		}
		index = 0;
		if (myCharacterModel != null) {
			myCharacterModel.defaultAnimationName = clips[index].name;
		}
		myAnimation.Play(clips[index].name);
		if (flip_X) {
			Vector3 aScale = transform.localScale;
			aScale *= -1;
			transform.localScale = aScale;
			Vector3 r = transform.localEulerAngles;
			r.y = 180;
			r.z = 180;
			transform.localEulerAngles = r;
		}
			
	}
}
