/*
 * Builds a chunk's solid land mesh from vertex, UV, color and triangle lists held on the Chunk,
 * and gives that same mesh to a collider so it is both drawn and solid. Awake adds the components
 * and applies the material, Start points that material at the world's texture atlas, and
 * CreateMesh copies the lists into the mesh and then empties them.
 */
using UnityEngine;

public class ChunkLandBehavior : MonoBehaviour {
	public Material material;

	protected MeshFilter meshFilter;
	protected MeshCollider meshCollider;
	protected MeshRenderer meshRenderer;

	void Awake() {		
		// Add required components
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshCollider>();
		gameObject.AddComponent<MeshRenderer>();
		
		// Get component references
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshCollider = gameObject.GetComponent<MeshCollider>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		
		// Set renderer's material and disable shadows
		meshRenderer.sharedMaterial = material;
		// The material field must already be set on the prefab, since Awake reads it straight
		// away.
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}

	void Start() {
		// Changing sharedMaterial alters the material itself, so every renderer using it gets the
		// atlas too.
		meshRenderer.sharedMaterial.mainTexture = World.gameInstance.textureAtlas;
	}
	
	public virtual void CreateMesh(Chunk chunk) {
		meshFilter.mesh.Clear();
						
		meshFilter.mesh.vertices = chunk.landVertices.ToArray();
		meshFilter.mesh.uv = chunk.landUvs.ToArray();
		meshFilter.mesh.colors = chunk.landColors.ToArray();
		
		// Triangles are assigned after the vertices because the triangle indices must point into
		// the vertex array already on the mesh.
		meshFilter.mesh.triangles = chunk.landTriangles.ToArray();
				
		// Clearing the reference first makes the collider rebuild from the new mesh data instead
		// of keeping its old shape.
		meshCollider.sharedMesh = null;
		meshCollider.sharedMesh = meshFilter.mesh;
		
		// Clear lists for memory efficiency since mesh no longer needs to be altered
		chunk.landVertices.Clear();
		chunk.landUvs.Clear();
		chunk.landColors.Clear();
		chunk.landTriangles.Clear();
	}
}
