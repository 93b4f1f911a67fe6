/*
 * Tracks tutorial progress and shows one tutorial popup at a time. When definitions load, it
 * restores the saved step and one-off flags from player state. Each spawn method loads a popup
 * prefab, configures its TutorialBlocker, replaces any previous popup and may stop the game clock.
 * Clearing runs a coroutine that destroys the popup, restarts the clock, and then either advances
 * the step or marks a one-off tutorial as seen and saves the flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so Instance is null until this component has awakened, and a later
	/// TutorialManager replaces an earlier one.
	/// </summary>
	static TutorialManager instance;
	/// <summary>
	/// One flag per OneOffTutorials value, indexed by the enum's integer and persisted as a
	/// colon-separated Y/N string under ONE_OFF_TUTORIALS.
	/// </summary>
	bool[] oneOffTutorialsSeen = new bool[21];
	GameObject currentPopup;
	public bool pendingTutorial;
	/// <summary>
	/// Writing this field directly skips the save that CurrentTutorialStep performs.
	/// </summary>
	public TutorialStep _step;
	
	public bool IsPopupActive {
		get {return currentPopup != null;}
	}
	public static TutorialManager Instance
	{
		get {
			return instance;
		}	
	}
	
	public TutorialStep CurrentTutorialStep {
		get {return _step;}
		set {
			// Saves the step as its integer text, for example "3", before updating the field;
			// OnDefinitionsLoaded parses that text back.
			PlayerStateManager.Instance.AddEntry("TUTORIAL_STEP", ((int) value).ToString(), false);
			_step = value;
		}
	}

	void Awake()
	{
		instance = this;
	}

	void OnDefinitionsLoaded()
	{
		// Enum.Parse accepts the stored numeric text, and the default "0" gives the enum's zero
		// value when no entry exists.
		_step = (TutorialStep) System.Enum.Parse(typeof(TutorialStep), PlayerStateManager.Instance.GetEntry("TUTORIAL_STEP", "0"));
		
		// Two saved steps are moved forward based on inventory. These assignments go to _step
		// directly, so they are saved only when the step next changes through the property.
		if (_step == TutorialStep.TenthInterrogateBlocker && InventoryManager.Instance.HasItem("interrogation_1")) {
			InventoryManager.Instance.AddItem("Kenzi's Package", 1);
			_step = TutorialStep.TenthKenzisPackageBlocker;
		} else if (_step == TutorialStep.TenthKenzisPackageBlocker && InventoryManager.Instance.HasItem("Sealed Letter")) {
			_step = TutorialStep.TenthSealedLetterBlocker;
			QuestManager.Instance.getActiveAssignments()[0].status = QuestStatus.Available;		
		}
		
		string tutorials = PlayerStateManager.Instance.GetEntry("ONE_OFF_TUTORIALS", string.Empty);
		// Splitting "Y:N:Y" marks indices 0 and 2. Entries past the array length are ignored, and
		// an empty saved string yields one empty entry that marks nothing.
		string[] tutorialValues = tutorials.Split(':');
		for (int i = 0; i < tutorialValues.Length && i < oneOffTutorialsSeen.Length; ++i) {
			if (tutorialValues[i] == "Y") {
				oneOffTutorialsSeen[i] = true;
			}
		}
		
		// Sent only after both the step and the one-off flags are loaded.
		SendMessageUpwards("OnTutorialManagerLoaded");
	}
	
	public void OnSpawnTutorial(Vector3 spotlightTarget, Vector3 spotlightSize, float arrowRotation, float arrowDistance, Vector3 boxPosition, string text, bool freezeTime = false, bool withButton = false, bool isPopupTutorial = false, OneOffTutorials oneOffTutorial = OneOffTutorials.NoOneOffTutorial, string tutorialCharacterName = "Trick")
	{
		// withButton true loads Prefabs/Tutorial/TutorialPopupWithButton; false loads
		// Prefabs/Tutorial/TutorialPopup.
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/TutorialPopup" + (withButton ? "WithButton" : string.Empty)) as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		TutorialBlocker blocker = popup.GetComponent<TutorialBlocker>();
		
		blocker.SetSpotlight(spotlightTarget, spotlightSize);
		// The arrow goes to the spotlight position set just above, so SetSpotlight must run first.
		blocker.SpawnArrow(arrowRotation, arrowDistance);
		blocker.SetBoxPosition(boxPosition);
		blocker.oneOffTutorial = oneOffTutorial;
		blocker.setCharacter( tutorialCharacterName);
		if (text != null) {
			blocker.SetTutorialText("Game Tutorial", text);
		}
		// The old popup is destroyed directly, without advancing the step or marking anything
		// seen.
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;
		// The clock is stopped only when the current HUD is a GameHUD; destroyCurrentTutorialPopup
		// restarts it when the popup is cleared.
		if (freezeTime && HUDBase.Instance != null) {
			GameHUD game = HUDBase.Instance as GameHUD;
			if (game != null) {
				game.myTimer.StopClock();
			}
		}
		
		if (isPopupTutorial && Bootloader.Instance.IsPhone()) {
			blocker.isMenuTutorial = true;
		}
	}
	
	public void OnSpawnTutorialCustomArrow(Vector3 spotlightTarget, Vector3 spotlightSize, Vector3 arrowTarget, float arrowRotation, 
		float arrowDistance, Vector3 boxPosition, string text, bool freezeTime = false, bool withButton = false, bool isPopupTutorial = false, 
		bool pointArrowAtButton = false, OneOffTutorials oneOffTutorial = OneOffTutorials.NoOneOffTutorial, string tutorialCharacterName = "Trick")
	{
		// pointArrowAtButton also forces the button prefab, because the arrow target is read from
		// that prefab's btn_close collider.
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/TutorialPopup" + (withButton||pointArrowAtButton ? "WithButton" : string.Empty)) as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		TutorialBlocker blocker = popup.GetComponent<TutorialBlocker>();
		
		//Hacky fix. It will point its arrow at the close button
		if (pointArrowAtButton) {
			// The passed arrowTarget is replaced by the centre of the close button's collider
			// bounds.
			arrowTarget = blocker.transform.Find("btn_close").collider.bounds.center;
		}
		
		blocker.SetSpotlight(spotlightTarget, spotlightSize);
		blocker.SpawnArrow(arrowTarget, arrowRotation, arrowDistance);
		blocker.SetBoxPosition(boxPosition);
		blocker.setCharacter(tutorialCharacterName);
		blocker.oneOffTutorial = oneOffTutorial;
		if (text != null) {
			blocker.SetTutorialText("Game Tutorial", text);
		}
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;
		if (freezeTime && HUDBase.Instance != null) {
			GameHUD game = HUDBase.Instance as GameHUD;
			if (game != null) {
				game.myTimer.StopClock();
			}
		}
		
		if (isPopupTutorial && Bootloader.Instance.IsPhone()) {
			blocker.isMenuTutorial = true;
		}
		
		
	}
	
	//Call this to spawn an introduction window that welcomes the player to the tutorial
	public void OnSpawnIntroTutorial() {
		// No blocker is configured here; if this prefab has no TutorialBlocker, clearing it
		// advances the main step.
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/welcomeScreen") as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;	
	}
	
	//Spawns a tutorial popup but it has no spotlight or arrow so the highlighted element will not be visibly pointed out
	public void OnSpawnTutorialNoSpotlight(Vector3 boxPosition, string text, bool freezeTime = false, string tutorialCharacterName = "Trick",  OneOffTutorials oneOffTutorial = OneOffTutorials.NoOneOffTutorial)
	{
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/NonSpotlightTutorial") as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		TutorialBlocker blocker = popup.GetComponent<TutorialBlocker>();
		blocker.SetBoxPosition(boxPosition);
		blocker.setCharacter(tutorialCharacterName);
		blocker.oneOffTutorial = oneOffTutorial;
		if (text != null) {
			blocker.SetTutorialText("Game Tutorial", text);
		}
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;
		if (freezeTime && HUDBase.Instance != null) {
			GameHUD game = HUDBase.Instance as GameHUD;
			if (game != null) {
				game.myTimer.StopClock();
			}
		}
	}
	
	public void OnSpawnTutorialZoomIn(Vector3 boxPosition, string text, bool freezeTime = false, string tutorialCharacterName = "Trick")
	{
		// No one-off id is assigned, so the blocker keeps whatever value its prefab holds.
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/ZoomInTutorial") as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		TutorialBlocker blocker = popup.GetComponent<TutorialBlocker>();
		blocker.SetBoxPosition(boxPosition);
		blocker.setCharacter(tutorialCharacterName);
		if (text != null) {
			blocker.SetTutorialText("Game Tutorial", text);
		}
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;
		if (freezeTime && HUDBase.Instance != null) {
			GameHUD game = HUDBase.Instance as GameHUD;
			if (game != null) {
				game.myTimer.StopClock();
			}
		}
	}
	
	public void OnSpawnTutorialZoomOut(Vector3 boxPosition, string text, bool freezeTime = false)
	{
		GameObject popup = Instantiate(Resources.Load("Prefabs/Tutorial/ZoomOutTutorial") as GameObject) as GameObject;
		popup.transform.position = Vector3.zero;
		popup.transform.eulerAngles = Vector3.zero;
		popup.transform.localScale = Vector3.one;
		TutorialBlocker blocker = popup.GetComponent<TutorialBlocker>();
		blocker.SetBoxPosition(boxPosition);
		if (text != null) {
			blocker.SetTutorialText("Game Tutorial", text);
		}
		if (currentPopup != null) {
			Destroy(currentPopup);
		}
		currentPopup = popup;
		pendingTutorial = false;
		GUIController.Instance.IsActive = true;
		if (freezeTime && HUDBase.Instance != null) {
			GameHUD game = HUDBase.Instance as GameHUD;
			if (game != null) {
				game.myTimer.StopClock();
			}
		}
	}

	IEnumerator destroyCurrentTutorialPopup() {
		
		// Restarts the clock whether or not this popup froze it, as long as the HUD is a GameHUD.
		if (currentPopup != null) {
			if (HUDBase.Instance != null) {
				GameHUD game = HUDBase.Instance as GameHUD;
				if (game != null) {
					game.myTimer.StartClock();
				}
			}
			
			TutorialBlocker tutorialScript = currentPopup.GetComponent<TutorialBlocker>();
			
			//need to wait at end of frame or else parent gameobjecs will not be destroyed in time
			if (currentPopup.transform.parent == null) {
				yield return new WaitForEndOfFrame();
			} 
			Destroy(currentPopup);
			// currentPopup is cleared only after the wait, so IsPopupActive stays true until then.
			currentPopup = null;
			pendingTutorial = false;
			
			// A popup with no blocker, or with no one-off id, advances the main step; otherwise
			// only its one-off flag is recorded.
			if (tutorialScript == null) {
				IncrementTutorialStep();
			}
			
			else if (tutorialScript.oneOffTutorial == OneOffTutorials.NoOneOffTutorial) {
				IncrementTutorialStep();
			} else {
				setHasSeenOneOffTutorial(tutorialScript.oneOffTutorial);
			}
		}
	}
	
	public void OnClearTutorial()
	{
		if (currentPopup != null) {
			Debug.Log("Clearing tutorial");
			// Nothing happens when no popup is shown, and the step changes only when the coroutine
			// finishes, possibly a frame later.
			StartCoroutine(destroyCurrentTutorialPopup());
		} 
	}

	public void IncrementTutorialStep() {
		// Enum arithmetic moves to the next integer value (step 4 becomes 5) and saves it through
		// the property.
		CurrentTutorialStep = CurrentTutorialStep + 1;
	}
	
	public bool hasntSeenOneOffTutorial(OneOffTutorials tutorialNumber) {
		// Indexes by the enum's integer, so a value of 21 or more throws IndexOutOfRangeException.
		return oneOffTutorialsSeen[(int) tutorialNumber] == false;
	}
	
	public void OnClearOneOffTutorial(OneOffTutorials tutorialNumber) {
		if (currentPopup != null) {
			StartCoroutine(destroyCurrentTutorialPopup());
			setHasSeenOneOffTutorial(tutorialNumber);	
		}
	}
	
	public void setHasSeenOneOffTutorial(OneOffTutorials tutorialNumber) {
		Debug.Log("setting tutorial: " + tutorialNumber + " to having been seen");
		
		//one off tutorial stuff. saves each tutorial as Y if seen, N otherwise
		oneOffTutorialsSeen[(int) tutorialNumber] = true;
		string oneOffTutorialsSeenList = string.Empty;
		// Builds ":Y:N:..." with one entry per flag and then drops the leading colon; if only
		// index 1 is seen, the saved string starts "N:Y:N" and has 21 entries.
		for (int i = 0; i < this.oneOffTutorialsSeen.Length; ++i) {
			if (oneOffTutorialsSeen[i] == true) {
				oneOffTutorialsSeenList += ":Y";
			} else {
				oneOffTutorialsSeenList += ":N";
			}
		}
		if (oneOffTutorialsSeenList.Length > 0) {
			oneOffTutorialsSeenList = oneOffTutorialsSeenList.Substring(1);
		}
		Debug.Log("Value to save = " + oneOffTutorialsSeenList);
		PlayerStateManager.Instance.AddEntry("ONE_OFF_TUTORIALS", oneOffTutorialsSeenList, true);
			
	}
}
