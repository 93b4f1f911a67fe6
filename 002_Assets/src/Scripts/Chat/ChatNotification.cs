/*
 * Invite icon that plays an intro animation, then idles, and hides the renderer set for the other
 * kind of chat when an invite is shown. Clicks pass the notification upward as OnAttemptOneOnOne
 * only once a character id has been set.
 */
using UnityEngine;
using System.Collections;

public class ChatNotification : MonoBehaviour {
	
	public Renderer[] oneOnOneRenderers;
	public Renderer[] privateRenderers;
	public GameObject exclamationMark;
	
	public bool isPrivateChat;
	
	public int myCharacterId = -1;
	
	private void Start() {
		StartCoroutine(delayedAnimations());
	}
	
	private IEnumerator delayedAnimations() {
		animation.Play("quest_icon_in");
		yield return new WaitForSeconds(animation["quest_icon_in"].length);
		animation.CrossFade("quest_icon_idle");
	}
	
	public void OnShowChatInvite(int characterId, bool privateChat) {
		myCharacterId = characterId;
		isPrivateChat = privateChat;
		// Private invites hide the one-on-one renderers; other invites hide the private ones.
		if(privateChat) {
			foreach(Renderer r in oneOnOneRenderers) {
				r.enabled = false;
			}
		}
		else {
			foreach(Renderer r in privateRenderers) {
				r.enabled = false;
			}
		}
	}
		
	private void OnGUIButtonClicked(GUIButton b) {
		if (myCharacterId != -1) {
			SendMessageUpwards("OnAttemptOneOnOne", this);
		}
	}
	
	public void SetExclaimationPoint(bool enabled){
		exclamationMark.SetActive(enabled);
	}
}
