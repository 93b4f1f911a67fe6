// Written for the missing GUIController class from its callers: the switch that lets GUI buttons and map taps through.
using UnityEngine;

public class GUIController : MonoBehaviour
{
	public static GUIController Instance { get; private set; }

	public bool IsActive = true;
	// the GUI layers: taps on them are not map taps
	public LayerMask layerMask;

	void Awake()
	{
		Instance = this;
		if (layerMask.value == 0)
		{
			int hud = LayerMask.NameToLayer("HUD");
			if (hud >= 0)
				layerMask = 1 << hud;
		}
	}
}
