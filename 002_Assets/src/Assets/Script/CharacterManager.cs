/*
 * Tracks the player's character: its appearance configuration, level, XP and energy, and per-power
 * fae levels and claim times. CharacterBuilder fills its option arrays from resource-manifest
 * folders. It sorts clothing definitions into per-body lists, then rolls random appearances from
 * them. CharacterManager is a singleton MonoBehaviour. Awake creates the builder,
 * OnEarlyDefinitionsLoaded fills it, and OnStateLoaded reads saved entries before loading the
 * configuration and then the fae powers, which need its fae type. Property setters write each stat
 * back to PlayerStateManager. The static helpers turn a configuration into mesh names, assemble a
 * skinned model on a shared skeleton and tint it, or build a 2D avatar icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using VELTAVIK;

public class CharacterBuilder
{
	/// <summary>
	/// Option names per appearance slot, one per asset in the matching folder; they stay null until
	/// InitializeOptions has run, and BuildRandomCharacter indexes them directly.
	/// </summary>
	public string[] facesMale = null;
	public string[] facesFemale = null;
	public string[] hairsMale = null;
	public string[] hairsFemale = null;
	public string[] facialHairs = null;
	public string[] skinColors = null;
	public string[] hairColors = null;
	public string[] eyesMale = null;
	public string[] eyesFemale = null;
	
	/// <summary>
	/// Clothing sorted by body restriction; any item whose restriction is not Male lands in the
	/// female list.
	/// </summary>
	public List<ClothingItem> maleHats = null;
	public List<ClothingItem> femaleHats = null;
	public List<ClothingItem> maleShirts = null;
	public List<ClothingItem> femaleShirts = null;
	public List<ClothingItem> malePants = null;
	public List<ClothingItem> femalePants = null;
	public List<ClothingItem> maleShoes = null;
	public List<ClothingItem> femaleShoes = null;
	
	public CharacterBuilder()
	{
		maleHats = new List<ClothingItem>();
		femaleHats = new List<ClothingItem>();
		maleShirts = new List<ClothingItem>();
		femaleShirts = new List<ClothingItem>();
		malePants = new List<ClothingItem>();
		femalePants = new List<ClothingItem>();
		maleShoes = new List<ClothingItem>();
		femaleShoes = new List<ClothingItem>();
	}

	/// <summary>
	/// Coroutine that polls once per frame until the manifest reports Ready. It then copies each
	/// folder's contents into the arrays. The clothing lists are appended to, never cleared, so a
	/// second run adds every item again.
	/// </summary>
	public IEnumerator InitializeOptions()
	{
		// Wait for the resources manifest to load
		while (!ResourcesManifest.Instance.Ready)
		{
			yield return null;
		}

		// Initialize icon folder contents
		facesMale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/FaceMale").ToArray();
		facesFemale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/FaceFemale").ToArray();
		hairsMale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/HairMale").ToArray();
		hairsFemale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/HairFemale").ToArray();
		facialHairs = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/FacialHair").ToArray();
		skinColors = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/Skin").ToArray();
		hairColors = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/HairColor").ToArray();
		eyesMale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/EyesMale").ToArray();
		eyesFemale = ResourcesManifest.Instance.GetFolderContents("CharacterBuilder/Icons/EyesFemale").ToArray();

		// Initialize clothes lists
		foreach (ClothingItem item in DefinitionLoader.Instance.GetItemsOfType(ItemType.Clothing).Select(x => (ClothingItem)x))
		{
			// Clothing types other than the four handled below are not stored anywhere.
			switch (item.clothingType)
			{
				case ClothingType.Hats:
					if (item.bodyRestriction == BodyType.Male)
						maleHats.Add(item);
					else
						femaleHats.Add(item);
					break;
				case ClothingType.Shirts:
					if (item.bodyRestriction == BodyType.Male)
						maleShirts.Add(item);
					else
						femaleShirts.Add(item);
					break;
				case ClothingType.Pants:
					if (item.bodyRestriction == BodyType.Male)
						malePants.Add(item);
					else
						femalePants.Add(item);
					break;
				case ClothingType.Shoes:
					if (item.bodyRestriction == BodyType.Male)
						maleShoes.Add(item);
					else
						femaleShoes.Add(item);
					break;
			}
		}
	}

	/// <summary>
	/// Picks uniformly from selectableFaeTypes, and the body type then comes from the configuration
	/// built for that fae type. Random.Range with int bounds excludes the upper bound, so a 3-entry
	/// array yields index 0, 1 or 2. An empty array gives Range(0,0) = 0 and an out-of-range index.
	/// </summary>
	public CharacterConfiguration BuildRandomCharacter(FaeType[] selectableFaeTypes)
	{
		// Generate the faetype
		CharacterConfiguration character = new CharacterConfiguration(selectableFaeTypes[UnityEngine.Random.Range(0, selectableFaeTypes.Length)]);
		
		// Set up the character's appearance
		if (character.GetBodyType() == BodyType.Male)
		{
			character.face = facesMale[UnityEngine.Random.Range(0, facesMale.Length)];
			character.hair = hairsMale[UnityEngine.Random.Range(0, hairsMale.Length)];
			character.eyeTexture = eyesMale[UnityEngine.Random.Range(0, eyesMale.Length)];
			character.facialHair = facialHairs[UnityEngine.Random.Range(0, facialHairs.Length)];
		}
		else
		{
			character.face = facesFemale[UnityEngine.Random.Range(0, facesFemale.Length)];
			character.hair = hairsFemale[UnityEngine.Random.Range(0, hairsFemale.Length)];
			character.eyeTexture = eyesFemale[UnityEngine.Random.Range(0, eyesFemale.Length)];
			// An empty facial hair is skipped later by GetMeshNamesFromConfig's IsNullOrEmpty
			// check, so no beard mesh is requested.
			character.facialHair = string.Empty;
		}
		
		character.skinColor = skinColors[UnityEngine.Random.Range(0, skinColors.Length)];
		character.hairColor = hairColors[UnityEngine.Random.Range(0, hairColors.Length)];
		
		// Generate the clothing
		List<ClothingItem> possibleHats = (character.GetBodyType() == BodyType.Female) ? femaleHats : maleHats;
		// Range(0, 2) returns 0 or 1, so a hat is chosen half the time when any exist; otherwise
		// any hat entry already in the configuration is cleared.
		if (possibleHats.Count > 0 && UnityEngine.Random.Range(0, 2) == 0)
		{
			character.clothes[ClothingType.Hats] = possibleHats[UnityEngine.Random.Range(0, possibleHats.Count)];
		}
		else
		{
			character.clothes.Remove (ClothingType.Hats);
		}
		
		List<ClothingItem> possibleShirts = (character.GetBodyType() == BodyType.Female) ? femaleShirts : maleShirts;
		// Unlike hats, shirts, pants and shoes are always filled whenever the list for the body
		// type is non-empty.
		if (possibleShirts.Count > 0)
		{
			character.clothes[ClothingType.Shirts] = possibleShirts[UnityEngine.Random.Range(0, possibleShirts.Count)];
		}
		else
		{
			character.clothes.Remove (ClothingType.Shirts);
		}
		
		List<ClothingItem> possiblePants = (character.GetBodyType() == BodyType.Female) ? femalePants : malePants;
		if (possiblePants.Count > 0)
		{
			character.clothes[ClothingType.Pants] = possiblePants[UnityEngine.Random.Range(0, possiblePants.Count)];
		}
		else
		{
			character.clothes.Remove (ClothingType.Pants);
		}
		
		List<ClothingItem> possibleShoes = (character.GetBodyType() == BodyType.Female) ? femaleShoes : maleShoes;
		if (possibleShoes.Count > 0)
		{
			character.clothes[ClothingType.Shoes] = possibleShoes[UnityEngine.Random.Range(0, possibleShoes.Count)];
		}
		else
		{
			character.clothes.Remove (ClothingType.Shoes);
		}
				
		return character;
	}

	private static string stringFromObject(UnityEngine.Object source)
	{
		// Throws NullReferenceException for a null source.
		return source.name;
    }
}

/// <summary>
/// Singleton: Instance is null until Awake runs, and a later instance's Awake replaces the earlier
/// one.
/// </summary>
public class CharacterManager : MonoBehaviour 
{
	public const string saveKey = "PlayerConfiguration";

	public FaeType defaultFae = FaeType.Lycan;
	public string defaultName = "Donnie";
	/// <summary>
	/// When true, LoadPlayerConfiguration skips the server request and builds the default
	/// configuration from defaultFae and defaultName synchronously.
	/// </summary>
	public bool forceDefaultOnLoad = false;
	
	private static CharacterManager instance = null;
	public static CharacterManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Matched by CanUseName after both sides are lowercased and stripped of non-word characters.
	/// </summary>
	public string[] unusableCharacterNames;
	
	private CharacterConfiguration playerConfiguration = null;
    /// <summary>
    /// Power name to level, 1 to 3, persisted as JSON under "faepowers"; absent names count as
    /// level 0.
    /// </summary>
    private Dictionary <string, int> faePowerLevels = new Dictionary <string, int> ();
    /// <summary>
    /// Power name to the server time of its last claim, persisted as JSON under "faepowerstimes".
    /// </summary>
    private Dictionary <string, uint> faePowerClaimTimes = new Dictionary <string, uint> ();

    //*****************************LEVELING INFO*****************************
    [VELTAVIKDataAttribute]
	private int currentXP = 0;
	
	/// <summary>
	/// Reset to 1 and reread from "LEVEL" in OnStateLoaded; OnDefinitionsLoaded then recomputes it
	/// from currentXP.
	/// </summary>
	[VELTAVIKDataAttribute]
	private int currentLevel = 1;
	
	/// <summary>
	/// Upper bound the CurrentEnergy setter applies to the in-memory energy value.
	/// </summary>
	[VELTAVIKDataAttribute]
	private int maxEnergy = 25;
	
	[VELTAVIKDataAttribute]
	private int currentEnergy = 25;

    /// <summary>
    /// Snapshot of the claim-time dictionary, one FaePowerData per power in dictionary enumeration
    /// order; changing the list does not change the stored times.
    /// </summary>
    public List <FaePowerData> GetAllFaePowerClaimTimes()
    {
        List <FaePowerData> fpdList = new List <FaePowerData> ();
        foreach (KeyValuePair <string, uint> kv in faePowerClaimTimes)
        {
            fpdList.Add (new FaePowerData (kv.Key, kv.Value));
        }
        return fpdList;
    }

    /// <summary>
    /// Overwrites any earlier time with the current server time and saves only the claim-time
    /// entry; levels are not written.
    /// </summary>
    public uint SetFaePowerClaimTime (string powerName)
    {
        faePowerClaimTimes [powerName] = TimeManager.Instance.getCurrentServerTime ();
        SaveFaePowerClaimTimes ();
        return faePowerClaimTimes [powerName];
    }
    /// <summary>
    /// Returns 0 for a power that was never claimed.
    /// </summary>
    public uint GetFaePowerClaimTime (string powerName)
    {
        if (faePowerClaimTimes.ContainsKey (powerName))
        {
            return faePowerClaimTimes [powerName];
        }
        else
        {
            return 0;
        }
    }


    public int GetFaePowerLevel (string powerName) {
        if (faePowerLevels.ContainsKey (powerName)) {
            return faePowerLevels [powerName];
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Builds a text report, one line per power; for example levels {"A": 2} give "CURRENT FAE
    /// POWERS\nA level: 2\n\n".
    /// </summary>
    public string PrintCurrentFaePowers () {
        string output = "CURRENT FAE POWERS\n";
        foreach (KeyValuePair <string, int> kv in faePowerLevels) {
            output += (kv.Key + " level: " + kv.Value + "\n");
        }
        output += "\n";
        return output;
    }

    /// <summary>
    /// Checks in order and stops at the first hit: held in inventory, already levelled, assigned as
    /// some ally's power, or the one fixed name at the end.
    /// </summary>
    public bool IsFaePowerValidForPurchase(Item powerItem)
    {
        if (InventoryManager.Instance.GetQuantityOfInventoryItem(powerItem) > 0)            { return true; }
        if (CharacterManager.Instance.GetFaePowerLevel(powerItem.name) > 0)                 { return true; }
        
        // Check the current ally powers
        foreach (Ally ally in AllyManager.Instance.GetAllies())
        {
            if (ally.power != null && ally.power == powerItem)      { return true; }
        }

        return powerItem.name == "Manipulations of the Mind";
    }

    /// <summary>
    /// True when any power in the five availability tiers for the player's fae type is missing or
    /// below level 3, the same cap UpgradeFaePower enforces.
    /// </summary>
    public bool canUpgradeFaePower () {
        FaePowerAvailability a = DefinitionLoader.Instance.GetFaePowerAvailability (playerConfiguration.faeType);
        if (canUpgradeFaePowerInList (a.level01Powers)) {
            return true;
        }

        if (canUpgradeFaePowerInList (a.level02Powers)) {
            return true;
        }
        
        if (canUpgradeFaePowerInList (a.level05Powers)) {
            return true;
        }

        if (canUpgradeFaePowerInList (a.level10Powers)) {
            return true;
        }

        if (canUpgradeFaePowerInList (a.level15Powers)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A power with no entry counts as upgradable, since UpgradeFaePower would add it at level 1;
    /// an empty list gives false.
    /// </summary>
    private bool canUpgradeFaePowerInList (List <string> faePowerList) {
        foreach (string faePower in faePowerList) {
            if (!faePowerLevels.ContainsKey (faePower)) {
                return true;
            }

            if (faePowerLevels [faePower] < 3) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Does nothing when PlayerStateManager has no instance. Saved levels replace the dictionary
    /// wholesale. Claim times are replaced only if their entry also exists, otherwise the in-memory
    /// times are kept.
    /// </summary>
    private void LoadFaePowers ()
	{
        if (PlayerStateManager.Instance != null)
		{
            if (PlayerStateManager.Instance.ContainsEntry ("faepowers"))
            {
                string allFaePowersJSON = PlayerStateManager.Instance.GetEntry ("faepowers");
                // LitJson deserializes the stored JSON object straight into the name-to-level
                // dictionary.
                faePowerLevels = JsonMapper.ToObject <Dictionary <string, int>> (allFaePowersJSON);
                if (PlayerStateManager.Instance.ContainsEntry ("faepowerstimes"))
                {
                    string allFaePowerTimesJSON = PlayerStateManager.Instance.GetEntry ("faepowerstimes");
                    faePowerClaimTimes = JsonMapper.ToObject <Dictionary <string, uint>> (allFaePowerTimesJSON);
                }
            }
            //If there is no fae powers saved, add the first fae power in each slot for that fae type
            else
            {
                // With no saved powers, each level-one power for the fae type is seeded at level 1
                // with the current server time. Dictionary.Add throws if level01Powers repeats a
                // name. The fae type is read through the PlayerConfiguration property, which
                // starts a load when no configuration is held.
                FaePowerAvailability a = DefinitionLoader.Instance.GetFaePowerAvailability (Instance.PlayerConfiguration.faeType);
                faePowerLevels = new Dictionary <string, int> ();
                faePowerClaimTimes = new Dictionary <string, uint> ();
                foreach (string faePower in a.level01Powers)
                {
                    faePowerLevels.Add (faePower, 1);
                    faePowerClaimTimes.Add (faePower, TimeManager.Instance.getCurrentServerTime ());
                }
                SaveFaePowers ();
            }
            
        }

    }

    private void SaveFaePowerClaimTimes ()
    {
        if (PlayerStateManager.Instance != null)
		{
            PlayerStateManager.Instance.AddEntry ("faepowerstimes", JsonMapper.ToJson (faePowerClaimTimes));
        }
    }

    /// <summary>
    /// Writes levels, then always writes claim times as well; SaveFaePowerClaimTimes repeats the
    /// null check itself.
    /// </summary>
    private void SaveFaePowers ()
	{
        if (PlayerStateManager.Instance != null)
		{
            PlayerStateManager.Instance.AddEntry ("faepowers", JsonMapper.ToJson (faePowerLevels));
        }
        SaveFaePowerClaimTimes();
    }

    /// <summary>
    /// Existing powers below 3 gain one level; at 3 nothing changes but the save still runs, so 2
    /// becomes 3 and stays 3 on the next call. Only a newly added power gets a claim time; upgrades
    /// keep the old one.
    /// </summary>
    public void UpgradeFaePower (string powerName) {
        if (faePowerLevels.ContainsKey (powerName)) {
            if (faePowerLevels [powerName] < 3) {
                faePowerLevels [powerName]++;
            }
        }
        else {
            faePowerLevels.Add (powerName, 1);
            faePowerClaimTimes [powerName] = TimeManager.Instance.getCurrentServerTime ();
        }
        SaveFaePowers ();
    }

	/// <summary>
	/// The builder's option arrays stay null until OnEarlyDefinitionsLoaded starts
	/// InitializeOptions.
	/// </summary>
	private void Awake()
	{
		instance = this;
		Builder = new CharacterBuilder();
	}

	public void OnVeltavikInit()
	{
		UnityVeltavikPlugin.TrackObject(this);
	}
	
	private void OnEarlyDefinitionsLoaded()
	{
		// The coroutine runs on this component, so it halts if the component is destroyed or its
		// GameObject deactivated.
		StartCoroutine(Builder.InitializeOptions());
	}

	/// <summary>
	/// Fields are reset first because each current value is passed as the fallback to GetEntry, so
	/// a missing entry yields the default. int.Parse throws FormatException on stored text that is
	/// not an integer.
	/// </summary>
	public void OnStateLoaded()
	{
		// Set initial player state
		currentLevel = 1;
		currentXP = 0;
		maxEnergy = 25;
		currentEnergy = 25;
		
        // Assigning the fields directly, not through the properties, avoids level-up events and
        // re-saving entries just read.
        currentLevel = int.Parse (PlayerStateManager.Instance.GetEntry ("LEVEL", currentLevel.ToString()));
		currentXP = int.Parse (PlayerStateManager.Instance.GetEntry ("XP", currentXP.ToString()));
		maxEnergy = int.Parse (PlayerStateManager.Instance.GetEntry ("MAX_ENERGY", maxEnergy.ToString()));
		currentEnergy = int.Parse (PlayerStateManager.Instance.GetEntry ("ENERGY", currentEnergy.ToString()));
        // The configuration must be loaded before LoadFaePowers, whose first-time seeding reads
        // the fae type.
        LoadPlayerConfigurationFromAccountState();
		LoadFaePowers ();
		PlayerManager.Instance.LoadGenericBonuses();
        PrintCurrentFaePowers();
		SavePlayerConfiguration();
	}
	
	/// <summary>
	/// Assigns the field directly, so recomputing the level from XP never fires a level_up event or
	/// writes "LEVEL".
	/// </summary>
	private void OnDefinitionsLoaded()
	{
		currentLevel = CalculateCurrentLevel();
	}
	
	/// <summary>
	/// Sends the configuration, character id and current XP; the completion callback only logs.
	/// </summary>
	public void SavePlayerConfiguration()
	{
		// Save Player configuration
		WebRequestManager.Instance.SaveCharacter (
            playerConfiguration, 
            PlayerManager.Instance.CharacterID, 
            CurrentXP, 
            (string x) => { 
                Debug.Log ("Saved Character Config"); 
                return;
            });
	}
	
    /// <summary>
    /// First entry whose id matches wins and null entries are skipped; with no match
    /// playerConfiguration keeps its previous value.
    /// </summary>
    public void LoadPlayerConfigurationFromAccountState()
    {
        foreach (CharacterResponse charResponse in AccountStateManager.Instance.selectableCharacters)
        {
            if(charResponse == null) continue;
            if (charResponse.id == PlayerManager.Instance.CharacterID)
            {
                playerConfiguration = new CharacterConfiguration (charResponse.config);
                break;
            }
        }        
    }

	/// <summary>
	/// Asynchronous: playerConfiguration is set only in the callback. The callback then broadcasts
	/// OnCharacterConfigurationLoad to this GameObject and its children and loads the fae powers.
	/// </summary>
	public void LoadPlayerConfiguration ()
	{
		if(forceDefaultOnLoad == false)
		{		
			WebRequestManager.Instance.LoadCharacter (
                PlayerManager.Instance.CharacterID,
                (string cfg) => {
                    playerConfiguration = new CharacterConfiguration (cfg);   
                    BroadcastMessage("OnCharacterConfigurationLoad");
					LoadFaePowers ();
					PrintCurrentFaePowers ();
					return;
                });
		}
		else
		{
			GoDefault(defaultFae, defaultName);
		}
	}

	public string GetDefaultConfigString(FaeType fae, string name)
	{
		// The default file is named after the enum value, and the resulting string is the name, a
		// colon, then the file text; for fae Lycan and name "Donnie" that is "Donnie:" followed by
		// the Lycan file's contents. A missing file leaves catFile null and the next line throws.
		TextAsset catFile = Resources.Load("CharacterBuilder/Defaults/"+fae.ToString(), typeof(TextAsset)) as TextAsset;		
		return (name + ":" + catFile.text);
	}

	public void GoDefault()
	{
		GoDefault(defaultFae, defaultName);
	}
	
	public void GoDefault(FaeType fae, string name)
	{
		// Replaces the configuration only; nothing is saved and fae powers are not reloaded.
		playerConfiguration = new CharacterConfiguration(GetDefaultConfigString(fae, name));
	}

	//---Leveling API---
	//cache this value so we don't have to go back to the json object every time
	public CharacterConfiguration PlayerConfiguration
	{
		get
		{
			// With forceDefaultOnLoad the default is built synchronously and returned at once;
			// otherwise this returns null until the server callback arrives.
			if (playerConfiguration == null)
			{
				LoadPlayerConfiguration();
			}
			return playerConfiguration;
		}
		set
		{
			playerConfiguration = value;
		}
	}
	
	public ClothingItem TryingClothingItem { get; set; }

	/// <summary>
	/// Walks levels upward from 1 and returns the first whose maxXP exceeds xp. With level 1 maxXP
	/// 100 and level 2 maxXP 250, xp 150 fails level 1, moves to 2 and returns 2. Reaching the max
	/// level returns it regardless of xp. If a level has no info, the loop ends and returns that
	/// level.
	/// </summary>
	public static int GetLevelForXP(int xp)
	{
		int level = 1;
		LevelingInfo curLevelInfo = DefinitionLoader.Instance.GetLevelingInfo(level);

		while(curLevelInfo != null){
			if(xp < curLevelInfo.maxXP)
				return level;

			level++;
			
			curLevelInfo = DefinitionLoader.Instance.GetLevelingInfo(level);
			if(level >= DefinitionLoader.Instance.getMaxLevel()){
				return level;
			}
		}
		
		return level;
	}

	public CharacterBuilder Builder { get; private set; }

	public int CurrentLevel
	{
		get
		{
			return currentLevel;
		}

		set
		{
			// Any increase, even several levels at once, sends exactly one level_up event to the
			// plugin and to analytics; decreases only persist.
			int difference = value - currentLevel;
			currentLevel = value;

            if (difference > 0)
            {
				UnityVeltavikPlugin.SendGeneralEvent("level_up");
                FlurryAndroid.logEvent ("level_up", FlurryDictionaryCreator.createFlurryDictionary() , false);
            }

			PlayerStateManager.Instance.AddEntry("LEVEL", value.ToString());
		}
	}

	public int CurrentXP
	{
		get
		{
			return currentXP;
		}

		// The stored XP is clamped to the max level's maxXP, but difference uses the unclamped
		// value. With a cap of 1000, current 990 and value 1050, currentXP becomes 1000 while the
		// hall-of-fame total grows by 60. Nothing here changes the level.
		set
		{
			int difference = value - currentXP;

			currentXP = value;

			if(currentXP > DefinitionLoader.Instance.GetLevelingInfo(DefinitionLoader.Instance.getMaxLevel()).maxXP){
				currentXP = DefinitionLoader.Instance.GetLevelingInfo(DefinitionLoader.Instance.getMaxLevel()).maxXP;
			}

			if(difference > 0)
            {
				var eventName = "xp_earned";
				var dictionary = new Dictionary<string, string>();
				dictionary.Add("uuid", 					SystemInfo.deviceUniqueIdentifier.ToString());
				dictionary.Add("userID", 				PlayerManager.Instance.UserID);
				dictionary.Add("characterID", 			PlayerManager.Instance.CharacterID.ToString());
				
				// These read the properties after currentXP was updated, so the event reports the
				// new, clamped total.
				dictionary.Add("currentEnergy", 		CharacterManager.Instance.CurrentEnergy.ToString());
				dictionary.Add("currentXP", 			CharacterManager.Instance.CurrentXP.ToString());
				dictionary.Add("currentLevel", 			CharacterManager.Instance.CurrentLevel.ToString());
				dictionary.Add("maxEnergy", 			CharacterManager.Instance.MaxEnergy.ToString());
				
				dictionary.Add("coins", 				PlayerManager.Instance.Coins.ToString());
				dictionary.Add("gems", 					PlayerManager.Instance.Gems.ToString());

				FlurryAndroid.logEvent(eventName, dictionary , false);

				HallOfFameManager.Instance.CurrentXP += difference;
			}
	
			PlayerStateManager.Instance.AddEntry("XP", value.ToString());
		}
	}

	public int MaxEnergy
	{
		get
		{
			return maxEnergy;
		}

		set
		{
			// Lowering the maximum does not reduce currentEnergy already above it.
			maxEnergy = value;
			PlayerStateManager.Instance.AddEntry("MAX_ENERGY", value.ToString(), true);
		}
	}

	public int CurrentEnergy
	{
		get
		{
			return currentEnergy;
		}

		set
		{
			// Only an upper bound applies: with maxEnergy 25, a value of 30 is held as 25, while
			// negative values are kept as given.
			currentEnergy = Mathf.Min(value, maxEnergy);
			
			PlayerStateManager.Instance.AddEntry("ENERGY", value.ToString());
		}
	}

    public int CurrentFriendEnergy {
        get {
            // Derived from the leveling table for the current level each time; nothing is stored.
            return DefinitionLoader.Instance.GetLevelingInfo (CurrentLevel).MaxPower;
        }
    }

	public int CalculateCurrentLevel()
	{
		return GetLevelForXP(currentXP);
	}

	public bool CanLevelUp()
	{
		// Requires XP strictly above the current level's maxXP: with maxXP 100, 100 XP gives false
		// and 101 gives true. The max level always gives false.
		return ((currentXP > DefinitionLoader.Instance.GetLevelingInfo(currentLevel).maxXP) && (currentLevel < DefinitionLoader.Instance.getMaxLevel()));
	}
	
	public int GetXPNeededForNextLevel()
	{
		// This is the total-XP threshold of the current level, not the XP still missing.
		return (DefinitionLoader.Instance.GetLevelingInfo(currentLevel).maxXP);
	}

	/// <summary>
	/// Only exact matches after normalization are rejected, so a name that merely contains a listed
	/// word passes. "Don-Nie!" normalizes to "donnie". A name of only symbols normalizes to "" and
	/// passes unless some listed name also does.
	/// </summary>
	public bool CanUseName(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return false;
		}
		
		string strippedName = name.ToLower();
		// \w also matches underscores and letters of any script, so those survive the stripping.
		strippedName = Regex.Replace(strippedName, "[^\\w]", string.Empty); // Remove all non-alphanumeric chars
		for(int i = 0; i < unusableCharacterNames.Length; ++i)
		{
			string curName = unusableCharacterNames[i].ToLower();
			curName = Regex.Replace(curName, "[^\\w]", string.Empty);
			if(curName == strippedName)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Each mesh name is loaded as a prefab under CharacterBuilder/Assets. All of its skinned
	/// renderers, inactive ones included, are copied under mount and rebound to the skeleton's
	/// bones. Existing children of mount are not removed, so repeated calls stack articles. Missing
	/// prefabs add nothing.
	/// </summary>
	public static void BuildCharacterModel(SkinnedMeshRenderer skeleton, GameObject mount, Material[] eyesInstances, CharacterConfiguration charConfig, bool useReducedPoly)
	{
		List<string> meshNames = GetMeshNamesFromConfig(charConfig);
		foreach(string meshName in meshNames)
		{
			string assetName = meshName;
			if(useReducedPoly)
			{
				// The reduced-poly variant is the same asset name plus "r", e.g. "shirt01" becomes
				// "shirt01r".
				assetName += "r";
			}
			
			// Retrieve the skinned mesh renderers from the prefab
			List<SkinnedMeshRenderer> addedSMRs = GetSMRsFromPrefab((GameObject)Resources.Load("CharacterBuilder/Assets/" + assetName, typeof(GameObject)));
			foreach(SkinnedMeshRenderer smr in addedSMRs)
			{
				GameObject obj = CopySMRenderer(skeleton, smr);
				
				// Parenting first, then resetting local position and scale, places each article at
				// the mount's origin; copying the layer keeps it visible to cameras culling by the
				// mount's layer.
				obj.transform.parent = mount.transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				obj.layer = mount.layer;
			}
		}
		
		// Set the skin and hair colors
		Renderer[] renderers = mount.GetComponentsInChildren<Renderer>(false);
		
		string skinColor_info = charConfig.skinColor;
		// Colors come from a Material asset's color; a missing asset skips that tint entirely.
		Material skinMat = (Material)Resources.Load("CharacterBuilder/Icons/Skin/" + skinColor_info, typeof(Material));
		if (skinMat != null)
		{
			Renderer[] skinRenderers = Array.FindAll<Renderer>(renderers, IsSkinRenderer);
			foreach(Renderer r in skinRenderers)
			{
				// Reading Renderer.material gives each renderer its own material instance, so
				// tinting does not alter the shared asset.
				r.material.color = skinMat.color;
			}
		}
		
		
		string hairColor_info = charConfig.hairColor;
		Material hairMat = (Material)Resources.Load("CharacterBuilder/Icons/HairColor/" + hairColor_info, typeof(Material));
		if (hairMat != null)
		{
			Renderer[] hairRenderers = Array.FindAll<Renderer>(renderers, IsHairRenderer);
			foreach(Renderer r in hairRenderers)
			{
				r.material.color = hairMat.color;
			}
		}
		
		string eyeTexture_info = charConfig.eyeTexture;
		Texture2D eyeTexture;
		// Eye materials are passed in by the caller rather than found on the model; a missing
		// texture leaves them unchanged.
		eyeTexture = (Texture2D)Resources.Load("CharacterBuilder/Textures/" + eyeTexture_info, typeof(Texture2D));
		if (eyeTexture != null) {
			foreach (Material eyeMat in eyesInstances)
			{
				eyeMat.mainTexture = eyeTexture;
			}
		}
	}

	/// <summary>
	/// Prefix tests still match Unity's instanced material names, which gain a " (Instance)"
	/// suffix.
	/// </summary>
	private static System.Predicate<Renderer> IsSkinRenderer = (x) => x.material.name.StartsWith("skin");
	private static System.Predicate<Renderer> IsHairRenderer = (x) => x.material.name.StartsWith("hair");

	/// <summary>
	/// A null config yields the male icon with the prefab's own textures. The hair, head and eyes
	/// children must exist, or Find returns null and .gameObject throws. Only male icons look up a
	/// beard child.
	/// </summary>
	public static GameObject GetAvatar (CharacterConfiguration config)
	{
		string prefabPath = "Prefabs/AvatarIcons/";
		string assetPath = "CharacterBuilder/IconSystem/";
		if(config != null && config.GetBodyType() == BodyType.Female)
		{
			prefabPath += "female_playerIcon";
			assetPath += "Female/";
		}
		else
		{
			prefabPath += "male_playerIcon";
			assetPath += "Male/";
		}
		
		// Instantiate icon and isolate model parts for swapping icons
		GameObject icon = Instantiate(Resources.Load(prefabPath)) as GameObject;
		if (null == icon)
		{
			Debug.Log("Setting avatar failed!");
			return null;
		}
		
		GameObject hair = icon.transform.Find("hair").gameObject;
		GameObject head = icon.transform.Find("head").gameObject;
		GameObject eyes = icon.transform.Find("eyes").gameObject;
		
		// Assign character fields
		if(config != null)
		{
			head.renderer.material.mainTexture = Resources.Load(assetPath + "Head/" + config.face) as Texture;
			hair.renderer.material.mainTexture = Resources.Load(assetPath + "Hair/" + config.hair) as Texture;
			eyes.renderer.material.mainTexture = Resources.Load(assetPath + "Eyes/" + config.eyeTexture) as Texture;
			
			Material colorMat = Resources.Load("CharacterBuilder/Icons/HairColor/" + config.hairColor) as Material;
			if(colorMat != null)
			{
				hair.renderer.material.SetColor("_Color", colorMat.color);
			}
			
			// "none" hides the hair object rather than destroying it.
			if(config != null && config.hair == "none"){
				hair.SetActive(false);
			}
			
			if(config != null && config.GetBodyType() == BodyType.Male)
			{
				GameObject beard = icon.transform.Find("beard").gameObject;
				
				// The beard is destroyed when set to "none" or when its texture is missing; it
				// reuses the hair color material when one loaded.
				if(string.Equals (config.facialHair, "none"))
				{
					Destroy (beard);
				}
				else
				{
					Texture facialHairTexture = Resources.Load(assetPath + "Beard/" + config.facialHair) as Texture;
					if(facialHairTexture != null)
					{
						beard.renderer.material.mainTexture = facialHairTexture;
						if(colorMat != null) beard.renderer.material.SetColor("_Color", colorMat.color);
					}
					else
					{
						Debug.Log("Destroyed Avatar Facial Hair: " + config.facialHair);
						Destroy (beard);
					}
				}
			}
			
			// The skin color tints the head only.
			colorMat = Resources.Load("CharacterBuilder/Icons/Skin/" + config.skinColor) as Material;
			if(colorMat != null)
			{
				head.renderer.material.SetColor("_Color", colorMat.color);
			}
		}
		
		return icon;
	}

	/// <summary>
	/// Produces an ordered list: face, facial hair, clothes in Hats, Shoes, Shirts, Pants order,
	/// then hair. An item's clothingOverride swaps the mesh of another clothing type for the given
	/// name, adding nothing for "none". It then marks that type fulfilled so its own item is
	/// skipped, though types already processed are unaffected. An item's clothingSuffix adds
	/// suffixed variants for later types.
	/// </summary>
	public static List<string> GetMeshNamesFromConfig(CharacterConfiguration configuration)
	{
		List<string> meshNames = new List<string>();
		meshNames.Add(configuration.face);

		// Bool used to determine if hair should have a cut
		bool hasHatOn = false;
		
		if(!string.IsNullOrEmpty(configuration.facialHair))
		{
			meshNames.Add (configuration.facialHair);
		}
					
		ClothingType[] orderOfApplication = new[] { ClothingType.Hats, ClothingType.Shoes, ClothingType.Shirts, ClothingType.Pants};
		
		Dictionary<ClothingType, string> clothingSuffix = new Dictionary<ClothingType, string>(orderOfApplication.Length);

		// Used to determine if an item replaces another, and to not add either thereafter
		List<ClothingType> fulfilledClothingOverrides = new List<ClothingType>(orderOfApplication.Length);
		
		if(configuration.clothes.ContainsKey(ClothingType.Hats))
		{
			string hatName = configuration.clothes[ClothingType.Hats].name;
			// A hat with one of these names counts as no hat, so hair gets the "_full" mesh.
			if(hatName != "none" && hatName != "No Hat" && hatName != "No Cap") //<- evil hack
			{
				hasHatOn = true;
			}
		}
		
		foreach (ClothingType clothingType in orderOfApplication)
		{
			if (configuration.clothes.ContainsKey(clothingType) && !fulfilledClothingOverrides.Contains(clothingType))
			{
				string clothSuffix = string.Empty;
				if(clothingSuffix.ContainsKey(clothingType))
				{
					// Suffixes come only from items earlier in the order. If a hat maps Shirts to
					// "_x", shirt asset "shirtB" adds "shirtB" and "shirtB_x".
					clothSuffix = clothingSuffix[clothingType];
				}
				
				ClothingItem itemForType = configuration.clothes[clothingType];
				
				meshNames.Add(itemForType.assetName);
				
				if(clothSuffix != string.Empty)
				{
					meshNames.Add(itemForType.assetName + clothSuffix);
				}

				// Handle collision conflicts like a noob
				foreach(KeyValuePair<ClothingType, string> pair in itemForType.clothingOverride)
				{
					string overrId = string.Empty;
					if(clothingSuffix.ContainsKey(pair.Key))
					{
						overrId = clothingSuffix[pair.Key];
					}
					
					if(pair.Value != "none")
					{
						meshNames.Add(pair.Value);
						
						if(overrId != string.Empty)
						{
							meshNames.Add (pair.Value+overrId);
						}
					}
					fulfilledClothingOverrides.Add (pair.Key);
				}
				
				// Attach appendages
				if(itemForType.armName != string.Empty)
				{
					meshNames.Add(itemForType.armName);
				}
				
				if(itemForType.legName != string.Empty)
				{
					meshNames.Add(itemForType.legName);
				}
				
				if(itemForType.footName != string.Empty)
				{
					meshNames.Add(itemForType.footName);
				}

				// Finally, record the suffixes to apply to later clothing types
				foreach(KeyValuePair<ClothingType,string> pair in itemForType.clothingSuffix)
				{
					// Dictionary.Add throws if two items supply a suffix for the same clothing
					// type.
					clothingSuffix.Add(pair.Key, pair.Value);
				}
			}
		}

		if(!string.IsNullOrEmpty(configuration.hair))
		{
			if(hasHatOn)
			{
				// Hair adds two names: the "_cut" or "_full" variant chosen by hasHatOn, then the
				// base hair name.
				meshNames.Add(configuration.hair + "_cut");
			}
			else
			{
				meshNames.Add (configuration.hair + "_full");
			}
			meshNames.Add(configuration.hair);
		}
		
		return meshNames;
	}

	// Gets the skinned mesh renderers from a copy of the given prefab
	private static List<SkinnedMeshRenderer> GetSMRsFromPrefab(GameObject prefab)
	{
		// Reads the renderers straight from the loaded asset, inactive children included; a null
		// prefab gives an empty list.
		List<SkinnedMeshRenderer> smrList = new List<SkinnedMeshRenderer>(2);
		
		if(prefab != null)
		{
			smrList.AddRange(prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true));
		}
		
		return smrList;
	}

	// Copies the given skinned mesh renderer to a new game object
	private static GameObject CopySMRenderer(SkinnedMeshRenderer skeletonSMR, SkinnedMeshRenderer sourceSMR)
	{
		// The new object starts at the scene root; BuildCharacterModel reparents it afterwards.
		GameObject obj = new GameObject("DynamicArticle" + sourceSMR.name);
		
		SkinnedMeshRenderer newSMR = obj.AddComponent<SkinnedMeshRenderer>();
		// Mesh and materials are shared with the prefab, not duplicated.
		newSMR.sharedMesh = sourceSMR.sharedMesh;
		newSMR.sharedMaterials = sourceSMR.sharedMaterials;
		newSMR.quality = sourceSMR.quality;
		
		// Bones are matched by name with a linear search of the skeleton, the first same-named
		// bone winning. The array keeps the source order so the mesh's bone weights still index
		// the right bones. An unmatched bone falls back to the prefab's own transform, with
		// warnings.
		Transform[] newBones = new Transform[ sourceSMR.bones.Length ];
		for(int i = 0; i < sourceSMR.bones.Length; ++i)
		{
			Transform oldBone = null;
			foreach(Transform t in skeletonSMR.bones)
			{
				if(t.name == sourceSMR.bones[i].name)
				{
					oldBone = t;
					break;
				}
			}
			
			if(oldBone == null)
			{
				oldBone = sourceSMR.bones[i];
				Debug.LogWarning("Bone not found in target SMR: " + oldBone.name);
				Debug.LogWarning("Forced new bone on target SMR: " + oldBone.name);
			}
			newBones[i] = oldBone;
		}
		newSMR.bones = newBones;
		
		return obj;
	}
}
