/*
 * Runs the same pipeline as the land behavior, with the same setup and collider, but reads the
 * chunk's transparent lists and empties them afterwards. This lets see-through blocks sit on a
 * separate object that has its own material.
 */
using UnityEngine;

public class ChunkTransparentBehavior : ChunkLandBehavior {

	public override void CreateMesh(Chunk chunk) {
		meshFilter.mesh.Clear();
						
		meshFilter.mesh.vertices = chunk.transparentVertices.ToArray();
		meshFilter.mesh.uv = chunk.transparentUvs.ToArray();
		meshFilter.mesh.colors = chunk.transparentColors.ToArray();
		
		meshFilter.mesh.triangles = chunk.transparentTriangles.ToArray();
				
		meshCollider.sharedMesh = null;
		meshCollider.sharedMesh = meshFilter.mesh;
		
		// Clear lists for memory efficiency since mesh no longer needs to be altered
		chunk.transparentVertices.Clear();
		chunk.transparentUvs.Clear();
		chunk.transparentColors.Clear();
		chunk.transparentTriangles.Clear();
	}
}
