// Written for the missing GenericNotification class from its callers: a HUD indicator that sends its message to a target when tapped.
using UnityEngine;

public class GenericNotification : MonoBehaviour
{
	private GameObject target;
	private string message;

	public void Initialize(GameObject messageTarget, string messageName)
	{
		target = messageTarget;
		message = messageName;
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if (target != null && !string.IsNullOrEmpty(message))
		{
			MenuButtonClickSound.playButtonSound();
			target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
