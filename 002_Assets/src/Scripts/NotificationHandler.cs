using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queues incoming push notifications and shows them one popup at a time.
/// </summary>
public class NotificationHandler : MonoBehaviour {

    Queue<Dictionary<string, string> > pendingNotifications = new Queue<Dictionary<string,string>>();
    GameObject currentPopup;
	// Use this for initialization
    public static NotificationHandler Instance { get; private set; }
	void Start () {
        PushNotificationManager.remoteNotificationReceived += OnNotificationReceived;
        // Instance stays null until Start runs, and notifications are only queued after this
        // subscription.
        Instance = this;
	}

    void OnNotificationReceived(Dictionary<string, string> notification)
    {
        pendingNotifications.Enqueue(notification);
    }

    //The caller can then do to.GetComponent<NotificationPopup>() to set up the title and message.
    public GameObject DisplayNotification()
    {
        // Dequeue throws on an empty queue, so callers must check CanDisplayNotification first.
        Dictionary<string, string> notificationData = pendingNotifications.Dequeue();
        currentPopup = Instantiate(Resources.Load("Menus/PushPopup")) as GameObject;
        NotificationPopup popup = currentPopup.GetComponent<NotificationPopup>();
         
        popup.OnDisplay("PUSHED!", "DEFAULT");

        return currentPopup;
    }

    //Will return true if we can display a new popup, false otherwise.  If false,
    //then we need to wait for the current one to finish before asking for a new one.
    public bool CanDisplayNotification()
    {
        // currentPopup compares as null once Unity destroys it, which lets the next notification
        // through.
        if (pendingNotifications.Count == 0 || currentPopup != null)
        {
            return false;
        }
        return true;
    }
	
}
