// Rule tests of the start: definitions fetched again only when changed and never outside the data folder, state kept between starts, the sign-in retry and the offline error.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Xunit;

namespace LostGirl.Tests
{
	public class StartRulesTests
	{
		// A GameServer on the given definitions folder, with a hook that runs before its endpoints.
		static WebApplication Serve(string definitions, Func<HttpContext, Func<Task>, Task> hook, out string url)
		{
			// Port 0 lets the system pick a free port; the address actually bound is read back
			// from the server's features once it has started.
			WebApplication app = GameServer.Server.Build("http://127.0.0.1:0", definitions);
			app.Use(hook);
			// Started synchronously because the tests themselves are not async.
			app.StartAsync().GetAwaiter().GetResult();
			url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			return app;
		}

		static void Stop(WebApplication app)
		{
			// Stops the server before disposing it, so requests in flight end first.
			app.StopAsync().GetAwaiter().GetResult();
			app.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}

		static bool BootAt(Game game, string url)
		{
			Host.Start(url);
			// The main menu's play button existing marks a finished start; the result is whatever
			// Run reports for that condition.
			return game.Run(() => GameObject.Find("btn_playMission") != null);
		}

		// The manifest as served, plus an entry whose file name leaves the data folder.
		static async Task AddOutsideEntry(HttpContext ctx, Func<Task> next, string fileName)
		{
			// Every other request passes through untouched.
			if (ctx.Request.Path != "/api/definitions")
			{
				await next();
				return;
			}
			// The response body is swapped for a buffer so the manifest the endpoint writes can be
			// parsed and rewritten before it reaches the client.
			Stream body = ctx.Response.Body;
			MemoryStream buffer = new MemoryStream();
			ctx.Response.Body = buffer;
			await next();
			JsonNode manifest = JsonNode.Parse(buffer.ToArray());
			JsonArray entries = manifest["definitions"].AsArray();
			// The md5 of "0" differs from any cached file's digest, so the entry looks changed,
			// and it reuses the first entry's url so the download itself would work; only the file
			// name points outside.
			entries.Add(new JsonObject { ["md5"] = "0", ["url"] = entries[0]["url"].GetValue<string>(), ["file_name"] = fileName });
			ctx.Response.Body = body;
			// The rewritten manifest is longer than the one the endpoint wrote, so any length it
			// set is cleared.
			ctx.Response.ContentLength = null;
			await ctx.Response.WriteAsync(manifest.ToJsonString());
		}

		[Fact]
		public void OnlyChangedDefinitionsAreFetchedAgainAndNoneOutsideTheDataFolder()
		{
			// Works on a copy of the definitions so the edit below never touches the shared files.
			string definitions = Directory.CreateTempSubdirectory("lostgirl-defs").FullName;
			foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "../../../../../Definitions")))
				File.Copy(f, Path.Combine(definitions, Path.GetFileName(f)));
			// A Guid keeps the file name unique between runs.
			string outside = "lostgirl-outside-" + Guid.NewGuid().ToString("N") + ".csv";
			WebApplication app = Serve(definitions, (ctx, next) => AddOutsideEntry(ctx, next, "../" + outside), out string url);
			try
			{
				string data;
				using (Game game = new Game())
				{
					data = game.DataDir;
					Assert.True(BootAt(game, url), "a manifest entry outside the data folder stopped the start");
					Assert.Equal("Restores 5 energy.", DefinitionLoader.Instance.GetItem("Tomato Juice").description);
				}
				// Neither the data folder's parent, where "../" leads, nor the data folder itself
				// may hold the file.
				Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(data), outside)));
				Assert.False(File.Exists(Path.Combine(data, outside)));

				string items = Path.Combine(definitions, "Item Definitions.csv");
				File.WriteAllText(items, File.ReadAllText(items).Replace("Restores 5 energy.", "Restores 6 energy."));
				// Write times of the cached files before the second start, to compare afterwards.
				Dictionary<string, DateTime> cached = Directory.GetFiles(data, "*.csv").ToDictionary(f => Path.GetFileName(f), File.GetLastWriteTimeUtc);
				// The second game reuses the first game's data folder, so its cached definitions
				// are present.
				using (Game game = new Game(data))
				{
					Assert.True(BootAt(game, url));
					Assert.Equal("Restores 6 energy.", DefinitionLoader.Instance.GetItem("Tomato Juice").description);
				}
				Assert.Equal(File.ReadAllText(items), File.ReadAllText(Path.Combine(data, "Item Definitions.csv")));
				foreach (KeyValuePair<string, DateTime> file in cached)
					Assert.True(file.Key == "Item Definitions.csv" ^ file.Value == File.GetLastWriteTimeUtc(Path.Combine(data, file.Key)), file.Key);
			}
			finally
			{
				Stop(app);
				// Runs even when an assert fails, removing any copy left in the temp folder.
				File.Delete(Path.Combine(Path.GetTempPath(), outside));
				Directory.Delete(definitions, true);
			}
		}

		// Runs until the server holds a save (account or the character's) containing the text.
		static bool Saved(Game game, Func<GameServer.Account, byte[]> blob, string text)
		{
			GameServer.GameState s = game.Service<GameServer.GameState>();
			return game.Run(() =>
			{
				// The state is read under a lock on the state object itself.
				lock (s)
				{
					// Accounts with no such save give null and are skipped.
					return s.ByEmail.Values.Any(a => blob(a) != null && System.Text.Encoding.UTF8.GetString(blob(a)).Contains(text));
				}
			});
		}

		[Fact]
		public void TheNextStartReadsTheSavedStateAndLoadsTheTutorialsArea()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				int character = PlayerManager.Instance.CharacterID;
				// The condition never holds, so this only runs up to the given count.
				game.Run(() => false, 10);
				TutorialManager.Instance.CurrentTutorialStep = TutorialStep.After;
				PlayerStateManager.Instance.AddEntry("LAST_TD_VISITED", "Slums", true);
				AccountStateManager.Instance.AddEntry("COINS", "77", true);
				// Character saves are keyed by the character's id.
				Assert.True(Saved(game, a => a.saves.GetValueOrDefault(character), "LAST_TD_VISITED"));
				Assert.True(Saved(game, a => a.data, "COINS"));

				// The next start: the same account signs in, picks its character in the selector as the scene does.
				EngineHost.Reset();
				// Subscribed before the boot so each loader scene gets its AreaLoader.
				EngineHost.SceneLoaded += BuildLoaderScene;
				try
				{
					game.Boot();
					Assert.Equal(77, PlayerManager.Instance.Coins);
					// After a fresh sign-in no character is picked yet.
					Assert.Equal(-1, PlayerManager.Instance.CharacterID);
					EngineHost.Click(GameObject.Find("btn_playMission"));
					Assert.True(game.Run(() => Application.loadedLevelName == Bootloader.CHARACTER_SELECT_SCENE));
					Assert.Equal(character, AccountStateManager.Instance.selectableCharacters.Single().id);
					// Sets the id and loads the state as the selector would.
					PlayerManager.Instance.CharacterID = character;
					PlayerStateManager.Instance.Load();
					// The saved LAST_TD_VISITED value of "Slums" decides the area loaded.
					Assert.True(game.Run(() => Application.loadedLevelName == "Slums"), "went to " + Application.loadedLevelName);
					Assert.Equal(TutorialStep.After, TutorialManager.Instance.CurrentTutorialStep);
					Assert.NotNull(DefinitionLoader.Instance.GetAssignment(1));
				}
				finally
				{
					// The event is static, so the handler is removed even when an assert fails.
					EngineHost.SceneLoaded -= BuildLoaderScene;
				}
			}
		}

		// An area's loader scene holds its AreaLoader.
		static void BuildLoaderScene(string scene)
		{
			if (scene.EndsWith(" Loader"))
				new GameObject(scene).AddComponent<AreaLoader>();
		}

		[Fact]
		public void SignInIsRetriedAndTheLastFailureShowsTheOfflineError()
		{
			int signIns = 0, failing = 2;
			WebApplication app = Serve(null, async (ctx, next) =>
			{
				// Interlocked because requests run on server threads; the first `failing` sign-ins
				// get 503.
				if (ctx.Request.Path == "/api/sign_in" && Interlocked.Increment(ref signIns) <= failing)
				{
					ctx.Response.StatusCode = 503;
					return;
				}
				await next();
			}, out string url);
			try
			{
				using (Game game = new Game())
				{
					Assert.True(BootAt(game, url));
					// Two failures plus one success give 3 attempts.
					Assert.Equal(3, signIns);
					Assert.Null(GameObject.Find("WebOfflineError(Clone)"));
				}
				signIns = 0;
				// Now every sign-in fails.
				failing = int.MaxValue;
				using (Game game = new Game())
				{
					((GameObject)Resources.Load("Menus/WebOfflineError")).AddComponent<WebOfflineError>();
					Assert.False(BootAt(game, url));
					GameObject error = GameObject.Find("WebOfflineError(Clone)");
					Assert.NotNull(error);
					// Attempts stop at the manager's error limit.
					Assert.Equal(WebRequestManager.Instance.maxErrorLimit, signIns);
					// A collider and GUIButton under the error object let Click hit the button.
					GameObject quit = new GameObject("btn_quit");
					quit.transform.parent = error.transform;
					quit.AddComponent<BoxCollider>();
					quit.AddComponent<GUIButton>();
					EngineHost.Click(quit);
					Assert.True(EngineHost.QuitRequested);

					// The host runs on: Retry, once the server answers, runs the start again to the main menu and Play.
					failing = 0;
					GameObject retry = new GameObject("btn_retry");
					retry.transform.parent = error.transform;
					retry.AddComponent<BoxCollider>();
					retry.AddComponent<GUIButton>();
					EngineHost.Click(retry);
					Assert.True(game.Run(() => GameObject.Find("btn_playMission") != null));
					EngineHost.Click(GameObject.Find("btn_playMission"));
					Assert.True(game.Run(() => Application.loadedLevelName == "CharacterSelector"));
					// The retried start also loaded the definitions.
					Assert.NotEmpty(DefinitionLoader.Instance.GetItemsOfType(ItemType.Energy));
				}
			}
			finally
			{
				Stop(app);
			}
		}
	}
}
