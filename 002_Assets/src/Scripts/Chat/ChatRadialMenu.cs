// Written for the missing ChatRadialMenu from its callers: the menu around a lobby chatter: one-on-one chat, block, close.
using UnityEngine;

public class ChatRadialMenu : MonoBehaviour
{
	public int myCharacterId = -1;

	private GameObject chatContext;

	public void Init(GameObject context, int characterId)
	{
		chatContext = context;
		myCharacterId = characterId;
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		MenuButtonClickSound.playButtonSound();
		if (chatContext != null)
		{
			if (b.name.EndsWith("oneOnOne") || b.name.EndsWith("chat"))
			{
				chatContext.SendMessage("OnInitiateOneOnOne", this);
			}
			else if (b.name.EndsWith("block"))
			{
				chatContext.SendMessage("OnAddBlock", myCharacterId);
			}
		}
		Destroy(gameObject);
	}
}
