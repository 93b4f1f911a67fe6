/*
 * Popup that announces and grants one gem per unawarded friend, then saves player state.
 */
using UnityEngine;
using System.Linq;

public class FriendRewardPopup : MonoBehaviour
{
	public TextProcessor titleText;
	public TextProcessor mainText;
	
	// Use this for initialization
	void Awake()
	{
		int count = FriendsManager.Instance.MyUnawardedFriends().Count();
		// A count above one gets plural wording, e.g. 3 gives "3 friends" and "3 gems"; any count
		// of one or less reads "a friend" and "a gem".
		mainText.OnSetText("You just made "+((count > 1) ? count+" friends. " : "a friend. ")+"As a reward, you get "+((count > 1) ? count+" gems." : "a gem."));
	}
	
	void Start()
	{
		RewardExplosionManager.Instance.AddExplosionItem(Resources.Load("RewardIcons/gem") as Texture2D);
		foreach (int fbId in FriendsManager.Instance.MyUnawardedFriends())
		{
			FriendsManager.Instance.RewardForFriend(fbId);
		}
		PlayerStateManager.Instance.Save();
	}
}
