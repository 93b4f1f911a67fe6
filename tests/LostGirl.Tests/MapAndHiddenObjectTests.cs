// Tests the area map (locations, explore, locked room, level up, tutorial, tap-to-move) and the hidden-object game.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace LostGirl.Tests
{
	/// <summary>
	/// Each test goes through Play, which gives it a fresh Game and builds the objects of every
	/// scene the game loads. Before a scene loads, the prefab builders add components to the assets
	/// it instantiates. Tests then click through the game with EngineHost as the player would. The
	/// tests share engine singletons and a static scene hook, so they rely on the assembly-wide
	/// switch in Game.cs that runs tests one at a time.
	/// </summary>
	public class MapAndHiddenObjectTests
	{
		// A step past the first searches that no screen of the map or the search waits on.
		const TutorialStep Playing = TutorialStep.EleventhMiscBlocker;

		/// <summary>
		/// A null parent leaves the object at the scene root, which is where BuildScene puts the
		/// objects that scripts look up by name.
		/// </summary>
		static GameObject Make(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.parent = parent.transform;
			return go;
		}

		/// <summary>
		/// Returns the added component rather than its GameObject, so callers can set fields on it
		/// straight away.
		/// </summary>
		static T Make<T>(string name, GameObject parent) where T : Component
		{
			return Make(name, parent).AddComponent<T>();
		}

		/// <summary>
		/// Every clickable test object gets this pair of a BoxCollider and a GUIButton. The
		/// GameObject is returned, so a field that wants the GUIButton fetches it with
		/// GetComponent, as cityButton does.
		/// </summary>
		static GameObject Button(string name, GameObject parent)
		{
			GameObject go = Make(name, parent);
			go.AddComponent<BoxCollider>();
			go.AddComponent<GUIButton>();
			return go;
		}

		/// <summary>
		/// Puts a TextMesh, a TextProcessor and a MeshRenderer on one new child and returns the
		/// TextProcessor.
		/// </summary>
		static TextProcessor Text(string name, GameObject parent)
		{
			TextProcessor t = Make<TextMesh>(name, parent).gameObject.AddComponent<TextProcessor>();
			t.gameObject.AddComponent<MeshRenderer>();
			return t;
		}

		/// <summary>
		/// The builders call this again for the same path and expect the same asset back.
		/// Components added through one call must show on later calls and on every copy the game
		/// instantiates, as with the two DailyNewsMenu calls.
		/// </summary>
		static GameObject Prefab(string path)
		{
			return (GameObject)Resources.Load(path);
		}

		// Fills the empty inspector references of a component with child objects, as the prefab would hold them.
		static T Wire<T>(T c) where T : Component
		{
			// Only public instance fields are filled. A field is skipped when it is already set,
			// when its type is not a UnityEngine.Object, or when it is typed as plain Object,
			// which gives no concrete type to create. For example, a null GameObject field named
			// closeButton gets a new child named closeButton.
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null || !typeof(Object).IsAssignableFrom(t) || t == typeof(Object))
					continue;
				if (t == typeof(GameObject))
					f.SetValue(c, Make(f.Name, c.gameObject));
				else if (t == typeof(Transform))
					f.SetValue(c, Make(f.Name, c.gameObject).transform);
				else if (t == typeof(Renderer))
					f.SetValue(c, Make<MeshRenderer>(f.Name, c.gameObject));
				else if (t == typeof(Collider))
					f.SetValue(c, Make<BoxCollider>(f.Name, c.gameObject));
				else if (t == typeof(TextProcessor))
					f.SetValue(c, Text(f.Name, c.gameObject));
				else if (t == typeof(GUIButton))
					f.SetValue(c, Button(f.Name, c.gameObject).GetComponent<GUIButton>());
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				{
					// Any other concrete component gets its own child. When that component is a
					// MonoBehaviour it is wired in turn, so its empty references are filled as
					// well. Abstract types not matched above are left null.
					Component sub = Make(f.Name, c.gameObject).AddComponent(t);
					f.SetValue(c, sub is MonoBehaviour ? Wire(sub) : sub);
				}
			}
			// For a Scroller, the indicator gets a Translate child (an existing one is reused)
			// holding joint1 and joint2.
			Scroller scroller = c as Scroller;
			if (scroller != null)
				foreach (string joint in new[] { "joint1", "joint2" })
					Make(joint, scroller.scrollIndicator.Find("Translate") == null ? Make("Translate", scroller.scrollIndicator.gameObject) : scroller.scrollIndicator.Find("Translate").gameObject);
			return c;
		}

		/// <summary>
		/// Loads the prefab, adds a Popup and one child Button per name, then adds T and wires it.
		/// The wired component is returned so callers can set its prefab fields.
		/// </summary>
		static T Menu<T>(string path, params string[] buttons) where T : Component
		{
			GameObject menu = Prefab(path);
			menu.AddComponent<Popup>();
			foreach (string b in buttons)
				Button(b, menu);
			return Wire(menu.AddComponent<T>());
		}

		// The prefabs the map scene instantiates, as their assets would hold them.
		static void BuildMapPrefabs()
		{
			// Both player icon prefabs get hair, head, eyes and beard renderers, which makes eight
			// children in all.
			foreach (string sex in new[] { "male", "female" })
				foreach (string part in new[] { "hair", "head", "eyes", "beard" })
					Make<MeshRenderer>(part, Prefab("Prefabs/AvatarIcons/" + sex + "_playerIcon"));
			// The HUD camera is tagged so it can be found by its tag.
			GameObject hud = Prefab("HUD/MapHUD");
			Make<Camera>("HUDCamera", hud).gameObject.tag = "HUDCamera";
			MapHUD map = hud.AddComponent<MapHUD>();
			// cityButton and questNotificationPrefab are set before Wire(map) at the end. Because
			// Wire skips filled fields, they keep these objects and do not get empty children.
			map.cityButton = Button("btn_city", hud).GetComponent<GUIButton>();
			GameObject notification = Prefab("HUD/QuestNotification");
			notification.AddComponent<Animation>();
			Wire(notification.AddComponent<AssignmentNotification>());
			map.questNotificationPrefab = notification;
			Wire(map);
			// The arrow prefab is set after Menu has wired the blocker, so it replaces whatever
			// Wire put in that field.
			foreach (string tutorial in new[] { "TutorialPopup", "TutorialPopupWithButton", "NonSpotlightTutorial", "welcomeScreen" })
				Menu<TutorialBlocker>("Prefabs/Tutorial/" + tutorial, "btn_close").tutorialArrowPrefab = Prefab("Prefabs/Tutorial/tutorialArrow");
			// EnterArea closes this menu through its btn_x.
			DailyRewardMenu daily = Menu<DailyRewardMenu>("Menus/DailyRewardMenu", "btn_x");
			// Each tier gets five icons, each a child holding on and off renderers.
			daily.secondTierItemProgressIndicators = Icons(daily.gameObject, 5);
			daily.thirdTierItemProgressIndicators = Icons(daily.gameObject, 5);
			// secondTierItem, thirdTierItem, todaysAwardAmount and todaysAwardType are children
			// that Wire has just created. Icons with a count of one puts on and off directly on
			// secondTierItem.
			Icons(daily.secondTierItem, 1);
			daily.thirdTierItem.AddComponent<MeshRenderer>();
			daily.todaysAwardAmount.AddComponent<TextMesh>();
			daily.todaysAwardType.AddComponent<MeshRenderer>();
			Menu<CloseOnAnyButtonClick>("Menus/DailyNewsMenu", "btn_close");
			// Prefab returns the asset that Menu has just built, so title and news become children
			// of the menu.
			Text("title", Prefab("Menus/DailyNewsMenu"));
			Text("news", Prefab("Menus/DailyNewsMenu"));
			// The location menu that clicking Lounge opens. Its btn_explore starts the search.
			LocationInfoFiller filler = Menu<LocationInfoFiller>("Menus/LocationMenu", "btn_explore", "btn_close");
			filler.unlockedPrefab = Prefab("Menus/LocationUnlocked");
			Wire(filler.unlockedPrefab.AddComponent<LocationUnlocked>());
			Wire(Prefab("Zoomer").AddComponent<Zoomer>());
			// Copies of this prefab appear as BuyEnergyMenu(Clone), the name the energy test looks
			// for.
			Menu<Popup>("Menus/BuyEnergyMenu");
			LockedLocationInfoFiller locked = Menu<LockedLocationInfoFiller>("Menus/LockedLocationMenu", "btn_close");
			// The use-key prefab's btn_useNow is the last click in the locked-room test.
			locked.lockedUseItemPrefab = Prefab("Menus/LockedUseKey");
			Button("btn_useNow", locked.lockedUseItemPrefab);
			Wire(locked.lockedUseItemPrefab.AddComponent<LocationLockedUseKey>());
			locked.lockedBuyItemPrefab = Prefab("Menus/LockedBuyKey");
			Wire(locked.lockedBuyItemPrefab.AddComponent<LocationLockedBuyKey>());
			// buyButtonRoot is a child that Wire has just made on the buy-key prefab. btn_buyFor
			// goes inside it.
			Button("btn_buyFor", locked.lockedBuyItemPrefab.GetComponent<LocationLockedBuyKey>().buyButtonRoot);
			// the item icon sits in its own holder, which a power hides
			Menu<BuyItemPopup>("Menus/PowerItemBuy_Popup", "btn_buy", "btn_close").itemIcon.transform.parent = Make("itemIconHolder", Prefab("Menus/PowerItemBuy_Popup")).transform;
			LevelUpMenu levelUp = Menu<LevelUpMenu>("Menus/LevelUpMenu", "btn_close", "btn_share");
			// btn_photo goes on the map HUD, not on the level-up menu; the Facebook test takes its
			// screenshot with it.
			Button("btn_photo", hud);
			levelUp.itemPrefab = Prefab("Menus/NowAvailableItem");
			Wire(levelUp.itemPrefab.AddComponent<NowAvailableItem>());
		}

		// The prefabs the hidden-object scene instantiates.
		static void BuildHiddenObjectPrefabs()
		{
			// gameMount and the four tab and button children are made before the HUD component is
			// added.
			GameObject hud = Prefab("HUD/FindSeekHUD");
			Make<Camera>("HUDCamera", hud).gameObject.tag = "HUDCamera";
			Make("gameMount", hud);
			foreach (string b in new[] { "tab_faePowers", "tab_findSeek", "btn_magnifier", "btn_pause" })
				Button(b, hud);
			FindSeekHUD fs = hud.AddComponent<FindSeekHUD>();
			// An empty array rather than null, because Wire leaves array fields alone.
			fs.cheatButtons = new GameObject[0];
			FindAndSeekHUDComponent list = Prefab("HUD/FindAndSeekList").AddComponent<FindAndSeekHUDComponent>();
			// These five entries are the list that NextListed reads. Each one gets a cross
			// animation.
			list.findAndSeekGameObjects = new GameObject[5];
			for (int i = 0; i < 5; i++)
			{
				list.findAndSeekGameObjects[i] = Text("entry" + i, list.gameObject).gameObject;
				Make<Animation>("cross", list.findAndSeekGameObjects[i]);
			}
			// findAndSeekMenu and magnifierPrefab are set before Wire(fs), so Wire keeps them. The
			// findAndSeekHUD and faePowersHUD that get Animations below are children Wire made.
			fs.findAndSeekMenu = list;
			fs.magnifierPrefab = Prefab("Prefabs/Magnifier");
			Wire(fs);
			fs.findAndSeekHUD.AddComponent<Animation>();
			fs.faePowersHUD.AddComponent<Animation>();
			FaePowerListing powers = Wire(fs.faePowersHUD.AddComponent<FaePowerListing>());
			// Set after wiring, so this asset replaces any child Wire put in the field. Its buy
			// child is what the Dream Visions test clicks to open the buy menu.
			powers.faePowerPrefab = Prefab("Prefabs/FaePowerButton");
			Button("buy", powers.faePowerPrefab).AddComponent<MeshRenderer>();
			Make<TextMesh>("text_count", powers.faePowerPrefab);
			Make<MeshRenderer>("icon", powers.faePowerPrefab);
			Make<MeshRenderer>("faeTimer", powers.faePowerPrefab);
			powers.faePowerPrefab.AddComponent<BoxCollider>();
			powers.faePowerPrefab.AddComponent<GUIButton>();
			Prefab("Effects/dreamVisions").AddComponent<DelayedDestroy>().delay = 5f;
			Prefab("Prefabs/sparkles").AddComponent<ParticleSystem>();
			RewardExplosion explosion = Prefab("Prefabs/rewardExplode").AddComponent<RewardExplosion>();
			// Six renderer nodes, named node0 to node5, make up the explosion.
			explosion.explosionNodes = new GameObject[6];
			for (int i = 0; i < 6; i++)
				explosion.explosionNodes[i] = Make<MeshRenderer>("node" + i, explosion.gameObject).gameObject;
			// The success and failure overlays that the tests check are children made by Wire.
			EndGameMenuFS end = Menu<EndGameMenuFS>("Menus/EndGameMenuFS", "btn_close");
			end.itemPrefab = Prefab("Menus/EndGameItem");
			Make<MeshRenderer>("icon", end.itemPrefab);
		}

		// Icons with an on and an off child, as the daily reward menu shows them.
		static GameObject[] Icons(GameObject parent, int n)
		{
			// With a count of one, the parent itself is the icon and no icon child is made.
			// Icons(x, 5) makes icon0 to icon4, with ten on and off renderers.
			GameObject[] icons = new GameObject[n];
			for (int i = 0; i < n; i++)
			{
				icons[i] = n == 1 ? parent : Make("icon" + i, parent);
				Make<MeshRenderer>("on", icons[i]);
				Make<MeshRenderer>("off", icons[i]);
			}
			return icons;
		}

		// The objects of the area scenes that the scripts look up, as the scene files hold them.
		static void BuildScene(string scene)
		{
			// Chosen by scene name on each load. A name that matches no branch gets nothing built.
			if (scene == "Dal Riata Loader")
			{
				Make<AreaLoader>("AreaLoader", null);
			}
			else if (scene == "Dal Riata")
			{
				Camera cam = Make<Camera>("Main Camera", null);
				cam.tag = "MainCamera";
				cam.orthographic = true;
				// An orthographic camera 500 units up, turned 90 degrees about x so that it looks
				// straight down on the ground.
				cam.transform.position = new Vector3(0f, 500f, 0f);
				cam.transform.eulerAngles = new Vector3(90f, 0f, 0f);
				cam.gameObject.AddComponent<CameraZoomer>();
				// The ground box is centred on the origin and spans −1000 to 1000 on x and z, with
				// its top at y 0.5. That is why the walking test expects the player at y 0.5.
				Make<BoxCollider>("ground", null).size = new Vector3(2000f, 1f, 2000f);
				Button("Lounge", null).AddComponent<AreaLocation>();
				// GameObject.Find picks up the Lounge root that was just made and puts
				// marker/zoomPoint under it.
				Make("zoomPoint", Make("marker", GameObject.Find("Lounge")));
				Button("Back Room", null).AddComponent<AreaRoom>();
				GameObject player = Make("PlayerCharacter", null);
				// The player stays inactive while its components are added. In Unity, components
				// on an inactive object don't awaken until it is activated, so its startup code
				// sees Pathfinder already wired.
				player.SetActive(false);
				player.AddComponent<PlayerCharacter>();
				player.AddComponent<NavMeshAgent>();
				Pathfinder pf = Wire(player.AddComponent<Pathfinder>());
				pf.navPointAnimation.gameObject.AddComponent<Animation>();
				player.SetActive(true);
				// Made last, once every object it may look up already exists.
				Make<AreaMap>("AreaMap", null).myAreaName = "Dal Riata";
			}
			else if (scene.StartsWith("Dal Riata-"))
			{
				Camera cam = Make<Camera>("Main Camera", null);
				cam.tag = "MainCamera";
				cam.orthographic = true;
				cam.gameObject.AddComponent<CameraZoomer>();
				GameObject game = Make("FindAndSeek", null);
				// Inactive for the same reason as the player: FindAndSeekGame and ScreenPinner
				// start only after MidM, the shelf and the seven fs_ objects exist.
				game.SetActive(false);
				Make("MidM", game);
				game.AddComponent<ScreenPinner>().myCamera = cam;
				FindAndSeekGame fs = game.AddComponent<FindAndSeekGame>();
				fs.MandatoryItems = new List<FindAndSeekObject>();
				fs.numObjectsToFind = 0;
				GameObject shelf = Make("shelf", game);
				foreach (string item in new[] { "Old_Key", "Candle", "Glass", "Coaster", "Bottle", "Dagger", "Map" })
					Make<FindAndSeekObject>("fs_" + item, shelf).gameObject.AddComponent<MeshRenderer>();
				game.SetActive(true);
			}
		}

		// The next object the list on the HUD asks for that is still hidden.
		static FindAndSeekObject NextListed()
		{
			// Entry names are collected first; the first object that is not inactive and whose
			// name is in that list wins. Returns null when nothing listed is still hidden.
			List<string> listed = new List<string>();
			foreach (GameObject entry in FindAndSeekGame.Instance.FindAndSeekHUDComponent.findAndSeekGameObjects)
				listed.Add(entry.name);
			foreach (FindAndSeekObject o in Object.FindObjectsOfType(typeof(FindAndSeekObject)))
				if (!o.inactive && listed.Contains(o.name))
					return o;
			return null;
		}

		// Taps the listed objects one by one, as the player reads them off the list, until the list is done or max are found.
		static int TapListed(Game game, int max = 99)
		{
			int found = 0;
			// Each round waits at most 60 frames for a listed hidden object. The loop ends when
			// none appears in that time or when max taps are made. NextListed is called again
			// below because the value inside Run is not kept. With max 2, exactly two taps return
			// 2.
			while (found < max && game.Run(() => NextListed() != null, 60))
			{
				EngineHost.Click(NextListed().gameObject);
				found++;
			}
			return found;
		}

		// From the map, explores the Lounge and runs until its hidden-object game is set up.
		static void SearchLounge(Game game)
		{
			// The prefabs must exist before the click, because the location scene instantiates
			// them as it loads.
			BuildHiddenObjectPrefabs();
			Click(game, "Lounge");
			Click(game, "btn_explore");
			// The game must report IsSetUp before its list is read.
			Assert.True(game.Run(() => FindAndSeekGame.Instance != null && FindAndSeekGame.Instance.IsSetUp), "the hidden-object game never set up");
		}

		// Runs a test body in a fresh game whose scenes the test builds.
		static void Play(Action<Game> body)
		{
			using (Game game = new Game())
			{
				// EngineHost.SceneLoaded is static. Removing the handler in finally, even when the
				// body throws, keeps the next Play from adding a second copy and building every
				// scene twice.
				EngineHost.SceneLoaded += BuildScene;
				try
				{
					body(game);
				}
				finally
				{
					EngineHost.SceneLoaded -= BuildScene;
				}
			}
		}

		static void Click(Game game, string name)
		{
			// Waits the default 6000 frames for an active object with that name, then clicks the
			// first one Find returns.
			Assert.True(game.Run(() => GameObject.Find(name) != null), name + " never showed");
			EngineHost.Click(GameObject.Find(name));
		}

		// Accepts an assignment as the mission giver does: its locations open.
		static void Accept(int id)
		{
			// Needs the definitions that BootWithCharacter loads.
			Assignment a = DefinitionLoader.Instance.GetAssignment(id);
			a.status = QuestStatus.Accepted;
			// Stored under ACTIVE_ASSIGNMENT_ plus the id, as the assignment's JSON.
			PlayerStateManager.Instance.AddEntry("ACTIVE_ASSIGNMENT_" + id, a.ToJSON(), false);
			foreach (Location l in a.locationUnlocks)
				QuestManager.Instance.OnUnlockLocation(l);
		}

		// Boots with a character at the given tutorial step, presses Play and runs until the area map has faded in.
		static void EnterArea(Game game, TutorialStep step, bool waitForPopups = true)
		{
			// The order matters: definitions load first for Accept, and the map prefabs are built
			// before Play loads the map scene.
			game.BootWithCharacter();
			TutorialManager.Instance.CurrentTutorialStep = step;
			Accept(1);
			BuildMapPrefabs();
			EngineHost.Click(GameObject.Find("btn_playMission"));
			Assert.True(game.Run(() => AreaMap.Instance != null && AreaMap.Instance.isSceneFadedIn), "the area never showed");
			// Closes the daily reward popup and then a btn_close popup.
			Click(game, "btn_x");
			Click(game, "btn_close");
			// Short-circuits when waitForPopups is false, so the Run is skipped.
			Assert.True(!waitForPopups || game.Run(() => AreaMap.Instance.IsOnePassCompleted()), "the map's popups never finished");
		}

		[Fact]
		public void ExploringALocationSpendsEnergyAndLoadsIt()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				Assert.Equal("Dal Riata", Application.loadedLevelName);
				// Two energy against a cost of three must open the buy menu and leave energy and
				// scene unchanged. With exactly three, the explore goes through and leaves 3 − 3 =
				// 0.
				PlayerManager.Instance.CurrentEnergy = 2;
				Click(game, "Lounge");
				Assert.Equal("3", GameObject.Find("energyCostValue").GetComponent<TextMesh>().text);
				Click(game, "btn_explore");
				Assert.True(game.Run(() => GameObject.Find("BuyEnergyMenu(Clone)") != null), "too little energy never opened the energy menu");
				// Gives the game 90 frames in which to spend energy or change scene wrongly before
				// checking.
				game.Run(() => false, 90);
				Assert.Equal(2, PlayerManager.Instance.CurrentEnergy);
				Assert.Equal("Dal Riata", Application.loadedLevelName);
				PlayerManager.Instance.CurrentEnergy = 3;
				Click(game, "btn_explore");
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata-Lounge"), "the location never loaded");
				Assert.Equal(0, PlayerManager.Instance.CurrentEnergy);
			});
		}

		[Fact]
		public void ALockedRoomOpensWithABoughtKey()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				// 150 coins less the key's price leaves the 50 checked below.
				PlayerManager.Instance.Coins = 150;
				Room room = DefinitionLoader.Instance.GetRoom("Dal Riata-Back Room");
				Assert.True(room.IsLocked);
				Click(game, "Back Room");
				Click(game, "btn_buyFor");
				Click(game, "btn_buy");
				Assert.Equal(50, PlayerManager.Instance.Coins);
				Assert.True(InventoryManager.Instance.HasItem("Back Room Key"));
				Click(game, "btn_useNow");
				// Two frames let the unlock take effect before the room is checked.
				game.Run(() => false, 2);
				Assert.False(room.IsLocked);
				Assert.Null(GameObject.Find("Back Room"));
				Assert.True(InventoryManager.Instance.HasItem("Dal Riata-Back Room"));
			});
		}

		[Fact]
		public void EnoughXPLevelsUpAndRefillsEnergy()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				int gems = PlayerManager.Instance.Gems;
				PlayerManager.Instance.CurrentEnergy = 1;
				// 120 XP lifts level 1 to 2. Energy must refill from 1 to the new maximum of 35.
				PlayerManager.Instance.CurrentXP = 120;
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(LevelUpMenu)) != null && PlayerManager.Instance.CurrentLevel == 2), "the level up menu never showed");
				Assert.Equal(2, PlayerManager.Instance.CurrentLevel);
				Assert.Equal(35, PlayerManager.Instance.MaxEnergy);
				Assert.Equal(35, PlayerManager.Instance.CurrentEnergy);
				Assert.True(PlayerManager.Instance.Gems >= gems);
				Click(game, "btn_close");
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(LevelUpMenu)) == null));
				// The point is read after the menu has closed.
				Assert.Equal("1", PlayerStateManager.Instance.GetEntry("unusedUpgradePoints", "0"));
			});
		}

		[Fact]
		public void FacebookShareFromTheLevelUpMenuScreenshotFromTheMapAndInvite()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				GameServer.GameState state = game.Service<GameServer.GameState>();
				// The share signs in the stand-in's account of this device: a gem, a Facebook post counted, the account's id on the server.
				PlayerManager.Instance.CurrentXP = 120;
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(LevelUpMenu)) != null), "the level up menu never showed");
				// Two frames let the menu settle before the gem count is taken.
				game.Run(() => false, 2);
				int gems = PlayerManager.Instance.Gems;
				Click(game, "btn_share");
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(LevelUpMenu)) == null), "the share never closed the menu");
				Assert.Equal(gems + 1, PlayerManager.Instance.Gems);
				Assert.True(DefinitionLoader.Instance.GetAchievementGroup((int)Achievement.Goal.FacebookPosts).steps[0].complete);
				// Waits until some account on the server holds this device's id as its
				// facebook_id. The state is read under a lock on the state object.
				Assert.True(game.Run(() => { lock (state) return state.ByEmail.Values.Any(a => a.facebook_id == SystemInfo.deviceUniqueIdentifier); }));

				// A screenshot from the map HUD, posted with the publish permission asked for on the way, is among the account's photos.
				bool posted = false;
				SocialNetworking.FacebookMgr.onWallPostDidComplete = () => posted = true;
				Click(game, "btn_photo");
				Assert.True(game.Run(() => posted), "the screenshot was never posted");
				// Fetches me/<edge> through the graph API and runs frames until the callback has
				// stored the data list.
				Func<string, List<object>> posts = edge =>
				{
					List<object> data = null;
					Prime31.Facebook.instance.graphRequest("me/" + edge, (error, answer) => data = (List<object>)((Dictionary<string, object>)answer)["data"]);
					Assert.True(game.Run(() => data != null));
					return data;
				};
				Assert.Contains(posts("photos"), p => (string)((Dictionary<string, object>)p)["message"] == "This is a screenshot from Lost Girl!");

				// An invite completes.
				string invited = null;
				Action<string> done = url => invited = url;
				// Unsubscribed right after, so the handler does not outlive this step.
				Prime31.FacebookManager.dialogCompletedWithUrlEvent += done;
				SocialNetworking.FacebookMgr.InviteFriends();
				Assert.True(game.Run(() => invited != null), "the invite never completed");
				Prime31.FacebookManager.dialogCompletedWithUrlEvent -= done;

				// The Facebook menu: send with nothing typed posts nothing; a typed message reaches the feed for one gem, and the menu closes.
				GameObject prefab = Prefab("Menus/FacebookMenu");
				Button("send_btn", prefab);
				Button("cancel_btn", prefab);
				GameObject field = Button("messageField", prefab);
				field.AddComponent<TextMesh>();
				field.AddComponent<InputField>();
				prefab.AddComponent<FacebookMenu>();
				// A live copy of the prefab. Unity's equality checks make the reference compare
				// equal to null once the copy is destroyed, which the checks on menu rely on.
				FacebookMenu menu = ((GameObject)Object.Instantiate(prefab)).GetComponent<FacebookMenu>();
				int feed = posts("feed").Count;
				gems = PlayerManager.Instance.Gems;
				Click(game, "send_btn");
				game.Run(() => false, 5);
				// Five frames in which an empty send could wrongly close the menu, post or pay.
				Assert.True(menu != null, "an empty message closed the menu");
				Assert.Equal(feed, posts("feed").Count);
				Assert.Equal(gems, PlayerManager.Instance.Gems);
				SocialTests.Type(menu.GetComponentInChildren<InputField>(), "Bo says hi");
				Click(game, "send_btn");
				Assert.True(game.Run(() => menu == null), "the send never closed the menu");
				// Waits for the gem to change, then five more frames, so that a second gem would
				// show in the exact count.
				Assert.True(game.Run(() => PlayerManager.Instance.Gems != gems), "the post never gave its gem");
				game.Run(() => false, 5);
				Assert.Equal(gems + 1, PlayerManager.Instance.Gems);
				Assert.Contains(posts("feed"), p => ((Dictionary<string, object>)p).ContainsValue("Bo says hi"));
			});
		}

		[Fact]
		public void TutorialPopupsAdvanceTheStepWhenClosed()
		{
			Play(game =>
			{
				// Starts before the welcome and does not wait for the map's popups, because the
				// welcome itself holds the map.
				EnterArea(game, TutorialStep.CharacterCreatorFaeType, false);
				Assert.True(game.Run(() => TutorialManager.Instance.IsPopupActive), "the welcome never showed");
				Assert.Equal(TutorialStep.FirstAtTheDal, TutorialManager.Instance.CurrentTutorialStep);
				Assert.True(TutorialManager.Instance.IsPopupActive);
				Click(game, "btn_close");
				Assert.True(game.Run(() => !TutorialManager.Instance.IsPopupActive));
				Assert.Equal(TutorialStep.FirstAssignmentBlocker, TutorialManager.Instance.CurrentTutorialStep);
				// The step is saved as its int value in text.
				Assert.Equal(((int)TutorialStep.FirstAssignmentBlocker).ToString(), PlayerStateManager.Instance.GetEntry("TUTORIAL_STEP"));
				// the location menu's first blocker holds the menu until it is read
				Assert.True(game.Run(() => AreaMap.Instance.IsOnePassCompleted()));
				Click(game, "Lounge");
				Assert.True(game.Run(() => TutorialManager.Instance.IsPopupActive), "the location tutorial never showed");
				// Clicks the btn_close inside the blocker itself. A bare name search could hit the
				// location menu's own btn_close.
				EngineHost.Click(((TutorialBlocker)Object.FindObjectOfType(typeof(TutorialBlocker))).transform.Find("btn_close").gameObject);
				Assert.True(game.Run(() => TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstMissionGiverArrow));
			});
		}

		[Fact]
		public void TappingTheMapWalksThePlayerThere()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				Transform player = PlayerCharacter.Instance.transform;
				// The world point (100, 0, 50) lies on the ground box, so the tap at its screen
				// position hits the ground.
				Vector3 target = Camera.main.WorldToScreenPoint(new Vector3(100f, 0f, 50f));
				EngineHost.ClickAt(target);
				game.Run(() => false, 5);
				// Compared to one decimal place.
				Assert.Equal(100f, player.GetComponent<NavMeshAgent>().destination.x, 1);
				// Allows 3000 frames for the walk to end within one unit of the target on top of
				// the ground.
				Assert.True(game.Run(() => Vector3.Distance(player.position, new Vector3(100f, 0.5f, 50f)) < 1f, 3000), "the player never got there");
			});
		}

		[Fact]
		public void FindingAllListedObjectsWinsXPCoinsAndLocationProgress()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				SearchLounge(game);
				Location lounge = DefinitionLoader.Instance.GetLocation("Dal Riata-Lounge");
				int xp = CharacterManager.Instance.CurrentXP, coins = PlayerManager.Instance.Coins;
				// Every listed object must be found by tapping, one per item the game asks for.
				Assert.Equal(FindAndSeekGame.Instance.GetNumItemsToFind(), TapListed(game));
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(EndGameMenuFS)) != null), "the end menu never showed");
				EndGameMenuFS end = (EndGameMenuFS)Object.FindObjectOfType(typeof(EndGameMenuFS));
				Assert.True(end.successOverlay.activeSelf);
				// A full search pays 12 XP and 30 coins and takes the Lounge to 50 percent.
				Assert.Equal(xp + 12, CharacterManager.Instance.CurrentXP);
				Assert.Equal(coins + 30, PlayerManager.Instance.Coins);
				Assert.Equal(50, lounge.CurrentProgressPercent);
				Assert.True(InventoryManager.Instance.HasItem("Torn Note"));
				EngineHost.Click(end.transform.Find("btn_close").gameObject);
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata" && AreaMap.Instance.isSceneFadedIn), "the map never came back");
			});
		}

		[Fact]
		public void OnlyListedObjectsCountAndTheClockRunningOutPaysForWhatWasFound()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				SearchLounge(game);
				Location lounge = DefinitionLoader.Instance.GetLocation("Dal Riata-Lounge");
				int xp = CharacterManager.Instance.CurrentXP, coins = PlayerManager.Instance.Coins;
				// Taps each object that is neither the next listed one nor one that
				// OnGetSceneObject returns. None of these may count as found.
				foreach (FindAndSeekObject o in Object.FindObjectsOfType(typeof(FindAndSeekObject)))
					if (NextListed() != null && o.name != NextListed().name && FindAndSeekGame.Instance.OnGetSceneObject(o.name) == null)
						EngineHost.Click(o.gameObject);
				Assert.Equal(0, FindAndSeekGame.Instance.GetNumFoundItems());
				// Two of the listed objects are found, which leaves the search unfinished.
				Assert.Equal(2, TapListed(game, 2));
				Assert.False(FindAndSeekGame.Instance.isFindAndSeekComplete());
				// Allows 300 * 30 + 300 = 9300 frames for the clock to run out.
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(EndGameMenuFS)) != null, 300 * 30 + 300), "the clock never ran out");
				EndGameMenuFS end = (EndGameMenuFS)Object.FindObjectOfType(typeof(EndGameMenuFS));
				Assert.True(end.failureOverlay.activeSelf);
				// Two finds on a lost search pay 4 XP and 10 coins, with no progress.
				Assert.Equal(xp + 4, CharacterManager.Instance.CurrentXP);
				Assert.Equal(coins + 10, PlayerManager.Instance.Coins);
				Assert.Equal(0, lounge.CurrentProgressPercent);
			});
		}

		[Fact]
		public void DreamVisionsShowsHiddenObjectsAndTheMagnifierToggles()
		{
			Play(game =>
			{
				EnterArea(game, Playing);
				// Two charges: the first use takes one, and the cooldown checks below spend the
				// other.
				InventoryManager.Instance.AddItem("Dream Visions", 2);
				SearchLounge(game);
				FindSeekHUD hud = (FindSeekHUD)HUDBase.Instance;
				Click(game, "tab_faePowers");
				Assert.True(game.Run(() => hud.faePowersHUD.GetComponentInChildren<DreamVisions>() != null), "no Dream Visions button");
				DreamVisions power = hud.faePowersHUD.GetComponentInChildren<DreamVisions>();
				EngineHost.Click(power.gameObject);
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfItem("Dream Visions"));
				List<Vector3> shown = new List<Vector3>();
				// Every effect that is shown must sit exactly on some hidden object.
				foreach (GameObject e in EffectsManager.Instance.effects)
					shown.Add(e.transform.position);
				Assert.NotEmpty(shown);
				foreach (Vector3 p in shown)
					Assert.Contains(Object.FindObjectsOfType(typeof(FindAndSeekObject)), o => ((FindAndSeekObject)o).transform.position == p);
				Click(game, "btn_magnifier");
				Assert.NotNull(GameObject.Find("Magnifier(Clone)"));
				// The camera zoomer is off while the magnifier shows and comes back on when it
				// closes.
				Assert.False(CameraZoomer.Instance.enabled);
				Click(game, "btn_magnifier");
				game.Run(() => false, 2);
				Assert.Null(GameObject.Find("Magnifier(Clone)"));
				Assert.True(CameraZoomer.Instance.enabled);
				// taps during the 5 s cooldown spend nothing; the cooldown stands still while the buy menu pauses the clock
				Func<int> tap = () =>
				{
					// Opens the powers tab again when the button is hidden, waits a frame, taps,
					// and returns the charges left.
					if (!power.gameObject.activeInHierarchy)
						Click(game, "tab_faePowers");
					game.Run(() => false, 1);
					EngineHost.Click(power.gameObject);
					return InventoryManager.Instance.GetQuantityOfItem("Dream Visions");
				};
				Assert.Equal(1, tap());
				EngineHost.Click(power.transform.Find("buy").gameObject);
				// Two hundred frames pass with the buy menu open, then it is closed. The tap after
				// must still spend nothing; 150 further frames later, the cooldown has run out and
				// the tap spends the last charge.
				game.Run(() => false, 200);
				Click(game, "btn_close");
				Assert.Equal(1, tap());
				game.Run(() => false, 150);
				Assert.Equal(0, tap());
			});
		}
	}
}
