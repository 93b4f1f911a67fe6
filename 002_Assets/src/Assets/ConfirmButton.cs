// Written for the missing ConfirmButton class from its callers: a confirm button that is only pressable when allowed.
using UnityEngine;

public class ConfirmButton : MonoBehaviour
{
	public void AllowPress(bool allow)
	{
		GUIButton button = GetComponent<GUIButton>();
		if (button != null)
		{
			if (allow)
			{
				button.enable();
			}
			else
			{
				button.disable();
			}
		}
	}
}
