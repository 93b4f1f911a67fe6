// Written for the missing FriendsManager from its callers: keeps the friend lists from the server's friends calls, suggested friends and friend rewards.
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds four Friend lists: friends, received requests, sent requests and suggested friends. The
/// first three are replaced from server responses, and an open FriendsMenu is sent OnFriendsChanged
/// when a change is found.
/// </summary>
public class FriendsManager : MonoBehaviour
{
	private const string AWARDED_KEY = "FRIENDS_AWARDED";
	private const string GRANT_KEY = "MAKEABLE_FRIENDS_GRANT";
	private const int MAKEABLE_FRIENDS_COUNT = 10;
	/// <summary>
	/// One day in seconds. After a grant, MakeableFriends serves cached suggestions until server
	/// time moves past the saved deadline.
	/// </summary>
	private const uint GRANT_PERIOD = 24 * 60 * 60;

	public int makeableFriendsUpdateCost = 5;
	/// <summary>
	/// Starts true, so the first MakeableFriends call fetches a fresh set.
	/// </summary>
	public bool makeableFriendsNeedsGranting = true;
	public Dictionary<string, FacebookFriendEntry> FacebookFriendList;

	private static FriendsManager instance;
	private List<Friend> friends = new List<Friend>();
	private List<Friend> receivedRequests = new List<Friend>();
	private List<Friend> sentRequests = new List<Friend>();
	private List<Friend> makeableFriends = new List<Friend>();

	public static FriendsManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	void OnStateLoaded()
	{
		// Requests all three lists. Each response has its own handler, so nothing here depends on
		// the order in which they come back.
		RefreshFriends();
	}

	public void RefreshFriends()
	{
		WebRequestManager.Instance.GetFriendsList(OnFriendsListUpdate);
		WebRequestManager.Instance.GetFriendRequests(OnFriendRequestsResponse);
		WebRequestManager.Instance.GetSentFriendRequests(OnSentFriendRequestsResponse);
	}

	public IEnumerable<Friend> MyFriends()
	{
		// Returns the field itself, not a copy, and SetList later swaps in a new list object.
		return friends;
	}

	public IEnumerable<Friend> ReceivedFriendRequests()
	{
		return receivedRequests;
	}

	public IEnumerable<Friend> SentFriendRequests()
	{
		return sentRequests;
	}

	public Friend GetFriend(int characterId)
	{
		return friends.FirstOrDefault(f => f.characterId == characterId);
	}

	// True for characters that can't be offered as new friends: me, friends and pending requests.
	public bool Exclude(int characterId)
	{
		// For example, the player's own id, an existing friend or anyone with a pending request in
		// either direction gives true.
		return characterId == PlayerManager.Instance.CharacterID || Contains(friends, characterId)
			|| Contains(receivedRequests, characterId) || Contains(sentRequests, characterId);
	}

	private static bool Contains(List<Friend> list, int characterId)
	{
		return list.Any(f => f.characterId == characterId);
	}

	// count < 0 gives the current suggestions (fetched again once granted); count > 0 fetches that many more.
	public void MakeableFriends(Action<IEnumerable<Friend>> callback, int count)
	{
		if (TimeUntilMakeableFriendsGrant() <= 0f)
		{
			makeableFriendsNeedsGranting = true;
		}
		if (count < 0 && !makeableFriendsNeedsGranting)
		{
			// The cache is filtered through Exclude again, because friends and requests may have
			// changed since it was filled.
			callback(makeableFriends.Where(f => !Exclude(f.characterId)).ToList());
			return;
		}
		bool replace = makeableFriendsNeedsGranting;
		// Example: the grant is due and 3 suggestions are cached, so toFetch is 10, the request
		// asks for 13 and the cache is cleared when the answer arrives. With count 5 and no grant
		// due, the request asks for 8 and only the new ids are added.
		int toFetch = replace ? MAKEABLE_FRIENDS_COUNT : count;
		if (replace)
		{
			makeableFriendsNeedsGranting = false;
			// The next deadline is saved now as server time plus a day, so
			// TimeUntilMakeableFriendsGrant counts down from this call.
			PlayerStateManager.Instance.AddEntry(GRANT_KEY, (TimeManager.Instance.getCurrentServerTime() + GRANT_PERIOD).ToString());
		}
		// The request asks for the cached count on top, so that some new characters can remain
		// after cached and excluded ones are skipped.
		WebRequestManager.Instance.GetMakeableFriends(toFetch + makeableFriends.Count, delegate(CharacterListResponse response) {
			if (replace)
			{
				makeableFriends.Clear();
			}
			// A response without a characters array counts as empty.
			foreach (CharacterResponse c in response.characters ?? new CharacterResponse[0])
			{
				if (!Exclude(c.id) && !Contains(makeableFriends, c.id))
				{
					makeableFriends.Add(new Friend(c));
				}
			}
			callback(makeableFriends.Where(f => !Exclude(f.characterId)).ToList());
		});
	}

	public float TimeUntilMakeableFriendsGrant()
	{
		uint grant;
		// A missing or unparsable entry leaves grant at 0, which makes a grant due at once.
		uint.TryParse(PlayerStateManager.Instance.GetEntry(GRANT_KEY, "0"), out grant);
		uint now = TimeManager.Instance.getCurrentServerTime();
		// Subtraction happens only when grant is larger, so the uint cannot wrap. For example,
		// grant 1000 and now 400 give 600 seconds.
		return grant > now ? grant - now : 0f;
	}

	private List<int> Awarded()
	{
		string saved = PlayerStateManager.Instance.GetEntry(AWARDED_KEY, string.Empty);
		// The entry holds comma-separated character ids, such as "12,40". Empty parts are dropped,
		// so an empty entry gives an empty list.
		return saved.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToList();
	}

	public IEnumerable<int> MyUnawardedFriends()
	{
		List<int> awarded = Awarded();
		return friends.Select(f => f.characterId).Where(id => !awarded.Contains(id)).ToList();
	}

	// One gem for each new friend.
	public void RewardForFriend(int characterId)
	{
		List<int> awarded = Awarded();
		// Each character gives its gem once: the id is saved in the list before the gem is added.
		if (awarded.Contains(characterId))
		{
			return;
		}
		awarded.Add(characterId);
		PlayerStateManager.Instance.AddEntry(AWARDED_KEY, string.Join(",", awarded.Select(i => i.ToString()).ToArray()));
		PlayerManager.Instance.Gems += 1;
	}

	public void CrossCompareAndCleanup()
	{
		// Removes requests from people who are already friends and suggestions that Exclude
		// rejects, then keeps only the first friend of each id.
		receivedRequests.RemoveAll(r => Contains(friends, r.characterId));
		sentRequests.RemoveAll(r => Contains(friends, r.characterId));
		makeableFriends.RemoveAll(f => Exclude(f.characterId));
		friends = friends.GroupBy(f => f.characterId).Select(g => g.First()).ToList();
	}

	public void OnFriendsListUpdate(CharacterListResponse response)
	{
		if (SetList(ref friends, response))
		{
			NotifyChanged();
		}
	}

	public void OnFriendRequestsResponse(CharacterListResponse response)
	{
		if (SetList(ref receivedRequests, response))
		{
			NotifyChanged();
		}
	}

	private void OnSentFriendRequestsResponse(CharacterListResponse response)
	{
		if (SetList(ref sentRequests, response))
		{
			NotifyChanged();
		}
	}

	private static bool SetList(ref List<Friend> list, CharacterListResponse response)
	{
		// A null response or a null characters array leaves the list as it was.
		if (response == null || response.characters == null)
		{
			return false;
		}
		List<Friend> oldList = list;
		List<Friend> newList = response.characters.Select(c => new Friend(c)).ToList();
		// Old [1,2] with new [1,3] counts as a change, since 3 is new; new [2,1] does not, since
		// order is ignored. The list is replaced either way, so fresh data is kept even without a
		// notification.
		bool changed = newList.Count != oldList.Count || newList.Any(f => !Contains(oldList, f.characterId));
		list = newList;
		return changed;
	}

	public void AddReceivedFriendRequest(Friend friend)
	{
		// Ignored when the character is already requested or already a friend.
		if (!Contains(receivedRequests, friend.characterId) && !Contains(friends, friend.characterId))
		{
			receivedRequests.Add(friend);
			NotifyChanged();
		}
	}

	public void RemoveSentFriendRequest(Friend friend)
	{
		if (sentRequests.RemoveAll(f => f.characterId == friend.characterId) > 0)
		{
			NotifyChanged();
		}
	}

	public void AddFriend(Friend friend)
	{
		if (!Contains(friends, friend.characterId))
		{
			friends.Add(friend);
			// An accepted friend leaves the received requests.
			receivedRequests.RemoveAll(f => f.characterId == friend.characterId);
			NotifyChanged();
		}
	}

	private void NotifyChanged()
	{
		// Only the first FriendsMenu found is told, and nothing is sent when none is open.
		FriendsMenu menu = FindObjectOfType(typeof(FriendsMenu)) as FriendsMenu;
		if (menu != null)
		{
			menu.SendMessage("OnFriendsChanged", SendMessageOptions.DontRequireReceiver);
		}
	}
}
