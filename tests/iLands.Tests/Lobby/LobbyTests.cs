/*
 * Drives the Disconnection scene's menus through TestGame commands and checks the shown UI text
 * and the world and world_updates tables. The covered screens are the splash, the main menu, the
 * solo world list, and the create, settings, delete, premium and quit windows. Most tests start
 * from Solo, which opens the solo list. List items are addressed by clone index, and in every list
 * shown here the Create New iLand tile comes last. Settings and deletion are reached through each
 * item's Sprite child.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Issue 4: the lobby of the Disconnection scene, through the example's commands.
	[Collection("Game")]
	public class LobbyTests {
		/// <summary>
		/// Each path opens a quoted argument and leaves it open; callers append an item index or a
		/// child name and the closing quote.
		/// </summary>
		const string List = "\"UI Root/Game Window/Window/Scroll View/Game List";
		const string Create = "\"UI Root/Create Window/Window/";
		const string Settings = "\"UI Root/Settings Window/Window/";

		// The solo world list open, as the Solo button opens it.
		static TestGame Solo() {
			TestGame game = new TestGame();
			game.OpenSoloList();
			return game;
		}

		static object Scalar(string sql) {
			return DatabaseHelper.ExecuteScalar(sql);
		}

		[Fact]
		public void StartShowsTheSplashThenTheLogoAndButtons_AndMakesMyILand() {
			TestGame game = new TestGame();
			// One frame in, the splash is up and the main menu's buttons stay inactive.
			Assert.StartsWith("Splash: active", game.Run("frames 1", "show \"UI Root/Splash\""));
			Assert.Contains("  Buttons (inactive)\n", game.Run("show \"UI Root/Main Menu\""));

			// After 125 more frames the splash is gone. The logo's y must start with 17 or 18
			// followed by a digit, so any position from 170 to 189 passes.
			string shown = game.Run("frames 125", "show \"UI Root/Splash\"", "show \"UI Root/Main Menu/Logo\"", "show \"UI Root/Main Menu/Buttons\"");
			Assert.Contains("Splash: inactive", shown);
			Assert.Matches(@"Logo: active, position \(0, 1[78]\d", shown);
			Assert.Contains("Buttons: active, position (0, 0, 0)\n  Solo, button enabled Normal\n    Label, label \"Solo\"\n  Facebook, button enabled Normal\n    Label, label \"Facebook\"\n  Upgrade, button enabled", shown);
			// Starting the game creates main.db under game.data, holding the default world titled
			// My iLand.
			Assert.True(File.Exists(Path.Combine(game.data, "main.db")));
			Assert.Equal("My iLand", Scalar("SELECT title FROM world"));

			Assert.StartsWith("Game Window: active", game.Run("click \"UI Root/Main Menu/Buttons/Solo\"", "show \"UI Root/Game Window\""));
		}

		[Fact]
		public void SoloListShowsTheWorldsAndTheCreateTile_AndATapSelects() {
			TestGame game = new TestGame();
			// The second world exists before the list is built, so the list holds two worlds and
			// then the create tile.
			DatabaseHelper.CreateWorld("Second", WorldType.Flat);
			string list = game.OpenSoloList() + game.Run("show " + List + "\"");
			Assert.Contains("Item(Clone)[0], button enabled Normal\n    Label, label \"My iLand\"\n    Texture\n    Sprite (inactive)", list);
			Assert.Contains("Item(Clone)[1], button enabled Normal\n    Label, label \"Second\"", list);
			Assert.Contains("Item(Clone)[2], button enabled Normal\n    Label, label \"Create New iLand\"", list);
			// Play stays disabled until a world is selected.
			Assert.Contains("button disabled", game.Run("show \"UI Root/Game Window/Window/Play Button\""));

			// Selecting item 1 marks it Pressed, turns its Sprite into a settings button and
			// enables Play.
			list = game.Run("click " + List + "/Item(Clone)[1]\"", "frames 1", "show " + List + "\"", "show \"UI Root/Game Window/Window/Play Button\"");
			Assert.Contains("Item(Clone)[1], button enabled Pressed\n    Label, label \"Second\"\n    Texture\n    Sprite, button", list);
			Assert.Contains("Play Button: active, position (0, 0, 0), button enabled", list);
		}

		[Fact]
		public void CreateTileAsksAFreePlayerWithAWorldToUpgrade() {
			TestGame game = Solo();
			// With one world, item 1 is the create tile. For a player who has not bought the
			// upgrade it opens the Premium Window, and pressing Buy there does not by itself open
			// the Create Window.
			game.Run("click " + List + "/Item(Clone)[1]\"", "click \"UI Root/Premium Window/Window/Buy Button\"");
			Assert.StartsWith("Premium Window: active", game.Run("show \"UI Root/Premium Window\""));
			Assert.StartsWith("Create Window: inactive", game.Run("show \"UI Root/Create Window\""));
		}

		[Fact]
		public void PremiumPlayerCreatesASecondWorld() {
			TestGame game = Solo();
			// After the purchase the main menu hides Upgrade, and the create tile opens the Create
			// Window.
			game.Purchase();
			Assert.Contains("Upgrade (inactive)", game.Run("show \"UI Root/Main Menu/Buttons\""));

			game.Run("click " + List + "/Item(Clone)[1]\"", "set " + Create + "Name Input\" Plain", "set " + Create + "Type Popup List\" Flat", "click " + Create + "Create Button\"");
			// The Flat type is stored as 1.
			Assert.Equal(1L, Scalar("SELECT type FROM world WHERE title = 'Plain'"));
			string list = game.Run("frames 1", "show " + List + "\"");
			// The new world takes index 1 and is selected, pushing the create tile to index 2.
			Assert.Contains("Item(Clone)[1], button enabled Pressed\n    Label, label \"Plain\"", list);
			Assert.Contains("Item(Clone)[2], button enabled Normal\n    Label, label \"Create New iLand\"", list);
		}

		[Fact]
		public void EmptyNameLeavesCreateDisabled() {
			TestGame game = Solo();
			// Deletes the only world first, so item 0 becomes the create tile and a free player
			// may still create.
			game.Run("click " + List + "/Item(Clone)[0]/Sprite\"", "click " + Settings + "Delete Button\"", "click \"UI Root/Delete Window/Window/Delete Button\"", "frames 1");
			game.Run("click " + List + "/Item(Clone)[0]\"", "frames 1");
			Assert.Contains("button disabled", game.Run("show " + Create + "Create Button\""));
			Assert.Contains("button enabled", game.Run("set " + Create + "Name Input\" x", "show " + Create + "Create Button\""));
			Assert.Contains("button disabled", game.Run("set " + Create + "Name Input\" \"\"", "show " + Create + "Create Button\""));
			// A click on a disabled button does nothing and reports why.
			Assert.Equal("not clicked: disabled\n", game.Run("click " + Create + "Create Button\""));

			// Cancel clears the name: the window opens again with Create disabled.
			game.Run("set " + Create + "Name Input\" x", "click " + Create + "Cancel Button\"", "click " + List + "/Item(Clone)[0]\"", "frames 1");
			Assert.Contains("button disabled", game.Run("show " + Create + "Create Button\""));
			// Neither the disabled click nor Cancel created a world.
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM world"));
		}

		[Fact]
		public void SettingsRenameTheSelectedWorld() {
			TestGame game = Solo();
			// Clicking the item's Sprite opens Settings with the current title filled in.
			Assert.Contains("Name Input, input \"My iLand\"", game.Run("click " + List + "/Item(Clone)[0]/Sprite\"", "frames 1", "show \"UI Root/Settings Window\""));
			Assert.Contains("button disabled", game.Run("set " + Settings + "Name Input\" \"\"", "show " + Settings + "Save Button\""));

			// The apostrophe in the name is stored and shown as typed.
			game.Run("set " + Settings + "Name Input\" \"Rock's Isle\"", "click " + Settings + "Save Button\"");
			Assert.Equal("Rock's Isle", Scalar("SELECT title FROM world WHERE id = 1"));
			// The list label updates without reopening the list.
			Assert.Contains("label \"Rock's Isle\"", game.Run("show " + List + "/Item(Clone)[0]\""));
			Assert.StartsWith("Settings Window: inactive", game.Run("show \"UI Root/Settings Window\""));
		}

		[Fact]
		public void DeleteAsksFirstThenRemovesTheWorldAndItsBlocks() {
			TestGame game = Solo();
			// Adds one edit row so that deleting the world can be seen to remove its blocks too.
			DatabaseHelper.ExecuteNonQuery("INSERT INTO world_updates VALUES (1, 5, 5, 40, 0)");
			// The Delete button swaps the settings window for a confirmation; Cancel there keeps
			// the world.
			game.Run("click " + List + "/Item(Clone)[0]/Sprite\"", "click " + Settings + "Delete Button\"");
			Assert.StartsWith("Settings Window: inactive", game.Run("show \"UI Root/Settings Window\""));
			game.Run("click \"UI Root/Delete Window/Window/Cancel Button\"");
			Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM world"));

			game.Run("click " + List + "/Item(Clone)[0]/Sprite\"", "click " + Settings + "Delete Button\"", "click \"UI Root/Delete Window/Window/Delete Button\"", "frames 1");
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM world"));
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM world_updates"));
			string window = game.Run("show \"UI Root/Game Window/Window\"");
			// With no world left, the list holds only the create tile and Play is disabled.
			Assert.Contains("Game List\n      Item(Clone), button enabled Normal\n        Label, label \"Create New iLand\"", window);
			Assert.Contains("Play Button, button disabled", window);
		}

		[Fact]
		public void PlaySoloLoadsTheGameSceneForTheSelectedWorld() {
			TestGame game = new TestGame();
			DatabaseHelper.CreateWorld("Second", WorldType.Flat);
			// Item 1 is Second, the world CreateWorld added after My iLand, whose id is 2.
			string loaded = game.OpenSoloList() + game.Run("click " + List + "/Item(Clone)[1]\"", "frames 1", "click \"UI Root/Game Window/Window/Play Button\"", "frames 1");
			Assert.Contains("GoogleAnalytics: screen Playing Singleplayer", loaded);
			Assert.Equal("2", NetworkHelper.networkScript.worldIdentifier);
			Assert.Equal(WorldType.Flat, World.gameInstance.type);
			Assert.StartsWith("Player: active", game.Run("show Player"));
			// UI Root is deactivated rather than destroyed while playing.
			Assert.StartsWith("UI Root: inactive", game.Run("show \"UI Root\""));
		}

		[Fact]
		public void EscapeGoesBackThenAsksToQuit_AndQuitEnds() {
			TestGame game = Solo();
			// From the solo list, Escape goes back to the main menu; from there it opens the quit
			// window, and a further Escape closes it.
			Assert.Contains("Main Menu: active", game.Run("key Escape", "frames 1", "show \"UI Root/Main Menu\""));
			Assert.StartsWith("Game Window: inactive", game.Run("show \"UI Root/Game Window\""));
			Assert.StartsWith("Quit Window: active", game.Run("key Escape", "frames 1", "show \"UI Root/Quit Window\""));
			Assert.StartsWith("Quit Window: inactive", game.Run("key Escape", "frames 1", "show \"UI Root/Quit Window\""));

			// Quit sets Host.quit.
			game.Run("key Escape", "frames 1", "click \"UI Root/Quit Window/Window/Quit Button\"");
			Assert.True(Host.quit);
		}
	}
}
