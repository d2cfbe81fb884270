// Stand-in for the game's SmartFoxServer 2X zone and room extension: logins, a room per island owner, relays, and the edits kept for later joiners.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Facebook;
using Sfs2X.Entities.Data;

namespace GameServer {
	public partial class Server {
		class Account {
			public string id, token, password;
			public bool permission;
		}

		class Session {
			public TcpClient tcp;
			public int id, seen;
			public string user, displayName;
			public Room room;
			public bool spawned, permissionSent;
			public ISFSObject transform;
		}

		class Room {
			public string owner;
			public int seed;
			public List<KeyValuePair<string, ISFSObject>> edits = new List<KeyValuePair<string, ISFSObject>>();
			public List<Session> members = new List<Session>();
		}

		readonly object gate = new object();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		readonly List<Session> sessions = new List<Session>();
		TcpListener listener;
		Timer clock;
		int lastUserId;

		public int Port { get; private set; }
		public int WebPort { get; private set; }

		// Port 0: a free port.
		public void Start(int port, int webPort) {
			foreach (var user in FacebookUsers.Load().Values) {
				var id = (string) user["id"];
				accounts[id] = new Account { id = id, token = (string) user["access_token"], password = Guid.NewGuid().ToString("N") };
			}
			listener = Listen(port, Serve);
			Port = ((IPEndPoint) listener.LocalEndpoint).Port;
			web = Listen(webPort, Answer);
			WebPort = ((IPEndPoint) web.LocalEndpoint).Port;
			clock = new Timer(_ => {
				lock (gate) foreach (var session in sessions) if (session.spawned) SendTime(session);
			}, null, 60000, 60000);
		}

		public void Stop() {
			clock.Dispose();
			listener.Stop();
			web.Stop();
			lock (gate) foreach (var session in sessions) session.tcp.Close();
		}

		static TcpListener Listen(int port, Action<TcpClient> serve) {
			var tcpListener = new TcpListener(IPAddress.Loopback, port);
			tcpListener.Start();
			new Thread(() => {
				try {
					while (true) {
						var tcp = tcpListener.AcceptTcpClient();
						new Thread(() => serve(tcp)) { IsBackground = true }.Start();
					}
				} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
				}
			}) { IsBackground = true }.Start();
			return tcpListener;
		}

		void Serve(TcpClient tcp) {
			var session = new Session { tcp = tcp };
			lock (gate) sessions.Add(session);
			try {
				SFSObject message;
				while ((message = Wire.Read(tcp.GetStream())) != null) {
					lock (gate) Handle(session, message);
				}
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
			}
			lock (gate) {
				Leave(session);
				sessions.Remove(session);
			}
			tcp.Close();
		}

		static SFSObject Message(string kind) {
			var message = new SFSObject();
			message.PutUtfString("c", kind);
			return message;
		}

		static void Send(Session session, SFSObject message) {
			try {
				Wire.Write(session.tcp.GetStream(), message);
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) {
			}
		}

		static void Reply(Session session, string cmd, ISFSObject data) {
			var message = Message("ext");
			message.PutUtfString("cmd", cmd);
			message.PutSFSObject("params", data);
			Send(session, message);
		}

		// To every other player of the session's room who is in the game (has spawned).
		static void Others(Session session, string cmd, ISFSObject data) {
			foreach (var other in session.room.members) {
				if (other != session && other.spawned) Reply(other, cmd, data);
			}
		}

		static SFSObject From(Session session) {
			var data = new SFSObject();
			data.PutInt("userId", session.id);
			return data;
		}

		static SFSObject Player(Session session) {
			var data = From(session);
			data.PutUtfString("displayName", session.displayName);
			data.PutSFSObject("transform", session.transform);
			return data;
		}

		static SFSObject Permission(bool permission) {
			var data = new SFSObject();
			data.PutBool("permission", permission);
			return data;
		}

		static void SendTime(Session session) {
			var data = new SFSObject();
			data.PutLong("time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			Reply(session, "serverTime", data);
		}

		void Handle(Session session, SFSObject message) {
			switch (message.GetUtfString("c")) {
				case "login":
					Account account;
					var ok = accounts.TryGetValue(message.GetUtfString("user"), out account) && account.password == message.GetUtfString("pass");
					if (ok) {
						session.user = account.id;
						session.id = ++lastUserId;
						session.displayName = message.GetSFSObject("params").GetUtfString("displayName");
					}
					var answer = Message("login");
					answer.PutBool("ok", ok);
					answer.PutUtfString("error", ok ? string.Empty : "Wrong user name or password.");
					Send(session, answer);
					break;
				case "udpInit":
					Send(session, Message("udpInit"));
					break;
				case "ext":
					if (session.user != null) Extension(session, message.GetUtfString("cmd"), message.GetSFSObject("params"));
					break;
			}
		}

		void Extension(Session session, string cmd, ISFSObject data) {
			if (cmd == "joinRoom") {
				JoinRoom(session, data.GetUtfString("roomName"));
			} else if (session.room == null) {
				return;
			}
			switch (cmd) {
				case "spawnPlayer":
					Spawn(session, data.GetSFSObject("transform"));
					break;
				case "sendTransform":
					session.transform = data.GetSFSObject("transform");
					var moved = From(session);
					moved.PutSFSObject("transform", session.transform);
					Others(session, "sendTransform", moved);
					break;
				case "mineBlock":
					var block = data.GetSFSObject("block");
					block.PutByte("blockType", data.GetByte("fillType"));
					Edit(session, "removeBlock", block);
					break;
				case "buildBlock":
					Edit(session, "addBlock", data.GetSFSObject("block"));
					break;
				case "sendChat":
					var chat = From(session);
					chat.PutUtfString("message", data.GetUtfString("message"));
					Others(session, "sendChat", chat);
					break;
				case "setPermission":
					if (session.user == session.room.owner) SetPermission(session.user, data.GetBool("permission"));
					break;
			}
		}

		void JoinRoom(Session session, string owner) {
			Leave(session);
			var answer = new SFSObject();
			answer.PutBool("success", accounts.ContainsKey(owner));
			if (accounts.ContainsKey(owner)) {
				Room room;
				if (!rooms.TryGetValue(owner, out room)) {
					rooms[owner] = room = new Room { owner = owner, seed = Random.Shared.Next() };
				}
				room.members.Add(session);
				session.room = room;
				session.seen = room.edits.Count;
				session.permissionSent = accounts[owner].permission;
				var worldData = new SFSArray();
				foreach (var edit in room.edits) worldData.AddSFSObject(edit.Value);
				answer.PutInt("worldSeed", room.seed);
				answer.PutSFSArray("worldData", worldData);
				answer.PutBool("permission", session.permissionSent);
			}
			Reply(session, "joinRoom", answer);
		}

		// The player is in the game: meet the others, catch up with what changed while loading, and get the time.
		void Spawn(Session session, ISFSObject transform) {
			session.transform = transform;
			Others(session, "spawnPlayer", Player(session));
			foreach (var other in session.room.members) {
				if (other != session && other.spawned) Reply(session, "spawnPlayer", Player(other));
			}
			session.spawned = true;
			var edits = session.room.edits;
			for (; session.seen < edits.Count; session.seen++) Reply(session, edits[session.seen].Key, edits[session.seen].Value);
			var permission = accounts[session.room.owner].permission;
			if (permission != session.permissionSent) Reply(session, "setPermission", Permission(permission));
			SendTime(session);
		}

		void Edit(Session session, string cmd, ISFSObject block) {
			session.room.edits.Add(new KeyValuePair<string, ISFSObject>(cmd, block));
			Others(session, cmd, block);
		}

		// The owner's setting, told to the players in the owner's room.
		void SetPermission(string owner, bool permission) {
			accounts[owner].permission = permission;
			Room room;
			if (rooms.TryGetValue(owner, out room)) {
				foreach (var member in room.members) {
					if (member.spawned && member.user != owner) Reply(member, "setPermission", Permission(permission));
				}
			}
		}

		void Leave(Session session) {
			if (session.room == null) {
				return;
			}
			session.room.members.Remove(session);
			if (session.spawned) {
				var exit = Message("userExit");
				exit.PutInt("userId", session.id);
				foreach (var other in session.room.members) {
					if (other.spawned) Send(other, exit);
				}
			}
			session.room = null;
			session.spawned = false;
		}
	}
}
