/*
 * Drives the example from text: Setup reads environment settings into Host and into the server
 * fields that the Disconnection scene's builder copies, registers both scene builders and starts
 * the host, and Run then handles one line at a time. Run sends Console to a buffer around Split
 * and Execute, so a command's printout, or its exception's message, comes back as a string.
 * Commands either feed input and frames to Host, or find an object by path from Host.roots and
 * then click, set, tap or print it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Example {
	// The example's commands, one a line (README): they feed the host's input and print what the scenes show.
	public static class Commands {
		/// <summary>
		/// Filled by Setup and copied into NetworkBehavior when the Disconnection scene is first
		/// built, so Setup has to run before that scene is built.
		/// </summary>
		public static string serverName;
		public static int serverPort;
		public static bool paced = true; // frames wait for real time (sockets and web requests need it)

		// Settings from the environment, the two scenes, and the first scene loaded.
		public static void Setup() {
			// A relative path resolves against the process's current directory; CreateDirectory
			// does nothing when the folder already exists.
			Host.dataPath = Path.GetFullPath(Setting("ILANDS_DATA", "data"));
			Directory.CreateDirectory(Host.dataPath);
			serverName = Setting("ILANDS_SERVER", "localhost");
			// A non-numeric ILANDS_SERVER_PORT makes int.Parse throw, and Setup runs outside Run's
			// error handling.
			serverPort = int.Parse(Setting("ILANDS_SERVER_PORT", "9933"));
			// Replaces Host.webHosts as a whole, so this is the only host name mapped.
			Host.webHosts = new Dictionary<string, string> { { "game.example", Setting("ILANDS_WEB", "localhost:8080") } };
			Host.RegisterScene("Disconnection", DisconnectionScene.Build);
			Host.RegisterScene("Game", GameScene.Build);
			// Called last, so both scene builders are registered before the host starts.
			Host.Start();
		}

		/// <summary>
		/// An empty variable counts as unset and also yields the fallback.
		/// </summary>
		static string Setting(string name, string fallback) {
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		// Runs one command line and returns what it printed (Debug.Log included).
		public static string Run(string line) {
			// The real output is kept so that the finally block restores it even when Execute
			// throws; otherwise Main's Console.Write would go into the discarded buffer.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try {
				Execute(Split(line));
			} catch (Exception e) {
				// Any failure, such as a missing word (ArgumentOutOfRangeException from the list),
				// a bad number or a path that matches nothing, becomes one error line and does not
				// end the program.
				Console.WriteLine("error: " + e.Message);
			} finally {
				Console.SetOut(console);
			}
			return output.ToString();
		}

		/// <summary>
		/// Splits on unquoted whitespace, and a double quote toggles quoting and is dropped: set
		/// Input "a b" gives set, Input and a b. An unclosed quote runs to the end of the line.
		/// </summary>
		static List<string> Split(string line) {
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char c in line) {
				if (c == '"') {
					quoted = !quoted;
					// Starting a builder on a quote is what lets "" produce an empty word.
					word = word ?? new StringBuilder();
				} else if (char.IsWhiteSpace(c) && !quoted) {
					if (word != null)
						words.Add(word.ToString());
					word = null;
				} else {
					word = (word ?? new StringBuilder()).Append(c);
				}
			}
			if (word != null)
				words.Add(word.ToString());
			return words;
		}

		static void Execute(List<string> words) {
			// Blank lines and lines whose first word starts with # print nothing.
			if (words.Count == 0 || words[0].StartsWith("#"))
				return;
			// The third word, or null when there is none; set with no value passes that null on to
			// Set.
			string arg = words.Count > 2 ? words[2] : null;
			switch (words[0]) {
				case "frames":
					Frames(int.Parse(words[1]));
					break;
				case "click":
					Click(Find(words[1]));
					break;
				case "set":
					Set(Find(words[1]), arg);
					break;
				case "tap":
					// With two numbers it taps those screen coordinates; with one word it taps the
					// screen point of the object at that path.
					Host.Tap(words.Count > 2 ? new Vector2(Number(words[1]), Number(arg)) : ScreenPoint(Find(words[1])));
					break;
				case "hold":
					Host.Hold(new Vector2(Number(words[1]), Number(arg)), int.Parse(words[3]));
					break;
				case "key":
					// KeyCode names match ignoring case, so key return and key Return are the
					// same; an unknown name makes Enum.Parse throw.
					Host.KeyUp((KeyCode) Enum.Parse(typeof(KeyCode), words[1], true));
					break;
				case "show":
					Show(Find(words[1]));
					break;
				case "block":
					Block(int.Parse(words[1]), int.Parse(arg), int.Parse(words[3]));
					break;
				default:
					Console.WriteLine("unknown command: " + words[0]);
					break;
			}
		}

		static float Number(string text) {
			// The invariant culture makes 1.5 parse the same whatever the machine's locale.
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		// Frames of 1/60 s, paced to at most 60 a second so that sockets and web requests can answer.
		static void Frames(int count) {
			Stopwatch clock = Stopwatch.StartNew();
			for (int i = 1; i <= count && !Host.quit; i ++) {
				Host.Frame();
				// Frame i is due i*1000/60 ms after the start: frame 3 is due at 50 ms, so if 20
				// ms have passed it sleeps 30. A late frame does not sleep, which lets later
				// frames catch up, and the loop ends early once Host.quit is set.
				int wait = i * 1000 / 60 - (int) clock.ElapsedMilliseconds;
				if (paced && wait > 0)
					Thread.Sleep(wait);
			}
		}

		// "A/B/C" from a root, inactive objects too; "Name[2]" is the third child of that name.
		public static GameObject Find(string path) {
			// Starts at null, which Children reads as the list of scene roots.
			Transform found = null;
			foreach (string part in path.Split('/')) {
				string name = part;
				int index = 0;
				int open = part.LastIndexOf('[');
				// Only a trailing [n] after a name is an index: Button[2] gives Button and index
				// 2, while [2] alone or Item[x] stays the literal name with index 0.
				if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
					name = part.Substring(0, open);
				// Each part searches only the children of the previous match, with no
				// backtracking: if the nth match lacks the next part, the lookup fails even when a
				// sibling of the same name has it.
				found = Child(found, name, index);
				if (found == null)
					throw new ArgumentException("nothing at " + path);
			}
			return found.gameObject;
		}

		static Transform Child(Transform parent, string name, int index) {
			foreach (Transform child in Children(parent))
				if (child.name == name && index-- == 0)
					return child;
			return null;
		}

		/// <summary>
		/// Transform.GetChild also lists inactive children, so Find and Show reach objects that are
		/// switched off.
		/// </summary>
		static List<Transform> Children(Transform parent) {
			List<Transform> children = new List<Transform>();
			if (parent == null) {
				foreach (GameObject root in Host.roots)
					children.Add(root.transform);
			} else {
				for (int i = 0; i < parent.childCount; i ++)
					children.Add(parent.GetChild(i));
			}
			return children;
		}

		// What NGUI does on a click: nothing for an inactive object or a disabled button.
		static void Click(GameObject go) {
			// The active check comes before the button check, so an inactive, disabled button
			// reports inactive; SendMessage calls OnClick on every script of the object that has
			// one, such as Wire.
			UIButton button = go.GetComponent<UIButton>();
			if (!go.activeInHierarchy)
				Console.WriteLine("not clicked: inactive");
			else if (button != null && !button.isEnabled)
				Console.WriteLine("not clicked: disabled");
			else
				go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		static void Set(GameObject go, string value) {
			if (!go.activeInHierarchy) {
				Console.WriteLine("not set: inactive");
				return;
			}
			// The first component found wins, in the order input, toggle, popup list; a toggle's
			// value must read as true or false for bool.Parse.
			if (go.GetComponent<UIInput>() != null)
				go.GetComponent<UIInput>().value = value;
			else if (go.GetComponent<UIToggle>() != null)
				go.GetComponent<UIToggle>().value = bool.Parse(value);
			else if (go.GetComponent<UIPopupList>() != null)
				go.GetComponent<UIPopupList>().value = value;
			else
				throw new ArgumentException(go.name + " has no input, toggle or popup list");
			// Calling Changed here runs the wired onChange within this command, without waiting
			// for the next frame's Update.
			Wire wire = go.GetComponent<Wire>();
			if (wire != null)
				wire.Changed();
		}

		// Where the object appears to the camera under its root (else the main camera): the centre of its bounds.
		static Vector2 ScreenPoint(GameObject go) {
			// The first camera anywhere under the object's root, such as GUI/Camera for an
			// item-bar object, otherwise the main camera.
			Camera camera = go.transform.root.GetComponentInChildren<Camera>() ?? Camera.main;
			Collider collider = go.GetComponentInChildren<Collider>();
			Renderer renderer = go.GetComponentInChildren<Renderer>();
			// Collider bounds first, then renderer bounds, then the bare position, each taken from
			// the first one found on the object or its children.
			Vector3 center = collider != null ? collider.bounds.center : renderer != null ? renderer.bounds.center : go.transform.position;
			// Dropping z, the distance from the camera, leaves the pixel coordinates.
			Vector3 point = camera.WorldToScreenPoint(center);
			return new Vector2(point.x, point.y);
		}

		static void Show(GameObject go) {
			// activeSelf true with activeInHierarchy false means the object is on but an ancestor
			// is off.
			string state = go.activeInHierarchy ? "active" : go.activeSelf ? "active, under an inactive parent" : "inactive";
			Console.WriteLine(go.name + ": " + state + ", position " + Vector(go.transform.position) + Details(go));
			ShowChildren(go.transform, "  ");
		}

		static void ShowChildren(Transform parent, string indent) {
			// Counts the earlier siblings of each name, so the printed [n] is the same index that
			// Find accepts.
			Dictionary<string, int> seen = new Dictionary<string, int>();
			List<Transform> children = Children(parent);
			foreach (Transform child in children) {
				int count;
				seen.TryGetValue(child.name, out count);
				seen[child.name] = count + 1;
				// Only names that repeat among siblings get an index, so a unique child prints
				// bare and Find can use the plain name.
				bool twin = children.FindAll(other => other.name == child.name).Count > 1;
				Console.WriteLine(indent + child.name + (twin ? "[" + count + "]" : "") + (child.gameObject.activeSelf ? "" : " (inactive)") + Details(child.gameObject));
				ShowChildren(child, indent + "  ");
			}
		}

		static string Details(GameObject go) {
			StringBuilder text = new StringBuilder();
			if (go.GetComponent<UILabel>() != null)
				text.Append(", label \"" + go.GetComponent<UILabel>().text + "\"");
			if (go.GetComponent<UIInput>() != null)
				text.Append(", input \"" + go.GetComponent<UIInput>().value + "\"");
			if (go.GetComponent<UIToggle>() != null)
				text.Append(", toggle " + go.GetComponent<UIToggle>().value);
			if (go.GetComponent<UIPopupList>() != null)
				text.Append(", popup " + go.GetComponent<UIPopupList>().value);
			if (go.GetComponent<BlockBehavior>() != null)
				text.Append(", block " + typeof(BlockBehavior).GetField("blockType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(go.GetComponent<BlockBehavior>()));
			UIButton button = go.GetComponent<UIButton>();
			if (button != null)
				text.Append(", button " + (button.isEnabled ? "enabled" : "disabled") + " " + button.state);
			return text.ToString();
		}

		static string Vector(Vector3 v) {
			// 0.## prints at most two decimals and no trailing zeros, so 1.50 shows as 1.5 and
			// 2.00 as 2.
			return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);
		}

		static void Block(int x, int y, int z) {
			World world = World.gameInstance;
			if (world == null)
				throw new InvalidOperationException("no world: the Game scene is not loaded");
			List<string> flags = new List<string>();
			// Tests every BlockFlag value in turn and keeps the ones set; none is printed when no
			// flag is set.
			foreach (BlockFlag flag in Enum.GetValues(typeof(BlockFlag)))
				if (world.HasBlockFlag(x, y, z, flag))
					flags.Add(flag.ToString());
			Console.WriteLine(string.Format("block {0} {1} {2}: {3}, flags {4}, sky light {5}, emission light {6}", x, y, z, world.GetBlockType(x, y, z),
				flags.Count > 0 ? string.Join(" ", flags) : "none", world.GetBlockLightLevel(x, y, z, BlockLightType.Sky), world.GetBlockLightLevel(x, y, z, BlockLightType.Emission)));
		}
	}
}
