using UnityEngine;

public class SelectFriendMenu : MonoBehaviour {
	
	public Scroller scroller;
	public FriendIconDisplay displayPrefab;
	
	GameObject toNotify;
	
	public void Initialize(GameObject toNotify)
	{
		// The target is kept only to pass clicks on. All friends are listed, without filtering.
		this.toNotify = toNotify;
		
		// fill the scroller with friends
		foreach(Friend f in FriendsManager.Instance.MyFriends())
		{
			FriendIconDisplay display = Instantiate(displayPrefab) as FriendIconDisplay;
			
			display.OnDisplayFriend(
				f
			);
			
			scroller.OnAddEntry(display.gameObject);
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
	
	public void OnFriendClicked(int friendId)
	{
		if(toNotify != null)
		{
			// With the default options, the target must have an OnFriendSelected handler or Unity
			// logs an error. The menu stays open after a pick.
			toNotify.SendMessage("OnFriendSelected", friendId);
		}
	}
	

}
