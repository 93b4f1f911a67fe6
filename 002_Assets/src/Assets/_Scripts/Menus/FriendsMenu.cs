/*
 * Drives a tabbed friends menu. Start maps each tab button's name to the extra objects shown for
 * that tab and to the scroller prefab it uses, then starts the countdown to the next
 * makeable-friends grant. Each tab switch first reconciles friend data, then either fills a
 * scroller or shows a plain panel. A search lowercases the query and prefix-matches it against the
 * cached Facebook friend list, fetching that list first if it is null. It then sends the query and
 * the matched ids to the server, and the results fill the search tab's scroller. Two coroutines
 * share the searching flag, which blocks overlapping searches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static SocialNetworking;

/// <summary>
/// The button's GameObject name is the dictionary key for the row. For scroller rows only data[0]
/// is used, as the prefab.
/// </summary>
[System.Serializable]
public class Row {
	public GameObject button;
	public GameObject[] data;
}

public class FriendsMenu : ButtonMenu {	
	public FriendCardDisplay[] displayPrefabs;
	public GameObject searchPrefab;
	public GameTimer myTimer;
	
	public TextProcessor updateCostText;

	private GameObject currentInviteInstance;
	public GameObject[] tabButtons;
	public InputField searchText;
	private string currentTabName = string.Empty;
	public Row[] tabAssets;
	public Row[] scrollerPrefabs;
	
	/// <summary>
	/// Keyed by tab button name. The objects are hidden in Start, shown when their tab is entered,
	/// and all hidden again by the back button.
	/// </summary>
	private Dictionary<string, List<GameObject>> myTabAssets = new Dictionary<string, List<GameObject>>();
	private Dictionary<string, GameObject> myScrollerPrefabs = new Dictionary<string, GameObject>();
	
	private bool searching;
	private List<CharacterResponse> searchResults;
	
	private string searchString = string.Empty;
	/// <summary>
	/// Seconds after which StartingSearch clears the searching flag even if no reply has arrived.
	/// </summary>
	private float maxSearchTimeout = 10f;
	
	public int costForUpdate = 5;
	
	protected override void Start() {
		menuTitle = "FRIENDS";
		for(int i = 0; i < tabAssets.Length; i++) {
			// Rows without a button or with empty data are skipped. Button names must be unique,
			// because Dictionary.Add throws on a repeated key.
			if(tabAssets[i].button != null && tabAssets[i].data.Length > 0) {
				string tabName = tabAssets[i].button.name;
				GameObject[] assets = tabAssets[i].data;
				myTabAssets.Add(tabName, new List<GameObject>());
				foreach(GameObject a in assets) {
					myTabAssets[tabName].Add(a);
					a.SetActive(false);
				}
			}
		}
		for(int i = 0; i < scrollerPrefabs.Length; i++) {
			if(scrollerPrefabs[i].button != null && scrollerPrefabs[i].data.Length > 0) {
				myScrollerPrefabs.Add(scrollerPrefabs[i].button.name, scrollerPrefabs[i].data[0]);
			}
		}
		
		base.Start();
		updateCostText.OnSetText(costForUpdate.ToString());
		Debug.Log(FriendsManager.Instance.TimeUntilMakeableFriendsGrant());
		myTimer.SetGameTime(FriendsManager.Instance.TimeUntilMakeableFriendsGrant(), gameObject, 0);
		myTimer.StartClock();
		
		// The "as" cast yields null if the returned collection is not a List<int>, so the reward
		// popup appears only for a non-empty list.
		List<int> unawarded = FriendsManager.Instance.MyUnawardedFriends() as List<int>;
		if(unawarded != null && unawarded.Count > 0) {
			Instantiate(Resources.Load("Menus/FriendRewardPopup"));
		}
		
		if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.FriendsMenuTutorial)) {
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0,0,0), 
				"The friends menu lets you accept friend requests from others, invite your friends to play Lost Girl and make friends with others who are already playing.", 
					false, "Trick", OneOffTutorials.FriendsMenuTutorial);
		}
	}
	
	protected override void OnSwitchToTab (string tabName)
	{
		currentTabName = tabName;
		
		FriendsManager.Instance.CrossCompareAndCleanup();
		
		// Tab index 1 is the only tab without a scroller. Every other tab needs an entry in
		// myScrollerPrefabs, or it only logs.
		if(tabName == tabButtons[1].name) {
			SwitchToNonScrollerTab(tabName);
		} else if(myScrollerPrefabs.ContainsKey(tabName)) {
			base.OnSwitchToTab(tabName, myScrollerPrefabs[tabName]);
		} else {
			Debug.Log("Scroller prefab does not exist for tab " +tabName);
		}
		if(myTabAssets.ContainsKey(tabName)) {
			foreach(GameObject g in myTabAssets[tabName]) {
				g.SetActive(true);
			}
		}
		// Leaving the search tab (index 3) stops the timeout coroutine, and entering it clears the
		// query field. StopCoroutine by name affects only coroutines started by that same name
		// string.
		if(currentTabName != tabButtons[3].name) {
			StopCoroutine("StartingSearch");
		} else {
			if(searchText != null) {
				searchText.textMesh.text = string.Empty;	
			}
		}
	}
	private void SwitchToNonScrollerTab(string tabName) {
		// Tears down the scroller, hides the tab strip, titles the panel with the tab name and
		// shows the back button.
		if(currentScroller != null) {
			Destroy(currentScroller.gameObject);	
		} 
		currentScroller = null;
		
		tabsRoot.SetActive(false);
		titleText.OnSetText(tabName);
		backBtn.gameObject.SetActive(true);
		backBtn.GetComponent<GUIButton>().OnSetUpState();
	}
	
	void OnDestroy() {
		PlayerStateManager.Instance.Save();
	}
	
	protected override void OnGUIButtonClicked(GUIButton b) {
		base.OnGUIButtonClicked(b);
		// Any button whose name ends in "Update" pays for a refresh. It flags the grant and
		// re-enters the current tab so the makeable list reloads, or opens the buy menu when gems
		// fall short.
		if(b.name.EndsWith("Update")) {
			MenuButtonClickSound.playButtonSound();
			if(PlayerManager.Instance.Gems >= FriendsManager.Instance.makeableFriendsUpdateCost) {
				PlayerManager.Instance.Gems -= FriendsManager.Instance.makeableFriendsUpdateCost;
				FriendsManager.Instance.makeableFriendsNeedsGranting = true;
				OnSwitchToTab (currentTabName);
			} else {
				Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
			}
		}
		else if(b.name.EndsWith("invite")) {
			FacebookMgr.InviteFriends();
		} else if(b.name == backBtn.name) {
			// Back hides every tab's extra objects, whichever tab is open.
			foreach(KeyValuePair<string, List<GameObject>> kvp in myTabAssets) {
				foreach(GameObject g in kvp.Value) {
					g.SetActive(false);
				}
			}
		} else if(b.name == "btn_Search" && !searching) {
			// StartingSearch sets searching at once, so a second click is ignored until a reply
			// arrives or the timeout passes.
			StartCoroutine("StartingSearch");
			searchString = searchText.textMesh.text.ToLower();
			// When no friend list is cached, the fetch callback parses the reply and then runs the
			// same searcher.
			if(FriendsManager.Instance.FacebookFriendList == null) {
				FacebookMgr.SearchForFriends(FacebookFriendInfoParser);
			} else {
				FacebookFriendSearcher();
			}
		}
	}	
	
	private void OnFriendsChanged() {
		FriendsManager.Instance.CrossCompareAndCleanup();
		OnSwitchToTab(currentTabName);
		if(currentTabName == tabButtons[2].name) {
			FriendCardDisplay temp = displayPrefabs[1];
			// The callback rebuilds the list only while a scroller exists.
			FriendsManager.Instance.MakeableFriends((IEnumerable<Friend> friends) => {
				if(currentScroller != null) {
					currentScroller.OnClearEntries();
					foreach(Friend f in friends) {
						FriendCardDisplay fcd = (FriendCardDisplay)Instantiate(temp);
						fcd.OnDisplayFriend(f);
						currentScroller.OnAddEntry(fcd.gameObject);
					}
					currentScroller.OnUpdate(true);
				}
			}, 1);
		}
		Debug.Log("Friends Changed");
		List<int> unawarded = FriendsManager.Instance.MyUnawardedFriends() as List<int>;
		if(unawarded != null && unawarded.Count > 0) {
			Instantiate(Resources.Load("Menus/FriendRewardPopup"));
		}
	}
	
	private void OnFriendsSearchChanged() {
		FriendsManager.Instance.CrossCompareAndCleanup();
		Debug.Log("Friends Search Changed");
		List<int> unawarded = FriendsManager.Instance.MyUnawardedFriends() as List<int>;
		if(unawarded != null && unawarded.Count > 0) {
			Instantiate(Resources.Load("Menus/FriendRewardPopup"));
		}
		PopulateSearchScroller();
	}
	
	private void OnTimeExpired() {
		// Refreshes only while the tab named "tab_makeFriends" is open.
		if(currentTabName == "tab_makeFriends") {
			OnSwitchToTab(currentTabName);
		}
		Debug.Log("Refreshing makable friends");
	}
	
	protected override void PopulateScroller (string tabName) {
		if(tabName == tabButtons[0].name) {
			FriendCardDisplay temp = displayPrefabs[0];
			// Received requests come first, then established friends, then sent requests. All use
			// the same card prefab, but each group gets its own display mode.
			foreach(Friend f in FriendsManager.Instance.ReceivedFriendRequests()) {
				FriendCardDisplay fcd = (FriendCardDisplay)Instantiate(temp);
				fcd.OnDisplayFriend(f);
				fcd.OnDisplayReceivedRequest();
				currentScroller.OnAddEntry(fcd.gameObject);
			}
			foreach(Friend f in FriendsManager.Instance.MyFriends()) {
				FriendCardDisplay fcd = (FriendCardDisplay)Instantiate(temp);
				fcd.OnDisplayFriend(f);
				fcd.OnDisplayEstablishedFriend();
				currentScroller.OnAddEntry(fcd.gameObject);
			}
			foreach(Friend f in FriendsManager.Instance.SentFriendRequests()) {
				FriendCardDisplay fcd = (FriendCardDisplay)Instantiate(temp);
				fcd.OnDisplayFriend(f);
				fcd.OnDisplaySentRequest();
				currentScroller.OnAddEntry(fcd.gameObject);
			}
		} else if(tabName == tabButtons[2].name) {
			FriendCardDisplay temp = displayPrefabs[1];
			// The callback clears the entries before refilling them. After the request, the timer
			// restarts with the current time left until the next grant.
			FriendsManager.Instance.MakeableFriends((IEnumerable<Friend> friends) => {
				currentScroller.OnClearEntries();
				foreach(Friend f in friends) {
					FriendCardDisplay fcd = (FriendCardDisplay)Instantiate(temp);
					fcd.OnDisplayFriend(f);
					currentScroller.OnAddEntry(fcd.gameObject);
				}
				currentScroller.OnUpdate(true);
			}, -1);
			myTimer.SetGameTime(FriendsManager.Instance.TimeUntilMakeableFriendsGrant(), gameObject, 0);
			myTimer.StartClock();
		}
	}
	
	private void FacebookFriendInfoParser(string str, object obj) {
		if(FriendsManager.Instance.FacebookFriendList == null) {
			FriendsManager.Instance.FacebookFriendList = new Dictionary<string, FacebookFriendEntry>();
		}
		// Each list value's dictionary items become entries keyed by their "id" field, holding the
		// id, name and username; anything else is only logged. The search then runs against the
		// filled list.
		foreach(KeyValuePair<string,object> kvp in obj as Dictionary<string, object>) {
			Debug.Log("Key: " + kvp.Key + ". Value: " + kvp.Value);	
			if(kvp.Value is List<object>) {
				foreach(object o in kvp.Value as List<object>) {
					if(o is Dictionary<string, object>) {
						Dictionary<string, object> temp = o as Dictionary<string, object>;
						FriendsManager.Instance.FacebookFriendList.Add(temp["id"].ToString(), new FacebookFriendEntry(temp["id"].ToString(), temp["name"].ToString(), temp["username"].ToString()));
					} else {
						Debug.Log(o);
					}
				}
				
			} else {
				Debug.Log(kvp.Value.ToString());
			}
		}
		FacebookFriendSearcher();
	}
	
	private void FacebookFriendSearcher() {
		List<string> matches = new List<string>();
		foreach(FacebookFriendEntry ffe in FriendsManager.Instance.FacebookFriendList.Values) {
			// Both sides are lowercased, so the query "ma" matches a name beginning "Ma" but not
			// one merely containing it. An empty query matches every entry, since StartsWith("")
			// is true.
			if(ffe.name.ToLower().StartsWith(searchString) || ffe.displayName.ToLower().StartsWith(searchString)) {
				matches.Add(ffe.id);
			}
		}
		WebRequestManager.Instance.SearchForFriends(searchString, matches, SearchForFriendsSuccess, SearchForFriendsError);
	}
	
	private void SearchForFriendsError(string err) {
		Debug.Log("Error searching for friends: " + err);
		// Error and success both end the timeout and start ReenableSearch, so a new search is
		// allowed one second after any reply.
		StopCoroutine("StartingSearch");
		StartCoroutine("ReenableSearch");
	}
	
	private void SearchForFriendsSuccess(List<CharacterResponse> responses) {
		foreach(CharacterResponse response in responses) {
			Debug.Log("Response: " + response.display_name);	
		}
		StopCoroutine("StartingSearch");
		StartCoroutine("ReenableSearch");
		searchResults = responses;
		PopulateSearchScroller();
	}
	
	private void PopulateSearchScroller() {
		if(currentScroller != null) {
			currentScroller.OnClearEntries();
			// Entries are filled only while the search tab is open. Results the manager excludes
			// are skipped.
			if(currentTabName == tabButtons[3].name) {
				foreach(CharacterResponse response in searchResults) {
					if(FriendsManager.Instance.Exclude(response.id))
						continue;
					
					GameObject search = Instantiate(searchPrefab) as GameObject;
					FriendSearchCardDisplay fcd = search.GetComponent<FriendSearchCardDisplay>();
					string facebookFriendName = string.Empty;
					// The Facebook name is shown only when the result's facebook_id is non-empty
					// and present in the cached list; otherwise it stays empty.
					if(FriendsManager.Instance.FacebookFriendList != null 
							&& response.facebook_id != null 
							&& response.facebook_id != string.Empty
							&& FriendsManager.Instance.FacebookFriendList.ContainsKey(response.facebook_id)) {
						facebookFriendName = FriendsManager.Instance.FacebookFriendList[response.facebook_id].name;	
					}
					fcd.OnDisplayFriend(new Friend(response), facebookFriendName);
					currentScroller.OnAddEntry(search);
				}
				currentScroller.OnUpdate(true);
			}	
		}
	}
	
	private IEnumerator StartingSearch() {
		// Stops a pending ReenableSearch so that it cannot clear the flag partway through this
		// search.
		StopCoroutine("ReenableSearch");
		searching = true;
		yield return new WaitForSeconds(maxSearchTimeout);
		searching = false;
	}
	
	private IEnumerator ReenableSearch() {
		yield return new WaitForSeconds(1f);
		searching = false;
	}
}
