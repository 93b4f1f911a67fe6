/*
 * Requests the map HUD on Awake. After the scene fades in, it loads the scene whose name is this
 * one's minus " Loader" (so "X Loader" loads "X"), waiting 0.1 s in the editor or 3.5 s otherwise.
 */
using System.Collections;
using UnityEngine;

public class AreaLoader : MonoBehaviour
{
	private void Awake()
	{
		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.MapHUD);
	}

	private void OnSceneFadedIn()
	{
		string levelToLoad = Application.loadedLevelName.Replace(" Loader", string.Empty);
		if (Application.isEditor)
		{
			StartCoroutine(delayedLoad(levelToLoad, 0.1f));
		}
		else
		{
			StartCoroutine(delayedLoad(levelToLoad, 3.5f));
		}
	}

	private IEnumerator delayedLoad(string levelToLoad, float delay)
	{
		yield return new WaitForSeconds(delay);
		SceneManager.Instance.OnLoadScene(levelToLoad, true, false, true);
	}
}
