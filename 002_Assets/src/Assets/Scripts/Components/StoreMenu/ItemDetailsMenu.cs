// Written for the missing ItemDetailsMenu class from its callers: the popup describing one store item.
using UnityEngine;

public class ItemDetailsMenu : MonoBehaviour
{
	public TextProcessor itemName;
	public TextProcessor itemDescription;
	public Renderer itemIcon;
	public GameObject useButton;

	public void HideUseButton()
	{
		if (useButton != null)
		{
			useButton.SetActiveRecursively(false);
		}
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "btn_close" || b.name == "btn_X")
		{
			MenuButtonClickSound.playButtonSound();
			Destroy(gameObject);
		}
	}
}
