/*
 * Builds a flat water ring around the world: four strips along the edges of the blocksWide by
 * blocksDeep area and four corner squares, each oceanDistance wide. CreateOcean fills the vertex,
 * color and triangle lists through AddPlane, uploads them to the mesh, then empties the lists.
 * Each quad is added twice, once facing each way, with the underside darker.
 */
using UnityEngine;
using System.Collections.Generic;

public class OceanBehavior : MonoBehaviour
{
	public Material material;
	private World world;
	
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;
	private List<Vector3> vertices = new List<Vector3>();
	private List<Color> colors = new List<Color>();
	private List<int> triangles = new List<int>();
	
	void Awake()
	{
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		meshRenderer.sharedMaterial = material;
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}
	
	public void CreateOcean(World world)
	{
		this.world = world;
		int oceanHeight = world.seaLevel + 1;
		
		// Arguments are (x, z) ground pairs. This strip spans the full width below z = 0, and the
		// next three cover the left, far and right edges.
		AddPlane(
			0,
			-world.oceanDistance,
			0,
			0,
			world.blocksWide,
			0,
			world.blocksWide,
			-world.oceanDistance,
			oceanHeight
		);
		
		AddPlane(
			-world.oceanDistance,
			world.blocksDeep,
			0,
			world.blocksDeep,
			0,
			0,
			-world.oceanDistance,
			0,
			oceanHeight
		);
		
		AddPlane(
			world.blocksWide,
			world.blocksDeep + world.oceanDistance,
			world.blocksWide,
			world.blocksDeep,
			0,
			world.blocksDeep,
			0,
			world.blocksDeep + world.oceanDistance,
			oceanHeight
		);
		
		AddPlane(
			world.blocksWide + world.oceanDistance,
			0,
			world.blocksWide,
			0,
			world.blocksWide,
			world.blocksDeep,
			world.blocksWide + world.oceanDistance,
			world.blocksDeep,
			oceanHeight
		);
		
		// The last four planes fill the corners to close the ring; this one spans x and z from
		// -oceanDistance to 0.
		AddPlane(
			-world.oceanDistance,
			0,
			0,
			0,
			0,
			-world.oceanDistance,
			-world.oceanDistance,
			-world.oceanDistance,
			oceanHeight
		);
		
		AddPlane(
			0,
			world.blocksDeep + world.oceanDistance,
			0,
			world.blocksDeep,
			-world.oceanDistance,
			world.blocksDeep,
			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight
		);
		
		AddPlane(
			world.blocksWide + world.oceanDistance,
			world.blocksDeep,
			world.blocksWide,
			world.blocksDeep,
			world.blocksWide,
			world.blocksDeep + world.oceanDistance,
			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight
		);
		
		AddPlane(
			world.blocksWide,
			-world.oceanDistance,
			world.blocksWide,
			0,
			world.blocksWide + world.oceanDistance,
			0,
			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			oceanHeight
		);

		// Clearing first keeps the new vertex array from being checked against the old triangle
		// indices. Eight planes on two sides give 64 vertices and 96 indices.
		meshFilter.mesh.Clear();
		meshFilter.mesh.vertices = vertices.ToArray();
		meshFilter.mesh.colors = colors.ToArray();
		meshFilter.mesh.triangles = triangles.ToArray();

		// Emptying the lists lets CreateOcean run again without stacking a second ring onto the
		// mesh.
		vertices.Clear();
		colors.Clear();
		triangles.Clear();
	}

	private void AddPlane(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int height)
	{
		AddPlane(x1, y1, x2, y2, x3, y3, x4, y4, height, 1f, false);
	}
	
	private void AddPlane(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int height, float planeColor, bool otherSide)
	{
		// Indices are offset by the current vertex count, so each quad refers only to its own four
		// vertices.
		int index = vertices.Count;
		// seaLevel + 1 plus the water block height minus one puts the surface at seaLevel plus
		// that height: with seaLevel 20 and a height of 0.8 it lies at 20.8.
		float yPosition = (height + Block.GetBlockHeight(BlockType.Water))-1f;
		
		vertices.Add(new Vector3(x1, yPosition, y1));
		vertices.Add(new Vector3(x2, yPosition, y2));
		vertices.Add(new Vector3(x3, yPosition, y3));
		vertices.Add(new Vector3(x4, yPosition, y4));
		
		int lightLevel = 15;
		// Entry 15 of world.lightAmounts sets brightness, scaled by planeColor: 1 for the top face
		// and 0.5 for the underside.
		float colorAmount = world.lightAmounts[lightLevel] * planeColor;
		Color color = new Color(colorAmount, colorAmount, colorAmount);
		colors.Add(color);
		colors.Add(color);
		colors.Add(color);
		colors.Add(color);
			
		triangles.Add(index);
		triangles.Add(index + 1);
		triangles.Add(index + 2);
		triangles.Add(index + 2);
		triangles.Add(index + 3);
		triangles.Add(index);

		// Listing the corners as 3, 2, 1, 4 reverses the winding of both triangles so the quad
		// also renders from below. otherSide = true stops the recursion after one copy.
		if(!otherSide)
		{
			AddPlane(
				x3,
				y3,
				x2,
				y2,
				x1,
				y1,
				x4,
				y4,
				height,
				0.5f,
				true
			);
		}
	}
}
