/*
 * Uses the GUIButton on this object when none is assigned, and starts zooming only for clicks from
 * that button.
 */
using UnityEngine;

public class ZoomInOnClick : MonoBehaviour
{
	public GUIButton ourButton;

	void Awake()
	{
		if(this.ourButton == null)
		{
			this.ourButton = this.GetComponent<GUIButton>();
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if(b == this.ourButton)
		{
			this.startZooming();
		}
	}

	private void startZooming()
	{
	}
}
