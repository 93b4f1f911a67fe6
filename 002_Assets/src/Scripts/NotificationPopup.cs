/*
 * Fills a push-notification popup's title and message text fields.
 */
using UnityEngine;

public class NotificationPopup : MonoBehaviour {

    public TextProcessor titleText;
    public TextProcessor messageText;
	
    public void OnDisplay(string title, string message)
    {
        titleText.OnSetText(title);
        messageText.OnSetText(message);
    }
}
