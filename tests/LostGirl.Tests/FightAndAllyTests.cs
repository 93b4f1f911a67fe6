// The fight and ally jobs: fights (EnemyController to CombatManager to EndApprehensionMenu), fae powers and allies, and the rules under them.
using UnityEngine;
using System.Linq;
using Xunit;
using Object = UnityEngine.Object;

namespace LostGirl.Tests
{
	/// <summary>
	/// Fight subscribes OnScene to the static EngineHost.SceneLoaded event; Dispose removes it
	/// after each test, so a later test does not get a fight scene it never set up.
	/// </summary>
	public class FightAndAllyTests : IDisposable
	{
		public void Dispose()
		{
			EngineHost.SceneLoaded -= OnScene;
		}

		/// <summary>
		/// Static counter that gives every Part its own resource path: a third Part named title
		/// loads FightAndAllyTests/3/title. It keeps counting across tests.
		/// </summary>
		static int parts;

		// A part of a prefab (an asset, not in the scene) as the prefab file would hold it.
		static GameObject Part(GameObject parent, string name, params Type[] components)
		{
			// The object is placed under parent first, and a null parent leaves it at the root;
			// components are then added in the order given.
			GameObject go = (GameObject)Resources.Load("FightAndAllyTests/" + (++parts) + "/" + name, typeof(GameObject));
			if (parent != null)
				go.transform.parent = parent.transform;
			foreach (Type t in components)
				go.AddComponent(t);
			return go;
		}

		/// <summary>
		/// Unlike Part, the path is used as given, the path the game loads the prefab by, and only
		/// the listed scripts are added.
		/// </summary>
		static GameObject Prefab(string path, params Type[] components)
		{
			GameObject go = (GameObject)Resources.Load(path);
			foreach (Type t in components)
				go.AddComponent(t);
			return go;
		}

		/// <summary>
		/// A TextProcessor on an object that also carries a TextMesh and a MeshRenderer; Shown
		/// reads the text back from that TextMesh.
		/// </summary>
		static TextProcessor Text(GameObject parent, string name)
		{
			return Part(parent, name, typeof(TextMesh), typeof(MeshRenderer), typeof(TextProcessor)).GetComponent<TextProcessor>();
		}

		/// <summary>
		/// A tappable object with a BoxCollider and a GUIButton; EngineHost.Click is used on
		/// objects built this way.
		/// </summary>
		static GameObject Button(GameObject parent, string name)
		{
			return Part(parent, name, typeof(BoxCollider), typeof(GUIButton), typeof(MeshRenderer));
		}

		/// <summary>
		/// Instantiates the template and returns the first T on the copy or its children, so T can
		/// sit on the root or on a child.
		/// </summary>
		static T Spawn<T>(GameObject prefab) where T : Component
		{
			return ((GameObject)Object.Instantiate(prefab)).GetComponentInChildren<T>();
		}

		static string Shown(TextProcessor t)
		{
			return t.GetComponent<TextMesh>().text;
		}

		static GameObject Find(string name)
		{
			return GameObject.Find(name);
		}

		// A model with its animation and the hands and feet the fight effects start from.
		static GameObject Model(GameObject go)
		{
			// Adds two children for each limb, one plainly named and one with the Female_Rigged_1_
			// prefix, eight in all.
			go.AddComponent<Animation>();
			foreach (string limb in new[] { "LeftHand", "RightHand", "LeftFoot", "RightFoot" })
			{
				Part(go, limb);
				Part(go, "Female_Rigged_1_" + limb);
			}
			return go;
		}

		/// <summary>
		/// Two clips loaded from Sounds, reused for each sound list of the CombatManager.
		/// </summary>
		static AudioClip[] Clips()
		{
			return new[] { Resources.Load<AudioClip>("Sounds/a"), Resources.Load<AudioClip>("Sounds/b") };
		}

		// The Apprehension scene and the prefabs the fight loads, as the scene and prefab files hold them.
		static GameObject FightScene()
		{
			// The prefabs made first are the ones loaded by path during the fight; the
			// Apprehension root built after them, with its CombatManager wired field by field, is
			// the template OnScene copies on every scene load.
			Model(Prefab("Enemies/Prefabs/HighRes/Thugg"));
			GameObject burst = Prefab("Apprehension/FightEffects/orange_lineburst 1", typeof(ParticleSystem));
			Part(burst, "white_orb", typeof(ParticleSystem));
			foreach (string power in new[] { "InhumanStrength", "ProtectiveShell", "EnergyBlast" })
				Prefab("Apprehension/faePowers/" + power, typeof(DelayedDestroy));
			GameObject winEffect = Prefab("HUD/ApprehensionWinNow");
			Part(winEffect, "IconFG", typeof(MeshRenderer));
			Part(winEffect, "IconBG", typeof(MeshRenderer));
			EndMenu();
			GameObject energy = Prefab("Menus/BuyEnergyMenu", typeof(BuyEnergyMenu));
			// The energy menu template starts with its script disabled.
			energy.GetComponent<BuyEnergyMenu>().enabled = false;
			Button(energy, "btn_X");

			GameObject root = Part(null, "Apprehension");
			CombatManager cm = root.AddComponent<CombatManager>();
			cm.backgroundMusic = Part(root, "music", typeof(AmbiencePlayer)).GetComponent<AmbiencePlayer>();
			cm.playerMount = Part(root, "playerMount").transform;
			cm.playerModel = Model(Part(cm.playerMount.gameObject, "player", typeof(CharacterModel))).GetComponent<CharacterModel>();
			cm.enemyMount = Part(root, "enemyMount").transform;
			// The powers HUD sits under faePowersMount and winNow under its BotR corner; the fight
			// meant to be lost expects no object named winNow to be found, and the third fight
			// test wins through its btn_use.
			GameObject hud = Part(Part(root, "faePowersMount"), "faePowersHUD", typeof(Animation));
			WinNow win = Part(Part(hud, "BotR"), "winNow", typeof(WinNow)).GetComponent<WinNow>();
			win.buyButton = Button(win.gameObject, "btn_buy");
			win.useButton = Button(win.gameObject, "btn_use");
			win.quantityMesh = Part(win.gameObject, "count", typeof(TextMesh)).GetComponent<TextMesh>();
			Part(win.gameObject, "item_icon", typeof(MeshRenderer));
			PowerButton(hud, "Inhuman Strength", typeof(InhumanStrength));
			PowerButton(hud, "Protective Shell", typeof(ProtectiveShell));
			Part(root, "screenborder", typeof(MeshRenderer), typeof(Animation));
			cm.startButton = Button(root, "btn_start").GetComponent<GUIButton>();
			Text(cm.startButton.gameObject, "title");
			Button(root, "btn_miss");
			cm.playerHPMesh = Part(root, "hp_player", typeof(TextMesh)).GetComponent<TextMesh>();
			cm.enemyHPMesh = Part(root, "hp_enemy", typeof(TextMesh)).GetComponent<TextMesh>();
			cm.playerHPBar = Part(root, "healthBar_player", typeof(MeshRenderer));
			cm.enemyHPBar = Part(root, "healthBar_enemy", typeof(MeshRenderer));
			// The attack templates have no parent and carry a BoxCollider, so attacks spawned from
			// them can be clicked; NextAttack finds them by their AttackPrefab base type.
			cm.attackPrefab = Part(null, "attack", typeof(BoxCollider), typeof(PlayerAttackPrefab));
			cm.defendPrefab = Part(null, "defend", typeof(BoxCollider), typeof(EnemyAttackPrefab));
			// Six spawn points for attacks and six for defends, each a child of the root.
			cm.attackSpawnPoints = new Transform[6];
			cm.defendSpawnPoints = new Transform[6];
			for (int i = 0; i < 6; i++)
			{
				cm.attackSpawnPoints[i] = Part(root, "attack" + i).transform;
				cm.defendSpawnPoints[i] = Part(root, "defend" + i).transform;
			}
			cm.blockSounds = Clips();
			cm.hitSounds = Clips();
			cm.maleGruntSounds = Clips();
			cm.femaleGruntSounds = Clips();
			cm.slashSounds = Clips();
			return root;
		}

		/// <summary>
		/// The button takes the power's display name, which the third fight test looks up with
		/// Find, and carries the power script itself, next to a buy button, a count, an icon and a
		/// timer.
		/// </summary>
		static void PowerButton(GameObject hud, string name, Type power)
		{
			GameObject b = Button(hud, name);
			Button(b, "buy");
			Part(b, "text_count", typeof(TextMesh));
			Part(b, "icon", typeof(MeshRenderer));
			Part(b, "faeTimer", typeof(MeshRenderer));
			b.AddComponent(power);
		}

		/// <summary>
		/// The btn_close built here is what the first fight test clicks to go back to MainMenu.
		/// </summary>
		static void EndMenu()
		{
			GameObject menu = Prefab("Menus/EndApprehensionMenu", typeof(EndApprehensionMenu));
			EndApprehensionMenu end = menu.GetComponent<EndApprehensionMenu>();
			end.successOverlay = Part(menu, "success");
			end.failureOverlay = Part(menu, "failure");
			end.title = Text(menu, "title");
			end.results = Text(menu, "results");
			end.enemyFaeTypeIcon = Part(menu, "faeType", typeof(MeshRenderer)).renderer;
			end.enemyFaeTypeName = Part(menu, "faeTypeName", typeof(TextMesh)).GetComponent<TextMesh>();
			end.challengeLevel = Part(menu, "challenge", typeof(TextMesh)).GetComponent<TextMesh>();
			end.rewardXP = Text(menu, "rewardXP");
			end.rewardCoins = Text(menu, "rewardCoins");
			end.itemsFoundText = Text(menu, "itemsFound");
			end.itemsScroller = Scroller(menu);
			end.itemPrefab = Part(null, "item");
			Part(end.itemPrefab, "icon", typeof(MeshRenderer));
			Button(menu, "btn_close");
		}

		/// <summary>
		/// The scroller's collider is its own BoxCollider; its indicator holds a Translate child
		/// with two joints.
		/// </summary>
		static Scroller Scroller(GameObject parent)
		{
			GameObject go = Part(parent, "scroller", typeof(BoxCollider));
			Scroller s = go.AddComponent<Scroller>();
			s.scrollCollider = go.collider;
			s.scrollObjects = Part(go, "objects").transform;
			s.scrollIndicator = Part(go, "indicator").transform;
			GameObject translate = Part(s.scrollIndicator.gameObject, "Translate");
			Part(translate, "joint1");
			Part(translate, "joint2");
			return s;
		}

		// Starts a fight scene whenever the game loads "Apprehension".
		static void OnScene(string scene)
		{
			// Copies the static template, so each load of Apprehension starts from a fresh scene.
			if (scene == "Apprehension")
				Object.Instantiate(fightScene);
		}

		/// <summary>
		/// Template set by Fight; being static, it is replaced by each call of Fight.
		/// </summary>
		static GameObject fightScene;

		static Game Fight(Game game)
		{
			game.BootWithCharacter();
			fightScene = FightScene();
			// Removing before adding keeps a single subscription even when Fight runs again in the
			// same process; removing a handler that is not subscribed does nothing in C#.
			EngineHost.SceneLoaded -= OnScene;
			EngineHost.SceneLoaded += OnScene;
			return game;
		}

		// An enemy on the map: the EnemyController of a story character's NPC, or one that an area spawns.
		static EnemyController Enemy(string npc)
		{
			// A story enemy uses the NPC's name as its unique identifier and gets an NPCController
			// child with that character name; an area enemy gets the identifier Thugg_enemy and
			// setWithInitializer, and its data comes from Initialize in AreaEnemy. The controller
			// returned is on a spawned copy.
			GameObject go = Button(null, "enemy");
			EnemyController ec = go.AddComponent<EnemyController>();
			ec.enemyType = "Thugg";
			ec.myEnemyInfo = new EnemyInfo();
			ec.myEnemyInfo.uniqueIdentifier = npc ?? "Thugg_enemy";
			if (npc != null)
			{
				ec.myNPCController = Part(go, "npc", typeof(NPCController)).GetComponent<NPCController>();
				ec.myNPCController.myCharacterName = npc;
			}
			else
				ec.setWithInitializer = true;
			return Spawn<EnemyController>(go);
		}

		/// <summary>
		/// Goes to area 2 of the Slums and sets the enemy up with that area's enemy type and its
		/// first enemy; the third fight test expects the area's list to lose one entry when this
		/// enemy is beaten.
		/// </summary>
		static EnemyController AreaEnemy()
		{
			ApprehensionManager.Instance.GoLocationArea("Slums", 2);
			EnemyController ec = Enemy(null);
			ec.Initialize(ApprehensionManager.Instance.enemyTypeInArea, ApprehensionManager.Instance.enemiesInArea[0]);
			return ec;
		}

		// Taps the enemy and the fight menu's explore button; true once the fight has started.
		static bool Explore(Game game, EnemyController enemy)
		{
			// Overload for callers that do not need the fight menu's title.
			string title;
			return Explore(game, enemy, out title);
		}

		/// <summary>
		/// The fight menu is built as a prefab, with its title, explore and close buttons, before
		/// the enemy is tapped.
		/// </summary>
		static bool Explore(Game game, EnemyController enemy, out string title)
		{
			GameObject menu = Prefab("Menus/ApprehensionMenu", typeof(FightInfoFiller));
			menu.GetComponent<FightInfoFiller>().title = Text(menu, "title");
			Button(menu, "btn_explore");
			Button(menu, "btn_X");
			// Waits until the enemy has its combat info before tapping it, then gives the menu two
			// frames to fill its title.
			game.Run(() => enemy.myEnemyInfo.myCombatInfo != null);
			EngineHost.Click(enemy.gameObject);
			EngineHost.RunFrames(2);
			title = Shown(((FightInfoFiller)Object.FindObjectOfType(typeof(FightInfoFiller))).title);
			EngineHost.Click(Find("btn_explore"));
			// False if the Apprehension level with its CombatManager did not come within the limit
			// of 300 passed to game.Run; the second fight test expects this when energy is too
			// low.
			return game.Run(() => CombatManager.Instance != null && Application.loadedLevelName == "Apprehension", 300);
		}

		/// <summary>
		/// On each run pass, clicks the start button if it is shown and the fight has not started,
		/// then looks for any attack object; the test fails with "no attack came" if none appears.
		/// </summary>
		static AttackPrefab NextAttack(Game game)
		{
			AttackPrefab ap = null;
			Assert.True(game.Run(() =>
			{
				if (CombatManager.Instance.startButton.gameObject.activeInHierarchy && !CombatManager.Instance.start)
					EngineHost.Click(CombatManager.Instance.startButton.gameObject);
				ap = Object.FindObjectOfType(typeof(AttackPrefab)) as AttackPrefab;
				return ap != null;
			}), "no attack came");
			return ap;
		}

		static Item Item(string name)
		{
			return DefinitionLoader.Instance.GetItem(name, true);
		}

		static int Quantity(string item)
		{
			return InventoryManager.Instance.GetQuantityOfItem(DefinitionLoader.Instance.GetItem(item, true));
		}

		/// <summary>
		/// The HP text reads current/max, so "60/60" gives 60.
		/// </summary>
		static int EnemyHP()
		{
			return int.Parse(CombatManager.Instance.enemyHPMesh.text.Split('/')[0]);
		}

		/// <summary>
		/// Fights a story enemy to the end: every player attack is hit, every enemy attack blocked,
		/// then the rewards are checked.
		/// </summary>
		[Fact]
		public void AStoryEnemyIsFoughtFromTheMapToTheRewards()
		{
			using (Game game = Fight(new Game()))
			{
				string title;
				Assert.True(Explore(game, Enemy("Thugg_Enemy"), out title));
				Assert.Equal("You're about to destroy a Thugg", title);
				Assert.Equal("60/60", CombatManager.Instance.enemyHPMesh.text);

				// Values before the fight, so the rewards can be checked as differences.
				int xp = PlayerManager.Instance.CurrentXP, coins = PlayerManager.Instance.Coins, juice = Quantity("Tomato Juice");
				bool hit = false, blocked = false;
				// A hit lowers the enemy's HP by the attack's damage but not below zero (at 10 HP
				// a hit of 15 leaves 0); a blocked enemy attack leaves the player's energy as it
				// was. The loop ends once the enemy's HP reads 0, and both kinds of attack must
				// have come.
				while (EnemyHP() > 0)
				{
					AttackPrefab ap = NextAttack(game);
					int enemyHP = EnemyHP(), playerHP = PlayerManager.Instance.CurrentEnergy;
					EngineHost.Click(ap.gameObject);
					if (ap is PlayerAttackPrefab)
					{
						Assert.Equal(System.Math.Max(0, enemyHP - ap.myDamage), EnemyHP());
						hit = true;
					}
					else
					{
						Assert.Equal(playerHP, PlayerManager.Instance.CurrentEnergy);
						blocked = true;
					}
				}
				Assert.True(hit && blocked);
				EndApprehensionMenu end = null;
				// The assignment inside the condition keeps the menu that was found.
				Assert.True(game.Run(() => (end = Object.FindObjectOfType(typeof(EndApprehensionMenu)) as EndApprehensionMenu) != null));
				Assert.Equal("SUCCESS", Shown(end.title));
				// The win is expected to give 25 XP, 40 coins and one Tomato Juice, and to mark
				// the enemy defeated under its identifier.
				Assert.Equal("25", Shown(end.rewardXP));
				Assert.Equal(xp + 25, PlayerManager.Instance.CurrentXP);
				Assert.Equal(coins + 40, PlayerManager.Instance.Coins);
				Assert.Equal(juice + 1, Quantity("Tomato Juice"));
				Assert.True(ApprehensionManager.Instance.EnemyIsDefeated("Thugg_Enemy"));
				EngineHost.Click(Find("btn_close"));
				Assert.True(game.Run(() => Application.loadedLevelName == "MainMenu"));
			}
		}

		/// <summary>
		/// First checks that 9 energy is too little to start an area fight, then plays a story
		/// fight the assignment wants lost until the player runs away.
		/// </summary>
		[Fact]
		public void TooLittleEnergyOpensTheEnergyMenuAndAStoryFightMeantToBeLostEndsInRunningAway()
		{
			using (Game game = Fight(new Game()))
			{
				PlayerManager.Instance.CurrentEnergy = 9;
				// Explore returns false, the energy menu opens and the level stays MainMenu;
				// closing the menu leaves no active enemy.
				Assert.False(Explore(game, AreaEnemy()));
				Assert.NotNull(Object.FindObjectOfType(typeof(BuyEnergyMenu)));
				Assert.Equal("MainMenu", Application.loadedLevelName);
				EngineHost.Click(Find("btn_X"));
				Assert.Null(ApprehensionManager.Instance.activeEnemyInfo);

				// assignment 17 wants the player to lose to Thugg: the fight starts on its own, with energy topped up
				PlayerManager.Instance.CurrentEnergy = 5;
				QuestManager.Instance.OnLoadActiveAssignment(DefinitionLoader.Instance.GetAssignment(17));
				// Only creating the story enemy is needed here: no tap and no explore click.
				Enemy("Thugg_Enemy");
				Assert.True(game.Run(() => CombatManager.Instance != null && Application.loadedLevelName == "Apprehension"));
				Assert.Equal("10/25", CombatManager.Instance.playerHPMesh.text);
				Assert.Null(Find("winNow"));
				// Hits are clicked but the enemy stays at 60 HP; enemy attacks are waited out
				// until the attack compares equal to null, so each one lands, until energy reaches
				// 0.
				while (PlayerManager.Instance.CurrentEnergy > 0)
				{
					AttackPrefab ap = NextAttack(game);
					if (ap is PlayerAttackPrefab)
					{
						EngineHost.Click(ap.gameObject);
						Assert.Equal(60, EnemyHP());
					}
					else
						game.Run(() => ap == null);
				}
				BuyEnergyMenu energy = null;
				Assert.True(game.Run(() => (energy = Object.FindObjectOfType(typeof(BuyEnergyMenu)) as BuyEnergyMenu) != null));
				// With no energy left, closing the energy menu brings back the start button titled
				// RUN AWAY; pressing it is expected to give the Lose_Thugg_Enemy17 item, mark the
				// enemy defeated and return to MainMenu.
				EngineHost.Click(energy.transform.Find("btn_X").gameObject);
				GameObject start = CombatManager.Instance.startButton.gameObject;
				Assert.True(game.Run(() => start.activeInHierarchy));
				Assert.Equal("RUN AWAY", start.transform.Find("title").GetComponent<TextMesh>().text);
				EngineHost.Click(start);
				Assert.Equal(1, Quantity("Lose_Thugg_Enemy17"));
				Assert.True(ApprehensionManager.Instance.EnemyIsDefeated("Thugg_Enemy"));
				Assert.True(game.Run(() => Application.loadedLevelName == "MainMenu"));
			}
		}

		/// <summary>
		/// Uses fae powers before the fight, checks each way an attack can end under their
		/// modifiers, then revives a knocked-out player and wins with the enemy's weakness item.
		/// </summary>
		[Fact]
		public void FaePowersChangeTheDamageOfHitsMissesAndTimeoutsAndAKnockedOutPlayerRevivesAndWinsAtOnce()
		{
			using (Game game = Fight(new Game()))
			{
				// Two Inhuman Strength, one Protective Shell and one Iron Knuckles, used further
				// down.
				InventoryManager.Instance.AddItem(Item("Inhuman Strength"), 2, false);
				InventoryManager.Instance.AddItem(Item("Protective Shell"), 1, false);
				InventoryManager.Instance.AddItem(Item("Iron Knuckles"), 1, false);
				EnemyController enemy = AreaEnemy();
				int enemies = ApprehensionManager.Instance.enemiesInArea.Count;
				Assert.True(Explore(game, enemy));
				CombatManager cm = CombatManager.Instance;
				GameObject strength = Find("Inhuman Strength");
				// The powers are used while the start button is up, before any attack.
				Assert.True(game.Run(() => cm.startButton.gameObject.activeInHierarchy));
				// The first click spawns the power's effect; the second, while it is active, uses
				// no second item, since one Inhuman Strength is still left afterwards.
				EngineHost.Click(strength);
				Assert.NotNull(Find("InhumanStrength(Clone)"));
				EngineHost.Click(strength);
				Assert.Equal(1, Quantity("Inhuman Strength"));
				Assert.Equal(1.5f, cm.damageMultiplier);
				EngineHost.Click(Find("Protective Shell"));
				Assert.Equal(0, Quantity("Protective Shell"));
				Assert.Equal(0.5f, cm.damageReductionModifier);
				// After 65 frames a third click is expected to use the last one.
				EngineHost.RunFrames(65);
				EngineHost.Click(strength);
				Assert.Equal(0, Quantity("Inhuman Strength"));

				// each way an attack can end, once: hits and misses of the player's attacks, blocks, misses and timeouts of the enemy's
				string[] playerActs = { "hit", "timeout", "miss" }, enemyActs = { "timeout", "miss", "block" };
				// p and e count the scripted acts done; once a side's three are done, its further
				// attacks are left to time out (player) or blocked (enemy).
				int p = 0, e = 0;
				while (p < 3 || e < 3)
				{
					AttackPrefab ap = NextAttack(game);
					int enemyHP = EnemyHP(), playerHP = PlayerManager.Instance.CurrentEnergy, damage = ap.myDamage;
					string act = ap is PlayerAttackPrefab ? (p < 3 ? playerActs[p++] : "timeout") : (e < 3 ? enemyActs[e++] : "block");
					if (act == "hit" || act == "block")
						EngineHost.Click(ap.gameObject);
					else if (act == "miss")
						EngineHost.Click(Find("btn_miss"));
					else
						game.Run(() => ap == null);
					// Traced with damage 7: a hit takes (int)(7 * 1.5) = 10 from the enemy, and an
					// enemy miss or timeout takes (int)(7 * 0.5) = 3 from the player; a player
					// miss or timeout changes neither.
					Assert.Equal(act == "hit" ? enemyHP - (int)(damage * 1.5f) : enemyHP, EnemyHP());
					bool hurt = act == "miss" || act == "timeout";
					Assert.Equal(ap is EnemyAttackPrefab && hurt ? playerHP - (int)(damage * 0.5f) : playerHP, PlayerManager.Instance.CurrentEnergy);
				}

				// knocked out: the energy menu; an energy item and closing the menu get the player up again
				while (PlayerManager.Instance.CurrentEnergy > 0)
				{
					// Every attack is left to run out, so the enemy's attacks knock the player
					// out.
					AttackPrefab ap = NextAttack(game);
					game.Run(() => ap == null);
				}
				BuyEnergyMenu energy = null;
				Assert.True(game.Run(() => (energy = Object.FindObjectOfType(typeof(BuyEnergyMenu)) as BuyEnergyMenu) != null));
				// With the menu open, an Energy Booster is added and used; closing the menu then
				// resumes the fight at 20 of 25.
				InventoryManager.Instance.AddItem(Item("Energy Booster"), 1, false);
				InventoryManager.Instance.UseItem(Item("Energy Booster"));
				EngineHost.Click(energy.transform.Find("btn_X").gameObject);
				Assert.True(game.Run(() => cm.startButton.gameObject.activeInHierarchy));
				Assert.Equal("20/25", cm.playerHPMesh.text);

				// the enemy's weapon weakness wins the fight at once
				EngineHost.Click(Find("btn_use"));
				EndApprehensionMenu end = null;
				Assert.True(game.Run(() => (end = Object.FindObjectOfType(typeof(EndApprehensionMenu)) as EndApprehensionMenu) != null));
				Assert.Equal("SUCCESS", Shown(end.title));
				Assert.Equal(0, Quantity("Iron Knuckles"));
				Assert.Equal(enemies - 1, ApprehensionManager.Instance.enemiesInArea.Count);
			}
		}

		/// <summary>
		/// A star with active and inactive children.
		/// </summary>
		static GameObject Star(GameObject parent, string name)
		{
			GameObject star = Part(parent, name);
			Part(star, "active");
			Part(star, "inactive");
			return star;
		}

		/// <summary>
		/// A direct child found by name.
		/// </summary>
		static GameObject Child(Component c, string name)
		{
			return c.transform.Find(name).gameObject;
		}

		/// <summary>
		/// The entry template holds a power's texts, currency icons, three stars, a quantity and
		/// btn_buy; the menu gets it as faePowerEntry and is expected to make one entry for each
		/// power offered.
		/// </summary>
		static GameObject BuyPowerMenu()
		{
			GameObject entry = Part(null, "entry", typeof(BuyFaePowerMenuEntry));
			BuyFaePowerMenuEntry e = entry.GetComponent<BuyFaePowerMenuEntry>();
			e.currentPowerDescription = Text(entry, "description");
			e.currentPowerTitle = Text(entry, "title");
			e.currentPowerPrice = Text(entry, "price");
			e.gemIcon = Part(entry, "gem");
			e.coinIcon = Part(entry, "coin");
			e.currentPowerIcon = Part(entry, "icon", typeof(MeshRenderer)).renderer;
			e.currentPowerStars = new[] { Star(entry, "star1"), Star(entry, "star2"), Star(entry, "star3") };
			e.quantity = Text(entry, "quantity");
			Button(entry, "btn_buy");
			GameObject menu = Part(null, "BuyFaePowerMenu", typeof(BuyFaePowerMenu));
			BuyFaePowerMenu m = menu.GetComponent<BuyFaePowerMenu>();
			m.currentCoins = Text(menu, "coins");
			m.currentGems = Text(menu, "gems");
			m.faePowersScroller = Scroller(menu);
			m.faePowerEntry = entry;
			return menu;
		}

		/// <summary>
		/// The claim button sits under claimObject and the GameTimer under timeObject; the test
		/// checks which of the two is active.
		/// </summary>
		static GameObject ClaimEntry()
		{
			GameObject go = Part(null, "claimEntry", typeof(FaePowerClaimEntry));
			FaePowerClaimEntry c = go.GetComponent<FaePowerClaimEntry>();
			c.icon = Part(go, "icon", typeof(MeshRenderer)).renderer;
			c.claimObject = Part(go, "claim");
			c.timeObject = Part(go, "time");
			c.powerName = Text(go, "name");
			c.claimButton = Button(c.claimObject, "btn_claim").GetComponent<GUIButton>();
			c.timer = Part(c.timeObject, "timer", typeof(GameTimer)).GetComponent<GameTimer>();
			return go;
		}

		// The menu with one entry for each power of the player's fae type (eight for a Lycan), buttons named by index.
		static GameObject ImproveMenu()
		{
			// Each entry's button is named by its index, "0" to "7", with active and inactive
			// children; the test taps them as Child(powerEntries[i], i.ToString()).
			GameObject menu = Part(null, "ImproveFaePower_menu");
			ImproveFaePowerEntry[] entries = new ImproveFaePowerEntry[8];
			for (int i = 0; i < entries.Length; i++)
			{
				GameObject entry = Part(menu, "entry" + i);
				Part(entry, "checkMark");
				GameObject stars = Part(entry, "stars");
				Star(stars, "star1");
				Star(stars, "star2");
				Star(stars, "star3");
				GameObject b = Button(entry, i.ToString());
				Part(b, "active");
				Part(b, "inactive");
				Text(entry, "powerTitle");
				Text(entry, "powerDescription");
				Part(entry, "faeIcon_active", typeof(MeshRenderer));
				Part(entry, "faeIcon_inactive", typeof(MeshRenderer));
				entries[i] = entry.AddComponent<ImproveFaePowerEntry>();
			}
			ImproveFaePowerMenu m = menu.AddComponent<ImproveFaePowerMenu>();
			m.playerFaeTypeIndicator = Part(menu, "faeType", typeof(MeshRenderer)).renderer;
			m.powerEntries = entries;
			m.confirmButton = Button(menu, "btn_confirm").GetComponent<GUIButton>();
			return menu;
		}

		/// <summary>
		/// Buys a power until coins run out, claims the daily power only when due, then upgrades
		/// powers in the improve menu.
		/// </summary>
		[Fact]
		public void FaePowersAreBoughtClaimedOnceRechargedAndUpgradedUpToLevelThree()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				// 150 coins buy one Wolf Sense at 100, leaving 50, too few for a second.
				PlayerManager.Instance.Coins = 150;
				BuyFaePowerMenu buy = Spawn<BuyFaePowerMenu>(BuyPowerMenu());
				// One frame for the menu to create its entries.
				EngineHost.RunFrames(1);
				BuyFaePowerMenuEntry[] entries = (BuyFaePowerMenuEntry[])Object.FindObjectsOfType(typeof(BuyFaePowerMenuEntry));
				Assert.Equal(new[] { "Manipulations of the Mind", "Wolf Sense" }, entries.Select(x => x.MyItem.name).OrderBy(n => n));
				BuyFaePowerMenuEntry wolf = entries.First(x => x.MyItem.name == "Wolf Sense");
				Assert.Equal("100", Shown(wolf.currentPowerPrice));
				int owned = Quantity("Wolf Sense");
				EngineHost.Click(Child(wolf, "btn_buy"));
				Assert.Equal(50, PlayerManager.Instance.Coins);
				Assert.Equal("50", Shown(buy.currentCoins));
				Assert.Equal("x" + (owned + 1), Shown(wolf.quantity));
				EngineHost.Click(Child(wolf, "btn_buy"));
				// The failed buy changes neither coins nor quantity and opens the BuyMenu instead.
				Assert.Equal(50, PlayerManager.Instance.Coins);
				Assert.Equal(owned + 1, Quantity("Wolf Sense"));
				Assert.NotNull(Find("BuyMenu(Clone)"));

				// the daily power: claimed when the character was made, so it waits for its recharge of an hour
				GameObject claimEntry = ClaimEntry();
				// The one claim record made with the character; claiming while its timer shows
				// adds nothing.
				FaePowerData data = CharacterManager.Instance.GetAllFaePowerClaimTimes().Single();
				FaePowerClaimEntry waiting = Spawn<FaePowerClaimEntry>(claimEntry);
				waiting.OnSetFaePower(data);
				Assert.True(waiting.timeObject.activeInHierarchy);
				EngineHost.Click(waiting.claimButton.gameObject);
				Assert.Equal(owned + 1, Quantity("Wolf Sense"));
				FaePowerClaimEntry due = Spawn<FaePowerClaimEntry>(claimEntry);
				// A record with the claim time moved an hour back is due: claiming adds one power,
				// shows the timer again and stores a claim time no earlier than before.
				due.OnSetFaePower(new FaePowerData("Wolf Sense", data.claimTime - 3600));
				Assert.True(due.claimObject.activeInHierarchy);
				EngineHost.Click(due.claimButton.gameObject);
				Assert.Equal(owned + 2, Quantity("Wolf Sense"));
				Assert.True(due.timeObject.activeInHierarchy);
				Assert.True(CharacterManager.Instance.GetFaePowerClaimTime("Wolf Sense") >= data.claimTime);

				// upgrades: a power of a higher level stays locked, the player's own goes up to level 3 and no further
				GameObject improve = ImproveMenu();
				// Each pass spawns a fresh menu: entry 1, Dream Visions, stays at level 0 after
				// confirm, while entry 0, Wolf Sense, goes to 2, then 3. In the pass for level 4
				// confirm is disabled, Wolf Sense stays at 3 and the menu stays open; in the first
				// two passes confirm closes it.
				for (int level = 2; level <= 4; level++)
				{
					ImproveFaePowerMenu menu = Spawn<ImproveFaePowerMenu>(improve);
					EngineHost.RunFrames(1);
					EngineHost.Click(Child(menu.powerEntries[1], "1"));
					EngineHost.Click(menu.confirmButton.gameObject);
					Assert.Equal(0, CharacterManager.Instance.GetFaePowerLevel("Dream Visions"));
					EngineHost.Click(Child(menu.powerEntries[0], "0"));
					Assert.Equal(level > 3, menu.confirmButton.isDisabled());
					EngineHost.Click(menu.confirmButton.gameObject);
					Assert.Equal(System.Math.Min(level, 3), CharacterManager.Instance.GetFaePowerLevel("Wolf Sense"));
					Assert.Equal(level > 3, menu != null);
				}
				// The saved faepowers entry holds the final level.
				Assert.Contains("\"Wolf Sense\":3", PlayerStateManager.Instance.GetEntry("faepowers"));
			}
		}

		// The parts every ally menu (AllyMenu) fills, on the menu prefab at path.
		static T AllyMenu<T>(string path) where T : AllyMenu
		{
			// Builds the prefab at path with the given menu script and fills the fields AllyMenu
			// declares, plus the name display and the four buttons the tests tap by name.
			GameObject menu = Prefab(path, typeof(T));
			T m = menu.GetComponent<T>();
			m.characterMount = Part(menu, "characterMount").transform;
			m.customCharacterMount = Part(menu, "customCharacterMount").transform;
			m.customNameplateMount = Part(menu, "customNameplateMount").transform;
			m.customCharacterPrefab = Part(null, "customCharacter", typeof(CharacterModel));
			m.customCharacterNameplate = Part(null, "nameplate");
			Text(m.customCharacterNameplate, "name");
			m.faeTypeName = Text(menu, "faeTypeName");
			m.faeTypeIcon = Part(menu, "faeTypeIcon", typeof(MeshRenderer)).renderer;
			m.levelText = Part(menu, "level", typeof(TextMesh)).GetComponent<TextMesh>();
			m.reputationText = Part(menu, "reputation", typeof(TextMesh)).GetComponent<TextMesh>();
			m.hireText = Text(menu, "hireText");
			m.coinIcon = Part(menu, "coin");
			m.gemIcon = Part(menu, "gem");
			m.recruitCost = Part(menu, "cost", typeof(TextMesh)).GetComponent<TextMesh>();
			m.bonusRenderer = Part(menu, "bonusIcon", typeof(MeshRenderer)).renderer;
			m.bonusText = Text(menu, "bonusText");
			m.bonusDuration = Text(menu, "bonusDuration");
			m.bonusPowerText = Text(menu, "bonusPowerText");
			Part(menu, "info", typeof(CharacterInfo)).GetComponent<CharacterInfo>().displayName = Text(menu, "name");
			foreach (string b in new[] { "btn_close", "btn_recruit", "btn_refresh", "btn_dismiss" })
				Button(menu, b);
			return m;
		}

		/// <summary>
		/// The recruit and refresh menu prefabs, the refresh one with its idle text and one line
		/// for hiring a non-story ally again, and the male and female avatar icons with their face
		/// parts.
		/// </summary>
		static void AllyPrefabs()
		{
			AllyMenu<RecruitAllyMenu>("Menus/RecruitAllyMenu");
			RefreshAllyMenu refresh = AllyMenu<RefreshAllyMenu>("Menus/RefreshAllyMenu");
			refresh.idleTimeRemaining = Text(refresh.gameObject, "idle");
			refresh.nonStoryHireTexts = new[] { "Back again?" };
			foreach (string body in new[] { "male_playerIcon", "female_playerIcon" })
			{
				GameObject icon = Prefab("Prefabs/AvatarIcons/" + body);
				foreach (string part in new[] { "hair", "head", "eyes", "beard" })
					Part(icon, part, typeof(MeshRenderer));
			}
		}

		// A story character standing in the area, tapped as its scene object.
		static GameObject Npc(string name, Type controller)
		{
			// The controller is set up only if the given type is an NPCController; the tapped
			// object is an instance of the template.
			GameObject go = Button(null, name);
			NPCController npc = go.AddComponent(controller) as NPCController;
			if (npc != null)
				npc.myCharacterName = name;
			return (GameObject)Object.Instantiate(go);
		}

		/// <summary>
		/// Recruiting Dyson is expected to hire him, give five Wolf Sense, show a reward burst with
		/// only the first of six nodes active, and complete assignment 8's primary objective.
		/// </summary>
		[Fact]
		public void DysonRecruitedOnTheMapGrantsHisPowerWithARewardBurst()
		{
			QuestTests.AtTheDal(game =>
			{
				AllyPrefabs();
				int wolfSense = Quantity("Wolf Sense");
				EngineHost.Click(Npc("Dyson", typeof(NPCController)));
				EngineHost.Click(Child(QuestTests.Shown<RecruitAllyMenu>(game), "btn_recruit"));
				Assert.True(AllyManager.Instance.IsNPCHired(DefinitionLoader.Instance.GetCharacterInstance("Dyson")));
				Assert.Equal(wolfSense + 5, Quantity("Wolf Sense"));
				RewardExplosion burst = (RewardExplosion)Object.FindObjectOfType(typeof(RewardExplosion));
				Assert.Equal(new[] { true, false, false, false, false, false }, burst.explosionNodes.Select(n => n.activeSelf));
				Assert.True(DefinitionLoader.Instance.GetAssignment(8).primaryObjective.isComplete);
			});
		}

		/// <summary>
		/// Taps the field, then sets the text on the InputField's private keyboard field and marks
		/// it done; two frames let the field take the text before accept is tapped.
		/// </summary>
		static void Say(TalkToCallahanMenu menu, string password)
		{
			InputField field = menu.GetComponentInChildren<InputField>();
			EngineHost.Click(field.gameObject);
			// If InputField has no instance field named keyboard, GetField gives null and this
			// line throws.
			TouchScreenKeyboard k = (TouchScreenKeyboard)typeof(InputField).GetField("keyboard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(field);
			k.text = password;
			k.done = true;
			EngineHost.RunFrames(2);
			EngineHost.Click(menu.acceptButton);
		}

		/// <summary>
		/// A wrong password gets the menu's message and no reward; MakeMyDay gives one Navy
		/// Captains Hat, hides Callahan and closes the menu.
		/// </summary>
		[Fact]
		public void CallahansPasswordGivesItsRewardOnlyOnce()
		{
			QuestTests.AtTheDal(game =>
			{
				TalkToCallahanMenu m = AllyMenu<TalkToCallahanMenu>("Menus/TalkToCallahanMenu");
				m.acceptButton = Button(m.gameObject, "btn_accept");
				m.acceptButton_Faded = Part(m.gameObject, "btn_accept_faded");
				m.inputTextMesh = Part(m.gameObject, "input", typeof(TextMesh), typeof(BoxCollider), typeof(GUIButton), typeof(InputField)).GetComponent<TextMesh>();
				m.characterStatementTextMesh = Part(m.gameObject, "statement", typeof(TextMesh)).GetComponent<TextMesh>();
				// The one message the menu has for a password it does not know.
				m.messages = new List<string> { "Never heard of it." };
				GameObject callahan = Npc("Callahan", typeof(Callahan_NPCController));
				Callahan_NPCController c = callahan.GetComponent<Callahan_NPCController>();
				c.myButton = callahan.GetComponent<GUIButton>();
				c.effect = Part(callahan, "effect", typeof(Animation));
				EngineHost.RunFrames(1);
				EngineHost.Click(callahan);
				TalkToCallahanMenu menu = QuestTests.Shown<TalkToCallahanMenu>(game);
				EngineHost.RunFrames(2);
				// Accept is hidden before anything is typed.
				Assert.False(menu.acceptButton.activeSelf);
				Say(menu, "open sesame");
				Assert.Equal("Never heard of it.", menu.characterStatementTextMesh.text);
				Assert.Equal(0, Quantity("Navy Captains Hat"));
				Say(menu, "MakeMyDay");
				Assert.Equal(1, Quantity("Navy Captains Hat"));
				Assert.False(callahan.activeSelf);
				Assert.NotNull(Object.FindObjectOfType(typeof(RewardExplosion)));
				Assert.True(game.Run(() => menu == null));

				// on the next visit he is gone
				Assert.True(PlayerStateManager.Instance.ContainsEntry("CallahanBonusClaimed"));
				GameObject again = (GameObject)Object.Instantiate(callahan);
				again.SetActive(true);
				EngineHost.RunFrames(1);
				Assert.False(again.activeSelf);
				Assert.Equal(1, Quantity("Navy Captains Hat"));
			});
		}

		// Another player's character made a friend of this one on the server.
		static Friend MakeFriend(Game game, int id = 900, string name = "Kara")
		{
			// The state is locked while edited because requests are handled on other threads; the
			// friendship is written both ways, then the client refreshes and waits until the
			// friend shows up.
			GameServer.GameState state = game.Service<GameServer.GameState>();
			lock (state)
			{
				// player_id is the id times 10, so 9000 for the default 900; config is the game's
				// default Lycan config for that name.
				GameServer.Character friend = new GameServer.Character { id = id, player_id = id * 10, display_name = name, config = CharacterManager.Instance.GetDefaultConfigString(FaeType.Lycan, name) };
				state.Characters[friend.id] = friend;
				friend.friends.Add(PlayerManager.Instance.CharacterID);
				state.Characters[PlayerManager.Instance.CharacterID].friends.Add(friend.id);
			}
			FriendsManager.Instance.RefreshFriends();
			Assert.True(game.Run(() => FriendsManager.Instance.GetFriend(id) != null));
			return FriendsManager.Instance.GetFriend(id);
		}

		/// <summary>
		/// The template each friend is shown with: a tappable object with a mount and name and XP
		/// texts, given to the menu as displayPrefab.
		/// </summary>
		static GameObject SelectAllyMenu()
		{
			GameObject display = Button(null, "friend");
			FriendIconDisplay d = display.AddComponent<FriendIconDisplay>();
			d.friendIconMountPoint = Part(display, "mount");
			d.friendName = Text(display, "name");
			d.friendXP = Text(display, "xp");
			GameObject menu = Part(null, "SelectAllyMenu");
			SelectAllyMenu m = menu.AddComponent<SelectAllyMenu>();
			m.scroller = Scroller(menu);
			m.displayPrefab = d;
			return menu;
		}

		/// <summary>
		/// Hires a free story ally and a friend at 100 coins, and checks that a hired friend is not
		/// offered again.
		/// </summary>
		[Fact]
		public void AStoryAllyAndAFriendAreHiredForTheirCostAndGrantTheirPowerAndBonus()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				AllyPrefabs();
				PlayerManager.Instance.Coins = 300;
				int wolfSense = Quantity("Wolf Sense");

				// Hale, a story ally, is tapped in his room
				GameObject hale = Button(null, "Hale");
				hale.AddComponent<NPCController>().myCharacterName = "Hale";
				hale = (GameObject)Object.Instantiate(hale);
				EngineHost.Click(hale);
				RecruitAllyMenu menu = (RecruitAllyMenu)Object.FindObjectOfType(typeof(RecruitAllyMenu));
				Assert.Equal("Happy to help. This one's on the house.", Shown(menu.hireText));
				Assert.Equal("0", menu.recruitCost.text);
				EngineHost.Click(Child(menu, "btn_recruit"));
				Assert.True(AllyManager.Instance.IsNPCHired(DefinitionLoader.Instance.GetCharacterInstance("Hale")));
				// Hale costs nothing, so coins stay at 300; a frame later the menu is gone.
				Assert.Equal(300, PlayerManager.Instance.Coins);
				EngineHost.RunFrames(1);
				Assert.True(menu == null);
				PlayerManager.Instance.Coins += 100;
				// Coins were 300 after the hire, so reading 410 after adding 100 means 10 coins
				// came in the frame between.
				Assert.Equal(410, PlayerManager.Instance.Coins);

				// a friend is picked from the friends list and hired
				Friend kara = MakeFriend(game);
				Spawn<SelectAllyMenu>(SelectAllyMenu());
				EngineHost.Click(((FriendIconDisplay)Object.FindObjectOfType(typeof(FriendIconDisplay))).gameObject);
				menu = (RecruitAllyMenu)Object.FindObjectOfType(typeof(RecruitAllyMenu));
				// A friend costs 100; after two frames the nameplate shows the friend's name.
				Assert.Equal("100", menu.recruitCost.text);
				EngineHost.RunFrames(2);
				Assert.Equal("Kara", Shown(menu.customNameplateMount.GetComponentInChildren<TextProcessor>()));
				EngineHost.Click(Child(menu, "btn_recruit"));
				// 410 - 100 = 310; the friend's power gives five Wolf Sense, and the saved ALLIES
				// entry names the friend by its id, 900.
				Assert.Equal(310, PlayerManager.Instance.Coins);
				Assert.Equal(wolfSense + 5, Quantity("Wolf Sense"));
				Assert.Single(AllyManager.Instance.GetFriendAllies());
				Assert.Contains("\"name\":\"900\"", PlayerStateManager.Instance.GetEntry("ALLIES"));
				// Two hires, Hale and Kara, and the Ally Hired count is 2.
				Assert.Equal(2, Quantity("Ally Hired"));

				// a friend already hired is no longer offered
				Spawn<SelectAllyMenu>(SelectAllyMenu());
				Assert.Null(Object.FindObjectOfType(typeof(FriendIconDisplay)));
			}
		}

		// A hired ally standing in the area: tapping it opens the menu for its state.
		static void TapAlly(Ally ally)
		{
			// The ally template carries a CharacterModel and an AllyController; the spawned copy
			// is initialized with the ally before it is tapped.
			GameObject go = Button(null, "ally");
			go.AddComponent<CharacterModel>();
			go.AddComponent<AllyController>();
			AllyController ac = Spawn<AllyController>(go);
			ac.Initialize(ally);
			EngineHost.Click(ac.gameObject);
		}

		/// <summary>
		/// Claim and refresh buttons, a GameTimer, the bonus amount and ally name, the two icons
		/// and the avatar mount.
		/// </summary>
		static GameObject PowerEntry()
		{
			GameObject go = Part(null, "allyPower", typeof(AllyPowerEntry));
			AllyPowerEntry e = go.GetComponent<AllyPowerEntry>();
			e.claimButton = Button(go, "btn_claim").GetComponent<GUIButton>();
			e.refreshButton = Button(go, "btn_refresh").GetComponent<GUIButton>();
			e.timer = Part(go, "timer", typeof(GameTimer)).GetComponent<GameTimer>();
			e.bonusAmount = Text(go, "amount");
			e.allyName = Text(go, "name");
			e.bonus_icon = Part(go, "bonus", typeof(MeshRenderer)).renderer;
			e.power_icon = Part(Part(go, "power"), "icon", typeof(MeshRenderer)).renderer;
			e.avatarMountpoint = Part(go, "avatar").transform;
			return go;
		}

		/// <summary>
		/// Works on allies made from four server friends, moving their times back by hand instead
		/// of waiting.
		/// </summary>
		[Fact]
		public void AlliesAreLimitedByCoinsAndSlotsRehiredAtHalfCostClaimedWhenDueDismissedAndLeaveWhenIdleTooLong()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				AllyPrefabs();
				Friend[] friends = { MakeFriend(game, 901, "Kara"), MakeFriend(game, 902, "Lauren"), MakeFriend(game, 903, "Tamsin"), MakeFriend(game, 904, "Vex") };
				PlayerManager.Instance.Coins = 99;
				// With 99 coins a friend at 100 cannot be hired: the attempt gives null and the
				// coins stay.
				Assert.Null(PlayerManager.Instance.OnAttemptAllyHire(new Ally(friends[0])));
				Assert.Equal(99, PlayerManager.Instance.Coins);
				PlayerManager.Instance.Coins = 1000;
				// With 1000 coins, three hires of 100 each leave 700 and the fourth gives null.
				Ally[] allies = friends.Select(f => PlayerManager.Instance.OnAttemptAllyHire(new Ally(f))).ToArray();
				Assert.Null(allies[3]);
				Assert.Equal(700, PlayerManager.Instance.Coins);
				Ally kara = allies[0];
				int wolfSense = Quantity("Wolf Sense");

				// its power comes again an hour after the last grant
				GameObject entry = PowerEntry();
				AllyPowerEntry waiting = Spawn<AllyPowerEntry>(entry);
				waiting.OnSetAlly(kara, null);
				// Just hired, the power is not due, so the claim button is hidden.
				Assert.False(waiting.claimButton.gameObject.activeInHierarchy);
				// Moving the last grant back 3600 makes it due: the claim gives five Wolf Sense,
				// and the next grant is then more than 3500 away.
				kara.lastGrantTime -= 3600;
				AllyPowerEntry due = Spawn<AllyPowerEntry>(entry);
				due.OnSetAlly(kara, null);
				EngineHost.Click(due.claimButton.gameObject);
				Assert.Equal(wolfSense + 5, Quantity("Wolf Sense"));
				Assert.True(kara.TimeUntilPowerGranted() > 3500);

				// a day after hiring the ally is idle; rehiring costs half its price
				kara.startTime -= AllyManager.Instance.activeAllyTime;
				Assert.False(kara.IsActive);
				PlayerManager.Instance.Coins = 49;
				TapAlly(kara);
				RefreshAllyMenu refresh = (RefreshAllyMenu)Object.FindObjectOfType(typeof(RefreshAllyMenu));
				Assert.Equal("50", refresh.recruitCost.text);
				EngineHost.Click(Child(refresh, "btn_refresh"));
				Assert.Equal(49, PlayerManager.Instance.Coins);
				Assert.NotNull(Find("BuyMenu(Clone)"));
				PlayerManager.Instance.Coins = 100;
				EngineHost.Click(Child(refresh, "btn_refresh"));
				Assert.Equal(50, PlayerManager.Instance.Coins);
				Assert.True(kara.IsActive);
				Assert.Equal(wolfSense + 10, Quantity("Wolf Sense"));

				// an idle ally can be dismissed, and leaves by itself two days after hiring
				kara.startTime -= AllyManager.Instance.activeAllyTime;
				TapAlly(kara);
				EngineHost.Click(Child((RefreshAllyMenu)Object.FindObjectOfType(typeof(RefreshAllyMenu)), "btn_dismiss"));
				Assert.False(AllyManager.Instance.IsAllyHired(kara));
				// Set 2 short of idleAllyTime, the second ally is still hired when tapped, then
				// leaves within the run limit of 150, closing its refresh menu; the ALLIES entry
				// then no longer names 902.
				allies[1].startTime -= AllyManager.Instance.idleAllyTime - 2;
				TapAlly(allies[1]);
				Assert.True(AllyManager.Instance.IsAllyHired(allies[1]));
				Assert.True(game.Run(() => !AllyManager.Instance.IsAllyHired(allies[1]), 150));
				Assert.Null(Object.FindObjectOfType(typeof(RefreshAllyMenu)));
				Assert.Equal(1, Quantity("Ally Hired"));
				Assert.DoesNotContain("\"name\":\"902\"", PlayerStateManager.Instance.GetEntry("ALLIES"));
			}
		}
	}
}
