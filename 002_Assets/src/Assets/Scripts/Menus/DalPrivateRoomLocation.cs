/*
 * Clickable location that opens the player's own private chat. A click sets the chat channel from
 * the character ID, requests the private chat HUD and loads the "Private Chat" scene. The
 * startPlaying coroutine plays "glass_in", then "glass_idle" once the first clip's length has
 * passed.
 */
using UnityEngine;
using System.Collections;

public class DalPrivateRoomLocation : MonoBehaviour
{

    public Animation animationPlayer;
    
    protected void Awake()
    {
    }

    public IEnumerator startPlaying()
    {
        animationPlayer.Play ("glass_in");
        yield return new WaitForSeconds(animationPlayer["glass_in"].length);
        animationPlayer.Play("glass_idle");
    }


    private void OnGUIButtonClicked(GUIButton b)
    {
        Debug.Log("DalPrivateRoomLocation clicked");
        MenuButtonClickSound.playButtonSound();
        ChatManager.Instance.SetCurrentPrivateChat(WebMessenger.NameOfPrivateChatChannel(PlayerManager.Instance.CharacterID));
        SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.PrivateChatHUD);
        SceneManager.Instance.OnLoadScene("Private Chat", true, false, true);
    }

}
