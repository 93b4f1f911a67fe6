/*
 * Requests the game HUD on Awake; OnSceneLoaded then spawns the word puzzle and, if the HUD is a
 * GameHUD, starts a 180-second timer.
 */
using UnityEngine;

public class RiddleLoader : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.GameHUD);
	}
	
	void OnSceneLoaded () {
		GameObject go = Instantiate(Resources.Load("RiddleGame/WordPuzzle")) as GameObject;
        if(HUDBase.Instance != null && HUDBase.Instance is GameHUD)
            (HUDBase.Instance as GameHUD).StartGameTimer(180f, this.gameObject);
	}
}
