/*
 * Drives the gifts popup, which has three tabs: pending gifts received, friends' requests, and
 * giftable clues that can be sent or added to the player's request list. Start sets the title,
 * refreshes friends' requests, the token counter and the request-list slots, then may queue
 * one-off tutorials. Buttons are dispatched by GameObject name. Each tab change records its name
 * in currentTabName, so that after any data change (slot removed, item added, gift taken or sent)
 * the same tab can be re-entered through OnSwitchToTab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SendReceiveGiftMenu : ButtonMenu {

	public GameObject myGiftsPrefab;
    public GameObject friendRequestPrefab;
    public GameObject sendCluesPrefab;
   
   
    public Renderer[] requestListIcons;
    public GUIButton[] requestListButtons;
    public TextProcessor giftTokenText;
   
    
    /// <summary>
    /// Starts as the menu title, then holds the last name passed to OnSwitchToTab; handlers pass it
    /// back to redraw whichever tab is open.
    /// </summary>
    private string currentTabName;
								
	// Use this for initialization
	protected override void Start () {	
        menuTitle = "GIFTS MENU";
        currentTabName = menuTitle;
		base.Start();
		titleText.OnSetText(menuTitle);
        RequestList.Instance.UpdateFriendsRequestLists(null);
        UpdateGiftTokenDisplay();
        RefreshRequestListDisplay();
        if (TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.GiftsMenuTutorial))
        {
            TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new UnityEngine.Vector3(0, 0, 0),
                "The Gifts menu lets you request help from your friends and respond to their requests for assistance. To send a Gift you will need to find or unlock it. Be sure to check out requests your friends have sent to you!",
                false,
                "Trick",
                OneOffTutorials.GiftsMenuTutorial);
        }
        if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialOne))
        {
            StartCoroutine(handleRequstListTutorial());
        }
	}
    /// <summary>
    /// Waits half a second, then polls every 0.1s until no more than one popup is open. It maps the
    /// tab_sendClues button from popup-camera screen space into HUD world space, removes the HUD's
    /// vertical offset, and divides by the ratio of the orthographic sizes. For example, a HUD size
    /// of 10 over a popup size of 5 halves the position.
    /// </summary>
    private IEnumerator handleRequstListTutorial()
    {
        yield return new WaitForSeconds(0.5f);
        while (PopupManager.Instance.GetCurrentPopupCount() > 1)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Transform trans = GameObject.Find("tab_sendClues").transform;
        Vector3 pos = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(PopupManager.Instance.GetActivePopupCamera().WorldToScreenPoint(trans.position));
        pos -= new Vector3(0, HUDBase.Instance.transform.position.y, 0);
        pos /= HUDBase.Instance.HUDCamera.orthographicSize / PopupManager.Instance.GetActivePopupCamera().orthographicSize;

        TutorialManager.Instance.OnSpawnTutorial(pos, new Vector3(2, 5, 1), 0, 50, new Vector3(150, 0, 0),
           "To add an item to your request list first open up the Send Clues tab.",
           false, false, true,
           OneOffTutorials.GiftingRequestListTutorialOne,
           "Trick");
    }

    IEnumerable<GiftedItem> GetReceivableItems()
    {
        return GiftManager.Instance.GetPendingGifts();
    }

    IEnumerable<Item> GetGiftableItems()
    {
        return DefinitionLoader.Instance.GetItemsOfType(ItemType.Trinket).Where(x => x.giftable);
    }

    /// <summary>
    /// Lazily filtered, so the definitions are re-queried on each enumeration.
    /// </summary>
    IEnumerable<Item> GetGiftableClues()
    {
        return DefinitionLoader.Instance.GetItemsOfType(ItemType.Clue).Where(x => x.giftable);
    }

    protected override void OnSwitchToTab(string tabName)
    {
        currentTabName = tabName;
        base.OnSwitchToTab(tabName);
        UpdateGiftTokenDisplay();
    }

    /// <summary>
    /// Builds one scroller entry per record from the prefab matching the tab.
    /// </summary>
    protected override void PopulateScroller(string tabName)
    {
        if (tabName == "MY GIFTS")
        {
            Debug.Log("My gift count " + GetReceivableItems().ToList().Count);

            foreach (GiftedItem item in GetReceivableItems())
            {
                GameObject go = (GameObject)Instantiate(myGiftsPrefab);
                GiftItemDisplay display = go.GetComponent<GiftItemDisplay>();
                display.OnSetGift(item);
                currentScroller.OnAddEntry(display.gameObject);
            }
        }

        else if(tabName == "FRIEND REQUESTS"){
            
            foreach (GiftRequestResponse request in RequestList.Instance.GetFriendsRequestLists())
            {
                GameObject go  = (GameObject)Instantiate(friendRequestPrefab);
                RequestedItemDisplay display = go.GetComponent<RequestedItemDisplay>();
                // A friend's request is wrapped in a temporary GiftedItem made from its item name
                // and character id, and this menu's GameObject is handed to the display.
                var tempGift = new GiftedItem(request.item_name, request.character_id); 
                display.OnSetGift(tempGift, this.gameObject);
                currentScroller.OnAddEntry(display.gameObject);
            }
        }
        else
        {
            List<Item> items = new List<Item>(GetGiftableClues());
            foreach (Item item in items)
            {
                GameObject go = (GameObject)Instantiate(sendCluesPrefab);
                GiftItemDisplay display = go.GetComponent<GiftItemDisplay>();
                display.OnDisplayItem(item);
                currentScroller.OnAddEntry(display.gameObject);
            }

            // Started on every population of the clue tab; the tutorial check inside keeps it
            // one-off.
            StartCoroutine(SecondRequestTutorial());
		}
	}

    IEnumerator SecondRequestTutorial()
    {
        // Reaching the clue tab completes the first request-list tutorial. The wait to end of
        // frame lets the freshly added entries exist before the lookup below.
        TutorialManager.Instance.OnClearOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialOne);
        yield return new WaitForEndOfFrame();
        if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialTwo))
        {
            GameObject go = GameObject.Find("0/btn_request");
            // If no btn_request child of an object named 0 exists, the coroutine ends without a
            // tutorial.
            if (go == null) yield break;
            Vector3 pos = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(PopupManager.Instance.GetActivePopupCamera().WorldToScreenPoint(go.transform.position));
            pos -= new Vector3(0, HUDBase.Instance.transform.position.y, 0);
            pos /= HUDBase.Instance.HUDCamera.orthographicSize / PopupManager.Instance.GetActivePopupCamera().orthographicSize;
            TutorialManager.Instance.OnSpawnTutorial(pos, new Vector3(.5f, .5f, .5f), 0, 50, new Vector3(-200, 0, 0),
               "Next click on one of the checkmark buttons to add an item to your request list.",
               false, false, true,
               OneOffTutorials.GiftingRequestListTutorialTwo,
               "Trick");
        }
    }
    /// <summary>
    /// Unmatched names fall through to the base menu. A tab_ button with an unknown name only plays
    /// the click sound.
    /// </summary>
    protected override void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_close")
        {
            MenuButtonClickSound.playButtonSound();
            // Player state is saved before the menu destroys itself.
            PlayerStateManager.Instance.Save();
            Destroy(gameObject);
        }
        else if(b.name.StartsWith("tab_"))
        {
            if (b.name == "tab_myGifts")
            {
                OnSwitchToTab("MY GIFTS");
            }
            else if(b.name == "tab_friendRequests")
            {
                OnSwitchToTab("FRIEND REQUESTS");
            }
            else if(b.name == "tab_sendClues"){
                OnSwitchToTab("SEND CLUES");
            }
            MenuButtonClickSound.playButtonSound();
        }
        else if(b.name.StartsWith("btn_miniX"))
        {
            MenuButtonClickSound.playButtonSound();
            // Slot order matches request-list order because RefreshRequestListDisplay fills slots
            // by index, so the button's array position is the item's index; a button not in the
            // array yields -1.
            int ind = System.Array.IndexOf(requestListButtons, b);
            RequestList.Instance.RemoveItemAt(ind);
            RefreshRequestListDisplay();
            // Re-entering the current tab lets its entries reflect the shortened list.
            OnSwitchToTab(currentTabName);
        }
        else if(b.name == "btn_share")
        {
            MenuButtonClickSound.playButtonSound();
            List<Item> items = RequestList.Instance.GetRequestList();
            // An empty request list only plays the sound.
            if (items.Count > 0)
            {
                OnSendRequestList(items);
            }
        }
        else if(b.name == "btn_back"){
            EnableTabs();
        }
        else
        {
            base.OnGUIButtonClicked(b);
        }
    }
    
   
    public void UpdateGiftTokenDisplay()
    {
        int tokenCount = GiftManager.Instance.giftTokenGrantAmount;
        // Shown as grant minus GiftTokenCount over grant; with a grant of 5 and GiftTokenCount 3
        // the text reads "2/5".
        int currentTokenCount = tokenCount - GiftManager.Instance.GiftTokenCount;
        giftTokenText.OnSetText(string.Format("{0}/{1}", currentTokenCount, tokenCount));
    }

    /// <summary>
    /// The arrays must hold at least listCapacity slots and the list must not exceed it. With
    /// capacity 5 and 2 items, slots 0–1 show icons and buttons, and slots 2–4 are cleared and
    /// hidden.
    /// </summary>
    public void RefreshRequestListDisplay()
    {
        List<Item> requestListItems = RequestList.Instance.GetRequestList();
            
        int i = 0;
        for (; i < requestListItems.Count; i++)
        {
            requestListIcons[i].gameObject.SetActive(true);
            requestListIcons[i].material.mainTexture = requestListItems[i].GetIcon();
            // Only inactive buttons are re-enabled, so slots already shown are left untouched.
            if (!requestListButtons[i].gameObject.activeInHierarchy)
            {
                requestListButtons[i].gameObject.SetActiveRecursively(true);
                requestListButtons[i].enable();
            }
        }
        for (; i < RequestList.Instance.listCapacity; i++)
        {
            requestListIcons[i].material.mainTexture = null;
            requestListIcons[i].gameObject.SetActive(false);
            requestListButtons[i].gameObject.SetActiveRecursively(false);
        }
    }
    public void OnRequestListChanged(Item toRequest)
    {
        RequestList.Instance.AddItem(toRequest);
        RefreshRequestListDisplay();
        OnSwitchToTab(currentTabName);
    }
    public void OnSendGiftItem(Item toSend)
    {
        // Sending needs GiftTokenCount above zero; otherwise the limit popup appears instead. The
        // counter is refreshed either way.
        if (GiftManager.Instance.GiftTokenCount > 0)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Menus/GiftMenu/SendGiftMenu"));
            SendGiftMenu sgm = go.GetComponent<SendGiftMenu>();
            // Receives this menu's GameObject along with the item.
            sgm.Initialize(toSend, this.gameObject);
        }
        else
        {
            Instantiate(Resources.Load("Menus/GiftMenu/GiftLimitExceeded") as GameObject);
        }
        UpdateGiftTokenDisplay();
    }
    void OnSendRequestList(List<Item> itemsToSend)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Menus/GiftMenu/SendRequestListMenu"));
        SendRequestListMenu srlm = go.GetComponent<SendRequestListMenu>();
        srlm.Initialize(itemsToSend);
    }
   
    public void OnGiftSent()
    {
        UpdateGiftTokenDisplay();  
    }

    public void OnRequestedGiftSent(GameObject giftDisplay)
    {
        // The old entries are cleared and the scroller updated before the tab is rebuilt.
        currentScroller.OnClearEntries();
        currentScroller.OnUpdate(true);
        OnSwitchToTab(currentTabName);
    }

    public void OnTakeGiftItem(GiftedItem toTake)
    {
        Debug.Log("Taking item: " + toTake.ToString());
        // The item goes into inventory and leaves the local pending list before the sender is
        // notified and the gift is claimed by id. Re-entering the tab then drops it from MY GIFTS.
        InventoryManager.Instance.AddItem(toTake.giftItem, 1, false);
        GiftManager.Instance.RemovePendingGift(toTake);
        WebRequestManager.Instance.SendGiftResponse(toTake.sender_id);
        WebRequestManager.Instance.ClaimGift(toTake.id);

        OnSwitchToTab(currentTabName);
    }


}
