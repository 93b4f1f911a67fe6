// Written for the missing ChatDisplay from its callers: one public chat room in the chat menu; a click joins its lobby.
using UnityEngine;
using System.Collections.Generic;

public class ChatDisplay : MonoBehaviour
{
	public TextProcessor roomName;
	public TextProcessor occupancy;
	public string lobbySceneName = "Chat Lobby";

	private int roomIndex;
	private string channelName;
	private int chatterCount;
	private int roomCapacity;
	private List<int> roomChatters;
	private bool joining;

	/// <summary>
	/// The room label is 1-based (index 0 shows "ROOM 1") and occupancy reads like "3/10". A null
	/// chatter list becomes an empty one, so OnJoined can always copy it.
	/// </summary>
	public void Init(int index, string name, int count, int capacity, List<int> chatters)
	{
		roomIndex = index;
		channelName = name;
		chatterCount = count;
		roomCapacity = capacity;
		roomChatters = chatters ?? new List<int>();
		if (roomName != null)
		{
			roomName.OnSetText("ROOM " + (index + 1));
		}
		if (occupancy != null)
		{
			occupancy.OnSetText(count + "/" + capacity);
		}
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		// joining stops repeat clicks while a subscription is pending. Only a failure clears it
		// again.
		if (joining || string.IsNullOrEmpty(channelName))
		{
			return;
		}
		MenuButtonClickSound.playButtonSound();
		// The full check uses the counts passed to Init, which are not refreshed here.
		if (chatterCount >= roomCapacity)
		{
			DeviceExtensions.DisplaySystemMessage("Room Full", "This chat room is full. Please try another one.");
			return;
		}
		joining = true;
		WebMessenger.Instance.GetSubscribedChannel(channelName, OnJoined, OnJoinFailed);
	}

	private void OnJoined(Cometd.Bayeux.Client.IClientSessionChannel channel)
	{
		// The lobby and a copy of its chatter list go into ChatManager before the ChatHUD is
		// requested and the lobby scene is loaded. EnterRoom then goes up the parent chain, and no
		// error occurs if nothing handles it.
		ChatManager.Instance.SetCurrentLobby(channelName);
		ChatManager.Instance.chattersOnJoin = new List<int>(roomChatters);
		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.ChatHUD);
		SceneManager.Instance.OnLoadScene(lobbySceneName, true, false, true);
		SendMessageUpwards("EnterRoom", SendMessageOptions.DontRequireReceiver);
	}

	private void OnJoinFailed(string error)
	{
		joining = false;
		Debug.LogError("Failed to join chat room " + channelName + ": " + error);
	}
}
