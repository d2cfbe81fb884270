using UnityEngine;

public class ChunkWaterBehavior : MonoBehaviour {
	public Material material;

	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;

	void Awake() {		
		// Add required components
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();
		
		// Get component references
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		
		// Set renderer's material and disable shadows
		meshRenderer.sharedMaterial = material;
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}
	
	public virtual void CreateMesh(Chunk chunk) {
		meshFilter.mesh.Clear();
						
		meshFilter.mesh.vertices = chunk.waterVertices.ToArray();
		meshFilter.mesh.colors = chunk.waterColors.ToArray();
		
		meshFilter.mesh.triangles = chunk.waterTriangles.ToArray();
		
		// Clear lists for memory efficiency since mesh no longer needs to be altered
		chunk.waterVertices.Clear();
		chunk.waterColors.Clear();
		chunk.waterTriangles.Clear();
	}
}
