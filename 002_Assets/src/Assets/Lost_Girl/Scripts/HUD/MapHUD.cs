/*
 * Runs the map-screen HUD: it fills the player stat bars, shows a vertical stack of notification
 * icons, and routes HUD button clicks to menus and scenes. OnSceneLoaded resets the stack and
 * starts four endless polling coroutines; each one adds or removes its own indicator and then
 * calls updateNotificationTransforms. That rebuilds the ordered transform list which LateUpdate
 * eases into place. Fae-power and ally indicators are suppressed by a sum-of-timestamps hash: the
 * hash is only committed and saved to PlayerStateManager when the player opens the menu from the
 * indicator. Buttons stay inert until OnSceneFadedIn runs.
 */
using UnityEngine;
using static SocialNetworking;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using VELTAVIK;

public class MapHUD : HUDBase
{
	public Renderer titleBar;
	public Transform questNotificationRoot;
	public GameObject questNotificationPrefab;
	public GameObject portaitMountPoint;
	/// <summary>
	/// At most one instance each of the friend, fae-power and ally indicators exists; null means
	/// the indicator is not shown.
	/// </summary>
	GameObject friendNotification;
	GameObject faePowerNotification;
	GameObject allyNotification;
	/// <summary>
	/// Hashes the player has already acknowledged; they are loaded from PlayerStateManager in
	/// OnSceneLoaded and written back when an indicator is used.
	/// </summary>
	int lastAlliesHash;
	int lastPowersHash;
	/// <summary>
	/// Hashes seen by the latest poll; they only become the acknowledged values when the matching
	/// menu action runs.
	/// </summary>
	int pendingAlliesHash;
	int pendingPowersHash;
	
	List<AssignmentNotification> activeNotifications = new List<AssignmentNotification>();
	/// <summary>
	/// Display order of every notification: assignments first, then chat invites, then the friend,
	/// fae-power and ally indicators. LateUpdate positions items by their index in this list.
	/// </summary>
	protected List<Transform> activeNotificationTransforms = new List<Transform>();
	List<ChatNotification> activeChatNotifications = new List<ChatNotification>();
	
	/// <summary>
	/// Vertical gap in local units; item i eases toward y = -85 * i.
	/// </summary>
	protected float notificationSpacing	 = 85.0f;
	float notificationMoveSpeed = 5.0f;
	
	#region Player Info Updates
	public TextMesh levelDisplay;
	public TextMesh energyDisplay;
	public TextMesh regenDisplay;
	public TextMesh coinsDisplay;
	public TextMesh gemsDisplay;
	public TextProcessor xpDisplay;
	public TextMesh alliesDisplay;
	
	public Renderer xpCharge;
	public Renderer energyCharge;
	public Renderer rechargeCharge;
	public Renderer alliesCharge;
	#endregion
	
	public GUIButton cityButton;
	public GameObject faeBoosterButton;
	
	/// <summary>
	/// Gate checked by OnGUIButtonClicked; set true in OnSceneFadedIn and false in LockHUD.
	/// </summary>
	bool enableButtons = false;
	
	
	
	// Initialize HUD
	void OnSceneLoaded()
	{	
		// Reset notifications
		clearNotifications();
		
		// The "0" default means a first run has acknowledged nothing, so any non-zero hash shows
		// an indicator.
		lastAlliesHash = int.Parse( PlayerStateManager.Instance.GetEntry("LAST_ALLIES_HASH", "0" ) );
		lastPowersHash = int.Parse( PlayerStateManager.Instance.GetEntry("LAST_POWERS_HASH", "0" ) );
		
		// The title texture is looked up by the loaded scene's name under HUD/AreaTitles.
		titleBar.material.mainTexture = Resources.Load("HUD/AreaTitles/" + Application.loadedLevelName) as Texture2D;
		
		//City button
		cityButton.gameObject.SetActiveRecursively(true);
		
		// The city button checks run in order, so a later check overrides an earlier one: it is
		// hidden in The City, during lockdown or before the tutorial step.
		if(Application.loadedLevelName == "The City" || QuestManager.Instance.Lockdown)
		{
			cityButton.gameObject.SetActiveRecursively(false);
		}
		//disable the city button if the player is not at the minimum tutorial step
		if(TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.FifteenthLeaveVictoriaDial)
		{
			cityButton.gameObject.SetActiveRecursively(false);
		}
		// This check runs last, so it re-shows the button even in The City or during lockdown,
		// when the tutorial step and assignment 12 match.
		if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.TwelfthCityButtonBlocker && DefinitionLoader.Instance.GetAssignment(12).status == QuestStatus.Accepted)
		{
			cityButton.gameObject.SetActiveRecursively(true);
		}

		//Set the character portrait, ensure we are the correct size
		GameObject charGO = CharacterManager.GetAvatar(CharacterManager.Instance.PlayerConfiguration);
		// Position is set before parenting, and scale is reset after parenting, so the avatar
		// lands on the mount at unit local scale.
		charGO.transform.position = portaitMountPoint.transform.position;
		charGO.transform.parent = portaitMountPoint.transform;
		charGO.transform.localScale = Vector3.one;
		
		//startup player info
		OnUpdatePlayerInfo();
		
		//rate my app
		RateThisApp.Instance.BegForRatings();
		
		//Begin polling for chat statuses
		StartCoroutine("PollChatStatuses");
		StartCoroutine("PollFriendRewards");
		StartCoroutine("PollFaePowers");
		StartCoroutine("PollAllies");
		
		// The free gems button is removed unless the offer wall is enabled and the tutorial is
		// past the city step.
		GameObject free_gems_btn = GameObject.Find("btn_freeGems");
		
		if(free_gems_btn != null)
		{
			if(!LGW3IManager.Instance.shouldShowW3IStuff || TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.FifteenthLeaveVictoriaDial)
			{
				Destroy(free_gems_btn);
			}
		}
		
		GameObject cheat_btn = GameObject.Find("btn_cheat");
		
		if(cheat_btn != null && !CheatManager.Instance.mapHudCheatMenu) {
			Destroy(cheat_btn);
		}
		
		if(!FaeBoostManager.Instance.DisplayButton())
		{
			Destroy(faeBoosterButton);
		}
	}
	
	/// <summary>
	/// Opens the private chat request popup for the invite's character, passing this HUD object and
	/// the invite's private flag.
	/// </summary>
	void OnAttemptOneOnOne(ChatNotification sender)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load("Menus/ChatMenu/PrivateChatRequest"));
		ChatRequestPopup crp = go.GetComponent<ChatRequestPopup>();
		crp.InitializeChatRequest(this.gameObject, sender.myCharacterId, sender.isPrivateChat);
	}
	
	/// <summary>
	/// Keeps the city button in step with the lockdown flag. In The City or before the tutorial
	/// step, it returns and leaves the button unchanged.
	/// </summary>
	public void OnLockdown()
	{
		if(Application.loadedLevelName == "The City" || TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.FifteenthLeaveVictoriaDial)
		{
			return;
		}
		else
		{
			cityButton.gameObject.SetActiveRecursively(!QuestManager.Instance.Lockdown);
		}
	}
	
	void OnSceneFadedIn()
	{
		initializeAssignmentNotifications();
		enableButtons = true;
	}
		
	public void LockHUD()
	{
		enableButtons = false;
	}
	
	/// <summary>
	/// Refreshes every stat text and bar from CharacterManager, PlayerManager and AllyManager. The
	/// bars fill by shifting the texture's horizontal offset in proportion to the value.
	/// </summary>
	public void OnUpdatePlayerInfo()
	{
		// the lobby chat HUD shows no player info
		if(GetType() == typeof(LobbyChatHUD))
			return;
		
		var character = CharacterManager.Instance;
		var player = PlayerManager.Instance;
		
		levelDisplay.text = player.CurrentLevel.ToString();
		
		xpDisplay.OnSetText(string.Format("{0:#,0} / {1:#,0}", character.CurrentXP, character.GetXPNeededForNextLevel()));
		// The XP ratio is scaled to an offset range of 0 to 0.5; for example, 300 of 600 XP gives
		// 0.25.
		xpCharge.material.mainTextureOffset = new Vector2((float)character.CurrentXP / (float)character.GetXPNeededForNextLevel() * 0.5f, 0.0f);
		
		energyDisplay.text = string.Format("{0:#,0} / {1:#,0}", character.CurrentEnergy, character.MaxEnergy);
		// Energy maps to 0.03 to 0.46; for example, 10 of 20 energy gives 0.5 * 0.43 + 0.03 =
		// 0.245.
		energyCharge.material.mainTextureOffset = new Vector2((float)character.CurrentEnergy / (float)character.MaxEnergy * 0.43f + 0.03f, 0.0f);
		
		coinsDisplay.text = string.Format("{0:#,0}", player.Coins);
		gemsDisplay.text = string.Format("{0:#,0}", player.Gems);
		
		alliesDisplay.text = string.Format("{0:#,0} / {1:#,0}", AllyManager.Instance.GetAllyCount(), character.CurrentFriendEnergy);
		alliesCharge.material.mainTextureOffset = new Vector2((float)AllyManager.Instance.GetAllyCount() / (float)character.CurrentFriendEnergy * 0.5f, 0.0f);
	}
	
	/// <summary>
	/// Shows the recharge bar and an m:ss countdown. It returns early if this HUD has no recharge
	/// bar.
	/// </summary>
	public void OnUpdateEnergyTimer(float currTime, float totalTime)
	{
		if(rechargeCharge == null)
			return;
		
		// This subtracts the whole number of completed cycles (integer division), leaving the
		// fraction of the current one. With currTime 15 and totalTime 60: 0.25 - 0 = 0.25, so the
		// offset is 0.125.
		float progress = currTime / totalTime - (int)currTime / (int)totalTime;
		rechargeCharge.material.mainTextureOffset = new Vector2(progress * 0.5f, 0.0f);
		
		int secondsLeft = (int)(totalTime - currTime);
		int seconds = secondsLeft % 60;
		string secondsText = seconds.ToString();
		string minutesText = (secondsLeft / 60).ToString();
		// Zero-pads the seconds, so 65 seconds left shows as "1:05" rather than "1:5".
		if(seconds < 10)
		{
			secondsText = "0" + secondsText;
		}
		regenDisplay.text = minutesText + ":" + secondsText;
	}
	
	#region Assignment Notifications
	void initializeAssignmentNotifications()
	{
		List<Assignment> activeAssignments = QuestManager.Instance.getActiveAssignments();

		// At most seven assignments get icons when the scene fades in; later additions come
		// through OnAddAssignment.
		for( int i = 0; i < Mathf.Min(activeAssignments.Count, 7); i++ )
		{
			OnAddAssignment(activeAssignments[i]);
		}
		
		//Test for when you first login
		if(TutorialManager.Instance.CurrentTutorialStep <= TutorialStep.SecondAssignmentArrow && Application.loadedLevelName == "Dal Riata")
		{
			StartCoroutine(delayedFirstTutorial());
		}
	}
	
	/// <summary>
	/// Spotlights the first assignment icon for the opening tutorial. It needs activeNotifications
	/// to have at least one entry by the time it finishes waiting.
	/// </summary>
	IEnumerator delayedFirstTutorial()
	{
		// Polls once a second until no popup is open and the tutorial has reached
		// SecondAssignmentArrow.
		while(PopupManager.Instance.HasPopups() || TutorialManager.Instance.CurrentTutorialStep < TutorialStep.SecondAssignmentArrow)
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		// reset zoom level
		if(CameraZoomer.Instance != null)
			CameraZoomer.Instance.InstantReset();
				
		GUIController.Instance.IsActive = false;
		
		TutorialManager.Instance.pendingTutorial = true;
		//disable camera dragging
		CameraZoomer.Instance.enabled = false;
		
		yield return new WaitForSeconds(2.0f);
		
		// While a popup is open, the GUI is briefly re-enabled so the player can deal with it, and
		// pendingTutorial is cycled. The loop re-checks every 0.1 seconds before the tutorial
		// spawns.
		while(PopupManager.Instance.HasPopups())
		{
			TutorialManager.Instance.pendingTutorial = false; //tutorial will not show if a popup is there
			GUIController.Instance.IsActive = true;
			TutorialManager.Instance.pendingTutorial = true;
			yield return new WaitForSeconds(0.1f);
		}
		
		GUIController.Instance.IsActive = false;
		TutorialManager.Instance.OnSpawnTutorial(activeNotifications[0].collider.bounds.center, Vector3.one, 180.0f, 0.0f, new Vector3(0.00f, 150.00f,0.00f),"You have been given a new assignment!  As you progress through the game, new jobs will appear on the top-left of the screen.  Tap on the icon to read the details", false, false, false, OneOffTutorials.NoOneOffTutorial,"Trick");
	}
	
	/// <summary>
	/// Destroys every notification object and empties all three lists, so nothing from a previous
	/// scene stays in the stack.
	/// </summary>
	void clearNotifications()
	{
		// NOTIFICATIONS
		foreach(AssignmentNotification aNotif in activeNotifications)
		{
			Destroy(aNotif.gameObject);
		}
		
		foreach(ChatNotification chatNotif in activeChatNotifications)
		{
			Destroy(chatNotif.gameObject);
		}
		
		if(friendNotification != null)
		{
			Destroy(friendNotification);
		}
		
		if(faePowerNotification != null)
		{
			Destroy(faePowerNotification);
		}
		
		if(allyNotification != null)
		{
			Destroy(allyNotification);
		}
		
		activeChatNotifications.Clear();
		activeNotifications.Clear();
		activeNotificationTransforms.Clear();
	}
	
	/// <summary>
	/// Creates an assignment icon under the notification root at its origin; LateUpdate then eases
	/// it into its slot after the assignment icons.
	/// </summary>
	public void OnAddAssignment(Assignment assignment)
	{
		GameObject notifObj = Instantiate(questNotificationPrefab) as GameObject;
		notifObj.transform.parent = questNotificationRoot;
		notifObj.transform.localPosition	= new Vector3(0,0,0);
		notifObj.transform.localEulerAngles = Vector3.zero;
		AssignmentNotification notif 		= notifObj.GetComponent<AssignmentNotification>();		
		notif.OnShowAssignment(assignment);
		activeNotifications.Add(notif);
		updateNotificationTransforms();
		// The collection tutorial starts only for assignment 16 while it is still Available at
		// tutorial step SixteenthCollectionNotification.
		if(TutorialManager.Instance.CurrentTutorialStep == TutorialStep.SixteenthCollectionNotification && assignment.id == 16 && assignment.status == QuestStatus.Available)
		{
			StartCoroutine(CollectionTutorial(notifObj));
		}
	}
	
	/// <summary>
	/// Waits for popups to close and the GUI to be re-locked, then spotlights the collection
	/// notification at 0.8 scale.
	/// </summary>
	IEnumerator CollectionTutorial(GameObject notification)
	{
		// The loop repeats if a popup appears during the one-second pause, so the tutorial only
		// spawns once no popup is open after that pause.
		do
		{
			GUIController.Instance.IsActive = true;
			
			while(PopupManager.Instance.HasPopups())
			{
				yield return new WaitForEndOfFrame();	
			}
			
			GUIController.Instance.IsActive = false;

			yield return new WaitForSeconds(1.0f);
		} while(PopupManager.Instance.HasPopups());
			
		TutorialManager.Instance.OnSpawnTutorial(notification.collider.bounds.center, Vector3.one * 0.8f, 180.0f, 0.0f, new Vector3(0.00f, 150.00f,0.00f),"The Collector has just given you your first Collection Assignment.  Here you can look around the area for the item he asks for, or just buy it directly from him.", false, false, false, OneOffTutorials.NoOneOffTutorial,"Trick");
	}
	
	/// <summary>
	/// Matches by reference to the Assignment object, and removes at most one icon.
	/// </summary>
	public void OnRemoveAssignment(Assignment assignment)
	{
		foreach( AssignmentNotification notif in activeNotifications )
		{
			if(notif.CurrentAssignment == assignment)
			{
				activeNotifications.Remove(notif);
				Destroy(notif.gameObject);
				// Leaving the loop right after Remove is required, because continuing a foreach
				// over a modified List throws.
				break;
			}
		}
		updateNotificationTransforms();
	}
	
	/// <summary>
	/// Rebuilds the ordered list from scratch. Every add or remove of any notification must call
	/// this, or LateUpdate keeps moving stale or destroyed transforms.
	/// </summary>
	void updateNotificationTransforms()
	{
		activeNotificationTransforms.Clear();
		for( int i = 0; i < activeNotifications.Count; i++ )
		{
			activeNotificationTransforms.Add( activeNotifications[i].transform );
		}
		foreach(ChatNotification notif in activeChatNotifications)
		{
			activeNotificationTransforms.Add(notif.transform);
		}
		
		if(friendNotification != null)
		{
			activeNotificationTransforms.Add( friendNotification.transform );
		}
		
		if(faePowerNotification != null)
		{
			activeNotificationTransforms.Add( faePowerNotification.transform );
		}
		
		if(allyNotification != null)
		{
			activeNotificationTransforms.Add( allyNotification.transform );
		}
	}
	
	/// <summary>
	/// Unlike removal, this matches by assignment id, and it updates every icon with that id.
	/// </summary>
	public void AssignmentAccepted(Assignment a)
	{
		foreach(AssignmentNotification notif in activeNotifications)
		{
			if(notif.CurrentAssignment.id == a.id)
			{
				notif.DisableExclamationMark();
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Once a second, adds a chat icon for each private chat invite that has no icon yet. Icons are
	/// never removed here, only by clearNotifications.
	/// </summary>
	IEnumerator PollChatStatuses()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);
			bool transformUpdateNeeded = false;
			foreach(int characterId in ChatManager.Instance.GetPrivateChatInvites().Where(x => !activeChatNotifications.Any(y => y.myCharacterId == x)))
			{
				GameObject newNotification = Instantiate(Resources.Load("HUD/ChatIndicator")) as GameObject;
				newNotification.transform.parent = questNotificationRoot;
				newNotification.transform.localPosition = Vector3.zero;
				newNotification.transform.localRotation = Quaternion.identity;
				ChatNotification cn = newNotification.GetComponent<ChatNotification>();
				cn.OnShowChatInvite(characterId, true);
				activeChatNotifications.Add(cn);
				transformUpdateNeeded = true;
			}
			
			if(transformUpdateNeeded)
				updateNotificationTransforms();
		}
	}
	
	/// <summary>
	/// Every 11 seconds, shows the friend indicator while there are unawarded friends and removes
	/// it once there are none. It passes this object and the name of OnFriendMade to the indicator.
	/// </summary>
	IEnumerator PollFriendRewards()
	{
		while(true)
		{
			if(FriendsManager.Instance.MyUnawardedFriends().Count() > 0)
			{
				if(friendNotification == null)
				{
					friendNotification = Instantiate(Resources.Load("HUD/FriendIndicator")) as GameObject;
					friendNotification.transform.parent = questNotificationRoot;
					friendNotification.transform.localPosition = Vector3.zero;
					friendNotification.transform.localRotation = Quaternion.identity;
					GenericNotification gn = friendNotification.GetComponent<GenericNotification>();
					gn.Initialize(this.gameObject, "OnFriendMade");
					updateNotificationTransforms();
				}
			}
			else
			{
				if(friendNotification != null)
				{
					Destroy(friendNotification);
					friendNotification = null;
					updateNotificationTransforms();
				}
			}
			yield return new WaitForSeconds(11.0f);
		}
	}
	
	/// <summary>
	/// Every 13 seconds, counts fae powers whose recharge has passed and ally Power bonuses that
	/// are due. It sums their timestamps into a hash so that an already acknowledged set does not
	/// re-show the indicator.
	/// </summary>
	IEnumerator PollFaePowers()
	{
		while(true)
		{
			int claimCount = 0;
			List<uint> claimTimes = new List<uint>();
			foreach(var claimData in CharacterManager.Instance.GetAllFaePowerClaimTimes())
			{
				var powerSpec = DefinitionLoader.Instance.GetFaePowerSpec(claimData.faePowerName, CharacterManager.Instance.GetFaePowerLevel(claimData.faePowerName));
				// This is negative once the recharge has elapsed. For example, claim 1000 +
				// recharge 3600 - now 5000 = -400, so the power counts as ready.
				var thisClaimDelta = (long)claimData.claimTime + powerSpec.recharge - TimeManager.Instance.getCurrentServerTime();
				if(thisClaimDelta < 0) 
				{
					claimCount ++;
					claimTimes.Add(claimData.claimTime);
				}				
			}
			foreach(var ally in AllyManager.Instance.GetAllies())
			{
				if(ally.bonus == BonusType.Power)
				{
					var grantTime = ally.TimeUntilPowerGranted();
					if(grantTime < 0) 
					{
						claimCount ++;
						claimTimes.Add(ally.lastGrantTime);
					}				
				}
			}
			// The hash is a plain sum of the uint times cast to int, with unchecked wraparound.
			// For example, times 100 and 250 give 300, and only a change in the set of times
			// changes it.
			var hash = 0;
			foreach(var c in claimTimes)
				hash += (int)c;
			// The indicator is shown only when something is ready and differs from the
			// acknowledged hash; otherwise any existing indicator is removed.
			if(claimCount > 0 && hash != lastPowersHash)
			{
				pendingPowersHash = hash;
				if(faePowerNotification == null)
				{
					faePowerNotification = Instantiate(Resources.Load("HUD/FaePowerIndicator")) as GameObject;
					faePowerNotification.transform.parent = questNotificationRoot;
					faePowerNotification.transform.localPosition = Vector3.zero;
					faePowerNotification.transform.localRotation = Quaternion.identity;
					GenericNotification gn = faePowerNotification.GetComponent<GenericNotification>();
					gn.Initialize(this.gameObject, "OnFaePowerAction");
					updateNotificationTransforms();
				}
			}
			else
			{
				if(faePowerNotification != null)
				{
					Destroy(faePowerNotification);
					faePowerNotification = null;
					updateNotificationTransforms();
				}
			}
			yield return new WaitForSeconds(13.0f);
		}
	}	
	/// <summary>
	/// Every 9 seconds, finds allies whose active time has run out and hashes their start times the
	/// same way as PollFaePowers.
	/// </summary>
	IEnumerator PollAllies()
	{
		while(true)
		{
			int refreshCount = 0;
			CharacterConfiguration avatarConfig = null;
			List<uint> startTimes = new List<uint>();
			foreach(var ally in AllyManager.Instance.GetAllies())
			{
				var timeLeft = ally.getActiveTimeLeft();
				if(timeLeft <= System.TimeSpan.Zero) 
				{
					refreshCount ++;
					// This is overwritten on each match, so the icon shows the last expired ally
					// in enumeration order.
					avatarConfig = ally.config;
					startTimes.Add(ally.startTime);
				}
			}
			var hash = 0;
			foreach(var c in startTimes)
				hash += (int)c;
			if(refreshCount > 0 && hash != lastAlliesHash)
			{
				pendingAlliesHash = hash;
				if(allyNotification == null)
				{
					allyNotification = Instantiate(Resources.Load("HUD/AllyRefreshIndicator")) as GameObject;
					allyNotification.transform.parent = questNotificationRoot;
					allyNotification.transform.localPosition = Vector3.zero;
					allyNotification.transform.localRotation = Quaternion.identity;
					GenericNotification gn = allyNotification.GetComponent<GenericNotification>();
					gn.Initialize(this.gameObject, "OnAllyAction");
					// set appropriate ally avatar
					if(avatarConfig != null)
					{
						// The ally avatar is parented under the indicator's quest_icons/icon
						// child, at unit scale and zero offset.
						Transform avatarPlace = allyNotification.transform.Find("quest_icons/icon");
						var avatar = CharacterManager.GetAvatar(avatarConfig);
						avatar.transform.parent = avatarPlace;
						avatar.transform.localScale = Vector3.one;
						avatar.transform.localPosition = Vector3.zero;
					}
					updateNotificationTransforms();
				}
			}
			else
			{
				if(allyNotification != null)
				{
					Destroy(allyNotification);
					allyNotification = null;
					updateNotificationTransforms();
				}
			}
			yield return new WaitForSeconds(9.0f);
		}
	}
	
	/// <summary>
	/// Handler named in the friend indicator's setup: it removes the indicator, relays the stack
	/// and opens the friend reward popup.
	/// </summary>
	void OnFriendMade()
	{
		Destroy(friendNotification);
		friendNotification = null;
		updateNotificationTransforms();
		Instantiate(Resources.Load("Menus/FriendRewardPopup"));
	}
	
	/// <summary>
	/// Opens the daily powers menu after an optional one-off tutorial. Only when the menu opens
	/// does the pending hash become the acknowledged one, and it is then saved.
	/// </summary>
	void OnFaePowerAction()
	{
		MenuButtonClickSound.playButtonSound();
		System.Action menuAction = delegate() {	
			FaePowersMenu fpm = ((GameObject)Instantiate(Resources.Load("Menus/FaePowers/FaePowers_menu"))).GetComponent<FaePowersMenu>();
			fpm.Initialize(FaePowersMenu.FaeMenu.DAILY_POWERS);
			Destroy(faePowerNotification);
			lastPowersHash = pendingPowersHash;
			PlayerStateManager.Instance.AddEntry( "LAST_POWERS_HASH", lastPowersHash.ToString(), false );
			faePowerNotification = null;
			updateNotificationTransforms();
		};
		// This shows the explanation only the first time, as tracked by the
		// NotificationDrivenFaePowers one-off flag.
		System.Action tutorialAction = delegate() { 
			if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.NotificationDrivenFaePowers))
			{
				TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0.00f,0.00f,0.00f),"You'll be notified from time to time about the Fae Powers that you can claim.  Keep in mind that you can't keep gaining the powers unless you claim them.",false,"Trick", OneOffTutorials.NotificationDrivenFaePowers);
			}
		};
		StartCoroutine(PossibleTutorialThenMenu(0.3f, tutorialAction, menuAction));
	}
	
	/// <summary>
	/// Same flow as OnFaePowerAction, but it commits and saves the ally hash and removes the ally
	/// indicator.
	/// </summary>
	void OnAllyAction()
	{
		MenuButtonClickSound.playButtonSound();
		System.Action menuAction = delegate() {	
			FaePowersMenu fpm = ((GameObject)Instantiate(Resources.Load("Menus/FaePowers/FaePowers_menu"))).GetComponent<FaePowersMenu>();
			fpm.Initialize(FaePowersMenu.FaeMenu.DAILY_POWERS);
			Destroy(allyNotification);
			lastAlliesHash = pendingAlliesHash;
			PlayerStateManager.Instance.AddEntry( "LAST_ALLIES_HASH", lastAlliesHash.ToString(), false );
			allyNotification = null;
			updateNotificationTransforms();
		};
		System.Action tutorialAction = delegate() { 
			if(TutorialManager.Instance.hasntSeenOneOffTutorial(OneOffTutorials.NotificationDrivenAllies))
			{
				TutorialManager.Instance.OnSpawnTutorialNoSpotlight(new Vector3(0.00f, 0.00f, 0.00f), "You'll be notified when you can refresh allies.  Your ally bonuses will not be in effect unless they are active, and your allies will not generate Fae Powers unless they are active.", false, "Trick", OneOffTutorials.NotificationDrivenAllies);
			}
		};
		StartCoroutine(PossibleTutorialThenMenu(0.3f, tutorialAction, menuAction));
	}
	
	/// <summary>
	/// The steps run in order: wait the given time, run the tutorial action, skip a frame so any
	/// popup it opened is registered, wait until all popups close, then run the menu action.
	/// </summary>
	IEnumerator PossibleTutorialThenMenu(float time, System.Action tutorialAction, System.Action menuAction)
	{
		yield return new WaitForSeconds(time);
		tutorialAction();
		yield return null;
		while(PopupManager.Instance.HasPopups())
		{
			yield return null;
		}
		menuAction();
	}
	
	/// <summary>
	/// Each frame, eases every notification's local y toward its slot. The factor deltaTime * 5
	/// closes about that fraction of the remaining gap per frame, so items slide rather than jump
	/// when the list changes.
	/// </summary>
	void LateUpdate()
	{
	 	// Interpolate assignment notifications to display properly
		for( int i = 0; i < activeNotificationTransforms.Count; i++ )
		{
			Vector3 lPos = activeNotificationTransforms[i].localPosition;
			lPos.y = Mathf.Lerp(lPos.y, -( notificationSpacing * i ), Time.deltaTime * notificationMoveSpeed);
			activeNotificationTransforms[i].localPosition = lPos;
		}	
	}
	
	#region GUIButton Events
	/// <summary>
	/// Dispatches on the clicked button's GameObject name. Clicks are ignored until the scene has
	/// faded in or while the HUD is locked.
	/// </summary>
	protected virtual void OnGUIButtonClicked( GUIButton b )
	{
		if(!enableButtons)
			return;
		
		//this clears any tutorial on the screen since the player clicked somewhere else
		TutorialManager.Instance.OnClearTutorial();
		
		if( b.name == "btn_cheat" )
		{
			MenuButtonClickSound.playButtonSound();
			SceneManager.Instance.OnLoadScene( "MainMenu", true, false, false );
		}
		else if( b.name == "btn_options" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/OptionsMenu"));
		}
		else if( b.name == "btn_city" )
		{
			MenuButtonClickSound.playButtonSound();
			// The tutorial step and the CityLocation flag are checked again here, because the
			// button can be visible without passing them.
			if(TutorialManager.Instance.CurrentTutorialStep >= TutorialStep.FifteenthLeaveVictoriaDial && !CityLocation.disableCityButtons)
			{
				SceneManager.Instance.OnLoadScene( "The City", true, false, false);
			}
		}   
		else if( b.name == "btn_picture" )
		{
			MenuButtonClickSound.playButtonSound();		
			Instantiate(Resources.Load("Menus/NameChangeMenu"));
		}
		else if( b.name == "btn_clothing" )
		{
			MenuButtonClickSound.playButtonSound();
			SceneManager.Instance.OnLoadScene( "ClothingStore", true, false, false );
		}
		else if( b.name == "btn_coins" )
		{
			// Coins and gems both open the same buy menu.
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
		}
		else if( b.name == "btn_gems" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
		}    
		else if( b.name == "btn_energy" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate( Resources.Load("Menus/BuyEnergyMenu") as GameObject );   
		}              
		else if( b.name == "btn_inventory" )
		{
			MenuButtonClickSound.playButtonSound();			
			Instantiate(Resources.Load("Menus/InventoryMenu"));
		}
		else if( b.name == "btn_itemShop" )
		{
			Instantiate(Resources.Load("Menus/StoreMenu"));	
		}
		else if( b.name == "btn_medals" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/Medals"));
		}
		else if( b.name == "btn_friends" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate( Resources.Load("Menus/FriendsMenu/Invite_Friends_Menu") );
		}
		else if( b.name == "btn_gifts" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/GiftMenu/sendReceiveMenu"));
		}
		else if( b.name == "btn_caseFiles" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/CaseFilesMenu"));
		}
		else if( b.name == "btn_photo" )
		{
			MenuButtonClickSound.playButtonSound();
			StartCoroutine(TakeScreenshot());		
		}
		else if( b.name == "btn_chat" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/ChatMenu/Chat_Menu"));
		}	
		else if( b.name == "btn_ranks" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate( Resources.Load("Menus/HallOfFame/HallOfFame_Root") as GameObject );
		}
		else if( b.name == "btn_cutScenes" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/Cutscenes") as GameObject);
		}
		else if(b.name.Equals("btn_faePowers"))
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/FaePowers/FaePowers_menu"));		
		}
		else if( b.name == "btn_allies" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/SelectAllyMenu"));		
		}
		// sub menus for low res models
		else if( b.name == "btn_filesPowers" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_filesPowers"));		
		}
		else if( b.name == "btn_friendAllies" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_friendAlly"));		
		}
		else if( b.name == "btn_medalRanks" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_medalRanks"));		
		}
		else if( b.name == "btn_shopInventory" )
		{
			MenuButtonClickSound.playButtonSound();
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_shopInv"));		
		}
		else if ( b.name == "btn_freeGems" )
		{
			LGW3IManager.Instance.ShowOfferWall();
		}
		else if ( b.name == "btn_faeBooster" )
		{
			MenuButtonClickSound.playButtonSound();		
			Instantiate(Resources.Load("Menus/faePowerBooster_menu"));
		}

	}
	#endregion
	
	/// <summary>
	/// Captures the screen and posts it to Facebook. Waiting for the end of the frame is needed
	/// because ReadPixels must run after rendering has finished.
	/// </summary>
	IEnumerator TakeScreenshot()
	{
		yield return new WaitForEndOfFrame();
		Texture2D tex = new Texture2D(Screen.width,Screen.height);
    	tex.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0);
		tex.Apply();
		UnityVeltavikPlugin.SendGeneralEvent("screenshot_taken", null, null);
		// The handler is subscribed before posting and removes itself when called, so each
		// completed post counts once.
		FacebookMgr.onWallPostDidComplete += ScreenshotPostComplete;
		FacebookMgr.PostMessage("This is a screenshot from Lost Girl!", tex);
	}
	
	/// <summary>
	/// Unsubscribes itself, then increments achievement block 4 with the arguments 1 and 5.
	/// </summary>
	void ScreenshotPostComplete()
	{
		FacebookMgr.onWallPostDidComplete -= ScreenshotPostComplete;
		AchievementSystem.Instance.IncrementAchievementBlock(4, 1, 5);
	}
}
