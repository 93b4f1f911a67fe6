/*
 * Plays the splash animation after the scene fades in, then tells the Bootloader the splash
 * screens are complete. Camera scrolling is off during the animation and is turned back on whether
 * the animation ends or a GUI button skips it.
 */
using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	public GameObject prodigySplash;

	private bool gotCanadian;

	private bool _canadian;

	private bool Canadian
	{
		get
		{
			if (!gotCanadian)
			{
				_canadian = DeviceExtensions.IsCanadian();
			}
			return _canadian;
		}
	}

	public void OnSceneLoaded()
	{
		if (Canadian)
		{
			prodigySplash.SetActive(false);
		}
	}

	public void OnSceneFadedIn()
	{
		StartCoroutine("playAnimation");
	}

	private IEnumerator playAnimation()
	{
		CameraZoomer.Instance.canScrollCamera = false;
		if (Canadian)
		{
			animation.Play("Splash_Screen2");
		}
		yield return new WaitForSeconds(animation["Splash_Screen2"].clip.length);
		CameraZoomer.Instance.canScrollCamera = true;
		Bootloader.Instance.SendMessage("OnSplashScreensComplete");
	}

	private void OnGUIButtonPressed(GUIButton b)
	{
		CameraZoomer.Instance.canScrollCamera = true;
		// Stopping by name works because OnSceneFadedIn started it by name. Otherwise the
		// coroutine would send OnSplashScreensComplete a second time when its wait ends.
		StopCoroutine("playAnimation");
		Bootloader.Instance.SendMessage("OnSplashScreensComplete");
	}
}
