// Tests of the VELTAVIK analytics job: the plugin on a GameObject against the GameServer stand-in, and the API rules it rests on.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using VELTAVIK;
using Xunit;

namespace LostGirl.Tests
{
	/// <summary>
	/// Tests in the xUnit collection named Engine do not run in parallel with one another; this
	/// class steps the shared EngineHost and sets the process-wide LOSTGIRL_DATA variable.
	/// </summary>
	[Collection("Engine")]
	public class AnalyticsTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so each test gets its own temp
		/// folder for the API's eventlog.txt.
		/// </summary>
		readonly string dataDir = Directory.CreateTempSubdirectory("veltavik").FullName;
		WebApplication app;
		GameServer.Analytics analytics;
		string url;

		/// <summary>
		/// Port 0 lets the system pick a free port, and BaseUrl reports the port actually bound.
		/// </summary>
		void StartServer(string at = "http://127.0.0.1:0")
		{
			var started = GameServer.Server.Start(at);
			app = started.App;
			url = started.BaseUrl;
			analytics = app.Services.GetRequiredService<GameServer.Analytics>();
		}

		void StopServer()
		{
			app.StopAsync().GetAwaiter().GetResult();
			app.DisposeAsync().AsTask().GetAwaiter().GetResult();
			// Nulling app keeps Dispose from stopping a server that the test has already stopped
			// itself.
			app = null;
		}

		public void Dispose()
		{
			if (app != null)
				StopServer();
		}

		static string FreeUrl()
		{
			// Learns a free loopback port and releases it at once, so the API can be pointed at an
			// address with no server yet and StartServer can open that same address later.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return "http://127.0.0.1:" + port;
		}

		Dictionary<string, string> Info()
		{
			// applicationDataRoot puts the API's eventlog.txt in dataDir, where Queued reads it.
			return new Dictionary<string, string> { { "applicationDataRoot", dataDir }, { "deviceUID", "0123456789abcdef0123456789abcdef" } };
		}

		// The params of every event of that name the server received, oldest first.
		List<JsonNode> Received(string name)
		{
			// The lock is held because requests are handled on other threads while the test polls;
			// each event's params field is itself a JSON string, so it is parsed a second time.
			lock (analytics)
				return analytics.Metrics.SelectMany(m => m["events"].AsArray())
					.Where(e => (string)e["event_name"] == name).Select(e => JsonNode.Parse((string)e["params"])).ToList();
		}

		static List<JsonNode> Queued(string dir, string name)
		{
			// The log is a JSON array whose entries have a Name and a Value that is itself a JSON
			// string.
			return JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "eventlog.txt"))).AsArray()
				.Where(e => (string)e["Name"] == name).Select(e => JsonNode.Parse((string)e["Value"])).ToList();
		}

		static bool Wait(Func<bool> done, int ms = 10000)
		{
			// Polls done every 10 ms and gives false once ms milliseconds pass; the tests step the
			// engine or call ProcessEvents inside done, so each poll also drives the code under
			// test.
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.ElapsedMilliseconds > ms)
					return false;
				Thread.Sleep(10);
			}
			return true;
		}

		[Fact]
		public void LevelUpReachesServerWithTrackedFieldsAndQueuesWhileServerIsDown()
		{
			StartServer();
			EngineHost.Reset();
			string oldData = Environment.GetEnvironmentVariable("LOSTGIRL_DATA");
			Environment.SetEnvironmentVariable("LOSTGIRL_DATA", dataDir);
			// Points each plugin at this test's server as soon as it is added.
			Action<Component> setHost = c => { if (c is UnityVeltavikPlugin p) p.host = url; };
			EngineHost.ComponentAdded += setHost;
			try
			{
				var go = new GameObject("Bootloader");
				go.AddComponent<PlayerStateManager>().disableSaving = true;
				go.AddComponent<CharacterManager>();
				go.AddComponent<UnityVeltavikPlugin>();
				// Steps frames until exactly one app_start has arrived, for up to 10 seconds.
				Assert.True(Wait(() => { EngineHost.Step(); return Received("app_start").Count == 1; }));

				CharacterManager.Instance.CurrentLevel = 4;
				go.SendMessage("OnApplicationPause", true);
				JsonNode levelUp = Assert.Single(Received("level_up"));
				Assert.Equal(4, (int)levelUp["CharacterManager.currentLevel"]);
				Assert.NotNull(levelUp["CharacterManager.currentXP"]);
				Assert.Single(Received("app_stop"));

				// With the server down, the level_up for level 5 cannot go out, so after 20 frames
				// it is expected in eventlog.txt.
				StopServer();
				go.SendMessage("OnApplicationPause", false);
				CharacterManager.Instance.CurrentLevel = 5;
				for (int i = 0; i < 20; i++)
					EngineHost.Step();
				JsonNode queued = Assert.Single(Queued(dataDir, "level_up"));
				Assert.Equal(5, (int)queued["CharacterManager.currentLevel"]);
			}
			finally
			{
				// Unhooking and resetting keep the host redirect and this test's objects out of
				// later tests.
				EngineHost.ComponentAdded -= setHost;
				EngineHost.Reset();
				Environment.SetEnvironmentVariable("LOSTGIRL_DATA", oldData);
			}
		}

		[Fact]
		public void SessionAnswerSetsSessionIdAndBatchSize()
		{
			StartServer();
			var api = new API(url, "test-key", "1.0", Info());
			api.StartSession();
			api.WaitForCompletion();
			Assert.Single(Received("app_start"));
			Assert.Equal("test-key", (string)analytics.Sessions[0]["api_key"]);
			// The API key is expected as given, but the device_ID as something other than the raw
			// deviceUID.
			Assert.NotEqual("0123456789abcdef0123456789abcdef", (string)analytics.Sessions[0]["device_ID"]);

			// The answer's message_batch_size (10) holds events back until a batch is full, then sends it in one post.
			for (int i = 1; i <= 9; i++)
				api.SendGeneralEvent("tap", null, new Dictionary<string, object> { { "n", i } });
			Assert.Equal(9, api.EventsInQueue);
			Assert.Single(analytics.Metrics);
			api.SendGeneralEvent("tap", null, new Dictionary<string, object> { { "n", 10 } });
			api.WaitForCompletion();
			Assert.Equal(0, api.EventsInQueue);
			Assert.Equal(2, analytics.Metrics.Count);
			Assert.Equal(10, analytics.Metrics[1]["events"].AsArray().Count);
			// The batch carries the session ID taken from the session answer.
			Assert.Equal(api.SessionID, (string)analytics.Metrics[1]["session_id"]);
			Assert.Equal(Enumerable.Range(1, 10), Received("tap").Select(p => (int)p["n"]));
			api.StopSession();
		}

		[Fact]
		public void OfflineEventsStayInEventLogSurviveRestartAndGoOutWhenServerIsBack()
		{
			string at = FreeUrl();
			var api = new API(at, "test-key", "1.0", Info());
			api.StartSession();
			api.WaitForCompletion();
			api.SendGeneralEvent("tap");
			api.WaitForCompletion();
			// Both app_start and the tap stay queued and are written to eventlog.txt.
			Assert.Equal(2, api.EventsInQueue);
			Assert.Single(Queued(dataDir, "app_start"));
			Assert.Single(Queued(dataDir, "tap"));
			// A second API on the same data root reads both events back from the file, as after a
			// restart.
			Assert.Equal(2, new API(at, "test-key", "1.0", Info()).EventsInQueue);

			StartServer(at);
			// Calling ProcessEvents on each poll retries the queue until the tap reaches the new
			// server.
			Assert.True(Wait(() => { api.ProcessEvents(); return Received("tap").Count == 1; }));
			api.WaitForCompletion();
			Assert.Equal(0, api.EventsInQueue);
			// Once everything is sent, the log is left as an empty JSON array.
			Assert.Empty(JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "eventlog.txt"))).AsArray());
			api.StopSession();
		}
	}
}
