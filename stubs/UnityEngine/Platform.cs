// Stand-in for Unity's engine (UnityEngine): Input, Time, Screen, Application, PlayerPrefs, WWW, Debug, Security and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public enum TouchPhase { Began, Stationary, Ended, Canceled }
	public enum KeyCode { Return = 13, Escape = 27 }

	public struct Touch {
		public Vector2 position;
		public TouchPhase phase;
	}

	// Touches and keys come from the host (Host.Tap, Host.Hold, Host.KeyUp), one phase a frame.
	public static class Input {
		sealed class Scripted { public Vector2 position; public TouchPhase[] phases; public int step; }
		static List<Scripted> scripted = new List<Scripted>();
		static Touch[] current = new Touch[0];
		static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysNext = new HashSet<KeyCode>();

		internal static void Script(Vector2 position, params TouchPhase[] phases) { scripted.Add(new Scripted { position = position, phases = phases }); }
		internal static void Advance() {
			List<Touch> list = new List<Touch>();
			foreach (Scripted s in scripted) {
				list.Add(new Touch { position = s.position, phase = s.phases[s.step++] });
			}
			scripted.RemoveAll(s => s.step >= s.phases.Length);
			current = list.ToArray();
			keysNow = keysNext;
			keysNext = new HashSet<KeyCode>();
		}
		internal static void Clear() { scripted.Clear(); current = new Touch[0]; keysNow.Clear(); keysNext.Clear(); }

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static bool GetKeyUp(KeyCode key) { return keysNow.Contains(key); }
	}

	/// <summary>
	/// Time is counted in frames at a fixed 60 a second rather than measured as in Unity. deltaTime
	/// is always 1/60 and time is frameCount / 60, so 120 frames give 2 seconds however long they
	/// really took.
	/// </summary>
	public static class Time {
		public static float deltaTime { get { return 1 / 60f; } }
		public static float time { get { return Host.frameCount / 60f; } }
		public static float timeSinceLevelLoad { get { return (Host.frameCount - Host.levelFrame) / 60f; } }
	}

	public static class Screen {
		public static int width { get { return Host.screenWidth; } }
		public static int height { get { return Host.screenHeight; } }
	}

	public static class Application {
		public static void LoadLevel(string name) { Host.LoadLevel(name); }
		public static void Quit() { Host.quit = true; }
		public static bool isWebPlayer { get { return false; } }
		public static string persistentDataPath { get { return Host.dataPath; } }
	}

	// Kept in a JSON file in Host.dataPath.
	public static class PlayerPrefs {
		internal static Dictionary<string, string> prefs;
		static string FilePath { get { return Path.Combine(Host.dataPath ?? "", "PlayerPrefs.json"); } }
		static Dictionary<string, string> Prefs {
			get {
				if (prefs == null)
					prefs = File.Exists(FilePath)
						? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return prefs;
			}
		}
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		/// <summary>
		/// Only this call writes the file; Unity also writes the preferences when the application
		/// quits.
		/// </summary>
		public static void Save() {
			if (!string.IsNullOrEmpty(Host.dataPath)) Directory.CreateDirectory(Host.dataPath);
			File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Prefs));
		}
	}

	// A real HTTP GET in the background; Host.webHosts sends a URL's host to an address on this machine, in plain HTTP (http or https).
	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		byte[] data = new byte[0];

		public WWW(string url) {
			string target = url;
			Uri uri;
			string address;
			if (Host.webHosts != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && Host.webHosts.TryGetValue(uri.Host, out address))
				target = "http://" + address + uri.PathAndQuery;
			task = Task.Run(async () => {
				// A failed request leaves bytes and text empty and reports no error, unlike
				// Unity's WWW, whose error property carries the failure.
				try {
					HttpResponseMessage response = await client.GetAsync(target);
					data = await response.Content.ReadAsByteArrayAsync();
				} catch (Exception) {
				}
			});
		}
		public bool isDone { get { return task.IsCompleted; } }
		public byte[] bytes { get { return isDone ? data : new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(data) : ""; } }
		public void LoadImageIntoTexture(Texture2D texture) { } // drawing only: the picture is not decoded
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// Errors and exceptions print to standard output just as Log does, with no level marked,
		/// whereas Unity logs them as errors.
		/// </summary>
		public static void LogError(object message) { Console.WriteLine(message); }
		public static void LogException(Exception exception) { Console.WriteLine(exception); }
	}

	public static class Security {
		// Nothing to prefetch: the game server needs no socket policy.
		public static bool PrefetchSocketPolicy(string ip, int atPort, int timeout = 3000) { return true; }
	}

	public static class SystemInfo {
		// Stable for this machine and user across runs.
		public static string deviceUniqueIdentifier {
			get {
				byte[] hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
