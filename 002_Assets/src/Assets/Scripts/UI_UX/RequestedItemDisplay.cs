using UnityEngine;
using System.Collections.Generic;

//helper class for requested items.  Returned from the request manager and set on a button
public class RequestedItemDisplay : MonoBehaviour
{
	public GUIButton sendButton;
	public TextProcessor itemTitle;
	public Renderer itemIcon;
	public GameObject giftSentPopup;
	
	
	public GameObject levelRestrictionBanner;
	public TextProcessor levelRestrictionText;
	
	
	// can be blank on other screens
	public TextProcessor senderNameText;
	
	public GameObject playerIconMountPoint;
	
	public bool purchaseGoesToPermissions =false;
	private Friend myFriend;
	private GiftedItem myGift;
	
	private GameObject menu;
	
	// called from GetRequests callback in gift request manager
	public void OnSetGift(GiftedItem gift, GameObject toNotify)
	{
		// The sender is resolved before the item is shown. An unknown sender leaves the icon and
		// name empty.
		SetSender(gift.sender_id);
		
		// if we were given the gift, that is the item we display
		OnDisplayItem(gift.giftItem);		
		myGift = gift;
		
		// notify about clicks and sending gift
		menu = toNotify;
	}
	
	public void SetSender(int senderId)
	{
		myFriend = FriendsManager.Instance.GetFriend(senderId);
		
		// fill in the icon and texts
		if(myFriend != null)
		{
			GameObject playerIcon = CharacterManager.GetAvatar(myFriend.characterConfig);
			playerIcon.transform.position = playerIconMountPoint.transform.position;
			playerIcon.transform.parent = playerIconMountPoint.transform;
			
			if(senderNameText != null)
				senderNameText.OnSetText(myFriend.characterConfig.name);
		}
	}
	
	
	public void OnDisplayItem(Item toDisplay)
	{
		
		itemTitle.OnSetText(toDisplay.name);
		itemIcon.material.mainTexture = toDisplay.GetIcon();
		
		// The send button starts hidden. Only the checks below turn it back on.
		sendButton.gameObject.SetActiveRecursively(false);
		
		if(levelRestrictionBanner != null)
		{//store items only true when this exists
			// Store mode: sending is allowed when the player level reaches the item's restriction
			// or a send permission exists. Otherwise the banner stays and shows the required
			// level.
			if(PlayerManager.Instance.CurrentLevel >= toDisplay.levelRestriction
				|| GiftManager.Instance.CheckSendPermissionForItem(toDisplay.name))
			{
				Destroy(levelRestrictionBanner);
				sendButton.gameObject.SetActiveRecursively(true);
			}
			else
				levelRestrictionText.OnSetText(toDisplay.levelRestriction.ToString());
		}
		else
			if(InventoryManager.Instance.GetQuantityOfInventoryItem(toDisplay) > 0 ||
			   GiftManager.Instance.CheckSendPermissionForItem(toDisplay.name))
				sendButton.gameObject.SetActiveRecursively(true);
	}
	
	private void OnGiftSent(int friendId)
	{
		
		// The token is spent only in the success callback, not when the request is made.
		GiftManager.Instance.GiftTokenCount--;

		// increment achievemnet
		AchievementSystem.Instance.IncrementAchievementBlock(22, 1, 5);
		
		// tell the user that something just happened
		Instantiate(giftSentPopup);

        Debug.Log("Sent gift to: " + friendId);
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("friendID", friendId);
        UnityVeltavikPlugin.SendGeneralEvent("gift_sent", eventParams);


        // The menu hears about the gift only after the friends' request lists are refreshed.
        // RequireReceiver makes Unity log an error if the menu lacks an OnRequestedGiftSent
        // handler.
        RequestList.Instance.UpdateFriendsRequestLists(
			delegate()
			{
				if(menu != null)
				{
					menu.SendMessage("OnRequestedGiftSent", this.gameObject, SendMessageOptions.RequireReceiver);
				}
			}
		);
	}
	
	public void OnGUIButtonClicked(GUIButton b)
	{			
		if(b.name == "btn_send")
		{
			MenuButtonClickSound.playButtonSound();
			
			// Tokens are checked before any request. With none left, the limit popup opens
			// instead.
			if(GiftManager.Instance.GiftTokenCount > 0)
			{
				WebRequestManager.Instance.SendGift(myFriend.characterId, myGift.giftItem.name,
					(x) => OnGiftSent(myFriend.characterId)
				);
			
				// get rid of this item
				Destroy(b.gameObject);
			}
			else
				Instantiate(Resources.Load("Menus/GiftMenu/GiftLimitExceeded") as GameObject);
		}
	}
}
