// Written for the missing SceneManager (the game's, not Unity's) from its callers: loads scenes, HUDs and cut scenes.
using UnityEngine;
using System.Collections;

/// <summary>
/// Loads one level at a time in a coroutine, sends OnSceneLoaded and then OnSceneFadedIn to the new
/// scene's root objects, and keeps a single HUD prefab alive across loads.
/// </summary>
public class SceneManager : MonoBehaviour
{
	public enum HUDType
	{
		FindSeekHUD,
		GameHUD,
		MapHUD,
		ChatHUD,
		PrivateChatHUD
	}

	private static SceneManager instance;

	public float fadeDuration = 0.5f;

	private GameObject currentHUD;
	private HUDType currentHUDType;
	/// <summary>
	/// Stays set from the start of LoadScene until the frame after the level load. OnLoadScene
	/// drops any request that arrives while it is set; it does not queue it.
	/// </summary>
	private bool loading;

	public static SceneManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public void OnLoadScene(string sceneName)
	{
		OnLoadScene(sceneName, true, false, false);
	}

	public void OnLoadScene(string sceneName, bool fade)
	{
		OnLoadScene(sceneName, fade, false, false);
	}

	// throughLoader loads "<scene> Loader" first, whose AreaLoader goes on to the scene; keepHUD keeps the requested HUD.
	public void OnLoadScene(string sceneName, bool fade, bool throughLoader, bool keepHUD)
	{
		if (loading)
		{
			Debug.LogWarning("SceneManager: already loading, ignoring " + sceneName);
			return;
		}
		// For example, ("Dal Riata", true, true, false) loads the level "Dal Riata Loader".
		StartCoroutine(LoadScene(throughLoader ? sceneName + " Loader" : sceneName, fade, keepHUD));
	}

	private IEnumerator LoadScene(string sceneName, bool fade, bool keepHUD)
	{
		loading = true;
		Debug.Log("SceneManager: loading " + sceneName);
		// The HUD is DontDestroyOnLoad, so without keepHUD it has to be destroyed here or it would
		// outlive the level change.
		if (!keepHUD && currentHUD != null)
		{
			Destroy(currentHUD);
			currentHUD = null;
		}
		if (fade)
		{
			// Waiting is all the fade amounts to here: fadeDuration passes once before the load
			// and once more before OnSceneFadedIn.
			yield return new WaitForSeconds(fadeDuration);
		}
		Application.LoadLevel(sceneName);
		// Unity finishes a level load at the end of the frame.
		yield return null;
		// loading is cleared before the messages go out, so a receiver of OnSceneLoaded can start
		// the next load.
		loading = false;
		SendToScene("OnSceneLoaded");
		if (fade)
		{
			yield return new WaitForSeconds(fadeDuration);
		}
		SendToScene("OnSceneFadedIn");
	}

	private void SendToScene(string message)
	{
		foreach (Transform t in FindObjectsOfType(typeof(Transform)))
		{
			// Only root objects are messaged, because BroadcastMessage already reaches their
			// children. The object carrying this manager is skipped.
			if (t != null && t.parent == null && t.gameObject != gameObject)
			{
				t.gameObject.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public void OnRequestHUDLoad(HUDType type)
	{
		// Asking for the HUD type already shown does nothing, and any other type replaces it.
		if (currentHUD != null && currentHUDType == type)
		{
			return;
		}
		if (currentHUD != null)
		{
			Destroy(currentHUD);
		}
		Debug.Log("SceneManager: loading HUD " + type);
		Object prefab = Resources.Load("HUD/" + type.ToString());
		// A missing prefab leaves currentHUD null while the type is still recorded. Because the
		// check above needs a live HUD, the next request for that type tries the load again.
		currentHUD = prefab != null ? Instantiate(prefab) as GameObject : null;
		currentHUDType = type;
		if (currentHUD != null)
		{
			DontDestroyOnLoad(currentHUD);
		}
	}

	public void LoadCutScene(string cutSceneName, GameObject target, string functionName)
	{
		Debug.Log("SceneManager: cut scene " + cutSceneName);
		Object prefab = Resources.Load("CutScenes/Prefabs/" + cutSceneName, typeof(GameObject));
		if (prefab == null)
		{
			Debug.LogError("Missing cut scene: " + cutSceneName);
			return;
		}
		GameObject cutScene = Instantiate(prefab) as GameObject;
		// The played flag is written as soon as the prefab spawns, even if it has no CutSceneBase
		// and never starts.
		PlayerStateManager.Instance.AddEntry("CUTSCENE_" + cutSceneName + "_PLAYED", "true", true);
		CutSceneBase cutSceneBase = cutScene.GetComponentInChildren<CutSceneBase>();
		if (cutSceneBase == null)
		{
			return;
		}
		// The callback is set only when both a target and a function name are given.
		if (target != null && !string.IsNullOrEmpty(functionName))
		{
			cutSceneBase.SetupCallBack(target, functionName);
		}
		cutSceneBase.BeginCutScene();
	}

	public IEnumerator CoroutineLoadCutScene(string cutSceneName)
	{
		// Starts the cut scene with no callback and yields one frame, so a caller's coroutine can
		// yield on it.
		LoadCutScene(cutSceneName, null, string.Empty);
		yield return null;
	}
}
