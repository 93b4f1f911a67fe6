// Written for the missing PopupManager class from its callers: keeps the stack of open popups, each under its own camera.
using UnityEngine;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour
{
	public static PopupManager Instance { get; private set; }

	private List<Popup> popups = new List<Popup>();
	private bool popupLastFrame = false;
	private bool popupThisFrame = false;

	void Awake()
	{
		Instance = this;
	}

	public void AddPopup(Popup popup)
	{
		GameObject camHolder = new GameObject("PopupCamera" + popups.Count);
		camHolder.transform.parent = transform;
		Camera cam = camHolder.AddComponent<Camera>();
		cam.orthographic = true;
		cam.clearFlags = CameraClearFlags.Depth;
		cam.orthographicSize = Bootloader.Instance != null && Bootloader.Instance.IsPhone() ? Bootloader.Instance.ORTHO_SIZE_PHONE_MENU : 384f;
		// Depth rises with the count, so each new popup draws over the older ones: with two open,
		// a third gets depth 12.
		cam.depth = 10 + popups.Count;
		popup.transform.parent = camHolder.transform;
		popups.Add(popup);
	}

	public void RemovePopup(Popup popup)
	{
		popups.Remove(popup);
		// Only a camera holder made by AddPopup is destroyed; a popup moved under some other
		// parent keeps it.
		if (popup.transform.parent != null && popup.transform.parent.parent == transform)
		{
			Destroy(popup.transform.parent.gameObject);
		}
	}

	public bool HasPopups()
	{
		// Destroyed popups compare equal to null in Unity, so they are pruned before counting.
		popups.RemoveAll(p => p == null);
		return popups.Count > 0;
	}

	public int GetCurrentPopupCount()
	{
		HasPopups();
		return popups.Count;
	}

	public Camera GetActivePopupCamera()
	{
		// The last popup added is the topmost one.
		if (!HasPopups() || popups[popups.Count - 1].transform.parent == null)
		{
			return null;
		}
		return popups[popups.Count - 1].transform.parent.GetComponent<Camera>();
	}

	public bool WasTherePopUpLastFrame()
	{
		// Stays true for a frame after the last popup closes, since popupLastFrame lags one
		// LateUpdate behind.
		return popupLastFrame || HasPopups();
	}

	void LateUpdate()
	{
		popupLastFrame = popupThisFrame;
		popupThisFrame = HasPopups();
	}
}
