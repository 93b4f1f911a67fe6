// Written for the missing FriendCardDisplay from its callers: one friend, friend request or suggested friend in the friends menu, with its buttons.
using UnityEngine;

/// <summary>
/// Fills one card from a Friend and sets its buttons for the card's state. Clicks arrive as
/// OnGUIButtonClicked and are told apart by the end of the pressed button's name.
/// </summary>
public class FriendCardDisplay : MonoBehaviour
{
	public GameObject friendIconMountPoint;
	public TextProcessor friendName;
	public TextProcessor friendLevel;
	public TextProcessor statusText;
	public GameObject acceptButton;
	public GameObject declineButton;
	public GameObject addButton;

	protected Friend myFriend;

	public void OnDisplayFriend(Friend friend)
	{
		myFriend = friend;
		if (friendName != null)
		{
			// The character id is shown when no configuration came with the friend.
			friendName.OnSetText(friend.characterConfig != null ? friend.characterConfig.name : friend.characterId.ToString());
		}
		if (friendLevel != null)
		{
			friendLevel.OnSetText(friend.GetLevel().ToString());
		}
		if (friendIconMountPoint != null && friend.characterConfig != null)
		{
			GameObject icon = CharacterManager.GetAvatar(friend.characterConfig);
			// The avatar is moved to the mount point before being parented, so it keeps that world
			// position under the mount.
			icon.transform.position = friendIconMountPoint.transform.position;
			icon.transform.parent = friendIconMountPoint.transform;
		}
	}

	/// <summary>
	/// Only a received request shows accept and decline; the other two states hide all three
	/// buttons and differ only in their status text.
	/// </summary>
	public void OnDisplayReceivedRequest()
	{
		ShowButtons(true, true, false, "WANTS TO BE FRIENDS");
	}

	public void OnDisplayEstablishedFriend()
	{
		ShowButtons(false, false, false, "FRIEND");
	}

	public void OnDisplaySentRequest()
	{
		ShowButtons(false, false, false, "REQUEST SENT");
	}

	private void ShowButtons(bool accept, bool decline, bool add, string status)
	{
		SetActive(acceptButton, accept);
		SetActive(declineButton, decline);
		SetActive(addButton, add);
		if (statusText != null)
		{
			statusText.OnSetText(status);
		}
	}

	private static void SetActive(GameObject button, bool active)
	{
		if (button != null)
		{
			button.SetActive(active);
		}
	}

	protected virtual void OnGUIButtonClicked(GUIButton b)
	{
		// Clicks before OnDisplayFriend has run are ignored.
		if (myFriend == null)
		{
			return;
		}
		MenuButtonClickSound.playButtonSound();
		if (b.name.EndsWith("accept") || b.name.EndsWith("decline"))
		{
			bool accept = b.name.EndsWith("accept");
			WebRequestManager.Instance.SendFriendRequestResponse(myFriend.characterId, accept, OnServerAnswered);
			if (accept)
			{
				// The friend is added locally at once without waiting for the server, and
				// OnServerAnswered later fetches every list again.
				FriendsManager.Instance.AddFriend(myFriend);
			}
			// Whichever answer is given, the card goes away straight after it is sent.
			Destroy(gameObject);
		}
		else if (b.name.EndsWith("add"))
		{
			WebRequestManager.Instance.SendFriendRequest(myFriend.characterId, OnServerAnswered);
			// Hiding the add button stops this card from sending the request twice, while the card
			// itself stays.
			SetActive(addButton, false);
		}
	}

	private void OnServerAnswered(string response)
	{
		// The response text is not read; the three lists are fetched again whatever the server
		// answered.
		FriendsManager.Instance.RefreshFriends();
	}
}
