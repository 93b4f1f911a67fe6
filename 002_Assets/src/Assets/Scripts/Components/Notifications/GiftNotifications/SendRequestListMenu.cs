/*
 * Lets the player pick a friend to receive their request list. Initialize must get a non-empty
 * list: it shows the first item, stores every item name and fills the scroller with one icon per
 * friend. OnFriendClicked sends the stored names to the chosen friend. The two handlers show a
 * success or failure popup, and the success one also logs an analytics event with the friend's id.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using static SocialNetworking;

public class SendRequestListMenu : MonoBehaviour {

    public Renderer giftItemIcon;
    public TextProcessor giftItemNameText;
    public Scroller scroller;
    public FriendIconDisplay displayPrefab;
    public GameObject requestListSentSuccessPopup;
    public GameObject requestListSentFailedPopup;
    public GUIButton inviteFriendsButton;
    /// <summary>
    /// Item names, not items, are what the request sends; Initialize appends to this list and
    /// nothing clears it.
    /// </summary>
    List<string> itemsToSend = new List<string>(); 
	
    public void Initialize (List<Item> toSend) {
        giftItemIcon.material.mainTexture = toSend[0].GetIcon();
        giftItemNameText.OnSetText(toSend[0].name);
        foreach (Item item in toSend)
        {
            itemsToSend.Add(item.name);
        }
        foreach (Friend f in FriendsManager.Instance.MyFriends())
        {
            FriendIconDisplay friendDisplay = (FriendIconDisplay)Instantiate(displayPrefab);
            friendDisplay.OnDisplayFriend(f);
            scroller.OnAddEntry(friendDisplay.gameObject);
            
        }
	}
    public void OnGUIButtonClicked(GUIButton b)
    {
        if(b.name == "btn_X"){
            MenuButtonClickSound.playButtonSound();
            Destroy(gameObject);	
        }
        else if(b.name == "btn_InviteFriends"){
            MenuButtonClickSound.playButtonSound();
            SocialNetworking.FacebookMgr.InviteFriends();
        }
    }
    void OnRequestListSentSuccess(int friendId){
        Instantiate(requestListSentSuccessPopup);
        Debug.Log("Sent Request List to: " + friendId);
        string eventName = "request_list_sent";
        Dictionary<string, object> values = new Dictionary<string, object>(); 
        values.Add("friendID", friendId);
        UnityVeltavikPlugin.SendGeneralEvent(eventName, values);
    }

    void OnRequestListSentFailed(string error)
    {
        Instantiate(requestListSentFailedPopup);
    }
    public void OnFriendClicked(int friendId)
    {
        // The success lambda ignores its argument and captures friendId, so the event records who
        // received the list.
        WebRequestManager.Instance.SendGiftRequest(friendId, itemsToSend, x=> { OnRequestListSentSuccess(friendId); }, OnRequestListSentFailed);
    }
}
