/*
 * Popup that asks whether to accept a chat request from a character. Its text is the sender's name
 * followed by whatever the TextMesh held at initialization. On a private request, accept or reject
 * answers WebMessenger directly; other requests are forwarded to the callback object by
 * SendMessage. The popup is destroyed after any button click, including one that matches neither
 * name.
 */
using UnityEngine;

public class ChatRequestPopup : MonoBehaviour
{
    public TextProcessor descText;
	
    private int myCharacterId;
	private bool isPrivateChatRequest;
	
	private GameObject callBackReceiver;

    public void InitializeChatRequest(GameObject callBackReceiver, int characterId, bool privateChat)
    {
        myCharacterId = characterId;
		isPrivateChatRequest = privateChat;
		this.callBackReceiver = callBackReceiver;
		
		string genericText = descText.GetComponent<TextMesh>().text;

        descText.OnSetText(ChatManager.Instance.GetNameForCharacter(characterId) + " " + genericText);
    }
	
	
	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name.EndsWith("accept"))
		{
            MenuButtonClickSound.playButtonSound();
			if(isPrivateChatRequest) {
				//DON'T do a context swap to oneOnOne.
				ChatManager.Instance.privateChatRecipient = myCharacterId;
				WebMessenger.Instance.RespondToInvite(myCharacterId, true);
			}
			else {
           		callBackReceiver.SendMessage("OnChangeOneOnOneContext", myCharacterId);
			}
		}
		else if(b.name.EndsWith("reject")) {
            MenuButtonClickSound.playButtonSound();
			if(isPrivateChatRequest) {
				WebMessenger.Instance.RespondToInvite(myCharacterId, false);
			}
			else {
				callBackReceiver.SendMessage("OnRejectRequest", myCharacterId);
			}		
		}
		Destroy(gameObject);
		
	}
}
