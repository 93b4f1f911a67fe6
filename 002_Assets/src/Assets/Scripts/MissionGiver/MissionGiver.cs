/*
 * Runs one pop-up that shows an assignment's intro or completion, or a default chat with a
 * character, and applies the assignment's effects when it closes. Each public OnShow call starts a
 * coroutine that may first play an intermission cut scene and wait until no CutSceneBase is left.
 * It then scales the root from zero to one and fills three child mounts found in Awake: a
 * character (an expression if the NPC is in the current area, otherwise a phone picture), an
 * optional background and a paper prefab. currentAssignment, the optional assignment list, lastBG
 * and isMissionComplete are shared between the show coroutines, the button handler and the closer.
 * CloseMissionGiver comes last: it updates quest, tutorial and reward state and then destroys the
 * whole object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static SocialNetworking;


public class MissionGiver : MonoBehaviour {
	
	/// <summary>
	/// Awake overwrites this, so the most recently awoken pop-up is the one Instance returns.
	/// </summary>
	private static MissionGiver _instance;
	
	public static MissionGiver Instance{
		get { return _instance; }
	}
	
	/// <summary>
	/// Child anchors looked up by name in Awake. Character, background and paper instances are
	/// parented here at zero local position and rotation.
	/// </summary>
	private Transform charMount;
	private Transform bgMount;
	private Transform paperMount;

	/// <summary>
	/// The spawned instances now on show. LoadCharPic, LoadCharExpression and LoadPaper destroy the
	/// previous character or paper before replacing it.
	/// </summary>
	private GameObject character;
	private GameObject background;
	private GameObject paper;
	
	
	private Assignment currentAssignment;
	
	
	/// <summary>
	/// Non-null only when the pop-up was opened with a list. Index 0 is the assignment on show, and
	/// the left and right buttons rotate the list.
	/// </summary>
	private List<Assignment> currentAssignementList;
	/// <summary>
	/// The background passed to the last ShowingAssignment. Rotating the list passes it again, so
	/// the same background is requested.
	/// </summary>
	private string lastBG;
	
	/// <summary>
	/// Set only by SetAssignmentCompletedPaper. It tells MissionGiverCloser to run the completion
	/// branch.
	/// </summary>
	private bool isMissionComplete = false;
	
	private void Awake(){
		_instance = this;
		charMount = transform.FindChild ("CharacterMount");
		bgMount = transform.FindChild ("BGMount");
		paperMount = transform.FindChild ("PaperMount");
		
		// Kept invisible at zero scale until a show coroutine has finished any intermission and
		// sets the scale to one.
		transform.localScale = Vector3.zero; 
	}
		
	
	public void OnShowAssignmentInfo(Assignment a){
		StartCoroutine (ShowingAssignment (a, string.Empty));	
	}
	
	
	
	public void OnShowAssignmentInfo(List<Assignment> a){
		StartCoroutine (ShowingAssignment (a, string.Empty));
	}
	
	public void OnShowAssignmentInfo(Assignment a, string bg){
		StartCoroutine (ShowingAssignment (a, bg));	
	}
	
	public void OnShowAssignmentInfo(List<Assignment> a, string bg){
		StartCoroutine (ShowingAssignment (a, bg));
	}
	
	public void OnShowDefaultInfo(Character c, string bg) {
		StartCoroutine(ShowingDefault(c, bg));	
	}
	
	/// <summary>
	/// Does no cut-scene check and leaves currentAssignment unchanged, so closing afterwards acts
	/// on whatever assignment was last set (null on a fresh instance).
	/// </summary>
	private IEnumerator ShowingDefault(Character c, string bg) {
		Debug.Log("Showing default mission giver Pop-up.");
		if(bg != string.Empty){
			LoadBackground(bg);
		}

		// Display the character using an expression if they are present in the area
		// that we are currently in; otherwise, display only their phone pic.
		if(AreaMap.Instance != null && AreaMap.Instance.CharacterPresentInScene(c)) {
			StartCoroutine(LoadCharExpression(c.baseName, Expression.Default));
		} else {
			LoadCharPic(c.baseName);
		}
		
		transform.localScale = Vector3.one;
		
		LoadPaper("Default");
		MissionGiverPaper mgp = paper.GetComponent<MissionGiverPaper>();
		
		// The base name is upper-cased, so "abc" gives "CHATTING WITH ABC".
		string title = "CHATTING WITH " + c.baseName.ToUpper();
		mgp.title.OnSetText(title);
		
		if(c.defaultText != null) {
			mgp.dialogue.OnSetText(c.defaultText);
		}
		
		StartCoroutine(PlayQuipFor(c.GetBaseName(), "Given"));
		
		yield return null;
	}
	
	/// <summary>
	/// Shows the head of the list. It runs again after each left or right rotation, which re-checks
	/// the intermission and reloads the character and paper for the new head.
	/// </summary>
	private IEnumerator ShowingAssignment (List<Assignment> a, string bg){
		currentAssignementList = a;
		// An empty list throws here, so callers must pass at least one assignment.
		currentAssignment = currentAssignementList[0];
		
		// The intermission plays before the intro only when its time value is 0 and the assignment
		// is still Available.
		if (currentAssignment.intermission != string.Empty && currentAssignment.intermissionTime == 0 && currentAssignment.status == QuestStatus.Available){
			SceneManager.Instance.LoadCutScene (currentAssignment.intermission, null, string.Empty);
			// The one-second wait gives the cut scene time to spawn. The loop then polls every 0.2
			// s until FindObjectOfType returns null, so the pop-up stays hidden while the scene
			// object exists.
			yield return new WaitForSeconds (1f);
			
			CutSceneBase csb = FindObjectOfType(typeof (CutSceneBase)) as CutSceneBase;
			while (csb != null){
				yield return new WaitForSeconds (0.2f);
				csb  = FindObjectOfType (typeof (CutSceneBase)) as CutSceneBase;
			}
		}
		
		transform.localScale = Vector3.one;
		
		lastBG = bg;
		
		if(bg != string.Empty){
			LoadBackground (bg);	
		}
		
		// Display the character using an expression if they are present in the area
		// that we are currently in; otherwise, display only their phone pic.
		if(AreaMap.Instance != null && AreaMap.Instance.CharacterPresentInScene(currentAssignment.intro_giver)) {
			StartCoroutine(LoadCharExpression(currentAssignment.intro_giver.GetBaseName(), currentAssignment.intro_expression));	
		} else {
			LoadCharPic(currentAssignment.intro_giver.GetBaseName());	
		}
			
		// Called at once, so the paper and its quip start without waiting for LoadCharExpression,
		// which yields a frame before it spawns anything.
		SetAssignmentBeginPaper(currentAssignment);
	}
	
	public int getAssignementCount() {
		if (currentAssignementList == null) return 0;
		return currentAssignementList.Count;
	}
	
	public Assignment getAssignment(int cur) {
		// Out-of-range indexes return null. With 3 assignments, getAssignment(3) and
		// getAssignment(-1) both give null.
		if (currentAssignementList == null || cur < 0 || cur >= currentAssignementList.Count) return null;
		return currentAssignementList[cur];
	}
	
	private IEnumerator ShowingAssignment (Assignment a, string bg){
		// Clearing the list makes getAssignementCount return 0, and MissionGiverPaper then
		// destroys its left and right buttons.
		currentAssignementList = null;
		currentAssignment = a;
		
		if (a.intermission != string.Empty && a.intermissionTime == 0 && a.status == QuestStatus.Available){
			SceneManager.Instance.LoadCutScene (a.intermission, null, string.Empty);
			yield return new WaitForSeconds (1f);
			
			CutSceneBase csb = FindObjectOfType(typeof (CutSceneBase)) as CutSceneBase;
			while (csb != null){
				yield return new WaitForSeconds (0.2f);
				csb  = FindObjectOfType (typeof (CutSceneBase)) as CutSceneBase;
			}
		}
		
		transform.localScale = Vector3.one;
		
		lastBG = bg;
		
		if(bg != string.Empty){
			LoadBackground (bg);	
		}
			
		// Display the character using an expression if they are present in the area
		// that we are currently in; otherwise, display only their phone pic.
		if(AreaMap.Instance != null && AreaMap.Instance.CharacterPresentInScene(a.intro_giver)) {
			StartCoroutine(LoadCharExpression(a.intro_giver.GetBaseName(), a.intro_expression));	
		} else {
			LoadCharPic(a.intro_giver.GetBaseName());	
		}
		
		SetAssignmentBeginPaper (a);
	}
	
	public void OnShowAssignmentCompletion(Assignment a){
		StartCoroutine (CompletedAssignment (a, string.Empty));	
	}
	
	public void OnShowAssignmentCompletion(Assignment a, string bg) {
		StartCoroutine (CompletedAssignment (a, bg));	
	}
	
	private IEnumerator CompletedAssignment(Assignment a, string bg){
		currentAssignment = a;
		
		Debug.Log (a.ToString ());
		
		// Lockdown is set before any cut scene plays.
		QuestManager.Instance.Lockdown = a.setLockdownAfter;
		
		// Unlike the intro path, the pre-outro intermission does not check the assignment's
		// status.
		if (a.intermission != string.Empty && a.intermissionTime == IntermissionPlacement.PreOutro ){
			SceneManager.Instance.LoadCutScene (a.intermission, null, string.Empty);
			yield return new WaitForSeconds (1f);
			
			CutSceneBase csb = FindObjectOfType(typeof (CutSceneBase)) as CutSceneBase;
			while (csb != null){
				yield return new WaitForSeconds (0.2f);
				csb  = FindObjectOfType (typeof (CutSceneBase)) as CutSceneBase;
			}
		}
		
		transform.localScale = Vector3.one;
		
		// Counted each time a completion is shown, after any pre-outro cut scene.
		AchievementSystem.Instance.IncrementAchievementBlock (6, 1, 5);
		
		// This completed quest unlocks some character(s) before
		// the reward and outro text is display. 
		foreach (Character c in currentAssignment.characterUnlocksAfter){
			QuestManager.Instance.OnUnlockCharacter (c);	
		}
		
		// Display the character using an expression if they are present in the area
		// that we are currently in; otherwise, display only their phone pic.
		if(AreaMap.Instance != null) {
			// Presence is decided through the scene's NPC controller, which also supplies a
			// fallback background name.
			NPCController npc = AreaMap.Instance.GetNPCControllerFromScene(a.outro_giver);
			if(npc != null) {
				StartCoroutine(LoadCharExpression(a.outro_giver.GetBaseName(), a.outro_expression));
				
				// A background passed in wins; the NPC's background is used only when the caller
				// passed an empty string.
				if(bg == string.Empty) {
					bg = npc.backgroundSceneName;
				}
			} else {
				LoadCharPic(a.outro_giver.GetBaseName());
			}
		} else {
			LoadCharPic(a.outro_giver.GetBaseName());
		}
		
		if(bg != string.Empty) {
			LoadBackground (bg);
		}

		SetAssignmentCompletedPaper (a);
	}
	
	
	private void SetAssignmentBeginPaper(Assignment a) {
		LoadPaper ("InProgress");
 		paper.GetComponent<MissionGiverPaper>().SetupPaperForInProgress(a);
		StartCoroutine(PlayQuipFor(a.intro_giver.GetBaseName (), "Given"));
	}
	
	private void SetAssignmentCompletedPaper(Assignment a) {
		// Marks the pop-up so that closing runs the completion branch, not only the acceptance
		// branch.
		isMissionComplete = true;
		
		LoadPaper ("Complete");
 		paper.GetComponent<MissionCompletePaper>().SetupPaperForComplete(a);
		StartCoroutine(PlayQuipFor(a.outro_giver.GetBaseName (), "Complete"));
	}
	
	/// <summary>
	/// Loads Prefabs/MissionGivers/Paper/&lt;name&gt;; this class uses "Default", "InProgress" and
	/// "Complete". Unity defers Destroy to the end of the frame, so the old paper lingers until
	/// then.
	/// </summary>
	public void LoadPaper (string name){
		if (paper != null)
			Destroy (paper);
		
		paper= Instantiate (Resources.Load ("Prefabs/MissionGivers/Paper/"+name)) as GameObject;
		paper.transform.parent = paperMount;
		paper.transform.localPosition = Vector3.zero;
		paper.transform.localEulerAngles = Vector3.zero;

	}
	
	/// <summary>
	/// The old character is destroyed even when the phone picture is null, which leaves the mount
	/// empty.
	/// </summary>
	public void LoadCharPic (string name){
		if (character != null)
			Destroy(character);
		
		GameObject go = DefinitionLoader.Instance.GetCharacter(name, true).GetPhonePic();
		
		if (go != null){
			character = Instantiate (go) as GameObject;
			character.transform.parent = charMount;
			character.transform.localPosition = Vector3.zero;
			character.transform.localEulerAngles = Vector3.zero;	
		}

	}
	
	/// <summary>
	/// The old character goes at once, but the new one spawns only after WaitForEndOfFrame. The
	/// expression prefab must carry a CharacterInfo, whose name is set to the requested name.
	/// </summary>
	public IEnumerator LoadCharExpression (string name, Expression exp) {
		if (character != null)
			Destroy(character);
		
		BaseCharacter c = DefinitionLoader.Instance.GetCharacter(name, true);
		GameObject go = c.GetCharacterEmotion(exp);
		
		yield return new WaitForEndOfFrame();
		
		if (go != null) {
			character = Instantiate (go) as GameObject;
			
			CharacterInfo info = character.GetComponent<CharacterInfo>();
			info.SetName(name);
			
			character.transform.parent = charMount;
			character.transform.localPosition = Vector3.zero;
			character.transform.localEulerAngles = Vector3.zero;
		}	
	}
	
	/// <summary>
	/// Does nothing if Backgrounds/Prefabs/&lt;name&gt; does not exist. Unlike the other mounts, it
	/// also resets the scale to one.
	/// </summary>
	private void LoadBackground (string name){		
		GameObject go = Resources.Load ("Backgrounds/Prefabs/"+name) as GameObject;
		
		if (go == null)
			return;

		background = Instantiate (go) as GameObject;
		background.transform.parent = bgMount;
		background.transform.localPosition = Vector3.zero;
		background.transform.localEulerAngles = Vector3.zero;
		background.transform.localScale = Vector3.one;
	}
	
	// Play a quip for the given character based on the activity the player is undertaking.
	// subfolder can be "Given" or "Complete"
	private IEnumerator PlayQuipFor(string characterName, string subfolder) {
		
		// Same test as the display code: with no area map, or with the character absent from the
		// scene, the quip is treated as a phone call.
		bool playPhoneRinging = AreaMap.Instance == null || !AreaMap.Instance.CharacterPresentInScene(DefinitionLoader.Instance.GetCharacter(characterName, true));
		if (playPhoneRinging) {
			// Wait for a bit realistically after you receive the mission
			// before pulling it up
			yield return new WaitForSeconds(0.2f);
			
			// Play some phone ringing noises
			AudioClip ring = Resources.Load("Sounds/Effects/ShortPhoneRing") as AudioClip;
			// The wait after this call is ring.length + 0.3 s, so a 1.2 s ring delays the quip by
			// 1.5 s.
			SoundManager.Instance.PlayEffect(ring);
			
			// Wait for the ring length, and a little bit more after so they can pick it up before chatting
			yield return new WaitForSeconds(ring.length + 0.3f);
		} else {
			// Playing the person standing there talking sounds.
			yield return new WaitForSeconds(0.8f);
		}
		
		

		// For character "x" and subfolder "Given", clips come from Sounds/Quips/x/Given and
		// Sounds/Quips/x/Mission together.
		string path1 = "Sounds/Quips/" + characterName + "/" + subfolder;
		string path2 = "Sounds/Quips/" + characterName + "/Mission";

		// 15 is only the starting capacity; the list grows as needed.
		List<string> results = new List<string>(15);

		results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath( path1 ));
		results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath( path2 ));

		Debug.Log("Paths: " + path1 + ", " + path2 + "\n" + string.Join("\n", results.ToArray()));
		
		if(results.Count > 0) {
			// The upper bound of the int overload is exclusive, so 4 results give an index from 0
			// to 3.
			int index = Random.Range(0, results.Count);
			AudioClip toPlay = Resources.Load(results[index]) as AudioClip;
			SoundManager.Instance.PlayEffect(toPlay);
		}
	}
	
	public void CloseMissionGiver(){
		StartCoroutine (MissionGiverCloser ());	
	}
	
	/// <summary>
	/// Visuals are destroyed first, but the object itself only at the very end. Destroying it
	/// earlier would stop this coroutine during the cut-scene waits.
	/// </summary>
	private IEnumerator MissionGiverCloser(){
		if (character != null)
			Destroy (character);
		
		if (background != null)
			Destroy (background);
		
		if (paper != null)
			Destroy (paper);
		
		
		if (currentAssignment != null){
			// The post-intro intermission plays only while the assignment is still Available, that
			// is, right after its intro and before it is accepted.
			if (currentAssignment.intermission != string.Empty && currentAssignment.intermissionTime == IntermissionPlacement.PostIntro && currentAssignment.status == QuestStatus.Available){
				SceneManager.Instance.LoadCutScene (currentAssignment.intermission, null, string.Empty);
				yield return new WaitForSeconds (1f);

				CutSceneBase csb = FindObjectOfType(typeof (CutSceneBase)) as CutSceneBase;
				while (csb != null){
					yield return new WaitForSeconds (0.2f);
					csb  = FindObjectOfType (typeof (CutSceneBase)) as CutSceneBase;
				}
			}

			// The acceptance branch: it marks the assignment Accepted, saves it, and applies its
			// "before" unlocks and locks and its tutorial triggers.
			if(currentAssignment.status == QuestStatus.Available) {
				//currently available
				currentAssignment.status = QuestStatus.Accepted;
				
				// Saved under a key built from the id; assignment 7 is stored as
				// ACTIVE_ASSIGNMENT_7.
				PlayerStateManager.Instance.AddEntry("ACTIVE_ASSIGNMENT_" + currentAssignment.id, currentAssignment.ToJSON(), false);
				//Checking for milestone.  
				(HUDBase.Instance as MapHUD).AssignmentAccepted(currentAssignment);
				//If this is the first or second assignment, increment tutorial step. 
				if (currentAssignment.id == 2 || currentAssignment.id == 3)
			        TutorialManager.Instance.IncrementTutorialStep();

				foreach (Location l in currentAssignment.locationUnlocks) {
					QuestManager.Instance.OnUnlockLocation(l);
				}
				
				QuestManager.Instance.ProcessMapZones(currentAssignment);
				
				// Locks run before unlocks, so a character in both lists ends up unlocked.
				foreach (Character c in currentAssignment.characterLocksBefore) {
					QuestManager.Instance.OnLockCharacter(c);
				}
				
				foreach (Character c in currentAssignment.characterUnlocksBefore) {
					QuestManager.Instance.OnUnlockCharacter(c);
				}
				
				// Find access quests for the new assignment and get it set up in the player stat
				foreach(Objective obj in currentAssignment.objectives) {
					// For each Access objective, only the first area is passed on, cast to Room.
					if(obj.activity == QuestActivity.Access) {
						if(obj.objAreas.Count != 1) {
							Debug.LogError("Access quest #" + currentAssignment.id + " has more than one location!");
						}
						QuestManager.Instance.OnAccessQuestBegin((obj.objAreas[0] as Room));
					}
				}
				
				//Check Current Tutorial to see if we need to trip the next memento quest. 
				if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TenthSealedLetterBlocker)
				{ 
					// Moving to Eleventh here lets the next if handle it in the same close, so
					// both steps can happen at once.
					TutorialManager.Instance.CurrentTutorialStep = TutorialStep.EleventhInventoryBlocker;
				}
				if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.EleventhInventoryBlocker) {
					if (CameraZoomer.Instance != null)
						CameraZoomer.Instance.InstantReset();
					
					// If the player already holds the letter, the inventory prompt is skipped and
					// the step goes on to the city-button blocker.
					if (InventoryManager.Instance.GetQuantityOfInventoryItem("Sealed Letter:Use")>0) {
				        TutorialManager.Instance.CurrentTutorialStep = TutorialStep.TwelfthCityButtonBlocker;   
					} else {
						TutorialManager.Instance.OnSpawnTutorial(
							HUDBase.Instance.transform.Find("BotR/btn_shopInventory").position + new Vector3(0,0,1000),
							new Vector3(1.5f,1.5f,1.0f),
							0, 0,
							new Vector3(0, 0, 2200),
							"To Read the Letter you will have to go to your Inventory.  You can check your Inventory by tapping the Store Button",
							false, false, false, OneOffTutorials.NoOneOffTutorial, "Trick"
						);
					}
				}
				
				// Assignment 12 activates the city button whatever the tutorial step; the tutorial
				// prompt is shown only at the matching step.
				if (currentAssignment.id == 12) {
                    (((HUDBase.Instance as MapHUD).cityButton as GUIButton)).gameObject.SetActiveRecursively(true);

                    if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TwelfthCityButtonBlocker)
                    {
                        if (CameraZoomer.Instance != null)
                            CameraZoomer.Instance.InstantReset();

							TutorialManager.Instance.OnSpawnTutorial(((HUDBase.Instance as MapHUD).cityButton).collider.bounds.center,
							Vector3.one, 0, 0, new Vector3(0, 0, 2200),
							"Your next assignment requires that you leave the Dal Riata.  To explore the City, tap on the \"Go to City\" Button on the top-right of the screen here",
							false, false, false, OneOffTutorials.NoOneOffTutorial, "Kenzi");
                    }
				}

				//Check if we need to tutorialize about the SLUM
				if (currentAssignment.id == 15 && TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.GetToTheSlums)) {
					// Shown only while the one-off tutorial has not been seen yet.
					TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero,
																		"Your next Assignment requires that you " +
					        											"go find the Collector in the City Slums." +
					        											"To find the Slums location, you have to go back to the City.",
																		false, "Trick", OneOffTutorials.GetToTheSlums);
				}
				
				//Check if we need to tutorialize about the Police
				if(currentAssignment.id == 19 && TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.GetToThePoliceStation)) {
					TutorialManager.Instance.OnSpawnTutorialNoSpotlight(Vector3.zero, 
					                                                    "Looks like you're going to have to find Dyson at the Police Station! " +
					                                                    "To do this you will have to return to the City and look for the Police Station Icon.", 
					                                                    false, "Trick", OneOffTutorials.GetToThePoliceStation);
				}
			}
			// Runs independently of the acceptance branch and only after a completion paper was
			// shown.
			if (isMissionComplete) {
				if (currentAssignment.intermission != string.Empty && currentAssignment.intermissionTime == IntermissionPlacement.PostOutro ){
					SceneManager.Instance.LoadCutScene (currentAssignment.intermission, null, string.Empty);
					yield return new WaitForSeconds (1f);
					
					CutSceneBase csb = FindObjectOfType(typeof (CutSceneBase)) as CutSceneBase;
					while (csb != null){
						yield return new WaitForSeconds (0.2f);
						csb  = FindObjectOfType (typeof (CutSceneBase)) as CutSceneBase;
					}
				}
				
				
				
				// The "after" locks on characters and locations are applied here, at close. The
				// "after" character unlocks were applied earlier, when the completion was shown.
				foreach (Character c in currentAssignment.characterLocksAfter){
					QuestManager.Instance.OnLockCharacter (c);
				}
				
				foreach (Location l in currentAssignment.locationLocks){
					QuestManager.Instance.OnLockLocation(l);
				}
				
				// Adds one explosion icon for each positive reward type. OnCompleteQuest is called
				// last, after all locks.
				if (currentAssignment.cashReward > 0){
					RewardExplosionManager.Instance.AddExplosionItem (Resources.Load ("RewardIcons/Coins") as Texture2D);
				}
				
				if (currentAssignment.xpReward > 0){
					RewardExplosionManager.Instance.AddExplosionItem (Resources.Load ("RewardIcons/Experience") as Texture2D);
				}
				
				QuestManager.Instance.OnCompleteQuest (currentAssignment);
			}
		}
		
		Destroy (gameObject);
	}
	    
	/// <summary>
	/// Dispatches on the button's name. Accept and close both go through CloseMissionGiver, so
	/// accepting applies its effects there.
	/// </summary>
	void OnGUIButtonClicked(GUIButton b) {     
 		if(b.name == "btn_accept" || b.name == "btn_close") {
			MenuButtonClickSound.playButtonSound();
 			CloseMissionGiver();
		} else if(b.name == "btn_left") {
			MenuButtonClickSound.playButtonSound();
			
			// Left moves the head to the tail: [A,B,C] becomes [B,C,A]. The paper removes these
			// buttons when there are fewer than 2 assignments, so the list exists when this runs.
			Assignment temp = currentAssignementList[0];
			currentAssignementList.RemoveAt(0);
			currentAssignementList.Add(temp);
			
			StartCoroutine(ShowingAssignment(currentAssignementList, lastBG));
		} else if(b.name == "btn_right") {
			MenuButtonClickSound.playButtonSound();
			
			// Right moves the tail to the head: [A,B,C] becomes [C,A,B].
			Assignment temp = currentAssignementList[currentAssignementList.Count - 1];
			currentAssignementList.RemoveAt(currentAssignementList.Count - 1);
			currentAssignementList.Insert(0, temp);
			
			StartCoroutine(ShowingAssignment(currentAssignementList, lastBG));
		} else if(b.name == "btn_share") {
			MenuButtonClickSound.playButtonSound();
			FacebookMgr.DisplayComposer();
			
			// The callbacks are set after the composer opens. A successful post closes the pop-up;
			// a failure shows a message and leaves it open.
			FacebookMgr.onPostSuccess = delegate() {
		    	CloseMissionGiver();
			};
			
			FacebookMgr.onPostFail = delegate() {
				DeviceExtensions.DisplaySystemMessage("Post Failed", "Unable to post to Facebook.");
			};
		} else if(b.name == "btn_buy1" || b.name == "btn_buy2") {
			MenuButtonClickSound.playButtonSound();
			
			// btn_buy1 buys for the primary objective and btn_buy2 for the secondary one; only the
			// first requested item is bought.
			Objective objective = (b.name == "btn_buy1") ? currentAssignment.primaryObjective : currentAssignment.secondaryObjective;
			if (tryBuyItemForCollection (objective.itemsRequested[0])){
				CloseMissionGiver();
				// After a purchase, a fresh pop-up for the same assignment opens unless a
				// completed assignment is waiting.
				if (QuestManager.Instance.getCompletedAssignment () == null) {
					AreaMap.Instance.DisplayMissionGiver(currentAssignment);	
				}
			} else {
				// A failed purchase re-enables the button so the player can try again.
				b.enable();
			}
		}
	}
	
	/// <summary>
	/// Tries coins first, then gems. The player needs strictly more than the cost: with 50 coins
	/// and a cost of 50, the coin path is skipped. When neither path succeeds, the buy menu opens
	/// and false is returned.
	/// </summary>
	private bool tryBuyItemForCollection (Item item){
		if (item.coinCost != null && item.coinCost > 0){
			if ((int)PlayerManager.Instance.Coins > (int)item.coinCost.Value){
				InventoryManager.Instance.AddItem(item.name, item.storeQuantity);
				PlayerManager.Instance.Coins -= (int)item.coinCost;
				return true;
			}
		}
		
		if (item.gemCost != null && PlayerManager.Instance.Gems > item.gemCost.Value){
			InventoryManager.Instance.AddItem(item.name, item.storeQuantity);
			PlayerManager.Instance.Gems -= (int)item.gemCost;
			return true;
		} else {
			Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Returns the paper on show, which is null before the first LoadPaper.
	/// </summary>
	public GameObject GetPaperRoot(){
		return paper;	
	}
}
