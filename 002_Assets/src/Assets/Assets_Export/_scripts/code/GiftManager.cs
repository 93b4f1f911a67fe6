/*
 * Keeps the player's gifting state: gifts waiting to be claimed, a daily allowance of gift tokens,
 * items the player may send without owning them, and friends who were gifted recently. The Unity
 * singleton is set in Awake. The saved values are loaded in OnDefinitionsLoaded, which must run
 * before CheckSendPermissionForItem is used. Each change is written straight back to
 * PlayerStateManager, with lists joined by tab characters. Each friend is stored under the
 * character id as a string, with the server time of the gift; ReckonPendingGiftedFriends drops a
 * friend once friendGiftingPeriod seconds have passed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class GiftManager : MonoBehaviour
{
    private const string giftTokenStampKey = "GIFT_TOKEN_STAMP";
    private const string giftTokenCountKey = "GIFT_TOKEN_COUNT";
    private const string giftPermissionsKey = "GIFT_SEND_ALLOWED";
    private const string pendingGiftsKey = "GIFT_ITEMS_PENDING";
    private const string pendingFriendsKey = "GIFT_FRIENDS_PENDING";
    private const string pendingFriendStampsKey = "GIFT_FRIENDS_STAMPS";

    private static GiftManager instance;

    private uint giftTokenStamp;

    // If true, every giftable clue is added as a pending gift
    public bool receiveAllClues = false;

    // Gift allowance: items that players have opted to give without possessing
    private List<string> sendPermissions;

    public static GiftManager Instance
    {
        get { return instance; }
    }
    /// <summary>
    /// True if the item is in the saved allowance list or is in the player's inventory.
    /// </summary>
    public bool CheckSendPermissionForItem(string itemName)
    {

        return sendPermissions.Contains(itemName) || InventoryManager.Instance.HasItem(itemName);
    }

    public void AddSendPermissionForItem(string itemName)
    {
        // The list is null until OnDefinitionsLoaded runs, so calls made before that add nothing.
        if (sendPermissions != null)
        {
            sendPermissions.Add(itemName);
            PlayerStateManager.Instance.AddEntry(giftPermissionsKey, String.Join("\t", sendPermissions.ToArray()), false);
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public void RefreshUnclaimedGifts()
    {
        WebRequestManager.Instance.GetUnclaimedGifts((dict) =>
        {
            if (dict != null)
            {
                // A null reply keeps the current friend stamps; any other reply replaces the whole
                // dictionary.
                pendingFriends = dict;
            }
        });
    }

    private void OnDefinitionsLoaded()
    {
        uint now = TimeManager.Instance.getCurrentServerTime();
        // The default stamp is one second older than a full grant period, so a first run always
        // gets tokens. Example: now 100000 and period 86400 give 13599, and 13599 + 86400 = 99999
        // <= 100000.
        long defaultStamp = now - (giftTokenGrantPeriod + 1);

        giftTokenStamp = uint.Parse(PlayerStateManager.Instance.GetEntry(giftTokenStampKey, defaultStamp.ToString()));
        giftTokenCount = int.Parse(PlayerStateManager.Instance.GetEntry(giftTokenCountKey, "0"));

        // Rebuilds the allowance from the tab-joined string that AddSendPermissionForItem saves.
        sendPermissions = new List<string>(PlayerStateManager.Instance.GetEntry(giftPermissionsKey, string.Empty).Split(new char[]{'\t'}));
        WebRequestManager.Instance.RefreshGifts();

        if (receiveAllClues)        // DEBUG
        {
            List<Item> allClues = DefinitionLoader.Instance.GetItemsOfType(ItemType.Clue).Where(x => x.giftable).ToList();
            foreach (Item item in allClues.Where(x => x.giftable))
            {
                AddPendingGift(new GiftedItem(item.name, -1));
            }
        }
        // Runs last, after the stamp and count have been read from saved state.
        ReckonTokenGranting();
    }

    private int giftTokenCount = 50;
    public int giftTokenGrantAmount = 50;
    public int giftTokenGrantPeriod = 86400;

    private void ReckonTokenGranting()
    {
        uint now = TimeManager.Instance.getCurrentServerTime();

        // Resets the count to the full grant, and does not add to it, once a whole period has
        // passed since the last grant.
        if (now >= (giftTokenStamp + giftTokenGrantPeriod))
        {
            giftTokenCount = giftTokenGrantAmount;
            giftTokenStamp = now;
            PlayerStateManager.Instance.AddEntry(giftTokenStampKey, giftTokenStamp.ToString(), true);
        }
        PlayerStateManager.Instance.AddEntry(giftTokenCountKey, giftTokenCount.ToString(), false);
    }

    public int friendGiftingPeriod = 86400;

    private void ReckonPendingGiftedFriends()
    {
        uint now = TimeManager.Instance.getCurrentServerTime();
        var gifts = new List<string>();

        // Expired keys are collected first and removed in a second loop, because removing entries
        // from a Dictionary while enumerating it throws.
        foreach (var entry in pendingFriends)
        {
            // Example: a friend stamped at 1000 with the 86400 period becomes giftable again at
            // 87400.
            if (now >= (entry.Value + friendGiftingPeriod))
            {
                gifts.Add(entry.Key);
            }
        }

        foreach (var gift in gifts)
        {
            pendingFriends.Remove(gift);
        }
    }

    public int GiftTokenCount
    {
        set { return; }
        get { return 50; }
    }

    public bool CanGiftToFriend(int characterId)
    {
        // Expired friends are purged first, so a friend whose waiting period has ended can be
        // gifted again.
        ReckonPendingGiftedFriends();

        return !pendingFriends.ContainsKey(characterId.ToString());
    }

    private Dictionary<int, GiftedItem> pendingGifts = new Dictionary<int, GiftedItem>();
    private Dictionary<string, uint> pendingFriends = new Dictionary<string, uint>();

    // Get pending gifts given to player
    public IEnumerable<GiftedItem> GetPendingGifts()
    {
        return pendingGifts.Values;
    }

    public void SetPendingGifts(List<GiftedItem> gifts)
    {
        foreach (GiftedItem gift in gifts)
        {
            AddPendingGift(gift);
        }
    }

    public bool RemovePendingGift(GiftedItem toRemove)
    {
        // The remaining set is saved whether or not the id was found; the return value says
        // whether it was.
        var result = pendingGifts.Remove(toRemove.id);

        string serialized = String.Join("\t", pendingGifts.Values.Select(x => x.ToString()).ToArray());
        PlayerStateManager.Instance.AddEntry(pendingGiftsKey, serialized, true);

        return result;
    }

    public void AddPendingGift(GiftedItem toAdd)
    {
        // Gifts are keyed by id. A non-giftable item, or an id that is already pending, is logged
        // and not stored.
        if (toAdd.giftItem.giftable && !pendingGifts.ContainsKey(toAdd.id))
        {
            pendingGifts.Add(toAdd.id, toAdd);

            // The whole pending set is saved again each time, as the tab-joined ToString of every
            // gift.
            string serialized = String.Join("\t", pendingGifts.Values.Select(x => x.ToString()).ToArray());
            PlayerStateManager.Instance.AddEntry(pendingGiftsKey, serialized, true);
        }
        else
        {
            Debug.LogError("Received non-giftable item or already have gift: " + toAdd.ToString());
        }
    }

    public void AddPendingFriendID(int toAdd)
    {
        // On a duplicate id the first stamp is kept, so gifting again does not restart the waiting
        // period.
        if (!pendingFriends.ContainsKey(toAdd.ToString()))
        {
            pendingFriends.Add(toAdd.ToString(), TimeManager.Instance.getCurrentServerTime());
        }
    }
}
