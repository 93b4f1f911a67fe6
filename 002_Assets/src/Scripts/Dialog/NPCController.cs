using UnityEngine;

/// <summary>
/// CLASS IS BAD PRACTICE<br></br>
/// - No child classes<br></br>
/// - Refernces inherited classes directly instead of indirectly<br></br>
/// - OnGUIButtonClicked is virtual, no real reason to be
/// </summary>
/// Behavior that lays on npces to allow them to be selected and recruited for the game.
/// 
/// Has methods like Activate and Disable to be used on the off-duty path as well so QM doesn't return "impossible" errors when she goes to off-duty etc.
public class NPCController : MonoBehaviour {
	public GameObject effect;
	// this is the controller for the npc's button, this will allow us to control it 
	public GUIButton myButton;
	public string myCharacterName;
	// this thing holds the name of the background
	public string backgroundSceneName;
	public GameObject goRoot;
	/// <summary>
	/// Falls back to this object when no root is assigned, and caches it in goRoot.
	/// </summary>
	GameObject myRoot {
		get {
			if (goRoot == null) {
				goRoot = gameObject;
			}
			return goRoot;
		}
	}
	
	public Character myCharacter;
	void Awake() {
		// load the character now
		myCharacter = DefinitionLoader.Instance.GetCharacterInstance(myCharacterName);
		if (myCharacter == null) {
			Debug.LogWarning("Couldn't load a character for " + myCharacterName);	
		}
		if (string.IsNullOrEmpty(backgroundSceneName)) {
			Debug.Log ("Background scene name not specified for NPC, using default.");
			// Used when no background name is set in the inspector.
			backgroundSceneName = "Dal Riata-Lounge";
		}
	}
	
	/// <summary>
	/// This method is so we can have npc's disabled in off-duty so it can't cause the QM to go "impossible!"
	/// This is a wierd way to do it.
	/// </summary>
	public void Deactivate() {
		// Retries the character lookup in case Awake found none.
		if(myCharacter == null){
			myCharacter =  DefinitionLoader.Instance.GetCharacterInstance(myCharacterName);
		}
		
		// should only be disabled in off-mission for now.
		myButton.disable();
	
		// Hides the root and all its children, which is this object itself when goRoot is unset.
		this.myRoot.SetActiveRecursively(false);
	}
		
	/// <summary>
	/// The inverse of the deactivate.  should bring the npc's back into play during off-duty.
	/// </summary>
	public void Activate() {
		// The root is reactivated first so the button and effect are active again before they are
		// used.
		this.myRoot.SetActiveRecursively(true);
		
		// should only be disabled in off-mission for now.
		myButton.enable();
		effect.animation.Play();
		
		// Only the Kobalo at this tutorial step blocks GUI input and spawns a pointer tutorial.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthInterrogateBlocker && myCharacterName == "Kobalo") {
			GUIController.Instance.IsActive = false;
			
			// Resets the zoom so the screen position below is taken from the unzoomed camera.
			if (CameraZoomer.Instance != null) {
				CameraZoomer.Instance.InstantReset();
			}
			
			// Maps the NPC's world position through the main camera's screen space into the HUD
			// camera's space, placing the tutorial over the NPC.
			TutorialManager.Instance.OnSpawnTutorial(HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(gameObject.transform.position)),
	new Vector3(1f,1f,1f),
	0,
	30,
	new Vector3(0,0,1500),
	"You need to question the Kobalo.  Tap on him to begin questioning.",
	false, 
	false,
	false,
	OneOffTutorials.NoOneOffTutorial,
	"Trick");
		}
	}
	
	public void Disable() {
		myButton.disable();
	}
	
	public void Enable() {
		myButton.enable ();
	}
	
	protected virtual void OnGUIButtonClicked(GUIButton b) {
		// Only characters in Ally mode respond to clicks; all others do nothing.
		if (myCharacter.mode == CharacterMode.Ally) {
			
			TutorialManager.Instance.OnClearTutorial();
			
			// holders to instantiate
			GameObject process = null;
			GameObject background = null;
			
			// if the NPC is already hired, show the active ally menu.
			if (AllyManager.Instance.IsNPCHired(myCharacter)) {
				Ally ally = AllyManager.Instance.GetAlly(myCharacter);
				process = Instantiate(Resources.Load("Menus/ActiveAllyMenu")) as GameObject;
				ActiveAllyMenu menu = process.GetComponent<ActiveAllyMenu>();
				menu.OnShowActiveAlly(ally);
				
				// Hired allies always get the lounge background, not backgroundSceneName.
				// Parenting it to the menu removes it along with the menu.
				background = Instantiate(Resources.Load("Backgrounds/Prefabs/Dal Riata-Lounge")) as GameObject;
				background.transform.parent = process.transform;
				background.transform.position += new Vector3(0,0,-500);
				
			} else {			
				// otherwise bring him to recruitment
				process = Instantiate(Resources.Load("Menus/RecruitAllyMenu") as GameObject) as GameObject;
				RecruitAllyMenu menu = process.GetComponent<RecruitAllyMenu>();
				menu.LoadBackground(backgroundSceneName);
				menu.FillCharacterScreen(myCharacter);
			}
		}
	}
}
