using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using VELTAVIK;


public class QuestManager : MonoBehaviour
{
    public const int MAX_ACTIVE_ASSIGNMENTS = 7;

    private static QuestManager _instance;

    private Dictionary<string, QMArea> unlockedAreas = new Dictionary<string, QMArea>();
    private Dictionary<string, Character> unlockedCharacters = new Dictionary<string, Character>();

    private List<Assignment> activeAssignments;
    private List<Assignment> completedAssignments;

    private List<Case> activeCases;
    private List<Case> completedCases;
    private List<Case> grindCases;

    private List<Mystery> activeMysteries;
    private List<Mystery> completedMysteries;
    private bool lockdown = false;

    private List<Room> unlockedZones = new List<Room>();

    public static QuestManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool Lockdown
    {
        get { return this.lockdown; }
        set
        {
            this.lockdown = value;
            PlayerStateManager.Instance.AddEntry("IN_LOCKDOWN?", "" + value, false);
            AreaMap.Instance.OnUpdateLocationStatus();
            MapHUD mapHUD = HUDBase.Instance as MapHUD;

            if (mapHUD != null)
            {
                mapHUD.OnLockdown();
            }
            else
            {
                Debug.LogError("Map HUD was null!");
            }
        }
    }

    [VELTAVIKData]
        private string CurrentMystery()
        {
            if (activeMysteries.Count == 0)
            {
                return "None";
            }

            return "" + activeMysteries[0].id;
        }

    [VELTAVIKData]
        private string CurrentCase()
        {
            if (activeCases.Count == 0)
            {
                return "None";
            }

            return "" + activeCases[0].id;
        }

    void Awake()
    {
        _instance = this;
        InitializeStructures();
    }

    void OnVeltavikInit()
    {
        UnityVeltavikPlugin.TrackObject(this);
    }

    public void InitializeStructures()
    {
        unlockedAreas = new Dictionary<string, QMArea>();
        unlockedCharacters = new Dictionary<string, Character>();
        activeAssignments = new List<Assignment>(QuestManager.MAX_ACTIVE_ASSIGNMENTS);
        completedAssignments = new List<Assignment>();

        activeCases = new List<Case>();
        grindCases = new List<Case>();
        completedCases = new List<Case>();

        activeMysteries = new List<Mystery>();
        completedMysteries = new List<Mystery>();
    }

    void OnDefinitionsLoaded()
    {
        lockdown = PlayerStateManager.Instance.ContainsEntry("IN_LOCKDOWN?") ? Boolean.Parse(PlayerStateManager.Instance.GetEntry("IN_LOCKDOWN?")) : false;

        if (CheatManager.Instance.startAtMission <= 1 || !CheatManager.Instance.goToMissionCheatState)
        {
            Assignment defaultAssignment = DefinitionLoader.Instance.GetAssignment(1);

            int id = defaultAssignment.id;

            if (! PlayerStateManager.Instance.ContainsEntry("COMPLETED_ASSIGNMENT_" + id) && ! PlayerStateManager.Instance.ContainsEntry("ACTIVE_ASSIGNMENT_" + id))
            {
                AddAssignment(defaultAssignment);
            }
            
            if(defaultAssignment.status == QuestStatus.None ||
               defaultAssignment.status == QuestStatus.Available){
                OnUnlockCharacter(DefinitionLoader.Instance.GetCharacterInstance("Trick", true));
            }
        }

        // Get all completed assignments and add their unlocks.
        IEnumerable<Assignment> assignments = DefinitionLoader.Instance.getAllAssignements();
        foreach (Assignment cur in assignments)
        {
            if (PlayerStateManager.Instance.ContainsEntry("COMPLETED_ASSIGNMENT_" + cur.id))
            {
                foreach (int id in cur.assignmentUnlocks)
                {
                    if (!PlayerStateManager.Instance.ContainsEntry("COMPLETED_ASSIGNMENT_" + id) && ! PlayerStateManager.Instance.ContainsEntry("ACTIVE_ASSIGNMENT_" + id))
                    {
                        Assignment toUnlock = DefinitionLoader.Instance.GetAssignment(id);
                        Instance.AddAssignment(toUnlock);
                    }
                }
            }
        }
    }

    public bool OnCompleteQuest(Quest q)
    {
        // First, give quest rewards.
        giveCompletionRewards(q);

        //process the item removals
        takeCompletionRemovals(q);
        
        // Mark as complete.
        q.Complete();

        // Handle quest type-specific completion processing.
        if (q is Assignment)
        {
            return OnCompleteAssignment(q as Assignment);
        }
        else if (q is Case)
        {
            return OnCompleteCase(q as Case);
        }
        else if (q is Mystery)
        {
            return OnCompleteMystery(q as Mystery);
        }
        else
        {
            return false;
        }
    }

    public bool IsAssignmentCompleted(Assignment a)
    {
        // If it's anywhere but the active list, it's complete.
        if (completedAssignments.Contains(a))
        {
            return true;
        }
        else if (!activeAssignments.Contains(a))
        {
            return false;
        }

        // Otherwise, check the completion status of each objective.
        foreach (Objective o in a.objectives)
        {
            if (!o.isComplete)
            {
                return false;
            }
        }

        // If we found no incomplete quests, this assignment is complete.
        return true;
    }
    
    public bool IsAssignmentActiveAndNotCompleted(Assignment a)
    {
        if(activeAssignments.Contains(a) &&
           !IsAssignmentCompleted(a) &&
           a.status == QuestStatus.Accepted){
            return true;
        }
        else{
            return false;
        }
    }

    /* 
	 * This will attempt to add an assignment to the active assignments list.
	 * Returns true if successful, otherwise false.
	 */
    private bool AddAssignment(Assignment a)
    {
        bool canAdd = true;

        if (activeAssignments.Count >= MAX_ACTIVE_ASSIGNMENTS) // see if we have too many pending assignments
        {
            canAdd = false;
        }


        Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
        flurryParams.Add("Quest.id", a.id.ToString());
        UnityVeltavikPlugin.SendGeneralEvent("start_assignment", new object[] { a });
        FlurryAndroid.logEvent("start_assignment", flurryParams);

        a.status = QuestStatus.Available;

        activeAssignments.Add(a);
        a.Assign();
        PlayerStateManager.Instance.AddEntry("ACTIVE_ASSIGNMENT_" + a.id, a.ToJSON(), true);

        // add the active assignment to the map
        MapHUD mapHUD = HUDBase.Instance as MapHUD;

        if (mapHUD != null)
        {
            mapHUD.OnAddAssignment(a);
        }

        if (!activeCases.Contains(a.parentCase))
        {
            AddCase(a.parentCase);
        }

        Bootloader.Instance.assignmentNum.text = a.id.ToString();

        return canAdd;
    }

    public void ProcessMapZones(Assignment a)
    {
        if (a.status == QuestStatus.Available)
        {
            return;
        }
        List<Room> mapZones = new List<Room>();

        foreach (Objective objective in a.objectives)
        {
            foreach (Area objArea in objective.objAreas)
            {
                Room operatingRoom = DefinitionLoader.Instance.GetRoom(objArea.area + "-Main Room");

                if (!mapZones.Contains(operatingRoom))
                {
                    mapZones.Add(operatingRoom);
                }
            }
        }

        foreach (Room rm in mapZones)
        {
            if (!unlockedZones.Contains(rm))
            {
                unlockedZones.Add(rm);
            }
        }
        updateLocationStatus();
    }

    private bool AddCase(Case c)
    {
        Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
        flurryParams.Add("Quest.id", c.id.ToString());
        UnityVeltavikPlugin.SendGeneralEvent("start_case", new object[] { c });
        FlurryAndroid.logEvent("start_case", flurryParams);

        activeCases.Add(c);
        c.Assign();

        PlayerStateManager.Instance.AddEntry("ACTIVE_CASE_" + c.id, c.ToJSON(), true);

        if (c.parentMystery != null && !activeMysteries.Contains(c.parentMystery))
        {
            AddMystery(c.parentMystery);
        }

        return true;
    }

    private bool AddGrindCase(Case c)
    {
        Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
        flurryParams.Add("Quest.id", c.id.ToString());
        UnityVeltavikPlugin.SendGeneralEvent("start_case", new object[] { c });
        FlurryAndroid.logEvent("start_case", flurryParams);

        grindCases.Add(c);
        c.Assign();

        PlayerStateManager.Instance.AddEntry("ACTIVE_GRIND_CASE_" + c.id, c.ToJSON(), false);

        return true;
    }

    private bool AddMystery(Mystery m)
    {
        Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
        flurryParams.Add("Quest.id", m.id.ToString());
        UnityVeltavikPlugin.SendGeneralEvent("start_mystery", new object[] { m });
        FlurryAndroid.logEvent("start_mystery", flurryParams);

        activeMysteries.Add(m);
        m.Assign();

        PlayerStateManager.Instance.AddEntry("ACTIVE_MYSTERY_" + m.id, m.ToJSON(), true);

        return true;
    }

    public int GetNumCompletedAssignments()
    {
        return completedAssignments.Count;
    }

    private bool OnCompleteAssignment(Assignment assignmentToComplete)
    {
        if (activeAssignments.Contains(assignmentToComplete))
        {
            Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
            flurryParams.Add("Quest.id", assignmentToComplete.id.ToString());
            assignmentToComplete.status = QuestStatus.Done;

            FlurryAndroid.logEvent("end_assignment", flurryParams);
            HallOfFameManager.Instance.CompletedAssignments = HallOfFameManager.Instance.CompletedAssignments + 1;

            if (!completedAssignments.Contains(assignmentToComplete))
            {
                completedAssignments.Add(assignmentToComplete);
                PlayerStateManager.Instance.AddEntry("COMPLETED_ASSIGNMENT_" + assignmentToComplete.id, assignmentToComplete.ToJSON());
            }

            activeAssignments.Remove(assignmentToComplete);
            PlayerStateManager.Instance.RemoveEntry("ACTIVE_ASSIGNMENT_" + assignmentToComplete.id);

            // Check if this assignment unlocks any other assignments.
            foreach (int assignmentID in assignmentToComplete.assignmentUnlocks)
            {
                Assignment toUnlock = DefinitionLoader.Instance.GetAssignment(assignmentID);
                AddAssignment(toUnlock);                        
            }

            MapHUD mapHUD = HUDBase.Instance as MapHUD;

            if (mapHUD != null)
            {	
                mapHUD.OnRemoveAssignment(assignmentToComplete);
            }

            if (assignmentToComplete.id < 1000)
            {
                CheatManager.Instance.SyncTutorialStep(assignmentToComplete.id + 1);
            }

            return true;
        }
        else
        {
            Debug.LogWarning("trying to complete assignment: " + assignmentToComplete.id + " but it's not active");
        }
        return false;
    }

    private bool OnCompleteCase(Case c)
    {
        SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Level Up") as AudioClip);		
    
        if (activeCases.Contains(c) || grindCases.Contains(c))
        {
            // Process unlocks. (We only want these to happen once!)
            foreach (int unlock in c.caseUnlocks)
            {
                Case nextGrindCase = DefinitionLoader.Instance.GetGrindCase(unlock);

                if (nextGrindCase != null && !grindCases.Contains(nextGrindCase))
                {
                    AddGrindCase(nextGrindCase);
                }
                else
                {
                    Debug.LogError("Invalid Case ID provided to unlock by Case #" + c.id + ": " + unlock);
                }
            }

            if (activeCases.Contains(c))
            {
                Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
                flurryParams.Add("Quest.id", c.id.ToString());
                FlurryAndroid.logEvent("end_case", flurryParams);

                if (!completedCases.Contains(c))
                {
                    completedCases.Add(c);
                    PlayerStateManager.Instance.AddEntry("COMPLETED_CASE_" + c.id, "" + c.status);
                }

                activeCases.Remove(c);
                PlayerStateManager.Instance.RemoveEntry("ACTIVE_CASE_" + c.id);

                return true;
            }
            else if (grindCases.Contains(c))
            {
                Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
                flurryParams.Add("Quest.id", c.id.ToString());
                FlurryAndroid.logEvent("end_case", flurryParams);
                // Don't save this to PSM as we don't want it to autoload during the tutorial!
            }
        }
        return false;
    }

    private bool OnCompleteMystery(Mystery m)
    {
        if (activeMysteries.Contains(m))
        {
            Dictionary<string, string> flurryParams = FlurryDictionaryCreator.createFlurryDictionary();
            flurryParams.Add("Quest.id", m.id.ToString());

            if (!completedMysteries.Contains(m))
            {
                completedMysteries.Add(m);
                PlayerStateManager.Instance.AddEntry("COMPLETED_MYSTERY_" + m.id, "" + m.status);
            }

            activeMysteries.Remove(m);
            PlayerStateManager.Instance.RemoveEntry("ACTIVE_MYSTERY_" + m.id);

            return true;
        }
        return false;
    }

    // Here, we update the player's XP, coins, and add any item/clue rewards.
    private void giveCompletionRewards(Quest quest)
    {
        PlayerManager.Instance.CurrentXP += quest.xpReward;
        PlayerManager.Instance.Coins += quest.cashReward;

        // Don't give items during tenth letter, causes duplicate in end cutscene.
        if(TutorialManager.Instance.CurrentTutorialStep != TutorialStep.TenthSealedLetterBlocker){
            foreach (Item reward in quest.itemRewards)
            {
                // If we're actually rewarding players something, we should animate it so
                // they know something awesome has just happened.
                if(RewardExplosionManager.Instance != null){
                    RewardExplosionManager.Instance.AddExplosionItem(reward);
                }
                InventoryManager.Instance.AddItem(reward);
            }
        }

        // Clue rewards are currently given to Cases, so just check the quest type.
        if (quest is Case && (quest as Case).clueReward != null)
        {
            if(RewardExplosionManager.Instance != null){
                RewardExplosionManager.Instance.AddExplosionItem((quest as Case).clueReward);
            }
            InventoryManager.Instance.AddItem((quest as Case).clueReward);
        }
    }

    // Here we remove any items that must be removed. An example are the key quest items that we don't
    // want the player to have after receiving the clue reward.
    private void takeCompletionRemovals(Quest quest)
    {
        foreach (Item removal in quest.itemRemovals)
        {
            InventoryManager.Instance.RemoveItem(removal);
            if (removal.type == ItemType.Internal)
            {
                Ally toBeRemoved = null;
                foreach (Ally a in AllyManager.Instance.GetAllies())
                {
                    if (a.isStoryCharacter && a.name == removal.name)
                    {
                        toBeRemoved = a;
                        break;
                    }
                }
                if (toBeRemoved != null)
                {
                    AllyManager.Instance.OnRemoveAlly(toBeRemoved);
                }
            }
        }
    }

    public void OnUnlockLocation(Location loc)
    {
        if (! unlockedAreas.ContainsKey(loc.area))
        {
            QMArea newArea = new QMArea();
            unlockedAreas.Add(loc.area, newArea);
        }

        if (! unlockedAreas[loc.area].unlockedLocations.ContainsKey(loc.name))
        {
            unlockedAreas[loc.area].unlockedLocations.Add(loc.name, loc);
        }

        updateLocationStatus();
    }

    public void OnLockLocation(Location loc)
    {
        if (unlockedAreas.ContainsKey(loc.area))
        {
            if (unlockedAreas[loc.area].unlockedLocations.ContainsKey(loc.name))
            {
                unlockedAreas[loc.area].unlockedLocations.Remove(loc.name);
                if (unlockedAreas[loc.area].unlockedLocations.Count == 0)
                {
                    unlockedAreas.Remove(loc.area);
                }
            }
            else
            {
                Debug.LogWarning("trying to lock location: " + loc.name + " before it's unlocked");
            }
        }
        else
        {
            Debug.LogWarning("trying to lock area: " + loc.area + " before it's unlocked");
        }

        updateLocationStatus();
    }

    public void OnUnlockCharacter(Character c)
    {
        if (! unlockedCharacters.ContainsKey(c.name))
        {
            unlockedCharacters.Add(c.name, c);
            c.IsLocked = false;
        }

        UpdateCharacterStatus();
    }

    public void OnLockCharacter(Character c)
    {
        if (unlockedCharacters.ContainsKey(c.name))
        {
            unlockedCharacters.Remove(c.name);
            c.IsLocked = true;
        }
        else
        {
            Debug.LogWarning("trying to lock character: " + c.name + " before it's unlocked");
        }

        UpdateCharacterStatus();
    }

    private void UpdateCharacterStatus()
    {
        if (AreaMap.Instance != null)
        {
            AreaMap.Instance.OnUpdateCharacterStatus();
        }
    }

    public void OnLoadActiveAssignment(Assignment activeAssignment)
    {
        activeAssignments.Add(activeAssignment);

        if (activeAssignment.status != QuestStatus.Available)
        {
            ProcessActiveAssignment(activeAssignment);
        }
    }

    public void OnLoadActiveCase(Case activeCase)
    {
        activeCases.Add(activeCase);
    }

    public void OnLoadActiveMystery(Mystery activeMystery)
    {
        activeMysteries.Add(activeMystery);
    }

    
    public void OnLoadCompletedAssignment(Assignment completedAssignment)
    {
        completedAssignment.status = QuestStatus.Done;
        completedAssignments.Add(completedAssignment);
        ProcessCompletedAssignment(completedAssignment);
    }

    public void CheatClear()
    {
        activeAssignments.Clear();
        activeCases.Clear();
        activeMysteries.Clear();
    }

    public void CheatLoadCompletedAssignment(Assignment ass)
    {
        if (activeAssignments.Contains(ass))
        {
            activeAssignments.Remove(ass);
        }
            
        OnLoadCompletedAssignment(ass);
            
        foreach (Item item in ass.itemRewards)
        {
            InventoryManager.Instance.CheatAddItem(item);
        }
            
        foreach (Objective objective in ass.objectives)
        {
            foreach (Area area in objective.objAreas)
            {
                if (area is Room)
                {
                    (area as Room).IsLocked = false;
                }
            }
                
            foreach (Item item in objective.itemsRequired)
            {
                InventoryManager.Instance.CheatAddItem(item);
            }
        }

        takeCompletionRemovals(ass);
            
        foreach (int id in ass.assignmentUnlocks)
        {
            Assignment toUnlock = DefinitionLoader.Instance.GetAssignment(id);
            AddAssignment(toUnlock);                        
        }
            
        PlayerManager.Instance.CurrentXP += Mathf.RoundToInt(ass.xpReward * 1.5f);
        PlayerManager.Instance.Coins += ass.cashReward;
            
        PlayerStateManager.Instance.RemoveEntry("ACTIVE_ASSIGNMENT_" + ass.id);
        PlayerStateManager.Instance.AddEntry("COMPLETED_ASSIGNMENT_" + ass.id, ass.ToJSON());
    }

    public void CheatProcessCases()
    {
        Case c = getCompletedCase();
            
        while (c != null)
        {
            activeCases.Remove(c);
            completedCases.Add(c);
                
            InventoryManager.Instance.CheatAddItem(c.clueReward);

            foreach (Item item in c.itemRewards)
            {
                InventoryManager.Instance.CheatAddItem(item);
            }
            
            takeCompletionRemovals(c);
                
            PlayerManager.Instance.CurrentXP += c.xpReward;
            PlayerManager.Instance.Coins += c.cashReward;

            PlayerStateManager.Instance.RemoveEntry("ACTIVE_CASE_" + c.id);
            PlayerStateManager.Instance.AddEntry("COMPLETED_CASE_" + c.id, c.ToJSON());
                
            c = getCompletedCase();
        }
    }
        
    public void CheatProcessMysteries()
    {
        Mystery m = getCompletedMystery();
            
        while (m != null)
        {
            activeMysteries.Remove(m);
            completedMysteries.Add(m);

            foreach (Item item in m.itemRewards)
            {
                InventoryManager.Instance.CheatAddItem(item);
            }
                
            takeCompletionRemovals(m);
                
            PlayerManager.Instance.CurrentXP += m.xpReward;
            PlayerManager.Instance.Coins += m.cashReward;

            PlayerStateManager.Instance.RemoveEntry("ACTIVE_MYSTERY_" + m.id);
            PlayerStateManager.Instance.AddEntry("COMPLETED_MYSTERY_" + m.id, m.ToJSON());
                
            m = getCompletedMystery();
        }
    }
        
    private void ProcessCompletedAssignment(Assignment ass)
    {
        foreach (Location loc in ass.locationUnlocks)
        {
            OnUnlockLocation(loc);
        }

        foreach (Location loc in ass.locationLocks)
        {
            OnLockLocation(loc);
        }

        foreach (Character c in ass.characterLocksBefore)
        {
            OnLockCharacter(c);

        }

        foreach (Character c in ass.characterUnlocksBefore)
        {
            OnUnlockCharacter(c);
        }

        foreach (Character c in ass.characterUnlocksAfter)
        {
            OnUnlockCharacter(c);
        }

        foreach (Character c in ass.characterLocksAfter)
        {
            OnLockCharacter(c);
        }

        ProcessMapZones(ass);
    }

    private void ProcessActiveAssignment(Assignment ass)
    {
        foreach (Location loc in ass.locationUnlocks)
        {
            OnUnlockLocation(loc);
        }

        foreach (Character c in ass.characterUnlocksBefore)
        {
            OnUnlockCharacter(c);
        }

        foreach (Character c in ass.characterLocksBefore)
        {
            OnLockCharacter(c);
        }

        ProcessMapZones(ass);

        foreach (Objective objective in ass.objectives) 
        {
            if (objective.activity == QuestActivity.Access)
            {
                if (objective.objAreas.Count != 1)
                {
                    Debug.LogError("Access quest #" + ass.id + " has more than one location!");
                }

                Instance.OnAccessQuestBegin(objective.objAreas[0] as Room);
            }
        }
    }

    public void OnLoadCompletedCase(Case completedCase)
    {
        completedCase.status = QuestStatus.Done;
        completedCases.Add(completedCase);
    }
        
    public void OnLoadCompletedMystery(Mystery completedMystery)
    {
        completedMystery.status = QuestStatus.Done;
        completedMysteries.Add(completedMystery);
    }
	
	// Begin access quest if active!
	public void OnAccessQuestBegin (Room room)
	{
		if (AreaMap.Instance != null)
		{
			AreaMap.Instance.OnAccessQuestBegin (room);
		}
    }
	
	private void updateLocationStatus(){
		if (AreaMap.Instance != null)
		{
			AreaMap.Instance.OnUpdateLocationStatus();
		}
	}

    private class QMArea
    {
        public Dictionary<string, Location> unlockedLocations = new Dictionary<string, Location>();
    }

    public bool IsAreaUnlocked(string areaName)
    {
        return unlockedAreas.ContainsKey(areaName);
    }

    public bool IsLocationUnlocked(string areaName, string locationName)
    {	
        if (unlockedAreas.ContainsKey(areaName))
        {
            return unlockedAreas[areaName].unlockedLocations.ContainsKey(locationName);
        }
        else
        {
            return false;
        }
    }

    public bool IsLocationForcedDarkMode(Location loc)
    {
        foreach (Assignment ass in activeAssignments)
        {
            foreach (Objective objective in ass.objectives)
            {
                if (!objective.isComplete && objective.activity == QuestActivity.NightInvestigation)
                { 
                    Debug.LogWarning("Assignment #" + ass.id + " is a NightInvestigation?");
                    foreach (Area area in objective.objAreas)
                    {
                        if (area as Location == loc)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool IsCharacterUnlocked(string name)
    {
        return unlockedCharacters.ContainsKey(name);
    }

    public bool IsCharacterUnlocked(string baseName, string areaName)
    {
        Room place = DefinitionLoader.Instance.GetRoom(areaName);

        foreach (Character c in unlockedCharacters.Values)
        {
            if (c.GetBaseName() == baseName && c.room.area == place.area)
            {
                return true;
            }
        }

        return false;
    }

    public List<Item> GetQuestItemsAddedToLocation(Location loc)
    {
        List<Item> addableItems = new List<Item>();
        foreach (Assignment ass in activeAssignments)
        {
            if (ass.status == QuestStatus.Available) continue;
            foreach (Objective objective in ass.objectives)
            {
                if (objective.isComplete) continue;

                foreach (Area area in objective.objAreas)
                {
                    if (area.GetFullName() == loc.GetFullName())
                    {
                        foreach (Item item in objective.itemsAddedToLocation)
                        {
                            if (!addableItems.Contains(item))
                            {
                                addableItems.Add(item);
                            }
                        }
                    }
                }
            }
        }
        return addableItems;
    }

    public List<Item> GetQuestItemsFoundInLocation(Location loc)
    {
        List<Item> questItems = new List<Item>();
        foreach (Assignment ass in activeAssignments)
        {
            if (ass.status == QuestStatus.Available) continue;
            foreach (Objective objective in ass.objectives)
            {
                if (objective.isComplete) continue;

                if (objective.itemsAddedToLocation.Count > 0)
                {
                    foreach (Area area in objective.objAreas)
                    {
                        if (area.GetFullName() == loc.GetFullName())
                        {
                            foreach (Item item in objective.itemsRequired)
                            {
                                if (item.IsAvailable(loc.getCurrentActivity()) && !questItems.Contains(item))
                                {
                                    questItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
        return questItems;
    }

    public Item GetItemToFind(Item myItem, Location loc)
    {
        foreach (Assignment ass in activeAssignments)
        {
            if (ass.status == QuestStatus.Available) continue;
            foreach (Objective objective in ass.objectives)
            {
                if (objective.isComplete) continue;

                if (objective.itemsAddedToLocation.Count > 0)
                {
                    foreach (Area area in objective.objAreas)
                    {
                        if (area.GetFullName() == loc.GetFullName())
                        {
                            foreach (Item item in objective.itemsRequired)
                            {
                                if (item.IsAvailable(loc.getCurrentActivity()) && objective.itemsAddedToLocation.Contains(myItem))
                                {
                                    return item;
                                }
                            }
                        }
                    }
                }
            }
        }
        return myItem;
    }

    public List<Assignment> getActiveAssignments()
    {
        return activeAssignments;
    }

    public List<Case> getActiveCases()
    {
        List<Case> all = new List<Case>();

        foreach (Case cur in activeCases)
        {
            all.Add(cur);
        }

        foreach (Case cur in grindCases)
        {
            all.Add(cur);
        }

        return all;
    }

    public List<Mystery> getActiveMysteries()
    {
        return activeMysteries;
    }

    public List<Case> GetCompletedCases()
    {
        return completedCases;
    }

    public List<Mystery> GetCompletedMysteries()
    {
        return completedMysteries;
    }

    public bool RoomAccessQuestIsActive(Room room)
    {
        foreach (Assignment ass in activeAssignments)
        {
            if (ass.status == QuestStatus.Available) continue;

            foreach (Objective objective in ass.objectives) 
            {
                if (objective.activity == QuestActivity.Access)
                {
                    if (objective.objAreas.Count != 1)
                    {
                        Debug.LogError("Access quest #" + ass.id + " has more than one location!");
                    }

                    if (objective.objAreas[0].GetFullName() == room.GetFullName())
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public Assignment GetActiveAssignmentByGiver(BaseCharacter giver)
    {		
        foreach (Assignment a in activeAssignments)
        {
            if (a.intro_giver.GetBaseName() == giver.GetBaseName())
            {
                return a;
            }
        }
        return null;
    }

    public List<Assignment> GetActiveAssignementsByGiver(BaseCharacter giver)
    {		
        List<Assignment> ret = new List<Assignment>();

        foreach (Assignment a in activeAssignments)
        {
            if (a.intro_giver.GetBaseName() == giver.GetBaseName())
            {
                ret.Add(a);
            }
        }
        return ret;
    }

    public bool ActiveAssignmentRequiresItem(Item item, QuestStatus minStatus = QuestStatus.Accepted)
    {
        int minStatusIndex = (int)minStatus;

        foreach (Assignment ass in activeAssignments)
        {
            if ((int)ass.status >= minStatusIndex)
            {
                foreach (Objective objective in ass.objectives)
                {
                    if (objective.itemsRequired.Contains(item))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool ActiveAssignmentRequestsItem(Item item, QuestStatus minStatus = QuestStatus.Accepted)
    {
        int minStatusIndex = (int)minStatus;
        
        foreach (Assignment ass in activeAssignments)
        {
            if ((int)ass.status >= minStatusIndex)
            {
                foreach (Objective objective in ass.objectives)
                {
                    if (objective.itemsRequested.Contains(item))
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    // This returns an active assignment if an inventory management screen was prematurely closed after a quest.
    public Assignment getCompletedAssignment()
    {
        foreach (Assignment ass in activeAssignments)
        {
            if (ass.status == QuestStatus.Available)
            {
                continue;
            }

            bool completed = false;
            foreach (Objective objective in ass.objectives)
            {
                foreach (Item item in objective.itemsRequired)
                {
                    int num = 0;
                    foreach(Item item2 in objective.itemsRequired)
                    {
                        if(item.name == item2.name)
                        {
                            num++;
                        }
                    }

                    if (InventoryManager.Instance.GetQuantityOfItem(item) < num)
                    {
                        completed = true;
                        break;
                    }
                }
            }

            if (completed)
            {
                continue;
            }

            return ass;
        }
        return null;
    }

    private Case getCompletedCase(List<Case> caseList)
    {
        foreach (Case c in caseList)
        {
            bool completed = false;
            foreach (Item item in c.itemsRequired)
            {
                if (!InventoryManager.Instance.HasItem(item))
                {
                    completed = true;
                    break;
                }
            }

            if (completed)
            {
                continue;
            }

            return c;
        }

        return null;
    }

    // This returns an active case if its clue was prematurely given to the player.
    public Case getCompletedCase()
    {
        Case c = getCompletedCase(activeCases);

        if (c == null)
        {
            c = getCompletedCase(grindCases);
        }

        return c;
    }

    // This returns an active mystery if a clue was prematurely given to the player.
    public Mystery getCompletedMystery()
    {
        foreach (Mystery m in activeMysteries)
        {
            bool completed = false;
            foreach (Item item in m.itemsRequired)
            {
                if (!InventoryManager.Instance.HasItem(item))
                {
                    completed = true;
                    break;
                }
            }

            if (completed)
            {
                continue;
            }

            return m;
        }
        return null;
    }


    public List<Room> GetUnlockedZones()
    {
        return unlockedZones;
    }


    public bool AmISupposedToLoseTo(string charName)
    {
        foreach (Assignment ass in GetActiveApprenehsionQuests())
        {
            foreach (Objective o in ass.objectives)
            {
                if (o.itemsRequired[0].name == "Lose_" + charName + ass.id)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool CharacterShouldForceCombat(Character character)
    {
        foreach (Assignment ass in GetActiveApprenehsionQuests())
        {
            foreach (Objective o in ass.objectives)
            {
                if (o.activity == QuestActivity.ApprehensionForced && !o.isComplete && o.itemsRequested[0].name == character.name + ass.id)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public List<Assignment> GetActiveApprenehsionQuests()
    {
        List<Assignment> toRet = new List<Assignment>();
        foreach (Assignment ass in activeAssignments)
        {
            foreach (Objective o in ass.objectives)
            {
                if (o.activity == QuestActivity.Apprehension || o.activity == QuestActivity.ApprehensionForced)
                    toRet.Add(ass);
            }
        }
        return toRet;
    }

}
