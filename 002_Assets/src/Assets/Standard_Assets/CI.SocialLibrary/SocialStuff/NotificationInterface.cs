/// <summary>
/// Gives notification types distinct bit values, so they can be OR-combined; for example, BADGE
/// with SOUND is 3. The interface registers for a given type and reports which remote notification
/// types are enabled, using that same encoding.
/// </summary>
public enum NOTIFICATION_TYPE
{
	NONE,
	BADGE = 1,
	SOUND = 2,
	ALERT = 4
}

public interface NotificationInterface
{
	void RegisterForNotification(NOTIFICATION_TYPE type);

	NOTIFICATION_TYPE GetEnabledRemoteNotificationTypes();
}
