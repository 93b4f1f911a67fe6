// Written for the missing FriendSearchCardDisplay from its callers: a friend search result, with the Facebook name when the player knows them there.
using UnityEngine;

public class FriendSearchCardDisplay : FriendCardDisplay
{
	public TextProcessor facebookName;

	public void OnDisplayFriend(Friend friend, string facebookFriendName)
	{
		OnDisplayFriend(friend);
		if (facebookName != null)
		{
			facebookName.OnSetText(facebookFriendName);
		}
		SetAddable();
	}

	private void SetAddable()
	{
		if (addButton != null)
		{
			addButton.SetActive(true);
		}
	}
}
