/*
 * Runs one hidden-object round for the loaded location scene. Awake reads the location from the
 * scene name and builds the spam-click detector. OnSceneLoaded starts the SetupScene coroutine,
 * which places each group's object, keeps a random subset of the FindAndSeekObjects with the
 * mandatory ones kept, and hands a shuffled list to the HUD. OnSceneObjectGrabbed moves each find
 * from the remaining collections to the found list. When none remain, the end menu, the bonus-item
 * roll and analytics follow, and OnTimeExpired takes the failure path instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;

public class FindAndSeekGame : GameBase
{
	public Material cheatOutlineMaterial;
	public List<FindAndSeekObject> MandatoryItems;
	public AudioClip[] foundItemSounds;
	private AudioClip winSound;
	public GameObject background;
	/// <summary>
	/// Set for scenes whose name carries a "Tutorial" suffix; it keeps the game timer from starting
	/// and suppresses the spam-click time penalty.
	/// </summary>
	private bool preventTimer = false;
	private FindAndSeekHUDComponent findAndSeekHUDComponent;
	private bool isSetUp = false;
	private bool isFinishedLoading = false;
	private bool fadedBG = false;
	private bool allItems = false;
	private string mySceneName;
	private Location myLocation;
	private GameTimer timer;
	private GameObject flashlight;
	private LocationActivity currentActivity;
	public bool SetUpAutomatically = true;
	/// <summary>
	/// Keyed by object name, so two FindAndSeekObjects with the same name make setup throw on Add.
	/// After pickCurrentList this holds only the chosen objects, while allSceneObjects keeps every
	/// object in the scene.
	/// </summary>
	private Dictionary<string, FindAndSeekObject> findAndSeekObjects = new Dictionary<string, FindAndSeekObject>();
	private Dictionary<string, SceneObject> allSceneObjects = new Dictionary<string, SceneObject>();
	private List<FindAndSeekObject> fsObjectList = new List<FindAndSeekObject>();
	/// <summary>
	/// remainingFindAndSeekObjects, remainingSceneObjectsToCollect and
	/// remainingSceneObjectDictionary hold the same chosen objects and are shrunk together on each
	/// find; the list keeps the shuffled order given to the HUD.
	/// </summary>
	private List<FindAndSeekObject> remainingFindAndSeekObjects = new List<FindAndSeekObject>();
	private List<SceneObject> remainingSceneObjectsToCollect = new List<SceneObject>();
	private Dictionary<string, SceneObject> remainingSceneObjectDictionary = new Dictionary<string, SceneObject>();
	private List<string> foundFindAndSeekItemNames = new List<string>();
	private List<string> foundSceneObjectItemNames = new List<string>();
	public int numObjectsToFind = 10;
	public float timeLimit = 180f;
	private GUIButton myBGButton;
	/// <summary>
	/// Five background clicks falling within this many seconds trigger the penalty;
	/// clickTimeTracker is a ring buffer of the last five click times.
	/// </summary>
	private float clickPenaltyThreshold = 1.5f;
	private float[] clickTimeTracker = new float[5];
	private int clickTimeIndex = 0;
	private bool isPenaltyInProgress = false;
	const String CURRENT_FIND_AND_SEEK_OBJECTS = "CURRENT_FIND_AND_SEEK_OBJECTS";
	const String REMAINING_FIND_AND_SEEK_OBJECTS = "REMAINING_FIND_AND_SEEK_OBJECTS";
	const String REMAINING_SCENE_OBJECTS = "REMAININ_SCENE_OBJECTS";

	public bool IsSetUp
	{
		get
		{
			return isSetUp;
		}
	}

	bool currentlyInFindAndSeek = false;

	[VELTAVIK.VELTAVIKData]
	List<string> LootedItems()
	{
		List<string> itemList = new List<string>();
		foreach(Item item in foundBonusItems)
			itemList.Add(item.name);
		return itemList;
	}

	public List<Item> foundBonusItems;

	/// <summary>
	/// Looks the component up again on every read, so it is non-null only once a FindSeekHUD is
	/// active and exposes it; SetupScene polls this until then.
	/// </summary>
	public FindAndSeekHUDComponent FindAndSeekHUDComponent
	{
		get
		{
			if(HUDBase.Instance is FindSeekHUD)
				findAndSeekHUDComponent = (HUDBase.Instance as FindSeekHUD).GetCurrentHUDComponent() as FindAndSeekHUDComponent;
			return findAndSeekHUDComponent;
		}
	}

	static FindAndSeekGame instance;
	public static FindAndSeekGame Instance
	{
		get
		{
			return instance;
		}
	}

	private void Awake()
	{
		instance = this;
		mySceneName = Application.loadedLevelName;
		// Scene names take the form location or location#suffix; the part before '#' selects the
		// Location, and a "Tutorial" suffix turns off the timer.
		string[] sceneNameParts = mySceneName.Split(new char[]{'#'});
		myLocation = DefinitionLoader.Instance.GetLocation(sceneNameParts[0]);
		if(sceneNameParts.Length > 1 && sceneNameParts[1] == "Tutorial")
		{
			preventTimer = true;
		}

		// Replaces any clips assigned in the Inspector with the four button-press sounds, one of
		// which plays at random per find.
		foundItemSounds = new AudioClip[4];
		foundItemSounds[0] = Resources.Load("Sounds/Effects/Button Presses/Button Press 1") as AudioClip;
		foundItemSounds[1] = Resources.Load("Sounds/Effects/Button Presses/Button Press 2") as AudioClip;
		foundItemSounds[2] = Resources.Load("Sounds/Effects/Button Presses/Button Press 3") as AudioClip;
		foundItemSounds[3] = Resources.Load("Sounds/Effects/Button Presses/Button Press 4") as AudioClip;

		winSound = Resources.Load("Sounds/Effects/Hidden Object Solved") as AudioClip;

		// Builds an invisible full-screen button: a 2000 by 2000 collider parented under MidM and
		// placed 50 units short of the camera's far clip plane, so it sits behind the scene and
		// catches clicks on empty background.
		GameObject bgButtonHolder = new GameObject("SpamClickDetector");
		GameObject middleM = transform.FindChild("MidM").gameObject;
		bgButtonHolder.transform.parent = middleM.transform;
		BoxCollider bgCollider = bgButtonHolder.AddComponent<BoxCollider>();
		bgCollider.size = new Vector3(2000f, 2000f, 1f);
		bgCollider.center = Vector3.zero;
		myBGButton = bgButtonHolder.AddComponent<GUIButton>();
		Camera mainCamera = GetComponent<ScreenPinner>().myCamera;
		bgButtonHolder.transform.position = mainCamera.transform.position + mainCamera.transform.forward * (mainCamera.farClipPlane - 50);
		
		// Seeding every slot with minus the threshold keeps the first clicks from counting:
		// against an unused slot at -1.5, a click at time t gives a gap of t + 1.5, which is never
		// under 1.5.
		for(int i = 0; i < clickTimeTracker.Length; i++)
		{
			clickTimeTracker[i] = -clickPenaltyThreshold;
		}

		SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.FindSeekHUD);

		foundBonusItems = new List<Item>();
	}

	public string GetLocationName()
	{
		return mySceneName;
	}

	public override void OnSceneLoaded()
	{
		SetUpFindAndSeek();
		// The limit comes from the location's table for its current level and overrides the
		// Inspector value; zero or less, or a tutorial scene, means no timer.
		this.timeLimit = myLocation.timesAvailable[myLocation.CurrentLevel];
		if(HUDBase.Instance != null && HUDBase.Instance is GameHUD && timeLimit > 0 && !preventTimer)
		{
			(HUDBase.Instance as GameHUD).StartGameTimer(timeLimit, gameObject);
		}
	}

	public override GameType GetGameType()
	{
		return GameType.FindAndSeek;
	}

	public bool IsDarkMode()
	{
		return currentActivity == LocationActivity.DarkFindAndSeek || QuestManager.Instance.IsLocationForcedDarkMode(myLocation);
	}

	public SceneObject OnGetSceneObject(string name)
	{
		if(remainingSceneObjectDictionary.ContainsKey(name))
			return remainingSceneObjectDictionary[name];
		Debug.LogWarning("trying to get scene object: " + name + " that's not in the current scene");
		return null;
	}

	private void SetUpFindAndSeek()
	{
		if(!isSetUp)
		{
			StartCoroutine(SetupScene());
		}
		else
		{
			Debug.LogError("You are trying to set up a find and seek which is already set up.");
		}
	}
	
	// Returns true if setup coroutine is complete, false if not.
	public bool IsFinishedLoading()
	{
		return isFinishedLoading;
	}
	
	/// <summary>
	/// Steps are separated by 0.1 second waits, and isSetUp becomes true only at the very end,
	/// after the HUD list, the loading flag and analytics are in place.
	/// </summary>
	IEnumerator SetupScene()
	{
		bool isDark = false;

		// An override activity is used once and then cleared, so the next visit falls back to the
		// location's current activity.
		if(myLocation.overrideActivity != LocationActivity.NONE)
		{
			currentActivity = myLocation.overrideActivity;

			myLocation.overrideActivity = LocationActivity.NONE;
		}
		else
		{
			currentActivity = myLocation.getCurrentActivity();
		}

		yield return new WaitForSeconds(0.1f);
		RandomizeItems();
		yield return new WaitForSeconds(0.1f);
		// Runs after RandomizeItems, so every object has already been moved to its chosen spot.
		FindAndSeekObject[] fsObjects = FindObjectsOfType(typeof(FindAndSeekObject)) as FindAndSeekObject[];
		// Fill the list of all find and seek objects.
		foreach(FindAndSeekObject fsObj in fsObjects)
		{
			findAndSeekObjects.Add(fsObj.name, fsObj);
			allSceneObjects.Add(fsObj.name, fsObj);
		}
		
		// If it isn't a proper quest number, use the thing in the location.
		if(numObjectsToFind == 0)
		{
			// Zero means no fixed count was given, so the location supplies a random one.
			numObjectsToFind = myLocation.GetRandomNumHiddenObjects();
		}
		
		yield return new WaitForSeconds(0.1f);
		pickCurrentList();
		
		// Remove Unecessary Find and Seek Objects
		foreach(FindAndSeekObject curFSObject in findAndSeekObjects.Values)
		{
			//if it is in the list of all objects, don't delete.
			if(fsObjectList.Contains(curFSObject))
			{
				//if it isn't in the remaining list, then destory it
				if(!remainingFindAndSeekObjects.Contains(curFSObject))
				{
					foundSceneObjectItemNames.Add(curFSObject.name);
					foundFindAndSeekItemNames.Add(curFSObject.name);
					Destroy(curFSObject.gameObject);
				}
			}
			else
			{
				Destroy(curFSObject);
			}
		}

		
		// need to wait, because the FindAndSeekHUDComponent has a wait to allow the assignment of the hudPercent to it's position.
		while(FindAndSeekHUDComponent == null)
			yield return new WaitForSeconds(0.1f);

		// The order of this shuffled list decides which items the HUD shows first.
		FindAndSeekHUDComponent.InitializeFindAndSeekList(remainingSceneObjectsToCollect);
		GUIController.Instance.IsActive = true;
		yield return new WaitForSeconds(0.1f);
		isFinishedLoading = true;
		// DontRequireReceiver lets this message and the completion message below go out even when
		// nothing handles them.
		this.SendMessageUpwards("OnFindAndSeekFinishedLoading", SendMessageOptions.DontRequireReceiver);
		
		// if all objects are already found, alert the user
		if(isFindAndSeekComplete())
		{
			this.SendMessage("FindAndSeekFinished", SendMessageOptions.DontRequireReceiver);
		}
		List<string> hiddenObjectIDs = new List<string>();
		string flurryHiddenObjectIDsString = string.Empty;
		foreach(FindAndSeekObject fsObj in remainingFindAndSeekObjects)
		{
			// Each identifier is object name, location name and full area name joined by
			// underscores and closed with '$'; the analytics string is these identifiers
			// concatenated.
			hiddenObjectIDs.Add(fsObj.name + "_" + fsObj.getLocation().name + "_" + myLocation.GetFullName() + "$");
			flurryHiddenObjectIDsString += fsObj.name + "_" + fsObj.getLocation().name + "_" + myLocation.GetFullName() + "$";
		}

		TapWatcher.startTapWatcher();

		if(currentActivity == LocationActivity.DarkFindAndSeek)
		{
			isDark = true;
		}

		Dictionary<string, string> flurryDict = FlurryDictionaryCreator.createFlurryDictionary();
		flurryDict.Add("hiddenObjectIdentifiers", flurryHiddenObjectIDsString);
		flurryDict.Add("Area.fullName", myLocation.GetFullName());
		flurryDict.Add("Location.CurrentLevel", myLocation.CurrentLevel.ToString());
		flurryDict.Add("Location.CurrentLevelProgress", myLocation.CurrentProgressPercent.ToString());
		UnityVeltavikPlugin.SendGeneralEvent("investigation_started", new object[] {myLocation}, new Dictionary<string, object> { {"dark", isDark}, {"hiddenObjectIdentifiers", hiddenObjectIDs}} );

		FlurryAndroid.logEvent("investigation_started", flurryDict);
		currentlyInFindAndSeek = true;
		isSetUp = true;
	}
	
	/// <summary>
	/// Trims the objects to numObjectsToFind by removing random non-mandatory ones, then fills the
	/// remaining collections. Example: 14 objects, 2 of them mandatory, and a target of 10 remove 4
	/// random non-mandatory objects. With fewer objects than the target nothing is removed, and if
	/// the mandatory items alone exceed it the loop stops once only they are left.
	/// </summary>
	private void pickCurrentList()
	{
		fsObjectList = new List<FindAndSeekObject>(findAndSeekObjects.Values);
		int numObjectsToMove = fsObjectList.Count - numObjectsToFind;
				
		// The Exists check ends the loop once only mandatory objects remain; a random pick that
		// lands on a mandatory item is simply retried.
		while(numObjectsToMove > 0 && fsObjectList.Exists(o => !MandatoryItems.Contains(o)))
		{
			int randomIndex = UnityEngine.Random.Range(0, fsObjectList.Count);
			if (!MandatoryItems.Contains(fsObjectList[randomIndex]))
			{
				findAndSeekObjects.Remove(fsObjectList[randomIndex].name);
				fsObjectList.RemoveAt(randomIndex);
				numObjectsToMove--;
			}
		}
		foreach(FindAndSeekObject fso in fsObjectList)
			remainingFindAndSeekObjects.Add(fso);
		foreach(FindAndSeekObject fso in fsObjectList)
		{
			remainingSceneObjectDictionary.Add(fso.name, fso);
			// Inserting each object at a random index from 0 to Count produces a shuffled order
			// for the HUD list.
			remainingSceneObjectsToCollect.Insert(UnityEngine.Random.Range(0,remainingSceneObjectsToCollect.Count+1), fso);
		}
	}

	/// <summary>
	/// Every name gets a ':' in front, and the leading one is cut afterwards, so a and b give
	/// ':a:b' and then 'a:b'; an empty list gives an empty string.
	/// </summary>
	private static string convertListToNameString<T>(List<T> oList) where T: MonoBehaviour
	{
		string returnString = string.Empty;
		foreach(T item in oList)
		{
			returnString += ":"+item.name;
		}
		//chop off first ':' if last string has length
		if(returnString.Length > 0)
			return returnString.Substring(1);
		else
			return string.Empty;
	}

	/// <summary>
	/// Puts found names first and remaining object names after, all separated by ':', e.g. found x
	/// with remaining a and b gives 'x:a:b'; the branches avoid a stray ':' when either side is
	/// empty.
	/// </summary>
	private static string convertSplitListIntoSingleList<T>(List<T> remainingList, List<string> foundList) where T: MonoBehaviour
	{		
		if(foundList.Count > 0)
		{
			if(remainingList.Count > 0)
			{
				string s = string.Join (":", foundList.ToArray());
				return s + ":" + convertListToNameString(remainingList);
			}
			else
				return string.Join (":", foundList.ToArray());
		}
		else
			return convertListToNameString(remainingList);
	}
	
	/// <summary>
	/// Waits one frame before destroying the tutorial blocker.
	/// </summary>
	private IEnumerator delayedBlockerDestroy(GameObject blocker)
	{
		yield return null;
		Destroy(blocker.gameObject);
	}

	public void OnSceneObjectGrabbed(string objName)
	{
		// Tutorial steps advance on any grab, before the name check, so they move on even for
		// objects outside this round's set.
		if(TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.FirstItemCollectBlocker)
		{
			TutorialBlocker blocker = FindObjectOfType(typeof(TutorialBlocker)) as TutorialBlocker;
			StartCoroutine(delayedBlockerDestroy(blocker.gameObject));
			TutorialManager.Instance.IncrementTutorialStep();
		}

		if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.NinthFlashlightBlocker)
		{
			TutorialManager.Instance.OnClearTutorial();
		}
		
		// Only objects chosen for this round count from here on.
		if(!findAndSeekObjects.ContainsKey(objName))
			return;

		myLocation.addFoundItem(objName);
		// Checked against every object in the scene, not just this round's subset, and claimed
		// once per location.
		if(!myLocation.ClaimedAllItemsFoundAchievement && myLocation.foundAllItems(allSceneObjects.Keys))
		{
			myLocation.ClaimedAllItemsFoundAchievement = true;
			// increment achievement
			AchievementSystem.Instance.IncrementAchievementBlock(23, 1, 5);
		}

		SoundManager.Instance.PlayEffect(foundItemSounds[UnityEngine.Random.Range(0, foundItemSounds.Length)]);
		FindAndSeekHUDComponent.OnDiscoverSceneObject(objName);

		string hiddenObjectID = objName + "_" + findAndSeekObjects[objName].getLocation() + "_" + myLocation.GetFullName() + "$";
		Dictionary<string, string> flurryDict = FlurryDictionaryCreator.createFlurryDictionary();
		flurryDict.Add("hiddenObjectIdentifier", hiddenObjectID);
		flurryDict.Add("Area.fullName", myLocation.GetFullName());

		if(HUDBase.Instance != null)
		{
			flurryDict.Add("RemainingTime", (HUDBase.Instance as GameHUD).getRemainingTime().ToString());
		}


		UnityVeltavikPlugin.SendGeneralEvent("hidden_object_found", new object[] {myLocation},new Dictionary<string, object> { {"hiddenObjectIdentifier", hiddenObjectID}} );

		FlurryAndroid.logEvent("hidden_object_found", flurryDict);

		foundFindAndSeekItemNames.Add(objName);
		remainingFindAndSeekObjects.Remove(findAndSeekObjects[objName]);
		remainingSceneObjectsToCollect.Remove(remainingSceneObjectDictionary[objName]);
		remainingSceneObjectDictionary.Remove(objName);
		Debug.Log("Going to add new object");
		// If more than four remain, the entry now at index 4 in the shuffled order is passed to
		// the HUD as the next object to add to its list.
		if(remainingSceneObjectsToCollect.Count > 4)
		{
			Debug.Log("Adding new object");
			FindAndSeekHUDComponent.OnAddNewObjectToList(remainingSceneObjectsToCollect[4]);
		}
		// The win flow goes through FindAndSeekCompleted, which adds a pause first.
		if(isFindAndSeekComplete())
		{
			StartCoroutine(FindAndSeekCompleted());
		}
	}

	
	/// <summary>
	/// Shared ending for win and loss, with success given as "true" or "false". It sends analytics
	/// with the tap count and looted bonus items, stops the tap watcher and clears the in-round
	/// flag.
	/// </summary>
	public void FindAndSeekOver(string success)
	{
		string foundBonusString = string.Empty;
		Dictionary<string, string> flurryDict = FlurryDictionaryCreator.createFlurryDictionary();
		flurryDict.Add("success", success);

		if(HUDBase.Instance != null)
		{
			flurryDict.Add("RemainingTime", (HUDBase.Instance as GameHUD).getRemainingTime().ToString());
		}
		flurryDict.Add("NumberOfTaps", TapWatcher.getNumberOfTaps().ToString());
		// update stuff
		foreach(Item bonusItem in foundBonusItems)
		{
			foundBonusString += bonusItem.name + "_chance:" + bonusItem.chanceToFind + "$";
		}
		
		flurryDict.Add("LootedItems", foundBonusString);
		if(null != CharacterManager.Instance)
		{
			flurryDict.Add("currentEnergy", CharacterManager.Instance.CurrentEnergy.ToString());
		}
		UnityVeltavikPlugin.SendGeneralEvent("investigation_ended", new object[] {this, myLocation}, new Dictionary<string, object> { {"success", success}, {"findBonus", calculateFindBonus()}} );
	
		
		TapWatcher.endTapWatcher();
		FlurryAndroid.logEvent("investigation_ended", flurryDict);
		currentlyInFindAndSeek = false;
		Debug.Log("find and seek is over, Successful: " + success);
	}
	
	public bool isFindAndSeekComplete()
	{
		// Complete means the shuffled remaining list is empty, which also holds if setup chose no
		// objects.
		return remainingSceneObjectsToCollect.Count == 0;
	}

	/// <summary>
	/// Win path: stops the timer, removes leftover RewardExplosion objects, shows the end menu and
	/// rolls for the searched bonus item.
	/// </summary>
	void FindAndSeekCompletedNoWait()
	{
		(HUDBase.Instance as GameHUD).TimerEndGame();
		// remove any outstanding rewards.
		RewardExplosion[] rExps = FindObjectsOfType(typeof(RewardExplosion)) as RewardExplosion[];
		foreach(RewardExplosion exp in rExps)
		{
			Destroy(exp.gameObject);
		}

		// add end game UI!!
		GameObject endGameUI = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS endMenu = endGameUI.GetComponent<EndGameMenuFS>();
		SoundManager.Instance.PlayEffect(winSound);

		int findBonusAmount = calculateFindBonus();

		//Bonus item
		List<Item> items = new List<Item>();
		Item searchitem = QuestManager.Instance.GetItemToFind(SearchManager.Instance.searchItem, myLocation);
		// The search item is cleared whether or not it is won, so each round gets one roll.
		SearchManager.Instance.searchItem = null;
		if(searchitem != null)
		{
			// The roll runs from 0 to 100 against findChance plus the find bonus; e.g. 20 plus 15
			// wins when the roll is under 35.
			float randomnum = UnityEngine.Random.Range(0, 100.0f);
			float bonus = SearchManager.Instance.findChance + findBonusAmount;
			if(randomnum < bonus)
			{
				items.Add(searchitem);
				searchitem.setRandomBonus(true);
				foundBonusItems.Add(searchitem);
			}
			else
			{
				// no item gained
			}
		}
		if(currentActivity == LocationActivity.DarkFindAndSeek)
		{
			AchievementSystem.Instance.IncrementAchievementBlock(10, 1, 5);
		}
		if(TutorialManager.Instance.CurrentTutorialStep >= TutorialStep.TwentyThirdSafeButton)
		{
			// this means, you're a completionist
			myLocation.goToNextActivity();
		}
		endMenu.OnSuccess(myLocation, "You found " + GetNumFoundItems() + " out of " + GetNumItemsToFind() + " objects.", items, string.Empty);

		
		// Runs before foundBonusItems is cleared so the analytics still list this round's bonus
		// item.
		FindAndSeekOver("true");
		foundBonusItems.Clear();
	}

	/// <summary>
	/// Adds every active ItemFind generic bonus of the player to the location's own item-find
	/// bonus.
	/// </summary>
	private int calculateFindBonus()
	{
		//Find chance items
		int findBonusAmount = myLocation.GetItemFindBonus();
		foreach(GenericBonus gen in PlayerManager.Instance.genericBonuses)
		{
			if(gen.bonusType == BonusType.ItemFind && gen.isActive())
			{
				findBonusAmount += gen.bonusAmount;
			}
		}

		return findBonusAmount;
	}

	/// <summary>
	/// Stops the timer at once so it cannot expire during the four-second pause before the win
	/// screen.
	/// </summary>
	IEnumerator FindAndSeekCompleted()
	{
		(HUDBase.Instance as GameHUD).TimerEndGame();
		yield return new WaitForSeconds(4.0f);
		FindAndSeekCompletedNoWait();
	}

	/// <summary>
	/// Loss path: shows the failure menu with the found count and reports the round as failed.
	/// </summary>
	void OnTimeExpired()
	{
		GameObject endGameUI = Instantiate(Resources.Load("Menus/EndGameMenuFS") as GameObject) as GameObject;
		EndGameMenuFS endMenu = endGameUI.GetComponent<EndGameMenuFS>();
		endMenu.OnFailure(myLocation, "You found " + GetNumFoundItems() + " out of " + GetNumItemsToFind() + " objects.", GetNumFoundItems());
		FindAndSeekOver("false");
	}

	/// <summary>
	/// Gives only the not-yet-found objects the outline material, starting with a transparent
	/// outline colour, and adds AnimatedOutline.
	/// </summary>
	void AddCheatOutlines()
	{
		List<FindAndSeekObject> fsObjList = new List<FindAndSeekObject>(findAndSeekObjects.Values);
		foreach(FindAndSeekObject fsObj in fsObjList)
		{
			if(remainingFindAndSeekObjects.Contains(fsObj))
			{
				fsObj.renderer.material = cheatOutlineMaterial;
				Color tempColor = fsObj.renderer.material.GetColor("_OutlineColor");
				tempColor.a = 0f;
				fsObj.renderer.material.SetColor("_OutlineColor", tempColor);
				fsObj.gameObject.AddComponent<AnimatedOutline>();
			}
		}
	}

	/// <summary>
	/// Flips AnimatedOutline on every chosen object, so each one must already carry the component
	/// from AddCheatOutlines.
	/// </summary>
	void OnToggleCheatOutline()
	{
		List<FindAndSeekObject> fsObjList = new List<FindAndSeekObject>(findAndSeekObjects.Values);
		foreach(FindAndSeekObject fsObj in fsObjList)
		{
			Color tempColor = fsObj.renderer.material.GetColor("_OutlineColor");
			tempColor.a = 0f;
			fsObj.renderer.material.SetColor("_OutlineColor", tempColor);
			fsObj.GetComponent<AnimatedOutline>().outlineEnabled = !fsObj.GetComponent<AnimatedOutline>().outlineEnabled;
		}
	}

	/// <summary>
	/// Drops the first three characters of each scene object name and turns underscores into
	/// spaces, e.g. 'fs_Old_Key' becomes 'Old Key', then joins the names with commas; trimming the
	/// last comma needs at least one name.
	/// </summary>
	public string getJsonItemsForTranslationFile()
	{
		string itemNames = string.Empty;
		foreach(string name in allSceneObjects.Keys)
		{
			string str = name.Substring(3);
			str = str.Replace('_',' ');
			itemNames += str + ",";
		}
		return itemNames.Substring(0,itemNames.Length-1);
	}
	
	/// <summary>
	/// The PositionManager is reset before any group asks it for a spot.
	/// </summary>
	public void RandomizeItems() {
		if (PositionManager.Instance != null)
		{
			PositionManager.Instance.ChooseMandatoryPositions();
			PositionManager.Instance.ResetSharedLocations();
		}

		FindAndSeekGroup[] fsgroups = FindObjectsOfType(typeof(FindAndSeekGroup)) as FindAndSeekGroup[];
		foreach(FindAndSeekGroup fsgroup in fsgroups)
			fsgroup.ChooseRandomLocation();
	}
	
	public void ToggleBGFade()
	{
		if(background == null)
		{
			Debug.LogWarning("Background has not been assigned");
			return;
		}
		Color toColor;
		// Alternates the colour of the background's direct child renderers between mid grey and
		// near black; the first call darkens.
		if(fadedBG)
			toColor = new Color(.5f,.5f,.5f);
		else
			toColor = new Color(0.078125f, 0.078125f, 0.078125f);
		foreach(Transform child in background.transform)
		{
			if(child.renderer != null)
			{
				child.renderer.material.color = toColor;
			}
		}
		fadedBG = !fadedBG;
	}
	
	public void HighlightItems(float time, string effectName)
	{
		StartCoroutine(KeepItemsHighlighted(time, effectName));
	}
	
	/// <summary>
	/// Clears earlier effects of this name and highlights the objects still to find. After the
	/// delay it stops the hint only on those still remaining at that point.
	/// </summary>
	IEnumerator KeepItemsHighlighted(float time, string effectName)
	{
		EffectsManager.Instance.removeAllEffectsOfType(effectName);
		foreach(SceneObject so in remainingSceneObjectsToCollect)
		{
			so.OnPlayHintEffect(effectName);
		}
		yield return new WaitForSeconds(time);
		foreach(SceneObject so in remainingSceneObjectsToCollect)
		{
			so.OnStopHintEffect();
		}
	}

	/// <summary>
	/// Alternates between putting a copy at every position and going back to one object per group;
	/// the first call fills.
	/// </summary>
	public void ToggleAllItems()
	{
		FindAndSeekGroup[] fsgroups = FindObjectsOfType(typeof(FindAndSeekGroup)) as FindAndSeekGroup[];

		if(allItems)
		{
			foreach(FindAndSeekGroup fsgroup in fsgroups)
				fsgroup.UnfillAllLocations();
		}
		else
		{
			foreach(FindAndSeekGroup fsgroup in fsgroups)
				fsgroup.FillAllLocations();
		}
		allItems = !allItems;
	}

	public void CheatWin()
	{
		FindAndSeekCompletedNoWait();
	}

	/// <summary>
	/// Counts every chosen object as found so the end menu reports a full set, then runs the win
	/// flow without the pause.
	/// </summary>
	public void WinByPower()
	{
		List<FindAndSeekObject> fsObjList = new List<FindAndSeekObject>(findAndSeekObjects.Values);
		foreach(FindAndSeekObject fsObj in fsObjList)
		{
			foundFindAndSeekItemNames.Add(fsObj.name);
		}
		FindAndSeekCompletedNoWait();
	}
	
	public int GetNumFoundItems()
	{
		return foundFindAndSeekItemNames.Count;
	}

	public int GetNumItemsToFind()
	{
		return numObjectsToFind;
	}

	void OnGUIButtonClicked(GUIButton b)
	{
		// one for clicking on the background, one for clicking on the back collider
		if(b == myBGButton || b.name == "BackCollider")
		{
			// Advances the ring buffer and stores this click time; the slot after it then holds
			// the oldest of the last five clicks.
			clickTimeIndex = (clickTimeIndex+1) % clickTimeTracker.Length;
			clickTimeTracker[clickTimeIndex] = Time.time;

			// Example: clicks at 10.0, 10.3, 10.6, 10.9 and 11.2 give 11.2 minus 10.0 = 1.2, which
			// is under 1.5, so the penalty starts; it cannot start again while one is in progress.
			int prevTimeIndex = (clickTimeIndex+1) % clickTimeTracker.Length;

			// detect click speed
			if (!isPenaltyInProgress &&
			    clickTimeTracker[clickTimeIndex] - clickTimeTracker[prevTimeIndex] < clickPenaltyThreshold)
			{
				isPenaltyInProgress = true;
				StartCoroutine("SpamClickPenalty");
				Debug.LogWarning("applying spam-click penalty!");
			}
		}
	}

	/// <summary>
	/// Waits a frame, then asks the HUD to apply the time penalty unless this is a tutorial. It
	/// then blocks further penalties for half the threshold, 0.75 seconds.
	/// </summary>
	IEnumerator SpamClickPenalty()
	{
		// apply time penalty for spamming
		yield return null;
		if(!preventTimer)
			HUDBase.Instance.SendMessage("OnSpamClickPenalty", SendMessageOptions.DontRequireReceiver);
		yield return new WaitForSeconds(clickPenaltyThreshold / 2);
		isPenaltyInProgress = false;
	}
	
	public bool CurrentlyInFindAndSeek()
	{
		return currentlyInFindAndSeek;
	}
}
