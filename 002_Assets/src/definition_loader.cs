/*
 * Loads the game's data definitions from CSV text and keeps them in lookup tables that other code
 * reads through this singleton. A JSON manifest fetched through WebRequestManager lists the
 * definition files. Each file is read from persistent storage, downloaded again when it is missing
 * or its MD5 differs, and stored under a short key by AddDefinition. Parsing runs in two coroutine
 * phases: LoadEarlyDefinitions handles data that doesn't depend on a player session (items,
 * combat, rewards, fae powers), and LoadCharacterDependentDefinitions handles locations, rooms,
 * characters, conversations and quests, which also read player state. Each parser is called by
 * name through SendMessage and reads tables filled by earlier parsers, so the call order in both
 * phases matters.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using Prime31;

/// <summary>
/// A MonoBehaviour so it can run coroutines, invoke its own parsers by name with SendMessage, and
/// announce each finished phase with BroadcastMessage to its GameObject and that object's children.
/// </summary>
public class DefinitionLoader : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Awake, so it is null until this component has woken. If a second loader wakes
    /// later, it replaces the first.
    /// </summary>
    private static DefinitionLoader instance;

    //Character related definition dictionaries
    private Dictionary<String, Character> characters = new Dictionary<String, Character>();
    /// <summary>
    /// Keyed by GetBaseName() rather than the full name. When several characters share a base name,
    /// only the first one loaded is kept. Quests and conversations resolve their characters through
    /// this table.
    /// </summary>
    private Dictionary<String, Character> baseCharacters = new Dictionary<string, Character>(); //for looking up character sprites

    //Area related definition dictionaries
    private Dictionary<String, Location> locations = new Dictionary<String, Location>();
    /// <summary>
    /// Keyed by each room's full name, plus one extra entry keyed "The City" that LoadRooms adds
    /// after the CSV rows.
    /// </summary>
    private Dictionary<String, Room> rooms = new Dictionary<String, Room>();

    //Item and treasure definitions
    private Dictionary<String, Item> items = new Dictionary<String, Item>();
    /// <summary>
    /// Treasure entries hold references to Item objects from the items table, so items must be
    /// loaded before treasure.
    /// </summary>
    private Dictionary<String, Treasure> treasure = new Dictionary<String, Treasure>();


    //Quest definition dictionaries
    private Dictionary<int, Mystery> mysteries = new Dictionary<int, Mystery>();
    /// <summary>
    /// Story cases. loadAssignments looks up each assignment's parent case only in this table.
    /// </summary>
    private Dictionary<int, Case> cases = new Dictionary<int, Case>();
    /// <summary>
    /// Filled from its own definition file by the same DoLoadCases parser that fills cases.
    /// </summary>
    private Dictionary<int, Case> grindCases = new Dictionary<int, Case>();
    /// <summary>
    /// Keyed by assignment id. Also consulted by CheatManager-driven starts after loading.
    /// </summary>
    private Dictionary<int, Assignment> assignments = new Dictionary<int, Assignment>();

    //converstion definition dictionaries
    private Dictionary<String, Questioning> conversations = new Dictionary<string, Questioning>();

    //Achievement definition dictionaries
    private Dictionary<int, Achievement> achievements = new Dictionary<int, Achievement>();

    //reward definition dictionaries
    private Dictionary<int, DailyReward> rewards = new Dictionary<int, DailyReward>();

    //Combat definition dictionaries
    private Dictionary<string, Move> moves = new Dictionary<string, Move>();
    /// <summary>
    /// The combat tables build on one another: attacks reference moves, sequences reference
    /// attacks, and combat info references sequences and Power items. Each phase therefore loads
    /// them in that order.
    /// </summary>
    private Dictionary<string, Attack> attacks = new Dictionary<string, Attack>();
    private Dictionary<string, AttackSequence> attackSequences = new Dictionary<string, AttackSequence>();
    /// <summary>
    /// GetCombatInfo never returns these stored objects directly; it builds a new CombatInfo from
    /// the stored one for each caller.
    /// </summary>
    private Dictionary<string, CombatInfo> combatInfoList = new Dictionary<string, CombatInfo>();

    //cutscene definition dictionaries
    private Dictionary<String, CutSceneInfo> cutScenes = new Dictionary<string, CutSceneInfo>();

    //Achievement Groups
    private Dictionary<int, AchievementGroup> achievementGroups = new Dictionary<int, AchievementGroup>();

    //Breach definition dictionaries
    private Dictionary<string, Breach> breaches = new Dictionary<string, Breach>();

    //Server controlled Definitions
    private Dictionary<string, DefinitionInfo[]> definitionManifest = new Dictionary<string, DefinitionInfo[]>();
    /// <summary>
    /// Raw CSV text for each kind of definition, keyed by the short names AddDefinition assigns.
    /// Both phases index into it, and the second phase clears it when it finishes to free the text.
    /// </summary>
    private Dictionary<string, string> definitions = new Dictionary<string, string>();

    //Leveling Info List
    private List<LevelingInfo> levelingInfoList = new List<LevelingInfo>();

    // Fae Powers
    private FaePowerSpecs faePowerSpecs = new FaePowerSpecs();
    /// <summary>
    /// One availability row per fae type. The getters below index this directly, so asking for a
    /// type with no row throws KeyNotFoundException.
    /// </summary>
    private Dictionary<FaeType, FaePowerAvailability> faePowerAvailabilities = new Dictionary<FaeType, FaePowerAvailability>();
    private AllyFaePowers allyFaePowers = new AllyFaePowers();

    // Decides whether we load the test definitions
    public bool useTestDefinitions = false;
    /// <summary>
    /// When false, LoadConversations still rejects bad rows but doesn't log why. The flag also
    /// suppresses GetCharacter's error log for a conversation's main character.
    /// </summary>
    public bool printErrorsForConversation = true;
    /// <summary>
    /// When false, no file is downloaded: files already on disk are used even if their MD5 is
    /// stale, and missing files are stored as empty text.
    /// </summary>
    public bool downloadDefinitions = true;

    /// <summary>
    /// Set by LoadDailyNews. Stays null until a daily news file with at least one row has been
    /// parsed.
    /// </summary>
    private string dailyNews;
    /// <summary>
    /// Only set when the daily news file has a second row; otherwise it keeps its earlier value.
    /// </summary>
    private string dailyNewsTitle;
    
    /// <summary>
    /// Read-only access to the single loader assigned in Awake.
    /// </summary>
    public static DefinitionLoader Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Registers this component as the shared instance before any Start or coroutine runs.
    /// </summary>
    void Awake()
    {
        instance = this;
    }


    void Start()
    {
        
    }
    

    /// <summary>
    /// Public entry point for the first phase. The actual work runs as a coroutine spread over many
    /// frames.
    /// </summary>
    public void EarlyLoad()
    {
        StartCoroutine(LoadEarlyDefinitions());
    }


    /// <summary>
    /// Starts the session-dependent phase. It relies on LoadEarlyDefinitions having already filled
    /// definitionManifest, because the reload branch reads files listed there.
    /// </summary>
    void OnStateLoaded()
    {
        StartCoroutine(LoadCharacterDependentDefinitions());
    }

    /// <summary>
    /// First phase: fetches the manifest, makes sure every listed file is present locally and
    /// current, stores each file's text by kind, then parses the session-independent definitions in
    /// order. It finishes by waiting for the bootloader's OBB flag and broadcasting
    /// OnEarlyDefinitionsLoaded.
    /// </summary>
    IEnumerator LoadEarlyDefinitions()
    {
        // Yielding on the nested coroutine suspends this one until the manifest request finishes.
        // If the callback never runs, definitionManifest keeps its previous value, which is
        // initially empty, and no files are processed.
        yield return StartCoroutine(WebRequestManager.Instance.GetDefinitionManifest((response) =>
        {
            // LitJson maps the response onto a dictionary of DefinitionInfo arrays by matching the
            // JSON keys md5, url and file_name to the field names. The outer dictionary keys are
            // never read; only the arrays are walked.
            definitionManifest = JsonMapper.ToObject<Dictionary<string, DefinitionInfo[]>>((string)response); }));
        
        yield return null;


        // Every file in every manifest group goes through the same check: does it exist, does its
        // MD5 match, and is downloading allowed.
        foreach(DefinitionInfo[] infoArray in definitionManifest.Values)
        {
            foreach (DefinitionInfo info in infoArray)
            {
                // Download and load the definitions
                string pathToFile = Application.persistentDataPath + "/";

                // Becomes true only when no local copy exists. A stale copy is detected separately
                // by comparing MD5 values.
                bool downloadFromServer = false;
                string localMD5 = string.Empty;
                string localDefinition = string.Empty;

                string fileName = info.file_name;
                pathToFile += fileName;

                // The file name comes from the server manifest, so the combined path is resolved
                // and must stay strictly inside the persistent data folder. Names that escape the
                // folder, such as ones using "..", are logged and skipped without being read or
                // written.
                if (!IsPathInFolder(Application.persistentDataPath + "/", pathToFile))
                {
                    Debug.LogError("Definition file name outside of data folder: " + fileName);
                    continue;
                }

                // The hash is taken over the text as read, so a local file matches only when its
                // MD5 equals the manifest's md5 string exactly.
                if (System.IO.File.Exists(pathToFile))
                {
                    localDefinition = System.IO.File.ReadAllText(pathToFile);
                    localMD5 = SecureUDIDInterface.GetMD5Hash(localDefinition);
                }
                else
                {
                    downloadFromServer = true;
                }

                if (downloadDefinitions)
                {
                    // A file is downloaded when it is missing or its hash differs. When
                    // downloading is disabled, the local text is used whatever its hash.
                    if (downloadFromServer || (localMD5 != info.md5))
                    {
                        Debug.Log("Downloading " + info.url);
                        // pathToFile and fileName are declared inside the loop body, so the
                        // callback writes to this iteration's path. The file is saved to disk and
                        // stored in definitions only once the download delivers text.
                        yield return StartCoroutine(WebRequestManager.Instance.GetDefinition(info.url,
                                                                                              (definition) =>
                                                                                              {
                                                                                                  System.IO.File.WriteAllText(pathToFile, definition);
                                                                                                  AddDefinition(fileName, definition);
                                                                                              }));
                        // Skips the local-text store below, because the download callback has
                        // already stored the fresh text. If the download never calls back, this
                        // kind gets no entry from this file.
                        continue;
                    }
                }

                // Uses the file read from disk. When the file was missing and downloads are off,
                // the stored text is empty.
                AddDefinition(fileName, localDefinition);
            }
        }
        
        // Each parse below is wrapped in garbage collections and yields, so the parsing work is
        // spread across frames with collections in between.
        System.GC.Collect();
        yield return null;
        System.GC.Collect();
        yield return null;

        // Every definitions[...] lookup in this sequence needs its key to have been stored by
        // AddDefinition. A manifest that lacks a kind makes the Dictionary indexer throw
        // KeyNotFoundException and stops the coroutine.
        LoadDefinition("loadConfigSettings", definitions["config"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Items load before treasure, clothing, achievements, combat and rewards, because all of
        // those look up entries in the items table.
        LoadDefinition("loadItems", definitions["item"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("loadTreasure", definitions["treasure"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Clothing rows go into the same items table as ordinary items, so a clothing name that
        // repeats an item name is logged and dropped.
        LoadDefinition("loadClothingItems", definitions["clothing"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadLevelingInfo", definitions["leveling"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Achievements index items directly for their reward column, so an unknown reward name
        // throws here instead of being logged.
        LoadDefinition("LoadAchievements", definitions["achievement"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Moves, then attacks, then attack sequences, then combat info: each step looks up entries
        // created by the step before it.
        LoadDefinition("LoadMoves", definitions["moves"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadAttacks", definitions["attacks"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadAttackSequences", definitions["attackSequences"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadCombatInfo", definitions["combat"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadCutSceneInfo", definitions["cutscene"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Rewards resolve item and artifact names against the items table loaded above.
        LoadDefinition("LoadDailyRewards", definitions["reward"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // The three fae power tables only fill their own structures and don't depend on each
        // other.
        LoadDefinition("LoadFaePowerAvailabilities", definitions["faePowerGrowth"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadFaePowerSpecs", definitions["faePowerLevels"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        LoadDefinition("LoadAllyFaePowerSpecs", definitions["faeRecruitLevels"]);
        yield return null;

        // Waits, one frame at a time, until Bootloader reports GotObb, then waits another tenth of
        // a second before announcing that the early definitions are ready.
        while (!Bootloader.Instance.GotObb)
        {
            yield return null;
        }
        yield return new WaitForSeconds(.1f);

        // Sends OnEarlyDefinitionsLoaded to every component on this GameObject and its children.
        BroadcastMessage("OnEarlyDefinitionsLoaded");
    }

    /// <summary>
    /// Second phase: rebuilds every table that depends on player state, with saving disabled while
    /// the parsers read saved entries and notify QuestManager. It then frees the raw text,
    /// broadcasts OnDefinitionsLoaded and saves once.
    /// </summary>
    IEnumerator LoadCharacterDependentDefinitions()
    {
        // The raw text is cleared at the end of every run of this phase, so only the first run
        // after LoadEarlyDefinitions skips this branch. Every later run re-reads the files and
        // rebuilds the early tables before the session tables.
        if (definitions.Count == 0)
        {
            foreach (DefinitionInfo[] infoArray in definitionManifest.Values)
            {
                foreach (DefinitionInfo info in infoArray)
                {
                    string pathToFile = Application.persistentDataPath + "/";
                    string localDefinition = string.Empty;

                    string fileName = info.file_name;
                    pathToFile += fileName;

                    // Uses the same folder check as the first phase, so a manifest name that
                    // resolves outside the data folder is skipped here too.
                    if (!IsPathInFolder(Application.persistentDataPath + "/", pathToFile))
                    {
                        Debug.LogError("Definition file name outside of data folder: " + fileName);
                        continue;
                    }

                    // Only local copies are read in this branch; nothing is downloaded. A missing
                    // file is stored as empty text for its kind.
                    if (System.IO.File.Exists(pathToFile))
                    {
                        Debug.Log("Loading a definition file: " + fileName);
                        yield return null;
                        localDefinition = System.IO.File.ReadAllText(pathToFile);
                    }

                    AddDefinition(fileName, localDefinition);
                }
            }

            // Fresh tables replace the early ones so the reload below doesn't hit duplicate-key
            // errors. The achievement tables are neither replaced nor reloaded, so the entries
            // from the first phase remain.
            items = new Dictionary<String, Item>();
            treasure = new Dictionary<String, Treasure>();
            rewards = new Dictionary<int, DailyReward>();
            moves = new Dictionary<string, Move>();
            attacks = new Dictionary<string, Attack>();
            attackSequences = new Dictionary<string, AttackSequence>();
            combatInfoList = new Dictionary<string, CombatInfo>();
            cutScenes = new Dictionary<string, CutSceneInfo>();
            levelingInfoList = new List<LevelingInfo>();
            faePowerSpecs = new FaePowerSpecs();
            faePowerAvailabilities = new Dictionary<FaeType, FaePowerAvailability>();
            allyFaePowers = new AllyFaePowers();
            // Clear out old quest structures before refilling them
            QuestManager.Instance.InitializeStructures();
            
            // QuestManager's structures were reset just before this, and only then are quests
            // reloaded further down.
            yield return null;
            System.GC.Collect();
            yield return null;

            // Same order as the first phase, for the same lookup dependencies, without the
            // achievements step.
            LoadDefinition("loadConfigSettings", definitions["config"]);
            yield return null;
            
            System.GC.Collect();
            yield return null;
            LoadDefinition("loadItems", definitions["item"]);
            yield return null;
            
            System.GC.Collect();
            yield return null;
            LoadDefinition("loadTreasure", definitions["treasure"]);
            yield return null;
            
            System.GC.Collect();
            yield return null;
            LoadDefinition("loadClothingItems", definitions["clothing"]);
            yield return null;
            
            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadLevelingInfo", definitions["leveling"]);
            yield return null;
            
            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadMoves", definitions["moves"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadAttacks", definitions["attacks"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadAttackSequences", definitions["attackSequences"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadCombatInfo", definitions["combat"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadCutSceneInfo", definitions["cutscene"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadDailyRewards", definitions["reward"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadFaePowerAvailabilities", definitions["faePowerGrowth"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadFaePowerSpecs", definitions["faePowerLevels"]);
            yield return null;

            System.GC.Collect();
            yield return null;
            LoadDefinition("LoadAllyFaePowerSpecs", definitions["faeRecruitLevels"]);
        }
        // Clear things that changed between user sessions
        locations = new Dictionary<String, Location>();
        // Locations, breaches, rooms, characters, conversations and quests are always rebuilt,
        // whichever branch ran above, because their parsers fold in the current player's saved
        // state.
        breaches = new Dictionary<string, Breach>();
        rooms = new Dictionary<String, Room>();
        characters = new Dictionary<String, Character>();
        baseCharacters = new Dictionary<string, Character>();
        conversations = new Dictionary<string, Questioning>();
        mysteries = new Dictionary<int, Mystery>();
        cases = new Dictionary<int, Case>();
        grindCases = new Dictionary<int, Case>();
        assignments = new Dictionary<int, Assignment>();
        
        // Stays true while the parsers below read saved entries and call QuestManager, and is set
        // back to false just before the explicit Save at the end.
        PlayerStateManager.Instance.disableSaving = true;
        
        yield return null;
        System.GC.Collect();
        yield return null;
        // Locations load first because conversations and quest data look up locations by full
        // name.
        LoadDefinition("loadLocations", definitions["location"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Breaches register internal items named after their ids in the items table.
        LoadDefinition("loadBreaches", definitions["breach"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Rooms load before characters because each character row names its room.
        LoadDefinition("LoadRooms", definitions["room"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Characters load before conversations and quests, which resolve names through
        // baseCharacters and characters.
        LoadDefinition("loadCharacters", definitions["character"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Conversations need the locations table, and resolve their characters with GetCharacter
        // against baseCharacters.
        LoadDefinition("LoadConversations", definitions["conversation"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Mysteries load before cases because each non-grind case row names its parent mystery.
        LoadDefinition("loadMysteries", definitions["mystery"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Grind cases load before story cases; both use DoLoadCases but fill different tables.
        LoadDefinition("loadGrindCases", definitions["grindCase"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        // Story cases load before assignments, which look up their parent case in this table.
        LoadDefinition("loadCases", definitions["case"]);
        yield return null;
        
        System.GC.Collect();
        yield return null;
        LoadDefinition("loadAssignments", definitions["assignment"]);
        yield return null;

        System.GC.Collect();
        yield return null;
        // Daily news is the last definition read; right after it the raw text table is emptied,
        // which is what makes the next run of this phase take the reload branch.
        LoadDailyNews(definitions["dailyNews"]);

        // Free up memory
        definitions.Clear();

        // Broadcast before saving is switched back on, so receivers of OnDefinitionsLoaded still
        // run with saving disabled.
        BroadcastMessage("OnDefinitionsLoaded");

        PlayerStateManager.Instance.disableSaving = false;
        yield return null;
        // A single save after loading, one frame after saving is re-enabled.
        PlayerStateManager.Instance.Save();
        yield return null;
    }

    /// <summary>
    /// Reads the daily news file, which has no header row. With one row, that row is the news text.
    /// With two rows, the first becomes the title and the second the text; for example rows
    /// "Weekend Event" and "Double coins" give title "Weekend Event" and news "Double coins".
    /// </summary>
    private void LoadDailyNews(string rawNews)
    {
        // hasHeaders is false here, unlike every other parser, so the first row is data. Lines
        // starting with '#' are comments and values are trimmed.
        CsvReader csv = new CsvReader(new System.IO.StringReader(rawNews), false, ',', '"', '"', '#', ValueTrimmingOptions.All);

        //first row is the news text
        if (csv.ReadNextRecord())
        {
            dailyNews = csv[0];
        }

        // second row (if it exists) is the title
        if (csv.ReadNextRecord())
        {
            // Runs only when a second row exists. It moves the first row's text into the title
            // before replacing the news text.
            dailyNewsTitle = dailyNews;
            dailyNews = csv[0];
        }
    }

    /// <summary>
    /// Calls the parser whose method name matches functionName exactly (case-sensitive, e.g.
    /// "loadItems" but "LoadMoves") on components of this GameObject, passing the CSV text as its
    /// single argument.
    /// </summary>
    public void LoadDefinition(string functionName, string definition)
    {
        SendMessage(functionName, definition);
    }

    /// <summary>
    /// Returns true only when path resolves to a location strictly inside baseFolder. Any exception
    /// raised while resolving the paths gives false.
    /// </summary>
    private static bool IsPathInFolder(string baseFolder, string path)
    {
        try
        {
            // Normalises the base to exactly one trailing separator, so a base given with or
            // without a trailing slash produces the same prefix and a sibling folder sharing its
            // name prefix cannot match.
            string fullBase = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            // The length check rejects the folder itself, for example an empty file name that
            // resolves to the base folder. Ordinal comparison makes the match exact and
            // case-sensitive.
            return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            // Resolution failures, such as invalid characters in the name, count as outside the
            // folder.
            return false;
        }
    }

    /// <summary>
    /// Picks the storage key by searching the file name for fixed substrings and taking the first
    /// test that matches. The order of the tests therefore decides the kind of names that contain
    /// several keywords. A later file of the same kind overwrites an earlier one.
    /// </summary>
    private void AddDefinition(string url, string definition)
    {
        // Tested first, so any file name containing "Character" is stored as character text even
        // if it also contains a later keyword.
        if (url.Contains("Character"))
        {
            definitions["character"] = definition;
        }
        else if (url.Contains("Clothing"))
        {
            // Tested before "Item", so a name containing both words is stored as clothing.
            definitions["clothing"] = definition;
        }
        else if (url.Contains("Combat"))
        {
            definitions["combat"] = definition;
        }
        else if (url.Contains("Moves"))
        {
            definitions["moves"] = definition;
        }
        else if (url.Contains("Attacks"))
        {
            definitions["attacks"] = definition;
        }
        else if (url.Contains("Attack Sequences"))
        {
            definitions["attackSequences"] = definition;
        }
        else if (url.Contains("Location"))
        {
            definitions["location"] = definition;
        }
        else if (url.Contains("Assignment"))
        {
            definitions["assignment"] = definition;
        }
        else if (url.Contains("Conversation"))
        {
            definitions["conversation"] = definition;
        }
        else if (url.Contains("Item"))
        {
            definitions["item"] = definition;
        }
        else if (url.Contains("Treasure"))
        {
            definitions["treasure"] = definition;
        }
        else if (url.Contains("Room"))
        {
            definitions["room"] = definition;
        }
        else if (url.Contains("Grind Case"))
        {
          // "Grind Case" is tested before "Case" because every grind case file name also contains
          // "Case".
          definitions["grindCase"] = definition;
        }
        else if (url.Contains("Case"))
        {
          definitions["case"] = definition;
        }
        else if (url.Contains("Mystery"))
        {
            definitions["mystery"] = definition;
        }
        else if (url.Contains("Achievement"))
        {
            definitions["achievement"] = definition;
        }
        else if (url.Contains("Leveling"))
        {
            definitions["leveling"] = definition;
        }
        else if (url.Contains("Cutscene"))
        {
            definitions["cutscene"] = definition;
        }
        else if (url.Contains("Reward"))
        {
            definitions["reward"] = definition;
        }
        else if (url.Contains("Breach"))
        {
            definitions["breach"] = definition;
        }
        else if (url.Contains("Fae Power Growth"))
        {
            definitions["faePowerGrowth"] = definition;
        }
        else if (url.Contains("Fae Power Levels"))
        {
            definitions["faePowerLevels"] = definition;
        }
        else if (url.Contains("Fae Recruit"))
        {
            definitions["faeRecruitLevels"] = definition;
        }
        else if (url.Contains("Daily News"))
        {
            definitions["dailyNews"] = definition;
        }
        else if (url.Contains("Config Definitions"))
        {
            definitions["config"] = definition;
        }
        else
        {
            // A name that matches no keyword is logged and its text is discarded.
            Debug.Log("Unexpected definition in manifest: " + url);
        }
    }

	/// <summary>
	/// Fills the fourteen columns shared by item and clothing rows (0 to 13). Blank optional
	/// columns leave the object's default values in place. Enum columns must hold exact enum member
	/// names, because Enum.Parse is case-sensitive by default and throws on unknown names.
	/// </summary>
	void parseItem(CsvReader csv, Item newItem)
	{
		newItem.name = csv[0];
        //if we don't read in any type, just let the default type fall through
        if (csv[1] != string.Empty)
        {
			// A non-blank type that isn't an ItemType name throws and ends the whole parse.
			newItem.type = (ItemType) System.Enum.Parse(typeof(ItemType),csv[1]);
        }
        else
        {
            // Logged as a warning only; the item keeps whatever type Item sets by default.
            Debug.LogWarning("No item type provided for " + newItem.name + ", deafulting to " + newItem.type.ToString());
        }
        newItem.description = csv[2];
        
        //same as above, just use the default if we don't have overrides
        if(csv[3] != string.Empty)
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
            newItem.giftable = bool.Parse(csv[3]);
        }
        
        newItem.longDescription = csv[4];
        if(csv[5] != string.Empty)
        {
            newItem.appearsAtDifficulty = int.Parse(csv[5]);
        }
        if(csv[6] != string.Empty)
        {
            newItem.chanceToFind = float.Parse(csv[6]);
        }
        if(csv[7] != string.Empty)
        {
            // This column is itself a comma-separated list, so in the CSV it must be quoted, since
            // the field delimiter is also a comma.
            string[] subStrings = csv[7].Split(',');
            foreach(string subString in subStrings)
            {
                newItem.findRestrictions.Add((LocationActivity)System.Enum.Parse(typeof(LocationActivity), subString));
            }
        }

        newItem.powerString = csv[8];

        // Set the quantity pack info
        if(csv[9] != string.Empty)
        { 
            // Costs, stock quantity and level restriction are only assigned when present, so a
            // blank column leaves the item's default value.
            newItem.gemCost = int.Parse(csv[9]);
        }
        if(csv[10] != string.Empty)
        {
            newItem.coinCost = int.Parse(csv[10]);
        }
        if(csv[11] != string.Empty)
        {
            newItem.storeQuantity = int.Parse(csv[11]);
        }
        if(csv[12] != string.Empty)
        {
            // A blank store status leaves the default. GetItemsOnSpecial later treats any value
            // other than StoreStatus.None as a special.
            newItem.storeStatus = (StoreStatus) System.Enum.Parse(typeof(StoreStatus), csv[12]);
        }
        if(csv[13] != string.Empty)
        {
            newItem.levelRestriction = int.Parse(csv[13]);
        }
	}
#region Definition Loading Functionality
    /// <summary>
    /// Reads key/value rows: column 0 names a setting and column 1 holds its value, which is pushed
    /// straight into other managers. Unknown keys are ignored.
    /// </summary>
    void loadConfigSettings(string definition)
    {
        // hasHeaders is true, so the first row is a header and is skipped. Rows starting with '#'
        // are comments and all values are trimmed. The other CSV parsers use the same reader
        // settings.
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            if (csv[0] == "SlotPrice")
            {
                AccountStateManager.Instance.charSlotPrice = int.Parse(csv[1]);
            }
            else if (csv[0] == "w3i")
            {
                // Only the value 1 enables the flag; 0 or any other integer disables it. A
                // non-integer throws.
                LGW3IManager.Instance.shouldShowW3IStuff = (int.Parse(csv[1]) == 1) ? true : false;
            }
            else if (csv[0] == "iOSInterstitials")
            {
                LGW3IManager.Instance.shouldShowInterstitialPopupsOnIOS = (int.Parse(csv[1]) == 1) ? true : false;
            }
            else if (csv[0] == "InterstitialFrequency")
            {
                LGW3IManager.Instance.interstitialFrequency = int.Parse(csv[1]);
            }
            else if (csv[0] == "BonusFindCost")
            {
                // TryParse writes 0 into the target field when the value doesn't parse, so a bad
                // entry resets the explore cost to 0 rather than leaving it unchanged.
                int.TryParse(csv[1], out SearchManager.Instance.exploreCost);
            }
            else if (csv[0] == "BonusFindReward")
            {
                int.TryParse(csv[1], out SearchManager.Instance.exploreReward);
            }
        }
    }

    /// <summary>
    /// Builds ordinary items from the shared columns plus display order (column 14) and store
    /// visibility (column 15). The first row with a given name wins; later rows with the same name
    /// are logged and dropped.
    /// </summary>
    void loadItems(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Item newItem = new Item();
            parseItem(csv, newItem);
            
            if (csv[14] != string.Empty)
            {
                newItem.displayOrder = int.Parse(csv[14]);
            }
            else
            {
                // A blank order becomes int.MaxValue, the largest possible value, which places the
                // item after every item with an explicit order in an ascending sort.
                newItem.displayOrder = int.MaxValue;
            }

            if(csv[15] != string.Empty)
            {
                newItem.inStore = bool.Parse(csv[15]);
            }
            // A Clothing-typed row in this file is still added as a plain Item; the warning is the
            // only check.
            if (newItem.type == ItemType.Clothing)
            {
                Debug.LogWarning("Clothing item found in wrong definitions file. Should be in Clothing Definitions");
            }
            if (items.ContainsKey(csv[0]))
            {
                Debug.LogError("Trying to add item: " + csv[0] + " but it's already added");
            }
            else
            {
                items.Add(csv[0], newItem);

                // Internal items named "X:Use" get an icon check against the resource
                // "Items/Misc/X", and only when item X was already defined in an earlier row.
                if (newItem.type == ItemType.Internal && newItem.name.EndsWith(":Use"))
                {
                    //Some times we get special "X:Use" items.  These should look like the "X" item, when used in the UI.
                    string baseXItemName = newItem.name;
                    baseXItemName = baseXItemName.Replace(":Use", string.Empty);

                    if(items.ContainsKey(baseXItemName))
                    {
                        Texture2D iconTest = Resources.Load("Items/Misc/" + baseXItemName) as Texture2D;

                        if (iconTest == null)
                        {
                            Debug.LogError("Icon was not found for item: " + baseXItemName + " of type: Misc");
                        }
                    }
                }
                else
                {
                    if (newItem.GetIcon() == null)
                    {
                    }
                }
            }
        }
    }
		
	/// <summary>
	/// Builds treasure bundles: column 0 is the name, column 1 the TreasureType, column 2 the
	/// number of items, and column 3 a colon-separated list of item names.
	/// </summary>
	void loadTreasure(string definition)
	{
		CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

		while (csv.ReadNextRecord())
		{
			Treasure newTreasure = new Treasure();
			newTreasure.treasureType = (TreasureType) System.Enum.Parse(typeof(TreasureType), csv[1]);
			newTreasure.numberOfItems = int.Parse(csv[2]);
			newTreasure.name = csv[0];
            // The local array named items hides the field, which is why the lookups below use
            // this.items. Because the separator is ':', the list needs no quoting in the CSV.
            string[] items = csv[3].Split(':');
            for (int i = 0; i < items.Length; i++)
            {
                // Names not found in the items table are skipped without any log, so a treasure
                // can end up holding fewer items than listed.
                if (this.items.ContainsKey(items[i]))
                {
                    newTreasure.containedItems.Add(this.items[items[i]]);
                }
            }

			if (treasure.ContainsKey(csv[0]))
			{
				Debug.LogError("Trying to add treasure: " + csv[0] + " but it's already added");
			}
			else
			{
				treasure.Add(csv[0], newTreasure);
			}
		}
	}

    /// <summary>
    /// Clothing rows reuse parseItem for columns 0 to 13, then add clothing type, body restriction
    /// and asset names (14 to 19), override and suffix pairs (20 and 21), display order (22) and
    /// store visibility (23).
    /// </summary>
    void loadClothingItems(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while(csv.ReadNextRecord())
        {
			ClothingItem newItem = new ClothingItem();
            parseItem(csv,newItem);

            // Clothing type and body type are required: blank or unknown names make Enum.Parse
            // throw.
            newItem.clothingType = (ClothingType) System.Enum.Parse(typeof(ClothingType), csv[14]);
            newItem.bodyRestriction = (BodyType)System.Enum.Parse(typeof(BodyType), csv[15]);
            newItem.assetName = csv[16];
            newItem.armName = csv[17];
            newItem.legName = csv[18];
            newItem.footName = csv[19];

            // Colon-separated pairs of ClothingType name and value. For example "A:x:B:y" sets
            // clothingOverride[A]="x" and clothingOverride[B]="y". A trailing type with no value
            // is ignored, and a repeated type keeps its last value.
            if(csv[20] != string.Empty)
            {
                bool isType = true;
                string nextType = string.Empty;
                foreach(string colonSeparated in csv[20].Split(':'))
                {
                    if(isType)
                    {
                        nextType = colonSeparated;
                        isType = false;
                    }
                    else
                    {
                        ClothingType type = (ClothingType) System.Enum.Parse(typeof(ClothingType), nextType);
                        newItem.clothingOverride[type] = colonSeparated;
                        isType = true;
                    }
                }
            }

            // Same alternating type:value format as the override column, filling clothingSuffix
            // instead.
            if(csv[21] != string.Empty)
            {
                bool isType = true;
                string nextType = string.Empty;
                foreach(string colonSeparated in csv[21].Split(':'))
                {
                    if(isType)
                    {
                        nextType = colonSeparated;
                        isType = false;
                    }
                    else
                    {
                        ClothingType type = (ClothingType)System.Enum.Parse(typeof(ClothingType), nextType);
                        newItem.clothingSuffix[type] = colonSeparated;
                        isType = true;
                    }
                }
            }

            if (csv[22] != string.Empty)
            {
                newItem.displayOrder = int.Parse(csv[22]);
            }
            else
            {
                newItem.displayOrder = int.MaxValue;
            }

            if (csv[23] != string.Empty)
            {
                newItem.inStore = bool.Parse(csv[23]);
            }

            // Clothing shares the items table with ordinary items, so a clothing name already used
            // by an item is logged and the clothing row is dropped.
            if (items.ContainsKey(csv[0]))
            {
                Debug.LogError("Trying to add item: " + csv[0] + " but it's already added");
            }
            else
            {
                items.Add(csv[0], newItem);
            }
        }
    }

    /// <summary>
    /// Builds characters from columns for name, display name, room, mode, fae type, stats, costs,
    /// power, several text lines, and enemy or mission-giver extras. Each character also reads its
    /// locked state from player state, and those unlocked are reported to QuestManager. Rooms,
    /// combat info and items must already be loaded.
    /// </summary>
    void loadCharacters(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Character newCharacter = new Character();
            newCharacter.name = csv[0];
            newCharacter.displayName = csv[1];
            // An unknown room name is logged and the character keeps no room, but the row is still
            // processed.
            if(!rooms.ContainsKey(csv[2]))
            {
                Debug.LogError("Invalid Room name: " + csv[2] + " for character: " + csv[0]);
            }
            else
            {
                newCharacter.room = rooms[csv[2]];
            }
            
            // Mode and fae type are required: blank or unknown enum names throw.
            newCharacter.mode = (CharacterMode)System.Enum.Parse(typeof(CharacterMode), csv[3]);
            newCharacter.type = (FaeType) System.Enum.Parse(typeof(FaeType), csv[4]);
            if(csv[5] != string.Empty)
            {
                newCharacter.level = int.Parse(csv[5]);
            }
            if(csv[6] != string.Empty)
            {
                newCharacter.reputation = int.Parse(csv[6]);
            }
            if(csv[7] != string.Empty)
            {
                newCharacter.coinCost = int.Parse(csv[7]);
            }
            if(csv[8] != string.Empty)
            {
                newCharacter.gemCost = int.Parse(csv[8]);
            }
            //format for power is either 'instantFind' or the power to be found 'Viewfinder'
            if (csv[9] != string.Empty)
            {
                // Format is "Name:Amount". If Name is an item, it becomes the character's power;
                // otherwise Name must be a BonusType name. Amount is always read after the colon,
                // so a value without a colon throws IndexOutOfRangeException.
                string[] split = csv[9].Split(':');
                newCharacter.power = Instance.GetItem(split[0], false);
                if (newCharacter.power == null)
                {
                    // Reached only when no item is called split[0]. A name that is neither an item
                    // nor a BonusType throws here.
                    newCharacter.bonus = (BonusType)System.Enum.Parse(typeof(BonusType), split[0]);
                }
                
                newCharacter.bonusAmount = int.Parse(split[1]);
            }
            else if(newCharacter.type == FaeType.Lycan)
            {
                //legacy code to inject Wolf Sense into tutorial Lycans
                newCharacter.power = Instance.GetItem("Wolf Sense", true);
                // For example, a level 3 Lycan with reputation 2 and no power column receives
                // "Wolf Sense" with a bonus amount of 5.
                newCharacter.bonusAmount = newCharacter.level + newCharacter.reputation;
            }
            newCharacter.hireText = csv[10];
            newCharacter.whileHiredText = csv[11];
            newCharacter.idleText = csv[12];
            // Combat info and combat reward are read only for Enemy characters, and only when
            // their columns aren't blank. The combat info is a fresh copy built by GetCombatInfo.
            if (newCharacter.mode == CharacterMode.Enemy && csv[13] != string.Empty)
            {
                newCharacter.myCombatInfo = GetCombatInfo(csv[13], true);
            }
            if(newCharacter.mode == CharacterMode.Enemy && csv[14] != string.Empty)
            {
                newCharacter.combatReward = GetItem(csv[14],true);
            }

            // Only mission givers read column 15; other characters keep their default text.
            if (newCharacter.mode == CharacterMode.MissionGiver)
            {
                newCharacter.defaultText = csv[15];
            }

            //store if the character has been locked or not
            newCharacter.IsLocked = bool.Parse(PlayerStateManager.Instance.GetEntry(newCharacter.name, true.ToString()));

            // The saved entry defaults to "True", so every character starts locked until player
            // state records otherwise. Unlocked characters are reported to QuestManager before the
            // duplicate-name check below.
            if (!newCharacter.IsLocked)
            {
                //Unlock the character
                QuestManager.Instance.OnUnlockCharacter(newCharacter);
            }

            // Duplicate names are logged and the later row is dropped from every table below.
            if (characters.ContainsKey(csv[0]))
            {
                Debug.LogError("Trying to add character: " + csv[0] + " but they are already added");
            }
            else
            {
                characters.Add(csv[0], newCharacter);
                // The first character loaded for each base name becomes the one used for that base
                // name everywhere.
                if(!baseCharacters.ContainsKey(newCharacter.GetBaseName()))
                {
                    baseCharacters.Add(newCharacter.GetBaseName(), newCharacter);
                }
                // Registers a placeholder Internal item named after the character, unless an item
                // with that name already exists.
                if (!items.ContainsKey(csv[0]))
                {
                    Item newItem = new Item();
                    newItem.name = csv[0];
                    newItem.type = ItemType.Internal;
                    this.items.Add(newItem.name, newItem);
                }
            }
        }
    }

    /// <summary>
    /// Builds locations keyed by full name from area, name, text, reward items, activities and
    /// comma-separated per-level lists. It then restores each location's level, progress, activity,
    /// found items and achievement claim from player state.
    /// </summary>
    void loadLocations(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Location newLocation = new Location();
            newLocation.area = csv[0];
            newLocation.name = csv[1];
            newLocation.title = csv[2];
            newLocation.description = csv[3];
            
            // Reward item names are trimmed before lookup. Unknown names are logged and skipped,
            // and Clue items are added but logged as errors.
            if (csv[4] != string.Empty)
            {
                string[] itemNameList = csv[4].Split(',');
                foreach (string itemName in itemNameList)
                {
                    if (this.items.ContainsKey(itemName.Trim()))
                    {
                        newLocation.availableRewardItems.Add(this.items[itemName.Trim()]);
						if(items[itemName.Trim()].type == ItemType.Clue)
						{
							Debug.LogError("Location " + newLocation.GetFullName() + " has Clue Item: " + this.items[itemName.Trim()].name);
						}
                    }
                    else
                    {
                        Debug.LogError("Trying to add item: '" + itemName + "' to location: " + newLocation.GetFullName() + " but that item is not defined!");
                    }
                }
            }
            if (csv[5] != string.Empty)
            {
                string[] activities = csv[5].Split(',');
                foreach (string activity in activities)
                {
                    // Activity names must be exact LocationActivity members; an unknown name
                    // throws.
                    newLocation.activityList.Add((LocationActivity)System.Enum.Parse(typeof(LocationActivity), activity));
                }
            }

            // A location without DarkFindAndSeek in its activities logs each reward item that can
            // only be found in that activity. The item is still kept.
            if(!newLocation.activityList.Contains(LocationActivity.DarkFindAndSeek))
            {
                foreach(Item item in newLocation.availableRewardItems)
                {
                    if(item.findRestrictions.Contains(LocationActivity.DarkFindAndSeek))
                    {
                        Debug.LogError("Location " + newLocation.GetFullName() + " has available item " + item.name + " of type " + item.type + " which can only be found in Dark Mode, but Location has no Dark Mode entry");
                    }
                }
            }
            
            // Per-level lists are written by position: the first value goes to level index 0, the
            // second to index 1, and so on. The Location's arrays must be long enough for every
            // value given.
            if (csv[6] != string.Empty)
            {
                string[] energyCosts = csv[6].Split(',');
                for (int i = 0; i < energyCosts.Length; i++)
                {
                    newLocation.energyCosts[i] = int.Parse(energyCosts[i]);
                }
            }
            if (csv[7] != string.Empty)
            {
                string[] progressPercentages = csv[7].Split(',');
                for (int i = 0; i < progressPercentages.Length; i++)
                {
                    newLocation.progressPercentagePerPlay[i] = int.Parse(progressPercentages[i]);
                }
            }

            if (csv[8] != string.Empty)
            {
                string[] hiddenObjectCounts = csv[8].Split(',');
                for (int i = 0; i < hiddenObjectCounts.Length; i++)
                {
                    // Each entry is "min-max". For example "3-5,4-8" gives minimum 3 and maximum 5
                    // hidden objects at index 0, and 4 and 8 at index 1. An entry without '-'
                    // throws.
                    string[] minMax = hiddenObjectCounts[i].Split('-');
                    newLocation.minHiddenObjects[i] = int.Parse(minMax[0]);
                    newLocation.maxHiddenObjects[i] = int.Parse(minMax[1]);
                }
            }

            if (csv[9] != string.Empty)
            {
                string[] timesAvailablePerLevel = csv[9].Split(',');
                for (int i = 0; i < timesAvailablePerLevel.Length; i++)
                {
                    newLocation.timesAvailable[i] = int.Parse(timesAvailablePerLevel[i]);
                }
            }

            // Saved values are read under "<full name>_LEVEL", "_LEVEL_PROGRESS" and
            // "_CURRENT_ACTIVITY", each defaulting to 0 when the player has no entry.
            newLocation.CurrentLevel = int.Parse(PlayerStateManager.Instance.GetEntry(newLocation.GetFullName() + "_LEVEL", "0"));
            newLocation.CurrentProgressPercent = int.Parse(PlayerStateManager.Instance.GetEntry(newLocation.GetFullName() + "_LEVEL_PROGRESS", "0"));
            newLocation.CurrentActivityIndex = int.Parse(PlayerStateManager.Instance.GetEntry(newLocation.GetFullName() + "_CURRENT_ACTIVITY", "0"));

            // Found items are restored from the "_FOUND_ITEMS" entry, which defaults to an empty
            // string for a new player.
            newLocation.parseFoundItems(PlayerStateManager.Instance.GetEntry(newLocation.GetFullName() + "_FOUND_ITEMS", string.Empty));

            // Stored as "True" or "False" text; the default is false.ToString(), i.e. "False".
            newLocation.ClaimedAllItemsFoundAchievement = bool.Parse(PlayerStateManager.Instance.GetEntry(newLocation.GetFullName() + "_CLAIMED_ACHIEVEMENT", false.ToString()));

            // Convert.ToInt32 throws on non-numeric text, just as int.Parse does. Blank columns
            // keep the defaults.
            if (csv[10] != string.Empty)
            {
                newLocation.baseXPReward = System.Convert.ToInt32(csv[10]);
            }
            if (csv[11] != string.Empty)
            {
                newLocation.baseCoinReward = System.Convert.ToInt32(csv[11]);
            }

            // Two rows with the same area and name are logged, and only the first is kept.
            if(locations.ContainsKey(newLocation.GetFullName()))
            {
                Debug.LogError("duplicate name: " + newLocation.GetFullName() + " when trying to add a new location");
            }
            else
            {
                locations.Add(newLocation.GetFullName(), newLocation);
            }
            
            
        }
    }
    
    /// <summary>
    /// Builds rooms keyed by full name, works out whether each one starts locked, and registers a
    /// placeholder Internal item for every room. It ends by adding the map-wide "The City" room and
    /// item.
    /// </summary>
    void LoadRooms(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Room newRoom = new Room();
            newRoom.area = csv[0];
            newRoom.name = csv[1];
            newRoom.title = csv[2];
            newRoom.description = csv[3];
            
            // A room starts locked if it has an unlock level, a key item or an auto-unlock item.
            // This is only the default used when the player has no saved "_LOCKED" entry.
            bool shouldBeLocked = false;


            if (csv[4] != string.Empty)
            {
                // A blank unlock level becomes 0. GetRoomsUnlockedAtLevel later compares these
                // values exactly.
                newRoom.unlockLevel = System.Convert.ToInt32(csv[4]);
                shouldBeLocked = true;
            }
            else
            {
                newRoom.unlockLevel = 0;
            }

            // An unknown key item is logged, but it does not make the room locked.
            if(csv[5] != string.Empty)
            {
                if (items.ContainsKey(csv[5]))
                {
                    newRoom.key = items[csv[5]];
                    shouldBeLocked = true;
                }
                else
                {
                    Debug.LogError("Room " + newRoom.GetFullName() + " has invalid key item: " + csv[5]);
                }
            }
            else
            {
                newRoom.key = null;
            }

            // An enemy type requires columns 7 to 9 (min, max, penalty) to hold integers; blanks
            // there throw.
            if(csv[6] != string.Empty)
            {
                newRoom.enemyType = csv[6];
                newRoom.enemyMin = int.Parse(csv[7]);
                newRoom.enemyMax = int.Parse(csv[8]);
                newRoom.enemyPenalty = int.Parse(csv[9]);
            }
            
            // Same rule as the key column: only a known auto-unlock item makes the room locked by
            // default.
            if(csv[10] != string.Empty)
            {
                if (items.ContainsKey(csv[10]))
                {
                    newRoom.unlockItem = items[csv[10]];
                    shouldBeLocked = true;
                }
                else
                {
                    Debug.LogError("Room " + newRoom.GetFullName() + " has invalid auto-unlock item: " + csv[10]);
                }
            }

            if (csv[11] != string.Empty)
            {
                newRoom.unlockDescription = csv[11];
            }

            if (csv[12] != string.Empty)
            {
                newRoom.allyMin = int.Parse(csv[12]);
            }

            if (csv[13] != string.Empty)
            {
                newRoom.allyMax = int.Parse(csv[13]);
            }
            
            //load up the locked state of this room
            newRoom.IsLocked = bool.Parse(PlayerStateManager.Instance.GetEntry(newRoom.GetFullName() + "_LOCKED", shouldBeLocked.ToString()));
            
            // No duplicate check here: Dictionary.Add throws ArgumentException on a repeated full
            // name, ending this parse.
            rooms.Add(newRoom.GetFullName(), newRoom);


            //Add intermediate item wrappers for internal item naming for hasing
            Item newItem = new Item();
            // RoomHasAccessQuest looks for this placeholder item. items.Add also throws if an item
            // with the room's full name already exists.
            newItem.name = newRoom.GetFullName();
            newItem.type = ItemType.Internal;

            this.items.Add(newItem.name,newItem);
        }

        //add a fake room for the Big Map to be marked complete 
        Room theCity = new Room();
        // The City room is keyed by its area string and starts unlocked. No name is set on it,
        // unlike the rooms from the CSV.
        theCity.area = "The City";
        theCity.title = "The City";
        theCity.description = "The City";
        theCity.IsLocked = false;
        this.rooms.Add(theCity.area, theCity);

        // Matching placeholder item for The City. Like every items.Add here, it throws if the name
        // is already present.
        Item mapItem = new Item();
        mapItem.name = "The City";
        mapItem.type = ItemType.Internal;
        this.items.Add(mapItem.name, mapItem);
    }
    
    /// <summary>
    /// Fills the fields that mysteries, cases and assignments share, from strings the callers pick
    /// out of their own columns. Callers pass columns in a different order from the parameter list.
    /// Comma-separated names are trimmed; undefined items, locations and characters are logged and
    /// skipped. Blank list entries are ignored silently.
    /// </summary>
    void loadCommonQuestData(Quest quest, string id, string xpReward, string cashReward, string itemRewardString, 
                               string itemRemovalString, string locationUnlockString, string characterUnlockStringBefore, string characterUnlockStringAfter, 
                               string locationLockString, string characterLockStringBefore, string characterLockStringAfter, string setLockdownAtEnd, string intermission)
	{
        // The id is required: a blank or non-numeric id throws, and the id is also the key used
        // for player state and duplicate checks.
        quest.id = int.Parse(id);
        
        //set rewards
        if(xpReward != string.Empty)
        {
            quest.xpReward = int.Parse(xpReward);
        }
        
        if(cashReward != string.Empty)
        {
            quest.cashReward = int.Parse(cashReward);
        }
        
        if(itemRewardString != string.Empty)
        {
            // Rewards and removals resolve against the items table. The error text says
            // "assignment" for every quest type.
            string[] itemList = itemRewardString.Split(',');
            for (int i = 0; i < itemList.Length; i++)
            {
                string itemName = itemList[i].Trim();
                if (!items.ContainsKey(itemName))
                {
                    Debug.LogError("Reward for assignment: " + id + " has an undefined item: " + itemName);
                }
                else
                {
                    quest.itemRewards.Add(items[itemName]);
                }
            }
        }
        
        if (itemRemovalString != string.Empty)
        {
            string[] itemList = itemRemovalString.Split(',');
            for (int i = 0; i < itemList.Length; i++)
            {
                string itemName = itemList[i].Trim();
                if (!items.ContainsKey(itemName))
                {
                    Debug.LogError("Removal for assignment: " + id + " has an undefined item: " + itemName);
                }
                else
                {
                    quest.itemRemovals.Add(items[itemName]);
                }
            }
        }
        
        //load up location unlocks
        if (locationUnlockString != string.Empty)
        {
            // Locations are matched by full name, the same key that loadLocations uses.
            string[] locUnlockStrings = locationUnlockString.Split(',');
            for (int i = 0; i < locUnlockStrings.Length; i++)
            {
                string locKey = locUnlockStrings[i].Trim();
                if (locations.ContainsKey(locKey))
                {
                    quest.locationUnlocks.Add(locations[locKey]);
                }
                else if (locKey != string.Empty)
                {
                    Debug.LogError("using an undefined location: " + locKey + " in quest unlock location for quest: " + id);
                }
            }
        }
        //load up character unlocks
        if (characterUnlockStringBefore != string.Empty)
        {
            // Unlock lists for characters are split into those applied before and those applied
            // after the quest; the lock lists below use the same split.
            string[] characterNameUnlocks = characterUnlockStringBefore.Split(',');
            for (int i = 0; i < characterNameUnlocks.Length; i++)
            {
                string charName = characterNameUnlocks[i].Trim();
                if (characters.ContainsKey(charName))
                {
                    quest.characterUnlocksBefore.Add(characters[charName]);
                }
                else if (charName != string.Empty)
                {
                    Debug.LogError("using an undefined character: " + charName + " in quest unlock character for quest: " + id);
                }
            }
        }
        if (characterUnlockStringAfter != string.Empty)
        {
            string[] charUnlockStringsAfter = characterUnlockStringAfter.Split(',');
            for (int i = 0; i < charUnlockStringsAfter.Length; i++)
            {
                string charName = charUnlockStringsAfter[i].Trim();
                if (characters.ContainsKey(charName))
                {
                    quest.characterUnlocksAfter.Add(characters[charName]);
                }
                else if (charName != string.Empty)
                {
                    Debug.LogError("using an undefined character: " + charName + " in quest unlock character for quest: " + id);
                }
            }
        }
        
        //load up location locks
        if (locationLockString != string.Empty)
        {
            string[] locLockStrings = locationLockString.Split(',');
            for (int i = 0; i < locLockStrings.Length; i++)
            {
                string locKey = locLockStrings[i].Trim();
                if (locations.ContainsKey(locKey))
                {
                    quest.locationLocks.Add(locations[locKey]);
                }
                else if (locKey != string.Empty)
                {
                    Debug.LogError("using an undefined location: " + locKey + " in quest lock location for quest: " + id);
                }
            }
        }
        //load up character locks
        if (characterLockStringBefore != string.Empty)
        {
            string[] characterNameLocks = characterLockStringBefore.Split(',');
            for (int i = 0; i < characterNameLocks.Length; i++)
            {
                string charName = characterNameLocks[i].Trim();
                if (characters.ContainsKey(charName))
                {
                    quest.characterLocksBefore.Add(characters[charName]);
                }
                else if (charName != string.Empty)
                {
                    Debug.LogError("using an undefined character: " + charName + " in quest lock character for quest: " + id);
                }
            }
        }
        if (characterLockStringAfter != string.Empty)
        {
            string[] charLockStringsAfter = characterLockStringAfter.Split(',');
            for (int i = 0; i < charLockStringsAfter.Length; i++)
            {
                string charName = charLockStringsAfter[i].Trim();
                if (characters.ContainsKey(charName))
                {
                    quest.characterLocksAfter.Add(characters[charName]);
                }
                else if (charName != string.Empty)
                {
                    Debug.LogError("using an undefined character: " + charName + " in quest lock character for quest: " + id);
                }
            }
        }

        // Text that doesn't parse as a boolean sets the flag to false. A blank value leaves the
        // quest's default unchanged.
        if (!String.IsNullOrEmpty(setLockdownAtEnd))
        {
            bool lastLockdown;
            if (Boolean.TryParse(setLockdownAtEnd, out lastLockdown))
            {
                quest.setLockdownAfter = lastLockdown;
            }
            else
            {
                quest.setLockdownAfter = false;
            }
        }

        if (intermission != string.Empty)
        {
            // Format is "placement:name". For example "Post-Intro:Storm" sets the intermission to
            // "Storm" and its placement to PostIntro. Placement matching ignores letter case. An
            // unknown placement keeps the name but leaves the placement unchanged, and a value
            // without ':' throws IndexOutOfRangeException.
            string[] timeAndIntermission = intermission.Split(':');
            quest.intermission = timeAndIntermission[1];
            if (timeAndIntermission[0].ToLower() == "pre-intro")
            {
                quest.intermissionTime = IntermissionPlacement.PreIntro;
            }
            else if (timeAndIntermission[0].ToLower() == "post-intro")
            {
                quest.intermissionTime = IntermissionPlacement.PostIntro;
            }
            else if (timeAndIntermission[0].ToLower() == "pre-outro")
            {
                quest.intermissionTime = IntermissionPlacement.PreOutro;
            }
            else if (timeAndIntermission[0].ToLower() == "post-outro")
            {
                quest.intermissionTime = IntermissionPlacement.PostOutro;
            }
        }
	}

#region QUESTS
	/// <summary>
	/// Builds mysteries keyed by id, then restores each one as active from its saved JSON or marks
	/// it completed, according to which player-state entry exists.
	/// </summary>
	void loadMysteries(string definition)
	{
		CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
		
		while (csv.ReadNextRecord())
		{
            Mystery mystery = new Mystery();
			// Column mapping: 0 id, 5 XP, 6 cash, 7 item rewards, 8 removals, 9 location unlocks,
			// 10 character unlocks before, 13 after, 12 location locks, 11 character locks before,
			// 14 after, 15 lockdown flag, 16 intermission.
			loadCommonQuestData(mystery,csv[0],csv[5],csv[6],csv[7],csv[8],csv[9],csv[10],csv[13],csv[12],csv[11],csv[14],csv[15],csv[16]);
            // The giver is looked up by base name with the Dictionary indexer, so an unknown name
            // throws KeyNotFoundException.
            mystery.character = baseCharacters[csv[1]];
            mystery.description = csv[2];

            // Requested and required lists are split without a blank check, so an empty column
            // gives one empty name, which is logged as an invalid item.
            string[] itemsRequestedStrings = csv[3].Split(',');
            for (int i = 0; i < itemsRequestedStrings.Length; i++)
            {
                string itemName = itemsRequestedStrings[i].Trim();
                if (items.ContainsKey(itemName))
                {
                    mystery.itemsRequested.Add(items[itemName]);
                }
                else
                {
                    Debug.LogError("invalid requested item: " + itemName + " in mystery: " + mystery.id);
                }
            }

            string[] itemsNeededStrings = csv[4].Split(',');
            for (int i = 0; i < itemsNeededStrings.Length; i++)
            {
                string itemName = itemsNeededStrings[i].Trim();
                if (items.ContainsKey(itemName))
                {
                    mystery.itemsRequired.Add(items[itemName]);
                }
                else
                {
                    Debug.LogError("invalid required item: " + itemName + " in mystery: " + mystery.id);
                }
            }
			// A repeated id is logged, and the later row is neither stored nor restored.
			if (mysteries.ContainsKey(mystery.id))
			{
                Debug.LogError("duplicate id: " + mystery.id + " when trying to add a new mystery");
			}
			else
			{
                mysteries.Add(mystery.id, mystery);
                
                // An active entry takes precedence: its JSON is applied to the mystery before
                // QuestManager is told. The completed entry is checked only when there is no
                // active one.
                if (PlayerStateManager.Instance.ContainsEntry("ACTIVE_MYSTERY_" + mystery.id))
                {
                    mystery.FromJSON(PlayerStateManager.Instance.GetEntry("ACTIVE_MYSTERY_" + mystery.id, "{}"));
                    QuestManager.Instance.OnLoadActiveMystery(mystery);
                }
                else if (PlayerStateManager.Instance.ContainsEntry("COMPLETED_MYSTERY_" + mystery.id))
                {
                    QuestManager.Instance.OnLoadCompletedMystery(mystery);
                }
			}
		}
	}

	/// <summary>
	/// Grind cases and story cases share one parser and differ only in the table they fill.
	/// </summary>
	void loadGrindCases(string definition)
	{
        DoLoadCases(definition, grindCases);
    }

    void loadCases(string definition)
    {
        DoLoadCases(definition, cases);
    }

    /// <summary>
    /// Builds cases into caseList and restores each one's active or completed state from player
    /// state. Both tables read the same ACTIVE_CASE_ and COMPLETED_CASE_ keys, so a grind case and
    /// a story case with the same id would match the same saved entry.
    /// </summary>
    void DoLoadCases(string definition, Dictionary<int, Case> caseList)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            Case newCase = new Case();

            // "Grind" in column 0 means no parent mystery. Any other value must be the id of an
            // already loaded mystery, or the lookup throws.
            if (csv[0] == "Grind")
            {
                newCase.parentMystery = null;
            }
            else
            {
                newCase.parentMystery = mysteries[int.Parse(csv[0])];
            }

            // Column mapping: 1 id, 7 XP, 8 cash, 10 item rewards, 11 removals, 12 location
            // unlocks, 13 character unlocks before, 16 after, 15 location locks, 14 character
            // locks before, 17 after, 18 lockdown flag, 19 intermission.
            loadCommonQuestData(newCase, csv[1], csv[7], csv[8], csv[10], csv[11], csv[12], csv[13], csv[16], csv[15], csv[14], csv[17], csv[18],csv[19]);
            newCase.character = baseCharacters[csv[2]];
            newCase.title = csv[3];
            newCase.description = csv[4];

            // Required items come from column 6 and are trimmed. Column 5 is not read here.
            string[] itemPackages = csv[6].Split(',');
            for (int i = 0; i < itemPackages.Length; i++)
            {
                string package = itemPackages[i].Trim();
                if (items.ContainsKey(package))
                {
                    newCase.itemsRequired.Add(items[package]);
                }
                else
                {
                    Debug.LogError("invalid required item: " + package + " in case: " + newCase.id);
                }
            }

            // Each case is expected to name a clue reward in column 9. A blank or unknown clue is
            // logged, and the case is still added.
            string clueItem = csv[9];
            if (clueItem != string.Empty)
            {
                if (items.ContainsKey(clueItem))
                {
                    newCase.clueReward = items[clueItem];
                }
                else
                {
                    Debug.LogError("invalid clue reward item: " + clueItem + " in case: " + newCase.id);
                }
            }
            else
            {
                Debug.LogError("missing required clue item for case: " + newCase.id);
            }

            // Always starts with an empty list, so cases without unlocks still have a non-null
            // list. The ids in column 20 must be integers.
            newCase.caseUnlocks = new List<int>();
            if (csv[20] != string.Empty)
            {
                string[] caseIdUnlocks = csv[20].Split(',');
                for (int i = 0; i < caseIdUnlocks.Length; i++)
                {
                    newCase.caseUnlocks.Add(int.Parse(caseIdUnlocks[i]));
                }
            }

            if (caseList.ContainsKey(newCase.id))
            {
                Debug.LogError("duplicate id: " + newCase.id + " when trying to add a new case");
            }
            else
            {
                caseList.Add(newCase.id, newCase);

                // Same restore order as mysteries: an active entry wins over a completed entry.
                if (PlayerStateManager.Instance.ContainsEntry("ACTIVE_CASE_" + newCase.id))
                {
                    newCase.FromJSON(PlayerStateManager.Instance.GetEntry("ACTIVE_CASE_" + newCase.id, "{}"));
                    QuestManager.Instance.OnLoadActiveCase(newCase);
                }
                else if (PlayerStateManager.Instance.ContainsEntry("COMPLETED_CASE_" + newCase.id))
                {
                    QuestManager.Instance.OnLoadCompletedCase(newCase);
                }
            }
        }
    }

	/// <summary>
	/// Builds assignments from up to 35 columns: parent case, title, intro and outro givers with
	/// expressions and text, a tip, one required and one optional objective, the shared quest data,
	/// and assignment unlocks. Saved state is restored unless the mission-start cheat is active, in
	/// which case the cheat starts after all rows are read.
	/// </summary>
	void loadAssignments(string definition)
	{
		CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
		
		while (csv.ReadNextRecord())
		{
            Assignment newAssignment = new Assignment();
            
            // The parent id is looked up only among story cases; an unknown id throws
            // KeyNotFoundException.
            newAssignment.parentCase = cases[int.Parse(csv[1])];
            newAssignment.title = csv[2];

            // Column mapping: 0 id, 22 XP, 23 cash, 24 item rewards, 25 removals, 26 location
            // unlocks, 27 character unlocks before, 30 after, 29 location locks, 28 character
            // locks before, 31 after, 32 lockdown flag, 33 intermission.
            loadCommonQuestData(newAssignment, csv[0], csv[22], csv[23], csv[24], csv[25], csv[26], csv[27], csv[30], csv[29], csv[28], csv[31], csv[32], csv[33]);
            
            // Intro and outro givers are required base names; blank or unknown names throw. Blank
            // expressions keep their defaults.
            newAssignment.intro_giver = baseCharacters[csv[3]];
            if (csv[4] != string.Empty)
            {
                newAssignment.intro_expression = (Expression)System.Enum.Parse(typeof(Expression), csv[4]);
            }
            newAssignment.introText = csv[5];
            
            newAssignment.outro_giver = baseCharacters[csv[6]];
            if (csv[7] != string.Empty)
            {
                newAssignment.outro_expression = (Expression)System.Enum.Parse(typeof(Expression), csv[7]);
            }
            newAssignment.outroText = csv[8];
            
            newAssignment.tipText = csv[9];
            
            //Generate the objectives
            Objective firstObjective = new Objective();

            // The primary objective uses columns 10 to 15: description, requested items, items
            // added to location, required items, location names and activity.
            parseObjective(firstObjective, csv[10], csv[11], csv[12], csv[13], csv[14], csv[15], csv[0]);

            if (firstObjective.itemsRequested.Count == 0)
            {
                Debug.LogError("Trying to add an objective with no items on assignment #" + newAssignment.id);
            }

            newAssignment.primaryObjective = firstObjective;
            newAssignment.objectives.Add(firstObjective);

            // A second objective exists only when its description column (16) is filled, and it
            // uses columns 16 to 21.
            if (csv[16] != string.Empty)
            {
                Objective secondObjective = new Objective();

                parseObjective(secondObjective, csv[16], csv[17], csv[18], csv[19], csv[20], csv[21], csv[0]);

                newAssignment.secondaryObjective = secondObjective;
                newAssignment.objectives.Add(secondObjective);
            }

            if (csv[34] != string.Empty)
            {
                string[] assignmentIdUnlocks = csv[34].Split(',');

                foreach (string id in assignmentIdUnlocks)
                {
                    newAssignment.assignmentUnlocks.Add(int.Parse(id));
                }
            }
                        
            if (assignments.ContainsKey(newAssignment.id))
            {
                Debug.LogError("duplicate id: " + newAssignment.id + " when trying to add a new assignment");
            }
            else
            {
                assignments.Add(newAssignment.id, newAssignment);
                
                // With the mission-start cheat active, saved active or completed state is ignored
                // for every assignment.
                if ((!CheatManager.Instance.goToMissionCheatState))
                {
                    if (PlayerStateManager.Instance.ContainsEntry("ACTIVE_ASSIGNMENT_" + newAssignment.id))
                    {
                        newAssignment.FromJSON(PlayerStateManager.Instance.GetEntry("ACTIVE_ASSIGNMENT_" + newAssignment.id, "{}"));
                        QuestManager.Instance.OnLoadActiveAssignment(newAssignment);
                    }
                    else if (PlayerStateManager.Instance.ContainsEntry("COMPLETED_ASSIGNMENT_" + newAssignment.id))
                    {
                        QuestManager.Instance.OnLoadCompletedAssignment(newAssignment);
                    }
                }
            }
		}

        // Runs once after every assignment row has been stored, so the cheat can reach any
        // assignment.
        if (CheatManager.Instance.goToMissionCheatState)
        {
            CheatManager.Instance.CheatStartAtMission();
        }
	}

    /// <summary>
    /// Fills one objective. Item lists resolve against the items table; for apprehension
    /// activities, the names are suffixed with the assignment id and registered as Internal items
    /// with "Lose_" counterparts. Intro and outro text are built from the '#'-separated
    /// description, and location names resolve to locations first and then rooms.
    /// </summary>
    void parseObjective(Objective objective, string description, string requestedItems, 
                        string itemsAddedToLocation, string requiredItems, string locationNames, 
                        string activityName, string assignmentID)
    {
        // The activity is parsed first because the item handling and text building below branch on
        // it. An unknown or blank activity throws.
        objective.activity = (QuestActivity)System.Enum.Parse(typeof(QuestActivity),activityName);

        //get items requested
        if (requestedItems != string.Empty)
        {
            string[] itemList = requestedItems.Split(',');
            for (int i = 0; i < itemList.Length; i++)
            {
                string itemName = itemList[i].Trim();
                string itemNameToCheck = itemName;
                // The "Lose_" prefix is stripped only for the existence check, so "Lose_X" is
                // accepted whenever X is defined.
                itemNameToCheck = itemNameToCheck.Replace("Lose_", string.Empty);
                if (!items.ContainsKey(itemNameToCheck))
                {
                    Debug.LogError("Objective: " + description + " has an undefined requested item: " + itemNameToCheck);
                }
                else
                {
                    //special case for apprehension
                    if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.ApprehensionForced)
                    {
                        // For example, requested "Gargoyle" in assignment "15" registers Internal
                        // items "Gargoyle15" and "Lose_Gargoyle15", and the objective requests
                        // "Gargoyle15". Requested "Lose_Gargoyle" resolves to "Lose_Gargoyle15"
                        // instead.
                        itemNameToCheck += assignmentID;
                        itemName += assignmentID;

                        // Check if the new Name for the item was already registered.  This can happen when doing a "ReplayAssignment"
                        // Originally an item was registered with the un-modified name.  our successful capture adds an Item (e.g. "Gargoyle002:Use")
                        // When we then replay the assignment, we need to defeat/collect the item AGAIN.  this time Gaargoyle002 is already registered
                        // that is why we expect it to be in the item list.  We cannot have duplicate names, so we just pass over registering it again.
                        if (!items.ContainsKey(itemNameToCheck))
                        {
                            Item item = new Item();

                            item.type = ItemType.Internal;
                            item.name = itemNameToCheck;
                            this.items.Add(item.name, item);
                        }

                        // Check if the removal item for this item has already been registered.
                        itemNameToCheck = "Lose_" + itemNameToCheck;

                        if (!items.ContainsKey(itemNameToCheck))
                        {
                            Item REMOVEitem = new Item();

                            REMOVEitem.type = ItemType.Internal;
                            REMOVEitem.name = itemNameToCheck;
                            this.items.Add(REMOVEitem.name, REMOVEitem);
                        }
                    }

                    // itemName still carries any "Lose_" prefix, so this adds the removal item
                    // when the list names one.
                    objective.itemsRequested.Add(items[itemName]);
                }
            }
        }
        // Items added to a location need no prefix or suffix handling; unknown names are logged
        // and skipped.
        if (itemsAddedToLocation != string.Empty)
        {
            string[] itemList = itemsAddedToLocation.Split(',');
            for (int i = 0; i < itemList.Length; i++)
            {
                string itemName = itemList[i].Trim();
                if (!items.ContainsKey(itemName))
                {
                    Debug.LogError("Objective: " + description + " has an undefined add to location item: " + itemName);
                }
                else
                {
                    objective.itemsAddedToLocation.Add(items[itemName]);
                }
            }
        }
        if (requiredItems != string.Empty)
        {
            string[] itemList = requiredItems.Split(',');
            for (int i = 0; i < itemList.Length; i++)
            {
                string itemName = itemList[i].Trim();

                string itemNameToCheck = itemName;
                // Required items follow the same "Lose_" and apprehension-suffix rules as
                // requested items above.
                itemNameToCheck = itemNameToCheck.Replace("Lose_", string.Empty);
                if (!items.ContainsKey(itemNameToCheck))
                {
                    Debug.LogError("Objective: " + description + " has an undefined requested item: " + itemNameToCheck);
                }
                else
                {
                    //special case for apprehension
                    if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.ApprehensionForced)
                    {
                        itemNameToCheck += assignmentID;
                        itemName += assignmentID;

                        // Check if the new Name for the item was already registered.  This can happen when doing a "ReplayAssignment"
                        // Originally an item was registered with the un-modified name.  our successful capture adds an Item (e.g. "Gargoyle002:Use")
                        // When we then replay the assignment, we need to defeat/collect the item AGAIN.  this time Gaargoyle002 is already registered
                        // that is why we expect it to be in the item list.  We cannot have duplicate names, so we just pass over registering it again.
                        if (!items.ContainsKey(itemNameToCheck))
                        {
                            Item item = new Item();

                            item.type = ItemType.Internal;
                            item.name = itemNameToCheck;
                            this.items.Add(item.name, item);
                        }

                        // Check if the removal item for this item has already been registered.
                        itemNameToCheck = "Lose_" + itemNameToCheck;

                        if (!items.ContainsKey(itemNameToCheck))
                        {
                            Item REMOVEitem = new Item();

                            REMOVEitem.type = ItemType.Internal;
                            REMOVEitem.name = itemNameToCheck;
                            this.items.Add(REMOVEitem.name, REMOVEitem);
                        }
                    }
                    if(int.Parse(assignmentID) < 10000 && objective.activity == QuestActivity.Investigation || objective.activity == QuestActivity.NightInvestigation)
                    {
                        if(items[itemName].type != ItemType.Clue && items[itemName].type != ItemType.Internal && items[itemName].type != ItemType.Misc && items[itemName].type != ItemType.Key && items[itemName].type != ItemType.Charm && items[itemName].type != ItemType.Trinket)
                        {
                            Debug.LogError("Assignment #" + assignmentID + " requires item " + items[itemName].name + " which is not of type Clue, Misc, Key, Charm, Trinket or Internal");
                        }
                    }
                    // Story assignments below id 10000 whose activity is Collection must require
                    // items that have a coin or gem cost; unpriced items are logged but still
                    // added.
                    if(int.Parse(assignmentID) < 10000 && objective.activity == QuestActivity.Collection)
                    {
                        if(items[itemName].coinCost == null && items[itemName].gemCost == null)
                        {
                            Debug.LogError("Collection quest for item: " + items[itemName].name + ". Item has no price." );
                        }
                    }
                    // Intro and outro text built below reads the first entry of these lists when
                    // the text has no '~'.
                    objective.itemsRequired.Add(items[itemName]);
                }
            }
        }

        //Set the Intro and Outro descriptions
        string[] descriptionArray = description.Split('#');
        string noTilde;
        // A '~' anywhere in the intro part means "use this text as is", with every '~' removed.
        // Without it, a space and the first requested item's name are appended, e.g. "Find the"
        // becomes "Find the Lamp".
        if (descriptionArray[0].Contains("~"))
        {
            noTilde = descriptionArray[0].Replace("~", string.Empty);
            objective.introDescription = noTilde;
        }
        else
        {
            // This branch needs at least one requested item, because it reads the first entry
            // after logging an empty list.
            noTilde = descriptionArray[0] + " ";
            if (objective.itemsRequested.Count == 0)
            {
                Debug.LogError("Objective " + objective.activity + " has no objects requested.");
            }
            if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.Recruitment)
            {
                // Apprehension and Recruitment show the character's display name instead of the
                // item name, after the apprehension suffix is removed so the name matches a
                // character.
                Character character = GetCharacterInstance(StripAssignmentID(objective, objective.itemsRequested[0].name, assignmentID));
                objective.introDescription = noTilde + character.displayName;
            }
            else
            {
                objective.introDescription = noTilde + objective.itemsRequested[0].name;
            }
        }

        // Text after '#' is the outro and follows the same '~' rule, except that it names the
        // first required item rather than the first requested one.
        if (descriptionArray.Length > 1)
        {
            if (descriptionArray[1].Contains("~"))
            {
                noTilde = descriptionArray[1].Replace("~", string.Empty);
                objective.outroDescription = noTilde;
            }
            else
            {
                noTilde = descriptionArray[1] + " ";
                if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.Recruitment)
                {
                    Character character = GetCharacterInstance(StripAssignmentID(objective, objective.itemsRequired[0].name, assignmentID));
                    objective.outroDescription = noTilde + character.displayName;
                }
                else
                {
                    objective.outroDescription = noTilde + objective.itemsRequired[0].name;
                }
            }
        }
        else if (descriptionArray[0].Contains("~"))
        {
            // No '#' and a '~' intro: the outro repeats the intro text exactly, e.g. "Catch them~"
            // gives "Catch them" for both.
            objective.outroDescription = noTilde;
        }
        else
        {
            // No '#' and no '~': the outro reuses the intro prefix with its trailing space and
            // appends the first required item or character name, so at least one required item
            // must exist.
            if (objective.activity == QuestActivity.Apprehension || objective.activity == QuestActivity.Recruitment)
            {
                Character character = GetCharacterInstance(StripAssignmentID(objective, objective.itemsRequired[0].name, assignmentID));
                objective.outroDescription = noTilde + character.displayName;
            }
            else
            {
                objective.outroDescription = noTilde + objective.itemsRequired[0].name;
            }
        }

        //add all the object areas
        string[] locList = locationNames.Split(',');
        // Names are trimmed and tried as location keys first, then as room keys. A blank column
        // yields one empty name, which goes to the unmatched branch.
        foreach (string oneLoc in locList)
        {
            string noWhiteSpace = oneLoc.Trim();
            if (locations.ContainsKey(noWhiteSpace))
            {
                objective.objAreas.Add(locations[noWhiteSpace]);
            }
            else if (rooms.ContainsKey(noWhiteSpace))
            {
                objective.objAreas.Add(rooms[noWhiteSpace]);
            }
            else
            {
                // for collection, remove, and investigation activities, the itemsAddedToLocation are the objAreas
                if (objective.itemsAddedToLocation.Count > 0 || (objective.activity != QuestActivity.Collection && objective.activity != QuestActivity.Investigation && objective.activity != QuestActivity.Apprehension))
                {
                    // Unmatched names are logged unless the activity is Collection, Investigation
                    // or Apprehension and the objective adds no items to a location.
                    Debug.LogError("Room: " + noWhiteSpace + " does not exist in objective: " + description);
                }
            }
        }
    }
    /// <summary>
    /// Removes the assignment id from the end of the name, and only for Apprehension. For example
    /// "Gargoyle15" with id "15" gives "Gargoyle"; Recruitment names are returned unchanged because
    /// they never received the suffix.
    /// </summary>
    private string StripAssignmentID(Objective objective, string name, string assignmentID)
    {
        if (objective.activity == QuestActivity.Apprehension && name.EndsWith(assignmentID))
        {
            return name.Substring(0, name.Length - assignmentID.Length);
        }
        return name;
    }
#endregion
#region COMBAT
    /// <summary>
    /// Reads breach rows of id, assignment id and location full name. Each new breach also
    /// registers an Internal item under its id.
    /// </summary>
    void loadBreaches(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            Breach breach = new Breach();

            breach.id = csv[0];
            breach.assignmentId = int.Parse(csv[1]);
            breach.locationId = csv[2];

            if (breaches.ContainsKey(breach.id))
            {
                Debug.LogError("duplicate id: " + breach.id + " when trying to add a new breach definition");
            }
            else
            {
                this.breaches.Add(breach.id, breach);

                // items.Add throws if an item already uses the breach id as its name.
                Item item = new Item();
                item.type = ItemType.Internal;
                item.name = breach.id;
                this.items.Add(item.name, item);
            }
        }
    }

    public Breach GetBreach(string breachName)
    {
        if (!this.breaches.ContainsKey(breachName))
        {
            Debug.LogError("Invalid breach name: " + breachName);
            return null;
        }
        return this.breaches[breachName];
    }

    /// <summary>
    /// Scans all breaches in dictionary order and returns the first whose location id equals the
    /// location's full name, or null with an error log.
    /// </summary>
    public Breach GetBreachByLocation(Location loc)
    {
        foreach (Breach breach in this.breaches.Values)
        {
            if (breach.locationId == loc.GetFullName())
            {
                return breach;
            }
        }

        Debug.LogError("Invalid breach location provided: " + loc.GetFullName());
        return null;
    }

    /// <summary>
    /// Appends one entry per row in file order. GetLevelingInfo finds entries by position, not by
    /// the level column, so rows must run 1, 2, 3, … with no gaps.
    /// </summary>
    void LoadLevelingInfo(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            LevelingInfo newLeveling = new LevelingInfo();
            newLeveling.level = System.Convert.ToInt32(csv[0]);
            // Column 1 holds an XP range such as "100-250". Only the upper bound is kept, so that
            // row gets maxXP 250.
            string[] fromTo = csv[1].Split('-');
            newLeveling.maxXP = System.Convert.ToInt32(fromTo[1].Trim());
            newLeveling.MaxPower = int.Parse(csv[2]);
            levelingInfoList.Add(newLeveling);
        }
    }

    /// <summary>
    /// Moves are keyed by identifier, and Add throws on a repeated identifier. The attacker column
    /// must be an AttackOwner name.
    /// </summary>
    void LoadMoves(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Move newMove = new Move();
            newMove.identifier = csv[0];
            newMove.damage = int.Parse(csv[1]);
            newMove.attacker = (AttackOwner) System.Enum.Parse(typeof(AttackOwner), (csv[2]));
            moves.Add(newMove.identifier, newMove);
        }
    }

    void LoadAttacks(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Attack newAttack = new Attack();
            // An attack naming an unknown move is logged but still stored, with no move set.
            if (!moves.ContainsKey(csv[1]))
            {
                Debug.LogError("Attack " + csv[0] + " referencing move that doesn't exist: " + csv[1]);
            }
            else
            {
                newAttack.move = moves[csv[1]];
            }
            newAttack.spawnPoint = int.Parse(csv[2]);
            newAttack.duration = float.Parse(csv[3]);
            attacks.Add(csv[0], newAttack);
        }
    }

    /// <summary>
    /// Several rows can share a sequence name; their attacks are appended in row order. For example
    /// rows "S,A" and "S,B" give sequence S the list [A, B]. An unknown attack name throws
    /// KeyNotFoundException.
    /// </summary>
    void LoadAttackSequences(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            if (!attackSequences.ContainsKey(csv[0]))
            {
                attackSequences.Add(csv[0], new AttackSequence());
            }
            AttackSequence sequence = attackSequences[csv[0]];
            sequence.attackList.Add(attacks[csv[1]]);
        }
    }

    /// <summary>
    /// Builds enemy combat info: HP (also stored as max HP), optional weapon weakness, attack
    /// sequences, loot, rewards, music, text, challenge level and fae type. Each entry also
    /// registers an Internal item under its name.
    /// </summary>
    void LoadCombatInfo(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            CombatInfo info = new CombatInfo();
            info.name = csv[0];
            info.display_name = csv[1];
            info.hp = System.Convert.ToInt32(csv[2]);
            info.maxHP = info.hp;
            if (!string.IsNullOrEmpty(csv[3]))
            {               
                info.weaponWeakness = GetItem(csv[3]);
            }
            // Sequence names are comma-separated and trimmed, so this column must be quoted in the
            // CSV.
            List<string> sequenceNames = new List<string>(from x in csv[4].Split(',') select x.Trim());
            foreach (string sequenceName in sequenceNames)
            {
                if (!attackSequences.ContainsKey(sequenceName))
                {
                    // A name that isn't a sequence but is a Power item becomes a SpecialMove
                    // entry. Anything else is logged and skipped.
                    if (items.ContainsKey(sequenceName) && items[sequenceName].type == ItemType.Power)
                    {
                        info.attackSequences.Add(new SpecialMove(sequenceName));
                    }
                    else
                    {
                        Debug.LogError("Enemy " + csv[0] + "referencing invalid attack sequence: " + sequenceName);
                    }
                }
                else
                {
                    info.attackSequences.Add(attackSequences[sequenceName]);
                }
            }
            // Blank loot entries, including a wholly blank column, are skipped; unknown names are
            // logged.
            List<string> lootStrings = new List<string>(from x in csv[5].Split(',') select x.Trim());
            foreach (string lootString in lootStrings)
            {
                if (lootString == string.Empty)
                {
                    continue;
                }
                if (!this.items.ContainsKey(lootString))
                {
                    Debug.LogError("Enemy " + csv[0] + "referencing invalid loot item: " + lootString);
                }
                else
                {
                    info.lootItems.Add(items[lootString]);
                }
            }
            // Blank reward and challenge columns become 0, and a blank music track becomes the
            // text "Error".
            info.XPreward = string.IsNullOrEmpty(csv[6]) ? 0 : int.Parse(csv[6]);
            info.CoinReward = string.IsNullOrEmpty(csv[7]) ? 0 : int.Parse(csv[7]);
            info.musicTrack = string.IsNullOrEmpty(csv[8]) ? "Error" : csv[8];
            info.enemyText = csv[9];
            info.challengeLevel = string.IsNullOrEmpty(csv[10]) ? 0 : int.Parse(csv[10]);
            info.faeType = csv[11];
            combatInfoList.Add(info.name, info);

            Item item = new Item();
            item.type = ItemType.Internal;
            item.name = info.name;
            // Add throws if the combat name is already an item name or a repeated combat name. The
            // combatInfoList.Add above throws first on a repeat.
            this.items.Add(item.name, item);
        }
    }

    /// <summary>
    /// Returns a new CombatInfo built from the stored entry, so each caller gets its own object. An
    /// unknown name returns null, with an error log unless showError is false.
    /// </summary>
    public CombatInfo GetCombatInfo(string name, bool showError = true)
    {
        if (combatInfoList.ContainsKey(name))
        {
            return new CombatInfo(combatInfoList[name]);
        }

        if (showError)
        {
            Debug.LogError("Error:  Unknown combat info requested: " + name);
        }
        return null;
    }
#endregion
#region CUTSCENE
    /// <summary>
    /// Cutscene rows hold name, title, description, case number and assignment number; both numbers
    /// are required integers. Add throws on a repeated name.
    /// </summary>
    void LoadCutSceneInfo(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            CutSceneInfo scene = new CutSceneInfo();
            scene.name = csv[0];
            scene.title = csv[1];
            scene.description = csv[2];
            scene.caseNum = System.Convert.ToInt32(csv[3]);
            scene.assignmentNum = System.Convert.ToInt32(csv[4]);
            cutScenes.Add(scene.name, scene); 
        }
    }

    public CutSceneInfo GetCutSceneInfo(string name)
    {
        if (cutScenes.ContainsKey(name))
        {
            return cutScenes[name];
        }
        
        Debug.LogError("Unknown Cutscene requested: " + name);
        return null;
    }

    /// <summary>
    /// Returns the live table, not a copy, so changes made by a caller show up in later lookups.
    /// </summary>
    public Dictionary<String, CutSceneInfo> GetAllCutScenes()
    {
        return cutScenes;
    }
#endregion
#endregion
#region DEBUG_HELPERS
    private void printItemDebugInfo()
    {
        Debug.Log("Items: \n\n");
        foreach(KeyValuePair<string, Item> kvp in items)
        {
            Debug.Log(kvp.Value.ToString());
        }
    }

    private void printLevelingDebugInfo()
    {
        Debug.Log("Leveling info: \n\n");
        foreach(LevelingInfo info in levelingInfoList)
        {
            Debug.Log(info.ToString());
        }
    }
    
    private void printLocationDebugInfo()
    {
        Debug.Log("Locations: \n\n");
        foreach(KeyValuePair<string, Location> kvp in locations)
        {
            Debug.Log(kvp.Value.ToString());
        }
    }
    
    private void printCharacterDebugInfo()
    {
        Debug.Log("Characters: \n\n");
        foreach(KeyValuePair<string, Character> kvp in characters)
        {
            Debug.Log(kvp.Value.ToString());
        }
    }
    
    private void printQuestDebugInfo()
    {
        Debug.Log("Mysteries: \n\n");
        foreach(KeyValuePair<int, Mystery> kvp in mysteries)
        {
            Debug.Log(kvp.Value.ToString());
        }
        Debug.Log("Cases: \n\n");
        foreach(KeyValuePair<int, Case> kvp in cases)
        {
            Debug.Log(kvp.Value.ToString());
        }
        Debug.Log("Assignments: \n\n");
        foreach(KeyValuePair<int, Assignment> kvp in assignments)
        {
            Debug.Log(kvp.Value.ToString());
        }
    }
#endregion
    
#region PUBLIC_INTERFACE
    /// <summary>
    /// The getters in this region share one pattern: an unknown key logs an error and returns null
    /// instead of throwing.
    /// </summary>
    public Assignment GetAssignment(int id)
    {
        if(!assignments.ContainsKey(id))
        {
            Debug.LogError("Invalid assignment ID provided: " + id);
            return null;
        }
        return assignments[id];
    }

    /// <summary>
    /// A live view of the table's values. It reflects the tables replaced on the next session load
    /// only if re-fetched, because the second phase assigns new dictionaries.
    /// </summary>
    public IEnumerable<Assignment> getAllAssignements()
    {
        return this.assignments.Values;
    }
    
    public Case GetCase(int id)
    {
        if(!cases.ContainsKey(id))
        {
            Debug.LogError("Invalid case ID provided: " + id);
            return null;
        }
        return cases[id];
    }

    public IEnumerable<Case> getAllCases()
    {
        return this.cases.Values;
    }

    public Case GetGrindCase(int id)
    {
        if (!grindCases.ContainsKey(id))
        {
            Debug.LogError("Invalid grind case ID provided: " + id);
            return null;
        }
        return grindCases[id];
    }

    /// <summary>
    /// ContainsValue scans every grind case, using Case's equality comparison.
    /// </summary>
    public bool CaseIsGrindCase(Case c)
    {
        return grindCases.ContainsValue(c);
    }

    public bool CaseIsGrindCase(int id)
    {
        return grindCases.ContainsKey(id);
    }

    public Mystery GetMystery(int id)
    {
        if(!mysteries.ContainsKey(id))
        {
            Debug.LogError("Invalid mystery ID provided: " + id);
            return null;
        }
        return mysteries[id];
    }
    
    public IEnumerable<Mystery> getAllMysteries()
    {
        return this.mysteries.Values;
    }

    /// <summary>
    /// Keys are location full names, the same strings quest definitions use for location unlocks.
    /// </summary>
    public Location GetLocation(string key)
    {
        if(!locations.ContainsKey(key))
        {
            Debug.LogError("Invalid Location key provided: " + key);
            return null;
        }
        return locations[key];
    }
    
    /// <summary>
    /// Exact match on unlockLevel. Rooms defined with no unlock level have 0, so asking for level 0
    /// returns them.
    /// </summary>
    public List<Room> GetRoomsUnlockedAtLevel(int level)
    {
        List<Room> retList = new List<Room>();
        foreach(Room room in rooms.Values)
        {
            if(room.unlockLevel == level)
            {
                retList.Add(room);
            }
        }
        return retList;
    }
    
    /// <summary>
    /// Looks up items, clothing and every registered Internal placeholder alike.
    /// </summary>
    public Item GetItem(string key, bool showError = true)
    {
        if(!items.ContainsKey(key))
        {
            if (showError)
            {
                Debug.LogError("Invalid Item key provided: " + key);
            }
            return null;
        }
        return items[key];
    }

    /// <summary>
    /// Returns a new list on each call, filtered by type.
    /// </summary>
    public List<Item> GetItemsOfType(ItemType type)
    {
        return items.Values.Where(x => x.type == type).ToList();
    }

    public Treasure GetTreasure(string key, bool showError = true)
    {
        if (!treasure.ContainsKey(key))
        {
            if (showError)
            {
                Debug.LogError("Invalid Treasure key provided: " + key);
            }
            return null;
        }
        return treasure[key];
    }


    /// <summary>
    /// Walks every item, casts those typed Clothing to ClothingItem, and keeps those of the
    /// requested clothing type whose body restriction is unset or equals typeRestriction. The cast
    /// expects every Clothing-typed entry to be a ClothingItem.
    /// </summary>
    public List<ClothingItem> GetClothingItemsOfType(ClothingType type, BodyType typeRestriction)
    {
        List<ClothingItem> returnItems = new List<ClothingItem>();

        foreach(KeyValuePair<string, Item> item in this.items)
        {
            if(item.Value.type == ItemType.Clothing)
            {
                ClothingItem clothingItem = (ClothingItem)item.Value;

                if(clothingItem.clothingType == type)
                {
                    if(!clothingItem.bodyRestriction.HasValue || clothingItem.bodyRestriction == typeRestriction)
                    {
                        returnItems.Add(clothingItem);
                    }
                }
            }
        }

        return returnItems;
    }

    /// <summary>
    /// Random.Range with integers excludes its maximum, so test falls between 0 and Count-1, and
    /// the loop walks the table to that position. With an empty table, Range(0, 0) returns 0, the
    /// loop never runs, and null is returned.
    /// </summary>
    public Treasure GetRandomTreasure()
    {
        int test = UnityEngine.Random.Range(0, treasure.Count);
        int counter = 0;
        foreach(KeyValuePair<string, Treasure> kvp in treasure)
        {
            if(counter == test)
            {
                return kvp.Value;
            }
            counter++;
        }

        return null;
    }

    /// <summary>
    /// Same walk as GetRandomTreasure, over every entry in items, including Internal placeholders.
    /// </summary>
    public Item GetRandomItem()
    {
        int test = UnityEngine.Random.Range(0, items.Count);
        int counter = 0;
        foreach(KeyValuePair<string, Item> kvp in items)
        {
            if(counter == test)
            {
                return kvp.Value;
            }
            counter++;
        }
        
        return null;
    }

    /// <summary>
    /// When the exact name is missing, every "-Main Room" in the name is removed and the lookup
    /// retried, e.g. "Park-Main Room" becomes "Park". If that fails too, all room keys are logged
    /// before the error.
    /// </summary>
    public Room GetRoom(string name)
    {
        if (!rooms.ContainsKey(name))
        {
            //if there's no room, check if removing "-Main Room" from the end gets us a room
            string adjustedName = name.Replace("-Main Room", string.Empty);
            if (rooms.ContainsKey(adjustedName))
            {
                return rooms[adjustedName];
            }

            foreach (KeyValuePair<string, Room> kvp in rooms)
            {
                Debug.Log(kvp.Key);
            }
            Debug.LogError("Invalid Room name: " + name);
            return null;
        }
        return rooms[name];
    }
    
    /// <summary>
    /// True when an item exists under the room's full name. LoadRooms registers such an item for
    /// every room it reads from the CSV.
    /// </summary>
    public bool RoomHasAccessQuest(Room room)
    {
       return items.ContainsKey(room.GetFullName());
    }
    
    /// <summary>
    /// The number of leveling rows, which equals the highest level when rows run from 1 without
    /// gaps.
    /// </summary>
    public int getMaxLevel()
    {
        return levelingInfoList.Count;
    }
    
    /// <summary>
    /// Levels are 1-based: level 1 reads index 0. Levels below 1 or above the row count log an
    /// error and return null.
    /// </summary>
    public LevelingInfo GetLevelingInfo(int level)
    {
        int index = level - 1;
        if(index < 0 || index >= levelingInfoList.Count)
        {
            Debug.LogError("Invalid level provided: " + level);
            return null;
        }
        return levelingInfoList[index];
    }
    
    /// <summary>
    /// Looks up by full character name. The error lists every known name, to help find the intended
    /// one.
    /// </summary>
    public Character GetCharacterInstance(string name, bool showError = true)
    {
        if(!characters.ContainsKey(name))
        {
            if(showError)
            {
                string characterOptions = string.Join(", ", characters.Keys.ToArray<string>());
                Debug.LogError("Invalid character name provided: " + name + "try pickking from:\n" + characterOptions);
            }
            return null;
        }
        return characters[name];
    }
    
    /// <summary>
    /// Looks up by base name in baseCharacters and returns the first character loaded with that
    /// base name.
    /// </summary>
    public BaseCharacter GetCharacter(string baseName, bool showError = true)
    {
        if(!baseCharacters.ContainsKey(baseName))
        {
            if (showError)
            {
                Debug.LogError("Invalid character name provided: " + baseName);
            }
            return null;
        }
        return baseCharacters[baseName];
    }
    
    /// <summary>
    /// A new list of the full names, so callers may change it freely.
    /// </summary>
    public List<string> GetCharacterNames()
    {
        return new List<string>(characters.Keys);
    }
    
    /// <summary>
    /// An item counts as purchasable when it has either a coin cost or a gem cost.
    /// </summary>
    public bool HasPurchaseableItemOfType(ItemType type)
    {
        foreach (KeyValuePair<string, Item> item in items)
        {
            if (item.Value.type == type && (item.Value.coinCost != null || item.Value.gemCost != null))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Specials are priced items whose store status is anything other than None.
    /// </summary>
    public List<Item> GetItemsOnSpecial()
    {
        List<Item> specialItems = new List<Item>();
        foreach (KeyValuePair<string, Item> item in items)
        {
            if ((item.Value.storeStatus != StoreStatus.None) && (item.Value.coinCost != null || item.Value.gemCost != null))
            {
                specialItems.Add(item.Value);
            }
        }

        return specialItems;
    }

    /// <summary>
    /// Each row is one step of an achievement group: column 1 is the group id and column 5 the
    /// 1-based step. For example rows (id 7, group 3, step 1) and (id 8, group 3, step 2) place 7
    /// in steps[0] and 8 in steps[1] of group 3.
    /// </summary>
    void LoadAchievements(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        while (csv.ReadNextRecord())
        {
            Achievement newAchievement = new Achievement();
            newAchievement.id = System.Convert.ToInt32(csv[0]);
            newAchievement.achievementID = System.Convert.ToInt32(csv[1]);
            newAchievement.name = csv[2];
            newAchievement.description = csv[3];
            newAchievement.targetAmount = System.Convert.ToInt32(csv[4]);
            newAchievement.stepNum = System.Convert.ToInt32(csv[5]);
            newAchievement.reward = items[csv[6]];
            achievements.Add(newAchievement.id, newAchievement);

            if (!achievementGroups.ContainsKey(newAchievement.achievementID))
            {
                AchievementGroup newAchGroup = new AchievementGroup();
                newAchGroup.id = newAchievement.achievementID;
                newAchGroup.currentStepNum = 1;
                newAchGroup.completed = false;
                achievementGroups.Add(newAchGroup.id, newAchGroup);
            }

            // A group is created on its first row, starting at step 1 and not completed. Step
            // numbers must fit the group's steps array.
            achievementGroups[newAchievement.achievementID].steps[newAchievement.stepNum - 1] = newAchievement;
        }
    }

    /// <summary>
    /// One reward per day number, with optional item and artifact rewards and coin and gem amounts
    /// that default to 0 when blank. Add throws on a repeated day.
    /// </summary>
    void LoadDailyRewards(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            DailyReward newReward = new DailyReward();
            newReward.dayNumber = int.Parse(csv[0]);
            if (!string.IsNullOrEmpty(csv[1]))
            {
                if (this.items.ContainsKey(csv[1]))
                {
                    newReward.itemReward = this.items[csv[1]];
                }
                else
                {
                    Debug.LogError("Reward #" + newReward.dayNumber + " referencing invalid item: " + csv[1]);
                }
            }
            if (!string.IsNullOrEmpty(csv[2]))
            {
                if (this.items.ContainsKey(csv[2]))
                {
                    newReward.artifactReward = this.items[csv[2]];
                }
                else
                {
                    Debug.LogError("Reward #" + newReward.dayNumber + " referencing invalid item: " + csv[2]);
                }
            }
            newReward.coinReward = !string.IsNullOrEmpty(csv[3]) ? int.Parse(csv[3]) : 0;
            newReward.gemReward = !string.IsNullOrEmpty(csv[4]) ? int.Parse(csv[4]) : 0;

            rewards.Add(newReward.dayNumber, newReward);
        }
    }

    public Item GetItemReward(int day)
    {
        return GetDailyReward(day).itemReward;
    }

    /// <summary>
    /// Maps a day onto a 125-day cycle, then rounds up to the next multiple of 25. For example day
    /// 30 gives 30/25 = 1.2, rounded up to 2, so day 50; day 125 or 250 gives 125; day 1 gives 25.
    /// </summary>
    public Item GetNextArtifactReward(int day)
    { 
        day = day % 125 == 0 ? 125 : day % 125;
        day = (int)System.Math.Ceiling((double) (day / 25f)) * 25;
        return GetDailyReward(day).artifactReward;
    }

    public string GetDailyNews()
    {
        return dailyNews;
    }
    
    public string GetDailyNewsTitle()
    {
        return dailyNewsTitle;
    }

    /// <summary>
    /// An unknown day logs an error and returns an empty DailyReward rather than null, so the two
    /// reward getters above can read its fields without a null check.
    /// </summary>
    public DailyReward GetDailyReward(int day)
    {
        if (rewards.ContainsKey(day))
        {
            return rewards[day];
        }

        Debug.LogError("Reward for day " + day + " not found.");
        return new DailyReward();
    }

    /// <summary>
    /// One row per fae type. Columns 1 to 5 hold the comma-separated power names for levels 1, 2,
    /// 5, 10 and 15. A blank column gives a list with one empty name, and Add throws on a repeated
    /// type.
    /// </summary>
    void LoadFaePowerAvailabilities(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            FaePowerAvailability newFaePowerAvailability = new FaePowerAvailability();
            newFaePowerAvailability.type = (FaeType)System.Enum.Parse(typeof(FaeType), csv[0]);
            newFaePowerAvailability.level01Powers = new List<string>(from x in csv[1].Split(',') select x.Trim());
            newFaePowerAvailability.level02Powers = new List<string>(from x in csv[2].Split(',') select x.Trim());
            newFaePowerAvailability.level05Powers = new List<string>(from x in csv[3].Split(',') select x.Trim());
            newFaePowerAvailability.level10Powers = new List<string>(from x in csv[4].Split(',') select x.Trim());
            newFaePowerAvailability.level15Powers = new List<string>(from x in csv[5].Split(',') select x.Trim());
            faePowerAvailabilities.Add(newFaePowerAvailability.type, newFaePowerAvailability);
        }
    }

    /// <summary>
    /// Each row is one level of one power. A blank cost becomes 0, and the other numeric columns
    /// are required.
    /// </summary>
    void LoadFaePowerSpecs(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            FaePowerSpec spec = new FaePowerSpec();
            spec.power = csv[0];
            spec.level = int.Parse(csv[1]);
            spec.parameter = double.Parse(csv[2]);
            spec.cost = string.IsNullOrEmpty(csv[3]) ? 0 : int.Parse(csv[3]);
            spec.recharge = int.Parse(csv[4]);
            spec.description = csv[5];
            spec.shortDescription = csv[6];
            
            faePowerSpecs.AddSpec(spec);
        }
    }

    /// <summary>
    /// Each row gives an ally power for a fae type from a minimum level on. The bonus is optional
    /// and a blank cost becomes 0.
    /// </summary>
    void LoadAllyFaePowerSpecs(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);

        while (csv.ReadNextRecord())
        {
            AllyFaePower allyFaePower = new AllyFaePower();
            allyFaePower.type = (FaeType)System.Enum.Parse(typeof(FaeType), csv[0]);
            allyFaePower.minLevel = int.Parse(csv[1]);
            allyFaePower.power = csv[2];
            if (!string.IsNullOrEmpty(csv[3]))
            {
                allyFaePower.bonus = (BonusType)System.Enum.Parse(typeof(BonusType), csv[3]);
            }
            allyFaePower.parameter = double.Parse(csv[4]);
            allyFaePower.recharge = int.Parse(csv[5]);
            allyFaePower.cost = string.IsNullOrEmpty(csv[6]) ? 0 : int.Parse(csv[6]);
            
            allyFaePowers.AddAllyFaePower(allyFaePower);
        }
    }

    public Achievement GetAchievement(int id)
    {
        if(!achievements.ContainsKey(id))
        {
            Debug.LogError("Undefined achievement requested with ID: " + id);
            return null;
        }
        return achievements[id];
    }

    /// <summary>
    /// Linear scan by display name; the first match in dictionary order wins.
    /// </summary>
    public Achievement GetAchievement(string name)
    {
        foreach(Achievement achievement in achievements.Values)
        {
            if (achievement.name == name)
            {
                return achievement;
            }
        }
        Debug.LogError("Undefined achievement requested with name: " + name);
        return null;
    }
    public List<Achievement> GetAllAchievements()
    {
        return new List<Achievement>(achievements.Values);
    }

    /// <summary>
    /// Steps are 1-based, so step 1 reads steps[0]. An empty slot or an unknown group logs an error
    /// and returns null.
    /// </summary>
    public Achievement GetAchievement(int achievementID, int step)
    {
        AchievementGroup achGroup = GetAchievementGroup(achievementID);
        if (achGroup != null)
        {
            Achievement ach = achGroup.steps[step - 1];
            if (ach != null)
            {
                return ach;
            }
        }
        Debug.LogError("Undefined achievement requested, achievement #" + achievementID + "-" + step);
        return null;
    }

    public AchievementGroup GetAchievementGroup(int achievementID)
    {
        if(!achievementGroups.ContainsKey(achievementID))
        {
            Debug.LogError("Undefined achievement requested with Achievement ID: " + achievementID);
            return null;
        }
        return achievementGroups[achievementID];
    }
    
    /// <summary>
    /// Reads the conversation file as a flat series of rows. A row with column 0 starts a new
    /// conversation, a row with column 9 (speaker) starts a new step, and a row with column 12 adds
    /// a question to the current step; one row can do all three. A conversation is stored only if
    /// none of its rows raised an error, and each stored conversation gets an Internal item under
    /// its identifier.
    /// </summary>
    void LoadConversations(string definition)
    {
        CsvReader csv = new CsvReader(new System.IO.StringReader(definition), true, ',', '"', '"', '#', ValueTrimmingOptions.All);
        
        // Counts data rows from 1, not counting the header or '#' comment rows. It is used in
        // error messages and for each conversation's start and end lines.
        int lineNumber = 1;
        bool hasError = false;

        Questioning tempQuestioning = null;
        QuestioningStep tempQuestioningStep = null;
        QuestioningOption tempQuestion = null;
        while (csv.ReadNextRecord())
        {
            // Before starting the next conversation, the previous one is finished: its pending
            // step is added and its end line is set to the row before this one.
            if (csv[0] != string.Empty)
            {
                if (tempQuestioning != null && !hasError)
                {
                    if (tempQuestioningStep != null)
                    {
                        tempQuestioning.questioningSeries.Add(tempQuestioningStep.identifier, tempQuestioningStep);
                        tempQuestioning.questioningList.Add(tempQuestioningStep);
                        tempQuestioningStep = null;
                    }
                    tempQuestioning.endLine = lineNumber - 1;
                    conversations.Add(tempQuestioning.identifier, tempQuestioning);
                }
                tempQuestioning = new Questioning();
                hasError = false;
                tempQuestioning.identifier = csv[0];
                tempQuestioning.musicTrack = string.IsNullOrEmpty(csv[6]) ? "Error" : csv[6];
                tempQuestioning.startLine = lineNumber;
                tempQuestioning.character = csv[4];
                if (!validateCharacterName(tempQuestioning.character))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Character is not a valid character, found value is \"" + csv[4] + "\"");
                    }
                    
                }
                // A blank character column leaves myChar unset. Otherwise the base-name lookup
                // logs unknown names only when printErrorsForConversation is set.
                if(tempQuestioning.character != string.Empty)
                {
                    tempQuestioning.myChar = GetCharacter(tempQuestioning.character, printErrorsForConversation);
                }
                // The location must be a full location name; otherwise the whole conversation is
                // marked as failed.
                tempQuestioning.location = csv[5];
                if (!this.locations.ContainsKey(tempQuestioning.location))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Location is not a valid location, found value is \"" + csv[5] + "\"");
                    }
                }
            }
            // A new speaker closes the previous step, adding it to the current conversation by
            // identifier and in order, before starting the next step.
            if (csv[9] != string.Empty)
            {
                if (tempQuestioningStep != null)
                {
                    tempQuestioning.questioningSeries.Add(tempQuestioningStep.identifier, tempQuestioningStep);
                    tempQuestioning.questioningList.Add(tempQuestioningStep);
                }
                tempQuestioningStep = new QuestioningStep();
                // The step identifier comes from column 8 and must be an integer; it keys
                // questioningSeries, so Add throws on a repeat within one conversation.
                if (!int.TryParse(csv[8], out tempQuestioningStep.identifier))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Speech Option is not an integer, found value is \"" + csv[8] + "\"");
                    }
                    
                }
                tempQuestioningStep.speaker = csv[9];
                if (!validateSpeaker(tempQuestioningStep.speaker))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Speaker is not a valid person to talk to, found value is \"" + csv[4] + "\"");
                    }
                }
                if (tempQuestioningStep.speaker != string.Empty)
                {
                    tempQuestioningStep.myChar = GetCharacter(tempQuestioningStep.speaker);
                }
                // The expression is kept as text but must name an Expression member exactly.
                tempQuestioningStep.expression = csv[10];
                if (!System.Enum.IsDefined(typeof(Expression), tempQuestioningStep.expression))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Expression is not a valid expression, found value is \"" + csv[10] + "\"");
                    }
                }
                tempQuestioningStep.response = csv[11];
                if (tempQuestioningStep.response == null || tempQuestioningStep.response == string.Empty)
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Response is missing");
                    }
                }
            }
            // Questions attach to the most recent step, so a question row needs a step row before
            // it.
            if (csv[12] != string.Empty)
            {
                tempQuestion = new QuestioningOption();
                tempQuestion.question = csv[12];
                if (tempQuestion.question == null || tempQuestion.question == string.Empty)
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Question is missing");
                    }
                }
                tempQuestion.result = csv[13];
                if (tempQuestion.result == null || tempQuestion.result == string.Empty)
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Result is missing");
                    }
                }
                tempQuestion.bribe = csv[14];
                if (!isValidItemString(tempQuestion.bribe))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Bribe is not a valid item reference, found value is \"" + tempQuestion.bribe + "\"");
                    }
                }
                tempQuestion.warmTouch = csv[15];
                if (!isValidItemString(tempQuestion.warmTouch))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Bribe is not a valid item reference, found value is \"" + tempQuestion.bribe + "\"");
                    }
                }
                // The reward column is stored on the conversation, not the question, so the last
                // question row with a reward sets it.
                tempQuestioning.reward = csv[16];
                if (!isValidItemString(tempQuestioning.reward))
                {
                    hasError = true;
                    if (printErrorsForConversation)
                    {
                        Debug.LogError("Error on line number " + lineNumber + " of the Questionings File, the Reward is not a valid item reference, found value is \"" + tempQuestioning.reward + "\"");
                    }
                }
                
                tempQuestioningStep.questions.Add(tempQuestion);
            }
            lineNumber++;
        }
        // The last conversation has no following start row to finish it, so it is finished here by
        // the same rules, except that its end line is not set.
        if (tempQuestioning != null && !hasError)
        {
            if (tempQuestioningStep != null)
            {
                tempQuestioning.questioningSeries.Add(tempQuestioningStep.identifier, tempQuestioningStep);
                tempQuestioning.questioningList.Add(tempQuestioningStep);
            }
            conversations.Add(tempQuestioning.identifier, tempQuestioning);
        }

        // Add throws if a conversation identifier is already used as an item name.
        foreach (Questioning interrogationLine in conversations.Values)
        {
            Item item = new Item();
            item.name = interrogationLine.identifier;
            item.type = ItemType.Internal;
            this.items.Add(item.name, item);
        }
    }
    
    public Questioning GetQuestioning(string questioningName)
    {
        if(!conversations.ContainsKey(questioningName))
        {
            Debug.LogError("Invalid interrogation name provided: " + questioningName);
            return null;
        }
        return conversations[questioningName];
    }
    
    private bool validateCharacterName(string testName)
    {
        return true;
    }
    private bool validateSpeaker(string testName)
    {
        return ((testName == "PC") || validateCharacterName(testName));
    }
    
    private bool isValidItemString(string testValue)
    {
        return true;
    }
    
    public bool isValidItem(String itemName)
    {
        return true;
    }

    /// <summary>
    /// Shape of one manifest entry. The field names must match the JSON keys for LitJson to fill
    /// them; file_name is used to build the local path and pick the definition kind.
    /// </summary>
    private class DefinitionInfo
    {
        public string md5 = string.Empty;
        public string url = string.Empty;
        public string file_name = string.Empty;
    }

    /// <summary>
    /// Forwards to the specs table loaded from the power levels file.
    /// </summary>
    public FaePowerSpec GetFaePowerSpec(string power, int level)
    {
        return faePowerSpecs.GetSpec(power, level);
    }

    public FaePowerAvailability GetFaePowerAvailability(FaeType type)
    {
        return faePowerAvailabilities[type];
    }

    /// <summary>
    /// Reads the lists of the type's availability row; an unknown type throws KeyNotFoundException.
    /// </summary>
    public List<string> GetFaePowerAvailabilityAtLevel(FaeType type, int level)
    {
        return faePowerAvailabilities[type].getPowersForLevel(level);
    }

    /// <summary>
    /// Forwards to the ally power table filled by LoadAllyFaePowerSpecs.
    /// </summary>
    public AllyFaePower GetAllyFaePower(FaeType type, int allyLevel)
    {
        return allyFaePowers.GetAllyFaePower(type, allyLevel);
    }

    public IEnumerable<FaeType> GetSpecifiedAllyTypes()
    {
        return allyFaePowers.GetSpecifiedFaeTypes();
    }

    /// <summary>
    /// Takes a string: "SampleDisplayString" and returns the display adjusted version: "Sample Display String"
    /// </summary>
    /// <returns>The string display.</returns>
    /// <param name="idString">Identifier string.</param>
    public static string IdentifierStringToDisplayName(string idString)
    {
        List<string> idStringList = new List<string>();
        char[] capitals = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        int currentIdx = 0;
        int pastIdx = 0;
        // Caps the loop at 1000 pieces.
        int max_times = 1000;

        while(currentIdx >= 0 && max_times-- > 0)
        {
            // Searches for the next capital letter at least one character past the current piece's
            // start, so the first character never splits a piece. In "SampleDisplayString" the
            // first search finds 'D' at index 6, giving "Sample".
            currentIdx = idString.IndexOfAny(capitals, (int) Mathf.Max(1,pastIdx + 1));
            if(currentIdx > 0 && currentIdx > pastIdx)
            {
                idStringList.Add(idString.Substring(pastIdx, currentIdx - pastIdx));
            }
            else
            {
                // No further capital: the rest of the string is the last piece. Here that is
                // "String", and the result is "Sample Display String".
                idStringList.Add(idString.Substring(pastIdx));
                currentIdx = -1;
            }
            pastIdx = currentIdx;
        }

        return string.Join(" ", idStringList.ToArray());
    }
}
#endregion // PUBLIC_INTERFACE
