// Stand-in for Unity's engine (UnityEngine): colliders, raycasts, CharacterController and Camera.
using System.Collections.Generic;

namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public struct LayerMask {
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>
		/// Only the built-in layer names are known here, so a layer name defined in the project
		/// gives -1, unlike Unity, which returns that layer's index.
		/// </summary>
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(builtIn, layerName); }
	}

	public static class Physics {
		/// <summary>
		/// The default mask of -1 includes the Ignore Raycast layer, unlike Unity, whose default
		/// raycast mask leaves that layer out.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = -1) {
			hitInfo = new RaycastHit { distance = distance };
			bool any = false;
			List<KeyValuePair<float, Collider>> near = new List<KeyValuePair<float, Collider>>();
			foreach (Collider c in Host.colliders) {
				float t; int axis;
				// CharacterControllers are never hit in this stub, unlike Unity, where a
				// CharacterController is a collider that raycasts can hit.
				if (!c.Usable || c is CharacterController || (layerMask & (1 << c.go.layer)) == 0) continue;
				if (BoxCollider.Slab(c.bounds, ray.origin, ray.direction, out t, out axis) && t < distance) near.Add(new KeyValuePair<float, Collider>(t, c));
			}
			near.Sort((a, b) => a.Key.CompareTo(b.Key));
			foreach (KeyValuePair<float, Collider> n in near) {
				if (n.Key >= hitInfo.distance) break;
				any |= n.Value.Hit(ray, ref hitInfo);
			}
			if (!any) hitInfo = new RaycastHit();
			return any;
		}
	}

	public class Collider : Component {
		public bool enabled = true;
		internal bool Usable { get { return enabled && !destroyed && go.activeInHierarchy; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		// Replaces hit when this collider is hit nearer than hit.distance.
		internal virtual bool Hit(Ray ray, ref RaycastHit hit) { return false; }
		// World boxes of this collider's parts inside region (what a CharacterController stops at).
		internal virtual void Boxes(Bounds region, List<Bounds> boxes) { }
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return new Bounds(center, size).Transformed(transform.localToWorldMatrix); } }
		internal override void Added() {
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0) {
				center = filter.sharedMesh.bounds.center;
				size = filter.sharedMesh.bounds.size;
			}
		}
		internal override bool Hit(Ray ray, ref RaycastHit hit) {
			float t; int axis;
			Bounds b = bounds;
			if (!Slab(b, ray.origin, ray.direction, out t, out axis) || t < 0 || t >= hit.distance) return false;
			hit = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = this };
			return true;
		}
		internal override void Boxes(Bounds region, List<Bounds> boxes) { boxes.Add(bounds); }

		// Entry distance of a ray into a box (negative: starts inside) and the axis of the face entered.
		internal static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tmin, out int axis) {
			Vector3 lo = b.min, hi = b.max;
			float tmax = float.PositiveInfinity;
			tmin = float.NegativeInfinity;
			axis = 0;
			for (int i = 0; i < 3; i++) {
				if (d[i] > -1e-9f && d[i] < 1e-9f) {
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
			}
			return tmin <= tmax && tmax >= 0;
		}
	}

	public class MeshCollider : Collider {
		Mesh mesh;
		Vector3[] local = new Vector3[0], world;
		int[] tris = new int[0];
		Bounds localBounds;
		Matrix4x4 matrix;
		// Unity cooks the mesh when it is assigned: later edits of the mesh need a new assignment.
		public Mesh sharedMesh {
			get { return mesh; }
			set {
				mesh = value;
				local = value != null ? value.verts : new Vector3[0];
				tris = value != null ? value.tris : new int[0];
				localBounds = value != null ? value.bounds : new Bounds();
				world = null;
			}
		}
		internal override void Added() { MeshFilter f = GetComponent<MeshFilter>(); if (f != null) sharedMesh = f.sharedMesh; }
		internal override void Cloned() { world = null; }
		public override Bounds bounds { get { return localBounds.Transformed(transform.localToWorldMatrix); } }

		Vector3[] World() {
			Matrix4x4 m = transform.localToWorldMatrix;
			if (world == null || !m.Same(matrix)) {
				matrix = m;
				world = new Vector3[local.Length];
				for (int i = 0; i < local.Length; i++) world[i] = m.MultiplyPoint3x4(local[i]);
			}
			return world;
		}

		internal override bool Hit(Ray ray, ref RaycastHit hit) {
			float t0; int axis;
			if (tris.Length == 0 || !BoxCollider.Slab(bounds, ray.origin, ray.direction, out t0, out axis) || t0 >= hit.distance) return false;
			Vector3[] v = World();
			Vector3 o = ray.origin, d = ray.direction;
			bool found = false;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				// Triangles are hit from either side here because only a near-zero determinant is
				// skipped, unlike Unity, whose raycasts against a MeshCollider skip back faces by
				// default.
				if (det > -1e-9f && det < 1e-9f) continue;
				float inv = 1 / det;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) * inv;
				if (w < 0 || u + w > 1) continue;
				float t = Vector3.Dot(e2, q) * inv;
				if (t < 0 || t >= hit.distance) continue;
				hit = new RaycastHit { point = o + d * t, distance = t, collider = this };
				found = true;
			}
			return found;
		}

		internal override void Boxes(Bounds region, List<Bounds> boxes) {
			Vector3[] v = World();
			Vector3 lo = region.min, hi = region.max;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				Vector3 mn = Vector3.Min(a, Vector3.Min(b, c)), mx = Vector3.Max(a, Vector3.Max(b, c));
				if (mx.x < lo.x || mn.x > hi.x || mx.y < lo.y || mn.y > hi.y || mx.z < lo.z || mn.z > hi.z) continue;
				Bounds box = new Bounds();
				box.SetMinMax(mn, mx);
				boxes.Add(box);
			}
		}
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class ControllerColliderHit {
		public Collider collider;
		public Vector3 point, normal;
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	// Moves as a box of its radius and height, axis by axis (up/down first), stopping at the boxes of collider triangles.
	public class CharacterController : Collider {
		public float radius = 0.5f, height = 2;
		public Vector3 center;
		const float gap = 0.001f, eps = 0.0001f;
		readonly List<Bounds> boxes = new List<Bounds>();
		readonly List<Collider> owners = new List<Collider>();

		public override Bounds bounds {
			get { return new Bounds(transform.position + center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2)); }
		}

		public CollisionFlags Move(Vector3 motion) {
			Bounds box = bounds, region = box;
			region.Encapsulate(box.min + motion);
			region.Encapsulate(box.max + motion);
			region.extents += Vector3.one * 0.1f;
			boxes.Clear(); owners.Clear();
			foreach (Collider c in Host.colliders) {
				if (!c.Usable || c is CharacterController || c.transform.IsUnder(transform) || !c.bounds.Intersects(region)) continue;
				c.Boxes(region, boxes);
				while (owners.Count < boxes.Count) owners.Add(c);
			}
			CollisionFlags flags = CollisionFlags.None;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			foreach (int axis in new[] { 1, 0, 2 }) {
				float d = motion[axis];
				if (d == 0) continue;
				Vector3 lo = box.min, hi = box.max;
				int hitIndex = -1;
				for (int i = 0; i < boxes.Count; i++) {
					Vector3 bl = boxes[i].min, bh = boxes[i].max;
					bool overlap = true;
					for (int k = 0; k < 3; k++)
						if (k != axis && (bh[k] <= lo[k] + eps || bl[k] >= hi[k] - eps)) overlap = false;
					if (!overlap) continue;
					if (d > 0 && bl[axis] >= hi[axis] - eps && bl[axis] - hi[axis] - gap < d) { d = Mathf.Max(bl[axis] - hi[axis] - gap, 0); hitIndex = i; }
					else if (d < 0 && bh[axis] <= lo[axis] + eps && bh[axis] - lo[axis] + gap > d) { d = Mathf.Min(bh[axis] - lo[axis] + gap, 0); hitIndex = i; }
				}
				Vector3 step = Vector3.zero;
				step[axis] = d;
				box.center += step;
				if (hitIndex < 0) continue;
				Vector3 normal = Vector3.zero;
				normal[axis] = motion[axis] > 0 ? -1 : 1;
				flags |= axis != 1 ? CollisionFlags.Sides : motion[axis] < 0 ? CollisionFlags.Below : CollisionFlags.Above;
				hits.Add(new ControllerColliderHit {
					collider = owners[hitIndex], normal = normal,
					point = box.center - Vector3.Scale(normal, box.extents)
				});
			}
			transform.position = box.center - center;
			foreach (ControllerColliderHit hit in hits) SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
			return flags;
		}
	}

	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Camera : Behaviour {
		public float fieldOfView = 60, nearClipPlane = 0.3f, orthographicSize = 5, depth;
		public bool orthographic;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera[] allCameras { get { return Host.cameras.FindAll(c => !c.destroyed && c.isActiveAndEnabled).ToArray(); } }
		public static Camera main { get { foreach (Camera c in allCameras) if (c.tag == "MainCamera") return c; return null; } }

		Vector3 View(Vector3 screen) {
			float x = screen.x / Screen.width * 2 - 1, y = screen.y / Screen.height * 2 - 1;
			if (orthographic) return new Vector3(x * orthographicSize * aspect, y * orthographicSize, 1);
			float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector3(x * tan * aspect, y * tan, 1);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 v = View(position);
			Quaternion r = transform.rotation;
			if (orthographic) return new Ray(transform.position + r * new Vector3(v.x, v.y, nearClipPlane), r * Vector3.forward);
			return new Ray(transform.position + r * (v * nearClipPlane), r * v);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector3 scale = orthographic ? View(new Vector3(Screen.width, Screen.height)) : View(new Vector3(Screen.width, Screen.height)) * p.z;
			return new Vector3((p.x / scale.x + 1) / 2 * Screen.width, (p.y / scale.y + 1) / 2 * Screen.height, p.z);
		}
	}
}
