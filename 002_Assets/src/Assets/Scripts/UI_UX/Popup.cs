// Written for the missing Popup class from its callers: a menu that the PopupManager puts under its own camera while it lives.
using UnityEngine;

public class Popup : MonoBehaviour
{
	void Awake()
	{
		if (PopupManager.Instance != null)
		{
			PopupManager.Instance.AddPopup(this);
		}
	}

	void OnDestroy()
	{
		if (PopupManager.Instance != null)
		{
			PopupManager.Instance.RemovePopup(this);
		}
	}
}
