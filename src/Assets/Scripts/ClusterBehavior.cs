/*
 * Merges the meshes of this object's child chunks into one mesh and switches between drawing that
 * merged mesh and drawing the children. Awake hides the merged renderer. CreateMesh builds the
 * merged mesh, and ActivateCluster and ActivateChunks swap which of the two is visible. The child
 * lists are cached on first use, so children added later are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClusterBehavior : MonoBehaviour {
	public Material material;

	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;
	
	protected MeshFilter[] meshFilters;
	protected MeshRenderer[] meshRenderers;
		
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
		
		// Disable renderering by default
		SetActiveSelf(false);
	}
			
	public void ActivateChunks() {
		SetActiveChildren(true);
		SetActiveSelf(false);
	}
	
	public void ActivateCluster() {
		SetActiveChildren(false);
		SetActiveSelf(true);
	}
	
	public void SetActiveSelf(bool active) {
		meshRenderer.enabled = active;
	}
	
	public void SetActiveChildren(bool active) {
		// Cache the mesh renderers for performance
		if (meshRenderers == null) {
			// Every child needs a MeshRenderer, or the loop below hits a null entry.
			meshRenderers = new MeshRenderer[transform.childCount];
			for (int i = 0; i < meshRenderers.Length; i++) { 
				meshRenderers[i] = transform.GetChild(i).GetComponent<MeshRenderer>(); 
			}
		}		
		for (int i = 0; i < meshRenderers.Length; i++) { 
			meshRenderers[i].enabled = active; 
		}
	}
	
	public void CreateMesh() {
		// On first run, cache the cluster's chunks for performance
		if (meshFilters == null) {
			meshFilters = new MeshFilter[transform.childCount];
			for (int i = 0; i < meshFilters.Length; i++) { 
				meshFilters[i] = transform.GetChild(i).GetComponent<MeshFilter>();
			}
		}
		
		List<CombineInstance> combineInstances = new List<CombineInstance>();
		for (int i = 0; i < meshFilters.Length; i++) {
			// Skips chunks that have no mesh yet, so a cluster that is only partly built still
			// combines.
			if (meshFilters[i].sharedMesh == null) {
				continue;
			}
			
			CombineInstance chunkMesh = new CombineInstance();
			chunkMesh.mesh = meshFilters[i].sharedMesh;	
			// Vertices are baked in world space, so the result lines up with the children only if
			// this object sits at the origin with no rotation or scale.
			chunkMesh.transform = meshFilters[i].transform.localToWorldMatrix;
			combineInstances.Add(chunkMesh);
		}
		
		// Combine chunk meshes
		meshFilter.mesh.Clear();
		// Combined meshes are merged into one submesh, drawn with the single material.
		meshFilter.mesh.CombineMeshes(combineInstances.ToArray());
	}
}
