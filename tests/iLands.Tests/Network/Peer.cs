using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Example;
using Facebook.MiniJSON;
using GameServer;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// A stand-in server on free loopback ports for each test.
	public abstract class ServerTest : IDisposable {
		protected readonly Server server = new Server();

		protected ServerTest() {
			server.Start(0, 0);
		}

		public void Dispose() {
			server.Stop();
		}
	}

	// The other user, played with the Sfs2X stand-in client.
	public class Peer {
		public readonly SmartFox sfs = new SmartFox();
		/// <summary>
		/// Extension responses are keyed by their command, so Wait finds both SFS events and
		/// commands.
		/// </summary>
		readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new();
		readonly Server server;

		public Peer(Server server) {
			this.server = server;
			foreach (string type in new[] { SFSEvent.CONNECTION, SFSEvent.LOGIN, SFSEvent.LOGIN_ERROR })
				sfs.AddEventListener(type, e => events.Add(new(type, e.Params)));
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => events.Add(new((string) e.Params["cmd"], e.Params)));
			// The connection is only known through its event, so the constructor blocks until it
			// arrives.
			sfs.Connect("127.0.0.1", server.Port);
			Wait(SFSEvent.CONNECTION);
		}

		// The next event of that type (or extension command): its Params.
		public Dictionary<string, object> Wait(string type) {
			// Polls every 5 ms for up to 5 s; ProcessEvents is called each time so queued events
			// reach the listeners above.
			for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 5000; Thread.Sleep(5)) {
				sfs.ProcessEvents();
				// Takes the earliest event of that type; other events stay queued in order for
				// later waits.
				int i = events.FindIndex(e => e.Key == type);
				if (i >= 0) {
					Dictionary<string, object> found = events[i].Value;
					events.RemoveAt(i);
					return found;
				}
			}
			// The message names the event or command that never came.
			throw new TimeoutException(type);
		}

		public ISFSObject Data(string cmd) {
			return (ISFSObject) Wait(cmd)["params"];
		}

		public void Send(string cmd, Action<ISFSObject> fill = null) {
			SFSObject data = new SFSObject();
			if (fill != null)
				fill(data);
			sfs.Send(new ExtensionRequest(cmd, data));
		}

		public static Dictionary<string, object> Web(Server server, string path) {
			return Json.Deserialize(new HttpClient().GetStringAsync("http://127.0.0.1:" + server.WebPort + path).Result) as Dictionary<string, object>;
		}

		// Logs in (password from the web app) and joins the owner's island: the joinRoom answer.
		public ISFSObject Join(string user, string owner) {
			SFSObject name = new SFSObject();
			name.PutUtfString("displayName", user);
			// The password comes from the web app for the access token "token-" plus the user
			// name.
			string password = (string) Web(server, "/app/user.php?access_token=token-" + user)["password"];
			// The login name is the user's numeric id, in the "SimpleChat" zone.
			sfs.Send(new LoginRequest(Net.ids[user], password, "SimpleChat", name));
			Wait(SFSEvent.LOGIN);
			// The room is named by the owner's id; an owner with no id is used as given.
			Send("joinRoom", d => d.PutUtfString("roomName", Net.ids.GetValueOrDefault(owner, owner)));
			return Data("joinRoom");
		}

		public void Spawn() {
			Send("spawnPlayer", d => d.PutSFSObject("transform", Transform(20f)));
		}

		public static ISFSObject Transform(float x) {
			SFSObject t = new SFSObject();
			// Spawns and moves keep y 50 and z 10; only x changes.
			t.PutFloatArray("position", new[] { x, 50f, 10f });
			t.PutFloat("rotation", 90f);
			return t;
		}
	}

	// The game's side: an example host, driven through the scenes.
	public static class Net {
		/// <summary>
		/// Facebook ids of the test users; Bob's is the userName the game shows after login.
		/// </summary>
		public static readonly Dictionary<string, string> ids = new Dictionary<string, string> {
			{ "alice", "100001" }, { "bob", "100002" }, { "carol", "100003" } };
		public const string List = "UI Root/Game Window/Window/Scroll View/Game List";

		// Frames until the condition holds, at most 10 s of them.
		public static void Until(TestGame game, Func<bool> done) {
			// 120 rounds of 5 frames; done is checked once more so a timeout fails as an
			// assertion.
			for (int i = 0; i < 120 && !done(); i ++)
				game.Run("frames 5");
			Assert.True(done());
		}

		// Logs in with Facebook from the main menu; with a known user, until the islands are listed.
		public static TestGame Login(Server server, string user, int serverPort = 0, int webPort = 0) {
			// A port of 0 means the test server's own; a user with no id is passed as given, and
			// null stays null.
			TestGame game = new TestGame(serverPort == 0 ? server.Port : serverPort, webPort == 0 ? server.WebPort : webPort, user == null ? null : ids.GetValueOrDefault(user, user));
			game.Run("frames 150", "click \"UI Root/Main Menu/Buttons/Facebook\"");
			// Dictionary.ContainsKey throws on null, hence the empty string; an unknown or null
			// user never gets a list, so there is nothing to wait for.
			if (ids.ContainsKey(user ?? string.Empty))
				Until(game, () => Items().Length > 0);
			return game;
		}

		public static void Choose(TestGame game, int item) {
			game.Run("click \"" + List + "/Item(Clone)[" + item + "]\"", "frames 2", "click \"UI Root/Game Window/Window/Play Button\"");
		}

		public static string[] Items() {
			Transform list = Commands.Find(List).transform;
			return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponentInChildren<UILabel>().text).ToArray();
		}

		// Plays the island at that place of the list (0 "My iLand", 2 on: friends by name) until the player has spawned.
		public static TestGame Play(Server server, string user, int item) {
			TestGame game = Login(server, user);
			Choose(game, item);
			Until(game, () => GameObject.Find("Player") != null);
			game.Run("frames 10");
			return game;
		}

		public static string Chat() {
			return Commands.Find("NGUI/Chat Box/Container/Label").GetComponent<UILabel>().text;
		}

		public static string Alert() {
			GameObject alert = Commands.Find("UI Root/Alert Window");
			// Null while the alert window is hidden.
			return alert.activeInHierarchy ? alert.GetComponentInChildren<UILabel>().text : null;
		}

		// Back at the main menu with that alert.
		public static void Alerted(TestGame game, string text) {
			Until(game, () => Alert() != null);
			Assert.Equal(text, Alert());
			Assert.True(Commands.Find("UI Root/Main Menu").activeSelf);
		}
	}
}
