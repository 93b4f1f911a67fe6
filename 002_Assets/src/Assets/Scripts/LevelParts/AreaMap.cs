/*
 * Runs a map scene: Awake registers this object as the static instance, indexes the scene's
 * locations, rooms and NPCs by name, hides them, and removes enemies already defeated. It then
 * starts coroutines that spawn enemies, allies and passers-by at the child transforms of the spawn
 * roots, and a popup chain (daily reward, news, intro tutorial) that ends in a loop which never
 * stops. OnSceneLoaded re-applies quest, inventory and tutorial state to what is shown, and
 * OnSceneFadedIn sets the flag that the popup loop waits on. The popup code shares
 * currentPopupMenu and waits for that object to be destroyed before moving on. Update casts a ray
 * each frame from the city camera to drive the title-bar preview, and a delayed coroutine restores
 * the original title texture.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene component that the other map code reaches through the static Instance property.
/// </summary>
public class AreaMap : MonoBehaviour {
    public string myAreaName;
    public Transform enemySpawnPointRoot;
    /// <summary>
    /// Filled by SpawnEnemies from the direct children of enemySpawnPointRoot, or set to an empty
    /// array when no root is assigned.
    /// </summary>
    private Transform[] enemySpawnPoints;
    public GameObject enemyPrefab;
    public Transform allySpawnPointRoot;
    private Transform[] allySpawnPoints;
    public GameObject allyPrefab;
    public Transform passerBySpawnPointRoot;
    private Transform[] passerBySpawnPoints;
    public GameObject passerByPrefab;
    /// <summary>
    /// Keyed by GameObject name; Dictionary.Add throws on a duplicate key, so two AreaLocation
    /// objects with the same name stop Awake at the second one.
    /// </summary>
    protected Dictionary<string,AreaLocation> mapLocations = new Dictionary<string,AreaLocation>();
    protected Dictionary<string,AreaRoom> mapRooms = new Dictionary<string,AreaRoom>();
    /// <summary>
    /// Plain NPCs are keyed by myCharacterName and NPCs that also carry an EnemyController by the
    /// enemy's uniqueIdentifier, so Awake can remove defeated enemies by that identifier.
    /// </summary>
    protected Dictionary<string,NPCController> sceneNPCs = new Dictionary<string,NPCController>();
    /// <summary>
    /// Returns whichever AreaMap ran Awake most recently; it stays null until some AreaMap has run
    /// Awake.
    /// </summary>
    public static AreaMap Instance {
        get {
            return _instance;
        }
    }
    private static AreaMap _instance;
    public bool isSceneFadedIn;
    /// <summary>
    /// Cleared when continuousPopupCheck starts and set only when a pass of its loop finds nothing
    /// to show; IsOnePassCompleted reports it.
    /// </summary>
    private bool passMade;
    /// <summary>
    /// Both delays are in seconds: the first is the pause before the daily reward popup, the second
    /// is the pause between popup-loop steps.
    /// </summary>
    private static float PRE_POPUP_WAIT_TIME = 1f;
    private static float NORMAL_WAIT_TIME = 0.5f;
    
    /// <summary>
    /// Start runs after Awake, so enemy spawning begins after the coroutines Awake started. Without
    /// a CameraZoomer in the scene cityCamera stays null, and Update then returns at once every
    /// frame.
    /// </summary>
    public void Start() {
        base.StartCoroutine("SpawnEnemies");
        CameraZoomer foundClass = UnityEngine.Object.FindObjectOfType(typeof(CameraZoomer)) as CameraZoomer;
        if (foundClass != null) {
            cityCamera = foundClass.GetComponent<Camera>();
        }
    }
    
    protected virtual void Awake() {
        // Assigned first so that code called during the rest of Awake can already reach Instance.
        _instance = this;
        SceneManager.Instance.OnRequestHUDLoad(SceneManager.HUDType.MapHUD);
		mapZones = UnityEngine.Object.FindObjectsOfType(typeof(CityLocation)) as CityLocation[];
        Component[] foundLocations = UnityEngine.Object.FindObjectsOfType(typeof(AreaLocation)) as Component[];
        // Each location is hidden as soon as it is registered; OnUpdateLocationStatus later shows
        // only the unlocked ones.
        foreach (Component curComp in foundLocations) {
            this.mapLocations.Add(curComp.gameObject.name, curComp as AreaLocation);
            curComp.gameObject.SetActiveRecursively(false);
        }
        NPCController[] foundNPCs = UnityEngine.Object.FindObjectsOfType(typeof(NPCController)) as NPCController[];
        EnemyController[] foundEnemies = UnityEngine.Object.FindObjectsOfType(typeof(EnemyController)) as EnemyController[];
        // Every NPC is deactivated after it is registered, and OnUpdateCharacterStatus later
        // reactivates the unlocked ones.
        foreach (NPCController curNPC in foundNPCs) {
            EnemyController curEnemy = curNPC.gameObject.GetComponent<EnemyController>();
            if (curEnemy == null) {
                this.sceneNPCs.Add(curNPC.myCharacterName, curNPC);
            }
            else {
                this.sceneNPCs.Add(curEnemy.myEnemyInfo.uniqueIdentifier, curNPC);
            }
            curNPC.Deactivate();
        }
        // An AmbiencePlayer assigned in the inspector is kept; the scene search runs only when the
        // field is empty, and a failed search just logs an error.
        if (areaSound == null) {
            AmbiencePlayer foundAP = UnityEngine.Object.FindObjectOfType(typeof(AmbiencePlayer)) as AmbiencePlayer;
            if (foundAP != null) {
                this.areaSound = foundAP;
            }
            else {
                Debug.LogError("Error:  No AmbiencePlayer found in " + Application.loadedLevelName);
            }
        }
        // Enemies the apprehension state marks as defeated are destroyed. Their sceneNPCs entry is
        // removed only when the enemy has an NPC controller, which stops later lookups from
        // returning the destroyed controller.
        foreach (EnemyController curEnemy in foundEnemies) {
            if (ApprehensionManager.Instance.EnemyIsDefeated(curEnemy.myEnemyInfo.uniqueIdentifier)) {
                Debug.Log("Enemy: " + curEnemy.myEnemyInfo.uniqueIdentifier + " Defeated");
                if (curEnemy.myNPCController != null) {
                    this.sceneNPCs.Remove(curEnemy.myEnemyInfo.uniqueIdentifier);
                }
                UnityEngine.Object.Destroy(curEnemy.gameObject);
            }
        }
        // Enum values compare by their underlying number, so allies spawn only once the tutorial
        // has passed TwentyThirdSafeButton.
        if (TutorialManager.Instance.CurrentTutorialStep > TutorialStep.TwentyThirdSafeButton) {
            base.StartCoroutine("SpawnAllies");
        }
        if (passerBySpawnPointRoot != null) {
            base.StartCoroutine("SpawnPassersBy");
        }
        // Rooms are keyed by GameObject name, which OnAccessQuestBegin matches against Room.name.
        Component[] foundRooms = UnityEngine.Object.FindObjectsOfType(typeof(AreaRoom)) as Component[];
        foreach (Component curComp in foundRooms) {
            this.mapRooms.Add(curComp.gameObject.name, curComp as AreaRoom);
        }
        // Starts the popup chain: reward, news, intro tutorial, and finally the continuous popup
        // loop.
        base.StartCoroutine(DisplayDailyReward());
    }
    
    /// <summary>
    /// Does nothing when the news text is empty. Otherwise it shows the news, checks Showing first
    /// after 0.1 s and then every 0.1 s, and finishes once the manager stops showing.
    /// </summary>
    private IEnumerator ShowDailyNews() {
        if (DefinitionLoader.Instance.GetDailyNews() != string.Empty) {
            DailyNewsManager.Instance.Show();
            yield return new WaitForSeconds(0.1f);
            while (DailyNewsManager.Instance.Showing) {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
    
    /// <summary>
    /// Each step waits for the one before it, so the reward popup, the news and the intro tutorial
    /// never overlap, and the popup loop starts only after all three.
    /// </summary>
    private IEnumerator DisplayDailyReward() {
        if (DailyRewardManager.Instance.AccountDeservesReward()) {
            yield return new WaitForSeconds(PRE_POPUP_WAIT_TIME);
            // GiveReward's returned object becomes currentPopupMenu, and
            // waitUntilCompletionMenuClosed blocks until that object is destroyed.
            currentPopupMenu = DailyRewardManager.Instance.GiveReward();
            GUIController.Instance.IsActive = true;
            yield return StartCoroutine(waitUntilCompletionMenuClosed());
        }
        if (DailyNewsManager.Instance.ShouldShowNews()) {
            yield return StartCoroutine(ShowDailyNews());
        }
        // Any tutorial step at or before CharacterCreatorRandom jumps to FirstAtTheDal; the chain
        // then waits until PopupManager reports an empty queue.
        if (TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.CharacterCreatorRandom) {
            TutorialManager.Instance.CurrentTutorialStep = TutorialStep.FirstAtTheDal;
            TutorialManager.Instance.OnSpawnIntroTutorial();
            yield return new WaitForSeconds(0.1f);
            while (PopupManager.Instance.HasPopups()) {
                yield return new WaitForEndOfFrame();
            }
        }
        // Started by name; the loop never exits, so it runs for the lifetime of this component.
        base.StartCoroutine("continuousPopupCheck");
    }
    
    private IEnumerator SpawnEnemies() {
        // Spawning waits until the end of the first frame.
        yield return new WaitForEndOfFrame();
        if (enemySpawnPointRoot != null) {
            List<Transform> enemySpList = new List<Transform>();
            // Enumerating a Transform yields only its direct children, in sibling order.
            foreach (Transform child in enemySpawnPointRoot) {
                enemySpList.Add(child);
            }
            enemySpawnPoints = enemySpList.ToArray();
        }
        else {
            enemySpawnPoints = new Transform[0];
        }
        // The manager is told how many spawn points exist, and then fills enemiesInArea and
        // enemySpawnIndices, which are read below.
        ApprehensionManager.Instance.GoLocationArea(Application.loadedLevelName, enemySpawnPoints.Length);
        // With 3 spawn points and 4 enemies, for example, the warning is logged and no enemy
        // spawns at all.
        if (ApprehensionManager.Instance.enemiesInArea.Count > enemySpawnPoints.Length) {
            Debug.LogWarning("More enemies than spawn points! Spawning none instead.");
            yield break;
        }
        // When the root is missing the count passed above is 0; if the manager still reports no
        // enemies, the earlier check passes and the coroutine ends here.
        if (enemySpawnPointRoot == null) {
            yield break;
        }
        for (int i = 0; i < ApprehensionManager.Instance.enemiesInArea.Count; i++) {
            // enemySpawnIndices[i] chooses the spawn point for the i-th enemy. The clone is
            // parented to that point so it moves with it, and one enemy spawns per frame.
            int spawnIndex = ApprehensionManager.Instance.enemySpawnIndices[i];
            GameObject goEnemy = UnityEngine.Object.Instantiate(this.enemyPrefab, 
            enemySpawnPoints[spawnIndex].position, 
            enemySpawnPoints[spawnIndex].rotation) as GameObject;
            goEnemy.transform.parent = enemySpawnPoints[spawnIndex];
            goEnemy.GetComponentInChildren<EnemyController>().Initialize(
            ApprehensionManager.Instance.enemyTypeInArea, 
            ApprehensionManager.Instance.enemiesInArea[i]);
            yield return new WaitForEndOfFrame();
        }
    }
    
    /// <summary>
    /// Same flow as SpawnEnemies but without the first-frame wait. With no root the count is 0, so
    /// any reported ally triggers the warning, and an empty list spawns nothing.
    /// </summary>
    private IEnumerator SpawnAllies() {
        if (allySpawnPointRoot != null) {
            List<Transform> allySpList = new List<Transform>();
            foreach (Transform child in allySpawnPointRoot) {
                allySpList.Add(child);
            }
            allySpawnPoints = allySpList.ToArray();
        }
        else {
            allySpawnPoints = new Transform[0];
        }
        AllyManager.Instance.GoLocationArea(Application.loadedLevelName, allySpawnPoints.Length);
        if (AllyManager.Instance.alliesInArea.Count > allySpawnPoints.Length) {
            Debug.LogWarning("More allies than spawn points! Spawning none instead.");
            yield break;
        }
        for (int i = 0; i < AllyManager.Instance.alliesInArea.Count; i++) {
            int spawnIndex = AllyManager.Instance.allySpawnIndices[i];
            GameObject goAlly = UnityEngine.Object.Instantiate(this.allyPrefab, 
            allySpawnPoints[spawnIndex].position, 
            allySpawnPoints[spawnIndex].rotation) as GameObject;
            goAlly.transform.parent = allySpawnPoints[spawnIndex];
            // The AllyController is looked up on the clone's root object, while enemies look in
            // children.
            goAlly.GetComponent<AllyController>().Initialize(
            AllyManager.Instance.alliesInArea[i]);
            yield return new WaitForEndOfFrame();
        }
    }
    
    private IEnumerator SpawnPassersBy() {
        // One passer-by spawns per frame at every child of the root, parented to that child.
        foreach (Transform t in passerBySpawnPointRoot) {
            GameObject goPasserBy = UnityEngine.Object.Instantiate(this.passerByPrefab, 
            t.position, 
            t.rotation) as GameObject;
            goPasserBy.transform.parent = t;
            yield return new WaitForEndOfFrame();
        }
    }
    
    public void OnAccessQuestBegin(Room room) {
        // Acts only when the room's name matches a registered, non-null AreaRoom.
        if (room.name != null && this.mapRooms.ContainsKey(room.name) && this.mapRooms[room.name] != null) {
            if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SeventhAccessBlocker) {
                if (CameraZoomer.Instance != null) {
                    CameraZoomer.Instance.InstantReset();
                }
                Vector3 realPos = this.mapRooms[room.name].transform.position;
                // The room's world position is projected to screen space through the zoom camera,
                // or the main camera if there is none, and then back into HUD world space, so the
                // tutorial pointer sits over the room on screen.
                Vector3 posToCamera = (CameraZoomer.Instance != null ? CameraZoomer.Instance.camera : Camera.main).WorldToScreenPoint(realPos);
                TutorialManager.Instance.OnSpawnTutorial(MapHUD.Instance.HUDCamera.ScreenToWorldPoint(posToCamera), 
                Vector3.one, 
                0, 50, 
                new Vector3(0, -750, 500), 
                "You now have the key to unlock a new room, tap on it!", 
                false, 
                false, 
                false, 
                OneOffTutorials.NoOneOffTutorial, 
                "Trick");
            }
            // The lock animation plays whatever the tutorial step is.
            this.AnimateRoomLock(this.mapRooms[room.name]);
        }
    }
    
    /// <summary>
    /// A room unlocks when its unlock item is in the inventory or its unlockLevel is reached; an
    /// unlockLevel of 0 means no level gate. With unlockLevel 5 and player level 5, for example,
    /// the room unlocks.
    /// </summary>
    public virtual void CheckLockedRooms() {
        foreach (AreaRoom curRoom in this.mapRooms.Values) {
            if (curRoom.myRoom.IsLocked && curRoom.myRoom.unlockItem != null && InventoryManager.Instance.HasItem(curRoom.myRoom.unlockItem)) {
                curRoom.myRoom.IsLocked = false;
            }
            if (curRoom.myRoom.IsLocked && curRoom.myRoom.unlockLevel > 0 && curRoom.myRoom.unlockLevel <= PlayerManager.Instance.CurrentLevel) {
                curRoom.myRoom.IsLocked = false;
            }
            // An unlocked room's map object is destroyed and the room's full name is recorded as
            // an inventory item. Rooms still locked animate only while an access quest for them is
            // active.
            if (!curRoom.myRoom.IsLocked) {
                if (curRoom != null) {
                    UnityEngine.Object.Destroy(curRoom.gameObject);
                    // The HasItem check keeps the quantity at 1 however often this method runs.
                    if (!InventoryManager.Instance.HasItem(curRoom.myRoom.GetFullName())) {
                        InventoryManager.Instance.AddItem(curRoom.myRoom.GetFullName(), 1);
                    }
                }
            }
            else {
                if (QuestManager.Instance.RoomAccessQuestIsActive(curRoom.myRoom)) {
                    this.AnimateRoomLock(curRoom);
                }
            }
        }
    }
    
    private void AnimateRoomLock(AreaRoom room) {
        room.AnimateLock();
    }
    
    public virtual void OnUpdateLocationStatus() {
        foreach (KeyValuePair<string,AreaLocation> curPair in this.mapLocations) {
            // Objects are toggled only when their active state disagrees with the unlock state, so
            // unchanged locations are left alone.
            if (QuestManager.Instance.IsLocationUnlocked(Application.loadedLevelName, curPair.Key) && !curPair.Value.gameObject.activeInHierarchy) {
                curPair.Value.gameObject.SetActiveRecursively(true);
                // DarkFindAndSeek locations show "darkbg" and hide "bg" under their first child,
                // and all other activities do the reverse. A missing child is skipped, but
                // GetChild(0) needs at least one child.
                if (curPair.Value.myLocation.getCurrentActivity() == LocationActivity.DarkFindAndSeek) {
                    Transform child = curPair.Value.transform.GetChild(0).FindChild("darkbg");
                    if (child != null) {
                        child.gameObject.SetActive(true);
                    }
                    Transform child1 = curPair.Value.transform.GetChild(0).FindChild("bg");
                    if (child1 != null) {
                        child1.gameObject.SetActive(false);
                    }
                }
                else {
                    Transform child = curPair.Value.transform.GetChild(0).FindChild("darkbg");
                    if (child != null) {
                        child.gameObject.SetActive(false);
                    }
                    Transform child1 = curPair.Value.transform.GetChild(0).FindChild("bg");
                    if (child1 != null) {
                        child1.gameObject.SetActive(true);
                    }
                }
            }
            else {
                if (!QuestManager.Instance.IsLocationUnlocked(Application.loadedLevelName, curPair.Key) && curPair.Value.gameObject.activeInHierarchy) {
                    curPair.Value.gameObject.SetActiveRecursively(false);
                }
            }
        }
        List<Room> unlockedZones = QuestManager.Instance.GetUnlockedZones();
        foreach (CityLocation cur in this.mapZones) {
            // Each zone is checked against the room named after it with "-Main Room" appended, and
            // is shown only while that room is unlocked and no lockdown is active.
            Room cur_room = DefinitionLoader.Instance.GetRoom(cur.name + "-Main Room");
            if (unlockedZones.Contains(cur_room) && !QuestManager.Instance.Lockdown) {
                cur.gameObject.SetActiveRecursively(true);
            }
            else {
                cur.gameObject.SetActiveRecursively(false);
            }
        }
    }
    
    /// <summary>
    /// Activates unlocked NPCs. The else branch repeats the same check, so every NPC that is not
    /// unlocked is deactivated.
    /// </summary>
    public virtual void OnUpdateCharacterStatus() {
        foreach (NPCController curNPC in this.sceneNPCs.Values) {
            if (QuestManager.Instance.IsCharacterUnlocked(curNPC.myCharacterName)) {
                curNPC.Activate();
                if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.EighthRecruitBlocker 
                && curNPC.myCharacter.GetBaseName() == "Dyson") {
                    if (CameraZoomer.Instance != null) {
                        CameraZoomer.Instance.InstantReset();
                    }
                    Vector3 realPos = curNPC.transform.position;
                    // Unlike OnAccessQuestBegin, this projection always uses Camera.main.
                    Vector3 posToCamera = Camera.main.WorldToScreenPoint(realPos);
                    TutorialManager.Instance.OnSpawnTutorial(MapHUD.Instance.HUDCamera.ScreenToWorldPoint(posToCamera), Vector3.one, 
                    0, 0, 
                    new Vector3(0, 200, 500), 
                    "Dyson may be able to help you.  Tap on him to try and recruit him", 
                    false, 
                    false, 
                    false, 
                    OneOffTutorials.NoOneOffTutorial, 
                    "Trick");
                }
            }
            else {
                if (!QuestManager.Instance.IsCharacterUnlocked(curNPC.myCharacterName)) {
                    curNPC.Deactivate();
                }
            }
        }
    }
    
    /// <summary>
    /// Refreshes locations, then rooms, then characters, and then applies the tutorial steps that
    /// depend on scene state.
    /// </summary>
    public void OnSceneLoaded() {
        this.OnUpdateLocationStatus();
        this.CheckLockedRooms();
        this.OnUpdateCharacterStatus();
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SeventhAccessBlocker 
        && DefinitionLoader.Instance.GetAssignment(7).status == QuestStatus.Accepted) {
            // The access quest is expected to have exactly one area; an error is logged otherwise,
            // and the first entry is used either way.
            if (DefinitionLoader.Instance.GetAssignment(7).primaryObjective.objAreas.Count != 1) {
                Debug.LogError("Access quest contains only one location!");
            }
            QuestManager.Instance.OnAccessQuestBegin(DefinitionLoader.Instance.GetAssignment(7).primaryObjective.objAreas[0] as Room);
        }
        // At the Wolf Sense tutorial step, a player with none of the item receives one and the
        // tutorial moves on a step.
        if (TutorialManager.Instance.CurrentTutorialStep == TutorialStep.EighthWolfSenseBlocker 
        && InventoryManager.Instance.GetQuantityOfInventoryItem("Wolf Sense") == 0) {
            InventoryManager.Instance.AddItem("Wolf Sense", 1);
            TutorialManager.Instance.IncrementTutorialStep();
        }
    }
    
    public bool CharacterPresentInScene(BaseCharacter ch) {
        return this.GetNPCControllerFromScene(ch) != null;
    }
    
    /// <summary>
    /// Linear scan that returns the first scene NPC with the same base name, but only while that
    /// character is unlocked in this area; otherwise it returns null.
    /// </summary>
    public NPCController GetNPCControllerFromScene(BaseCharacter ch) {
        foreach (NPCController curNC in this.sceneNPCs.Values) {
            if (curNC.myCharacter.GetBaseName() == ch.GetBaseName() 
            && QuestManager.Instance.IsCharacterUnlocked(ch.GetBaseName(), this.myAreaName)) {
                return curNC;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Setting isSceneFadedIn releases the wait at the start of continuousPopupCheck. The GUI is
    /// turned off unless popups are pending.
    /// </summary>
    public virtual void OnSceneFadedIn() {
        this.isSceneFadedIn = true;
        if (!PopupManager.Instance.HasPopups()) {
            GUIController.Instance.IsActive = false;
        }
        String areaName = this.myAreaName;
        // Drops everything from the first hyphen on: "Docks-Main Room" becomes "Docks", and
        // "A-B-Main Room" becomes "A".
        if (areaName.EndsWith("-Main Room")) {
            areaName = areaName.Split('-')[0];
        }
        PlayerStateManager.Instance.AddEntry("LAST_TD_VISITED", areaName, false);
        CityLocation.disableCityButtons = false;
        // Saved so the title-bar preview can restore it later; before fade-in this field is null.
        originalTitleTexture = (MapHUD.Instance as MapHUD).titleBar.material.mainTexture;
    }

    /// <summary>
    /// Each pass shows at most one popup, in priority order: assignment, case, mystery, level-up,
    /// achievement, notification. It waits for that popup to close and loops; a pass with nothing
    /// to show enables the GUI and sets passMade.
    /// </summary>
    private IEnumerator continuousPopupCheck() {
        passMade = false;
        GUIController.Instance.IsActive = false;
        // Checks the fade-in flag every half second, then waits one more interval before the first
        // pass.
        while (!this.isSceneFadedIn) {
            yield return new WaitForSeconds(NORMAL_WAIT_TIME);
        }
        yield return new WaitForSeconds(NORMAL_WAIT_TIME);
        while (true) {
            GUIController.Instance.IsActive = false;
            Assignment completedAssignment = QuestManager.Instance.getCompletedAssignment();
            if (completedAssignment != null) {
                yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                currentPopupMenu = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/MissionGivers/Framework"), Vector3.zero, Quaternion.identity);
                MissionGiver missionScript = currentPopupMenu.GetComponent<MissionGiver>();
                string bg = string.Empty;
                // The background comes from the first scene NPC that matches the outro giver, is
                // in mission-giver mode and is unlocked in this area; if none matches, it stays
                // empty.
                foreach (NPCController cont in this.sceneNPCs.Values) {
                    if (cont.myCharacter.GetBaseName() == completedAssignment.outro_giver.GetBaseName() 
                    && cont.myCharacter.mode == CharacterMode.MissionGiver &&
                    QuestManager.Instance.IsCharacterUnlocked(cont.myCharacter.GetBaseName(), myAreaName)) {
                        MissionGiverPerson mgp = cont.gameObject.GetComponent<MissionGiverPerson>();
                        bg = mgp.backgroundSceneName;
                        break;
                    }
                }
                missionScript.OnShowAssignmentCompletion(completedAssignment, bg);
                GUIController.Instance.IsActive = true;
                yield return StartCoroutine(waitUntilCompletionMenuClosed());
            }
            else {
                Case completedCase = QuestManager.Instance.getCompletedCase();
                if (completedCase != null) {
                    yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                    currentPopupMenu = (GameObject)GameObject.Instantiate(Resources.Load("Menus/CaseCompleteMenu"), Vector3.zero, Quaternion.identity);
                    CaseCompleteMenu caseCompleteMenu = currentPopupMenu.GetComponent<CaseCompleteMenu>();
                    caseCompleteMenu.OnDisplayCase(completedCase);
                    GUIController.Instance.IsActive = true;
                    yield return StartCoroutine(waitUntilCompletionMenuClosed());
                }
                else {
                    Mystery completedMystery = QuestManager.Instance.getCompletedMystery();
                    if (completedMystery != null) {
                        yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                        currentPopupMenu = (GameObject)GameObject.Instantiate(Resources.Load("Menus/CaseCompleteMenu"), Vector3.zero, Quaternion.identity);
                        CaseCompleteMenu caseCompleteMenu = currentPopupMenu.GetComponent<CaseCompleteMenu>();
                        caseCompleteMenu.OnDisplayMystery(completedMystery);
                        GUIController.Instance.IsActive = true;
                        yield return StartCoroutine(waitUntilCompletionMenuClosed());
                    }
                    else {
                        // After a level-up an optional fae-power menu follows once the first menu
                        // closes. Locked rooms are rechecked afterwards because the new level may
                        // satisfy an unlockLevel.
                        if (CharacterManager.Instance.CanLevelUp()) {
                            yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                            currentPopupMenu = (GameObject)GameObject.Instantiate(Resources.Load("Menus/LevelUpMenu"));
                            LevelUpMenu lum = currentPopupMenu.GetComponent<LevelUpMenu>();
                            SoundManager.Instance.PlayEffect(lum.soundEffect);
                            GUIController.Instance.IsActive = true;
							AchievementSystem.Instance.IncrementAchievementBlock(7, 1, 5);
                            if (CharacterManager.Instance.canUpgradeFaePower()) {
                                yield return StartCoroutine(waitUntilCompletionMenuClosed());
                                currentPopupMenu = (GameObject)GameObject.Instantiate(Resources.Load("Menus/ImproveFaePower_menu"));
                            }
                            yield return StartCoroutine(waitUntilCompletionMenuClosed());
                            CheckLockedRooms();
                        }
                        else {
                            if (AchievementSystem.Instance.HasUnlockedAchievements()) {
                                yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                                currentPopupMenu = AchievementSystem.Instance.DisplayUnlockedAchievement();
                                GUIController.Instance.IsActive = true;
                                yield return StartCoroutine(waitUntilCompletionMenuClosed());
                            }
                            else {
                                if (NotificationHandler.Instance.CanDisplayNotification()) {
                                    yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                                    currentPopupMenu = NotificationHandler.Instance.DisplayNotification();
                                    GUIController.Instance.IsActive = true;
                                    yield return StartCoroutine(waitUntilCompletionMenuClosed());
                                }
                                else {
                                    // Idle pass: the GUI is re-enabled and a requested reward
                                    // explosion is played.
                                    GUIController.Instance.IsActive = true;
                                    if(RewardExplosionManager.Instance.ExplosionRequested) {
                                        Debug.Log("ExplosionRequested.");
                                        RewardExplosionManager.Instance.Explode(false);						
                                    }
                                    passMade = true;
                                    yield return new WaitForSeconds(NORMAL_WAIT_TIME);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Polls every 0.1 s. Unity's overloaded null comparison treats a destroyed GameObject as null,
    /// so closing a menu by destroying it ends the wait; an already-null field returns at once.
    /// </summary>
    private IEnumerator waitUntilCompletionMenuClosed() {
        while (currentPopupMenu != null) {
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    /// <summary>
    /// Becomes true after the first popup-loop pass that finds nothing to show.
    /// </summary>
    public bool IsOnePassCompleted() {
        return this.passMade;
    }
    
    /// <summary>
    /// Keeps at most one UnsetTitleBarLater coroutine running at a time.
    /// </summary>
    bool delayedUnsetRunning = false;
    /// <summary>
    /// The hit's parent is checked for a CityLocation. Dragging onto a new location calls
    /// OnDragOver and cancels any pending reset.
    /// </summary>
    public void TitlePreviewForRaycast(Transform hit, bool fingerDown) {
        if (hit != null) {
            Transform parent = hit.parent;
            CityLocation touchedCityLocation = null;
            if (hit != null && parent != null) {
                touchedCityLocation = parent.gameObject.GetComponent<CityLocation>();

                if(touchedCityLocation != null && fingerDown && lastTouchedLocation != touchedCityLocation) {
                    lastTouchedLocation = touchedCityLocation;
                    touchedCityLocation.OnDragOver();
                    if(delayedUnsetRunning) {
                        Debug.Log("Stop Unsetting");
                        // Stopping by name works because UnsetTitleBarLater is always started by
                        // name.
                        StopCoroutine("UnsetTitleBarLater");
                        delayedUnsetRunning = false;
                    }
                }
            }
            if(lastTouchedLocation != null) {
                // Lifting the finger, or touching something other than a location, schedules the
                // title reset 2 seconds later instead of resetting at once.
                if(!fingerDown || !touchedCityLocation) {
                    if(!delayedUnsetRunning) {
                        Debug.Log("Start Unsetting");
                        StartCoroutine("UnsetTitleBarLater");
                        delayedUnsetRunning = true;
                    }
                }
            }
        }
        else if (fingerDown && lastTouchedLocation != null) {			
            (MapHUD.Instance as MapHUD).titleBar.material.mainTexture = originalTitleTexture;
            lastTouchedLocation = null;
        }
    }
    
    /// <summary>
    /// Waits 2 seconds and restores the title only if a location is still recorded; the guard flag
    /// is cleared either way.
    /// </summary>
    private IEnumerator UnsetTitleBarLater() {
        yield return new WaitForSeconds(2);
        if(lastTouchedLocation != null) {
            (MapHUD.Instance as MapHUD).titleBar.material.mainTexture = originalTitleTexture;
            lastTouchedLocation = null;
        }
        delayedUnsetRunning = false;
    }

    #region cityCamera
    private Camera cityCamera;
    /// <summary>
    /// Input is skipped while any popup is open or no city camera was found.
    /// </summary>
    private void Update() {
        if(PopupManager.Instance.HasPopups() || cityCamera == null) {
            return;
        }

        // Mouse button 0 sets or clears fingerDown, which carries over between frames while the
        // button is held.
        if(Input.GetMouseButtonDown(0)) {
            fingerDown = true;
        }
        else if(Input.GetMouseButtonUp(0)) {
            fingerDown = false;
        }
        // The ray starts at the pointer's world position on the city camera and points straight
        // down the world Y axis.
        Ray ray = new Ray(cityCamera.ScreenToWorldPoint(Input.mousePosition), -Vector3.up);
        RaycastHit hit;
        // The raycast's bool result is ignored; on a miss hit.transform is null, and that null is
        // passed on as "no hit".
        Physics.Raycast(ray.origin, ray.direction, out hit);
        Transform hitTransform = hit.transform;		
        TitlePreviewForRaycast(hitTransform, fingerDown);
    }
    #endregion

    #region cityDrag
    private bool fingerDown = false;
    private CityLocation lastTouchedLocation;
    #endregion
    #region on_gui_button event
    /// <summary>
    /// A clicked button opens the mission-giver screen when its object has a MissionGiverPerson or
    /// its name starts with "Quest_".
    /// </summary>
    private void OnGUIButtonClicked(GUIButton b) {
        if(b.gameObject.GetComponent<MissionGiverPerson>() != null || b.name.StartsWith("Quest_")) {
            DisplayMissionGiverScreen(b.gameObject);
        }
    }
    #endregion
    #region mission_giver_menus
    /// <summary>
    /// Shows the giver's active assignments when there are any, otherwise the giver's default info,
    /// using the giver's background scene.
    /// </summary>
    private void DisplayMissionGiverScreen(GameObject giver) {
        MissionGiverPerson mgp = giver.GetComponent<MissionGiverPerson>();
        List<Assignment> currentAssignments = 
        QuestManager.Instance.GetActiveAssignementsByGiver(DefinitionLoader.Instance.GetCharacterInstance(mgp.myCharacterName, true));
        GameObject missionFramework = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/MissionGivers/Framework"));
        MissionGiver missionScript = missionFramework.GetComponent<MissionGiver>();
        if (currentAssignments.Count > 0) {
            missionScript.OnShowAssignmentInfo(currentAssignments, mgp.backgroundSceneName);
        }
        else {
            missionScript.OnShowDefaultInfo(mgp.myCharacter, mgp.backgroundSceneName);
        }
    }
    /// <summary>
    /// Single-assignment form: shows that assignment, or the default info when the assignment is
    /// null.
    /// </summary>
    private void DisplayMissionGiverScreen(GameObject giver, Assignment ass) {
        Debug.Log("giver = " + ComplexGuiUtilities.GetHierarchyName(giver));
        MissionGiverPerson mgp = giver.GetComponent<MissionGiverPerson>();
        GameObject missionFramework = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/MissionGivers/Framework"));
        MissionGiver missionScript = missionFramework.GetComponent<MissionGiver>();
        if (ass != null) {
            Debug.Log("missionScript = " + missionScript);
            Debug.Log("mgp = " + mgp);
            missionScript.OnShowAssignmentInfo(ass, mgp.backgroundSceneName);
        }
        else {
            missionScript.OnShowDefaultInfo(mgp.myCharacter, mgp.backgroundSceneName);
        }
    }
    /// <summary>
    /// Opens the screen through the scene NPC that gave the assignment, if it is in mission-giver
    /// mode and not locked. Otherwise the framework shows the assignment with no giver background.
    /// </summary>
    public void DisplayMissionGiver(Assignment myAss) {
        foreach (NPCController curNPC in this.sceneNPCs.Values) {
            if (curNPC.myCharacter.GetBaseName() == myAss.intro_giver.GetBaseName() 
            && curNPC.myCharacter.mode == CharacterMode.MissionGiver
            && !curNPC.myCharacter.IsLocked) {
                DisplayMissionGiverScreen(curNPC.gameObject, myAss);
                return;
            }
        }
        GameObject missionFramework = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/MissionGivers/Framework"));
        MissionGiver missionScript = missionFramework.GetComponent<MissionGiver>();
        missionScript.OnShowAssignmentInfo(myAss);
    }
    #endregion

    public GameObject maleSkeletonPrefab;
    public GameObject femaleSkeletonPrefab;
    public AmbiencePlayer areaSound;
    #region mapZones
    protected CityLocation[] mapZones;
    /// <summary>
    /// Shared by DisplayDailyReward and continuousPopupCheck; waitUntilCompletionMenuClosed polls
    /// it until the menu is destroyed.
    /// </summary>
    private GameObject currentPopupMenu;
    private Texture originalTitleTexture;
    #endregion
}
