// Written for the missing MenuButtonClickSound class from its callers: the menu button click.
using UnityEngine;

public class MenuButtonClickSound : MonoBehaviour
{
	public static void playButtonSound()
	{
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Button Presses/Button Press 1") as AudioClip);
		}
	}
}
