/*
 * Runs the game against the per-test server, with the other user played as a Peer. The Peer logs
 * in, joins the island's room and sends extension commands directly. Tests play through Net.Play
 * or Net.Login, then use Net.Until to wait for pushed data to reach the World, the player objects
 * or the chat label: seed, edits, players, transforms, chat, permission or time. Peer.Data reads
 * what the server relays to the peer, so several tests check both directions.
 */
using System;
using System.Collections.Generic;
using Example;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Playing a Facebook island through NetworkBehavior and the Game scene; the other user is a Peer.
	[Collection("Game")]
	public class MultiplayerTests : ServerTest {
		/// <summary>
		/// Wraps one position and block type; ToSFSObject turns it into the block field of
		/// buildBlock and mineBlock.
		/// </summary>
		static NetworkBlockUpdate Block(BlockType type, int x, int y, int z) {
			return new NetworkBlockUpdate(new List<IntVector3> { new IntVector3(x, y, z) }, type);
		}

		// Bob is on Alice's island when she comes to play it.
		Peer BobVisitsAlice(out TestGame game) {
			Peer bob = new Peer(server);
			bob.Join("bob", "alice");
			bob.Spawn();
			game = Net.Play(server, "alice", 0);
			return bob;
		}

		[Fact]
		public void PlayingAFriendsIslandBuildsItFromTheRoomSeedAndItsEdits() {
			Peer alice = new Peer(server);
			int seed = alice.Join("alice", "alice").GetInt("worldSeed");
			alice.Send("buildBlock", d => d.PutSFSObject("block", Block(BlockType.Stone, 5, 5, 60).ToSFSObject()));
			// fillType Water makes the mined block become water instead of air.
			alice.Send("mineBlock", d => { d.PutSFSObject("block", Block(BlockType.Stone, 7, 7, 1).ToSFSObject()); d.PutByte("fillType", (byte) BlockType.Water); });
			// For Bob, item 2 is Alice's island.
			Net.Play(server, "bob", 2);
			// A world generated locally from the same seed and type must give the same height map.
			// This shows the island is rebuilt from the seed, with the edits laid on top.
			World expected = new World(seed, WorldType.Normal);
			expected.terrainGenerator.GenerateTerrain();
			Assert.Equal(expected.heightMap, World.gameInstance.heightMap);
			Assert.Equal(BlockType.Stone, World.gameInstance.GetBlockType(5, 5, 60));
			Assert.Equal(BlockType.Water, World.gameInstance.GetBlockType(7, 7, 1));
		}

		[Fact]
		public void NoServerShowsUnableToConnectAndTheMainMenu() {
			// Port 1 has no game server, so connecting fails once an island is chosen.
			TestGame game = Net.Login(server, "alice", 1);
			Net.Choose(game, 0);
			Net.Alerted(game, "Unable to connect. Try again later.");
		}

		// Without the password from the web app, the game server refuses the login.
		[Fact]
		public void NoWebAppShowsTheLoginErrorAndTheMainMenu() {
			TestGame game = Net.Login(server, "alice", 0, 1);
			Net.Choose(game, 0);
			Net.Alerted(game, "Server is busy or full. Try again later.");
		}

		[Fact]
		public void OtherPlayersAppearMoveAndLeaveWithChatLines() {
			TestGame game;
			Peer bob = BobVisitsAlice(out game);
			ISFSObject alice = bob.Data("spawnPlayer");
			Assert.Equal("Alice", alice.GetUtfString("displayName"));
			Dictionary<int, NetworkPlayerBehavior> players = NetworkHelper.networkScript.networkPlayers;
			// The one network player is Bob, labelled with the display name Join sent.
			GameObject other = Assert.Single(players.Values).gameObject;
			Assert.Equal("bob", other.GetComponentInChildren<TextMesh>().text);
			Assert.Contains("bob has joined.", Net.Chat());

			// Two transforms, at x 30 and then x 40; waiting for x above 30 shows the later one is
			// applied.
			bob.Send("sendTransform", d => d.PutSFSObject("transform", Peer.Transform(30f)));
			bob.Send("sendTransform", d => d.PutSFSObject("transform", Peer.Transform(40f)));
			Net.Until(game, () => other.transform.position.x > 30f);
			// Alice's own transforms reach Bob under the userId from her spawnPlayer.
			Assert.Equal(alice.GetInt("userId"), bob.Data("sendTransform").GetInt("userId"));

			bob.sfs.Disconnect();
			Net.Until(game, () => players.Count == 0);
			Assert.Contains("bob has left.", Net.Chat());
		}

		[Fact]
		public void EditsAreSharedWithWaterRefillingAMinedBlock() {
			TestGame game;
			Peer bob = BobVisitsAlice(out game);
			World world = World.gameInstance;
			bob.Send("buildBlock", d => d.PutSFSObject("block", Block(BlockType.Glass, 64, 64, 50).ToSFSObject()));
			bob.Send("mineBlock", d => { d.PutSFSObject("block", Block(BlockType.Stone, 64, 64, 20).ToSFSObject()); d.PutByte("fillType", (byte) BlockType.Water); });
			Net.Until(game, () => world.GetBlockType(64, 64, 20) == BlockType.Water);
			Assert.Equal(BlockType.Glass, world.GetBlockType(64, 64, 50));

			// Alice lands and builds against a wall just ahead of her: Bob is told.
			Net.Until(game, () => GameObject.Find("Player").GetComponent<CharacterMotor>().grounded);
			Vector3 eye = Camera.main.transform.position;
			// Builds Stone two blocks ahead of the eye, 13 wide and 7 high, so the centre tap hits
			// it.
			for (int x = -6; x <= 6; x ++)
				for (int z = -4; z <= 2; z ++)
					world.SetBlockType((int) eye.x + x, (int) eye.z + 2, (int) eye.y + z, BlockType.Stone);
			game.Run("frames 31", "tap 480 320", "frames 2");
			// frames 31 clears the half-second tap gap; Bob receives addBlock with Rock, the block
			// selected by default.
			Assert.Equal(BlockType.Rock, new NetworkBlockUpdate(bob.Data("addBlock")).blockType);
		}

		[Fact]
		public void ChatGoesBothWaysOnlyWhenNotEmptyAndFades() {
			TestGame game;
			Peer bob = BobVisitsAlice(out game);
			game.Run("click \"NGUI/Navigation Panel/Chat Button\"", "frames 2");
			// The first message is only spaces. The first sendChat Bob receives is hello bob, so
			// the blank message was never sent.
			foreach (string message in new[] { "  ", "hello bob" })
				game.Run("set \"NGUI/Chat Window/Input\" \"" + message + "\"", "key Return", "frames 1");
			bob.Send("sendChat", d => d.PutUtfString("message", "hi alice"));
			Assert.Equal("hello bob", bob.Data("sendChat").GetUtfString("message"));
			Net.Until(game, () => Net.Chat().Contains("bob:[-] hi alice"));
			Assert.Contains("Alice:[-] hello bob", Net.Chat());
			// With a 0.1 s lifespan, every chat line has faded within 10 frames.
			GameObject.Find("Game").GetComponent<ScreenBehavior>().chatEntryLifeSpan = 0.1f;
			game.Run("frames 10");
			Assert.Equal(string.Empty, Net.Chat());
		}

		[Fact]
		public void PermissionSettingIsSavedThroughTheWindowAndReset() {
			TestGame game = Net.Login(server, "alice");
			const string item = Net.List + "/Item(Clone)[0]", window = "UI Root/FB Settings Window/Window/";
			game.Run("click \"" + item + "\"", "click \"" + item + "/Sprite\"", "frames 30");
			game.Run("set \"" + window + "Permission Checkbox\" true", "click \"" + window + "Save Button\"", "frames 10");
			// A fresh peer joining Alice's room reads the saved permission from the joinRoom
			// answer.
			Assert.True(new Peer(server).Join("bob", "alice").GetBool("permission"));
			game.Run("click \"" + item + "/Sprite\"", "click \"" + window + "Reset Button\"", "click \"UI Root/Reset Window/Window/Reset Button\"", "frames 10");
			Assert.False(new Peer(server).Join("carol", "alice").GetBool("permission"));
		}

		[Fact]
		public void OwnerChangesPermissionLiveAndTheVisitorGetsOrLosesTheItemBar() {
			Peer alice = new Peer(server);
			alice.Join("alice", "alice");
			alice.Spawn();
			TestGame game = Net.Play(server, "bob", 2);
			GameObject bar = Commands.Find("GUI/Item Bar");
			// As a visitor without permission, Bob gets no item bar until Alice enables editing
			// live.
			Assert.False(bar.activeSelf);
			alice.Send("setPermission", d => d.PutBool("permission", true));
			Net.Until(game, () => bar.activeSelf);
			Assert.Contains("Editing has been enabled.", Net.Chat());
		}

		[Fact]
		public void HourFollowsServerTimeAndIdleOrALostConnectionReturnsToTheMenu() {
			TestGame game = Net.Play(server, "alice", 0);
			// A day of one minute and a night of one minute from 6 o'clock at the epoch: 24 hours every 120 s of server time.
			float hour = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 120 / 5f + 6;
			// Adding 36 keeps the difference positive and shifts a match to 12. For example, if
			// both hours are equal, 36 % 24 = 12, so the range accepts a game hour within one hour
			// of the computed one.
			Assert.InRange((GameObject.Find("Game").GetComponent<TimeBehavior>().hourOfDay - hour + 36) % 24, 11f, 13f);
			// A 0.5 s idle period makes the idle timeout end the session quickly.
			GameObject.Find("Player").GetComponent<PlayerBehavior>().idlePeriod = 0.5f;
			Net.Alerted(game, "Disconnected from server.");
			// Logs in again and plays, then stopping the server must bring back the menu with the
			// lost-connection alert.
			game.Run("click \"UI Root/Main Menu/Buttons/Facebook\"", "frames 2");
			Net.Choose(game, 0);
			Net.Until(game, () => GameObject.Find("Player") != null);
			server.Stop();
			Net.Alerted(game, "Connection was lost.");
		}
	}
}
