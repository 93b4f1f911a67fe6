/*
 * Lists chat rooms and opens private chat. Start spawns a fresh scroller under scrollerMount and
 * asks WebRequestManager for the rooms; the success callback clears the scroller and adds one
 * ChatDisplay per room, while failure only logs. A one-off tutorial is shown the first time, and a
 * coroutine hooks the ScreenPinner to the parent camera once one exists.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class ChatMenu : MonoBehaviour {

	public GameObject scrollerPrefab;
	public GameObject displayPrefab;
	
	public Transform scrollerMount;
	private GameObject myScroller;

	
	private void Start() {
		DisplayChatRooms();
		StartCoroutine("InitializeScreenPinner");
		if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.ChatMenuTutorial)) {
			Vector3 location = new Vector3(0,0,0);
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(location, "The chat menu lets you talk with" +
				" other people playing the game either in public rooms that anyone can join, or in private chat where you can talk one-on-one" +
				" with one of your friends.", false, "Trick", OneOffTutorials.ChatMenuTutorial);
		}
	}
	
	protected IEnumerator InitializeScreenPinner() {
		ScreenPinner myPinner = GetComponent<ScreenPinner>();
		if (myPinner == null) {
			yield break;
		}
		// Waits frame by frame until the menu has been parented under an object that carries a
		// Camera.
		while (transform.parent == null || transform.parent.GetComponent<Camera>() == null) {
			yield return new WaitForEndOfFrame();
		}
		myPinner.myCamera = transform.parent.GetComponent<Camera>();
		myPinner.updateRightNow = true;
	}

	
	private void DisplayChatRooms() {
		Debug.Log("Refreshing chat rooms");
		// Any previous scroller is destroyed first so a repeated call does not leave two.
		if (myScroller != null) {
			Destroy(myScroller);
		}
		myScroller = Instantiate(scrollerPrefab) as GameObject;
		myScroller.transform.parent = scrollerMount;
		myScroller.transform.localPosition = Vector3.zero;
		myScroller.transform.localEulerAngles = Vector3.zero;
		RefreshList();
	}
	
	private void RefreshList() {
		Debug.Log("Refreshing list");
		WebRequestManager.Instance.GetChatRooms(OnSuccess, OnFailure);
	}

	private void OnSuccess(List<ChatRoom> chatRooms) {
		Scroller scroller = myScroller.GetComponent<Scroller>();
		scroller.OnClearEntries();
		for (int i = 0; i < chatRooms.Count; i ++) {
			GameObject display = Instantiate(displayPrefab) as GameObject;
			ChatDisplay chatDisplay = display.GetComponent<ChatDisplay>();
			// Each display gets the room's chatter count and capacity along with the chatter list
			// itself.
			chatDisplay.Init(chatRooms[i].index, chatRooms[i].name, chatRooms[i].chatters.Count, chatRooms[i].capacity, chatRooms[i].chatters);
			scroller.OnAddEntry(chatDisplay.gameObject);
		}
		scroller.OnUpdate(true);
	}

	private void OnFailure(string error) {
		Debug.LogError("Failed to get chat rooms " + error);
	}

	
	private void OnGUIButtonClicked(GUIButton b) {
		if(b.name == "btn_close") {
			Destroy(gameObject);
		}
		else if(b.name.EndsWith("startRoom")) {
			//opens a chat context.
			ChatManager.Instance.SetCurrentPrivateChat(WebMessenger.NameOfPrivateChatChannel(PlayerManager.Instance.CharacterID));
			SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.PrivateChatHUD);
			SceneManager.Instance.OnLoadScene("Private Chat", true, false, true);
			Destroy(gameObject);
		}
	}
	
	private void EnterRoom() {
		Destroy(gameObject);
	}
}
