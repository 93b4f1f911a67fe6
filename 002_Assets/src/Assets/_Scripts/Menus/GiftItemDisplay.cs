/*
 * Shows one giftable item card: its title and icon, the sender's avatar for a received gift, and
 * which of the send, unlock and request-list buttons apply. Clicks go up the hierarchy through
 * SendMessageUpwards, carrying the item or the gift. Unlock is the exception: it spends gems or
 * attempts a purchase, then redraws the card.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class GiftItemDisplay : MonoBehaviour {
	/// <summary>
	/// A fixed price for send permission, separate from the item's own gemCost shown on the
	/// level-restricted path.
	/// </summary>
	public const int ITEM_UNLOCK_GEM_COST = 10;
	public GUIButton sendButton;
	public GUIButton takeButton;
	public GUIButton unlockButton;
	
	public GUIButton requestListButton;
	
	public TextProcessor unlockCost;
	public TextProcessor itemTitle;
	public Renderer itemIcon;
	public GameObject levelRestrictionBanner;
	public TextProcessor levelRestrictionText;
	public TextProcessor senderNameText;
	
	public GameObject playerIconMountPoint;
	public bool purchaseGoesToPermissions;
	
	private Item myItem;
	private GiftedItem myGift;
	
	public void OnSetGift(GiftedItem gift) {
		SetSender(gift.sender_id);
		OnDisplayItem(gift.giftItem);
		// myGift is set only here, so the take button does nothing on cards filled through
		// OnDisplayItem alone.
		myGift = gift;
	}
	
	public void SetSender(int senderId) {
		Friend sender = FriendsManager.Instance.GetFriend(senderId);
		// An unknown sender gets no avatar and no name.
		if(sender != null) {
			GameObject pc = CharacterManager.GetAvatar(sender.characterConfig);
			pc.transform.position = playerIconMountPoint.transform.position;
			pc.transform.parent = playerIconMountPoint.transform;
			if(senderNameText != null) {
				senderNameText.OnSetText(sender.characterConfig.name);	
			}
		}
	}
	
	public void OnDisplayItem(Item toDisplay) {
		itemTitle.OnSetText(toDisplay.name);
		itemIcon.material.mainTexture = toDisplay.GetIcon();
		// With a level banner, sending is allowed at or above the item's level or with permission.
		// For example, level 4 against restriction 5 with no permission shows "5" and hides send.
		// Without a banner, owning at least one copy or holding permission allows it.
		if(levelRestrictionBanner != null) {
			if(PlayerManager.Instance.CurrentLevel >= toDisplay.levelRestriction || GiftManager.Instance.CheckSendPermissionForItem(toDisplay.name)) {
				Destroy(levelRestrictionBanner);
				Destroy(unlockButton.gameObject);
				if(sendButton != null) {
					sendButton.gameObject.SetActiveRecursively(true);
				}
			} else {
				levelRestrictionText.OnSetText(toDisplay.levelRestriction.ToString());
				unlockCost.OnSetText(toDisplay.gemCost.ToString());
				if(sendButton != null) {
					sendButton.gameObject.SetActiveRecursively(false);
				}
			}
		} else if(unlockButton != null) {
			if(InventoryManager.Instance.GetQuantityOfInventoryItem(toDisplay) > 0 || GiftManager.Instance.CheckSendPermissionForItem(toDisplay.name)) {
				Destroy(unlockButton.gameObject);
				if(sendButton != null) {
					sendButton.gameObject.SetActiveRecursively(true);
				}
			} else {
				if(sendButton != null) {
					sendButton.gameObject.SetActiveRecursively(false);
				}
				unlockCost.OnSetText(ITEM_UNLOCK_GEM_COST.ToString());
			}
		}
		
		if(requestListButton != null) {
			List<Item> reqList = RequestList.Instance.GetRequestList();
			// The button shows only while the list has room and does not already contain this
			// item.
			if(reqList.Count < RequestList.Instance.listCapacity && !reqList.Contains(toDisplay)) {
				requestListButton.gameObject.SetActiveRecursively(true);	
			} else {
				requestListButton.gameObject.SetActiveRecursively(false);	
			}
		}
		
		// Stored last. The click handlers act on this item.
		myItem = toDisplay;
	}
	
	public void OnGUIButtonClicked(GUIButton b) {
		if(b == requestListButton) {
			MenuButtonClickSound.playButtonSound();
			TutorialManager.Instance.OnClearOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialTwo);
			SendMessageUpwards("OnRequestListChanged", myItem);
		} else if(b == sendButton) {
			MenuButtonClickSound.playButtonSound();
			SendMessageUpwards("OnSendGiftItem", myItem);
		} else if(b == takeButton) {
			MenuButtonClickSound.playButtonSound();
			if(myGift != null) {
				SendMessageUpwards("OnTakeGiftItem", myGift);
			}
		} else if(b == unlockButton) {
			MenuButtonClickSound.playButtonSound();

			// In permission mode, ITEM_UNLOCK_GEM_COST is deducted and permission is granted.
			// Otherwise the player manager attempts the purchase. A success redraws the card so
			// the send button appears, and a failure opens the buy menu.
			if(purchaseGoesToPermissions) {
				if(PlayerManager.Instance.Gems >= ITEM_UNLOCK_GEM_COST) {
					PlayerManager.Instance.Gems -= ITEM_UNLOCK_GEM_COST;
					GiftManager.Instance.AddSendPermissionForItem(myItem.name);
					OnDisplayItem(myItem);
				} else {
					Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
				}
			} else {
				bool didUnlock = PlayerManager.Instance.OnAttemptItemPurchase(myItem);
				if(didUnlock) {
					OnDisplayItem(myItem);
				} else {
					Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
				}
			}
		}
	}
}
