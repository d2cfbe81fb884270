/*
 * Drives a solo world through the Game scene with TestGame's text commands, then checks the scene,
 * PlayerPrefs and the world and world_updates tables. Each test starts from Play, which rewrites
 * the world row, opens the solo list, presses Play and waits for the player to land. Tests then
 * tap, hold or press keys, and read blocks back with the block and show commands. Where a test
 * needs a wall or water, it writes blocks straight through World.gameInstance. The Game collection
 * keeps these tests from running alongside the other classes that share the same static state.
 */
using System;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Issue 5: playing a solo world in the Game scene, through the example's commands.
	// The world is flat (seed 1): the player lands at (64, 64) standing on sand at z 32, and a tap at the
	// screen centre (the camera looks 30 degrees down) meets the ground two blocks ahead, at (64, 66).
	[Collection("Game")]
	public class GameTests {
		/// <summary>
		/// Holds an opening double quote but no closing one: each use appends the rest of the path
		/// and the closing quote, so a path with spaces reaches the command parser as one argument.
		/// </summary>
		const string Bar = "\"GUI/Item Bar/";

		static TestGame Play() {
			TestGame game = new TestGame();
			// With no WHERE clause this rewrites every world row, so the queries below can filter
			// edits on world_id = 2.
			DatabaseHelper.ExecuteNonQuery("UPDATE world SET id = 2, type = 1, seed = 1"); // not world 1: edits are saved under the played world
			game.OpenSoloList();
			// The 150 frames let the Game scene load and the player fall onto the sand before the
			// test acts.
			game.Run("click \"UI Root/Game Window/Window/Play Button\"", "frames 150");
			return game;
		}

		static object Scalar(string sql) {
			return DatabaseHelper.ExecuteScalar(sql);
		}

		/// <summary>
		/// Counts the top-level objects in Host.roots whose name matches exactly, so a test can see
		/// whether a reload duplicated an object or a mine spawned clones.
		/// </summary>
		static int Roots(string name) {
			int count = 0;
			foreach (GameObject root in Host.roots)
				count += root.name == name ? 1 : 0;
			return count;
		}

		/// <summary>
		/// GameObject.Find returns null when no Player exists, so this is only called while a world
		/// is being played.
		/// </summary>
		static float PlayerY(TestGame game) {
			return GameObject.Find("Player").transform.position.y;
		}

		[Fact]
		public void InventoryBlockGoesFirstInTheItemBar() {
			TestGame game = Play();
			game.Run("tap " + Bar + "Inventory Icon\"", "frames 2");
			Assert.StartsWith("Inventory: active", game.Run("show GUI/Inventory"));
			Assert.StartsWith("Overlay: active", game.Run("show GUI/Overlay"));

			// Picking Item 12 closes the inventory and puts Bricks into the first build slot. That
			// slot is also stored under the PlayerPrefs key "Item 1".
			game.Run("tap \"GUI/Inventory/Item 12\"", "frames 2");
			Assert.StartsWith("Inventory: inactive", game.Run("show GUI/Inventory"));
			Assert.Contains("Item 1\n    Block, block Bricks\n", game.Run("show " + Bar + "Build Items\""));
			Assert.Equal("Bricks", PlayerPrefs.GetString("Item 1"));
		}

		[Fact]
		public void TapBuildsTheSelectedBlockAndSavesIt() {
			TestGame game = Play();
			// The centre tap meets the sand at (64, 66, 32), so the selected Rock goes on top of
			// it at z 33. It is then stored as a world_updates row for world 2.
			Assert.StartsWith("block 64 66 33: Rock, flags none, sky light 0", game.Run("tap 480 320", "frames 2", "block 64 66 33"));
			Assert.Equal((long) BlockType.Rock, Scalar("SELECT block_type FROM world_updates WHERE world_id = 2 AND x = 64 AND y = 66 AND z = 33"));

			// A second tap within half a second does nothing; after it, a tap builds against the new block.
			Assert.StartsWith("block 64 65 33: Air", game.Run("tap 480 320", "frames 2", "block 64 65 33"));
			// The Rock at z 33 now lies on the centre ray, so the tap hits its near face and
			// builds one block closer to the player, at y 65.
			Assert.StartsWith("block 64 65 33: Rock", game.Run("frames 30", "tap 480 320", "frames 2", "block 64 65 33"));
		}

		// A block that would reach into the player's body, even by a little, is not built.
		[Fact]
		public void NoBlockIsBuiltIntoThePlayer() {
			TestGame game = Play();
			Transform player = GameObject.Find("Player").transform;
			// Unity's y is height and Unity's z is the world's y. This position stands the player
			// across world y 64 and 65, and the tap low on the screen aims at the ground just
			// ahead.
			player.position = new Vector3(64, 34, 64.7f); // the body reaches 0.2 into y 65
			Assert.StartsWith("block 64 65 33: Air", game.Run("frames 2", "tap 500 60", "frames 2", "block 64 65 33"));
			// The body reaches 0.5 past its centre (64.7 + 0.5 = 65.2), so at 64.45 it stops at
			// 64.95, just short of y 65. The same tap then builds, and frames 31 clears the
			// half-second gap after the last tap.
			player.position = new Vector3(64, 34, 64.45f);
			Assert.StartsWith("block 64 65 33: Rock", game.Run("frames 31", "tap 500 60", "frames 2", "block 64 65 33"));
		}

		[Fact]
		public void DestroyIconThenTapMinesTheBlock() {
			TestGame game = Play();
			// The Destroy Icon turns world taps into mining; frames 30 keeps the world tap apart
			// from the icon tap.
			game.Run("tap " + Bar + "Destroy Icon\"", "frames 30", "tap 480 320", "frames 2");
			// The surface sand at z 32 becomes Air with sky light 15 and is saved as block_type 0.
			Assert.StartsWith("block 64 66 32: Air, flags none, sky light 15", game.Run("block 64 66 32"));
			Assert.Equal(0L, Scalar("SELECT block_type FROM world_updates WHERE world_id = 2 AND x = 64 AND y = 66 AND z = 32"));
			Assert.Equal(5, Roots("Particles(Clone)"));
		}

		[Fact]
		public void MiningNextToWaterFillsTheBlockAndTheHollowBelowItWithWater() {
			TestGame game = Play();
			// Puts water beside the block to be mined and hollows the block under it, so mining
			// opens a path for the water.
			World.gameInstance.SetBlockType(64, 67, 32, BlockType.Water);
			World.gameInstance.SetBlockType(64, 66, 31, BlockType.Air, false);
			game.Run("tap " + Bar + "Destroy Icon\"", "frames 30", "tap 480 320", "frames 2");
			// The mined block fills with water and is flagged as a water surface. The hollow below
			// fills too and is saved, so the flow persists and is not only shown.
			Assert.StartsWith("block 64 66 32: Water, flags IsWaterSurface", game.Run("block 64 66 32"));
			Assert.StartsWith("block 64 66 31: Water, flags none, sky light 14", game.Run("block 64 66 31"));
			Assert.Equal((long) BlockType.Water, Scalar("SELECT block_type FROM world_updates WHERE world_id = 2 AND x = 64 AND y = 66 AND z = 31"));
		}

		// Taps that the GUI's camera takes (item bar, inventory, overlay) leave the wall ahead as it is.
		[Fact]
		public void TapsOnTheGUIAreNotTapsOnTheWorld() {
			TestGame game = Play();
			// Builds a Stone wall across world y 66, x 58 to 70 and z 33 to 40. Any tap that
			// wrongly reached the world would hit it and build or mine.
			for (int x = 58; x <= 70; x ++)
				for (int z = 33; z <= 40; z ++)
					World.gameInstance.SetBlockType(x, 66, z, BlockType.Stone);
			// Taps a build slot, the inventory icon, an inventory item and the destroy icon, then
			// presses Escape and taps the overlay. frames 31 separates every pair of taps by more
			// than half a second, so a tap that leaked into the world would not be dropped as too
			// soon.
			game.Run("frames 10", "tap " + Bar + "Build Items/Item 2\"", "frames 31", "tap " + Bar + "Inventory Icon\"", "frames 31",
				"tap \"GUI/Inventory/Item 3\"", "frames 31", "tap " + Bar + "Destroy Icon\"", "frames 31", "key Escape", "frames 1", "tap GUI/Overlay", "frames 31");
			// The overlay tap closes the game menu that Escape opened.
			Assert.StartsWith("Game Menu: inactive", game.Run("show \"NGUI/Game Menu\""));
			// A count of zero shows that none of the taps built or mined, and that the
			// SetBlockType calls above wrote no rows either.
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM world_updates"));
			game.Run("tap 480 320", "frames 2"); // a tap on the wall mines it
			Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM world_updates WHERE block_type = 0"));
		}

		[Fact]
		public void HoldingTheMovePadWalksForward() {
			TestGame game = Play();
			// Presses the move pad at the lower left of the 960 by 640 screen, whose centre is
			// 480, 320.
			game.Run("hold 120 200 60", "frames 62");
			Vector3 position = GameObject.Find("Player").transform.position;
			// x stays at 64 to one decimal place, so the walk is straight along world y, from 64
			// to beyond 70.
			Assert.Equal(64, position.x, 1);
			Assert.True(position.z > 70, "z " + position.z);
		}

		[Fact]
		public void HoldingTheJumpPadJumpsAndLandsAgain() {
			TestGame game = Play();
			// The jump pad sits at the lower right; 15 frames in, the player is more than one unit
			// above the standing height of 34.
			game.Run("hold 900 120 20", "frames 15");
			Assert.True(PlayerY(game) > 35, "y " + PlayerY(game));
			game.Run("frames 40");
			// After 40 more frames the player stands at 34 again, to two decimal places.
			Assert.Equal(34, PlayerY(game), 2);
		}

		[Fact]
		public void EscapeOpensAndClosesTheGameMenu() {
			TestGame game = Play();
			game.Run("key Escape", "frames 1");
			Assert.StartsWith("Game Menu: active", game.Run("show \"NGUI/Game Menu\""));
			Assert.StartsWith("Overlay: active", game.Run("show NGUI/Overlay"));
			// The navigation button shows Pressed only after one more frame.
			Assert.Contains("Game Menu Button, button enabled Pressed", game.Run("frames 1", "show \"NGUI/Navigation Panel\""));

			game.Run("key Escape", "frames 1");
			Assert.StartsWith("Game Menu: inactive", game.Run("show \"NGUI/Game Menu\""));
			Assert.StartsWith("Overlay: inactive", game.Run("show NGUI/Overlay"));
		}

		[Fact]
		public void EscapeClosesTheInventoryBeforeOpeningTheMenu() {
			TestGame game = Play();
			// With the inventory open, Escape closes only the inventory and leaves the game menu
			// shut.
			game.Run("tap " + Bar + "Inventory Icon\"", "frames 2", "key Escape", "frames 1");
			Assert.StartsWith("Inventory: inactive", game.Run("show GUI/Inventory"));
			Assert.StartsWith("Game Menu: inactive", game.Run("show \"NGUI/Game Menu\""));
		}

		[Fact]
		public void ExitAndPlayAgainKeepsTheBlocksAndTheHour() {
			TestGame game = Play();
			// The tap builds the Rock at (64, 66, 33) that must survive the reload; the saved hour
			// is read after the 600 frames.
			game.Run("tap 480 320", "frames 600");
			double hour = Convert.ToDouble(Scalar("SELECT hour FROM world WHERE id = 2"));
			Assert.InRange(hour, 13, 15);

			string menu = game.Run("click \"NGUI/Navigation Panel/Game Menu Button\"", "click \"NGUI/Game Menu/Exit Button\"", "frames 1", "show \"UI Root/Main Menu\"");
			Assert.Contains("Main Menu: active", menu);
			Assert.Null(GameObject.Find("Player"));

			// Solo, then Play, reopens the same world, since it is the only one and stays
			// selected.
			game.Run("click \"UI Root/Main Menu/Buttons/Solo\"", "frames 1", "click \"UI Root/Game Window/Window/Play Button\"", "frames 2");
			Assert.StartsWith("block 64 66 33: Rock", game.Run("block 64 66 33"));
			// The hour resumes from the saved value, within 0.05 of it.
			Assert.InRange(GameObject.Find("Game").GetComponent<TimeBehavior>().hourOfDay, hour, hour + 0.05);
			// After returning to the menus and playing again, exactly one Network and one UI Root
			// are roots, so the round trip does not duplicate them.
			Assert.Equal(1, Roots("Network"));
			Assert.Equal(1, Roots("UI Root"));
		}

		// The Game scene played on its own, as in the editor, has no Network object: Exit still goes to the menus.
		[Fact]
		public void ExitFromTheGameSceneOnItsOwnLoadsTheMenus() {
			TestGame game = new TestGame();
			// Destroying Network and loading Game directly recreates the scene opened on its own.
			UnityEngine.Object.Destroy(GameObject.Find("Network"));
			Application.LoadLevel("Game");
			game.Run("frames 5");
			Assert.NotNull(GameObject.Find("Player"));
			game.Run("click \"NGUI/Navigation Panel/Game Menu Button\"", "click \"NGUI/Game Menu/Exit Button\"", "frames 2");
			Assert.Null(GameObject.Find("Player"));
			// UI Root present with no Player shows that Exit loaded the menu scene.
			Assert.NotNull(GameObject.Find("UI Root"));
		}

		[Fact]
		public void HourDrivesTheSkyAndWaterAroundTheCameraGivesTheUnderwaterColours() {
			TestGame game = Play();
			GameObject scene = GameObject.Find("Game");
			// At hour 7.5 the sky dome's brightness is 1.2 and the ambient light takes
			// GameBehavior's ambientColor.
			scene.GetComponent<TimeBehavior>().hourOfDay = 7.5f;
			game.Run("frames 1");
			Assert.Equal(1.2f, GameObject.Find("Sky Dome").GetComponent<TOD_Sky>().Atmosphere.Brightness, 2);
			Assert.Equal(scene.GetComponent<GameBehavior>().ambientColor, RenderSettings.ambientLight);

			Vector3 eye = Camera.main.transform.position;
			// Fills the column at the camera's world x and y from z 33 to one block above eye
			// level, so the camera sits inside water.
			for (int z = 33; z <= (int) eye.y + 1; z++)
				World.gameInstance.SetBlockType((int) eye.x, (int) eye.z, z, BlockType.Water);
			game.Run("frames 2");
			Assert.Equal(scene.GetComponent<GameBehavior>().waterColor, RenderSettings.ambientLight);
			Assert.Equal(0.04f, RenderSettings.fogDensity);
		}
	}
}
