/*
 * Exit confirmation dialog. Close and return buttons just destroy it. The exit button, outside
 * combat, ends any active minigame with "quit" and loads the base scene. Any other button ends an
 * ongoing fight with "quit" and loads the apprehension return location.
 */
using UnityEngine;

public class ExitMenu : MonoBehaviour {

	private void OnGUIButtonClicked(GUIButton b) {
		if (b.name == "btn_close" || b.name == "btn_returnGame") {
			MenuButtonClickSound.playButtonSound();
			Destroy(this.gameObject);
		} else if (b.name == "btn_exitMenu" && null == CombatManager.Instance) {
			// get the name of the scene going back to
			string returnLocation = Application.loadedLevelName.Split('-')[0];

			// play the sound, return to conference
			MenuButtonClickSound.playButtonSound();

            // Only the first active minigame in this order gets its quit call.
            if (null != FindAndSeekGame.Instance && FindAndSeekGame.Instance.CurrentlyInFindAndSeek())
            {
                FindAndSeekGame.Instance.FindAndSeekOver("quit");
            }
            else if (null != SlidingPuzzle.Instance && SlidingPuzzle.Instance.CurrentlyInSlidingPuzzle())
            {
                SlidingPuzzle.Instance.SlidingPuzzleOver("quit");
            }
            else if (null != SafeCracking.Instance && SafeCracking.Instance.CurrentlyInSafeCracking())
            {
                SafeCracking.Instance.SafeCrackingOver("quit");
            }
            else if (null != RiddleManager.Instance && RiddleManager.Instance.CurrentlyInRiddle())
            {
                RiddleManager.Instance.RiddleOver("quit");
            }
            // The target is the loaded scene name up to its first '-': "Park-Riddle" gives "Park",
            // and a name without '-' is used whole.
            SceneManager.Instance.OnLoadScene(returnLocation, true, false, false);
			Destroy(this.gameObject);
		} else {
            // before returning to last scene, lose if combat is going on
            if (CombatManager.Instance.CurrentlyInFight())
                CombatManager.Instance.combatOver("quit");
		
			SceneManager.Instance.OnLoadScene(ApprehensionManager.Instance.returnLocation, true, false, false);
			Destroy(this.gameObject);
		}
	}
}
