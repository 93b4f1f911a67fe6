/*
 * Runs the lobby chat scene, where every chatter has an avatar and private one-on-one
 * conversations run alongside the public room. Avatars live in activeCharacters, keyed by
 * character id: they are spawned on join, invite or Move message, and destroyed on leave.
 * BeforeDisplayMessage sorts incoming chat. Public messages are shown, while private ones are
 * logged in oneOnOneLogs and flag their sender as unread. A once-a-second coroutine turns those
 * flags and ChatManager's private invites into stacked notifications, which LateUpdate slides into
 * place. Opening one filters the log into a lazily created one-on-one HUD.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using System.Globalization;
using VELTAVIK;

public class LobbyChatHUD : ChatHUD {
	public Pathfinder myCharacter;
	public Transform characterSpawnPoint;
	public GameObject characterPrefab;
	public Transform notificationRoot;
	/// <summary>
	/// Fraction of the remaining gap closed per second of frame time when notifications slide
	/// toward their slots.
	/// </summary>
	public float notificationLerpSpeed = 5f;
	public GameObject privateChatNotificationPrefab;
	public GameObject privateChatRequestPrefab;
	/// <summary>
	/// Vertical distance between stacked notifications: slot i rests at y = -85 * i.
	/// </summary>
	private float notificationSpacing = 85f;
	private Dictionary<int, GameObject> activeCharacters;
	private List<Transform> activeNotificationTransforms;
	/// <summary>
	/// Unread flag per private partner, set on incoming messages and shown as the notification's
	/// exclamation point.
	/// </summary>
	private Dictionary<int, bool> oneOnOneStatuses = new Dictionary<int, bool>();
	/// <summary>
	/// Whether a one-on-one with that character has been opened, which decides between switching
	/// straight to it and showing a request popup.
	/// </summary>
	private Dictionary<int, bool> oneOnOneActive = new Dictionary<int, bool>();
	public float jumpDistance = 20f;
	
	// One on One Chat
	public int oneOnOneLogSize = 200;
	public GameObject oneOnOneChatPrefab;
	public Transform oneOnOneMount;
	/// <summary>
	/// Character id of the one-on-one shown in oneOnOneHUD, or -1 when none is open.
	/// </summary>
	private int currentOneOnOneContext = -1;
	private List<WebMessage> oneOnOneLogs;

	private ChatWithPreview oneOnOneHUD;

	private List<int> blockList;

	/// <summary>
	/// When set, the next close of the one-on-one HUD purges that conversation's log and its
	/// notifications.
	/// </summary>
	public bool clearOneOnOneFlag = false;
	
	[VELTAVIKData]
	private string Room() {
		return ChatManager.Instance.GetCurrentLobby();
	}
	
	protected override void Awake() {
		base.Awake();

		activeNotificationTransforms = new List<Transform>();
		
		activeCharacters = new Dictionary<int, GameObject>();

		oneOnOneLogs = new List<WebMessage>();
		
		// Registering our own avatar under the player's id makes TryAddCharacter skip the player,
		// so no second avatar is spawned for them.
		activeCharacters.Add(PlayerManager.Instance.CharacterID, myCharacter.gameObject);
		CharacterModel myModel = myCharacter.GetComponent<CharacterModel>();
		Pathfinder myPathfinder = myCharacter.GetComponent<Pathfinder>();
		myModel.SetConfiguration(CharacterManager.Instance.PlayerConfiguration);
		myPathfinder.actorAnims = myModel.GetAnimation();
		myPathfinder.actorAnimsReady = true;
		
		// The public room is addressed as -1, and BeforeDisplayMessage shows only messages whose
		// to matches this.
		recipientId = -1;

		blockList = new List<int>();
		
		// The cheat button stays only when CheatManager enables the map HUD cheat menu.
		GameObject cheatButton = GameObject.Find("btn_cheat");
		if ( cheatButton != null && !CheatManager.Instance.mapHudCheatMenu ) {
			Destroy(cheatButton);
		}
	}
	
	public override void Start() {
		// Registered before the channel lookup, so it stays registered even on the early return
		// below; OnDestroy removes it either way.
		WebMessenger.Instance.AddTypeHandler(WebMessageType.Move, HandleMove);
		myChannel = WebMessenger.Instance.GetNamedChannel(ChatManager.Instance.GetCurrentLobby());
		// Without a lobby channel, base.Start, nav point listening, status polling and avatar
		// spawning are all skipped.
		if ( myChannel == null ) {
			return;
		}
		
		base.Start();
		myCharacter.SetNavPointListener(gameObject);
		
		StartCoroutine("PollChatStatuses");
		
		// Spawns avatars for everyone already in the lobby when we joined.
		foreach ( int chatter in ChatManager.Instance.chattersOnJoin ) {
			TryAddCharacter(chatter);
		}

		UnityVeltavikPlugin.SendGeneralEvent("public_chat_joined", new object[] { this }, null);
	}

	/// <summary>
	/// Blocked ids are checked first in BeforeDisplayMessage, so their messages are neither shown
	/// nor logged for private chat.
	/// </summary>
	public void OnAddBlock(int characterId) {
		blockList.Add(characterId);
	}
	
	public override void OnDestroy() {
		UnityVeltavikPlugin.SendGeneralEvent("public_chat_left", new object[] { this }, null);

		WebMessenger.Instance.RemoveTypeHandler(WebMessageType.Move, HandleMove);
		
		base.OnDestroy();
		if ( myChannel != null ) {
			myChannel.unsubscribe();
		}
	}
	
	/// <summary>
	/// Does nothing if the id already has an avatar. A new avatar is parented to the spawn point,
	/// has touch handling turned off, and is told which chat context it belongs to. If ChatManager
	/// has no configuration for the id yet, pollForConfig keeps trying. Otherwise the configuration
	/// is applied at once through OnConfigSet.
	/// </summary>
	private void TryAddCharacter(int characterId) {
		if ( !activeCharacters.ContainsKey( characterId ) ) {
			GameObject newCharacter = Instantiate( characterPrefab, characterSpawnPoint.position, characterSpawnPoint.rotation ) as GameObject;
			newCharacter.gameObject.transform.parent = characterSpawnPoint;
			newCharacter.GetComponent<Pathfinder>().SetTouchHandlingActive(false);
			newCharacter.GetComponent<ChatCharacterController>().SetChatContext( gameObject, characterId );
			activeCharacters.Add( characterId, newCharacter );
			CharacterConfiguration config = ChatManager.Instance.GetConfigurationForCharacter(characterId);
			if ( config == null ) {
				StartCoroutine( pollForConfig( characterId ) );
				Debug.Log( "Config for id " + characterId + " was null, starting polling loop" );
			} else {
				Debug.Log( "Config for id " + characterId + " was not null");
				OnConfigSet( characterId, config );
			}
		}
	}
	
	/// <summary>
	/// Rebinds the pathfinder to the model's current animation; a null animation leaves
	/// actorAnimsReady false so the pathfinder is told animations are not ready.
	/// </summary>
	private void OnConfigReset(GameObject target) {
		Animation newAnimation = target.GetComponent<CharacterModel>().GetAnimation();
		target.GetComponent<Pathfinder>().actorAnims = newAnimation;
		target.GetComponent<Pathfinder>().actorAnimsReady = ( newAnimation != null );
	}
	
	protected override void OnConfigSet( int characterId, CharacterConfiguration config ) {
		// Assumes the id is already in activeCharacters, which TryAddCharacter guarantees by
		// adding it before applying or polling for a configuration.
		CharacterModel model = activeCharacters[characterId].GetComponent<CharacterModel>();
		model.SetConfiguration(config);
		OnConfigReset(model.gameObject);
	}
	
	/// <summary>
	/// Returns true only for non-blocked messages addressed to the current recipient (-1, the
	/// public room). Messages sent to the player, or sent by the player elsewhere, are logged for
	/// the one-on-one HUD, and false is returned.
	/// </summary>
	public override bool BeforeDisplayMessage( WebMessage message ) {
		if ( blockList.Contains( message.from ) ) {
			return false;
		}
		
		if ( message.to == recipientId ) {
			Debug.Log("Lobby Chat handling message? true");
			return true;
		} 
			
		// Private Chat Stuff - does not display anything right here, just controls some popups and logs messages for a later date
		if ( message.to == PlayerManager.Instance.CharacterID || ( message.from == PlayerManager.Instance.CharacterID && message.to != recipientId ) ) {
			oneOnOneLogs.Add(message);
			if ( message.from != PlayerManager.Instance.CharacterID ) {
				// An incoming message marks its sender unread unless that conversation is the one
				// open right now.
				oneOnOneStatuses[message.from] = ( currentOneOnOneContext != message.from );
			}
			MaintainOneOnOneLogs();
		}
		Debug.Log("Lobby Chat handling message? false");
		return false;
	}
	
	private void MaintainOneOnOneLogs() {
		// Trims in batches from the oldest end: with oneOnOneLogSize 200, the 201st message drops
		// the first chatLogBatchSize entries.
		if ( oneOnOneLogs.Count > oneOnOneLogSize ) {
			oneOnOneLogs.RemoveRange(0, chatLogBatchSize);
		}
	}
	
	private void OnAttemptOneOnOne(ChatNotification sender) {
		// An already opened conversation switches straight over; otherwise a request popup asks
		// before opening it.
		if ( oneOnOneActive.ContainsKey(sender.myCharacterId) && oneOnOneActive[sender.myCharacterId] == true ) {
			OnChangeOneOnOneContext(sender.myCharacterId);
		}	else {
			ChatRequestPopup newRequest = ( Instantiate( privateChatRequestPrefab ) as GameObject ).GetComponent<ChatRequestPopup>();
			newRequest.InitializeChatRequest(gameObject, sender.myCharacterId, sender.isPrivateChat );
		}
		
		
	}

	private void OnChangeOneOnOneContext(int characterId) {
		// Created lazily and then reused. The HUD shares this HUD's camera and lobby channel, so
		// private messages travel over the lobby channel.
		if ( oneOnOneHUD == null ) {
			oneOnOneHUD = ( Instantiate(oneOnOneChatPrefab, oneOnOneMount.position, oneOnOneMount.rotation) as GameObject ).GetComponent<ChatWithPreview>();
			oneOnOneHUD.GetComponent<ScreenPinner>().myCamera = GetComponent<ScreenPinner>().myCamera;
			oneOnOneHUD.GetComponent<ScreenPinner>().updateRightNow = true;
			oneOnOneHUD.myChannel = myChannel;
		}
		
		oneOnOneHUD.recipientId = characterId;
		// Rebuilds the view from the shared log, keeping only entries the one-on-one HUD's own
		// BeforeDisplayMessage accepts once recipientId has been set.
		oneOnOneHUD.chatLog = oneOnOneLogs.Where( x => oneOnOneHUD.BeforeDisplayMessage(x) ).ToList();
		oneOnOneHUD.Refresh();
		
		// Opening the conversation counts as reading it, which clears its exclamation point on the
		// next poll.
		oneOnOneStatuses[characterId] = false;
		oneOnOneActive[characterId] = true;
		
		currentOneOnOneContext = characterId;
		
		StartCoroutine( HandleOneOnOnePopup() );
	}
	
	/// <summary>
	/// Lowers the far clip plane to 2200 while the one-on-one HUD exists, checking every 0.1 s,
	/// then restores 3000 once it has been destroyed.
	/// </summary>
	IEnumerator HandleOneOnOnePopup() {
		Camera myScreenPinnerCamera = GetComponent<ScreenPinner>().myCamera;
		myScreenPinnerCamera.farClipPlane = 2200f;
		while ( oneOnOneHUD != null ) {
			yield return new WaitForSeconds(.1f);
		}
		if ( clearOneOnOneFlag ) {
			// Purges both directions of the closed conversation, then drops its flags and
			// notifications.
			oneOnOneLogs.RemoveAll(x => x.from == currentOneOnOneContext || x.to == currentOneOnOneContext);
			clearOneOnOneFlag = false;
			DestroyStatusesAndNotifications( currentOneOnOneContext );
		}
		myScreenPinnerCamera.farClipPlane = 3000f;
	}
	
	protected override void OnConversationJoined( int characterId ) {
		TryAddCharacter(characterId);
	}
	
	protected override void OnConversationLeft( int characterId ) {
		// The player's own avatar and statuses are never removed here.
		if ( characterId == PlayerManager.Instance.CharacterID ) {
			return;
		}
		if ( activeCharacters.ContainsKey(characterId) ) {
			Destroy( activeCharacters[characterId] );
			activeCharacters.Remove(characterId);
		}
		DestroyStatusesAndNotifications( characterId );
	}
	
	private void DestroyStatusesAndNotifications( int characterId ) {
		oneOnOneStatuses.Remove(characterId);
		oneOnOneActive.Remove(characterId);
		// Dropped from the layout list before destruction so LateUpdate stops positioning those
		// transforms.
		activeNotificationTransforms.RemoveAll( x => x.GetComponent<ChatNotification>().myCharacterId == characterId );
		foreach ( ChatNotification n in notificationRoot.GetComponentsInChildren<ChatNotification>() ) {
			if ( n.myCharacterId == characterId ) {
				Destroy( n.gameObject );
			}
		}
	}
	
	/// <summary>
	/// Ignores our own echoes. The sender's avatar is spawned if needed before any parsing, and a
	/// message missing or failing any of the six coordinates is dropped. The avatar teleports only
	/// when it is farther than jumpDistance from the reported position. For example, an avatar at
	/// (0,0,0) reported at (25,0,0) is 25 &gt; 20 away and snaps there, while at (15,0,0) it stays
	/// and walks. It then walks to the nav point.
	/// </summary>
	private void HandleMove( WebMessage message ) {
		if ( message.from != PlayerManager.Instance.CharacterID ) {
			TryAddCharacter(message.from);
			float x, y, z;
			if ( !TryParseCoord( message.contents, "navPointX", out x ) || !TryParseCoord( message.contents, "navPointY", out y ) || !TryParseCoord( message.contents, "navPointZ", out z ) ) {
				return;
			}
			Vector3 navPoint = new Vector3(x, y, z);
			if ( !TryParseCoord( message.contents, "posX", out x ) || !TryParseCoord( message.contents, "posY", out y ) || !TryParseCoord( message.contents, "posZ", out z ) ) {
				return;
			}
			Vector3 pos = new Vector3(x, y, z);
			if ( Vector3.Distance(pos, activeCharacters[message.from].transform.position) > jumpDistance ) {
				activeCharacters[message.from].transform.position = pos;
			}
			activeCharacters[message.from].GetComponent<Pathfinder>().PlaceNavMarkerAt(navPoint, false);
		}
	}
	
	private static bool TryParseCoord( Dictionary<string, string> contents, string key, out float value ) {
		value = 0f;
		string s;
		// Invariant culture matches OnPlaceNavPoint's formatting, so "1.5" parses the same on a
		// client whose locale writes decimals with a comma.
		return contents != null && contents.TryGetValue( key, out s ) && float.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out value );
	}
	
	/// <summary>
	/// Publishes our nav target plus current position under the six keys HandleMove reads, letting
	/// other clients both path and correct drift.
	/// </summary>
	private void OnPlaceNavPoint( Vector3 navPoint ) {
		WebMessage msg = new WebMessage();
		msg.SetMessageType(WebMessageType.Move);
		msg.from = PlayerManager.Instance.CharacterID;
		msg.contents = new Dictionary<string, string>() {
			{ "navPointX", navPoint.x.ToString(CultureInfo.InvariantCulture) },
			{ "navPointY", navPoint.y.ToString(CultureInfo.InvariantCulture) },
			{ "navPointZ", navPoint.z.ToString(CultureInfo.InvariantCulture) },
			{ "posX", myCharacter.transform.position.x.ToString(CultureInfo.InvariantCulture) },
			{ "posY", myCharacter.transform.position.y.ToString(CultureInfo.InvariantCulture) },
			{ "posZ", myCharacter.transform.position.z.ToString(CultureInfo.InvariantCulture) }
		};
		myChannel.publish(msg);
	}
	
	private void LateUpdate() {
		for ( int i = 0; i < activeNotificationTransforms.Count; ++i ) {
			Vector3 pos = activeNotificationTransforms[i].localPosition;
			// Eases each notification toward its slot. At 60 fps, each frame closes about 0.083 of
			// the gap, so a notification at 0 moving to slot 1 first reaches about -7.1.
			pos.y = Mathf.Lerp(pos.y, ( -notificationSpacing * i ), Time.deltaTime * notificationLerpSpeed );
			activeNotificationTransforms[i].localPosition = pos;
		}
	}
	
	/// <summary>
	/// Every second, creates a notification for each unread-tracked partner and each pending
	/// private invite that has none yet. New ones are inserted at index 0, so they take the top
	/// slot while older ones slide down. Refreshes the exclamation points and clears the current
	/// context once the one-on-one HUD has been closed.
	/// </summary>
	IEnumerator PollChatStatuses() {
		while ( true ) {
			yield return new WaitForSeconds( 1 );
			IEnumerable<int> oneOnOnes = oneOnOneStatuses.Select( x => x.Key );
			IEnumerable<int> privateChats = ChatManager.Instance.GetPrivateChatInvites();
			IEnumerable<ChatNotification> initialNotifications = notificationRoot.GetComponentsInChildren<ChatNotification>();
			IEnumerable<int> neededOneOnOnes = oneOnOnes.Where( x => !initialNotifications.Any(y => y.myCharacterId == x) );
			IEnumerable<int> neededPrivateChats = privateChats.Where( x => !initialNotifications.Any(y => y.myCharacterId == x) );
			foreach (int characterId in neededOneOnOnes ) {
				GameObject newNotification = Instantiate( privateChatNotificationPrefab ) as GameObject;
				newNotification.transform.parent = notificationRoot;
				newNotification.transform.localPosition = Vector3.zero;
				newNotification.transform.localRotation = Quaternion.identity;
				newNotification.GetComponent<ChatNotification>().OnShowChatInvite(characterId, false);
				activeNotificationTransforms.Insert(0, newNotification.transform);
				// Registers the partner as not yet opened so OnAttemptOneOnOne shows a request
				// popup first.
				if ( !oneOnOneActive.ContainsKey(characterId) ) {
					oneOnOneActive[characterId] = false;
				}
			}
			foreach (int characterId in neededPrivateChats ) {
				GameObject newNotification = Instantiate( privateChatNotificationPrefab ) as GameObject;
				newNotification.transform.parent = notificationRoot;
				newNotification.transform.localPosition = Vector3.zero;
				newNotification.transform.localRotation = Quaternion.identity;
				newNotification.GetComponent<ChatNotification>().OnShowChatInvite(characterId, true);
				activeNotificationTransforms.Insert(0, newNotification.transform);
			}
			foreach ( ChatNotification cn in notificationRoot.GetComponentsInChildren<ChatNotification>() ) {
				if ( oneOnOneStatuses.ContainsKey(cn.myCharacterId) ) {
					cn.SetExclaimationPoint(oneOnOneStatuses[cn.myCharacterId]);
				}
			}
			if ( oneOnOneHUD == null ) {
				currentOneOnOneContext = -1;
			}
		}
	}

	private void OnInitiateOneOnOne( ChatRadialMenu sender ) {
		// Skips a partner who already has a notification; otherwise adds one and opens the
		// conversation directly, marked active.
		if ( activeNotificationTransforms.Select(x => x.GetComponent<ChatNotification>().myCharacterId).Any(y => y == sender.myCharacterId) ) {
			return;
		}
		GameObject newNotification = Instantiate( privateChatNotificationPrefab ) as GameObject;
		newNotification.transform.parent = notificationRoot;
		newNotification.transform.localPosition = Vector3.zero;
		newNotification.transform.localRotation = Quaternion.identity;
		newNotification.GetComponent<ChatNotification>().OnShowChatInvite(sender.myCharacterId, false);
		activeNotificationTransforms.Insert(0, newNotification.transform);
		oneOnOneActive[sender.myCharacterId] = true;

		OnChangeOneOnOneContext(sender.myCharacterId);
	}
	
	/// <summary>
	/// Removes the declined character's notification from both the layout list and the scene.
	/// </summary>
	private void OnRejectRequest( int characterId ) {
		foreach ( ChatNotification n in notificationRoot.GetComponentsInChildren<ChatNotification>() ) {
			if ( n.myCharacterId == characterId ) {
				activeNotificationTransforms.Remove(n.transform);
				Destroy( n.gameObject );
			}
		}
	}
	
	/// <summary>
	/// Dispatches on button name. The last two branches match by suffix, so any button whose name
	/// ends in "goStanding" or "quit" takes them, and unmatched buttons fall through to the base
	/// HUD.
	/// </summary>
	protected override void OnGUIButtonClicked( GUIButton b ) {
		if ( b.name == "btn_cheat" ) {
			SceneManager.Instance.OnLoadScene("MainMenu");
		} else if ( b.name == "btn_options" ) {
			Instantiate(Resources.Load("Menus/OptionsMenu"));
		} else if ( b.name == "btn_city" ) {
			// The lobby name is cleared before leaving so no lobby is remembered as current.
			ChatManager.Instance.SetCurrentLobby(string.Empty);
			SceneManager.Instance.OnLoadScene("The City");
		} else if ( b.name == "btn_picture" ) {
			Instantiate(Resources.Load("Menus/NameChangeMenu"));
		} else if ( b.name == "btn_clothing" ) {
			SceneManager.Instance.OnLoadScene("ClothingStore");
		} else if ( b.name == "btn_coins" ) {
			GameObject.Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
		} else if ( b.name == "btn_gems" ) {
			GameObject.Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
		} else if ( b.name == "btn_energy" ) {
			Instantiate(Resources.Load("Menus/BuyEnergyMenu") as GameObject);
		} else if ( b.name == "btn_inventory" ) {
			Instantiate(Resources.Load("Menus/InventoryMenu"));
		} else if ( b.name == "btn_itemShop" ) {
			Instantiate(Resources.Load("Menus/StoreMenu"));
		} else if ( b.name == "btn_medals" ) {
			Instantiate(Resources.Load("Menus/Medals"));
		} else if ( b.name == "btn_friends" ) {
			Instantiate(Resources.Load("Menus/FriendsMenu/Invite_Friends_Menu"));
		} else if ( b.name == "btn_gifts" ) {
			Instantiate(Resources.Load("Menus/GiftMenu/sendReceiveMenu"));
		} else if ( b.name == "btn_caseFiles" ) {
			Instantiate(Resources.Load("Menus/CaseFilesMenu"));
		} else if ( b.name == "btn_photo" ) {
			StartCoroutine(TakeScreenshot());
		} else if ( b.name == "btn_chat" ) {
			Instantiate(Resources.Load ("Menus/ChatMenu/Chat_Menu"));
		} else if ( b.name == "btn_ranks" ) {
			Instantiate(Resources.Load("Menus/HallOfFame/HallOfFame_Root") as GameObject);
		} else if ( b.name == "btn_cutScenes" ) {
			Instantiate(Resources.Load("Menus/Cutscenes") as GameObject);
		} else if ( b.name.Equals("btn_faePowers") ) {
			Instantiate(Resources.Load("Menus/FaePowers/FaePowers_menu"));
		} else if ( b.name == "btn_allies" ) {
			Instantiate(Resources.Load("Menus/SelectAllyMenu"));
		} else if ( b.name == "btn_filesPowers" ) {
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_filesPowers"));
		} else if ( b.name == "btn_friendAllies" ) {
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_friendAlly"));
		} else if ( b.name == "btn_medalRanks" ) {
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_medalRanks"));
		} else if ( b.name == "btn_shopInventory" ) {
			Instantiate(Resources.Load("Menus/MapSubMenus/mapSub_shopInv"));
		} else if ( b.name.EndsWith("goStanding") ) {
			// Opens a one-on-one view keyed to the player's own id.
			OnChangeOneOnOneContext(PlayerManager.Instance.CharacterID);
		} else if ( b.name.EndsWith("quit") ) {
			ChatManager.Instance.SetCurrentLobby(string.Empty);
			Bootloader.Instance.DoTutorialDrivenLoading();
		} else {
			base.OnGUIButtonClicked(b);
		}
	}

	public void OnApplicationPause() {
		// Hands control to the bootloader's tutorial-driven loading.
		Bootloader.Instance.DoTutorialDrivenLoading();
	}
	
	IEnumerator TakeScreenshot() {
	      // Wait till the end of the currentframe
	      yield return new WaitForEndOfFrame();

	      //Creates the tex and take the screenshot
	      Texture2D tex = new Texture2D(Screen.width, Screen.height);
	      tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
	      tex.Apply();

		UnityVeltavikPlugin.SendGeneralEvent("screenshot_taken", null, null);

	    // Subscribes before posting so completion is caught; the handler unsubscribes itself so
	    // each post counts once.
	    SocialNetworking.FacebookMgr.onWallPostDidComplete += ScreenshotPostComplete;
	    SocialNetworking.FacebookMgr.PostMessage("This is a screenshot from Lost Girl!",tex);
	}

	void ScreenshotPostComplete()
	{
	    SocialNetworking.FacebookMgr.onWallPostDidComplete -= ScreenshotPostComplete;

	    AchievementSystem.Instance.IncrementAchievementBlock(4, 1, 5);
	}
}
