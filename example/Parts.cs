using System.Reflection;
using UnityEngine;

namespace Example {
	// What NGUI's inspector-wired event delegates do in the scenes: a click, a changed value or a submitted
	// input calls methods by name on a target script (directly, as EventDelegate does, even when it is inactive).
	public class Wire : MonoBehaviour {
		public MonoBehaviour target;
		public string[] onClick = new string[0];
		public string onChange;
		public string onSubmit;
		string last;

		void OnClick() {
			foreach (string method in onClick)
				Call(method);
		}

		void OnEnable() {
			if (last == null)
				last = Parts.Value(gameObject);
			else
				Changed();
		}

		void Update() {
			Changed();
			if (onSubmit != null && Input.GetKeyUp(KeyCode.Return) && GetComponent<UIInput>().isSelected)
				Call(onSubmit);
		}

		// NGUI raises onChange whenever the value changes, also when a script sets it.
		public void Changed() {
			string value = Parts.Value(gameObject);
			if (value == last)
				return;
			last = value;
			if (onChange != null)
				Call(onChange);
		}

		void Call(string method) {
			target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new System.Type[0], null).Invoke(target, null);
		}
	}

	// Small builders that the two scenes share.
	public static class Parts {
		public const int guiLayer = 8;
		public const int nguiLayer = 5;

		public static GameObject Make(string name, GameObject parent, bool active = true) {
			GameObject go = new GameObject(name);
			if (parent != null) {
				go.transform.parent = parent.transform;
				go.transform.localPosition = Vector3.zero;
				go.layer = parent.layer;
			}
			go.SetActive(active);
			return go;
		}

		public static GameObject Make(string name, GameObject parent, Vector3 localPosition) {
			GameObject go = Make(name, parent);
			go.transform.localPosition = localPosition;
			return go;
		}

		public static bool Exists(string rootName) {
			foreach (GameObject root in Host.roots)
				if (root.name == rootName)
					return true;
			return false;
		}

		public static UILabel Label(GameObject parent, string name, string text) {
			UILabel label = Make(name, parent).AddComponent<UILabel>();
			label.text = text;
			return label;
		}

		// A window: an inactive object with a "Window" child that has a "Title" label.
		public static GameObject Window(GameObject parent, string name, string title) {
			GameObject window = Make("Window", Make(name, parent, false));
			Label(window, "Title", title);
			return window;
		}

		public static GameObject Button(GameObject parent, string name, string text, MonoBehaviour target, params string[] onClick) {
			GameObject button = Make(name, parent);
			button.AddComponent<UISprite>();
			button.AddComponent<UIButton>();
			Label(button, "Label", text);
			if (target != null)
				Wire(button, target).onClick = onClick;
			return button;
		}

		public static Wire Wire(GameObject go, MonoBehaviour target) {
			Wire wire = go.AddComponent<Wire>();
			wire.target = target;
			return wire;
		}

		public static UIInput Input(GameObject parent, string name, MonoBehaviour target, string onChange) {
			GameObject go = Make(name, parent);
			UIInput input = go.AddComponent<UIInput>();
			Wire(go, target).onChange = onChange;
			return input;
		}

		// The value of an input, toggle or popup list (null when it has none).
		public static string Value(GameObject go) {
			UIInput input = go.GetComponent<UIInput>();
			UIToggle toggle = go.GetComponent<UIToggle>();
			UIPopupList popup = go.GetComponent<UIPopupList>();
			if (input != null)
				return input.value;
			if (toggle != null)
				return toggle.value.ToString();
			return popup != null ? popup.value : null;
		}

		public static Texture2D Blank(int size) {
			return new Texture2D(size, size);
		}

		public static Material Material() {
			return new Material(Shader.Find("Diffuse"));
		}

		// A box mesh and renderer of this size around the centre, and a box collider when asked.
		public static void Box(GameObject go, Vector3 center, Vector3 size, Material material, bool collider) {
			Vector3[] vertices = new Vector3[8];
			for (int i = 0; i < 8; i ++)
				vertices[i] = center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.triangles = new int[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
			go.AddComponent<MeshFilter>().mesh = mesh;
			go.AddComponent<MeshRenderer>().material = material;
			if (collider) {
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.center = center;
				box.size = size;
			}
		}
	}
}
