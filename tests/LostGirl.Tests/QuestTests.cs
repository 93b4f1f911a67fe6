// The quest jobs: assignments from the mission giver, turning in assignments, cases and mysteries, and questioning.
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace LostGirl.Tests
{
	public class QuestTests
	{
		/// <summary>
		/// The one inactive holder of every prefab loaded here. Unity's == treats a destroyed shelf
		/// as null, so it is made again when needed.
		/// </summary>
		static GameObject shelf;

		// A prefab as Resources.Load hands it out, kept inactive on a shelf so that its parts stay out of the scene.
		static GameObject Prefab(string path)
		{
			if (shelf == null)
			{
				shelf = new GameObject("Shelf");
				shelf.SetActive(false);
				Object.DontDestroyOnLoad(shelf);
			}
			// A child of the inactive shelf stays inactive in the hierarchy. Its scripts do not
			// run, and FindObjectOfType does not see it, so Shown finds only real instances.
			GameObject p = (GameObject)Resources.Load(path);
			p.transform.parent = shelf.transform;
			return p;
		}

		static GameObject Part(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			return go;
		}

		static GUIButton Button(string name, Transform parent)
		{
			GameObject go = Part(name, parent);
			go.AddComponent<BoxCollider>();
			return go.AddComponent<GUIButton>();
		}

		/// <summary>
		/// Adds the component, then fills its unset fields.
		/// </summary>
		static T Add<T>(GameObject go) where T : Component
		{
			T c = go.AddComponent<T>();
			Wire(c);
			return c;
		}

		// Fills the unset inspector fields of a prefab's script with parts as the prefab holds them.
		static void Wire(Component c)
		{
			// Takes inherited public fields as well.
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				object v = f.GetValue(c);
				// A field is filled when it holds null, a destroyed Unity object, or an empty list
				// or array. Any other value, including numbers and strings, is kept.
				if (v is Object o ? o != null : v != null && !(v is IList l && l.Count == 0))
					continue;
				if (t == typeof(Material))
					f.SetValue(c, new Material((Shader)null));
				else if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType()) || t == typeof(GameObject[]) || t == typeof(List<GameObject>))
				{
					Type e = t.IsArray ? t.GetElementType() : typeof(GameObject);
					IList parts = t.IsArray ? Array.CreateInstance(e, 6) : new List<GameObject>();
					for (int i = 0; i < 6; i++)
					{
						object part = Piece(e, f.Name + "_" + (i + 1), c.transform);
						if (t.IsArray)
							parts[i] = part;
						else
							parts.Add(part);
					}
					f.SetValue(c, parts);
				}
				else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t != typeof(Camera))
					f.SetValue(c, Piece(t, f.Name, c.transform));
			}
		}

		static object Piece(Type t, string name, Transform parent)
		{
			GameObject go = Part(name, parent);
			// Every part carries a renderer, text, TextProcessor, collider and Animation, whatever
			// the field asks for.
			go.AddComponent<MeshRenderer>();
			go.AddComponent<TextMesh>();
			go.AddComponent<TextProcessor>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<Animation>();
			if (t == typeof(GameObject))
				return go;
			if (t == typeof(Transform))
				return go.transform;
			// GetComponent comes first, so a TextMesh field gets the TextMesh already added
			// instead of a second one.
			Component c = go.GetComponent(t) ?? go.AddComponent(t);
			// Only components outside the engine's assembly are wired further.
			if (t.Assembly != typeof(Object).Assembly)
				Wire(c);
			return c;
		}

		static string Text(Component c)
		{
			return c.GetComponent<TextMesh>().text;
		}

		// The prefabs that the area, the mission giver, the case screens and the questioning load.
		static void BuildPrefabs()
		{
			// Both avatar icon prefabs get hair, head, eyes and beard renderers.
			foreach (string sex in new[] { "male", "female" })
				foreach (string part in new[] { "hair", "head", "eyes", "beard" })
					Part(part, Prefab("Prefabs/AvatarIcons/" + sex + "_playerIcon").transform).AddComponent<MeshRenderer>();
			GameObject hud = Prefab("HUD/MapHUD");
			Part("HUDCamera", hud.transform).AddComponent<Camera>().gameObject.tag = "HUDCamera";
			MapHUD map = hud.AddComponent<MapHUD>();
			map.questNotificationPrefab = Prefab("HUD/AssignmentNotification");
			Add<AssignmentNotification>(map.questNotificationPrefab).gameObject.AddComponent<Animation>();
			map.questNotificationPrefab.AddComponent<BoxCollider>();
			map.questNotificationPrefab.AddComponent<GUIButton>();
			Wire(map);
			// Wire names parts after fields; renaming gives the names the tests click.
			map.cityButton.name = "btn_city";
			Button("btn_caseFiles", hud.transform);

			// The mission giver frame gets its three mounts before its script.
			GameObject framework = Prefab("Prefabs/MissionGivers/Framework");
			foreach (string mount in new[] { "CharacterMount", "BGMount", "PaperMount" })
				Part(mount, framework.transform);
			framework.AddComponent<MissionGiver>();

			MissionGiverPaper paper = Add<MissionGiverPaper>(Prefab("Prefabs/MissionGivers/Paper/InProgress"));
			// The paper's buttons are renamed for Press and given GUIButtons. Wire made them bare
			// objects because the fields are GameObjects.
			paper.leftButton.name = "btn_left";
			paper.rightButton.name = "btn_right";
			paper.item1BuyBtn.name = "btn_buy1";
			paper.item2BuyBtn.name = "btn_buy2";
			foreach (GameObject b in new[] { paper.leftButton, paper.rightButton, paper.item1BuyBtn, paper.item2BuyBtn })
				b.AddComponent<GUIButton>();
			// Each paper and the case screen get a btn_accept for Press.
			Button("btn_accept", paper.transform);
			Button("btn_accept", Add<MissionCompletePaper>(Prefab("Prefabs/MissionGivers/Paper/Complete")).transform);
			Button("btn_accept", Add<CaseCompleteMenu>(Prefab("Menus/CaseCompleteMenu")).transform);

			ConversationSystem conv = Add<ConversationSystem>(Prefab("Menus/InterrogationMenu"));
			// Each of the six response objects Wire made becomes a clickable option with a bribe
			// box and a warm-touch box.
			foreach (GameObject option in conv.responseObjects)
			{
				option.AddComponent<GUIButton>();
				ConversationSystemResponseOption o = Add<ConversationSystemResponseOption>(option);
				Add<ConversationBribeBox>(o.BribeBox);
				Add<ConversationWarmTouchBox>(o.WarmTouchBox);
			}
			Button("btn_stopQuestion", conv.transform);
			Add<BuyItemPopup>(Prefab("Menus/PowerItemBuy_Popup"));
			// Both spellings of the reward burst path are built. Each node is clickable and holds
			// a RewardObject.
			foreach (string burst in new[] { "Prefabs/RewardExplode", "Prefabs/rewardExplode" })
				foreach (GameObject node in Add<RewardExplosion>(Prefab(burst)).explosionNodes)
				{
					node.AddComponent<GUIButton>();
					Add<RewardObject>(node);
				}
			// One CharacterInfo prefab for each character and each Expression value.
			foreach (string who in new[] { "Trick", "Kenzi", "The Collector" })
				foreach (Expression e in Enum.GetValues(typeof(Expression)))
					Add<CharacterInfo>(Prefab("Characters/Prefabs/Expressions/" + who + "/" + e));
		}

		// The Dal Riata as its scene holds it: cameras, ambience, the map with Trick and Kenzi.
		static void BuildScene(string scene)
		{
			// A scene whose name ends in " Loader" gets only an AreaLoader. Other scenes except
			// the Dal Riata get nothing.
			if (scene.EndsWith(" Loader"))
			{
				new GameObject(scene).AddComponent<AreaLoader>();
				return;
			}
			if (scene != "Dal Riata")
				return;
			new GameObject("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
			new GameObject("Ambience").AddComponent<AmbiencePlayer>();
			GameObject root = new GameObject("Dal Riata");
			// Kept inactive while the NPCs and map are set, so their scripts wake with the fields
			// filled.
			root.SetActive(false);
			MissionGiverPerson trick = Npc<MissionGiverPerson>("Trick", root);
			trick.backgroundSceneName = "Dal Riata-Main Room";
			// Kenzi's interrogation name is the item the questioning test later finds in the
			// inventory.
			Npc<InformerController>("Kenzi", root).interrogationName = "interrogation_1";
			root.AddComponent<AreaMap>().myAreaName = "Dal Riata-Main Room";
			root.SetActive(true);
		}

		static T Npc<T>(string name, GameObject root) where T : NPCController
		{
			GameObject go = Part(name, root.transform);
			T npc = go.AddComponent<T>();
			npc.myCharacterName = name;
			npc.myButton = go.AddComponent<GUIButton>();
			go.AddComponent<BoxCollider>();
			// Each NPC gets an effect child with an Animation.
			npc.effect = Part("effect", go.transform);
			npc.effect.AddComponent<Animation>();
			return npc;
		}

		// Boots with a character, presses Play, closes the daily reward and news, and runs the job in the Dal Riata.
		internal static void AtTheDal(Action<Game> job)
		{
			using (Game game = new Game())
			{
				// Registered before boot so that every scene loaded during the job is built. The
				// finally block removes it, so later tests do not build these scenes.
				EngineHost.SceneLoaded += BuildScene;
				try
				{
					game.BootWithCharacter();
					BuildPrefabs();
					EngineHost.Click(GameObject.Find("btn_playMission"));
					// Waits for each popup in turn and destroys it.
					foreach (string popup in new[] { "DailyRewardMenu(Clone)", "DailyNewsMenu(Clone)" })
					{
						Assert.True(game.Run(() => GameObject.Find(popup) != null), popup + " never showed");
						Object.Destroy(GameObject.Find(popup));
					}
					// The job starts only once the area map reports its pass complete.
					Assert.True(game.Run(() => AreaMap.Instance.IsOnePassCompleted()));
					job(game);
				}
				finally
				{
					EngineHost.SceneLoaded -= BuildScene;
				}
			}
		}

		internal static T Shown<T>(Game game) where T : Component
		{
			Assert.True(game.Run(() => Object.FindObjectOfType(typeof(T)) != null), typeof(T).Name + " never showed");
			return (T)Object.FindObjectOfType(typeof(T));
		}

		static GameObject Child(Component c, string name)
		{
			// Searches inactive children too and returns the first match, or null.
			foreach (Transform t in c.GetComponentsInChildren<Transform>(true))
				if (t.name == name)
					return t.gameObject;
			return null;
		}

		// Clicks a button on the shown paper and runs until the paper has changed.
		static void Press(Game game, Component paper, string button)
		{
			EngineHost.Click(Child(paper, button));
			// Unity's == makes a destroyed paper null, so this waits for it to close.
			Assert.True(game.Run(() => paper == null), button + " left the paper");
		}

		// Clicks the HUD's notification of an assignment: the mission giver shows it.
		static MissionGiverPaper FromNotification(Game game, int id)
		{
			foreach (AssignmentNotification n in Object.FindObjectsOfType(typeof(AssignmentNotification)))
				if (n.CurrentAssignment != null && n.CurrentAssignment.id == id)
					EngineHost.Click(n.gameObject);
			return Shown<MissionGiverPaper>(game);
		}

		static QuestStatus Saved(string key)
		{
			// Reads the saved JSON into a fresh Assignment and returns only its status.
			Assignment read = new Assignment();
			read.FromJSON(PlayerStateManager.Instance.GetEntry(key));
			return read.status;
		}

		static void Cheat(int completed)
		{
			QuestManager.Instance.CheatLoadCompletedAssignment(DefinitionLoader.Instance.GetAssignment(completed));
		}

		[Fact]
		public void AssignmentsAreGivenBrowsedAcceptedAndBought()
		{
			AtTheDal(game =>
			{
			Assignment first = DefinitionLoader.Instance.GetAssignment(1);
			Assignment kenzi = DefinitionLoader.Instance.GetAssignment(10);
			// At the start only assignment 1 is active and saved as Available, with case 1,
			// mystery 1 and Trick open.
			Assert.Equal(new[] { first }, QuestManager.Instance.getActiveAssignments());
			Assert.Equal(QuestStatus.Available, Saved("ACTIVE_ASSIGNMENT_1"));
			Assert.Equal(1, QuestManager.Instance.getActiveCases().Single().id);
			Assert.Equal(1, QuestManager.Instance.getActiveMysteries().Single().id);
			Assert.True(QuestManager.Instance.IsCharacterUnlocked("Trick"));

			// A second assignment from Trick, as the mission cheat jumps ahead: Trick shows both, left and right.
			Cheat(8);
			EngineHost.Click(GameObject.Find("Trick"));
			MissionGiverPaper paper = Shown<MissionGiverPaper>(game);
			Assert.Equal(first.title, Text(paper.title));
			// The paper shows 0 of 1 items held, and the second item row is hidden.
			Assert.Equal("0/1", Text(paper.item1Count));
			Assert.False(paper.item2.activeSelf);
			// Each press replaces the paper, so it is looked up again after every one.
			Press(game, paper, "btn_right");
			paper = Shown<MissionGiverPaper>(game);
			Assert.Equal(kenzi.title, Text(paper.title));
			Press(game, paper, "btn_left");
			paper = Shown<MissionGiverPaper>(game);
			Assert.Equal(first.title, Text(paper.title));

			// Accepting: status saved, the Lounge and Kenzi unlocked.
			Press(game, paper, "btn_accept");
			Assert.True(game.Run(() => MissionGiver.Instance == null));
			Assert.Equal(QuestStatus.Accepted, first.status);
			Assert.Equal(QuestStatus.Accepted, Saved("ACTIVE_ASSIGNMENT_1"));
			Assert.True(QuestManager.Instance.IsLocationUnlocked("Dal Riata", "Lounge"));
			// Kenzi stays locked until assignment 10 is accepted from its notification.
			Assert.False(QuestManager.Instance.IsCharacterUnlocked("Kenzi"));
			Press(game, FromNotification(game, 10), "btn_accept");
			Assert.True(game.Run(() => MissionGiver.Instance == null));
			Assert.Equal(QuestStatus.Accepted, Saved("ACTIVE_ASSIGNMENT_10"));
			Assert.True(QuestManager.Instance.IsCharacterUnlocked("Kenzi"));
			Assert.True(GameObject.Find("Kenzi").activeInHierarchy);

			// The Collector's idol: too few coins and gems open the buy menu; with both, coins pay for it.
			Cheat(15);
			paper = FromNotification(game, 16);
			Assert.Equal("150", Text(paper.item1Price));
			// 150 coins and 5 gems open the buy menu. At 200 coins and 6 gems the coins pay: 200 −
			// 150 = 50, with the gems left at 6.
			PlayerManager.Instance.Coins = 150;
			PlayerManager.Instance.Gems = 5;
			EngineHost.Click(paper.item1BuyBtn);
			Assert.NotNull(GameObject.Find("BuyMenu(Clone)"));
			Assert.Equal(0, InventoryManager.Instance.GetQuantityOfItem("Goblin Idol"));
			PlayerManager.Instance.Coins = 200;
			PlayerManager.Instance.Gems = 6;
			Press(game, paper, "btn_buy1");
			Assert.Equal(50, PlayerManager.Instance.Coins);
			Assert.Equal(6, PlayerManager.Instance.Gems);
			Assert.Equal(1, InventoryManager.Instance.GetQuantityOfItem("Goblin Idol"));
			Assert.Equal(QuestStatus.Accepted, DefinitionLoader.Instance.GetAssignment(16).status);
			});
		}

		[Fact]
		public void AMissingItemIsBoughtWithGemsWhenCoinsFallShort()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				BuildPrefabs();
				Cheat(15);
				// The giver is shown assignment 16 directly, without the Dal Riata scene.
				MissionGiver giver = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/MissionGivers/Framework"))).GetComponent<MissionGiver>();
				giver.OnShowAssignmentInfo(DefinitionLoader.Instance.GetAssignment(16));
				// At 150 coins and 6 gems the gems pay: 6 − 5 = 1, with the coins left at 150.
				PlayerManager.Instance.Coins = 150;
				PlayerManager.Instance.Gems = 6;
				Press(game, Shown<MissionGiverPaper>(game), "btn_buy1");
				Assert.Equal(150, PlayerManager.Instance.Coins);
				Assert.Equal(1, PlayerManager.Instance.Gems);
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfItem("Goblin Idol"));
			}
		}

		// The case files menu as its prefab holds it: the two tabs, a scroller and a case card.
		static void CaseFilesPrefab()
		{
			GameObject menu = Prefab("Menus/CaseFilesMenu");
			CaseDisplayMenu m = menu.AddComponent<CaseDisplayMenu>();
			m.scrollerPrefab = Prefab("Menus/CaseFilesScroller");
			// The indicator gets the Translate, joint1 and joint2 children.
			Transform indicator = Add<Scroller>(m.scrollerPrefab).scrollIndicator;
			Transform translate = Part("Translate", indicator).transform;
			Part("joint1", translate);
			Part("joint2", translate);
			m.caseDisplayPrefab = Prefab("Menus/CaseDisplay");
			Add<CaseDisplayPrefab>(m.caseDisplayPrefab);
			Wire(m);
			// The back button is renamed to the name the test clicks.
			m.backBtn.name = "btn_back";
			Button("tab_casefiles", m.tabsRoot.transform);
			Button("tab_mysteries", m.tabsRoot.transform);
			Button("btn_close", menu.transform);
		}

		static string[] Cards(Game game, CaseDisplayMenu menu, string tab)
		{
			EngineHost.Click(Child(menu, tab));
			// The predicate is always false, so exactly two frames run after the tab click.
			game.Run(() => false, 2);
			// Titles are sorted, so the order the objects are found in does not matter.
			return Object.FindObjectsOfType(typeof(CaseDisplayPrefab)).Select(c => Text(((CaseDisplayPrefab)c).title)).OrderBy(t => t).ToArray();
		}

		[Fact]
		public void TheCaseFilesListActiveAndSolvedCasesAndMysteries()
		{
			AtTheDal(game =>
			{
			CaseFilesPrefab();
			// Case 1's three items bring up the case screen, which is accepted before case 2 is
			// made active.
			foreach (string item in new[] { "Torn Note", "Silver Locket", "Sealed Letter:Use" })
				InventoryManager.Instance.AddItem(item);
			Press(game, Shown<CaseCompleteMenu>(game), "btn_accept");
			QuestManager.Instance.OnLoadActiveCase(DefinitionLoader.Instance.GetCase(2));
			EngineHost.Click(GameObject.Find("btn_caseFiles"));
			CaseDisplayMenu menu = Shown<CaseDisplayMenu>(game);
			game.Run(() => false, 2);
			Assert.Equal(new[] { "1. Trouble at the Dal - COMPLETED", "2. The Collector" }, Cards(game, menu, "tab_casefiles"));
			Assert.Equal("CASE FILES 1 : 2", Text(menu.titleText));
			// Back is pressed before the mysteries tab is opened.
			EngineHost.Click(Child(menu, "btn_back"));
			Assert.Equal(new[] { "Mystery 1" }, Cards(game, menu, "tab_mysteries"));
			Assert.Equal("MYSTERIES 1 : 1", Text(menu.titleText));
			EngineHost.Click(Child(menu, "btn_close"));
			Assert.True(game.Run(() => menu == null));
			});
		}

		[Fact]
		public void TurningInAssignmentsCasesAndTheMysteryGivesTheirRewards()
		{
			AtTheDal(game =>
			{
			Press(game, FromNotification(game, 1), "btn_accept");
			// Baseline the rewards are measured from.
			int xp = PlayerManager.Instance.CurrentXP, coins = PlayerManager.Instance.Coins;

			// The torn note found: the completion paper shows, and closing it pays out and gives the next assignment.
			InventoryManager.Instance.AddItem("Torn Note");
			Assert.Equal(1, QuestManager.Instance.getCompletedAssignment().id);
			MissionCompletePaper done = Shown<MissionCompletePaper>(game);
			Assert.Equal("50", Text(done.rewardCoins));
			Press(game, done, "btn_accept");
			Assert.True(game.Run(() => MissionGiver.Instance == null));
			// The first assignment pays 10 XP, 50 coins and a Tomato Juice. Its saved key moves
			// from ACTIVE to COMPLETED, and assignment 2 becomes active.
			Assert.Equal(xp + 10, PlayerManager.Instance.CurrentXP);
			Assert.Equal(coins + 50, PlayerManager.Instance.Coins);
			Assert.Equal(1, InventoryManager.Instance.GetQuantityOfItem("Tomato Juice"));
			Assert.True(PlayerStateManager.Instance.ContainsEntry("COMPLETED_ASSIGNMENT_1"));
			Assert.False(PlayerStateManager.Instance.ContainsEntry("ACTIVE_ASSIGNMENT_1"));
			Assert.Equal(new[] { 2 }, QuestManager.Instance.getActiveAssignments().Select(a => a.id));
			Assert.Null(QuestManager.Instance.getCompletedAssignment());

			// Case 1's items: the case screen pays its coins and the clue.
			coins = PlayerManager.Instance.Coins;
			InventoryManager.Instance.AddItem("Silver Locket");
			InventoryManager.Instance.AddItem("Sealed Letter:Use");
			Press(game, Shown<CaseCompleteMenu>(game), "btn_accept");
			// Case 1 pays 200 coins and the Bloody Footprint.
			Assert.Equal(coins + 200, PlayerManager.Instance.Coins);
			Assert.True(InventoryManager.Instance.HasItem("Bloody Footprint"));
			Assert.Contains(QuestManager.Instance.GetCompletedCases(), c => c.id == 1);

			// Case 2 unlocks the Collector's grind case, which the idol completes in turn; then the mystery.
			Cheat(11);
			InventoryManager.Instance.AddItem("Collector's Ledger");
			InventoryManager.Instance.AddItem("Goblin Idol");
			// Three case screens come in order: case 2, then grind case 1001, which takes the idol
			// and gives two Collector's Marks, then the mystery.
			Press(game, Shown<CaseCompleteMenu>(game), "btn_accept");
			Assert.True(PlayerStateManager.Instance.ContainsEntry("ACTIVE_GRIND_CASE_1001"));
			Press(game, Shown<CaseCompleteMenu>(game), "btn_accept");
			Assert.False(InventoryManager.Instance.HasItem("Goblin Idol"));
			Assert.Equal(2, InventoryManager.Instance.GetQuantityOfItem("Collector's Mark"));
			CaseCompleteMenu mystery = Shown<CaseCompleteMenu>(game);
			Assert.Equal("Mystery Solved!", Text(mystery.title));
			Press(game, mystery, "btn_accept");
			Assert.True(InventoryManager.Instance.HasItem("Ancient Amulet"));
			Assert.Empty(QuestManager.Instance.getActiveMysteries());
			Assert.True(PlayerStateManager.Instance.ContainsEntry("COMPLETED_MYSTERY_1"));
			});
		}

		static ConversationSystem Question(Game game)
		{
			EngineHost.Click(GameObject.Find("Kenzi"));
			return Shown<ConversationSystem>(game);
		}

		static void Answer(ConversationSystem conv, int option)
		{
			EngineHost.Click(conv.responseObjects[option]);
		}

		static string Says(ConversationSystem conv)
		{
			// Reads the TextMesh on the response box.
			return Text(conv.responseBox.transform);
		}

		[Fact]
		public void QuestioningKenziTakesBribesAndWarmTouchesAndGivesHerPackage()
		{
			AtTheDal(game =>
			{
			Cheat(8);
			Press(game, FromNotification(game, 10), "btn_accept");

			// No Warm Touch: its buy popup opens; with one it is used up; stopping early gives nothing.
			ConversationSystem conv = Question(game);
			Assert.StartsWith("I didn't see anything", Says(conv));
			// Three of the six options are shown.
			Assert.Equal(3, conv.responseObjects.Count(o => o.activeSelf));
			// Option 2 without a Warm Touch opens its buy popup. With one, the next answer uses it
			// up.
			Answer(conv, 2);
			Assert.NotNull(GameObject.Find("PowerItemBuy_Popup(Clone)"));
			InventoryManager.Instance.AddItem("Warm Touch");
			Answer(conv, 2);
			Assert.Equal(0, InventoryManager.Instance.GetQuantityOfItem("Warm Touch"));
			Answer(conv, 2);
			Assert.StartsWith("OK, OK!", Says(conv));
			// Stopping early grants neither the package nor the interrogation item.
			EngineHost.Click(Child(conv, "btn_stopQuestion"));
			Assert.True(game.Run(() => conv == null));
			Assert.False(InventoryManager.Instance.HasItem("interrogation_1"));
			Assert.False(InventoryManager.Instance.HasItem("Kenzi's Package"));

			// A bribe she is not paid enough for opens the buy menu; paid, she talks and hands over the package.
			conv = Question(game);
			Answer(conv, 0);
			Assert.StartsWith("Still nothing", Says(conv));
			// 40 coins cannot pay the bribe, so the buy menu opens and her line does not change.
			// At 60 coins it is paid, leaving 10.
			PlayerManager.Instance.Coins = 40;
			Answer(conv, 0);
			Assert.NotNull(GameObject.Find("BuyMenu(Clone)"));
			Assert.StartsWith("Still nothing", Says(conv));
			PlayerManager.Instance.Coins = 60;
			Answer(conv, 0);
			Assert.Equal(10, PlayerManager.Instance.Coins);
			Answer(conv, 0);
			Assert.StartsWith("OK, OK!", Says(conv));
			// The answer after "OK, OK!" ends the questioning with the package, the interrogation
			// item and assignment 10 complete.
			Answer(conv, 0);
			Assert.True(game.Run(() => conv == null));
			Assert.True(InventoryManager.Instance.HasItem("Kenzi's Package"));
			Assert.True(InventoryManager.Instance.HasItem("interrogation_1"));
			Assert.Equal(10, QuestManager.Instance.getCompletedAssignment().id);

			// Questioned once, she has nothing more to say.
			EngineHost.Click(GameObject.Find("Kenzi"));
			// The predicate is always false: five frames run, and no questioning opens.
			game.Run(() => false, 5);
			Assert.Null(Object.FindObjectOfType(typeof(ConversationSystem)));
			});
		}

		[Fact]
		public void ObjectivesCompleteWithEveryRequiredItemOnceAccepted()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				Assignment first = DefinitionLoader.Instance.GetAssignment(1);
				InventoryManager.Instance.AddItem("Torn Note");
				// The objective is met by the inventory alone, but the assignment counts as
				// completed only once accepted. Removing the note undoes it.
				Assert.True(first.primaryObjective.isComplete);
				Assert.Null(QuestManager.Instance.getCompletedAssignment());
				first.status = QuestStatus.Accepted;
				Assert.Same(first, QuestManager.Instance.getCompletedAssignment());
				Assert.False(QuestManager.Instance.IsAssignmentActiveAndNotCompleted(first));
				InventoryManager.Instance.RemoveItem("Torn Note");
				Assert.Null(QuestManager.Instance.getCompletedAssignment());

				// Two of one item are needed twice; a case needs all of its items.
				Item idol = DefinitionLoader.Instance.GetItem("Goblin Idol", true);
				Objective two = new Objective();
				// The same item listed twice needs two in the inventory.
				two.itemsRequired.Add(idol);
				two.itemsRequired.Add(idol);
				InventoryManager.Instance.AddItem(idol);
				Assert.False(two.isComplete);
				InventoryManager.Instance.AddItem(idol);
				Assert.True(two.isComplete);
				InventoryManager.Instance.AddItem("Torn Note");
				InventoryManager.Instance.AddItem("Silver Locket");
				// The case completes only when all three of its items are held.
				Assert.Null(QuestManager.Instance.getCompletedCase());
				InventoryManager.Instance.AddItem("Sealed Letter:Use");
				Assert.Equal(1, QuestManager.Instance.getCompletedCase().id);
				Assert.Null(QuestManager.Instance.getCompletedMystery());
			}
		}

		[Fact]
		public void AcceptedStatusIsSavedAndReadBackOnTheNextStart()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int character = PlayerManager.Instance.CharacterID;
				Assignment first = DefinitionLoader.Instance.GetAssignment(1);
				first.status = QuestStatus.Accepted;
				// Saves an accepted assignment 1 and a completed case 2, then resets the host and
				// boots again.
				PlayerStateManager.Instance.AddEntry("ACTIVE_ASSIGNMENT_1", first.ToJSON(), true);
				PlayerStateManager.Instance.AddEntry("COMPLETED_CASE_2", "Done", true);

				EngineHost.Reset();
				game.Boot();
				PlayerManager.Instance.CharacterID = character;
				PlayerStateManager.Instance.Load();
				Assert.True(game.Run(() => QuestManager.Instance.getActiveAssignments().Count > 0));
				Assignment read = QuestManager.Instance.getActiveAssignments().Single();
				Assert.Equal(1, read.id);
				Assert.Equal(QuestStatus.Accepted, read.status);
				Assert.True(QuestManager.Instance.IsLocationUnlocked("Dal Riata", "Lounge"));
				// After loading, only case 1 is active.
				Assert.Equal(new[] { 1 }, QuestManager.Instance.getActiveCases().Select(c => c.id));
			}
		}

		[Fact]
		public void BribesNameTheirAmountAndCurrencyAndArePaidOnlyWhenAffordable()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				ConversationBribeBox box = Add<ConversationBribeBox>(new GameObject("BribeBox"));
				// "50 Coins" shows 50. 49 coins cannot pay and 50 can, leaving 0.
				box.UpdateDisplay("50 Coins");
				Assert.Equal("50", box.CountTextBox.GetComponent<TextMesh>().text);
				PlayerManager.Instance.Coins = 49;
				Assert.False(box.PlayerCanAffordBribe());
				PlayerManager.Instance.Coins = 50;
				Assert.True(box.PlayerCanAffordBribe());
				box.BuyBribe();
				Assert.Equal(0, PlayerManager.Instance.Coins);

				// A bare currency is one of it, paid in gems.
				box.UpdateDisplay("Gems");
				Assert.False(box.CountTextBox.activeSelf);
				PlayerManager.Instance.Gems = 1;
				Assert.True(box.PlayerCanAffordBribe());
				box.BuyBribe();
				Assert.Equal(0, PlayerManager.Instance.Gems);
				Assert.False(box.PlayerCanAffordBribe());
			}
		}
	}
}
