// The store jobs: the shop menu, energy items and the fae boost, real-money packs and their receipts, the daily reward and news.
using System.Reflection;
using LitJson;
using Prime31;
using UnityEngine;
using Xunit;

namespace LostGirl.Tests
{
	public class StoreTests
	{
		/// <summary>
		/// Shared by every test and never reset, so each Resources path built in Part gets a fresh
		/// number and two parts with the same name never load from the same path.
		/// </summary>
		static int parts;
		/// <summary>
		/// Verify accepts receipts only for these two product ids.
		/// </summary>
		const string Gems10 = "com.dravador.lostgirl.gems.small";
		const string Coins1000 = "com.dravador.lostgirl.coins.small";

		static PlayerManager Player => PlayerManager.Instance;
		static int Qty(string item) => InventoryManager.Instance.GetQuantityOfItem(item);
		static string Text(Component c) => c.GetComponent<TextMesh>().text;
		/// <summary>
		/// Instantiates a copy of the loaded asset, so later lookups by name must use the "(Clone)"
		/// suffix Unity adds, as in "BuyMenu(Clone)".
		/// </summary>
		static GameObject Open(string path) => (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
		static GameObject Button(string name, GameObject parent) => Part(name, parent, typeof(GUIButton), typeof(BoxCollider));
		/// <summary>
		/// Reads the pending_transactions entry as a JSON list of receipts; the "[]" default makes
		/// an absent entry count as an empty list.
		/// </summary>
		static List<string> Pending() => JsonMapper.ToObject<List<string>>(PlayerStateManager.Instance.GetEntry("pending_transactions", "[]"));

		// A part of a prefab (an asset outside the scene) or of a scene object, named as the code looks it up.
		static GameObject Part(string name, GameObject parent, params Type[] kinds)
		{
			// Only an active parent gets a new scene object; a null or inactive parent, as a
			// loaded prefab is, gets an object from Resources. For example, the first such call
			// for "Translate" loads "StoreTests/0/Translate" and the counter moves to 1.
			GameObject go = parent != null && parent.activeInHierarchy ? new GameObject(name) : (GameObject)Resources.Load("StoreTests/" + parts++ + "/" + name, typeof(GameObject));
			if (parent != null)
				go.transform.parent = parent.transform;
			foreach (Type k in kinds)
				go.AddComponent(k);
			return go;
		}

		// The prefab Resources.Load returns for a path, carrying its component with the inspector fields filled.
		static T Prefab<T>(string path) where T : Component => Wire(((GameObject)Resources.Load(path)).AddComponent<T>());

		// Fills each empty inspector field with a part of the field's kind, as the prefab wires them.
		static T Wire<T>(T c) where T : Component
		{
			// Walks from the concrete type up to MonoBehaviour but not into it; DeclaredOnly makes
			// each level yield only its own fields, so no field is visited twice.
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					Type k = f.FieldType;
					// Skips a field that already has a value, and any field not of type
					// GameObject, an array, a Component from Unity's own assembly, or one of the
					// three listed game components; an int field, for example, is left alone.
					if (f.GetValue(c) != null || (k != typeof(GameObject) && !k.IsArray && !(typeof(Component).IsAssignableFrom(k) && (k.Assembly == typeof(GameObject).Assembly || k == typeof(TextProcessor) || k == typeof(GUIButton) || k == typeof(GameTimer)))))
						continue;
					if (k.IsArray)
					{
						// An array field gets an empty array of its element type, so code
						// iterating it sees zero elements instead of null.
						f.SetValue(c, Array.CreateInstance(k.GetElementType(), 0));
						continue;
					}
					// A GUIButton field gets a part that also has a BoxCollider; every other kind
					// gets a plain part named after the field.
					GameObject p = k == typeof(GUIButton) ? Button(f.Name, c.gameObject) : Part(f.Name, c.gameObject);
					// A TextProcessor field's part is given a TextMesh as well.
					if (k == typeof(TextProcessor) || k == typeof(TextMesh))
						p.AddComponent<TextMesh>();
					if (k == typeof(Animation))
						p.AddComponent<Animation>().clip = new AnimationClip { name = "open" };
					// A GameObject field takes the part itself and a Transform field its
					// transform; a Renderer field gets a MeshRenderer, because Renderer is an
					// abstract base that cannot be added; any other kind reuses a component the
					// part already has or adds one.
					f.SetValue(c, k == typeof(GameObject) ? p : k == typeof(Transform) ? p.transform : k == typeof(Renderer) ? p.AddComponent<MeshRenderer>() : p.GetComponent(k) ?? p.AddComponent(k));
				}
			return c;
		}

		static void Click(Game game, GameObject button)
		{
			EngineHost.Click(button);
			// The condition never holds, so this only advances the game by the bounded count of 3,
			// giving the click's effects time to take hold before the caller asserts.
			game.Run(() => false, 3);
		}

		static Scroller ScrollerPrefab(string path)
		{
			Scroller scroller = Prefab<Scroller>(path);
			// The scroll indicator gets a Translate child holding joint1 and joint2.
			GameObject translate = Part("Translate", scroller.scrollIndicator.gameObject);
			Part("joint1", translate);
			Part("joint2", translate);
			return scroller;
		}

		// The store's prefabs: the menu with its tabs, the scroller and an item display with its buy button.
		static StoreMenu OpenStore()
		{
			// Prefabs are wired first because Open clones the wired prefab; wiring after Open
			// would leave the clone's fields empty.
			StoreItemDisplay display = Prefab<StoreItemDisplay>("Menus/StoreItemDisplay");
			display.buyButton = Button("btn_buy", display.gameObject);
			// Wire filled equipButton like every other empty field; it is cleared here so the
			// display has no equip button.
			display.equipButton = null;
			StoreMenu menu = Prefab<StoreMenu>("Menus/StoreMenu");
			menu.scrollerPrefab = ScrollerPrefab("Menus/StoreScroller").gameObject;
			foreach (string tab in new[] { "Energy", "Charm", "Treasure", "Specials" })
				Button(tab, menu.tabsRoot);
			SeenTutorials();
			// Marking the tutorials seen first keeps the shop and out-of-energy tutorials from
			// appearing over the store.
			return Open("Menus/StoreMenu").GetComponent<StoreMenu>();
		}

		static void SeenTutorials()
		{
			foreach (OneOffTutorials seen in new[] { OneOffTutorials.ShopMenuTutorial, OneOffTutorials.OutOfEnergyTutorialOne, OneOffTutorials.OutOfEnergyTutorialTwo, OneOffTutorials.OutOfEnergyTutorialThree })
				TutorialManager.Instance.setHasSeenOneOffTutorial(seen);
		}

		static StoreItemDisplay[] OpenTab(Game game, StoreMenu menu, string tab)
		{
			// While an item list shows, tabsRoot is hidden, so the back button is pressed first to
			// bring the tabs back.
			if (!menu.tabsRoot.activeSelf)
				Click(game, menu.backBtn.gameObject);
			Click(game, menu.tabsRoot.transform.Find(tab).gameObject);
			return menu.GetComponentsInChildren<StoreItemDisplay>();
		}

		/// <summary>
		/// Sorted so the assertions hold whatever order the scroller lists the items in.
		/// </summary>
		static string[] Titles(StoreItemDisplay[] displays) => displays.Select(d => Text(d.titleText)).OrderBy(s => s).ToArray();
		static StoreItemDisplay Display(StoreItemDisplay[] displays, string item) => displays.First(d => Text(d.titleText) == item);

		// The map HUD the store opens over (the reward burst flies to its portrait) and the burst's prefab.
		static void MapHud()
		{
			// Tagged "HUDCamera" so code can look the camera up by that tag.
			new GameObject("HUD Camera", typeof(Camera)).tag = "HUDCamera";
			Wire(new GameObject("MapHUD").AddComponent<MapHUD>());
			RewardExplosion burst = Prefab<RewardExplosion>("Prefabs/rewardExplode");
			// Six nodes, each with a renderer, a button, a collider and a RewardObject.
			burst.explosionNodes = Enumerable.Range(0, 6).Select(i => Part("node" + i, burst.gameObject, typeof(MeshRenderer), typeof(GUIButton), typeof(BoxCollider), typeof(RewardObject))).ToArray();
		}

		static BuyItemPopup Popup(string item, int amount)
		{
			Button("btn_buy", Prefab<BuyItemPopup>("Menus/PowerItemBuy_Popup").gameObject);
			BuyItemPopup popup = Open("Menus/PowerItemBuy_Popup").GetComponent<BuyItemPopup>();
			popup.Setup(item, amount);
			return popup;
		}

		// The buy menu prefab: two coin and two gem pack buttons, each with its price label.
		static BuyMenu OpenBuyMenu()
		{
			BuyMenu menu = Prefab<BuyMenu>("Menus/BuyMenu/BuyMenu");
			// Each call makes two buttons named kind_0 and kind_1, each with a "buyValue" TextMesh
			// child; transform.parent hands back the button itself rather than the label.
			Func<string, GameObject[]> packs = kind => Enumerable.Range(0, 2).Select(i => Part("buyValue", Button(kind + "_" + i, menu.gameObject), typeof(TextMesh)).transform.parent.gameObject).ToArray();
			menu.coinButtons = packs("coin");
			menu.gemButtons = packs("gem");
			return Open("Menus/BuyMenu/BuyMenu").GetComponent<BuyMenu>();
		}

		static void Verify(Game game)
		{
			// The server accepts a receipt only when it carries the test signature and names one
			// of the two packs.
			game.Service<GameServer.Store>().VerifyReceipt = form => form["signature"] == GoogleIAB.TestSignature && (form["product_id"] == Gems10 || form["product_id"] == Coins1000);
		}

		[Fact]
		public void TheShopListsTabsAndSellsForCoinsOrGems()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				StoreMenu menu = OpenStore();
				Assert.Equal(new[] { "Energy Booster", "Tomato Juice" }, Titles(OpenTab(game, menu, "Energy")));
				Assert.Equal(new[] { "Energy Booster", "Lucky Charm" }, Titles(OpenTab(game, menu, "Specials")));
				Player.Coins = 120;
				StoreItemDisplay[] energy = OpenTab(game, menu, "Energy");
				Click(game, Display(energy, "Tomato Juice").buyButton);
				Click(game, Display(energy, "Energy Booster").buyButton);
				// The coins go 120 − 50 = 70 for the juice, and the gems go 60 − 5 = 55 for the
				// booster; the coins label shows the new total.
				Assert.Equal((70, 55, 1, 1, "70"), (Player.Coins, Player.Gems, Qty("Tomato Juice"), Qty("Energy Booster"), Text(menu.coinsValue)));

				Player.Gems = 2;
				Click(game, Display(OpenTab(game, menu, "Charm"), "Lucky Charm").buyButton);
				Assert.NotNull(GameObject.Find("BuyMenu(Clone)"));
				// With 2 gems the charm cannot be paid for, so the buy menu opens and neither gems
				// nor charm change.
				Assert.Equal((2, 0), (Player.Gems, Qty("Lucky Charm")));

				// A treasure above the player's level can't be bought; at that level it opens into its contents, all of them when it holds fewer than it awards.
				MapHud();
				// Lowering the crate's count to 2 makes it hold more items than it awards.
				DefinitionLoader.Instance.GetTreasure("Weapon Crate", true).numberOfItems = 2;
				Player.Gems = 20;
				StoreItemDisplay crate = Display(OpenTab(game, menu, "Treasure"), "Weapon Crate");
				Assert.True(crate.levelRestrictionBanner.activeSelf);
				Click(game, crate.buyButton);
				Assert.Equal(20, Player.Gems);
				Player.CurrentLevel = 2;
				Click(game, Display(OpenTab(game, menu, "Treasure"), "Weapon Crate").buyButton);
				// The crate costs 20 − 10 = 10 gems; `menu == null` is true because Unity's
				// overloaded equality reports the destroyed store menu as null.
				Assert.Equal((10, 1, 0, true), (Player.Gems, Qty("Iron Knuckles"), Qty("Weapon Crate"), menu == null));

				// BuyItemPopup sells N of an item for its price.
				BuyItemPopup popup = Popup("Warm Touch", 3);
				// The popup shows the price for all three together, and paying it takes the gems
				// from 10 to 8.
				Assert.Equal(("2", "x3"), (Text(popup.price), Text(popup.itemAmt)));
				Click(game, popup.transform.Find("btn_buy").gameObject);
				Assert.Equal((8, 3, true), (Player.Gems, Qty("Warm Touch"), popup == null));
			}
		}

		[Fact]
		public void EnergyItemsAreBoughtAndUsedAndTheFaeBoostFillsEnergy()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				SeenTutorials();
				BuyEnergyDisplay shown = Prefab<BuyEnergyDisplay>("Menus/BuyEnergyDisplay");
				shown.buyButton = Button("btn_buy", shown.gameObject);
				shown.useButton = Button("btn_use", shown.gameObject);
				Prefab<BuyEnergyMenu>("Menus/BuyEnergyMenu").scrollerPrefab = ScrollerPrefab("Menus/EnergyScroller").gameObject;
				GameObject menu = Open("Menus/BuyEnergyMenu");
				// Three steps let the menu fill its scroller with displays before one is looked
				// up.
				game.Run(() => false, 3);
				BuyEnergyDisplay juice = menu.GetComponentsInChildren<BuyEnergyDisplay>().First(d => Text(d.titleText) == "Tomato Juice");
				Player.Coins = 50;
				Player.CurrentEnergy = 1;
				Click(game, juice.buyButton);
				// Paying 50 coins leaves 0; once a juice is owned, its use button is shown.
				Assert.Equal((0, 1, true), (Player.Coins, Qty("Tomato Juice"), juice.useButton.activeSelf));
				Click(game, juice.useButton);
				// Using the juice takes energy from 1 to 6, and with none left the buy button
				// returns.
				Assert.Equal((6, 0, true), (Player.CurrentEnergy, Qty("Tomato Juice"), juice.buyButton.activeSelf));

				// The fae boost costs the Energy Booster's gems and keeps energy full while it runs.
				Button("btn_buy", Prefab<FaeBoostMenu>("Menus/faePowerBooster_menu").gameObject);
				FaeBoostMenu boost = Open("Menus/faePowerBooster_menu").GetComponent<FaeBoostMenu>();
				Assert.Equal("5", Text(boost.price));
				Click(game, boost.transform.Find("btn_buy").gameObject);
				// 60 − 5 = 55 gems; energy is at its maximum, and the boost button stays hidden
				// while the boost runs.
				Assert.Equal((55, Player.MaxEnergy, false, true), (Player.Gems, Player.CurrentEnergy, FaeBoostManager.Instance.DisplayButton(), boost == null));

				// Using a charm adds its bonus; opening a treasure chest gives its contents, all of them when it holds fewer than it awards.
				InventoryManager.Instance.AddItem("Lucky Charm");
				InventoryManager.Instance.UseItem(DefinitionLoader.Instance.GetItem("Lucky Charm", true));
				Assert.Contains(Player.genericBonuses, b => b.bonusType == BonusType.ItemFind && b.bonusAmount == 10 && b.duration == 3600);
				// With a count of 2 the package holds fewer items than it awards, so its one
				// Sealed Letter comes out.
				DefinitionLoader.Instance.GetTreasure("Kenzi's Package", true).numberOfItems = 2;
				InventoryManager.Instance.AddItem("Kenzi's Package");
				InventoryManager.Instance.UseItem(DefinitionLoader.Instance.GetItem("Kenzi's Package", true));
				Assert.Equal((1, 0, true), (Qty("Sealed Letter"), Qty("Kenzi's Package"), RewardExplosionManager.Instance.ExplosionRequested));
			}
		}

		[Fact]
		public void APriceIsPaidOnceInTheItemsOwnCurrencyAndTooFewOpensTheBuyMenu()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				BuyItemPopup popup = Popup("Tomato Juice", 2);
				Assert.Equal(("50", true, false), (Text(popup.price), popup.priceCoinIcon.gameObject.activeSelf, popup.priceGemIcon.gameObject.activeSelf));
				Player.Coins = 49;
				Click(game, popup.transform.Find("btn_buy").gameObject);
				Assert.NotNull(GameObject.Find("BuyMenu(Clone)"));
				Assert.Equal((49, 0), (Player.Coins, Qty("Tomato Juice")));
				Player.Coins = 50;
				Click(game, popup.transform.Find("btn_buy").gameObject);
				Assert.Equal((0, 60, 2), (Player.Coins, Player.Gems, Qty("Tomato Juice")));
			}
		}

		[Fact]
		public void PacksAreListedAndOnlyAPaidVerifiedPurchaseIsCreditedAndConsumed()
		{
			// Clears the billing test state, so nothing counts as paid from an earlier test.
			GoogleIAB.TestReset();
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				// Packs can be listed only after the store has finished loading.
				Assert.True(game.Run(() => StoreManager.Instance.doneLoading));
				BuyMenu menu = OpenBuyMenu();
				game.Run(() => false, 2);
				Assert.Equal("1000 for $0.99", Text(menu.coinButtons[0].transform.Find("buyValue")));
				Assert.Equal("60 for $4.99", Text(menu.gemButtons[1].transform.Find("buyValue")));
				int gems = Player.Gems;

				// The billing stand-in answers unpaid: nothing is saved or credited.
				Click(game, menu.gemButtons[0]);
				// Thirty steps give any callbacks time to run before the test asserts that nothing
				// changed.
				game.Run(() => false, 30);
				Assert.Equal((gems, 0), (Player.Gems, Pending().Count));

				GoogleIAB.TestMarkPaid(Gems10);
				Verify(game);
				Click(game, menu.gemButtons[0]);
				// The loop ends as soon as the gems change and the pending list is empty.
				Assert.True(game.Run(() => Player.Gems != gems && Pending().Count == 0));
				// Further steps confirm the purchase is credited exactly once, 10 gems and no
				// more.
				game.Run(() => false, 30);
				Assert.Equal(gems + 10, Player.Gems);
				List<GooglePurchase> owned = null;
				Action<List<GooglePurchase>, List<GoogleSkuInfo>> inventory = (p, s) => owned = p;
				GoogleIABManager.queryInventorySucceededEvent += inventory;
				GoogleIAB.queryInventory(new[] { Gems10 });
				GoogleIABManager.queryInventorySucceededEvent -= inventory;
				// An empty inventory shows the purchase was consumed; this relies on the event
				// firing inside queryInventory, since otherwise owned stays null and the assertion
				// fails.
				Assert.Empty(owned);

				// Coins from a pack are kept without saving; the game quits, and the next start has them.
				int coins = Player.Coins;
				GoogleIAB.TestMarkPaid(Coins1000);
				Click(game, menu.coinButtons[0]);
				Assert.True(game.Run(() => Player.Coins == coins + 1000 && Pending().Count == 0));
				Application.Quit();
				Assert.True(EngineHost.QuitRequested);
				// Clears the engine's quit state so Host.Start can boot the game again at the same
				// address.
				EngineHost.Reset();
				Host.Start(game.Url);
				Assert.True(game.Run(() => GameObject.Find("btn_playMission") != null));
				// The coins survive the restart even though the test never saved them.
				Assert.Equal(coins + 1000, Player.Coins);
			}
		}

		[Fact]
		public void ARefusedReceiptIsKeptRetriedAtTheNextStartAndCreditedOnce()
		{
			GoogleIAB.TestReset();
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				Assert.True(game.Run(() => StoreManager.Instance.doneLoading));
				int gems = Player.Gems, character = Player.CharacterID;
				GoogleIAB.TestMarkPaid(Gems10);
				StoreManager.Instance.BuyItem(StoreManager.Instance.cachedItems.First(i => i.name == Gems10));
				// No verifier is installed yet, so after sixty steps the gems are unchanged and
				// the receipt is the single pending entry.
				game.Run(() => false, 60);
				Assert.Equal(gems, Player.Gems);
				string receipt = Assert.Single(Pending());

				// A redemption that fails (the server errs) ends only the store for this run; the receipt waits.
				game.Service<GameServer.Store>().VerifyReceipt = form => throw new InvalidOperationException("server down");
				StoreManager store = StoreManager.Instance;
				store.CheckPendingTransactions();
				// A throwing verifier destroys the store manager, which the loop sees as null
				// through Unity's equality, while the boot and web request managers stay.
				Assert.True(game.Run(() => store == null));
				Assert.True(Bootloader.Instance != null && WebRequestManager.Instance != null);
				Assert.Equal(receipt, Assert.Single(Pending()));

				// The next start, against the same server, which now verifies the receipt.
				Verify(game);
				EngineHost.Reset();
				Host.Start(game.Url);
				Assert.True(game.Run(() => GameObject.Find("btn_playMission") != null));
				// Sets the earlier character's id before Load, so the loaded state is that
				// character's and holds the pending receipt.
				Player.CharacterID = character;
				PlayerStateManager.Instance.Load();
				Assert.True(game.Run(() => Player.Gems == gems + 10 && Pending().Count == 0));

				// The same receipt sent again (saved before the answer came) is not credited twice.
				PlayerStateManager.Instance.AddEntry("pending_transactions", JsonMapper.ToJson(new List<string> { receipt }), false);
				PlayerStateManager.Instance.AddEntry("pending_transaction_signatures", JsonMapper.ToJson(new List<string> { GoogleIAB.TestSignature }), false);
				StoreManager.Instance.CheckPendingTransactions();
				Assert.True(game.Run(() => Pending().Count == 0));
				game.Run(() => false, 30);
				// After the receipt clears, thirty more steps confirm the gems stay at +10.
				Assert.Equal(gems + 10, Player.Gems);
			}
		}

		[Fact]
		public void TheMapGivesTheDailyRewardOnceAndShowsTheNewsOnce()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				DailyRewardMenu reward = Prefab<DailyRewardMenu>("Menus/DailyRewardMenu");
				// Each icon is an object named after its slot with "on" and "off" children, each
				// holding a MeshRenderer; the parent lookups return the slot object.
				Func<string, GameObject> icon = name => Part("off", Part("on", Part(name, reward.gameObject), typeof(MeshRenderer)).transform.parent.gameObject, typeof(MeshRenderer)).transform.parent.gameObject;
				reward.secondTierItemProgressIndicators = Enumerable.Range(0, 5).Select(i => icon("second" + i)).ToArray();
				reward.thirdTierItemProgressIndicators = Enumerable.Range(0, 5).Select(i => icon("third" + i)).ToArray();
				reward.secondTierItem = icon("secondTierItem");
				// Wire already created these fields' objects; each needs the component the menu
				// draws with.
				reward.thirdTierItem.AddComponent<MeshRenderer>();
				reward.todaysAwardType.AddComponent<MeshRenderer>();
				reward.todaysAwardAmount.AddComponent<TextMesh>();
				Button("btn_x", reward.gameObject);
				GameObject news = (GameObject)Resources.Load("Menus/DailyNewsMenu");
				// The news prefab gets the title and text parts it fills in.
				Part("title", news, typeof(TextMesh), typeof(TextProcessor));
				Part("text", news, typeof(TextMesh), typeof(TextProcessor));
				int coins = Player.Coins;

				// The area's map asks for the day's reward, then the news, when it opens.
				new GameObject("Dal Riata").AddComponent<AreaMap>().myAreaName = "Dal Riata-Main Room";
				Assert.True(game.Run(() => GameObject.Find("DailyRewardMenu(Clone)") != null));
				game.Run(() => false, 2);
				GameObject shown = GameObject.Find("DailyRewardMenu(Clone)");
				// The day's 50 coins are credited and shown, and the account no longer qualifies
				// for another reward.
				Assert.Equal((coins + 50, "50", false), (Player.Coins, Text(shown.GetComponent<DailyRewardMenu>().todaysAwardAmount.transform), DailyRewardManager.Instance.AccountDeservesReward()));
				// Closing the reward lets the news follow.
				Click(game, shown.transform.Find("btn_x").gameObject);
				Assert.True(game.Run(() => GameObject.Find("DailyNewsMenu(Clone)") != null));
				GameObject paper = GameObject.Find("DailyNewsMenu(Clone)");
				// After showing the news, ShouldShowNews reports false, so it does not show again.
				Assert.Equal(("Welcome to the Dal Riata", false), (Text(paper.transform.Find("title")), DailyNewsManager.Instance.ShouldShowNews()));
				UnityEngine.Object.Destroy(paper);
				// Destroying the news object ends the Showing state.
				Assert.True(game.Run(() => !DailyNewsManager.Instance.Showing));
			}
		}
	}
}
