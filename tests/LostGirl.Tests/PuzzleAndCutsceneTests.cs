// The puzzle and cut scene jobs: the breaches (sliding tiles, safe, riddle) to success or time-out, and the cut scenes (comic, FMV, replay menu).
using System.Reflection;
using UnityEngine;
using Xunit;

namespace LostGirl.Tests
{
	public class PuzzleAndCutsceneTests
	{
		/// <summary>
		/// Resource folder of the sliding-tile prefabs. SlidingScene appends "column-row", both
		/// counted from 1, so grid index 5 (column 1, row 2) loads "…/02/2-3".
		/// </summary>
		const string TILES = "SlidingTilePuzzles/TricksLair/3x3/02/";

		// --- the scene and prefab objects that the scripts look up ---

		static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			// Makes a named child at the parent's local origin and adds each given component type
			// in the order listed.
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
			foreach (Type t in components)
				go.AddComponent(t);
			return go;
		}

		static GameObject Prefab(string path)
		{
			// The object returned is the loaded resource itself, not a copy. The children and
			// components added to it here are what the game finds when it loads the same path.
			return (GameObject)Resources.Load(path);
		}

		// Fills the unset public object fields as the inspector would: a child named after the field carrying what the field asks.
		static T Wire<T>(T c, int depth = 0) where T : Component
		{
			// Walks the class chain from the concrete type up to MonoBehaviour, which is left out.
			// DeclaredOnly visits each level's fields once. The null test ends the walk for
			// components that do not derive from MonoBehaviour, such as Animation.
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					// Fields the caller set before wiring are kept, so presets such as
					// faePowersHUD survive.
					if (f.GetValue(c) != null)
						continue;
					// AddComponent needs a concrete type, so Renderer and Collider fields get a
					// MeshRenderer and a BoxCollider. Other abstract component types are skipped
					// below.
					Type ft = f.FieldType == typeof(Renderer) ? typeof(MeshRenderer) : f.FieldType == typeof(Collider) ? typeof(BoxCollider) : f.FieldType;
					if (ft == typeof(GameObject))
						f.SetValue(c, Child(c.gameObject, f.Name));
					else if (ft == typeof(Transform))
						f.SetValue(c, Child(c.gameObject, f.Name).transform);
					else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth < 2)
					{
						GameObject go = Child(c.gameObject, f.Name);
						// A text processor gets a TextMesh and a MeshRenderer beside it, a
						// TextMesh gets a renderer, and a GUIButton gets a BoxCollider, each added
						// before the field's own component.
						if (ft == typeof(TextProcessor))
							go.AddComponent<TextMesh>();
						if (ft == typeof(TextProcessor) || ft == typeof(TextMesh))
							go.AddComponent<MeshRenderer>();
						if (ft == typeof(GUIButton))
							go.AddComponent<BoxCollider>();
						Component added = go.AddComponent(ft);
						// An Animation field gets a clip named after the field.
						if (added is Animation)
							((Animation)added).clip = new AnimationClip { name = f.Name };
						f.SetValue(c, Wire(added, depth + 1));
					}
				}
			// A Scroller also gets a Translate child holding joint1 and joint2 under its
			// scrollIndicator. The loop above has already filled that indicator if it was unset.
			Scroller s = c as Scroller;
			if (s != null)
			{
				GameObject translate = Child(s.scrollIndicator.gameObject, "Translate");
				Child(translate, "joint1");
				Child(translate, "joint2");
			}
			// Returns the same component, so calls can be chained.
			return c;
		}

		/// <summary>
		/// A clickable child: the collider is added first, then the GUIButton.
		/// </summary>
		static GameObject Button(GameObject parent, string name)
		{
			return Child(parent, name, typeof(BoxCollider), typeof(GUIButton));
		}

		/// <summary>
		/// Reads the TextMesh on the component's own object; it throws if there is none.
		/// </summary>
		static string Text(Component c)
		{
			return c.GetComponent<TextMesh>().text;
		}

		// The next load of the scene builds its objects (inactive while wired, then awake) under a camera, as the scene file would hold them.
		static void OnLoad(string scene, Action<GameObject> build)
		{
			// h starts as null so that the delegate can remove itself by reference.
			Action<string> h = null;
			h = delegate(string loaded)
			{
				// Loads of other scenes are ignored, and the handler stays registered for the
				// awaited one.
				if (loaded != scene)
					return;
				// Removed on first match, so each OnLoad call builds at most once.
				EngineHost.SceneLoaded -= h;
				GameObject cam = new GameObject("Main Camera");
				cam.tag = "MainCamera";
				// An orthographic camera of size 320 sees 640 units from top to bottom. That
				// covers the ±200 positions the scenes use. Camera.main resolves to it through the
				// MainCamera tag when TurnDial and Drag convert positions to screen points.
				cam.transform.position = new Vector3(0f, 0f, -500f);
				Camera c = cam.AddComponent<Camera>();
				c.orthographic = true;
				c.orthographicSize = 320f;
				GameObject root = new GameObject(scene);
				// The root stays inactive while build adds scripts and sets their fields. Unity
				// runs Awake and OnEnable only when the root is activated, after every field is in
				// place.
				root.SetActive(false);
				build(root);
				root.SetActive(true);
			};
			EngineHost.SceneLoaded += h;
		}

		// The prefabs a breach loads: the game HUD with its clock, the end menu, the tutorial popups.
		static void BreachPrefabs()
		{
			GameObject hud = Prefab("HUD/GameHUD");
			// The HUD camera is found by its HUDCamera tag.
			Child(hud, "HUDCamera", typeof(Camera)).tag = "HUDCamera";
			GameHUD h = hud.AddComponent<GameHUD>();
			// Wire fills only single objects, not arrays, so the cheat buttons get an empty array
			// here.
			h.cheatButtons = new GameObject[0];
			GameObject powers = Child(hud, "faePowers");
			FaePowerListing listing = powers.AddComponent<FaePowerListing>();
			listing.faePowerPrefab = Prefab("Prefabs/FaePowerButton");
			// The fae power button prefab gets four parts, each carrying text, renderer, collider
			// and button.
			foreach (string part in new string[] { "buy", "text_count", "icon", "faeTimer" })
				Child(listing.faePowerPrefab, part, typeof(TextMesh), typeof(MeshRenderer), typeof(BoxCollider), typeof(GUIButton));
			listing.faePowerPrefab.AddComponent<GUIButton>();
			// Set before Wire(h), so the wiring keeps this listing instead of making an empty
			// child.
			h.faePowersHUD = powers;
			Wire(listing);
			Wire(h);
			GameObject end = Prefab("Menus/EndGameMenuFS");
			// The Popup is added before EndGameMenuFS.
			end.AddComponent<Popup>();
			EndGameMenuFS menu = end.AddComponent<EndGameMenuFS>();
			menu.itemPrefab = Prefab("Prefabs/EndGameItem");
			Child(menu.itemPrefab, "icon", typeof(MeshRenderer));
			menu.rankLevelUpParticlePrefab = Prefab("Prefabs/RankUpParticles");
			menu.rankLevelUpMount = Child(end, "currentLevelIconMount").transform;
			// Close finds this button by its name.
			Button(end, "btn_close");
			Wire(menu);
			Tutorials();
		}

		static void Tutorials()
		{
			// Each of the three tutorial popup prefabs gets a TutorialBlocker with the arrow
			// prefab, wired in turn.
			foreach (string popup in new string[] { "TutorialPopup", "TutorialPopupWithButton", "NonSpotlightTutorial" })
			{
				TutorialBlocker b = Prefab("Prefabs/Tutorial/" + popup).AddComponent<TutorialBlocker>();
				b.tutorialArrowPrefab = Prefab("Prefabs/Tutorial/tutorialArrow");
				Wire(b);
			}
		}

		/// <summary>
		/// The tutorial step is set before the scene loads, and the tests show it picks the layout.
		/// ThirteenBreachFirst gives the fixed start with the gap at (1,2); After gives a random
		/// scramble with the gap at (0,0).
		/// </summary>
		static Game EnterBreach(string scene, TutorialStep step, Action<GameObject> build)
		{
			Game game = new Game();
			game.BootWithCharacter();
			TutorialManager.Instance.CurrentTutorialStep = step;
			BreachPrefabs();
			Enter(game, scene, build);
			return game;
		}

		// As the location popup's zoom does: load the location's scene, then wait for its clock to run.
		static void Enter(Game game, string scene, Action<GameObject> build)
		{
			// The old HUD is remembered so the wait below needs a new one. OnLoad registers before
			// the load starts, so it catches the load event.
			HUDBase old = HUDBase.Instance;
			OnLoad(scene, build);
			SceneManager.Instance.OnLoadScene(scene, true, false, false);
			// Waits until a GameHUD other than the old HUD exists and its timer is running.
			Assert.True(game.Run(() => HUDBase.Instance != old && HUDBase.Instance is GameHUD && !((GameHUD)HUDBase.Instance).myTimer.IsPaused()), "the breach's clock never started");
		}

		static EndGameMenuFS EndMenu()
		{
			return (EndGameMenuFS)UnityEngine.Object.FindObjectOfType(typeof(EndGameMenuFS));
		}

		static void Close(Game game, string area)
		{
			// Clicks the first object named btn_close. It then waits until the area scene is
			// loaded and no end menu remains, and runs 30 more frames.
			EngineHost.Click(GameObject.Find("btn_close"));
			Assert.True(game.Run(() => Application.loadedLevelName == area && EndMenu() == null));
			EngineHost.RunFrames(30);
		}

		// --- sliding tiles ---

		static TricksLairBreach SlidingScene(GameObject root)
		{
			// The path of the tile for index 0 is passed to MissingAsset, and the loop below
			// builds no tile at that index.
			EngineHost.MissingAsset(TILES + "1-1");
			TricksLairBreach p = root.AddComponent<TricksLairBreach>();
			p.myLoadPath = "TricksLair";
			// The nine mounts are column-major: index i sits in column i/3, row i%3, at
			// (100·column, −100·row). For example, i = 7 gives column 2, row 1 at (200, −100).
			p.mountPointArr = new Transform[9];
			for (int i = 0; i < 9; i++)
			{
				p.mountPointArr[i] = Child(root, "mount" + i).transform;
				p.mountPointArr[i].localPosition = new Vector3(i / 3 * 100f, -(i % 3) * 100f, 0f);
				if (i > 0)
				{
					GameObject tile = Prefab(TILES + (i / 3 + 1) + "-" + (i % 3 + 1));
					// Each tile prefab gets a collider, a button and a SliderPiece.
					tile.AddComponent<BoxCollider>();
					tile.AddComponent<GUIButton>();
					tile.AddComponent<SliderPiece>();
				}
			}
			Wire(p);
			return p;
		}

		static void Slide(Game game, SlidingPuzzle p, int x, int y)
		{
			// Clicks the piece in grid cell (x,y). It waits until the piece's SlidePieceToTarget
			// component is gone, then runs six frames more.
			SliderPiece sp = p.puzzle[x, y];
			EngineHost.Click(sp.gameObject);
			Assert.True(game.Run(() => sp.GetComponent<SlidePieceToTarget>() == null));
			EngineHost.RunFrames(6);
		}

		/// <summary>
		/// From the fixed start with the gap at (1,2), three slides end with the gap at (0,0),
		/// where no tile exists. Sliding (1,1) leaves the gap at (1,1), sliding (0,1) leaves it at
		/// (0,1), and sliding (0,0) leaves it at (0,0).
		/// </summary>
		[Fact]
		public void SlidingTilesPutBackWinTheBreachItemAndTimingOutFails()
		{
			using (Game game = EnterBreach("Dal Riata-Cellar", TutorialStep.ThirteenBreachFirst, r => SlidingScene(r)))
			{
				SlidingPuzzle p = SlidingPuzzle.Instance;
				Assert.Equal(new Vector2(1, 2), p.empty);
				Slide(game, p, 1, 1);
				Slide(game, p, 0, 1);
				Assert.Null(EndMenu());
				Slide(game, p, 0, 0);
				Assert.True(game.Run(() => EndMenu() != null));
				Assert.Equal("SUCCESS", Text(EndMenu().title));
				// The win gives one breach_1 and raises the Cellar to level 1.
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfInventoryItem(DefinitionLoader.Instance.GetItem("breach_1", true)));
				Location cellar = DefinitionLoader.Instance.GetLocation("Dal Riata-Cellar");
				Assert.Equal(1, cellar.CurrentLevel);
				Close(game, "Dal Riata");

				Enter(game, "Dal Riata-Cellar", r => SlidingScene(r));
				// With no moves, the run gets 80 * 30 + 60 = 2460 frames to reach the failure
				// menu. The level and the item count stay as the win left them.
				Assert.True(game.Run(() => EndMenu() != null, 80 * 30 + 60));
				Assert.Equal("FAILURE", Text(EndMenu().title));
				Assert.Equal(1, cellar.CurrentLevel);
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfInventoryItem(DefinitionLoader.Instance.GetItem("breach_1", true)));
			}
		}
		static Vector3 Mount(SlidingPuzzle p, int x, int y)
		{
			// Index x·width + y matches the column-major mount layout built in SlidingScene.
			return p.mountPointArr[x * p.width + y].position;
		}

		[Fact]
		public void TilesSlideOnlyIntoTheGapOneAtATimeAndAScrambleStartsUnsolved()
		{
			using (Game game = EnterBreach("Dal Riata-Cellar", TutorialStep.ThirteenBreachFirst, r => SlidingScene(r)))
			{
				SlidingPuzzle p = SlidingPuzzle.Instance;
				SliderPiece far = p.puzzle[0, 0], near = p.puzzle[1, 1], next = p.puzzle[0, 1];
				// (0,0) does not touch the gap at (1,2), so the click moves nothing.
				EngineHost.Click(far.gameObject);
				EngineHost.RunFrames(20);
				Assert.Equal(new Vector2(0, 0), far.GetLocation().pos);
				Assert.Equal(new Vector2(1, 2), p.empty);

				// The second click comes while the first tile is still sliding. (0,1) does touch
				// the new gap at (1,1), yet it stays put, so only one tile moves at a time.
				EngineHost.Click(near.gameObject);
				EngineHost.Click(next.gameObject);
				Assert.True(game.Run(() => near.GetComponent<SlidePieceToTarget>() == null));
				EngineHost.RunFrames(6);
				Assert.Equal(new Vector2(1, 2), near.GetLocation().pos);
				Assert.True(Vector3.Distance(Mount(p, 1, 2), near.transform.position) < 0.01f);
				Assert.Equal(new Vector2(0, 1), next.GetLocation().pos);
				Assert.Equal(new Vector2(1, 1), p.empty);
				Assert.Same(near, p.puzzle[1, 2]);
				Assert.Null(p.puzzle[1, 1]);
				Assert.Null(EndMenu());

				// past the tutorial the scramble is random, ends with the gap where the missing tile belongs, and is never already solved
				TutorialManager.Instance.CurrentTutorialStep = TutorialStep.After;
				Enter(game, "Dal Riata-Cellar", r => SlidingScene(r));
				p = SlidingPuzzle.Instance;
				Assert.Equal(new Vector2(0, 0), p.empty);
				// Counts the tiles already on their targets. At most seven of the eight means the
				// scramble is not solved.
				int home = 0;
				for (int x = 0; x < 3; x++)
					for (int y = 0; y < 3; y++)
						if (p.puzzle[x, y] != null)
						{
							// Every tile's recorded position matches its grid cell, and it sits
							// within 0.01 of that cell's mount.
							Assert.Equal(new Vector2(x, y), p.puzzle[x, y].GetLocation().pos);
							Assert.True(Vector3.Distance(Mount(p, x, y), p.puzzle[x, y].transform.position) < 0.01f);
							home += p.puzzle[x, y].IsAtTarget() ? 1 : 0;
						}
				Assert.InRange(home, 0, 7);
			}
		}

		// --- safe cracking ---

		static SafeCracking SafeScene(GameObject root)
		{
			// The three lights are plain renderer children.
			SafeCracking s = root.AddComponent<SafeCracking>();
			s.greenLight = Child(root, "greenLight", typeof(MeshRenderer));
			s.yellowLight = Child(root, "yellowLight", typeof(MeshRenderer));
			s.redLight = Child(root, "redLight", typeof(MeshRenderer));
			GameObject dial = Child(root, "dial", typeof(BoxCollider), typeof(GUIKnobControl));
			// The 200-unit dial collider spans −100 to 100. The confirm button at x 300 lies clear
			// of it, so a press on either reaches only that one.
			dial.GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 1f);
			s.dialTransform = dial.transform;
			s.confirmButton = Button(root, "btn_Confirm").GetComponent<GUIButton>();
			s.confirmButton.transform.localPosition = new Vector3(300f, 0f, 0f);
			Wire(s);
			return s;
		}

		// The finger goes down on the dial, circles it to the angle and rests before it lifts.
		static void TurnDial(SafeCracking s, float degrees)
		{
			Vector3 c = Camera.main.WorldToScreenPoint(s.dialTransform.position);
			// The turn is wrapped into −180…180. For example, a target of 324 from 0 gives −36.
			float turn = degrees - s.dialTransform.localEulerAngles.z;
			turn = turn > 180f ? turn - 360f : (turn < -180f ? turn + 360f : turn);
			// Enough steps to keep each step under 20 degrees. For −36 that is 1 + 1 = 2 steps of
			// −18.
			int steps = 1 + (int)(Mathf.Abs(turn) / 20f);
			// The finger starts 60 pixels to the right of the dial's centre and sweeps through the
			// turn. The last two iterations hold at the end angle before the finger lifts at the
			// centre.
			for (int i = 0; i <= steps + 2; i++)
			{
				float a = turn * Mathf.Min(i, steps) / steps * Mathf.Deg2Rad;
				EngineHost.SetMouse(new Vector3(c.x + 60f * Mathf.Cos(a), c.y + 60f * Mathf.Sin(a), 0f), true);
				EngineHost.Step();
			}
			EngineHost.SetMouse(c, false);
			EngineHost.Step();
		}

		[Fact]
		public void SafeOpenedWithTheDialWinsTheBreachItemAndTimingOutFails()
		{
			using (Game game = EnterBreach("Slums-Safe", TutorialStep.After, r => SafeScene(r)))
			{
				SafeCracking s = SafeCracking.Instance;
				for (int i = 0; i < s.comboLength; i++)
				{
					// Digit d is dialled to d·36 degrees, so 7 turns to 252.
					TurnDial(s, s.solution[i] * 36f);
					Assert.False(s.confirmButton.isDisabled());
					EngineHost.Click(s.confirmButton.gameObject);
				}
				// The pad shows the digits entered, joined with no separator.
				Assert.Equal(string.Join("", s.solution), Text(s.displayPad));
				Assert.True(game.Run(() => EndMenu() != null));
				Assert.Equal("SUCCESS", Text(EndMenu().title));
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfInventoryItem("breach_2"));
				// a won breach's clock has stopped: no failure follows
				EngineHost.RunFrames(95 * 30);
				Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(EndGameMenuFS)));
				Close(game, "Slums");

				Enter(game, "Slums-Safe", r => SafeScene(r));
				Assert.True(game.Run(() => EndMenu() != null, 80 * 30 + 60));
				Assert.Equal("FAILURE", Text(EndMenu().title));
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfInventoryItem("breach_2"));
				EngineHost.RunFrames(60);
				Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(EndGameMenuFS)));
			}
		}

		// --- word riddle ---

		static readonly string[] WORDS = { "find", "go", "I am", "silent", "speak", "going" };

		// The riddle scene holds the riddle's lines with their slots; its WordPuzzle prefab holds the words to drag.
		static RiddleManager RiddleScene(GameObject root)
		{
			// The RiddleLoader is added before the RiddleManager.
			root.AddComponent<RiddleLoader>();
			RiddleManager m = root.AddComponent<RiddleManager>();
			Transform[] lines = new Transform[6];
			GameObject puzzle = Prefab("RiddleGame/WordPuzzle");
			for (int i = 0; i < 6; i++)
			{
				lines[i] = Child(root, "line" + i).transform;
				GameObject slot = Child(lines[i].gameObject, "slot", typeof(BoxCollider), typeof(TextMesh), typeof(WordSlot));
				slot.transform.localPosition = new Vector3(-250f + 100f * i, 200f, -10f);
				slot.GetComponent<BoxCollider>().size = new Vector3(80f, 40f, 1f);
				slot.GetComponent<TextMesh>().text = WORDS[i];
				slot.GetComponent<WordSlot>().textMesh = slot.GetComponent<TextMesh>();
				// Each slot gets value and Underline children.
				Child(slot, "value");
				Child(slot, "Underline");
				GameObject word = Child(puzzle, "word" + i, typeof(TextMesh), typeof(MeshRenderer), typeof(TextProcessor), typeof(BoxCollider), typeof(GUIButton), typeof(WordBlock));
				word.transform.localPosition = new Vector3(-250f + 100f * ((i + 1) % 6), -200f, 0f);
				word.GetComponent<BoxCollider>().size = new Vector3(80f, 40f, 1f);
				word.GetComponent<TextMesh>().text = WORDS[(i + 1) % 6];
			}
			foreach (string line in new string[] { "Find", "Go", "IAm", "Silent", "Speak", "Going" })
				typeof(RiddleManager).GetField("textTop" + line).SetValue(m, lines[Array.IndexOf(WORDS, line == "IAm" ? "I am" : line.ToLower())]);
			return m;
		}

		static WordBlock Word(string text)
		{
			// Returns the first block with that text, or null.
			foreach (WordBlock b in UnityEngine.Object.FindObjectsOfType(typeof(WordBlock)))
				if (b.Text == text)
					return b;
			return null;
		}

		// The finger goes down on the word, carries it over the slot and lifts.
		static void Drag(WordBlock b, WordSlot slot)
		{
			Vector3 from = Camera.main.WorldToScreenPoint(b.transform.position);
			Vector3 to = Camera.main.WorldToScreenPoint(slot.transform.position);
			// z marks a pressed finger: down at the word, moved over the slot while still down,
			// then lifted there.
			foreach (Vector3 at in new Vector3[] { new Vector3(from.x, from.y, 1f), new Vector3(to.x, to.y, 1f), new Vector3(to.x, to.y, 0f) })
			{
				EngineHost.SetMouse(new Vector3(at.x, at.y, 0f), at.z > 0f);
				EngineHost.Step();
			}
			EngineHost.RunFrames(2);
		}

		[Fact]
		public void RiddleFilledWinsTheBreachItemAndTimingOutFails()
		{
			using (Game game = EnterBreach("Slums-Shrine", TutorialStep.After, r => RiddleScene(r)))
			{
				RiddleManager m = RiddleManager.Instance;
				// The word blocks exist only some frames after the load, so the test waits for
				// one.
				Assert.True(game.Run(() => Word("go") != null));
				List<WordSlot> slots = new List<WordSlot>(m.slotsToFill);
				// The end menu is still absent before each of the six drags, so success comes only
				// after the last one.
				for (int i = 0; i < 6; i++)
				{
					Assert.Null(EndMenu());
					Drag(Word(WORDS[i]), slots[i]);
				}
				Assert.True(game.Run(() => EndMenu() != null));
				Assert.Equal("SUCCESS", Text(EndMenu().title));
				Assert.Equal(1, InventoryManager.Instance.GetQuantityOfInventoryItem("breach_3"));
				Close(game, "Slums");

				Enter(game, "Slums-Shrine", r => RiddleScene(r));
				// The riddle's failure budget is 180 * 30 + 60 = 5460 frames.
				Assert.True(game.Run(() => EndMenu() != null, 180 * 30 + 60));
				Assert.Equal("FAILURE", Text(EndMenu().title));
			}
		}
		// --- cut scenes ---

		class CutSceneWatch : MonoBehaviour
		{
			/// <summary>
			/// Counts calls to OnCutSceneDone, the callback name handed to LoadCutScene.
			/// </summary>
			public int done;

			void OnCutSceneDone()
			{
				done++;
			}
		}

		// The comic prefab: its frames (the later ones hidden), a figure per frame, the two slots that slide them in, its camera and next button.
		static CutScene_2 ComicPrefab(int frames)
		{
			GameObject go = Prefab("CutScenes/Prefabs/CutScene_2");
			CutScene_2 c = go.AddComponent<CutScene_2>();
			Child(go, "camera", typeof(Camera));
			c.myButton = Button(go, "btn_next");
			c.cutSceneFrames = new GameObject[frames];
			c.people = new GameObject[frames];
			for (int i = 0; i < frames; i++)
			{
				c.cutSceneFrames[i] = Child(go, "frame" + i);
				// Only the first frame starts active; each frame also gets a person child.
				c.cutSceneFrames[i].SetActive(i == 0);
				c.people[i] = Child(go, "person" + i);
			}
			c.rightSlot = Child(go, "rightSlot", typeof(Animation));
			c.leftSlot = Child(go, "leftSlot", typeof(Animation));
			return c;
		}

		static CutSceneWatch Watch()
		{
			return new GameObject("watch").AddComponent<CutSceneWatch>();
		}

		[Fact]
		public void ComicCutSceneStepsToItsCallbackAndTheFmvPlaysItsVideo()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				ComicPrefab(3);
				CutSceneWatch watch = Watch();
				Camera menuCamera = Camera.main;
				SceneManager.Instance.LoadCutScene("CutScene_2", watch.gameObject, "OnCutSceneDone");
				CutScene_2 comic = (CutScene_2)UnityEngine.Object.FindObjectOfType(typeof(CutScene_2));
				// The menu camera is off while the cut scene plays and is back on once it has
				// ended.
				Assert.False(menuCamera.enabled);
				// One click per frame, three in all. The callback has not fired before any of
				// them.
				for (int i = 0; i < 3; i++)
				{
					Assert.True(game.Run(() => comic.myButton.activeInHierarchy && !comic.myButton.GetComponent<GUIButton>().isDisabled()));
					Assert.Equal(0, watch.done);
					EngineHost.Click(comic.myButton);
				}
				// Unity's == treats a destroyed object as null, so this waits up to five frames
				// for the comic to go.
				game.Run(() => comic == null, 5);
				Assert.Equal(1, watch.done);
				Assert.True(comic == null);
				Assert.True(menuCamera.enabled);
				Assert.Equal("true", PlayerStateManager.Instance.GetEntry("CUTSCENE_CutScene_2_PLAYED"));

				GameObject fmv = Prefab("CutScenes/Prefabs/FMV_Cutscene_3");
				FMV_Cutscene_3 video = fmv.AddComponent<FMV_Cutscene_3>();
				video.closeButton = Button(fmv, "btn_close");
				video.text = new TextMesh[] { Child(fmv, "subtitle", typeof(TextMesh)).GetComponent<TextMesh>() };
				StringWriter log = new StringWriter();
				TextWriter console = Console.Out;
				// Console output is captured to check the video line. The finally block puts the
				// console back even when the wait fails.
				Console.SetOut(log);
				try
				{
					SceneManager.Instance.LoadCutScene("FMV_Cutscene_3", watch.gameObject, "OnCutSceneDone");
					Assert.True(game.Run(() => watch.done == 2, 10));
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains("video FMV-Cutscene 3", log.ToString());
				// The FMV object is gone once its callback has fired.
				Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(FMV_Cutscene_3)));
			}
		}

		[Fact]
		public void TheReplayMenuListsSeenCutScenesAndReplaysOneAtATime()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				Tutorials();
				ComicPrefab(2);
				// Marks CutScene_2 as played in the player state.
				PlayerStateManager.Instance.AddEntry("CUTSCENE_CutScene_2_PLAYED", "true", true);
				GameObject menu = Prefab("Menus/Cutscenes");
				CutSceneMenu m = menu.AddComponent<CutSceneMenu>();
				m.scrollerPrefab = Prefab("Menus/CutsceneScroller");
				Wire(m.scrollerPrefab.AddComponent<Scroller>());
				m.displayPrefab = Prefab("Menus/CutsceneDisplay");
				Wire(m.displayPrefab.AddComponent<CutSceneDisplay>());
				Button(m.displayPrefab, "btn_play");
				m.unknownPrefab = Prefab("Menus/CutsceneUnknown");
				Button(menu, "btn_close");
				Wire(m);

				// as the map HUD's btn_cutScenes does
				UnityEngine.Object.Instantiate(Resources.Load("Menus/Cutscenes") as GameObject);
				Assert.True(game.Run(() => UnityEngine.Object.FindObjectOfType(typeof(CutSceneDisplay)) != null));
				UnityEngine.Object[] shown = UnityEngine.Object.FindObjectsOfType(typeof(CutSceneDisplay));
				Assert.Single(shown);
				// The scroller holds three entries but only one display. The first test reads the
				// same key set once the comic was watched.
				Assert.Equal(3, ((Scroller)UnityEngine.Object.FindObjectOfType(typeof(Scroller))).scrollObjects.childCount);
				CutSceneDisplay display = (CutSceneDisplay)shown[0];
				Assert.Equal("A Visitor at the Dal", Text(display.title));
				Assert.Equal("Case 1", Text(display.caseNum));
				Assert.Equal("Assignment 2", Text(display.assignmentNum));

				GameObject play = display.transform.Find("btn_play").gameObject;
				// Two quick presses of play still start only one comic.
				EngineHost.Click(play);
				EngineHost.Click(play);
				Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(CutScene_2)));
				EngineHost.Click(GameObject.Find("btn_close"));
				EngineHost.Step();
				Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(CutSceneMenu)));
			}
		}
	}
}
