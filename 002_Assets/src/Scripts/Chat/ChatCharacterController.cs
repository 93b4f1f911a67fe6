// Written for the missing ChatCharacterController from its callers: another chatter's character in the lobby; a tap opens the chat radial menu for them.
using UnityEngine;

public class ChatCharacterController : MonoBehaviour
{
	public GameObject radialMenuPrefab;

	private GameObject chatContext;
	private int myCharacterId = -1;
	private ChatRadialMenu openMenu;

	public void SetChatContext(GameObject context, int characterId)
	{
		chatContext = context;
		myCharacterId = characterId;
	}

	private void OnMouseUpAsButton()
	{
		if (openMenu != null || chatContext == null)
		{
			return;
		}
		GameObject menu = radialMenuPrefab != null ? (GameObject)Instantiate(radialMenuPrefab) : (GameObject)Instantiate(Resources.Load("Menus/ChatMenu/ChatRadialMenu"));
		menu.transform.position = transform.position;
		openMenu = menu.GetComponent<ChatRadialMenu>();
		if (openMenu == null)
		{
			openMenu = menu.AddComponent<ChatRadialMenu>();
		}
		openMenu.Init(chatContext, myCharacterId);
	}
}
