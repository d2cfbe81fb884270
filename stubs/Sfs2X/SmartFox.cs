// Stand-in for the SmartFoxServer 2X client API (Sfs2X): a small client over TCP to stubs/GameServer, events queued and raised in ProcessEvents.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X.Logging {
	public enum LogLevel { INFO }
}

namespace Sfs2X.Entities {
	public class User {
		public int Id { get; private set; }

		public User(int id) {
			Id = id;
		}
	}
}

namespace Sfs2X.Core {
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent {
		internal string type;
		public Dictionary<string, object> Params { get; private set; }

		internal BaseEvent(string type, Dictionary<string, object> parameters) {
			this.type = type;
			Params = parameters;
		}
	}

	public static class SFSEvent {
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string UDP_INIT = "udpInit";
	}
}

namespace Sfs2X.Requests {
	// A request is one message to the server: "c" names its kind.
	public abstract class Request {
		internal readonly SFSObject message = new SFSObject();

		internal Request(string kind) {
			message.PutUtfString("c", kind);
		}
	}

	public class LoginRequest : Request {
		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) : base("login") {
			message.PutUtfString("user", userName);
			message.PutUtfString("pass", password);
			message.PutUtfString("zone", zoneName);
			message.PutSFSObject("params", parameters);
		}
	}

	// useUDP: the stand-in sends every request over the TCP link.
	public class ExtensionRequest : Request {
		public ExtensionRequest(string extCmd, ISFSObject parameters, object room = null, bool useUDP = false) : base("ext") {
			message.PutUtfString("cmd", extCmd);
			message.PutSFSObject("params", parameters);
		}
	}
}

namespace Sfs2X {
	public class SmartFox {
		readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		readonly ConcurrentQueue<BaseEvent> events = new ConcurrentQueue<BaseEvent>();
		volatile TcpClient link;

		public bool IsConnected { get; private set; }
		public bool UdpInited { get; private set; }

		public void AddEventListener(string type, EventListenerDelegate listener) {
			if (!listeners.ContainsKey(type)) {
				listeners[type] = new List<EventListenerDelegate>();
			}
			listeners[type].Add(listener);
		}

		public void AddLogListener(LogLevel level, EventListenerDelegate listener) {
			AddEventListener("log" + level, listener);
		}

		public void RemoveAllEventListeners() {
			listeners.Clear();
		}

		// Raises the queued events on the caller's thread.
		public void ProcessEvents() {
			BaseEvent evt;
			while (events.TryDequeue(out evt)) {
				List<EventListenerDelegate> list;
				if (listeners.TryGetValue(evt.type, out list)) {
					foreach (var listener in list.ToArray()) listener(evt);
				}
			}
		}

		void Raise(string type, string key, object value, string key2 = null, object value2 = null) {
			var parameters = new Dictionary<string, object> { { key, value } };
			if (key2 != null) parameters[key2] = value2;
			events.Enqueue(new BaseEvent(type, parameters));
		}

		void Log(string message) {
			Raise("log" + LogLevel.INFO, "message", message);
		}

		public void Connect(string host, int port) {
			var tcp = new TcpClient();
			link = tcp;
			UdpInited = false;
			new Thread(() => Run(tcp, host, port)) { IsBackground = true }.Start();
		}

		void Run(TcpClient tcp, string host, int port) {
			try {
				tcp.Connect(host, port);
			} catch (SocketException e) {
				Log("Connection to " + host + ":" + port + " failed: " + e.Message);
				Raise(SFSEvent.CONNECTION, "success", false, "errorMessage", e.Message);
				return;
			}
			IsConnected = true;
			Log("Connected to " + host + ":" + port);
			Raise(SFSEvent.CONNECTION, "success", true);
			try {
				SFSObject message;
				while ((message = Wire.Read(tcp.GetStream())) != null) {
					Receive(message);
				}
			} catch (System.Exception e) when (e is System.IO.IOException || e is System.ObjectDisposedException) {
			}
			if (link == tcp) {
				IsConnected = false;
				link = null;
				Log("Connection lost");
				Raise(SFSEvent.CONNECTION_LOST, "reason", "unknown");
			}
		}

		void Receive(SFSObject message) {
			switch (message.GetUtfString("c")) {
				case "login":
					// A successful login here carries only errorMessage, unlike the SmartFoxServer
					// 2X client, whose LOGIN event carries the user and data.
					Raise(message.GetBool("ok") ? SFSEvent.LOGIN : SFSEvent.LOGIN_ERROR, "errorMessage", message.GetUtfString("error"));
					break;
				case "ext":
					Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", message.GetUtfString("cmd"), "params", message.GetSFSObject("params"));
					break;
				case "userExit":
					// Carries only the user; in the SmartFoxServer 2X client this event also
					// carries the room.
					Raise(SFSEvent.USER_EXIT_ROOM, "user", new User(message.GetInt("userId")));
					break;
				case "udpInit":
					UdpInited = true;
					Raise(SFSEvent.UDP_INIT, "success", true);
					break;
			}
		}

		// A request without a link is dropped; a broken link is reported by the reading thread.
		public void Send(Request request) {
			var tcp = link;
			if (tcp == null) {
				Log("Request dropped: not connected");
				return;
			}
			try {
				Wire.Write(tcp.GetStream(), request.message);
			} catch (System.Exception e) when (e is System.IO.IOException || e is System.ObjectDisposedException || e is System.InvalidOperationException) {
			}
		}

		// The stand-in's UDP link is the TCP one: the server confirms it there.
		public void InitUDP(string host, int port) {
			Send(new UdpInitRequest());
		}

		class UdpInitRequest : Request {
			public UdpInitRequest() : base("udpInit") {
			}
		}

		public void Disconnect() {
			var tcp = link;
			link = null;
			IsConnected = false;
			tcp?.Close();
			Raise(SFSEvent.CONNECTION_LOST, "reason", ClientDisconnectionReason.MANUAL);
		}
	}
}
