// Stand-in for Unity's engine (UnityEngine): the player loop, coroutines, cloning, scene loading, and the host's hooks (Host is not Unity's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float until;
		internal int frame;
		internal bool done, failed; // failed: ended by an exception, and whoever waits on it is never resumed
	}

	public static class Host {
		public static string dataPath;
		public static Dictionary<string, string> webHosts = new Dictionary<string, string>();
		public static int screenWidth = 960, screenHeight = 640;
		public static bool quit;

		internal static List<GameObject> sceneRoots = new List<GameObject>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<Collider> colliders = new List<Collider>();
		internal static List<Camera> cameras = new List<Camera>();
		internal static int frameCount, levelFrame;
		static List<MonoBehaviour> live = new List<MonoBehaviour>(), pendingStart = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<string> sceneNames = new List<string>();
		static List<Action> builders = new List<Action>();
		static bool started, building, quitSent;
		static int cloning, pendingLevel = -1;

		public static void RegisterScene(string name, Action build) { sceneNames.Add(name); builders.Add(build); }
		public static void Start() { started = true; Load(0, true); }

		/// <summary>
		/// FixedUpdate is sent exactly once a frame and LateUpdate never. Unity runs FixedUpdate on
		/// its fixed timestep, zero or several times a frame, and sends LateUpdate after coroutines
		/// resume.
		/// </summary>
		public static void Frame() {
			frameCount++;
			Input.Advance();
			RunStarts();
			Each("FixedUpdate");
			Each("Update");
			RunCoroutines();
			while (pendingDestroy.Count > 0) {
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			live.RemoveAll(mb => mb.destroyed);
			colliders.RemoveAll(c => c.destroyed);
			cameras.RemoveAll(c => c.destroyed);
			if (pendingLevel >= 0) Load(pendingLevel, false);
			if (quit) SendQuit();
		}

		public static void Reset() {
			if (started) SendQuit();
			foreach (GameObject root in sceneRoots.ToArray()) Walk(root, Kill, true);
			sceneRoots.Clear(); pendingDestroy.Clear(); colliders.Clear(); cameras.Clear();
			live.Clear(); pendingStart.Clear(); coroutines.Clear(); sceneNames.Clear(); builders.Clear();
			started = building = quit = quitSent = false;
			cloning = 0; pendingLevel = -1; frameCount = levelFrame = 0;
			Input.Clear();
			PlayerPrefs.prefs = null;
		}

		public static void Tap(Vector2 screenPoint) { Input.Script(screenPoint, TouchPhase.Began, TouchPhase.Ended); }
		public static void Hold(Vector2 screenPoint, int frames) {
			TouchPhase[] phases = new TouchPhase[frames + 2];
			for (int i = 1; i <= frames; i++) phases[i] = TouchPhase.Stationary;
			phases[frames + 1] = TouchPhase.Canceled;
			Input.Script(screenPoint, phases);
		}
		public static void KeyUp(KeyCode key) { Input.keysNext.Add(key); }

		public static IEnumerable<GameObject> roots { get { return sceneRoots.ToArray(); } }

		// Takes an object tree out of the scene: a prefab asset that Instantiate copies.
		public static GameObject Asset(GameObject gameObject) {
			Transform t = gameObject.transform;
			if (t.parentT != null) { t.parentT.children.Remove(t); t.parentT = null; }
			sceneRoots.Remove(gameObject);
			gameObject.asset = true;
			Walk(gameObject, go => {
				foreach (Component c in go.components) {
					colliders.Remove(c as Collider); cameras.Remove(c as Camera);
					live.Remove(c as MonoBehaviour); pendingStart.Remove(c as MonoBehaviour);
				}
			}, true);
			return gameObject;
		}

		// ---- scenes
		internal static void LoadLevel(string name) { LoadLevel(sceneNames.IndexOf(name)); }
		internal static void LoadLevel(int index) {
			if (index >= 0 && index < builders.Count) pendingLevel = index;
			else Debug.LogError("Level couldn't be loaded because it has not been added to the build settings.");
		}

		static void Load(int index, bool first) {
			foreach (GameObject root in sceneRoots.ToArray()) if (!root.keep) DestroyNow(root);
			pendingLevel = -1;
			levelFrame = frameCount;
			building = true;
			try { builders[index](); } finally { building = false; }
			foreach (GameObject root in sceneRoots.ToArray()) Awaken(root);
			if (!first)
				foreach (MonoBehaviour mb in live.ToArray())
					if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnLevelWasLoaded", index, true);
		}

		/// <summary>
		/// Quitting sends OnApplicationQuit and OnDisable but never OnDestroy, which Unity sends
		/// after them.
		/// </summary>
		static void SendQuit() {
			if (quitSent) return;
			quitSent = true;
			foreach (MonoBehaviour mb in live.ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationQuit", null, false);
			foreach (MonoBehaviour mb in live.ToArray()) if (!mb.destroyed && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable", null, false); }
		}

		// ---- player loop
		static bool Deferred(GameObject go) { return !started || building || cloning > 0 || go.destroyed || go.transform.root.gameObject.asset; }

		internal static void Added(Component c) {
			if (c.go.transform.root.gameObject.asset) return;
			if (c is Collider col) colliders.Add(col);
			if (c is Camera cam) cameras.Add(cam);
			if (c is MonoBehaviour mb && !Deferred(c.go) && c.go.activeInHierarchy) Wake(mb);
		}

		internal static void ActiveChanged(GameObject go) {
			if (Deferred(go)) return;
			if (go.activeInHierarchy) Awaken(go);
			else {
				Sleep(go);
				foreach (Coroutine c in coroutines) if (!c.owner.go.activeInHierarchy) c.done = true;
			}
		}

		static void Awaken(GameObject go) {
			if (go.destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
			foreach (Transform t in go.transform.children.ToArray()) Awaken(t.go);
		}

		static void Wake(MonoBehaviour mb) {
			if (!mb.awoken) {
				mb.awoken = true;
				live.Add(mb);
				pendingStart.Add(mb);
				Call(mb, "Awake", null, false);
			}
			if (mb.on && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy) {
				mb.onEnabled = true;
				Call(mb, "OnEnable", null, false);
			}
		}

		static void Sleep(GameObject go) {
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable", null, false); }
			foreach (Transform t in go.transform.children.ToArray()) Sleep(t.go);
		}

		static void RunStarts() {
			bool any = true;
			while (any && pendingStart.Count > 0) {
				any = false;
				MonoBehaviour[] list = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour mb in list) {
					if (mb.destroyed) continue;
					if (!mb.isActiveAndEnabled) { pendingStart.Add(mb); continue; }
					mb.started = any = true;
					Call(mb, "Start", null, false);
				}
			}
		}

		static void Each(string message) {
			foreach (MonoBehaviour mb in live.ToArray())
				if (mb.started && mb.on && !mb.destroyed && Methods(mb.GetType(), message).Length > 0 && mb.go.activeInHierarchy)
					Call(mb, message, null, false);
		}

		internal static void Walk(GameObject go, Action<GameObject> action, bool includeInactive) {
			if (!includeInactive && !go.active) return;
			action(go);
			foreach (Transform t in go.transform.children.ToArray()) Walk(t.go, action, includeInactive);
		}

		internal static bool PathEndsWith(Transform t, string[] parts, bool rooted) {
			for (int i = parts.Length - 1; i >= 0; i--) {
				if (ReferenceEquals(t, null) || t.go.name != parts[i]) return false;
				t = t.parentT;
			}
			return !rooted || ReferenceEquals(t, null);
		}

		// ---- messages by name: private methods too, the most derived first, 0 or 1 argument
		static Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name) {
			MethodInfo[] found;
			if (methods.TryGetValue((type, name), out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1) list.Add(m);
			return methods[(type, name)] = list.ToArray();
		}

		internal static bool Call(MonoBehaviour mb, string name, object value, bool hasArg) {
			MethodInfo pick = null;
			foreach (MethodInfo m in Methods(mb.GetType(), name)) {
				ParameterInfo[] ps = m.GetParameters();
				bool fits = ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value));
				if (hasArg && value != null ? fits : ps.Length == 0) { pick = m; break; }
				if (pick == null && (ps.Length == 0 || fits || !hasArg)) pick = m;
			}
			if (pick == null) return false;
			object[] args = null;
			if (pick.GetParameters().Length == 1) {
				Type pt = pick.GetParameters()[0].ParameterType;
				args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try {
				if (pick.Invoke(mb, args) is IEnumerator routine) StartCoroutine(mb, routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			Step(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}

		static void Step(Coroutine c) {
			try {
				if (!c.routine.MoveNext()) { c.done = true; return; }
			} catch (Exception e) {
				Debug.LogException(e);
				c.done = c.failed = true;
				return;
			}
			c.wait = c.routine.Current;
			c.frame = frameCount;
			if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds - 0.0001f;
		}

		static void RunCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || c.frame == frameCount) continue;
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
				object w = c.wait;
				if (w is Coroutine waited && waited.failed) { c.done = c.failed = true; continue; }
				bool ready = w is WaitForSeconds ? Time.time >= c.until : w is WWW www ? www.isDone : w is Coroutine inner ? inner.done : true;
				if (ready) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- destruction
		internal static void DestroyNow(Object o) {
			// A destroyed object is only marked and detached, and no OnDestroy is sent, unlike
			// Unity. A Transform passed on its own is silently left alone, where Unity logs an
			// error.
			if (o.destroyed) return;
			if (o is GameObject go) {
				if (go.activeInHierarchy && !Deferred(go)) Sleep(go);
				Transform t = go.transform;
				if (t.parentT != null) t.parentT.children.Remove(t); else sceneRoots.Remove(go);
				Walk(go, Kill, true);
			} else if (o is Component c && !(c is Transform)) {
				if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable", null, false); }
				c.go.components.Remove(c);
				c.destroyed = true;
			} else if (!(o is Component)) {
				o.destroyed = true;
			}
		}

		static void Kill(GameObject go) {
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
		}

		// ---- Instantiate: a copy of the tree with fresh components and their serialized fields
		internal static Object Clone(Object original, Vector3? position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			cloning++;
			GameObject copy;
			try {
				copy = CopyTree(source, null, map, scripts);
				foreach (MonoBehaviour mb in scripts) CopyFields(mb, (MonoBehaviour)map[mb], map);
			} finally { cloning--; }
			copy.name = source.name + "(Clone)";
			if (position.HasValue) {
				copy.transform.localPosition = position.Value;
				copy.transform.localRotation = rotation;
			}
			if (!Deferred(copy)) Awaken(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<MonoBehaviour> scripts) {
			GameObject go = new GameObject(source.name);
			if (parent != null) {
				sceneRoots.Remove(go);
				go.transform.parentT = parent;
				parent.children.Add(go.transform);
			}
			go.active = source.active;
			go.tag = source.tag;
			go.layer = source.layer;
			Transform st = source.transform;
			go.transform.localPosition = st.localPosition;
			go.transform.localRotation = st.localRotation;
			go.transform.localScale = st.localScale;
			map[source] = go;
			map[st] = go.transform;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component n;
				if (c is MonoBehaviour mb) {
					n = (Component)Activator.CreateInstance(c.GetType(), true);
					((Behaviour)n).on = mb.on;
					scripts.Add(mb);
				} else {
					n = c.Copy();
					n.destroyed = false;
				}
				n.go = go;
				go.components.Add(n);
				map[c] = n;
				Added(n);
			}
			foreach (Transform child in st.children) CopyTree(child.go, go.transform, map, scripts);
			return go;
		}

		/// <summary>
		/// Only public fields are copied, unlike Unity's Instantiate, which also copies private
		/// fields marked SerializeField.
		/// </summary>
		static void CopyFields(MonoBehaviour from, MonoBehaviour to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || !Serialized(f.FieldType)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		static bool Serialized(Type t) {
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
		}

		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static object Remap(object v, Dictionary<Object, Object> map) {
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			if (v is Array a) {
				Array b = (Array)a.Clone();
				for (int i = 0; i < b.Length; i++) b.SetValue(Remap(a.GetValue(i), map), i);
				return b;
			}
			if (v is IList list) {
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) n.Add(Remap(e, map));
				return n;
			}
			// An instance of a serializable class is copied shallowly, so references inside it are
			// shared and Objects in it still point at the original tree. Unity copies such data
			// deeply and redirects those references into the clone.
			return memberwise.Invoke(v, null);
		}
	}
}
