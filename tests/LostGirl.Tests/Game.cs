// Test helper: the GameServer stand-in in-process and the game started from its Bootloader as the Player starts it.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LostGirl.Tests
{
	/// <summary>
	/// Each test gets one game and one server. The assembly runs tests one at a time because the
	/// data-folder variable is process-wide and the engine is reset in place.
	/// </summary>
	public sealed class Game : IDisposable
	{
		public readonly WebApplication App;
		public readonly string Url;
		public readonly string DataDir;

		// A fresh engine, a fresh server and a data folder (a new one unless a test passes the last start's).
		public Game(string dataDir = null)
		{
			// Passing the previous start's folder lets a test start again on the data it left
			// behind.
			DataDir = dataDir ?? Directory.CreateTempSubdirectory("lostgirl").FullName;
			Environment.SetEnvironmentVariable("LOSTGIRL_DATA", DataDir);
			EngineHost.Reset();
			var started = GameServer.Server.Start();
			App = started.App;
			Url = started.BaseUrl;
		}

		public T Service<T>()
		{
			return App.Services.GetRequiredService<T>();
		}

		// Starts the game as the Player does and runs until the main menu shows.
		public void Boot()
		{
			Host.Start(Url);
			Assert.True(Run(() => GameObject.Find("btn_playMission") != null), "the main menu never showed");
		}

		// Boots and creates a character the way CharacterCreatorManager.OnCharacterCreation does, then runs until its definitions are loaded.
		public void BootWithCharacter()
		{
			Boot();
			bool loaded = false;
			CharacterManager.Instance.GoDefault();
			WebRequestManager.Instance.CreateCharacter(CharacterManager.Instance.PlayerConfiguration, 0, delegate(SingleCharacterResponse r)
			{
				PlayerManager.Instance.CharacterID = r.character.id;
				PlayerStateManager.Instance.Load();
			});
			// The watch is added to the Bootloader's object, so an OnDefinitionsLoaded message
			// sent to that object reaches it.
			Bootloader.Instance.gameObject.AddComponent<DefinitionsWatch>().done = () => loaded = true;
			Assert.True(Run(() => loaded), "the character's definitions never loaded");
		}

		class DefinitionsWatch : MonoBehaviour
		{
			public Action done;

			void OnDefinitionsLoaded()
			{
				done();
			}
		}

		public bool Run(Func<bool> done, int frames = 6000)
		{
			return EngineHost.RunUntil(done, frames);
		}

		public void Dispose()
		{
			// Blocks on the async stop and dispose, since Dispose cannot await.
			EngineHost.Reset();
			App.StopAsync().GetAwaiter().GetResult();
			App.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}
	}
}
