/*
 * Runs the private chat scene in one of two modes. If the current private room is the player's
 * own, it removes every HUDBase object that is not a ChatWithPreview, then shows a friend selector
 * and sends an invite. It starts the chat only when the invite is accepted. Otherwise it joins
 * immediately with ChatManager's stored recipient. pendingResponse holds the invited character's
 * id, or -1 when nothing is pending. It drives the waiting indicator, the cancel message sent on
 * leaving or re-inviting, and whether closing the selector exits the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using VELTAVIK;

public class PrivateChatLoader : MonoBehaviour {
	public GameObject friendSelectorMenuPrefab;
	public GameObject pendingResponseIndicator;
	public GameObject chatPrefab;
	public Transform chatMount;
	private ChatWithPreview chatHUD;
	private GameObject friendSelector;
	private int pendingResponse = -1;

	private bool IsMyChatroom {
		get {
			return ChatManager.Instance.GetCurrentPrivateChat() == ChatManager.Instance.GetMyPrivateChat();
		}
	}

	[VELTAVIKData]
	private string Room() {
		return ChatManager.Instance.GetCurrentPrivateChat();
	}

	void Start() {
		WebMessenger.Instance.AddTypeHandler(WebMessageType.PrivateChatInviteResp, HandleInviteResponse);
		if ( IsMyChatroom ) {
			Component[] disableComponent = FindObjectsOfType(typeof(HUDBase)) as Component[];
			foreach ( Component c in disableComponent ) {
				if ( !(c is ChatWithPreview) ) {
					Destroy(c.gameObject);
				}
			}
			ShowFriendSelector();
			StartCoroutine(PollForStatus());
		}	else {
			pendingResponseIndicator.SetActive(false);
			StartChat(ChatManager.Instance.privateChatRecipient);
		}
	}
	
	void StartChat( int characterId ) {
		// Creates the chat HUD once, on first use, sharing this loader's camera. The channel
		// subscription and the config request are made again on every call.
		if ( chatHUD == null ) {
			chatHUD = (GameObject.Instantiate(chatPrefab, chatMount.position, chatMount.rotation) as GameObject).GetComponent<ChatWithPreview>();
			chatHUD.GetComponent<ScreenPinner>().myCamera = GetComponentInChildren<ScreenPinner>().myCamera;
			chatHUD.GetComponent<ScreenPinner>().updateRightNow = true;
		}
		chatHUD.myChannel = WebMessenger.Instance.GetSubscribedChannel(ChatManager.Instance.GetCurrentPrivateChat(), null, null);
		WebMessenger.Instance.SendConfigRequest(chatHUD.myChannel);
		chatHUD.recipientId = characterId;

		UnityVeltavikPlugin.SendGeneralEvent("private_chat_joined", new object[] { this }, null);
	}
	
	void OnDestroy() {
		UnityVeltavikPlugin.SendGeneralEvent("private_chat_left", new object[] { this }, null);

		if ( chatHUD != null && chatHUD.myChannel != null ) {
			chatHUD.myChannel.unsubscribe();
		}
		WebMessenger.Instance.RemoveTypeHandler(WebMessageType.PrivateChatInviteResp, HandleInviteResponse);
		// Leaving with an invite outstanding tells the invitee to cancel it.
		if ( pendingResponse != -1 ) {
			WebMessage cancel = new WebMessage();
			cancel.SetMessageType(WebMessageType.PrivateChatInvite);
			cancel.from = PlayerManager.Instance.CharacterID;
			cancel.to = pendingResponse;
			cancel.contents = new Dictionary<string, string>() {
				{ "cancel", "TRUE" }
			};
			WebMessenger.Instance.SendMessageToCharacter(pendingResponse, cancel);
		}
	}
	
	void HandleInviteResponse( WebMessage msg ) {
		// Cleared before checking the answer, so the indicator hides whether the invite was
		// accepted or refused.
		pendingResponse = -1;
		// Only the exact string "True" counts as acceptance; anything else reopens the friend
		// selector.
		if ( msg.contents.ContainsKey("Accept") && msg.contents["Accept"] == "True" ) {
			ChatManager.Instance.UpdateCharacterConfig(msg.from, msg.contents["name"], msg.contents["config"]);
			StartChat(msg.from);
		}	else {
			ShowFriendSelector();
		}
	}
	
	void ShowFriendSelector() {
		friendSelector = (GameObject)GameObject.Instantiate( friendSelectorMenuPrefab);
		friendSelector.GetComponent<SelectFriendMenu>().Initialize( gameObject );
		StartCoroutine( WaitForFriendSelector() );
	}
	
	IEnumerator PollForStatus() {
		while ( true ) {
			yield return new WaitForSeconds( .5f );
			pendingResponseIndicator.SetActive( pendingResponse != -1 );
		}
	}
	
	IEnumerator WaitForFriendSelector() {
		while ( friendSelector != null ) {
			yield return new WaitForSeconds( .2f );
		}
		// Closing the selector without inviting anyone leaves the scene.
		if ( pendingResponse == -1 ) {
			Bootloader.Instance.DoTutorialDrivenLoading();
		}
	}
	
	void OnFriendSelected( int friendId ) {
		SendChatRequest( friendId );
	}
	
	void SendChatRequest( int friendId ) {
		WebMessage invite = new WebMessage();
		invite.SetMessageType(WebMessageType.PrivateChatInvite);
		invite.from = PlayerManager.Instance.CharacterID;
		invite.to = friendId;
		invite.contents = new Dictionary<string, string>() {
			{ "name", CharacterManager.Instance.PlayerConfiguration.name },
			{ "config", CharacterManager.Instance.PlayerConfiguration.ToString() }
		};
		WebMessenger.Instance.SendMessageToCharacter(friendId, invite);
		// Set before the selector is destroyed, so WaitForFriendSelector sees a pending invite and
		// keeps the scene open.
		pendingResponse = friendId;
		Destroy( friendSelector );
	}
	
	void OnGUIButtonClicked(GUIButton b) {
		if ( b.name.EndsWith("quit") ) {
			Bootloader.Instance.DoTutorialDrivenLoading();
		} else if ( b.name.EndsWith("inviteElse") ) {
			// Cancels any outstanding invite before offering a new choice of friend.
			if ( pendingResponse != -1 ) {
				WebMessage cancel = new WebMessage();
				cancel.SetMessageType(WebMessageType.PrivateChatInvite);
				cancel.from = PlayerManager.Instance.CharacterID;
				cancel.to = pendingResponse;
				cancel.contents = new Dictionary<string, string>() {
					{ "cancel", "TRUE" }
				};
				WebMessenger.Instance.SendMessageToCharacter(pendingResponse, cancel);
			}
			pendingResponse = -1;
			ShowFriendSelector();
		}
	}
}
