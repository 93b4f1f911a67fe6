/*
 * Runs a step-by-step character creation screen: eight panels, indexed 0 to 7, are created one at
 * a time under panelMount. Panel 0 picks the fae type, panels 1 to 6 pick appearance and panel 7
 * is name entry. Clicks on items and buttons write the chosen option into the shared player
 * configuration in CharacterManager and refresh the preview model. Next and Back change the index
 * while stepping over the entries in skipList, which depends on the body type. Each panel change
 * updates the tabs, sets the zoom target of the character camera (animated in Update) and swaps
 * the model's idle animation. Finishing the name panel checks the name with a web request, and
 * only an approved name creates the character, after which the result is stored in the account's
 * character list and the screen destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterCreatorManager : MonoBehaviour
{
	/// <summary>
	/// One tab object per panel index; updateTabStates toggles their children named active, grey
	/// and inactive.
	/// </summary>
	public GameObject[] activePanelTabs;
	/// <summary>
	/// Static, so it is shared by every instance; it is passed to CreateCharacter and used as the
	/// index into the account's selectable character list.
	/// </summary>
	public static int slotForNewCharacter = 0; //the slot that the new character will be stored in
	public CharacterModel customModel;
	public TouchRotator modelRotator;
	public Camera characterCamera;
	public Camera GUICamera;
	public ScreenPinner myPinner;
	public ScreenPinner characterPinner;
	public LerpPinner characterPositioner;
	
	private enum ZoomState
	{
		Stopped, ZoomIn, ZoomOut
	}
	
	/// <summary>
	/// Drives the camera lerp in Update; doZooming sets it, and Update resets it to Stopped once
	/// the ortho size is within 1.0 of its target.
	/// </summary>
	private ZoomState zoomState;
	/// <summary>
	/// Remembers which idle animation was last started, so doZooming only cross-fades when the zoom
	/// direction actually changes.
	/// </summary>
	private ZoomState animationState;
	
	/// <summary>
	/// Divisor for the zoomed ortho size: with originalOrtho 300 and a factor of 2, zoomed panels
	/// lerp to 150.
	/// </summary>
	public float orthoZoomFactor;
	/// <summary>
	/// Lerp rate in Update; each frame's step fraction is Time.deltaTime * zoomSpeed.
	/// </summary>
	public float zoomSpeed;
	
	/// <summary>
	/// Character camera ortho size captured in Start; it is the unzoomed target and the base of the
	/// zoomed one.
	/// </summary>
	private float originalOrtho;
	
	public GUIButton closeButton;
	public GUIButton nextButton;
	public GUIButton backButton;
	public TextProcessor nextButtonText;
	
	public Transform panelMount;
	public GameObject faeSelectionPanelPrefab;
	public CharacterCreatorPanel genericPanelPrefab;
	public GameObject nameEntryPanelPrefab;
	public GameObject loadingIndicatorBlocker;
	
	/// <summary>
	/// Root object of the panel on screen; it is destroyed and replaced on every panel change.
	/// </summary>
	GameObject currentPanel;
	/// <summary>
	/// Set only while a generic panel (indices 1 to 6) is shown and null otherwise, so
	/// updateButtonStates does nothing on the fae and name panels.
	/// </summary>
	CharacterCreatorPanel currentSelectablePanel;
	int currentPanelIndex;
	
	GameObject currentFaeDetails;
	
	/// <summary>
	/// Panel indices that Next and Back step over and whose tabs are greyed; updateSkipList
	/// rebuilds it from the body type.
	/// </summary>
	List<int> skipList;

	/// <summary>
	/// Panels are indexed 0 to 7: 0 is fae selection, 1 to 6 are appearance panels and 7
	/// (NumberOfPanels - 1) is name entry.
	/// </summary>
	const int NumberOfPanels = 8;
	
	/// <summary>
	/// Color of the name text before SetError turned it red, restored when the name text is
	/// clicked; it stays black until SetError first saves one.
	/// </summary>
	Color textColor = Color.black;
	
	
	// tutorial stuff
	bool tutorial2 = false;
	
	GameObject tutorialCloseButton;
	GameObject arrow;
	
	/// <summary>
	/// Arrow position right after it spawns, restored once a fae button is pressed.
	/// </summary>
	Vector3 initialArrowPosition;

	
	/// <summary>
	/// Titles for the generic panels 1 to 6; any other index gets an empty string.
	/// </summary>
	private string mapPanelToTitle(int panelIndex)
	{
		switch(panelIndex)
		{
			case 1:		return "SELECT YOUR FACE STYLE";
			case 2:		return "SELECT YOUR SKIN COLOR";
			case 3:		return "SELECT YOUR HAIR STYLE";
			case 4:		return "SELECT YOUR HAIR COLOR";
			case 5:		return "SELECT YOUR EYE COLOR";
			case 6:		return "SELECT YOUR FACIAL HAIR";
			default:	return String.Empty;
		}
		
	}
	
	/// <summary>
	/// Panels 0, 2 and 7 show the full model; every other panel zooms the camera in.
	/// </summary>
	private bool panelIsZoomed(int panelIndex)
	{
		switch (panelIndex)
		{
			case 0:
				return false;
			case 2:
				return false;
			case 7:
				return false;
			default:
				return true;
		}
	}
	
	/// <summary>
	/// Each tab has children whose names start with active, grey or inactive, and one group is
	/// shown: active for the current panel, grey for skipped panels, inactive for the rest.
	/// Children with other names are left alone.
	/// </summary>
	private void updateTabStates()
	{
		for(int i = 0; i < activePanelTabs.Length; i++)
		{
			if(i == currentPanelIndex)
			{
				foreach(Transform t in activePanelTabs[i].transform)
				{
					if(t.name.StartsWith("active"))
					{
						t.gameObject.SetActiveRecursively(true);
					}
					else if(t.name.StartsWith("grey"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
					else if(t.name.StartsWith("inactive"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
				}
			}
			else if(skipList.Contains(i))
			{
				foreach(Transform t in activePanelTabs[i].transform)
				{
					if(t.name.StartsWith("active"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
					else if(t.name.StartsWith("grey"))
					{
						t.gameObject.SetActiveRecursively(true);
					}
					else if(t.name.StartsWith("inactive"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
				}
			}
			else
			{
				foreach(Transform t in activePanelTabs[i].transform)
				{
					if(t.name.StartsWith("active"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
					else if(t.name.StartsWith("grey"))
					{
						t.gameObject.SetActiveRecursively(false);
					}
					else if(t.name.StartsWith("inactive"))
					{
						t.gameObject.SetActiveRecursively(true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the active indicator only on items whose optionTag equals option; the tags are the
	/// icon material names set in CharacterCreatorPanel.
	/// </summary>
	private void updateButtonStates(string option)
	{
		if(currentSelectablePanel != null)
		{
			foreach(CharacterPanelItem i in currentSelectablePanel.items)
			{
				if(i.optionTag == option)
				{
					i.activeIndicator.renderer.enabled = true;
				}
				else
				{
					i.activeIndicator.renderer.enabled = false;
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Only a female body type skips a panel, so skipList holds at most index 6 and the Next and
	/// Back loops always end.
	/// </summary>
	private void updateSkipList()
	{
		skipList.Clear ();
		
		BodyType bodyType = CharacterManager.Instance.PlayerConfiguration.GetBodyType ();
		
		if (bodyType == BodyType.Female) {
            skipList.Add (6); //skip facial hair
		}
	}
	
	/// <summary>
	/// skipList must exist before Start builds the first panel, because updateTabStates reads it.
	/// </summary>
	void Awake()
	{
		skipList = new List<int> (2);
		zoomState = ZoomState.Stopped;
	}

	void Start()
	{		
		// On phones the GUI camera uses a different ortho size, and the pinner is told to
		// reposition immediately.
		if (Bootloader.Instance.IsPhone())
		{
			GUICamera.orthographicSize = Bootloader.Instance.ORTHO_SIZE_PHONE_MENU;
			myPinner.updateRightNow = true;
		}
		
		currentPanelIndex = 0;
		
		// Resets the player configuration to its defaults before the model shows it.
		CharacterManager.Instance.GoDefault();
		customModel.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
		
		// When creation is skipped, the default configuration is sent straight to slot 1, and the
		// blocker stays up while the request runs.
		if(Bootloader.Instance.skipCharacterCreation)
		{
			WebRequestManager.Instance.CreateCharacter(CharacterManager.Instance.PlayerConfiguration, 1, OnCharacterCreation);
			loadingIndicatorBlocker.SetActiveRecursively(true);
		}
		else
		{
			instantiateCurrentPanelAndSelection();
			
			// Setup buttons
			if(nextButton == null) {
				foreach(GUIButton b in GetComponentsInChildren<GUIButton>())
				{
					if(b.name.StartsWith("next"))
					{
						nextButton = b;
						break;
					}
				}
			}
			
			if(backButton == null)
			{
				foreach(GUIButton b in GetComponentsInChildren<GUIButton>())
				{
					if(b.name.StartsWith("back"))
					{
						backButton = b;
						break;
					}
				}
			}
			
			// Setup camera positions
			originalOrtho = (characterCamera.orthographicSize);
			Debug.Log(string.Format ("Original Ortho: {0}", originalOrtho));
			// Derives the positioner factor from the distance between MidL and MidR and the width
			// of the first child's collider: with a distance of 1000 and a collider 600 wide,
			// newDelta is 400, percentDelta is 200 and the factor is 0.2.
			float leftBounds = myPinner.transform.FindChild ("MidL").position.x;
			float rightBounds = myPinner.transform.FindChild ("MidR").position.x;
			float deltaBounds = Mathf.Abs(leftBounds - rightBounds);
			float newDelta = deltaBounds - transform.GetChild(0).GetComponent<BoxCollider>().size.x;
			float percentDelta = newDelta / 2.0f;
			
			characterPositioner.OnSetFactor ( percentDelta / deltaBounds );
			
			loadingIndicatorBlocker.SetActiveRecursively(false);
		}
		// The tutorial coroutine starts on this step whether or not creation was skipped.
		if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.CharacterCreatorFaeType) {
			StartCoroutine (Tutorial ());
		}
	}
	
	private IEnumerator Tutorial()
	{
	    // Waits a frame so that the scene objects looked up by name below exist.
	    yield return new WaitForEndOfFrame();
		
		// first spotlight and arrow setup
		Vector3 smallHudButtonMount = GameObject.Find ("TutorialMount").transform.position;
		// Only the mount's x and z are kept for the spotlight position.
		smallHudButtonMount.y = 0.0f;
		
		// trying to put it in the top middle of the screen
		Vector3 boxPosition = new Vector3(0.0f, 360.0f, 0.0f);
		if(Bootloader.Instance.IsPhone()) {
			boxPosition = new Vector3(0.0f, 300.0f, 0.0f);
		}
		TutorialManager.Instance.OnSpawnTutorialCustomArrow(smallHudButtonMount,
															new Vector3(7.0f, 4.0f, 1.0f),
															Vector3.zero,					// no offset for spotlight texture
															0.0f,							// no angle on spotlight texture
															80.0f,							// arrow offset distance 
															boxPosition,
															"Welcome to Lost Girl! The first thing you can do is create your own Fae Character by choosing from one of the 5 options below",
															false,
															true, 							// true to play global sound
															true,							// true to disable all other tutorials and put all info into this one tutorial
															true,							// true for dialog box mode
															OneOffTutorials.NoOneOffTutorial, "Trick");
	    
		tutorialCloseButton = GameObject.Find("btn_close");
		Debug.Log("this.tutorialCloseButton = " + tutorialCloseButton);
		if(tutorialCloseButton != null)
		{
			tutorialCloseButton.SetActive(false);
		}
	
		// wait for objects to instantiate
		yield return new WaitForEndOfFrame();
	    yield return new WaitForEndOfFrame();
		
		arrow = GameObject.Find("tutorialArrow(Clone)");
		Debug.Log("this.arrow = " + arrow);
		if(arrow != null) Debug.Log("this.arrow.transform.position = " + arrow.transform.position);
		if(arrow != null)
		{
			initialArrowPosition = arrow.transform.position;
			
			GameObject lycanButton = GameObject.Find ("btn_fae_Lycan");
			GameObject guiCameraGameObject = GameObject.Find ("GUI Camera");
			Camera guiCamera = null;
			if(guiCameraGameObject != null)
			{
				guiCamera = guiCameraGameObject.GetComponent<Camera>();
				if(lycanButton != null)	
				{
					Debug.Log("lycanButton.transform.position = " + lycanButton.transform.position);
					Debug.Log("PopupManager.Instance.GetActivePopupCamera() = " + PopupManager.Instance.GetActivePopupCamera());
					Debug.Log("guiCamera = " + guiCamera);
					// Maps the Lycan button from GUI camera world space to screen space, then into
					// the popup camera's world space, and places the arrow 50 units above it.
					arrow.transform.position = PopupManager.Instance.GetActivePopupCamera().ScreenToWorldPoint(guiCamera.WorldToScreenPoint(lycanButton.transform.position)) + new Vector3(0.0f, 50.0f, 0.0f);
				}
			}
		}
	}
	
	
	// Update is called once per frame
	void Update()
	{
		// tutorial2 makes the second tutorial message spawn only once.
		if(!tutorial2 && TutorialManager.Instance.CurrentTutorialStep == TutorialStep.CharacterCreatorRandom) {
			tutorial2 = true;
			TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero,	"If you'd prefer not to customize your own character, just press the \"Random\" button at the bottom.  " + 
																				"Good Luck!",
																false,
																"Trick",
																OneOffTutorials.NoOneOffTutorial);
		}

		// Update offset portion of zoom to the model
		if (zoomState != ZoomState.Stopped) {
			characterPinner.updateRightNow = true; // hack for the zoom stuff not working
			// ZoomIn targets originalOrtho / orthoZoomFactor, and ZoomOut returns to
			// originalOrtho.
			float targetFOV = (zoomState == ZoomState.ZoomIn) ? originalOrtho / orthoZoomFactor : originalOrtho;
			
			// Exponential approach: each frame closes the fraction Time.deltaTime * zoomSpeed of
			// the remaining gap, e.g. 0.016 * 5 = 8% per frame at about 60 fps.
			characterCamera.orthographicSize = Mathf.Lerp (
				characterCamera.orthographicSize, 
				targetFOV, 
				Time.deltaTime * zoomSpeed
			);
			
			// The lerp never reaches the target exactly, so zooming stops within 1.0 unit and the
			// last gap is left as it is.
			if (Mathf.Abs ((characterCamera.orthographicSize) - (targetFOV)) < 1.0f){
				zoomState = ZoomState.Stopped;
			}
		}
	}
	
	/// <summary>
	/// Called on each panel change; it sets the zoom target from the panel index and cross-fades
	/// the idle animation only when the direction changed.
	/// </summary>
	private void doZooming()
	{
		if (panelIsZoomed(currentPanelIndex))
		{
			zoomState = ZoomState.ZoomIn;
		}
		else
		{
			zoomState = ZoomState.ZoomOut;
		}
		
		if((customModel != null) && (animationState != zoomState))
		{
			if(panelIsZoomed(currentPanelIndex))
			{
				animationState = ZoomState.ZoomIn;
				customModel.GetAnimation().CrossFade("idleZoomed");
			}
			else
			{
				animationState = ZoomState.ZoomOut;
				customModel.GetAnimation().CrossFade("idle");
			}
		}
	}
	
	private void destroyFaeDetails()
	{
		if(currentFaeDetails != null)
		{
			Destroy (currentFaeDetails);
		}
	}
	
	/// <summary>
	/// Loads the description prefab named after the fae type from Resources and mounts it at the
	/// panel's descriptionMount. It then lights the active child only on the btn whose name ends
	/// with the fae name, e.g. btn_fae_Lycan for Lycan.
	/// </summary>
	private void presentFaeDetails(FaeType faeType)
	{
		destroyFaeDetails();
		string faeDescriptionName = faeType.ToString();
		GameObject faeDescriptionObject = (GameObject)Instantiate(Resources.Load ("CharacterBuilder/Descriptions/" + faeDescriptionName, typeof(GameObject)));
		Transform faeDescriptionMount = currentPanel.transform.FindChild("descriptionMount");
		faeDescriptionObject.transform.position = faeDescriptionMount.position;
		faeDescriptionObject.transform.rotation = faeDescriptionMount.rotation;
		faeDescriptionObject.transform.parent = currentPanel.transform;
		currentFaeDetails = faeDescriptionObject;
		
		
		foreach(Transform child in currentPanel.transform)
		{
			if(child.name.StartsWith("btn"))
			{
				if(child.name.EndsWith(faeDescriptionName))
				{
					foreach(Transform t in child.transform)
					{
						if(t.name.StartsWith("active"))
						{
							t.renderer.enabled = true;
						}
					}
				}
				else
				{
					foreach(Transform t in child.transform)
					{
						if(t.name.StartsWith("active"))
						{
							t.renderer.enabled = false;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the panel for currentPanelIndex and parents it under panelMount; callers set the
	/// index and destroy the previous panel before calling.
	/// </summary>
	private void instantiateCurrentPanelAndSelection()
	{
		// This begins our various code paths into what panel we are processing. 
		// We we handle the code paths depending on whether or not the panel is spawned by a general or special panel class
		if (currentPanelIndex == 0)
		{
			currentPanel = (GameObject)Instantiate(faeSelectionPanelPrefab);
			currentSelectablePanel = null;
			presentFaeDetails(CharacterManager.Instance.PlayerConfiguration.faeType);
		}
		else if (currentPanelIndex > 0 && currentPanelIndex < NumberOfPanels - 1)
		{
			currentSelectablePanel = (CharacterCreatorPanel)Instantiate(genericPanelPrefab);
			string option = string.Empty;
			string iconDirectory = string.Empty;
			// Each option has its own icon directory, and body-dependent ones append the body
			// type: Face plus Female gives CharacterBuilder/Icons/FaceFemale.
			switch(currentPanelIndex)
			{
				
				case 1: //face
					option = CharacterManager.Instance.PlayerConfiguration.face;
					iconDirectory = "Face" + CharacterManager.Instance.PlayerConfiguration.GetBodyType().ToString();
					break;
				case 2: //skin
					option = CharacterManager.Instance.PlayerConfiguration.skinColor;
					iconDirectory = "Skin";
					break;
				case 3: //hair
					option = CharacterManager.Instance.PlayerConfiguration.hair;
					iconDirectory = "Hair" + CharacterManager.Instance.PlayerConfiguration.GetBodyType().ToString();
					break;
				case 4: //haircolor
					option = CharacterManager.Instance.PlayerConfiguration.hairColor;
					iconDirectory = "HairColor";
					break;
				case 5: //eyes
					option = CharacterManager.Instance.PlayerConfiguration.eyeTexture;
					iconDirectory = "Eyes" + CharacterManager.Instance.PlayerConfiguration.GetBodyType().ToString();
					break;
				case 6: //facialhair
					option = CharacterManager.Instance.PlayerConfiguration.facialHair;
					iconDirectory = "FacialHair";
					break;
				default:
					break;
			}
			currentSelectablePanel.Initialize("CharacterBuilder/Icons/" + iconDirectory, mapPanelToTitle(currentPanelIndex), option);
			currentPanel = currentSelectablePanel.gameObject;
			// Highlights the item that matches the option already in the configuration.
			updateButtonStates(option);
		}
		else if (currentPanelIndex == NumberOfPanels - 1)
		{
			currentPanel = (GameObject)Instantiate(nameEntryPanelPrefab, panelMount.position, panelMount.rotation);
			currentSelectablePanel = null;
			
			// The name panel starts with a random name taken from the configuration.
			TextProcessor tf = currentPanel.transform.Find("text/text_nameValue").GetComponent<TextProcessor>();
			tf.OnSetText(CharacterManager.Instance.PlayerConfiguration.GetRandomName());
		}
		
		// Next on the last panel submits the character, so its label reads CREATE.
		if(currentPanelIndex == NumberOfPanels - 1)
		{
			nextButtonText.OnSetText ("CREATE");
		}
		else
		{
			nextButtonText.OnSetText ("NEXT");
		}
		
		// Resetting local position and rotation makes the panel's placement depend only on
		// panelMount.
		currentPanel.transform.parent = panelMount.transform;
		currentPanel.transform.localPosition = Vector3.zero;
		currentPanel.transform.localRotation = Quaternion.identity;
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		updateTabStates();
		doZooming();
		
		// Turns the preview model back to its starting rotation for each new panel.
		modelRotator.OnForceReturnZero ();
	}
	
	/// <summary>
	/// Writes option into the configuration field for the current panel; on panel 0 the whole
	/// configuration is reset to the defaults of the parsed fae type, with the default name.
	/// </summary>
	private void OnConfigurationChange(string option)
	{
		if(currentPanelIndex == 0) {
			// option must match a FaeType name exactly, e.g. Lycan, or Enum.Parse throws.
			CharacterManager.Instance.GoDefault((FaeType)Enum.Parse(typeof(FaeType),option), CharacterManager.Instance.defaultName);
		} else if (currentPanelIndex == 1) {
			CharacterManager.Instance.PlayerConfiguration.face = option;
		} else if (currentPanelIndex == 2) {
			CharacterManager.Instance.PlayerConfiguration.skinColor = option;
		} else if (currentPanelIndex == 3) {
			CharacterManager.Instance.PlayerConfiguration.hair = option;
		} else if (currentPanelIndex == 4) {
			CharacterManager.Instance.PlayerConfiguration.hairColor = option;
		} else if (currentPanelIndex == 5) {
			CharacterManager.Instance.PlayerConfiguration.eyeTexture = option;
		} else if (currentPanelIndex == 6) {
			CharacterManager.Instance.PlayerConfiguration.facialHair = option;
		} else if (currentPanelIndex == NumberOfPanels - 1) {
			CharacterManager.Instance.PlayerConfiguration.name = option;
		}
		
		// The body type may have changed, so the skip list is rebuilt before the model and the
		// tabs are refreshed.
		updateSkipList();
		customModel.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
	
		// Play switches at once instead of cross-fading, and defaultAnimationName records which
		// idle animation the model uses.
		if(panelIsZoomed(currentPanelIndex))
		{
			animationState = ZoomState.ZoomIn;
			customModel.GetAnimation().Play ("idleZoomed");
			customModel.defaultAnimationName = "idleZoomed";
		}
		else
		{
			animationState = ZoomState.ZoomOut;
			customModel.GetAnimation().Play ("idle");
			customModel.defaultAnimationName = "idle";
		}
		
		updateTabStates();
		updateButtonStates(option);
		DebugConfiguration();
	}
	
	private void DebugConfiguration()
	{
		Debug.Log (CharacterManager.Instance.PlayerConfiguration.ToString());
	}
	
	/// <summary>
	/// Steps back over skipped indices: from 7 with a female body, 6 is skipped and the target is
	/// 5. At index 0 the target is -1 and nothing happens.
	/// </summary>
	private void OnBackClicked()
	{
		int targetIndex = currentPanelIndex - 1;
		while(skipList.Contains (targetIndex)) { targetIndex--; }
		if(targetIndex >= 0) {
			currentPanelIndex = targetIndex;
			Destroy (currentPanel.gameObject);
			instantiateCurrentPanelAndSelection();
		}
	}
	
	/// <summary>
	/// Steps forward over skipped indices: from 5 with a female body the target becomes 7. Past the
	/// last panel, targetIndex equals NumberOfPanels and the name is submitted instead.
	/// </summary>
	private void OnNextClicked()
	{
		int targetIndex = currentPanelIndex + 1;
		while(skipList.Contains (targetIndex)) { targetIndex++; }
		if(targetIndex < NumberOfPanels) {
			currentPanelIndex = targetIndex;
			Destroy (currentPanel.gameObject);
			instantiateCurrentPanelAndSelection();
		} else if(targetIndex == NumberOfPanels) {
			
			// disable their next button to stop many requests
			nextButton.disable();
			
			// The name is read from the TextMesh on the name panel, the same object that received
			// the random name.
			TextMesh uiText = currentPanel.transform.Find("text/text_nameValue").GetComponent<TextMesh>();
			if(uiText != null)
			{
				WebRequestManager.Instance.CheckNameAgainstFilter(uiText.text, OnSuccess, OnFailure);
			}
		}
	}
	
	/// <summary>
	/// Only an approved name is stored, using the name the server returns, and then used to create
	/// the character; a rejected name re-enables Next and turns the name red.
	/// </summary>
	void OnSuccess(NameChangeResponse response) 
	{
		if(response.approved == true)
		{
			CharacterManager.Instance.PlayerConfiguration.name = response.name;
			WebRequestManager.Instance.CreateCharacter(CharacterManager.Instance.PlayerConfiguration, slotForNewCharacter, OnCharacterCreation);
			
			loadingIndicatorBlocker.SetActiveRecursively(true);
		}
		else
		{
			// we want to re-enable the creation button
			nextButton.enable();
			
			SetError();
		}
	}
	
	void OnFailure(string error)
	{
		// we want to re-enable the creation button
		nextButton.enable();
	}
	
	/// <summary>
	/// Saves the current color unless it is already red, so a second rejection does not overwrite
	/// the color to restore.
	/// </summary>
	void SetError()
	{
		TextMesh uiText = currentPanel.transform.Find("text/text_nameValue").GetComponent<TextMesh>();
		
		if (uiText == null) return;  
		
		if(Color.red != uiText.renderer.material.GetColor("_Color"))
		{
			textColor = uiText.renderer.material.GetColor("_Color");
		}
		uiText.renderer.material.SetColor("_Color", Color.red);
		
	}
	
	/// <summary>
	/// Selects the new character, loads player state, stores the character at slotForNewCharacter
	/// in the account list and sends two analytics events before destroying this screen.
	/// </summary>
	private void OnCharacterCreation(SingleCharacterResponse charResponse)
	{
		int newSelectedCharID = charResponse.character.id;
		PlayerManager.Instance.CharacterID = newSelectedCharID;
		PlayerStateManager.Instance.Load();
		
		// Increase the size of the array to accomodate new allocation
		if(slotForNewCharacter > AccountStateManager.Instance.selectableCharacters.Length-1)
		{
			CharacterResponse[] newArray = new CharacterResponse[slotForNewCharacter+1];
			
			for(int i = 0; i < AccountStateManager.Instance.selectableCharacters.Length; i++) {
				newArray[i] = AccountStateManager.Instance.selectableCharacters[i];
			}
			AccountStateManager.Instance.selectableCharacters = newArray;
		}
		
		AccountStateManager.Instance.selectableCharacters[slotForNewCharacter] = charResponse.character;
		
		// send a create_character event to the VELTAVIK analytics plugin
		UnityVeltavikPlugin.SendGeneralEvent("create_character", new object[] { CharacterManager.Instance.PlayerConfiguration }, null);
		
		// send a create_character event to Flurry Analytics
		Dictionary<string, string> myDictionary = FlurryDictionaryCreator.createFlurryDictionary();
		myDictionary.Add("eyeTexture", CharacterManager.Instance.PlayerConfiguration.eyeTexture);
		myDictionary.Add("face", CharacterManager.Instance.PlayerConfiguration.face);
		myDictionary.Add("facialHair", CharacterManager.Instance.PlayerConfiguration.facialHair);
		myDictionary.Add("faeType", CharacterManager.Instance.PlayerConfiguration.faeType.ToString());
		myDictionary.Add("hair", CharacterManager.Instance.PlayerConfiguration.hair);
		myDictionary.Add("hairColor", CharacterManager.Instance.PlayerConfiguration.hairColor);
		myDictionary.Add("skinColor", CharacterManager.Instance.PlayerConfiguration.skinColor);
		FlurryAndroid.logEvent("create_character", myDictionary, false);
		
		Destroy (this.gameObject);
	}
	
	void OnCharacterPanelItemClicked(string option)
	{
		OnConfigurationChange(option);
	}
	
	/// <summary>
	/// Every GUI button click arrives here; next, back and close are told apart by reference, and
	/// the rest by name.
	/// </summary>
	void OnGUIButtonClicked(GUIButton b)
	{
		if(b == nextButton) {
			MenuButtonClickSound.playButtonSound();
			OnNextClicked();
		} else if (b == backButton) {
			MenuButtonClickSound.playButtonSound();
			OnBackClicked();
		} else if(b == closeButton) {
			MenuButtonClickSound.playButtonSound();
			// Close also creates the character from the configuration as it stands, without the
			// name check.
			WebRequestManager.Instance.CreateCharacter(CharacterManager.Instance.PlayerConfiguration, slotForNewCharacter, OnCharacterCreation);
			loadingIndicatorBlocker.SetActiveRecursively(true);
		} else if (b.name.StartsWith("btn_fae_")) {
			MenuButtonClickSound.playButtonSound();
			// Drops the 8-character btn_fae_ prefix, so btn_fae_Lycan gives Lycan.
			string faeType = b.name.Substring(8);
			OnConfigurationChange(faeType);
			presentFaeDetails(CharacterManager.Instance.PlayerConfiguration.faeType);
			
			// The tutorial close button is found only during the fae tutorial; pressing a fae
			// shows it and moves the arrow back to where it spawned.
			if(tutorialCloseButton != null)
			{
				tutorialCloseButton.SetActive(true);
				arrow.transform.position = initialArrowPosition;
			}
			
		} else if(b.name.StartsWith("text_name")) {
			MenuButtonClickSound.playButtonSound();
			TextMesh uiText = currentPanel.transform.Find("text/text_nameValue").GetComponent<TextMesh>();
			
			// Restores the color saved by SetError once the player taps the name; nothing happens
			// while textColor is still black.
			if( null != uiText && Color.black != textColor)
			{
				uiText.renderer.material.SetColor("_Color", textColor);
			}
		} else if (b.name == "btn_Random") {
			MenuButtonClickSound.playButtonSound();
			// Random picks from five fae types, copies the appearance onto fresh defaults for that
			// type and name, and jumps straight to the name panel.
			CharacterConfiguration randomConfig = CharacterManager.Instance.Builder.BuildRandomCharacter(new FaeType []{	FaeType.Lycan,
																			FaeType.Telepath,
																			FaeType.Succubus,
																			FaeType.DaoineSidhe,
																			FaeType.Oracle});
			CharacterManager.Instance.GoDefault(randomConfig.faeType, randomConfig.name);
			CharacterManager.Instance.PlayerConfiguration.face = randomConfig.face;
			CharacterManager.Instance.PlayerConfiguration.hair = randomConfig.hair;
			CharacterManager.Instance.PlayerConfiguration.eyeTexture = randomConfig.eyeTexture;
			CharacterManager.Instance.PlayerConfiguration.skinColor = randomConfig.skinColor;
			CharacterManager.Instance.PlayerConfiguration.hairColor = randomConfig.hairColor;
			CharacterManager.Instance.PlayerConfiguration.facialHair = randomConfig.facialHair;
			customModel.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
			// The body type may have changed, so the skip list is refreshed before the tabs are
			// redrawn.
			updateSkipList();
			currentPanelIndex = NumberOfPanels - 1;
			Destroy (currentPanel.gameObject);
			instantiateCurrentPanelAndSelection();
		}
		
	}
}
