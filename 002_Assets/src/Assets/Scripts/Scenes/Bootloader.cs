// Written for the missing Bootloader from its callers: the start object that carries the managers and hands the boot on.
using UnityEngine;

public class Bootloader : MonoBehaviour
{
	private static Bootloader instance;

	public const string SPLASH_SCENE = "SplashScreen";
	public const string MAIN_MENU_SCENE = "MainMenu";
	public const string CHARACTER_SELECT_SCENE = "CharacterSelector";
	public const string FIRST_AREA = "Dal Riata";

	// Managers that live for the whole game on this object, in Awake order.
	private static readonly string[] MANAGERS = new string[]
	{
		"WebRequestManager", "TimeManager", "SceneManager", "CheatManager", "LGW3IManager",
		"AccountStateManager", "PlayerStateManager", "PlayerManager", "DefinitionLoader",
		"QuestManager", "AllyManager", "InventoryManager", "CharacterManager", "TutorialManager",
		"GiftManager", "HallOfFameManager", "RequestList", "StoreManager", "SearchManager",
		"WebMessenger", "NotificationHandler", "RateThisApp", "SoundManager", "GUIController",
		"PopupManager", "FriendsManager", "ChatManager", "AchievementSystem", "ResourcesManifest",
		"FaeBoostManager", "DailyRewardManager", "DailyNewsManager", "ApprehensionManager",
		"RewardExplosionManager", "PositionManager", "TapWatcher", "VELTAVIK.UnityVeltavikPlugin"
	};

	public float ORTHO_SIZE_PHONE_MENU = 300f;
	public float ORTHO_SIZE_PHONE_GAME = 320f;

	public string versionString = "1.0";
	public bool useDevelopmentUserEmail = false;
	public string developmentUserEmail = string.Empty;
	public bool skipCharacterCreation = false;
	public TextMesh assignmentNum;

	private bool gotObb;
	private bool splashComplete;
	private bool earlyDefinitionsLoaded;
	private bool accountStateLoaded;
	private bool mainMenuLoaded;

	public static Bootloader Instance
	{
		get { return instance; }
	}

	public bool GotObb
	{
		get { return gotObb; }
	}

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		Debug.Log("Bootloader: starting version " + versionString);

		if (assignmentNum == null)
		{
			GameObject label = new GameObject("assignmentNum");
			label.transform.parent = transform;
			assignmentNum = label.AddComponent<TextMesh>();
		}

		foreach (string managerName in MANAGERS)
		{
			System.Type managerType = System.Type.GetType(managerName);
			if (managerType == null)
			{
				Debug.LogWarning("Bootloader: no class " + managerName + " in this build");
			}
			else if (managerType == typeof(StoreManager))
			{
				// StoreManager ends its own object when a redemption fails: a child of this one, still reached by BroadcastMessage.
				GameObject store = new GameObject(managerName);
				store.transform.parent = transform;
				store.AddComponent(managerType);
			}
			else if (GetComponent(managerType) == null)
			{
				gameObject.AddComponent(managerType);
			}
		}
		Debug.Log("Bootloader: managers added, guest sign-in and server time start");
	}

	void Start()
	{
		// The game data ships with the player: there is no expansion file to fetch.
		gotObb = true;
		Debug.Log("Bootloader: showing the splash");
		SceneManager.Instance.OnLoadScene(SPLASH_SCENE, false);
	}

	public bool IsPhone()
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
		float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
		return inches < 6f;
	}

	private void OnAccountStateLoaded()
	{
		Debug.Log("Bootloader: account state loaded");
		accountStateLoaded = true;
		TryMainMenu();
	}

	private void OnEarlyDefinitionsLoaded()
	{
		Debug.Log("Bootloader: early definitions loaded");
		earlyDefinitionsLoaded = true;
		TryMainMenu();
	}

	private void OnSplashScreensComplete()
	{
		if (splashComplete)
		{
			return;
		}
		Debug.Log("Bootloader: splash complete");
		splashComplete = true;
		TryMainMenu();
	}

	private void TryMainMenu()
	{
		if (mainMenuLoaded || !splashComplete || !earlyDefinitionsLoaded || !accountStateLoaded)
		{
			return;
		}
		mainMenuLoaded = true;
		Debug.Log("Bootloader: loading the main menu");
		SceneManager.Instance.OnLoadScene(MAIN_MENU_SCENE);
	}

	private void OnStateLoaded()
	{
		Debug.Log("Bootloader: player state loaded for character " + PlayerManager.Instance.CharacterID);
		// Receipts saved in this character's state and not yet redeemed are sent again.
		StoreManager.Instance.CheckPendingTransactions();
	}

	private void OnDefinitionsLoaded()
	{
		Debug.Log("Bootloader: definitions loaded");
	}

	// TutorialManager reads the saved step on OnDefinitionsLoaded, after this component: go on once it has.
	private void OnTutorialManagerLoaded()
	{
		if (Application.loadedLevelName == CHARACTER_SELECT_SCENE)
		{
			DoTutorialDrivenLoading();
		}
	}

	public void DoTutorialDrivenLoading()
	{
		// Retry on the offline error before the start has finished: the start runs again from the guest sign-in.
		if (!earlyDefinitionsLoaded || !accountStateLoaded)
		{
			Debug.Log("Bootloader: the start has not finished, signing in again");
			TimeManager.Instance.UpdateServerTime();
			PlayerManager.Instance.StartCoroutine("DoLogin");
			return;
		}

		if (PlayerManager.Instance.CharacterID < 0)
		{
			Debug.Log("Bootloader: no character chosen, loading " + CHARACTER_SELECT_SCENE);
			SceneManager.Instance.OnLoadScene(CHARACTER_SELECT_SCENE, true);
			return;
		}

		TutorialStep step = TutorialManager.Instance.CurrentTutorialStep;
		string area = FIRST_AREA;
		if (step >= TutorialStep.After)
		{
			area = PlayerStateManager.Instance.GetEntry("LAST_TD_VISITED", FIRST_AREA);
		}
		Debug.Log("Bootloader: tutorial step " + step + ", loading " + area);
		SceneManager.Instance.OnLoadScene(area, true, true, false);
	}

	public void PlayVideo(string videoName)
	{
		Debug.Log("Bootloader: video " + videoName + " (no video player on this platform)");
	}
}
