/*
 * Fills a friend tile with name, level and avatar, and reports any button click by sending
 * OnFriendClicked with the friend's character id to this object and its ancestors.
 */
using UnityEngine;

public class FriendIconDisplay : MonoBehaviour 
{
	public GameObject friendIconMountPoint;
	public TextProcessor friendName;
	public TextProcessor friendXP;
	
	public Renderer friendIcon;
	
	private int friendId;
	
	public void OnDisplayFriend( Friend friend )
	{
		// Without a character config, the character id is shown as the name.
		friendName.OnSetText( friend.characterConfig != null ? friend.characterConfig.name : friend.characterId.ToString() );
		friendXP.OnSetText( CharacterManager.GetLevelForXP(friend.XP).ToString() );
		friendId = friend.characterId;
		
		GameObject friendIcon = CharacterManager.GetAvatar( friend.characterConfig );
		friendIcon.transform.position = friendIconMountPoint.transform.position;
		friendIcon.transform.parent = friendIconMountPoint.transform;
	}
	
	private void OnGUIButtonClicked( GUIButton b )
	{
		SendMessageUpwards("OnFriendClicked", friendId);	
	}
}
