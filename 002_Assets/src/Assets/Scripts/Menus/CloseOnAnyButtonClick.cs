using UnityEngine;

/// <summary>
/// Generic script, allows a GUIButton press to close the prefab. Useful for friend menu, which has QoL popups and can't have each one with a unique handler. By default each menu
///  prefab only responds to its own button presses.
/// </summary>
public class CloseOnAnyButtonClick : MonoBehaviour {

    /// <summary>
    /// Every button closes the prefab, but only the button with this exact name plays the click
    /// sound.
    /// </summary>
    public void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "FriendRewardPopup(Clone)")
        {
            MenuButtonClickSound.playButtonSound();
        }
        Destroy(this.gameObject);
    }
}
