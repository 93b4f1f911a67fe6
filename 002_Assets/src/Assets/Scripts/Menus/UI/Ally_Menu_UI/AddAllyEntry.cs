/*
 * Both the add-friend and use buttons, matched by object name, play a click sound and spawn the
 * ally selection menu from Resources.
 */
using UnityEngine;

public class AddAllyEntry : MonoBehaviour
{
	public void OnGUIButtonClicked(GUIButton b)
	{
		if(b.name == "btn_addFriend")
		{
			Debug.Log("Adding friend");

			MenuButtonClickSound.playButtonSound();

			Instantiate(Resources.Load("Menus/SelectAllyMenu"));
		}
		else if(b.name == "btn_use")
		{
			MenuButtonClickSound.playButtonSound();

			Instantiate(Resources.Load("Menus/SelectAllyMenu"));
		}
	}
}
