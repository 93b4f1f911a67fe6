/*
 * Lists friends not yet recruited as allies; clicking one closes this menu and opens a recruit
 * menu filled with an Ally built from that friend.
 */
using UnityEngine;
using System.Linq;

public class SelectAllyMenu : MonoBehaviour {
	
	public Scroller scroller;
	public FriendIconDisplay displayPrefab;
	
	// for positioning
	public Transform scrollerMount;
	
	/// <summary>
	/// A friend is skipped when any friend ally's name equals its characterId as text; friend 42 is
	/// hidden if an ally named "42" exists.
	/// </summary>
	public void Awake()
	{
		// fill the scroller with friends
		foreach(Friend f in FriendsManager.Instance.MyFriends().Where(x => !AllyManager.Instance.GetFriendAllies().Any(y => y.name == x.characterId.ToString())))
		{
			
			FriendIconDisplay display = Instantiate(displayPrefab) as FriendIconDisplay;
			display.OnDisplayFriend(
				f
			);
			
			scroller.OnAddEntry(display.gameObject);
		}
	}
	
	/// <summary>
	/// Raises the GU ibutton clicked event.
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
		}
		else if(b.name == "btn_InviteFriends")
		{
			MenuButtonClickSound.playButtonSound();
			SocialNetworking.FacebookMgr.InviteFriends();
		}
	}
	
	public void OnFriendClicked(int friendId)
	{
		// Destroy only takes effect at frame end, so addFriend still runs.
		Destroy(this.gameObject);
		
		addFriend(FriendsManager.Instance.GetFriend(friendId));
	}
	
	private void addFriend(Friend friend)
	{
		Debug.Log ("Recruiting friend: " + friend.characterId);
		
		GameObject go = Instantiate(Resources.Load("Menus/RecruitAllyMenu")) as GameObject;
		RecruitAllyMenu menu = go.GetComponent<RecruitAllyMenu>();
		menu.FillAllyScreen(new Ally(friend));
	}
}
