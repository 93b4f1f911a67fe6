using UnityEngine;
using System.Collections.Generic;
using VELTAVIK;

public class SendGiftMenu : MonoBehaviour {
	
	public Renderer giftItemIcon;
	public TextProcessor giftItemNameText;
	public Scroller scroller;
	public FriendIconDisplay displayPrefab;
	public GameObject giftSentPopup;
	
	public GUIButton inviteFriendsButton;

	
	[VELTAVIKData]
	private Item itemToSend;
	
	GameObject toNotify;
	
	public void Initialize(Item toSend, GameObject toNotify)
	{
		giftItemIcon.material.mainTexture = toSend.GetIcon();
		giftItemNameText.OnSetText(toSend.name);
		
		itemToSend = toSend;
		
		this.toNotify = toNotify;
		
		// fill the scroller with friends
		foreach(Friend f in FriendsManager.Instance.MyFriends())
		{
			// Friends who cannot receive a gift are left off the list and logged.
			if(GiftManager.Instance.CanGiftToFriend(f.characterId))
			{
				FriendIconDisplay display = Instantiate(displayPrefab) as FriendIconDisplay;
				
				display.OnDisplayFriend(
					f
				);
				
				scroller.OnAddEntry(display.gameObject);
			}
			else
			{
				Debug.LogWarning("Cannot gift to friend " + f.characterId);
			}
			
		}
		
	}
	
	/// <summary>
	/// Raises the GU ibutton clicked event.  this one is for gifting the token
	/// to send anywhere
	/// </summary>
	/// <param name='b'>
	/// B.
	/// </param>
	public void OnGUIButtonClicked(GUIButton b)
	{
		
		if(b.name == "btn_X")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(this.gameObject);
		}else if(b.name == "btn_InviteFriends")
		{
			MenuButtonClickSound.playButtonSound();
			SocialNetworking.FacebookMgr.InviteFriends();
		}
	}
	
	private void OnGiftSent(int friendId)
	{
		// Token count, pending friend and achievement change only after the send succeeds.
		GiftManager.Instance.GiftTokenCount--;

		// register gift pending
		GiftManager.Instance.AddPendingFriendID(friendId);

		// achievement!
		AchievementSystem.Instance.IncrementAchievementBlock(22, 1, 5);

		// tell the buy/quest menus about it
		if(toNotify != null)
		{
			// DontRequireReceiver lets the buy and quest menus ignore this message.
			toNotify.SendMessage("OnGiftSent", SendMessageOptions.DontRequireReceiver);
		}

		// tell the user that something just happened
		Instantiate(giftSentPopup);
		
        // The same event goes to two analytics paths. The Flurry map takes string values, the
        // other takes objects.
        Dictionary<string, string> eventMap = FlurryDictionaryCreator.createFlurryDictionary();
        eventMap.Add("friendID", friendId.ToString());
        eventMap.Add("itemToSend", itemToSend.name);

        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("friendID", friendId);
        eventParams.Add("itemType", itemToSend.name);
        UnityVeltavikPlugin.SendGeneralEvent("gift_sent", eventParams);

        FlurryAndroid.logEvent("gift_sent", eventMap, false);

        // The callback can arrive after the menu was closed. Unity's overloaded null check skips
        // Destroy on an object that is already destroyed.
        if (this != null && gameObject != null)
		    Destroy(gameObject);
	}
	
	public void OnFriendClicked(int friendId)
	{
		Debug.Log("Sending gift request to friend " + friendId);
		
		// pass this friend into the catalog gift loader
		WebRequestManager.Instance.SendGift(friendId, itemToSend.name, (x) => OnGiftSent(friendId));
	}
}
