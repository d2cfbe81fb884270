// Stand-in for Unity's engine (UnityEngine): Mesh, textures, materials, shaders, renderers, TextMesh and RenderSettings (drawing only keeps values).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGBA32 = 4, DXT1 = 10 }

	public struct CombineInstance {
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public sealed class Mesh : Object {
		internal Vector3[] verts = new Vector3[0];
		internal int[] tris = new int[0];
		internal Vector2[] uvs = new Vector2[0];
		internal Color[] cols = new Color[0];
		Bounds box;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value ?? new Vector3[0]; RecalculateBounds(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = value ?? new int[0]; } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value ?? new Vector2[0]; } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = value ?? new Color[0]; } }
		public int vertexCount { get { return verts.Length; } }
		public Bounds bounds { get { return box; } set { box = value; } }

		public void Clear() {
			verts = new Vector3[0]; tris = new int[0]; uvs = new Vector2[0]; cols = new Color[0];
			box = new Bounds();
		}
		public void RecalculateBounds() {
			if (verts.Length == 0) { box = new Bounds(); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) {
				if (v.x < min.x) min.x = v.x; if (v.y < min.y) min.y = v.y; if (v.z < min.z) min.z = v.z;
				if (v.x > max.x) max.x = v.x; if (v.y > max.y) max.y = v.y; if (v.z > max.z) max.z = v.z;
			}
			box.SetMinMax(min, max);
		}

		/// <summary>
		/// mergeSubMeshes is ignored and the result is one triangle list, unlike Unity, which given
		/// false keeps each instance as its own submesh.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true) {
			int nv = 0, nt = 0;
			bool hasUv = false, hasColor = false;
			foreach (CombineInstance ci in combine) {
				if (ci.mesh == null) continue;
				nv += ci.mesh.verts.Length; nt += ci.mesh.tris.Length;
				hasUv |= ci.mesh.uvs.Length > 0; hasColor |= ci.mesh.cols.Length > 0;
			}
			Vector3[] v = new Vector3[nv];
			int[] t = new int[nt];
			Vector2[] u = new Vector2[hasUv ? nv : 0];
			Color[] c = new Color[hasColor ? nv : 0];
			int ov = 0, ot = 0;
			foreach (CombineInstance ci in combine) {
				Mesh m = ci.mesh;
				if (m == null) continue;
				for (int i = 0; i < m.verts.Length; i++) {
					v[ov + i] = useMatrices ? ci.transform.MultiplyPoint3x4(m.verts[i]) : m.verts[i];
					if (hasUv && i < m.uvs.Length) u[ov + i] = m.uvs[i];
					if (hasColor) c[ov + i] = i < m.cols.Length ? m.cols[i] : Color.white;
				}
				for (int i = 0; i < m.tris.Length; i++) t[ot + i] = m.tris[i] + ov;
				ov += m.verts.Length; ot += m.tris.Length;
			}
			verts = v; tris = t; uvs = u; cols = c;
			RecalculateBounds();
		}

		internal Mesh Copy() {
			Mesh m = new Mesh { verts = verts, tris = tris, uvs = uvs, cols = cols, box = box };
			m.name = name + " Instance";
			return m;
		}
	}

	public class Texture : Object {
		internal int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public sealed class Texture2D : Texture {
		Color[] px;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// format and mipmap are ignored here, unlike Unity, which uses them for the pixel storage
		/// and mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; }

		Color[] pixels { get { return px ?? (px = new Color[w * h]); } }
		/// <summary>
		/// Out-of-range coordinates are always clamped here, unlike Unity, which clamps or repeats
		/// them by wrapMode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}
		public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>
		/// Does nothing here; Unity uploads the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }
		internal void Resize(int width, int height) { w = width; h = height; px = null; }

		// Shelf packing in a power-of-two square; uvs in 0..1 in the order given.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false) {
			int area = 0, widest = 1;
			foreach (Texture2D t in textures) { area += (t.w + padding) * (t.h + padding); widest = Math.Max(widest, Math.Max(t.w, t.h)); }
			int size = 1;
			while (size < widest || size * size < area) size *= 2;
			int[] order = new int[textures.Length];
			for (int i = 0; i < order.Length; i++) order[i] = i;
			Array.Sort(order, (a, b) => textures[b].h != textures[a].h ? textures[b].h.CompareTo(textures[a].h) : a.CompareTo(b));
			int[] xs = new int[textures.Length], ys = new int[textures.Length];
			for (bool fits = false; !fits; ) {
				int x = 0, y = 0, row = 0;
				fits = true;
				foreach (int i in order) {
					Texture2D t = textures[i];
					if (x + t.w > size) { x = 0; y += row + padding; row = 0; }
					if (y + t.h > size) { fits = false; size *= 2; break; }
					xs[i] = x; ys[i] = y;
					x += t.w + padding; row = Math.Max(row, t.h);
				}
			}
			Resize(size, size);
			Rect[] rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++) {
				Texture2D t = textures[i];
				if (t.px != null) SetPixels(xs[i], ys[i], t.w, t.h, t.px);
				rects[i] = new Rect((float)xs[i] / size, (float)ys[i] / size, (float)t.w / size, (float)t.h / size);
			}
			return rects;
		}
	}

	public sealed class Shader : Object {
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Any name gives a shader here, unlike Unity, which returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) {
			Shader s;
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}
	}

	public class Material : Object {
		Dictionary<string, Color> colorValues = new Dictionary<string, Color>();
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			mainTexture = source.mainTexture;
			colorValues = new Dictionary<string, Color>(source.colorValues);
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string propertyName, Color value) { colorValues[propertyName] = value; }
		public Color GetColor(string propertyName) { Color c; return colorValues.TryGetValue(propertyName, out c) ? c : Color.white; }
	}

	public class MeshFilter : Component {
		bool owns;
		public Mesh sharedMesh;
		// Unity's rule: the first access makes this filter's own copy of a shared mesh (or a new one).
		public Mesh mesh {
			get {
				if (sharedMesh == null) sharedMesh = new Mesh();
				else if (!owns) sharedMesh = sharedMesh.Copy();
				owns = true;
				return sharedMesh;
			}
			set { sharedMesh = value; owns = true; }
		}
		internal override void Cloned() { owns = false; }
	}

	public class Renderer : Component {
		bool owns;
		public bool enabled = true, castShadows = true, receiveShadows = true;
		public Material sharedMaterial;
		// Unity's rule: the first access makes an instance copy that only this renderer uses.
		public Material material {
			get {
				if (!owns) {
					sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
					sharedMaterial.name += " (Instance)";
					owns = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; owns = true; }
		}
		public Bounds bounds {
			get {
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				return filter.sharedMesh.bounds.Transformed(transform.localToWorldMatrix);
			}
		}
		internal override void Cloned() { owns = false; }
	}

	public class MeshRenderer : Renderer { }
	public class ParticleRenderer : Renderer { }

	public class TextMesh : Component {
		public string text = "";
	}

	public static class RenderSettings {
		public static Color ambientLight, fogColor;
		public static float fogDensity;
	}
}
