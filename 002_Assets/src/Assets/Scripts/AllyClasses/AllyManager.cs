/*
 * Singleton MonoBehaviour that owns the player's hired allies and the allies offered in the
 * current area. It loads and saves the hired list as a JSON array under the player-state key
 * ALLIES. It handles hiring, rehiring and removal, with analytics events and HUD refresh on each
 * change. Hiring and removal keep the "Ally Hired" inventory count equal to the number of active
 * allies. OnDefinitionsLoaded must run before LoadAllies: it clears the list and resolves the item
 * that ReckonAllyTrackingItems counts.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LitJson;


public class AllyManager : MonoBehaviour
{
    private static AllyManager instance;
    
    public float ALLY_REFRESH_DISCOUNT = 0.50f;
    
    /// <summary>
    /// Feeds Ally.IsActive and getActiveTimeLeft. idleAllyTime below is both the idle window and
    /// the recharge for override powers.
    /// </summary>
    public uint activeAllyTime = 86400; // 24 hours
    public uint idleAllyTime = 172800; // 48 hours
    
    private List<Ally> currentAllies = new List<Ally>();
    
    private string currentLocationArea = String.Empty;
    
    /// <summary>
    /// Parallel to allySpawnIndices: the ally at position i appears at spawn point
    /// allySpawnIndices[i].
    /// </summary>
    public List<Ally> alliesInArea = new List<Ally>();
    public List<int> allySpawnIndices = new List<int>();
    
    private FaeType[] spawnableFaeTypes;
    
    private Item allyHiredItem;

    public static AllyManager Instance
    {
        get { return instance; }
    }

    public IEnumerable<Ally> GetAllies()
    {
        return this.currentAllies;
    }

    public int GetAllyCount()
    {
        return this.currentAllies.Count;
    }

    public IEnumerable<Ally> GetFriendAllies()
    {
        // Friend allies are the only kind that is neither a story character nor a spawn.
        return this.currentAllies.Where(x => !x.isStoryCharacter && !x.isSpawned);
    }

    public bool HasAllyListChanged { get { return hasAllyListChanged; } set { hasAllyListChanged = value; } }
    private bool hasAllyListChanged;
    
    /// <summary>
    /// Read-and-clear: reports a pending change once, then resets the flag so the next call returns
    /// false until something sets it again.
    /// </summary>
    public bool CheckIfAlliesChanged()
    {
        if (hasAllyListChanged)
        {
            hasAllyListChanged = false;
            return true;
        }
        hasAllyListChanged = false;
        return false;
    }
    
    void Awake()
    {
        instance = this;
    }
    
    /// <summary>
    /// Replaces the list only when a save entry exists. Otherwise the current list is kept. The
    /// tracking item count is reconciled in both cases.
    /// </summary>
    public void LoadAllies()
    {
        if (PlayerStateManager.Instance.ContainsEntry("ALLIES"))
        {
            this.currentAllies.Clear();
            var serializedAllies = PlayerStateManager.Instance.GetEntry("ALLIES");
            var allyObjs = LitJson.JsonMapper.ToObject<List<Dictionary<string,object>>>(serializedAllies);
            foreach(var allyObj in allyObjs)
            {
                this.currentAllies.Add(new Ally(allyObj));
            }
        }

        ReckonAllyTrackingItems();
    }
    
    /// <summary>
    /// Spawned allies are rolled within this many levels around the player's current level.
    /// </summary>
    static int ALLY_LEVEL_MARGIN = 2;
    
    /// <summary>
    /// Clearing here means that calling this after LoadAllies would drop the loaded allies.
    /// </summary>
    public void OnDefinitionsLoaded()
    {
        this.spawnableFaeTypes = DefinitionLoader.Instance.GetSpecifiedAllyTypes().ToArray();
        this.allyHiredItem = DefinitionLoader.Instance.GetItem("Ally Hired", true);
        this.currentAllies.Clear();
    }
    
    /// <summary>
    /// Serializes each ally through ToDict into one array and stores it under the same key that
    /// LoadAllies reads.
    /// </summary>
    public void SaveAllies()
    {
        var serializedAllies = LitJson.JsonMapper.ToJson(this.currentAllies.Select(x => x.ToDict()).ToList());
        PlayerStateManager.Instance.AddEntry("ALLIES", serializedAllies, true);
    }
    
    public void GoLocationArea(string locationAreaName, int numSpawnPoints)
    {
        // re-going to an area
        if (this.currentLocationArea == locationAreaName)
        {
            // On a revisit the same offer is kept, minus anyone already hired, so hired allies do
            // not reappear.
            this.alliesInArea.RemoveAll(x =>
                this.currentAllies.Any( y => 
                    y.IsEquivalent(x) ) ); // remove allies that have been hired
            return;
        }
        
        // changing to a different area
        currentLocationArea = locationAreaName;
        alliesInArea.Clear();
        allySpawnIndices.Clear();

        // The ally count comes from the area's main room and is inclusive of allyMax, hence the +1
        // for the exclusive integer Random.Range. With min 1 and max 3, the count is 1, 2 or 3.
        var mainRoom = DefinitionLoader.Instance.GetRoom(locationAreaName + "-Main Room");
        var allyCount = mainRoom.allyMin;
        if (mainRoom.allyMin < mainRoom.allyMax)
        {
            allyCount = UnityEngine.Random.Range(mainRoom.allyMin, mainRoom.allyMax + 1);
        }

        List<int> spawnIndices = new List<int>();
        for (int i = 0; i < numSpawnPoints; ++i)
        {
            spawnIndices.Add(i);
        }
        int[] spawnIndicesArray = spawnIndices.ToArray();
        // Shuffles the spawn indices by sorting them against random keys. With 4 points, [0,1,2,3]
        // might become [2,0,3,1].
        Array.Sort(spawnIndices.Select(x => UnityEngine.Random.Range(0f, 0.1f)).ToArray(), spawnIndicesArray);

        // vanilla allies
        for (int i = 0; i < allyCount; ++i)
        {
            // The name joins the area, the loop index and the server time, so spawns from
            // different visits are not equivalent to earlier hires. Levels run from max(1, L-2) to
            // L+1, because the upper bound is exclusive. For L=5 that is 3 to 6.
            Ally al = new Ally(currentLocationArea + i.ToString() + ":" + TimeManager.Instance.getCurrentServerTime().ToString(),
                spawnableFaeTypes, Mathf.Max(1, CharacterManager.Instance.CurrentLevel - ALLY_LEVEL_MARGIN), CharacterManager.Instance.CurrentLevel + ALLY_LEVEL_MARGIN);

            this.alliesInArea.Add(al);
            allySpawnIndices.Add(spawnIndicesArray[i]);
        }
    }

    public bool IsNPCHired(Character npc)
    {
        return this.currentAllies.Any(x => x.isStoryCharacter && x.name == npc.name);
    }

    public bool IsAllyHired(Ally al)
    {
        return this.currentAllies.Any(x => x.IsEquivalent(al));
    }

    public Ally GetAlly(Character character)
    {
        return this.currentAllies.FirstOrDefault(x => x.isStoryCharacter && x.name == character.name);
    }

    /// <summary>
    /// Hires an ally and returns it, or returns null if an equivalent ally is already hired. Story
    /// items, reward effects and power grants happen before that check, so they also occur on the
    /// duplicate path.
    /// </summary>
    public Ally OnAddAlly(Ally newAlly)
    {
        Debug.Log("Trying to hire ally: " + newAlly.name + " = " + newAlly.displayName);

        Dictionary<string, string> flurryDict;
        
        Item storyItem = null;
        // A story character grants an inventory item of the same name, added once only.
        if (newAlly.isStoryCharacter)
        {
            storyItem = DefinitionLoader.Instance.GetItem(newAlly.name, false);
            if (storyItem != null)
            {
                if (!InventoryManager.Instance.HasItem(storyItem))
                {
                    InventoryManager.Instance.AddItem(storyItem, 1, false);
                }
            }
        }
        
        // Plays a reward burst at the ally's on-screen position, projected from world space
        // through the main camera into the HUD camera. Story NPCs are matched by name. Spawned or
        // friend allies are matched by reference on their AllyController.
        if (newAlly.power != null)
        {
            // find id from NPCController
            NPCController[] AllyControllerArray = GameObject.FindObjectsOfType(typeof(NPCController)) as NPCController[];
            foreach (NPCController anAllyController in AllyControllerArray)
            {
                if (anAllyController.myCharacterName == newAlly.name)
                {
                    GameObject smokeSpawn = GameObject.Instantiate(Resources.Load("Prefabs/rewardExplode") as GameObject) as GameObject;
                    smokeSpawn.transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(anAllyController.transform.position));
                    RewardExplosion wr = smokeSpawn.GetComponent<RewardExplosion>();
                    wr.SpawnItemFromCharacter(newAlly.power);
                    newAlly.quantityGranted++;
                    break;
                }
            }

            AllyController[] controllerArray = GameObject.FindObjectsOfType(typeof(AllyController)) as AllyController[];
            foreach (AllyController anAllyController in controllerArray)
            {
                if (anAllyController.myAlly == newAlly)
                {
                    GameObject smokeSpawn = GameObject.Instantiate(Resources.Load("Prefabs/rewardExplode") as GameObject) as GameObject;
                    smokeSpawn.transform.position = HUDBase.Instance.HUDCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(anAllyController.transform.position));
                    RewardExplosion wr = smokeSpawn.GetComponent<RewardExplosion>();
                    wr.SpawnItemFromCharacter(newAlly.power);
                    newAlly.quantityGranted++;
                    break;
                }
            }
        }

        
        // Hiring restarts the ally's active and idle windows.
        newAlly.startTime = TimeManager.Instance.getCurrentServerTime();
        // hack to keep from granting Dyson power during Wolf Sense tut
        if (TutorialManager.Instance.CurrentTutorialStep != TutorialStep.EighthWolfSenseBlocker)
        {
            if (newAlly.power != null)
            {
                newAlly.GrantPower();
                // quantityGranted counts the effect spawns above plus every item copy handed out.
                newAlly.quantityGranted += newAlly.bonusAmount;
            }
            else
            {
                Debug.Log("Couldn't find Dyson's power.");
            }
        }
        
        // The ally is only added, saved and reported when no equivalent ally is hired. Each of
        // these steps sets the changed flag before the HUD is refreshed.
        if (!this.currentAllies.Any(x => x.IsEquivalent(newAlly)))
        {
            this.currentAllies.Add(newAlly);
            this.hasAllyListChanged = true;

            SaveAllies();
            refreshSlider();

            flurryDict = FlurryDictionaryCreator.createFlurryDictionary();
            flurryDict.Add("bonusAmount",newAlly.bonusAmount.ToString());
            flurryDict.Add("coinCost",newAlly.coinCost.ToString());
            flurryDict.Add("level",newAlly.level.ToString());
            if (newAlly.name != null)
            {
                flurryDict.Add("name",newAlly.name);
            }
            if (newAlly.power != null)
            {
                flurryDict.Add("power/bonus",newAlly.power.ToString());
            } else {
                flurryDict.Add("power/bonus",newAlly.bonus.ToString());
            }
            flurryDict.Add("type",newAlly.type.ToString());
            flurryDict.Add("reputation", newAlly.getReputation().ToString());
            
            UnityVeltavikPlugin.SendGeneralEvent("hired_ally", new object[] { newAlly }, null);
            FlurryAndroid.logEvent("hired_ally", flurryDict, false);

            // A new hire starts active, so the tracking item count rises here.
            ReckonAllyTrackingItems();
            return newAlly;
        }

        return null;
    }

    /// <summary>
    /// Rehiring skips the duplicate check: it grants the power, resets startTime and saves,
    /// assuming the ally is already in the list.
    /// </summary>
    public Ally OnRehireAlly(Ally newAlly)
    {
        if (newAlly.power != null)
        {
            newAlly.GrantPower();
        }
        
        this.hasAllyListChanged = true;
        newAlly.startTime = TimeManager.Instance.getCurrentServerTime();

        SaveAllies();
        refreshSlider();
        
        Dictionary<string, string> flurryDict;
        
        flurryDict = FlurryDictionaryCreator.createFlurryDictionary();
        flurryDict.Add("bonusAmount",newAlly.bonusAmount.ToString());
        flurryDict.Add("coinCost",newAlly.coinCost.ToString());
        flurryDict.Add("level",newAlly.level.ToString());
        if (newAlly.name != null)
        {
            flurryDict.Add("name",newAlly.name);
        }
        if (newAlly.power != null)
        {
            flurryDict.Add("power/bonus",newAlly.power.ToString());
        } else {
            flurryDict.Add("power/bonus",newAlly.bonus.ToString());
        }
        flurryDict.Add("type",newAlly.type.ToString());
        
        UnityVeltavikPlugin.SendGeneralEvent("rehired_ally", new object[]{newAlly}, null);
        FlurryAndroid.logEvent("rehired_ally", flurryDict, false);

        ReckonAllyTrackingItems();
        return newAlly;
    }

    public void OnRemoveAlly(Ally ally)
    {
        // Saves only if something was actually removed. The tracking count and the HUD are updated
        // in every case.
        if (this.currentAllies.RemoveAll(x => x.IsEquivalent(ally)) > 0)
        {
            this.hasAllyListChanged = true;
            SaveAllies();
        }

        ReckonAllyTrackingItems();
        refreshSlider();
    }

    /// <summary>
    /// Only the map HUD shows ally information, so other HUDs are left alone.
    /// </summary>
    private void refreshSlider()
    {
        if (HUDBase.Instance is MapHUD)
        {
            (HUDBase.Instance as MapHUD).OnUpdatePlayerInfo();
        }
    }

    /// <summary>
    /// Makes the quantity of the "Ally Hired" item equal the number of active allies. With 5 held
    /// and 3 active, 2 are removed. With 1 held and 3 active, 2 are added.
    /// </summary>
    public void ReckonAllyTrackingItems()
    {
        // count active allies
        var activeAllies = 0;
        foreach (var ally in this.currentAllies)
        {
            if (ally.IsActive)
            {
                activeAllies++;
            }
        }

        // inflate or deflate tracking items as needed
        var hiredAllies = InventoryManager.Instance.GetQuantityOfItem(this.allyHiredItem);
        if (hiredAllies > activeAllies)
        {
            // too many, so deflate
            InventoryManager.Instance.RemoveItem(this.allyHiredItem, hiredAllies - activeAllies);
        }
        else if (activeAllies > hiredAllies)
        {
            InventoryManager.Instance.AddItem(allyHiredItem, activeAllies - hiredAllies, false);
        }
    }
}
