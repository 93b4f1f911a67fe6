// The start job: from Bootloader through sign-in, definitions, state, splash and main menu into the tutorial's scene.
using UnityEngine;
using Xunit;

namespace LostGirl.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsIntoTheTutorialSceneAndASecondStartUsesTheCache()
		{
			// Declared outside the using block so the directory outlives the first game and the
			// second game can be pointed at it.
			string data;
			using (Game game = new Game())
			{
				data = game.DataDir;
				game.Boot();
				Assert.NotEmpty(DefinitionLoader.Instance.GetItemsOfType(ItemType.Energy));
				EngineHost.Click(GameObject.Find("btn_playMission"));
				Assert.True(game.Run(() => Application.loadedLevelName == "CharacterSelector"));
			}
			// The write time is read after the first game is disposed; the second boot on the same
			// directory must leave it unchanged, which shows the definitions came from the file
			// rather than being written again.
			DateTime cached = File.GetLastWriteTimeUtc(Path.Combine(data, "Item Definitions.csv"));
			using (Game game = new Game(data))
			{
				game.Boot();
				Assert.Equal(cached, File.GetLastWriteTimeUtc(Path.Combine(data, "Item Definitions.csv")));
			}
		}
	
		[Fact]
		public void ACreatedCharacterGetsItsDefinitions()
		{
			using (Game game = new Game())
			{
				game.BootWithCharacter();
				Assert.NotNull(DefinitionLoader.Instance.GetAssignment(1));
			}
		}
	}
}
