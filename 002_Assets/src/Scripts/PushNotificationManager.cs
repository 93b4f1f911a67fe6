// Written for the missing PushNotificationManager class from its callers: raises the push notifications that the device delivers.
using System;
using System.Collections.Generic;

public static class PushNotificationManager
{
	public static event Action<Dictionary<string, string>> remoteNotificationReceived;

	public static void OnRemoteNotificationReceived(Dictionary<string, string> notification)
	{
		if (remoteNotificationReceived != null)
		{
			remoteNotificationReceived(notification);
		}
	}
}
