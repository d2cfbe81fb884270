// Stand-in for Unity's engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object {
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Host.Clone(original, null, default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Host.Clone(original, position, rotation); }
		public static void Destroy(Object obj) { if (obj) Host.pendingDestroy.Add(obj); }
		public static void DontDestroyOnLoad(Object target) {
			// This stub marks the root of the target's hierarchy to be kept even when the target
			// sits under a parent, unlike Unity, which honours DontDestroyOnLoad only for root
			// GameObjects and logs a warning otherwise.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}
	}

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true, keep, asset;
		public Transform transform;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Host.sceneRoots.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = transform; !ReferenceEquals(t, null); t = t.parentT) if (!t.go.active) return false;
				return true;
			}
		}
		public void SetActive(bool value) {
			if (value == active) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Host.ActiveChanged(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			c.Added();
			Host.Added(c);
			return c;
		}

		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
		public Component GetComponent(Type type) {
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponentInChildren<T>() where T : class {
			if (!activeInHierarchy) return null;
			T c = GetComponent<T>();
			if (c != null) return c;
			foreach (Transform child in transform.children) {
				c = child.gameObject.GetComponentInChildren<T>();
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() where T : class {
			for (Transform t = transform; t != null; t = t.parent) {
				T c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : null;
				if (c != null) return c;
			}
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) received |= Host.Call(mb, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public static GameObject Find(string name) {
			string[] parts = name.TrimStart('/').Split('/');
			bool rooted = name.StartsWith("/");
			GameObject found = null;
			foreach (GameObject root in Host.sceneRoots.ToArray()) {
				Host.Walk(root, go => {
					if (found == null && go.name == parts[parts.Length - 1] && Host.PathEndsWith(go.transform, parts, rooted)) found = go;
				}, false);
				if (found != null) break;
			}
			return found;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws a UnityException.
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in Host.sceneRoots.ToArray()) Host.Walk(root, go => { if (go.tag == tag) list.Add(go); }, false);
			return list.ToArray();
		}
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public virtual Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return go.GetComponentInChildren<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
		internal virtual void Added() { }
		internal virtual void Cloned() { }
		internal Component Copy() { Component c = (Component)MemberwiseClone(); c.Cloned(); return c; }
	}

	public class Behaviour : Component {
		internal bool on = true;
		public bool isActiveAndEnabled { get { return on && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, onEnabled;
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
	}

	public sealed class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public override Transform transform { get { return this; } }
		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(lp, lr, ls);
				return parentT == null ? m : parentT.localToWorldMatrix * m;
			}
		}

		public Vector3 TransformPoint(Vector3 p) {
			p = lp + lr * Vector3.Scale(p, ls);
			return parentT == null ? p : parentT.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			p = Quaternion.Inverse(lr) * (p - lp);
			return new Vector3(p.x / ls.x, p.y / ls.y, p.z / ls.z);
		}
		public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position); }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentT) return;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this); else Host.sceneRoots.Remove(go);
			parentT = p;
			if (p != null) p.children.Add(this); else if (!go.asset) Host.sceneRoots.Add(go);
			if (worldPositionStays) {
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
			}
			if (was != go.activeInHierarchy) Host.ActiveChanged(go);
		}
		internal bool IsUnder(Transform t) {
			for (Transform x = this; !ReferenceEquals(x, null); x = x.parentT) if (ReferenceEquals(x, t)) return true;
			return false;
		}
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }
		/// <summary>
		/// Enumerates a copy of the child list taken at the call, so children added or removed
		/// during the loop do not change it, unlike Unity, whose enumerator reads the live children
		/// by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
