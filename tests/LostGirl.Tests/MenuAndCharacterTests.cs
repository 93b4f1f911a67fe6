// The menu and character jobs: splash and main menu, creating a character, changing its name, the clothing store and deleting a character slot.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace LostGirl.Tests
{
	public class MenuAndCharacterTests
	{
		/// <summary>
		/// Counter appended to every Asset path so that each call gets a distinct path, even when
		/// two assets share a name. It is static and never reset, so paths stay distinct across all
		/// the tests in this class.
		/// </summary>
		static int assetCount;
		/// <summary>
		/// Every object handed out by Asset or TutorialPrefab. Child checks this set to decide
		/// whether a child should also be an asset or a plain scene object. The set only grows.
		/// </summary>
		static readonly HashSet<GameObject> assets = new HashSet<GameObject>();

		// A prefab: an object outside the scene, as Resources.Load hands back.
		static GameObject Asset(string name)
		{
			// The path has the form MenuAndCharacterTests/<count>/<name>. For example, the first
			// two calls with "item" use "MenuAndCharacterTests/0/item" and
			// "MenuAndCharacterTests/1/item".
			GameObject go = (GameObject)Resources.Load("MenuAndCharacterTests/" + assetCount++ + "/" + name, typeof(GameObject));
			assets.Add(go);
			return go;
		}

		/// <summary>
		/// Children of an asset are made with Asset so the whole prefab stays outside the scene.
		/// Children of a scene object are made with new GameObject, which places them in the scene.
		/// The listed components are added in the given order.
		/// </summary>
		static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			// An asset parent here means the child must not be a scene object either. Otherwise a
			// prefab would carry a child that also shows up in the scene and that GameObject.Find
			// could return.
			GameObject go = assets.Contains(parent) ? Asset(name) : new GameObject(name);
			go.transform.parent = parent.transform;
			foreach (Type t in components)
				go.AddComponent(t);
			return go;
		}

		static GUIButton Button(GameObject parent, string name)
		{
			// Gives the object a BoxCollider and a GUIButton. That is the shape of every object
			// the Click helper targets by name.
			return Child(parent, name, typeof(BoxCollider), typeof(GUIButton)).GetComponent<GUIButton>();
		}

		static TextProcessor Text(GameObject parent, string name)
		{
			// A MeshRenderer and TextMesh are added before the TextProcessor so they already exist
			// on the object when the processor is attached. Callers read the TextMesh back through
			// the returned component.
			return Child(parent, name, typeof(MeshRenderer), typeof(TextMesh), typeof(TextProcessor)).GetComponent<TextProcessor>();
		}

		/// <summary>
		/// Builds the hierarchy the Scroller's fields point into: scrollIndicator, then Translate
		/// with joint1 and joint2 under it, plus a scrollObjects container. The collider is added
		/// first, so go.collider is already set when it is assigned to scrollCollider.
		/// </summary>
		static Scroller MakeScroller(GameObject go)
		{
			go.AddComponent<BoxCollider>();
			GameObject indicator = Child(go, "scrollIndicator");
			GameObject translate = Child(indicator, "Translate");
			Child(translate, "joint1");
			Child(translate, "joint2");
			Scroller s = go.AddComponent<Scroller>();
			s.scrollCollider = go.collider;
			s.scrollObjects = Child(go, "scrollObjects").transform;
			s.scrollIndicator = indicator.transform;
			return s;
		}

		static ScreenPinner Pinner(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			// MidL and MidR sit 1000 units apart, symmetric about x = 0, so they give the pinner a
			// left and a right anchor.
			Child(go, "MidL").transform.position = new Vector3(-500f, 0f, 0f);
			Child(go, "MidR").transform.position = new Vector3(500f, 0f, 0f);
			return go.AddComponent<ScreenPinner>();
		}

		// The tutorial popup prefabs that TutorialManager loads.
		static void TutorialPrefab(string path, string button)
		{
			// Loads by the exact path given, with no counter. A later load of the same path gets
			// back this same object and its added parts. Adding the root to assets makes every
			// child built under it an asset as well.
			GameObject root = (GameObject)Resources.Load(path, typeof(GameObject));
			assets.Add(root);
			TutorialBlocker b = root.AddComponent<TutorialBlocker>();
			b.spotlight = Child(root, "spotlight").transform;
			b.box = Child(root, "box").transform;
			b.tutorialArrowPrefab = Asset("tutorialArrow");
			b.tutorialTitle = Text(root, "title");
			b.tutorialText = Text(root, "text");
			b.characterPlateRenderer = Child(root, "plate", typeof(MeshRenderer)).renderer;
			// The button is not kept in a field. Tests find it by the given name: btn_close on the
			// spotlight popup, btn_ok on the non-spotlight one.
			Button(root, button);
		}

		// The CharacterSelector scene's character creator, as the scene holds it.
		static void BuildCreator(string scene)
		{
			// Runs for every scene load while a Scenes hook is active. It builds only for
			// CharacterSelector and ignores other scenes.
			if (scene != "CharacterSelector")
				return;
			TutorialPrefab("Prefabs/Tutorial/TutorialPopupWithButton", "btn_close");
			TutorialPrefab("Prefabs/Tutorial/NonSpotlightTutorial", "btn_ok");
			new GameObject("TutorialMount");
			GameObject root = new GameObject("CharacterCreator");
			// The root stays inactive while components are added and fields are set, and is turned
			// on at the end. So the manager's Awake and OnEnable run only after every reference
			// below is in place.
			root.SetActive(false);
			Child(root, "mainCollider", typeof(BoxCollider));
			CharacterCreatorManager m = root.AddComponent<CharacterCreatorManager>();
			m.activePanelTabs = new GameObject[8];
			// Eight tabs, each with active, grey and inactive children. The creator test reads tab
			// 6's grey child to see whether the facial-hair tab is disabled.
			for (int i = 0; i < 8; i++)
			{
				m.activePanelTabs[i] = Child(root, "tab" + i);
				foreach (string state in new[] { "active", "grey", "inactive" })
					Child(m.activePanelTabs[i], state);
			}
			m.customModel = Child(root, "model", typeof(Animation)).AddComponent<CharacterModel>();
			m.modelRotator = m.customModel.gameObject.AddComponent<TouchRotator>();
			m.characterCamera = Child(root, "characterCamera").AddComponent<Camera>();
			m.characterCamera.orthographicSize = 300f;
			m.GUICamera = Child(root, "GUICamera").AddComponent<Camera>();
			m.myPinner = Pinner(root, "pinner");
			m.characterPinner = Child(root, "characterPinner").AddComponent<ScreenPinner>();
			m.characterPositioner = Child(root, "positioner").AddComponent<LerpPinner>();
			m.nextButton = Button(root, "next");
			m.backButton = Button(root, "back");
			m.closeButton = Button(root, "btn_skip");
			// Not stored on the manager. The cheat test waits for this name to appear as its sign
			// that the creator is showing, then clicks it.
			Button(root, "btn_Random");
			m.nextButtonText = Text(root, "nextText");
			m.panelMount = Child(root, "panelMount").transform;
			m.loadingIndicatorBlocker = Child(root, "loading");
			GameObject fae = m.faeSelectionPanelPrefab = Asset("faeSelectionPanel");
			Child(fae, "descriptionMount");
			// One button per fae type, named btn_fae_<type>, each with a renderable active child.
			// These buttons are children of the fae panel asset, so they are assets too.
			foreach (string type in new[] { "Lycan", "Telepath", "Succubus", "DaoineSidhe", "Oracle" })
				Child(Button(fae, "btn_fae_" + type).gameObject, "active", typeof(MeshRenderer));
			GameObject generic = Asset("genericPanel");
			m.genericPanelPrefab = generic.AddComponent<CharacterCreatorPanel>();
			m.genericPanelPrefab.title = Text(generic, "title");
			m.genericPanelPrefab.scroller = MakeScroller(Child(generic, "scroller"));
			m.genericPanelPrefab.itemPrefab = Asset("item").AddComponent<CharacterPanelItem>();
			m.nameEntryPanelPrefab = Asset("nameEntryPanel");
			// The name field sits two levels down, nameEntryPanel, then text, then text_nameValue.
			// It carries text display, a collider, a GUIButton and an InputField, so TypeInto can
			// click it and then type.
			Child(Child(m.nameEntryPanelPrefab, "text"), "text_nameValue", typeof(MeshRenderer), typeof(TextMesh), typeof(TextProcessor), typeof(BoxCollider), typeof(GUIButton), typeof(InputField));
			root.SetActive(true);
		}

		/// <summary>
		/// Hooks a scene builder into EngineHost.SceneLoaded for the length of a using block and
		/// unhooks it on Dispose. Tests open it outside the Game's using, so the Game is disposed
		/// first and the builder stays hooked until then.
		/// </summary>
		sealed class Scenes : IDisposable
		{
			readonly Action<string> build;

			public Scenes(Action<string> build)
			{
				this.build = build;
				EngineHost.SceneLoaded += build;
			}

			public void Dispose()
			{
				EngineHost.SceneLoaded -= build;
			}
		}

		static GameServer.GameState Server(Game game)
		{
			return game.Service<GameServer.GameState>();
		}

		static void Click(Game game, string name)
		{
			// GameObject.Find returns only active objects, so the assert fails when the target is
			// hidden as well as when it is missing.
			GameObject go = GameObject.Find(name);
			Assert.True(go != null, name + " is not showing");
			EngineHost.Click(go);
			// The condition is never true, so Run goes on until its limit of 2 is spent. This
			// gives the click time to take effect before the caller asserts.
			game.Run(() => false, 2);
		}

		static void TypeInto(Game game, string field, string text)
		{
			// The field is clicked first, presumably to focus it, and only then is the text sent.
			Click(game, field);
			EngineHost.Type(text);
			game.Run(() => false, 2);
		}

		[Fact]
		public void ASplashTapSkipsToTheMainMenuWhoseButtonsRunTheSlideshow()
		{
			using (Game game = new Game())
			{
				Host.Start(game.Url);
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(SplashScreen)) != null));
				SplashScreen splash = (SplashScreen)Object.FindObjectOfType(typeof(SplashScreen));
				// Stretching the clip to 3600 keeps the splash from ending on its own within the
				// wait of 1800 below. Reaching the menu therefore shows the tap skipped it.
				splash.animation["Splash_Screen2"].clip.length = 3600f;
				EngineHost.Click(Button(splash.gameObject, "tap").gameObject);
				Assert.True(game.Run(() => GameObject.Find("btn_playMission") != null, 1800), "the tap did not skip the splash");

				MainMenu menu = (MainMenu)Object.FindObjectOfType(typeof(MainMenu));
				// Three pages, so the page label runs from "1 / 3" to "3 / 3". The clicks below
				// check that both ends wrap around.
				menu.tutorialNum = 3;
				menu.mainMenuRoot.AddComponent<Animation>();
				menu.menuBG = Child(menu.gameObject, "menuBG");
				menu.mainPlane = Child(menu.gameObject, "mainPlane", typeof(MeshRenderer));
				menu.backPlane = Child(menu.gameObject, "backPlane", typeof(MeshRenderer));
				menu.slider = Child(menu.gameObject, "slider", typeof(Animation));
				menu.hudBar = Child(menu.gameObject, "hudBar", typeof(Animation));
				menu.pageNum = Child(menu.slideShowRoot, "pageNum", typeof(TextMesh)).GetComponent<TextMesh>();
				// The menu's objects and buttons are added after the scene loads, since the loaded
				// MainMenu is not built with them.
				Button(menu.mainMenuRoot, "btn_tutorial");
				foreach (string b in new[] { "btn_left", "btn_right", "btn_toMenu" })
					Button(menu.slideShowRoot, b);

				Click(game, "btn_tutorial");
				Assert.True(menu.slideShowRoot.activeInHierarchy);
				Assert.False(menu.mainMenuRoot.activeSelf);
				Assert.Equal("1 / 3", menu.pageNum.text);
				Click(game, "btn_right");
				Assert.True(game.Run(() => menu.pageNum.text == "2 / 3"));
				Click(game, "btn_left");
				Assert.True(game.Run(() => menu.pageNum.text == "1 / 3"));
				Click(game, "btn_left");
				Assert.True(game.Run(() => menu.pageNum.text == "3 / 3"), "left of the first page wraps to the last");
				Click(game, "btn_right");
				Assert.True(game.Run(() => menu.pageNum.text == "1 / 3"), "right of the last page wraps to the first");
				Click(game, "btn_toMenu");
				Assert.True(menu.mainMenuRoot.activeSelf);
				Assert.False(menu.slideShowRoot.activeSelf);

				Click(game, "btn_playMission");
				Assert.True(game.Run(() => Application.loadedLevelName == "CharacterSelector"));
			}
		}

		[Fact]
		public void TheCheatButtonStartsARandomNewCharacterAtTheChosenMission()
		{
			using (new Scenes(BuildCreator))
			using (Game game = new Game())
			{
				game.Boot();
				MainMenu menu = (MainMenu)Object.FindObjectOfType(typeof(MainMenu));
				menu.cheatInputField = Child(menu.mainMenuRoot, "cheatInput", typeof(TextMesh)).GetComponent<TextMesh>();
				// Mission 3 is chosen. The final checks expect assignment 3 active, assignment 1
				// not active and assignment 2 marked done.
				menu.cheatInputField.text = "3";
				Button(menu.mainMenuRoot, "CheatButton");
				Click(game, "CheatButton");
				Assert.True(game.Run(() => GameObject.Find("btn_Random") != null), "no character creator");
				Click(game, "btn_Random");
				CharacterConfiguration config = CharacterManager.Instance.PlayerConfiguration;
				Assert.NotEmpty(config.face);
				Assert.NotEmpty(config.hairColor);
				// A facial-hair value is present exactly when the random body is male.
				Assert.Equal(config.GetBodyType() == BodyType.Male, config.facialHair != string.Empty);
				Assert.Equal("CREATE", GameObject.Find("nextText").GetComponent<TextMesh>().text);
				Click(game, "btn_skip");
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata Loader"));
				// The saved config string starts with name, fae type and face joined by colons.
				// Assert.Single also checks that exactly one character was created.
				Assert.StartsWith(config.name + ":" + config.faeType + ":" + config.face, Assert.Single(Server(game).Characters.Values).config);
				Assert.Contains(QuestManager.Instance.getActiveAssignments(), a => a.id == 3);
				Assert.DoesNotContain(QuestManager.Instance.getActiveAssignments(), a => a.id == 1);
				Assert.Equal(QuestStatus.Done, DefinitionLoader.Instance.GetAssignment(2).status);
				Assert.Equal(TutorialStep.After, TutorialManager.Instance.CurrentTutorialStep);
			}
		}

		[Fact]
		public void CreatesACharacterThroughThePanelsWithTheTutorialAndTheServersNameCheck()
		{
			using (new Scenes(BuildCreator))
			using (Game game = new Game())
			{
				game.Boot();
				Click(game, "btn_playMission");
				// The arrow is cloned from the tutorialArrowPrefab of a tutorial popup. The extra
				// run of 4 lets the welcome step settle before the close button is looked for.
				Assert.True(game.Run(() => GameObject.Find("tutorialArrow(Clone)") != null), "no welcome tutorial");
				game.Run(() => false, 4);
				CharacterCreatorManager m = (CharacterCreatorManager)Object.FindObjectOfType(typeof(CharacterCreatorManager));
				// btn_close is not yet showing at this point. The test clicks it only after a fae
				// type is chosen.
				Assert.Null(GameObject.Find("btn_close"));

				Click(game, "btn_fae_Succubus");
				Assert.Equal(FaeType.Succubus, CharacterManager.Instance.PlayerConfiguration.faeType);
				Assert.NotNull(GameObject.Find("Succubus(Clone)"));
				// Succubus gives a female body, so tab 6 shows as grey.
				Assert.True(m.activePanelTabs[6].transform.Find("grey").gameObject.activeSelf, "a female has no facial hair tab");
				Click(game, "btn_close");
				Assert.True(game.Run(() => GameObject.Find("btn_ok") != null), "no random tutorial");
				Assert.Equal(TutorialStep.CharacterCreatorRandom, TutorialManager.Instance.CurrentTutorialStep);
				Click(game, "btn_ok");
				Assert.True(game.Run(() => TutorialManager.Instance.CurrentTutorialStep == TutorialStep.FirstAtTheDal));

				TextMesh title = m.nextButtonText.GetComponent<TextMesh>();
				// Six clicks on next reach the last panel, where the label reads CREATE. One click
				// on back returns to the eye-color panel and the label reads NEXT again.
				for (int i = 0; i < 6; i++)
					Click(game, "next");
				Assert.Equal("CREATE", title.text);
				Click(game, "back");
				Assert.Equal("NEXT", title.text);
				Assert.Equal("SELECT YOUR EYE COLOR", GameObject.Find("title").GetComponent<TextMesh>().text);
				Click(game, "next");
				Assert.Equal("CREATE", title.text);

				TypeInto(game, "text_nameValue", "admin");
				Click(game, "next");
				TextMesh name = GameObject.Find("text_nameValue").GetComponent<TextMesh>();
				// "admin" is refused by the server's name check. The field turns red, next stays
				// enabled and no character is stored.
				Assert.True(game.Run(() => name.renderer.material.GetColor("_Color") == Color.red), "a refused name does not turn red");
				Assert.False(m.nextButton.isDisabled());
				Assert.Empty(Server(game).Characters);
				TypeInto(game, "text_nameValue", "Tamsin");
				Assert.Equal(Color.white, name.renderer.material.GetColor("_Color"));
				Click(game, "next");
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata Loader"));
				GameServer.Character c = Assert.Single(Server(game).Characters.Values);
				Assert.Equal("Tamsin", c.display_name);
				Assert.StartsWith("Tamsin:Succubus:", c.config);
				Assert.Equal(c.id, AccountStateManager.Instance.selectableCharacters[0].id);
			}
		}

		static ChangeNameMenu OpenChangeNameMenu()
		{
			GameObject root = new GameObject("ChangeNameMenu");
			// Same wiring order as the scene builders: the menu's fields are filled while the root
			// is inactive, and the root is switched on last.
			root.SetActive(false);
			ChangeNameMenu menu = root.AddComponent<ChangeNameMenu>();
			GameObject field = Child(root, "text_nameValue", typeof(MeshRenderer), typeof(TextMesh), typeof(BoxCollider), typeof(GUIButton), typeof(InputField));
			menu.nameText = field.GetComponent<TextMesh>();
			menu.gemCostText = Child(root, "gemCost", typeof(TextMesh)).GetComponent<TextMesh>();
			menu.nameChangeButton = Button(root, "btn_nameChange");
			root.SetActive(true);
			return menu;
		}

		[Fact]
		public void ChangingTheNameChecksItAndCostsGems()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				CharacterManager.Instance.unusableCharacterNames = new[] { "Bo", "Kenzi" };
				// The cost shown is 5, so 7 gems are enough for exactly one change, leaving 2. The
				// second attempt below then fails for lack of gems.
				PlayerManager.Instance.Gems = 7;
				ChangeNameMenu menu = OpenChangeNameMenu();
				TextMesh name = menu.nameText;
				Assert.Equal("5", menu.gemCostText.text);
				Assert.False(menu.nameChangeButton.gameObject.activeSelf);
				TypeInto(game, "text_nameValue", "Donnie");
				// The character's current name is Donnie, so typing it again keeps the buy button
				// hidden.
				Assert.False(menu.nameChangeButton.gameObject.activeSelf, "the same name cannot be bought");

				foreach (string refused in new[] { "Bo!", "K enzi", "admin" })
				{
					// Resetting the color to black before each attempt means a red field proves
					// that this particular name was refused.
					name.renderer.material.SetColor("_Color", Color.black);
					TypeInto(game, "text_nameValue", refused);
					Click(game, "btn_nameChange");
					Assert.True(game.Run(() => name.renderer.material.GetColor("_Color") == Color.red), refused + " was not refused");
				}
				// None of the three refused names cost gems or changed the username.
				Assert.Equal(7, PlayerManager.Instance.Gems);
				Assert.Equal("Donnie", PlayerManager.Instance.Username);

				TypeInto(game, "text_nameValue", "Tamsin");
				Click(game, "btn_nameChange");
				// The check relies on Unity's overloaded equality, under which a destroyed
				// component compares equal to null.
				Assert.True(game.Run(() => menu == null), "an accepted name closes the menu");
				Assert.Equal(2, PlayerManager.Instance.Gems);
				Assert.Equal("Tamsin", PlayerManager.Instance.Username);
				Assert.True(game.Run(() => Assert.Single(Server(game).Characters.Values).display_name == "Tamsin"));

				menu = OpenChangeNameMenu();
				TypeInto(game, "text_nameValue", "Lauren");
				Click(game, "btn_nameChange");
				// With 2 gems against a cost of 5, the buy menu opens instead. Name and gems stay
				// as they were.
				Assert.True(game.Run(() => GameObject.Find("BuyMenu(Clone)") != null), "too few gems does not open the buy menu");
				Assert.Equal("Tamsin", PlayerManager.Instance.Username);
				Assert.Equal(2, PlayerManager.Instance.Gems);
			}
		}

		// The ClothingStore scene's menu, as the scene holds it.
		static void BuildClothingStore(string scene)
		{
			// Same hook pattern as BuildCreator, acting only on ClothingStore loads.
			if (scene != "ClothingStore")
				return;
			GameObject root = new GameObject("ClothingStore");
			root.SetActive(false);
			ClothingMenu menu = root.AddComponent<ClothingMenu>();
			// Four tab buttons, each with active and inactive children, in the order hats, shirts,
			// pants, shoes.
			menu.tabButtons = new GUIButton[4];
			string[] tabs = { "tab_Hats", "tab_Shirts", "tab_Pants", "tab_Shoes" };
			for (int i = 0; i < tabs.Length; i++)
			{
				menu.tabButtons[i] = Button(root, tabs[i]);
				Child(menu.tabButtons[i].gameObject, "active");
				Child(menu.tabButtons[i].gameObject, "inactive");
			}
			Button(root, "btn_X");
			menu.inventoryMenuRoot = Child(root, "inventory").transform;
			// The scroller and item display are assets, so all the children and buttons built
			// under them stay outside the scene.
			menu.scrollerPrefab = Asset("scroller");
			MakeScroller(menu.scrollerPrefab);
			GameObject display = menu.itemDisplayPrefab = Asset("itemDisplay");
			StoreItemDisplay d = display.AddComponent<StoreItemDisplay>();
			d.titleText = Text(display, "title");
			d.costText = Text(display, "cost");
			d.levelRestrictionText = Text(display, "level");
			d.iconRenderer = Child(display, "icon", typeof(MeshRenderer)).renderer;
			d.coinIcon = Child(display, "coinIcon");
			d.gemIcon = Child(display, "gemIcon");
			d.dealBanner = Child(display, "dealBanner");
			d.newBanner = Child(display, "newBanner");
			d.levelRestrictionBanner = Child(display, "levelRestrictionBanner");
			d.equippedIndicator = Child(display, "equipped");
			d.tryingIndicator = Child(display, "trying");
			foreach (string b in new[] { "btn_buy", "btn_equip", "btn_tryOn" })
				Button(display, b);
			menu.modelToUpdate = Child(root, "model", typeof(Animation)).AddComponent<CharacterModel>();
			menu.characterPositioner = Child(root, "positioner").AddComponent<LerpPinner>();
			menu.mainCollider = Child(root, "mainCollider").AddComponent<BoxCollider>();
			menu.myPinner = Pinner(root, "pinner");
			menu.characterPinner = Child(root, "characterPinner").AddComponent<ScreenPinner>();
			menu.coinsValue = Text(root, "coins");
			menu.gemsValue = Text(root, "gems");
			root.SetActive(true);
		}

		[Fact]
		public void TheClothingStoreTriesOnBuysEquipsAndSaves()
		{
			using (new Scenes(BuildClothingStore))
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				PlayerManager.Instance.Coins = 50;
				SceneManager.Instance.OnLoadScene("ClothingStore", true, false, false);
				Assert.True(game.Run(() => Object.FindObjectOfType(typeof(StoreItemDisplay)) != null), "the store shows no clothes");
				// The store shows a single display, the Navy Captains Hat.
				StoreItemDisplay display = Assert.Single(Object.FindObjectsOfType(typeof(StoreItemDisplay)).Cast<StoreItemDisplay>());
				ClothingItem hat = (ClothingItem)DefinitionLoader.Instance.GetItem("Navy Captains Hat");
				Assert.Equal("50", GameObject.Find("coins").GetComponent<TextMesh>().text);
				Assert.Equal("Navy Captains Hat", display.titleText.GetComponent<TextMesh>().text);

				Click(game, "btn_tryOn");
				Assert.Same(hat, CharacterManager.Instance.TryingClothingItem);
				Assert.True(display.tryingIndicator.activeSelf);
				// Trying the hat on marks it as trying but leaves equip hidden, because the hat is
				// not owned yet.
				Assert.False(display.equipButton.activeSelf, "an item not owned cannot be equipped");

				Click(game, "btn_buy");
				// 50 coins is not enough, so the buy menu opens and nothing is spent or added to
				// the inventory.
				Assert.True(game.Run(() => GameObject.Find("BuyMenu(Clone)") != null), "too few coins does not open the buy menu");
				Assert.Equal(50, PlayerManager.Instance.Coins);
				Assert.Equal(0, InventoryManager.Instance.GetQuantityOfItem(hat));

				PlayerManager.Instance.Coins = 500;
				Click(game, "btn_buy");
				// 500 − 400 shows the hat costs 100 coins. After buying, the buy button goes away,
				// equip shows and the trying mark clears.
				Assert.Equal(400, PlayerManager.Instance.Coins);
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfItem(hat));
				Assert.True(game.Run(() => GameObject.Find("btn_buy") == null));
				Assert.True(display.equipButton.activeSelf);
				Assert.False(display.tryingIndicator.activeSelf);
				Assert.Equal("400", GameObject.Find("coins").GetComponent<TextMesh>().text);

				Click(game, "btn_equip");
				Assert.Same(hat, CharacterManager.Instance.PlayerConfiguration.clothes[ClothingType.Hats]);
				Assert.True(display.equippedIndicator.activeSelf);
				Assert.False(display.equipButton.activeSelf);

				Click(game, "btn_X");
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata Loader"));
				// Leaving the store saves the outfit. The stored config then contains ":Navy
				// Captains Hat".
				Assert.True(game.Run(() => Assert.Single(Server(game).Characters.Values).config.Contains(":Navy Captains Hat")), "the outfit was not saved");
			}
		}

		static RemoveFae OpenRemoveFae(int character, int slot)
		{
			GameObject root = new GameObject("RemoveFae");
			RemoveFae popup = root.AddComponent<RemoveFae>();
			// Setup gets the character id, the user's id and the slot. The btn_use button is added
			// after Setup.
			popup.Setup(character, PlayerManager.Instance.UserID, slot);
			Button(root, "btn_use");
			return popup;
		}

		[Fact]
		public void DeletingACharacterSlotEmptiesItAndAFailedDeleteKeepsThePopup()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int id = PlayerManager.Instance.CharacterID;
				// id + 100 names a character the server does not hold, so the delete fails.
				RemoveFae popup = OpenRemoveFae(id + 100, 0);
				Click(game, "btn_use");
				// After the failure the GUI is active again, an offline error appears, the popup
				// stays open and the server still holds one character.
				Assert.True(game.Run(() => GUIController.Instance.IsActive), "a failed delete leaves the GUI locked");
				Assert.NotNull(GameObject.Find("WebOfflineError(Clone)"));
				Assert.True(popup != null);
				Assert.Single(Server(game).Characters);
				// The failed popup is destroyed by hand, and the wait lets it go before a second
				// popup is made with the same name.
				Object.Destroy(popup.gameObject);
				game.Run(() => false, 2);

				OpenRemoveFae(id, 0);
				Click(game, "btn_use");
				// A successful delete returns to CharacterSelector and empties both the server's
				// characters and the selectable list. The popup is gone and the GUI is active.
				Assert.True(game.Run(() => Application.loadedLevelName == "CharacterSelector"));
				Assert.Empty(Server(game).Characters);
				Assert.Empty(AccountStateManager.Instance.selectableCharacters);
				Assert.Null(GameObject.Find("RemoveFae"));
				Assert.True(GUIController.Instance.IsActive);
			}
		}
	}
}
