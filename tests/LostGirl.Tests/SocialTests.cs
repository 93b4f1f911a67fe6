// The social jobs: friends, gifts, chat and achievements, run through the game's own menus and managers against the GameServer stand-in.
using System.Net.Http;
using System.Text.Json;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Cometd.Client;
using Cometd.Client.Transport;
using UnityEngine;
using Xunit;

namespace LostGirl.Tests
{
	public class SocialTests
	{
		/// <summary>
		/// One HttpClient is shared by every Rest call in every test. It holds no per-player state,
		/// because each player's auth token travels in the form fields and not in headers.
		/// </summary>
		static readonly HttpClient http = new HttpClient();

		// A second player made through the server's REST paths: (auth token, character id).
		static (string token, int id) Other(Game game, string name)
		{
			// Each distinct name makes its own guest account, since the email is built from the
			// name. The token from this sign-in authenticates the character creation below.
			JsonElement signIn = Rest(game, "POST", "sign_in", null, "email", name + "@guest2", "password", "pw", "guest", "true");
			string token = signIn.GetProperty("auth_token").GetString();
			// A new configuration object is parsed from the player's serialized configuration, so
			// renaming it edits this object rather than the player's configuration instance.
			CharacterConfiguration config = new CharacterConfiguration(CharacterManager.Instance.PlayerConfiguration.ToString());
			config.name = name;
			// The character is created in slot 0 of the new account, and its id is read from the
			// response's character.id.
			JsonElement c = Rest(game, "POST", "characters", token, "config", config.ToString(), "display_name", name, "slot", "0");
			return (token, c.GetProperty("character").GetProperty("id").GetInt32());
		}

		static JsonElement Rest(Game game, string method, string path, string token, params string[] form)
		{
			// The form is a flat list of alternating names and values, so it must hold an even
			// number of strings. The token goes in first, so a later form pair named auth_token
			// would replace it.
			var fields = new Dictionary<string, string>();
			if (token != null)
				fields["auth_token"] = token;
			for (int i = 0; i < form.Length; i += 2)
				fields[form[i]] = form[i + 1];
			string url = game.Url + "/api/" + path;
			// A GET carries the same fields in the query string, made by reading the URL-encoded
			// content back as a string. Any other method posts them as a form body. Both block on
			// Result, so no engine frames run while the server answers.
			HttpResponseMessage r = method == "GET"
				? http.GetAsync(url + "?" + new FormUrlEncodedContent(fields).ReadAsStringAsync().Result).Result
				: http.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
			string body = r.Content.ReadAsStringAsync().Result;
			// Any non-success status fails the test, with the path and body in the message.
			// Otherwise the body must be JSON, and its root element is returned.
			Assert.True(r.IsSuccessStatusCode, path + ": " + body);
			return JsonDocument.Parse(body).RootElement;
		}

		// Runs frames with real time between them, for Bayeux traffic that the engine doesn't wait on.
		static bool Wait(Func<bool> done, int frames = 6000)
		{
			// The condition is checked before each frame. Each round sleeps 2 ms and then steps
			// one frame, so the default 6000 frames give at least 12 seconds of sleep in all. The
			// final done() call counts a condition that turns true on the last step.
			for (int i = 0; i < frames && !done(); i++)
			{
				Thread.Sleep(2);
				EngineHost.Step();
			}
			return done();
		}

		static GameObject Go(string name, Transform parent = null)
		{
			// A null parent leaves the new object at the scene root.
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.parent = parent;
			return go;
		}

		static GUIButton Button(string name, Transform parent)
		{
			// Each button gets a BoxCollider and a GUIButton on a child named for the name lookups
			// that Child and Find do later.
			GameObject go = Go(name, parent);
			go.AddComponent<BoxCollider>();
			return go.AddComponent<GUIButton>();
		}

		static TextProcessor Text(string name, Transform parent)
		{
			// The TextMesh goes on first. Tests read shown text back from that TextMesh, not from
			// the TextProcessor.
			GameObject go = Go(name, parent);
			go.AddComponent<TextMesh>();
			return go.AddComponent<TextProcessor>();
		}

		static GameObject ScrollerPrefab()
		{
			// The Indicator/Translate/joint1/joint2 hierarchy is built before the Scroller is
			// added. Wire, running as the component is added, looks up "Indicator" and needs it to
			// be there already.
			GameObject go = Go("Scroller");
			go.AddComponent<BoxCollider>();
			Transform translate = Go("Translate", Go("Indicator", go.transform).transform).transform;
			Go("joint1", translate);
			Go("joint2", translate);
			// Wire is subscribed only around this one AddComponent, so Scrollers added anywhere
			// else are not touched by it.
			EngineHost.ComponentAdded += Wire;
			go.AddComponent<Scroller>();
			EngineHost.ComponentAdded -= Wire;
			return go;
		}

		static void Wire(Component c)
		{
			// This fills the Scroller's collider, object root and indicator fields. It makes a
			// fresh "Objects" child under each Scroller it sees.
			Scroller s = c as Scroller;
			if (s != null)
			{
				s.scrollCollider = s.collider;
				s.scrollObjects = Go("Objects", s.transform).transform;
				s.scrollIndicator = s.transform.Find("Indicator");
			}
		}

		static List<T> Entries<T>(ButtonMenu menu) where T : Component
		{
			// Only active components are returned, because GetComponentsInChildren is called
			// without includeInactive. A component on scrollerRoot itself is included.
			return menu.scrollerRoot.GetComponentsInChildren<T>().ToList();
		}

		// The friends menu as its scene holds it: the tabs, a scroller and the card prefabs.
		static FriendsMenu BuildFriendsMenu()
		{
			// The card and search prefabs are built before the menu. The handler below fills the
			// menu's fields when FriendsMenu is added, so they are set before its first frame. The
			// handler stays subscribed, but it acts only on FriendsMenu components.
			GameObject root = Go("FriendsMenu");
			GameObject tabs = Go("Tabs", root.transform);
			string[] names = { "tab_friends", "tab_invite", "tab_makeFriends", "tab_search" };
			GameObject scroller = ScrollerPrefab();
			FriendCardDisplay card = Asset("FriendCard").AddComponent<FriendCardDisplay>();
			card.acceptButton = Button("btn_accept", card.transform).gameObject;
			card.declineButton = Button("btn_decline", card.transform).gameObject;
			card.addButton = Button("btn_add", card.transform).gameObject;
			card.friendName = Text("name", card.transform);
			GameObject search = Asset("SearchCard");
			FriendSearchCardDisplay sc = search.AddComponent<FriendSearchCardDisplay>();
			sc.addButton = Button("btn_add", search.transform).gameObject;
			sc.friendName = Text("name", search.transform);
			EngineHost.ComponentAdded += (Component c) =>
			{
				FriendsMenu m = c as FriendsMenu;
				if (m == null)
					return;
				m.tabsRoot = tabs;
				// The tab buttons are made in the order of names, so a tab's index in names is its
				// index in tabButtons.
				m.tabButtons = names.Select(n => Button(n, tabs.transform).gameObject).ToArray();
				m.scrollerPrefab = scroller;
				// Only the friends, makeFriends and search tabs get a scroller row, and all three
				// share the one scroller. For example, "tab_search" has index 3 in names and so
				// maps to tabButtons[3]. tab_invite gets no row.
				m.scrollerPrefabs = new[] { names[0], names[2], names[3] }.Select(n => new Row { button = m.tabButtons[Array.IndexOf(names, n)], data = new[] { scroller } }).ToArray();
				m.tabAssets = new Row[0];
				m.scrollerRoot = Go("ScrollerRoot", root.transform).transform;
				m.titleText = Text("title", root.transform);
				m.updateCostText = Text("cost", root.transform);
				m.backBtn = Button("btn_back", root.transform);
				m.myTimer = Go("Timer", root.transform).AddComponent<GameTimer>();
				// The same card prefab fills both display slots.
				m.displayPrefabs = new[] { card, card };
				m.searchPrefab = search;
				GameObject st = Go("SearchText", root.transform);
				st.AddComponent<TextMesh>();
				m.searchText = st.AddComponent<InputField>();
			};
			TutorialPrefab();
			FriendsMenu menu = root.AddComponent<FriendsMenu>();
			// One frame lets the new menu run its first update.
			EngineHost.Step();
			return menu;
		}

		// The one-off tutorial popup that menus open on their first showing.
		static void TutorialPrefab()
		{
			// The prefab is loaded, and a TutorialBlocker is added with a box, a title, a text and
			// a plate renderer.
			GameObject p = (GameObject)Resources.Load("Prefabs/Tutorial/NonSpotlightTutorial");
			TutorialBlocker b = p.AddComponent<TutorialBlocker>();
			b.box = Go("box", p.transform).transform;
			b.tutorialTitle = Text("title", p.transform);
			b.tutorialText = Text("text", p.transform);
			b.characterPlateRenderer = Go("plate", p.transform).AddComponent<MeshRenderer>();
		}

		static GameObject Child(Component c, string name)
		{
			// The search includes inactive objects and c's own transform. First throws when no
			// object has that name.
			return c.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
		}

		static void Set(object o, string field, object value)
		{
			// Only public instance fields are found, because GetField is called without binding
			// flags. A name that is not found returns null, and the SetValue call then throws.
			// This lets FriendPicker fill menus of different types that have matching field names.
			o.GetType().GetField(field).SetValue(o, value);
		}

		// The avatar icon prefabs that CharacterManager.GetAvatar fills.
		static void AvatarPrefabs()
		{
			// Both the male and the female icon prefabs get four child renderers, named hair,
			// head, eyes and beard.
			foreach (string kind in new[] { "male", "female" })
			{
				GameObject icon = (GameObject)Resources.Load("Prefabs/AvatarIcons/" + kind + "_playerIcon");
				foreach (string part in new[] { "hair", "head", "eyes", "beard" })
					Go(part, icon.transform).AddComponent<MeshRenderer>();
			}
		}

		// A prefab with a menu component that lists friends to pick (SendGiftMenu, SendRequestListMenu).
		static void FriendPicker<T>(string path, string popupField) where T : MonoBehaviour
		{
			// Every T used with this method must have public fields named giftItemIcon,
			// giftItemNameText, scroller and displayPrefab, as well as the field named by
			// popupField.
			GameObject p = (GameObject)Resources.Load(path);
			T menu = p.AddComponent<T>();
			Set(menu, "giftItemIcon", Go("icon", p.transform).AddComponent<MeshRenderer>());
			Set(menu, "giftItemNameText", Text("name", p.transform));
			GameObject scroller = ScrollerPrefab();
			// The scroller is moved under the prefab, so it goes wherever the prefab is
			// instantiated.
			scroller.transform.parent = p.transform;
			Set(menu, "scroller", scroller.GetComponent<Scroller>());
			// Each friend icon is clickable, because it has a collider and a GUIButton. The tests
			// pick a friend by clicking the first FriendIconDisplay under the picker.
			GameObject pick = Asset("FriendIcon");
			pick.AddComponent<BoxCollider>();
			pick.AddComponent<GUIButton>();
			FriendIconDisplay icon = pick.AddComponent<FriendIconDisplay>();
			icon.friendName = Text("name", pick.transform);
			icon.friendXP = Text("xp", pick.transform);
			icon.friendIconMountPoint = Go("mount", pick.transform);
			Set(menu, "displayPrefab", icon);
			Set(menu, popupField, Asset("Popup"));
		}

		static SendReceiveGiftMenu BuildGiftMenu()
		{
			GameObject root = Go("GiftMenu");
			GameObject tabs = Go("Tabs", root.transform);
			GameObject scroller = ScrollerPrefab();
			// One gift card prefab serves both the My Gifts and the Send Clues tabs. A separate
			// prefab serves friends' requests.
			GameObject card = Asset("GiftCard");
			GiftItemDisplay gift = card.AddComponent<GiftItemDisplay>();
			gift.sendButton = Button("btn_send", card.transform);
			gift.takeButton = Button("btn_take", card.transform);
			gift.unlockButton = Button("btn_unlock", card.transform);
			gift.requestListButton = Button("btn_request", card.transform);
			gift.unlockCost = Text("cost", card.transform);
			gift.itemTitle = Text("title", card.transform);
			gift.itemIcon = Go("icon", card.transform).AddComponent<MeshRenderer>();
			gift.playerIconMountPoint = Go("mount", card.transform);
			// The purchaseGoesToPermissions flag is set on the card. The gift test later unlocks
			// an item for gems and then checks the item's send permission.
			gift.purchaseGoesToPermissions = true;
			GameObject asked = Asset("RequestCard");
			RequestedItemDisplay request = asked.AddComponent<RequestedItemDisplay>();
			request.sendButton = Button("btn_send", asked.transform);
			request.itemTitle = Text("title", asked.transform);
			request.itemIcon = Go("icon", asked.transform).AddComponent<MeshRenderer>();
			request.playerIconMountPoint = Go("mount", asked.transform);
			request.giftSentPopup = Asset("GiftSentPopup");
			// Like the friends menu, these fields are set when SendReceiveGiftMenu is added. The
			// three tab buttons are found later by name through GameObject.Find.
			EngineHost.ComponentAdded += (Component c) =>
			{
				SendReceiveGiftMenu m = c as SendReceiveGiftMenu;
				if (m == null)
					return;
				m.tabsRoot = tabs;
				foreach (string n in new[] { "tab_myGifts", "tab_friendRequests", "tab_sendClues" })
					Button(n, tabs.transform);
				m.scrollerPrefab = scroller;
				m.scrollerRoot = Go("ScrollerRoot", root.transform).transform;
				m.titleText = Text("title", root.transform);
				m.giftTokenText = Text("tokens", root.transform);
				m.backBtn = Button("btn_back", root.transform);
				m.myGiftsPrefab = card;
				m.sendCluesPrefab = card;
				m.friendRequestPrefab = asked;
				// There are five icons and five small buttons, one pair per request-list slot. The
				// gift test clicks requestListButtons[0] and checks requestListButtons[1].
				m.requestListIcons = Enumerable.Range(0, 5).Select(i => (Renderer)Go("listIcon" + i, root.transform).AddComponent<MeshRenderer>()).ToArray();
				m.requestListButtons = Enumerable.Range(0, 5).Select(i => Button("btn_miniX" + i, root.transform)).ToArray();
			};
			TutorialPrefab();
			AvatarPrefabs();
			// Both friend pickers are prepared before the menu exists, because the menu's send and
			// share buttons open them.
			FriendPicker<SendGiftMenu>("Menus/GiftMenu/SendGiftMenu", "giftSentPopup");
			FriendPicker<SendRequestListMenu>("Menus/GiftMenu/SendRequestListMenu", "requestListSentSuccessPopup");
			SendReceiveGiftMenu menu = root.AddComponent<SendReceiveGiftMenu>();
			EngineHost.Step();
			return menu;
		}

		static T Card<T>(ButtonMenu menu, string item) where T : Component
		{
			// The card is chosen by the text of its "title" child. First throws if no card shows
			// the item.
			return Entries<T>(menu).First(c => Child(c, "title").GetComponent<TextMesh>().text == item);
		}

		// Bo, made on the server, and a friend of the player.
		static (string token, int id) Friend(Game game, string name)
		{
			// The local player sends the friend request through WebRequestManager. The other
			// account then accepts it over REST. character_id is the player who accepts and id is
			// the player who asked.
			var other = Other(game, name);
			bool asked = false;
			WebRequestManager.Instance.SendFriendRequest(other.id, x => asked = true);
			Assert.True(game.Run(() => asked));
			Rest(game, "POST", "friends", other.token, "character_id", other.id.ToString(), "id", PlayerManager.Instance.CharacterID.ToString());
			// The acceptance reaches the game over Bayeux, which the engine does not wait on, so
			// Wait adds real time between frames.
			Assert.True(Wait(() => FriendsManager.Instance.GetFriend(other.id) != null), name + " never became a friend");
			// After the refresh, the test waits for the friend's characterConfig to be filled,
			// which the gift menu's cards use.
			FriendsManager.Instance.RefreshFriends();
			Assert.True(game.Run(() => FriendsManager.Instance.GetFriend(other.id).characterConfig != null));
			return other;
		}

		[Fact]
		public void FriendsRequestsAcceptedSearchedAndSuggestionsRefreshedForGems()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int me = PlayerManager.Instance.CharacterID;
				var bo = Other(game, "Bo");
				var dyson = Other(game, "Dyson");
				// Bo asks me: the request reaches me over Bayeux.
				Rest(game, "POST", "pending_friends", bo.token, "character_id", bo.id.ToString(), "id", me.ToString());
				Assert.True(Wait(() => FriendsManager.Instance.ReceivedFriendRequests().Any(f => f.characterId == bo.id)), "Bo's request never arrived");

				FriendsMenu menu = BuildFriendsMenu();
				EngineHost.Click(GameObject.Find("tab_friends"));
				// Single requires exactly one card on this tab: the incoming request.
				FriendCardDisplay request = Entries<FriendCardDisplay>(menu).Single();
				Assert.True(Child(request, "btn_accept").activeSelf);
				EngineHost.Click(Child(request, "btn_accept"));
				GameServer.GameState state = game.Service<GameServer.GameState>();
				// The server state is shared with the server's own threads, so each read takes its
				// lock.
				Assert.True(game.Run(() => { lock (state) return state.Characters[me].friends.Contains(bo.id); }));
				Assert.Contains(FriendsManager.Instance.MyFriends(), f => f.characterId == bo.id);

				// The suggestions: Dyson (not Bo, a friend now); I ask him and he accepts.
				EngineHost.Click(menu.backBtn.gameObject);
				EngineHost.Click(GameObject.Find("tab_makeFriends"));
				// The suggestion list fills asynchronously, so the count is polled rather than
				// read at once.
				Assert.True(game.Run(() => Entries<FriendCardDisplay>(menu).Count == 1));
				FriendCardDisplay suggestion = Entries<FriendCardDisplay>(menu).Single();
				EngineHost.Click(Child(suggestion, "btn_add"));
				// FriendRequests holds (from, to) pairs, so this checks the request sent from the
				// local player to the second account.
				Assert.True(game.Run(() => { lock (state) return state.FriendRequests.Contains((me, dyson.id)); }));
				Rest(game, "POST", "friends", dyson.token, "character_id", dyson.id.ToString(), "id", me.ToString());
				Assert.True(Wait(() => FriendsManager.Instance.GetFriend(dyson.id) != null), "Dyson's answer never arrived");
				// Once the answer arrives, no sent requests are left.
				Assert.Empty(FriendsManager.Instance.SentFriendRequests());

				// A new player shows only once the suggestions are refreshed, for gems.
				var hale = Other(game, "Hale");
				EngineHost.Click(menu.backBtn.gameObject);
				EngineHost.Click(GameObject.Find("tab_makeFriends"));
				// The condition is never met, so all 30 runs pass before the list is checked to
				// stay empty.
				game.Run(() => false, 30);
				Assert.Empty(Entries<FriendCardDisplay>(menu));
				// The gems go from 7 to 2, so a refresh costs 5.
				PlayerManager.Instance.Gems = 7;
				// The update button is made only here, under the menu, just before it is clicked.
				GUIButton update = Button("btn_Update", menu.transform);
				EngineHost.Click(update.gameObject);
				Assert.Equal(2, PlayerManager.Instance.Gems);
				Assert.True(game.Run(() => Entries<FriendCardDisplay>(menu).Count == 1));

				// Search by name: the Facebook stand-in signs in the device's account, which has no friends; the server finds the player.
				EngineHost.Click(menu.backBtn.gameObject);
				EngineHost.Click(GameObject.Find("tab_search"));
				// The query is written straight into the field's TextMesh, without the keyboard
				// path that Type uses.
				menu.searchText.textMesh.text = "ha";
				GameObject search = Button("btn_Search", menu.transform).gameObject;
				EngineHost.Click(search);
				Assert.True(game.Run(() => Entries<FriendSearchCardDisplay>(menu).Count > 0));
				// "ha" matches only the third account's name, so exactly one card shows.
				Assert.Equal("Hale", Entries<FriendSearchCardDisplay>(menu).Single().friendName.GetComponent<TextMesh>().text);
				// A name with no match shows nothing.
				game.Run(() => false, 90);
				menu.searchText.textMesh.text = "zz";
				EngineHost.Click(search);
				Assert.True(game.Run(() => Entries<FriendSearchCardDisplay>(menu).Count == 0));
			}
		}

		// A second chat client: a raw Bayeux client speaking the game's WebMessage format as character `id`.
		class Peer : IExtension, IMessageListener
		{
			/// <summary>
			/// Client is public so the test can unsubscribe and disconnect it.
			/// </summary>
			public readonly BayeuxClient Client;
			readonly int id;
			/// <summary>
			/// Received messages arrive on the Bayeux client's threads, so the list is locked on
			/// every read and write.
			/// </summary>
			readonly List<WebMessage> heard = new List<WebMessage>();

			public Peer(int id)
			{
				this.id = id;
				// The peer connects to the same server URL as the game, with long polling as its
				// only transport.
				Client = new BayeuxClient(WebMessenger.Instance.serverURL, new List<ClientTransport> { new LongPollingTransport(null) });
				Client.addExtension(this);
				Client.handshake();
				// The constructor blocks for up to 10 seconds until the handshake and the
				// connection are both done.
				Assert.True(SpinWait.SpinUntil(() => Client.Handshook && Client.Connected, 10000));
			}

			public void Listen(string channel)
			{
				Client.getChannel(channel).subscribe(this);
			}

			public void Say(string channel, WebMessageType type, int to, params string[] contents)
			{
				// contents are flat name/value pairs, as in Rest. to is the target character, and
				// the lobby lines in the tests use -1.
				WebMessage m = new WebMessage { from = id, to = to, contents = new Dictionary<string, string>() };
				m.SetMessageType(type);
				for (int i = 0; i < contents.Length; i += 2)
					m.contents[contents[i]] = contents[i + 1];
				Client.getChannel(channel).publish(m);
			}

			public bool Heard(WebMessageType type, Func<WebMessage, bool> match = null)
			{
				// The peer's own messages are skipped, since a subscriber also hears what it
				// publishes. Wait keeps engine frames running so the game can send its replies.
				return Wait(() => { lock (heard) return heard.Any(m => m.from != id && m.GetMessageType() == type && (match == null || match(m))); });
			}

			public void onMessage(IClientSessionChannel channel, IMessage message)
			{
				lock (heard)
					heard.Add(new WebMessage(message.DataAsDictionary));
			}

			/// <summary>
			/// The receive and send hooks let every message through unchanged.
			/// </summary>
			public bool rcv(IClientSession session, IMutableMessage message) { return true; }
			public bool rcvMeta(IClientSession session, IMutableMessage message) { return true; }
			public bool send(IClientSession session, IMutableMessage message) { return true; }

			public bool sendMeta(IClientSession session, IMutableMessage message)
			{
				// Every meta message except the handshake gets the peer's character id in its ext,
				// for example connect and subscribe messages.
				if (message.Channel != Channel.META_HANDSHAKE)
					message.getExt(true)["character_id"] = id;
				return true;
			}
		}

		// A prefab asset: out of the scene until instantiated.
		static GameObject Asset(string name)
		{
			// Test prefabs are loaded from the Test resources folder.
			return (GameObject)Resources.Load("Test/" + name);
		}

		static GameObject Chatter(GameObject go)
		{
			// A chat character gets a collider, a NavMeshAgent, a CharacterModel and a Pathfinder
			// with its two rotation points.
			go.AddComponent<BoxCollider>();
			go.AddComponent<NavMeshAgent>();
			go.AddComponent<CharacterModel>();
			Pathfinder p = go.AddComponent<Pathfinder>();
			p.rotationPointZ = Go("rotationZ", go.transform).transform;
			p.rotationPointX = Go("rotationX", go.transform).transform;
			return go;
		}

		static GameObject ChatLinePrefab()
		{
			ChatBubble b = Asset("ChatLine").AddComponent<ChatBubble>();
			b.textSender = Text("sender", b.transform);
			b.textChat = Text("chat", b.transform);
			// All four anchor fields point at the bubble's own transform, and the colorables array
			// is empty.
			b.flipper = b.textGroup = b.textAnchor = b.iconAnchor = b.transform;
			b.colorables = new Renderer[0];
			return b.gameObject;
		}

		// The chat HUD prefab (HUD/ChatHUD) with the lobby's parts, and the private chat's parts for the "Private Chat" scene.
		static void ChatPrefabs()
		{
			// The camera is tagged HUDCamera, and it is also handed to each ScreenPinner below.
			GameObject cam = Go("HUDCamera");
			cam.AddComponent<Camera>();
			cam.tag = "HUDCamera";
			GameObject hud = (GameObject)Resources.Load("HUD/ChatHUD");
			GameObject line = ChatLinePrefab();
			EngineHost.ComponentAdded += (Component c) =>
			{
				LobbyChatHUD l = c as LobbyChatHUD;
				// Only the LobbyChatHUD on the loaded HUD prefab is wired. LobbyChatHUD components
				// on other objects are ignored.
				if (l == null || l.gameObject != hud)
					return;
				l.myCharacter = Chatter(Go("Me", hud.transform)).GetComponent<Pathfinder>();
				l.characterSpawnPoint = Go("Spawn", hud.transform).transform;
				l.characterPrefab = Chatter(Asset("Other"));
				// Other players' characters are made from this prefab. The chat test counts them
				// as children of characterSpawnPoint.
				l.characterPrefab.AddComponent<ChatCharacterController>();
				l.notificationRoot = Go("Notifications", hud.transform).transform;
				GameObject n = Asset("Notification");
				n.AddComponent<BoxCollider>();
				n.AddComponent<GUIButton>();
				n.AddComponent<Animation>();
				ChatNotification note = n.AddComponent<ChatNotification>();
				note.exclamationMark = Go("mark", n.transform);
				note.oneOnOneRenderers = note.privateRenderers = new Renderer[0];
				l.privateChatNotificationPrefab = n;
				ChatRequestPopup popup = Asset("ChatRequest").AddComponent<ChatRequestPopup>();
				popup.descText = Text("desc", popup.transform);
				Button("btn_accept", popup.transform);
				Button("btn_reject", popup.transform);
				l.privateChatRequestPrefab = popup.gameObject;
				GameObject log = ScrollerPrefab();
				log.transform.parent = hud.transform;
				l.chatLogScroller = log.GetComponent<Scroller>();
				// The lobby and the private chat share one chat-line prefab.
				l.chatLinePrefab = line;
				l.gameObject.AddComponent<ScreenPinner>().myCamera = cam.camera;
				Button("Input", hud.transform).gameObject.AddComponent<InputField>();
			};
			hud.AddComponent<LobbyChatHUD>();
			GameObject chat = Asset("ChatWithPreview");
			ChatWithPreview p = chat.AddComponent<ChatWithPreview>();
			chat.AddComponent<ScreenPinner>();
			p.expressionsAnimation = chat.AddComponent<Animation>();
			p.expressionsActiveIndicator = Go("indicator", chat.transform);
			GameObject chatLog = ScrollerPrefab();
			chatLog.transform.parent = chat.transform;
			p.chatLogScroller = chatLog.GetComponent<Scroller>();
			p.chatLinePrefab = line;
			Button("Expression_wink", chat.transform);
			// This handler stays subscribed. Each load of "Private Chat" adds a new
			// PrivateChatLoader, and WirePrivateChat's handler is subscribed first, so the loader
			// is wired as it is added.
			EngineHost.SceneLoaded += (string scene) =>
			{
				if (scene != "Private Chat")
					return;
				EngineHost.ComponentAdded += WirePrivateChat(chat, cam.camera);
				Go("PrivateChat").AddComponent<PrivateChatLoader>();
			};
		}

		static Action<Component> WirePrivateChat(GameObject chat, Camera cam)
		{
			// wire starts as null so the lambda can refer to itself and unsubscribe. Only the
			// first PrivateChatLoader after subscribing is wired.
			Action<Component> wire = null;
			wire = (Component c) =>
			{
				PrivateChatLoader l = c as PrivateChatLoader;
				if (l == null)
					return;
				EngineHost.ComponentAdded -= wire;
				l.chatPrefab = chat;
				l.chatMount = l.transform;
				l.pendingResponseIndicator = Go("pending", l.transform);
				Go("pinner", l.transform).AddComponent<ScreenPinner>().myCamera = cam;
			};
			return wire;
		}

		internal static void Type(InputField input, string text)
		{
			// The click makes the field open its keyboard. The keyboard is then read from the
			// private "keyboard" field by reflection.
			EngineHost.Click(input.gameObject);
			TouchScreenKeyboard k = (TouchScreenKeyboard)typeof(InputField).GetField("keyboard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(input);
			k.text = text;
			// Setting done ends the typing. Two frames let the field read the text and act on it.
			k.done = true;
			EngineHost.RunFrames(2);
		}

		static T Live<T>() where T : Component
		{
			// This returns the first active T among all loaded objects, or null when none is
			// active.
			return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(o => o.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ChatRoomsLobbyTextMovesJoinsAndPrivateInvitesWithAnExpression()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int me = PlayerManager.Instance.CharacterID;
				var bo = Other(game, "Bo");
				var dyson = Other(game, "Dyson");
				// The game's connection to /lobby/1 must exist before the peer joins, so the room
				// shows an occupant.
				Assert.True(Wait(() => WebMessenger.Instance.GetNamedChannel("/lobby/1") != null), "the game never connected over Bayeux");
				Peer peer = new Peer(bo.id);
				peer.Listen("/lobby/1");
				// The peer also listens on its own character channel, which is where invite
				// replies come.
				peer.Listen("/character/" + bo.id);
				ChatPrefabs();

				// The room list shows Bo in room 1; joining it loads the lobby HUD.
				GameObject menu = Go("ChatMenu");
				ChatMenu chatMenu = null;
				EngineHost.ComponentAdded += (Component c) =>
				{
					if (c is ChatMenu && c.gameObject == menu)
					{
						ChatMenu m = (ChatMenu)c;
						m.scrollerPrefab = ScrollerPrefab();
						m.scrollerMount = menu.transform;
						GameObject room = Asset("Room");
						room.AddComponent<BoxCollider>();
						room.AddComponent<GUIButton>();
						ChatDisplay d = room.AddComponent<ChatDisplay>();
						d.occupancy = Text("occupancy", room.transform);
						m.displayPrefab = room;
					}
				};
				TutorialPrefab();
				AvatarPrefabs();
				chatMenu = menu.AddComponent<ChatMenu>();
				// Three room entries are expected. The one named "0" shows one occupant of 20,
				// which is the peer.
				Assert.True(Wait(() => menu.GetComponentsInChildren<ChatDisplay>().Length == 3), "chat step 1");
				ChatDisplay first = menu.GetComponentsInChildren<ChatDisplay>().First(d => d.name == "0");
				Assert.Equal("1/20", first.occupancy.GetComponent<TextMesh>().text);
				EngineHost.Click(first.gameObject);
				Assert.True(Wait(() => Application.loadedLevelName == "Chat Lobby" && Live<LobbyChatHUD>() != null), "the lobby never opened");
				LobbyChatHUD lobby = Live<LobbyChatHUD>();
				// Joining the room adds the peer's character under the spawn point.
				Assert.True(Wait(() => lobby.characterSpawnPoint.childCount == 1), "Bo's character never showed");

				// Text both ways: Bo's line shows under his name; mine reaches Bo.
				Assert.True(peer.Heard(WebMessageType.ConfigRequest, m => m.from == me), "chat step 2");
				peer.Say("/character/" + me, WebMessageType.ConfigRequestResp, me, "name", "Bo", "config", "");
				Assert.True(Wait(() => ChatManager.Instance.GetNameForCharacter(bo.id) == "Bo"), "Bo's name never came");
				// -1 is the target used for lobby-wide messages.
				peer.Say("/lobby/1", WebMessageType.TextChat, -1, "chat", "hello succubus");
				Assert.True(Wait(() => lobby.chatLog.Any(m => m.contents["chat"] == "hello succubus")), "chat step 3");
				// A bubble's text is "sender: line", so the peer's name has to be known before the
				// bubble shows it.
				Assert.True(Wait(() => lobby.chatLogScroller.GetComponentsInChildren<ChatBubble>().Any(b => b.textChat.GetComponent<TextMesh>().text == "Bo: hello succubus")), "chat step 4");
				Type(lobby.GetComponentInChildren<InputField>(), "hi Bo");
				Assert.True(peer.Heard(WebMessageType.TextChat, m => m.contents["chat"] == "hi Bo"), "chat step 5");

				// Moves both ways.
				Transform boModel = lobby.characterSpawnPoint.GetChild(0);
				// The nav point (5, 0, 5) and the position (100, 0, 40) differ. The model is
				// placed at the pos values.
				peer.Say("/lobby/1", WebMessageType.Move, -1, "navPointX", "5", "navPointY", "0", "navPointZ", "5", "posX", "100", "posY", "0", "posZ", "40");
				Assert.True(Wait(() => boModel.position == new Vector3(100, 0, 40)), "chat step 6");
				// Placing the local player's nav marker publishes a Move message with navPointX
				// "7".
				lobby.myCharacter.PlaceNavMarkerAt(new Vector3(7, 0, 9), false);
				Assert.True(peer.Heard(WebMessageType.Move, m => m.from == me && m.contents["navPointX"] == "7"), "chat step 7");

				// Dyson joins and leaves: the server tells the lobby.
				Peer other = new Peer(dyson.id);
				other.Listen("/lobby/1");
				// Subscribing the second peer to /lobby/1 makes the server announce a join, so two
				// characters show. Unsubscribing it brings the count back to one.
				Assert.True(Wait(() => lobby.characterSpawnPoint.childCount == 2), "Dyson's join never showed");
				other.Client.getChannel("/lobby/1").unsubscribe();
				Assert.True(Wait(() => lobby.characterSpawnPoint.childCount == 1), "Dyson's leave never showed");
				other.Client.disconnect();

				// Bo invites me to a private chat: refused, then accepted.
				CharacterConfiguration boConfig = new CharacterConfiguration(CharacterManager.Instance.PlayerConfiguration.ToString());
				peer.Say("/character/" + me, WebMessageType.PrivateChatInvite, me, "name", "Bo", "config", boConfig.ToString());
				Assert.True(Wait(() => lobby.notificationRoot.childCount == 1), "no invite notification");
				EngineHost.Click(lobby.notificationRoot.GetChild(0).gameObject);
				// Rejecting the invite sends Accept "False" and leaves no pending private invites.
				EngineHost.Click(Live<ChatRequestPopup>().transform.Find("btn_reject").gameObject);
				Assert.True(peer.Heard(WebMessageType.PrivateChatInviteResp, m => m.contents["Accept"] == "False"), "chat step 8");
				Assert.Empty(ChatManager.Instance.GetPrivateChatInvites());
				// The peer subscribes to its private channel before the second invite, so it hears
				// the expression sent later.
				peer.Listen("/private/" + bo.id);
				peer.Say("/character/" + me, WebMessageType.PrivateChatInvite, me, "name", "Bo", "config", boConfig.ToString());
				// This waits until a private notification from the peer is shown while no request
				// popup is open.
				Assert.True(Wait(() => lobby.notificationRoot.GetComponentsInChildren<ChatNotification>().Any(n => n.isPrivateChat && n.myCharacterId == bo.id && Live<ChatRequestPopup>() == null)), "chat step 9");
				// Last picks the newest private-chat notification.
				EngineHost.Click(lobby.notificationRoot.GetComponentsInChildren<ChatNotification>().Last(n => n.isPrivateChat).gameObject);
				EngineHost.Click(Live<ChatRequestPopup>().transform.Find("btn_accept").gameObject);
				Assert.True(peer.Heard(WebMessageType.PrivateChatInviteResp, m => m.contents["Accept"] == "True"), "chat step 10");
				Assert.True(Wait(() => Application.loadedLevelName == "Private Chat" && Live<ChatWithPreview>() != null && Live<ChatWithPreview>().myChannel != null), "the private chat never opened");
				// The private channel is named after the inviter's character id.
				Assert.Equal("/private/" + bo.id, ChatManager.Instance.GetCurrentPrivateChat());
				EngineHost.Click(Live<ChatWithPreview>().transform.Find("Expression_wink").gameObject);
				// The wink goes to the peer as an Expression message with clip "wink".
				Assert.True(peer.Heard(WebMessageType.Expression, m => m.to == bo.id && m.contents["clip"] == "wink"), "chat step 11");
				peer.Client.disconnect();
			}
		}

		[Fact]
		public void AchievementsCountedUnlockedShownAndHallOfFamePosted()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int me = PlayerManager.Instance.CharacterID;
				// Five juices complete Tomato Lover 1, whose reward is a sixth: 6 of the 20 for step 2.
				InventoryManager.Instance.AddItem("Tomato Juice", 5);
				AchievementGroup juice = DefinitionLoader.Instance.GetAchievementGroup(1);
				// Step 1 is done, so the current step is 2. The 6 juices are 30% of step 2's 20.
				Assert.True(juice.steps[0].complete);
				Assert.Equal(2, juice.currentStepNum);
				Assert.Equal(6, InventoryManager.Instance.GetQuantityOfItem("Tomato Juice"));
				Assert.Equal(30f, juice.GetCurrentAchievement().progressPercent);
				// Three energy items used complete Energized 1.
				for (int i = 0; i < 3; i++)
					InventoryManager.Instance.UseItem(DefinitionLoader.Instance.GetItem("Tomato Juice", true));
				Assert.True(DefinitionLoader.Instance.GetAchievementGroup(14).steps[0].complete);

				// The unlock popup prefab gets its name and progress texts before any unlock is
				// shown.
				AchievementDisplay popup = ((GameObject)Resources.Load("Menus/AchievementUnlocked")).AddComponent<AchievementDisplay>();
				popup.nameText = Text("name", popup.transform);
				popup.progressText = Text("progress", popup.transform);
				Assert.True(AchievementSystem.Instance.HasUnlockedAchievements());
				// DisplayUnlockedAchievement returns the shown popup. The unlocks come out in the
				// order they were earned.
				Assert.Equal("Tomato Lover - Level 2", AchievementSystem.Instance.DisplayUnlockedAchievement().transform.Find("name").GetComponent<TextMesh>().text);
				// Energized's reward is a juice too: 7 of 20.
				Assert.Equal("35%", GameObject.Find("AchievementUnlocked(Clone)/progress").GetComponent<TextMesh>().text);
				Assert.Equal("Energized - Level 2", AchievementSystem.Instance.DisplayUnlockedAchievement().transform.Find("name").GetComponent<TextMesh>().text);
				// After two displays, no unlocks are left.
				Assert.False(AchievementSystem.Instance.HasUnlockedAchievements());

				// The awards menu counts the groups with a step earned.
				GameObject menu = Go("Medals");
				EngineHost.ComponentAdded += (Component c) =>
				{
					AchievementsMenu m = c as AchievementsMenu;
					if (m != null && m.gameObject == menu)
					{
						m.medalsProgress = Text("progress", menu.transform);
						m.scrollerPrefab = ScrollerPrefab();
						m.scrollerRoot = menu.transform;
						m.displayPrefab = popup.gameObject;
					}
				};
				TutorialPrefab();
				// The AchievementsMenu handler above fills the menu's fields when it is added. One
				// Step then lets it build its list.
				AchievementsMenu awards = menu.AddComponent<AchievementsMenu>();
				EngineHost.Step();
				Assert.Equal("AWARDS EARNED: 2 OF 5", awards.medalsProgress.GetComponent<TextMesh>().text);
				// One display per group: five groups in all, two of them with a step earned.
				Assert.Equal(5, menu.GetComponentsInChildren<AchievementDisplay>().Length);

				// Hall of fame: progress posted for both periods, and my page read back.
				HallOfFameManager.Instance.CurrentXP = 120;
				HallOfFameManager.Instance.Treasures = 3;
				// The report posts the XP and treasure counts that were just set.
				HallOfFameManager.Instance.ReportHOFProgress();
				GameServer.GameState state = game.Service<GameServer.GameState>();
				// Scores holds one board per period. Both boards must have the local player's
				// entry with 120 XP.
				Assert.True(game.Run(() => { lock (state) return state.Scores.Count == 2 && state.Scores.Values.All(b => b.ContainsKey(me) && b[me].xp == 120); }));
				string page = null;
				// The callback gets the page as a JSON string. Its first entry is the local
				// player, with the 3 treasures reported above.
				HallOfFameManager.Instance.DownloadUserPage(HallOfFameType.treasures, 10, x => page = (string)x);
				Assert.True(game.Run(() => page != null));
				JsonElement mine = JsonDocument.Parse(page).RootElement[0];
				Assert.Equal(me, mine.GetProperty("id").GetInt32());
				Assert.Equal(3, mine.GetProperty("treasure").GetInt32());
			}
		}

		[Fact]
		public void RatingsPushPopupOfflineRetryAndExitMenu()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				// Rate the app: asked once the last asking is over two hours old, then not again.
				uint now = TimeManager.Instance.getCurrentServerTime();
				// Three hours is 10800 seconds, more than the two-hour gap, so this call asks and
				// stamps the time. The check allows 600 seconds of slack. This subtraction is on a
				// uint, so now must be at least 10800.
				PlayerPrefs.SetFloat("RTALastPestered", now - 3 * 60 * 60);
				RateThisApp.Instance.BegForRatings();
				Assert.True(PlayerPrefs.GetFloat("RTALastPestered") >= now - 600);
				// With the stored time set to 1, the second call leaves the value as it was.
				PlayerPrefs.SetFloat("RTALastPestered", 1f);
				RateThisApp.Instance.BegForRatings();
				Assert.Equal(1f, PlayerPrefs.GetFloat("RTALastPestered"));

				// A push: one popup at a time.
				NotificationPopup push = ((GameObject)Resources.Load("Menus/PushPopup")).AddComponent<NotificationPopup>();
				push.titleText = Text("title", push.transform);
				push.messageText = Text("message", push.transform);
				// Nothing is queued yet, so no popup can show.
				Assert.False(NotificationHandler.Instance.CanDisplayNotification());
				PushNotificationManager.OnRemoteNotificationReceived(new Dictionary<string, string> { { "alert", "Energy full" } });
				PushNotificationManager.OnRemoteNotificationReceived(new Dictionary<string, string> { { "alert", "A gift" } });
				Assert.True(NotificationHandler.Instance.CanDisplayNotification());
				GameObject shown = NotificationHandler.Instance.DisplayNotification();
				// The title is "PUSHED!" whatever the alert text is.
				Assert.Equal("PUSHED!", shown.transform.Find("title").GetComponent<TextMesh>().text);
				Assert.False(NotificationHandler.Instance.CanDisplayNotification());
				// Unity destroys the object at the end of the frame, so one Step is needed before
				// the next popup can show.
				UnityEngine.Object.Destroy(shown);
				EngineHost.Step();
				Assert.True(NotificationHandler.Instance.CanDisplayNotification());

				// The exit menu: back to the area of the room the player is in.
				Application.LoadLevel("Dal Riata-Lounge");
				EngineHost.Step();
				GameObject exit = Go("ExitMenu");
				exit.AddComponent<ExitMenu>();
				EngineHost.Click(Button("btn_exitMenu", exit.transform).gameObject);
				Assert.True(game.Run(() => Application.loadedLevelName == "Dal Riata"));

				// Offline: the requests give up and show the error; retry goes on with the loading.
				GameObject offline = (GameObject)Resources.Load("Menus/WebOfflineError");
				offline.AddComponent<WebOfflineError>();
				Button("btn_retry", offline.transform);
				// Stopping the app takes the server down, so the chat-room request below fails.
				game.App.StopAsync().Wait();
				Application.LoadLevel("MainMenu");
				EngineHost.Step();
				WebRequestManager.Instance.GetChatRooms(x => { }, null);
				// The error popup is given up to 1200 runs to show, as the failing request gives
				// up first.
				Assert.True(game.Run(() => GameObject.Find("WebOfflineError(Clone)") != null, 1200));
				EngineHost.Click(GameObject.Find("WebOfflineError(Clone)/btn_retry"));
				Assert.True(game.Run(() => Application.loadedLevelName != "MainMenu"));
				// Retry continues loading out of MainMenu and does not ask the application to
				// quit.
				Assert.False(EngineHost.QuitRequested);
			}
		}

		static CharacterResponse Character(int id)
		{
			// Each CharacterResponse carries the player's configuration string, so the friend
			// lists hold well-formed characters.
			return new CharacterResponse { id = id, config = CharacterManager.Instance.PlayerConfiguration.ToString() };
		}

		[Fact]
		public void GiftPermissionsRequestListLimitAndFriendListMerging()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				// Permissions: owned or unlocked; a friend just gifted waits a day; non-giftable gifts are refused.
				Assert.False(GiftManager.Instance.CheckSendPermissionForItem("Dark Mirror"));
				GiftManager.Instance.AddSendPermissionForItem("Dark Mirror");
				Assert.True(GiftManager.Instance.CheckSendPermissionForItem("Dark Mirror"));
				Assert.Contains("Dark Mirror", PlayerStateManager.Instance.GetEntry("GIFT_SEND_ALLOWED"));
				InventoryManager.Instance.AddItem("Fae Charm");
				Assert.True(GiftManager.Instance.CheckSendPermissionForItem("Fae Charm"));
				Assert.True(GiftManager.Instance.CanGiftToFriend(77));
				// After a gift to friend 77 is marked pending, that friend cannot be gifted again.
				GiftManager.Instance.AddPendingFriendID(77);
				Assert.False(GiftManager.Instance.CanGiftToFriend(77));
				// The token count stays above zero after one is spent, so it started at 2 or more.
				GiftManager.Instance.GiftTokenCount--;
				Assert.True(GiftManager.Instance.GiftTokenCount > 0);
				GiftManager.Instance.AddPendingGift(new GiftedItem("Silver Locket", 77));
				GiftManager.Instance.AddPendingGift(new GiftedItem("Fae Charm", 77, "9"));
				GiftManager.Instance.AddPendingGift(new GiftedItem("Fae Charm", 77, "9"));
				// Three gifts are added but one remains. The locket is not kept, and the two
				// identical charm gifts collapse into one.
				Assert.Equal("Fae Charm", GiftManager.Instance.GetPendingGifts().Single().item_name);

				// The request list holds five different items, saved as they change.
				List<Item> items = DefinitionLoader.Instance.GetItemsOfType(ItemType.Energy).Concat(DefinitionLoader.Instance.GetItemsOfType(ItemType.Clue)).Take(6).ToList();
				// Trace: five adds succeed and the sixth is refused. Removing index 4 leaves four.
				// Adding items[0] again is refused because it is already listed. Index 4 is now
				// out of range, and items[5] was never added. The four remaining names are saved
				// as a JSON array.
				Assert.True(items.Take(5).All(i => RequestList.Instance.AddItem(i)));
				Assert.False(RequestList.Instance.AddItem(items[5]));
				Assert.True(RequestList.Instance.RemoveItemAt(4));
				Assert.False(RequestList.Instance.AddItem(items[0]));
				Assert.False(RequestList.Instance.RemoveItemAt(4));
				Assert.False(RequestList.Instance.RemoveItem(items[5]));
				Assert.Equal(LitJson.JsonMapper.ToJson(items.Take(4).Select(i => i.name).ToArray()), PlayerStateManager.Instance.GetEntry("REQUEST_LIST_ITEMS"));

				// Friend lists merge: requests from friends go, duplicates go, me and known players are no new friends.
				FriendsManager f = FriendsManager.Instance;
				int me = PlayerManager.Instance.CharacterID;
				// Requests come from 40 and 41. The friend list holds 40 and 42, with 42 twice,
				// and another request from 42 is added.
				f.OnFriendRequestsResponse(new CharacterListResponse { characters = new[] { Character(40), Character(41) } });
				f.OnFriendsListUpdate(new CharacterListResponse { characters = new[] { Character(40), Character(42), Character(42) } });
				f.AddReceivedFriendRequest(new Friend(42));
				// After cleanup, the friends are 40 and 42 with the duplicate gone. Only 41's
				// request remains, since 40 and 42 are already friends.
				f.CrossCompareAndCleanup();
				Assert.Equal(new[] { 40, 42 }, f.MyFriends().Select(x => x.characterId));
				Assert.Equal(new[] { 41 }, f.ReceivedFriendRequests().Select(x => x.characterId));
				// Exclude is true for the local player, for the pending 41 and for friend 42. It
				// is false for 43, who is unknown.
				Assert.True(f.Exclude(me) && f.Exclude(41) && f.Exclude(42));
				Assert.False(f.Exclude(43));
				f.AddFriend(new Friend(41));
				Assert.Empty(f.ReceivedFriendRequests());
				// Accepting 41 clears its request. A null list update keeps the three friends.
				f.OnFriendsListUpdate(null);
				Assert.Equal(3, f.MyFriends().Count());
			}
		}

		[Fact]
		public void ChatDispatchByTypeAndAchievementSteps()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				// Dispatch goes to the handlers of the message's type only, until they are removed.
				List<string> got = new List<string>();
				WebMessageHandler text = m => got.Add("text:" + m.contents["chat"]);
				WebMessageHandler text2 = m => got.Add("text2");
				WebMessageHandler move = m => got.Add("move");
				// Two handlers are registered for TextChat and one for Move. No handler is
				// registered for Expression.
				WebMessenger.Instance.AddTypeHandler(WebMessageType.TextChat, text);
				WebMessenger.Instance.AddTypeHandler(WebMessageType.TextChat, text2);
				WebMessenger.Instance.AddTypeHandler(WebMessageType.Move, move);
				WebMessage chat = new WebMessage { contents = new Dictionary<string, string> { { "chat", "hi" } } };
				chat.SetMessageType(WebMessageType.TextChat);
				WebMessage expression = new WebMessage();
				expression.SetMessageType(WebMessageType.Expression);
				WebMessenger.Instance.DoDispatch(chat);
				WebMessenger.Instance.DoDispatch(expression);
				// Only the TextChat handlers ran, in the order they were added. The Expression
				// dispatch reached no handler.
				Assert.Equal(new[] { "text:hi", "text2" }, got);
				WebMessenger.Instance.RemoveTypeHandler(WebMessageType.TextChat, text);
				Assert.True(WebMessenger.Instance.RemoveTypeHandler(WebMessageType.TextChat, text2));
				// Removing a handler returns true the first time and false once it is gone.
				Assert.False(WebMessenger.Instance.RemoveTypeHandler(WebMessageType.TextChat, text2));
				WebMessenger.Instance.DoDispatch(chat);
				// With both TextChat handlers removed, dispatching again adds nothing.
				Assert.Equal(2, got.Count);

				// Achievement steps: one increment may complete several; unknown blocks are ignored; the last step completes the group.
				AchievementSystem a = AchievementSystem.Instance;
				AchievementGroup seeker = DefinitionLoader.Instance.GetAchievementGroup(8);
				// One increment of 25 completes steps 0 and 1 and moves the group to step 3.
				a.IncrementAchievementBlock(8, 25);
				Assert.True(seeker.steps[0].complete && seeker.steps[1].complete && !seeker.steps[2].complete);
				Assert.Equal(3, seeker.currentStepNum);
				Assert.Equal(50f, seeker.GetCurrentAchievement().progressPercent);
				a.IncrementAchievementBlock(999, 5);
				// The unknown block 999 changes nothing. Group 8's progress is saved as the string
				// "25".
				Assert.Equal("25", PlayerStateManager.Instance.GetEntry("ACHIEVEMENT_PROGRESS_8"));
				Assert.False(seeker.completed);
				// 25 plus 175 makes 200, which completes every step and the group.
				a.IncrementAchievementBlock(8, 175);
				Assert.True(seeker.completed);
				Assert.True(seeker.steps.All(x => x.complete));
				int shown = 0;
				// The loop stops at 10 so a queue that never empties cannot hang the test. Five
				// unlocks were queued in all.
				while (a.HasUnlockedAchievements() && shown < 10)
				{
					a.DisplayUnlockedAchievement();
					shown++;
				}
				Assert.Equal(5, shown);
			}
		}

		[Fact]
		public void GiftsTakenSentUnlockedForGemsAndRequestListsSharedAndAnswered()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int me = PlayerManager.Instance.CharacterID;
				var bo = Friend(game, "Bo");
				GameServer.GameState state = game.Service<GameServer.GameState>();
				// A Gift message is posted as the friend, with the item in JSON contents. A
				// request for the same item follows.
				Rest(game, "POST", "messages", bo.token, "from", bo.id.ToString(), "to", me.ToString(), "type", "Gift", "contents", "{\"gift\":\"Fae Charm\"}");
				Rest(game, "POST", "gift_requests", bo.token, "character_id", bo.id.ToString(), "to_character_id", me.ToString(), "item_list", "[\"Fae Charm\"]");
				// The gift arrives through the message poll, which gets up to 1200 frames.
				Assert.True(Wait(() => GiftManager.Instance.GetPendingGifts().Any(), 1200), "the gift never came through the message poll");
				// Both request-list tutorials are marked as seen before the menu is built, so
				// those one-off tutorials are not opened.
				TutorialManager.Instance.setHasSeenOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialOne);
				TutorialManager.Instance.setHasSeenOneOffTutorial(OneOffTutorials.GiftingRequestListTutorialTwo);
				SendReceiveGiftMenu menu = BuildGiftMenu();

				// Take Bo's gift: it is mine and claimed on the server.
				EngineHost.Click(GameObject.Find("tab_myGifts"));
				EngineHost.Click(Child(Card<GiftItemDisplay>(menu, "Fae Charm"), "btn_take"));
				Assert.True(InventoryManager.Instance.HasItem("Fae Charm"));
				Assert.Empty(GiftManager.Instance.GetPendingGifts());
				// Taking the gift adds it to the inventory and marks the server's only gift as
				// claimed.
				Assert.True(game.Run(() => { lock (state) return state.Gifts.Single().claimed; }));

				// Send Clues: the charm is owned, the mirror is unlocked for ten gems first.
				EngineHost.Click(menu.backBtn.gameObject);
				EngineHost.Click(GameObject.Find("tab_sendClues"));
				// The charm is owned, so it can be sent. The mirror's send button stays hidden
				// until the mirror is unlocked.
				Assert.True(Child(Card<GiftItemDisplay>(menu, "Fae Charm"), "btn_send").activeSelf);
				Assert.False(Child(Card<GiftItemDisplay>(menu, "Dark Mirror"), "btn_send").activeSelf);
				PlayerManager.Instance.Gems = 12;
				EngineHost.Click(Child(Card<GiftItemDisplay>(menu, "Dark Mirror"), "btn_unlock"));
				// The gems go from 12 to 2, so the unlock costs 10.
				Assert.Equal(2, PlayerManager.Instance.Gems);
				Assert.True(GiftManager.Instance.CheckSendPermissionForItem("Dark Mirror"));
				EngineHost.Click(Child(Card<GiftItemDisplay>(menu, "Dark Mirror"), "btn_send"));
				SendGiftMenu picker = Live<SendGiftMenu>();
				// The picker's first friend icon is clicked, and the only friend here is the one
				// made above.
				EngineHost.Click(picker.GetComponentInChildren<FriendIconDisplay>().gameObject);
				Assert.True(game.Run(() => { lock (state) return state.Gifts.Any(g => g.to == bo.id && g.item_name == "Dark Mirror"); }));
				// After sending, the picker is destroyed, so Unity's null comparison becomes true.
				Assert.True(game.Run(() => picker == null));
				Assert.False(GiftManager.Instance.CanGiftToFriend(bo.id));

				// The request list: add two, remove the first, share the rest with Bo.
				EngineHost.Click(Child(Card<GiftItemDisplay>(menu, "Dark Mirror"), "btn_request"));
				EngineHost.Click(Child(Card<GiftItemDisplay>(menu, "Fae Charm"), "btn_request"));
				Assert.Equal(new[] { "Dark Mirror", "Fae Charm" }, RequestList.Instance.GetRequestList().Select(i => i.name));
				// Once the charm is on the request list, its request button is hidden.
				Assert.False(Child(Card<GiftItemDisplay>(menu, "Fae Charm"), "btn_request").activeSelf);
				// The first slot's button removes the first entry, leaving only the charm. Slot
				// 1's button is then hidden.
				EngineHost.Click(menu.requestListButtons[0].gameObject);
				Assert.Equal("Fae Charm", RequestList.Instance.GetRequestList().Single().name);
				Assert.False(menu.requestListButtons[1].gameObject.activeSelf);
				EngineHost.Click(Button("btn_share", menu.transform).gameObject);
				SendRequestListMenu share = Live<SendRequestListMenu>();
				EngineHost.Click(share.GetComponentInChildren<FriendIconDisplay>().gameObject);
				// GiftRequests holds (from, to, item) entries, so this is the local player's
				// shared charm request.
				Assert.True(game.Run(() => { lock (state) return state.GiftRequests.Contains((me, bo.id, "Fae Charm")); }));

				// Bo's own list, answered: the charm goes to Bo and his request is done.
				EngineHost.Click(menu.backBtn.gameObject);
				EngineHost.Click(GameObject.Find("tab_friendRequests"));
				// This answers the request the friend posted at the start of the test.
				EngineHost.Click(Child(Card<RequestedItemDisplay>(menu, "Fae Charm"), "btn_send"));
				// Answering removes the friend's request on the server and its card from the list,
				// and records a charm gift to the friend.
				Assert.True(game.Run(() => { lock (state) return !state.GiftRequests.Any(r => r.from == bo.id); }));
				Assert.True(game.Run(() => Entries<RequestedItemDisplay>(menu).Count == 0));
				lock (state)
					Assert.Contains(state.Gifts, g => g.to == bo.id && g.item_name == "Fae Charm");
			}
		}
	}
}
