/*
 * Builds an open stone box under and around the ocean. A floor at height 0 covers the world area
 * widened by oceanDistance on every side, and four walls rise from 0 to seaLevel + 1 along its
 * outer edge. CreateOceanFloor stores world and must run before Start, which reads
 * world.textureAtlas. Every quad maps the Stone_Side atlas tile exactly once, however large the
 * quad is.
 */
using UnityEngine;
using System.Collections.Generic;

public class OceanFloorBehavior : MonoBehaviour
{
	public Material material;
	private World world;

	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;
	private List<Vector3> vertices = new List<Vector3>();
	private List<int> triangles = new List<int>();
	private List<Color> colors = new List<Color>();
	private List<Vector2> uvs = new List<Vector2>();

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

	void Start()
	{
		// This writes to the shared material, so every renderer using that material gets the atlas
		// texture.
		meshRenderer.sharedMaterial.mainTexture = world.textureAtlas;
	}

	public void CreateOceanFloor(World world)
	{
		this.world = world;
		// oceanHeight only sets the top edge of the walls; the floor stays at 0.
		int oceanHeight = world.seaLevel + 1;

		AddPlane(
			-world.oceanDistance,
			-world.oceanDistance,
			0,

			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0,

			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0,

			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			0
		);

		// Walls follow. This one stands on the z = -oceanDistance edge, then the others on x =
		// -oceanDistance, z = blocksDeep + oceanDistance and x = blocksWide + oceanDistance.
		AddPlane(
			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			oceanHeight,

			-world.oceanDistance,
			-world.oceanDistance,
			oceanHeight,

			-world.oceanDistance,
			-world.oceanDistance,
			0,

			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			0
		);

		AddPlane(
			-world.oceanDistance,
			-world.oceanDistance,
			oceanHeight,

			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight,

			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0,

			-world.oceanDistance,
			-world.oceanDistance,
			0
		);

		AddPlane(
			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0,

			-world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight,

			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight,

			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0
		);

		AddPlane(
			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			0,

			world.blocksWide + world.oceanDistance,
			world.blocksDeep + world.oceanDistance,
			oceanHeight,

			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			oceanHeight,

			world.blocksWide + world.oceanDistance,
			-world.oceanDistance,
			0
		);

		// Five quads give 20 vertices and 30 indices. The lists are emptied afterwards so another
		// call builds from scratch.
		meshFilter.mesh.Clear();
		meshFilter.mesh.vertices = vertices.ToArray();
		meshFilter.mesh.triangles = triangles.ToArray();
		meshFilter.mesh.colors = colors.ToArray();
		meshFilter.mesh.uv = uvs.ToArray();

		vertices.Clear();
		triangles.Clear();
		colors.Clear();
		uvs.Clear();
	}

	/// <summary>
	/// Each corner is given as (x, depth, height) and stored as Vector3(x, height, depth), with
	/// height on Unity's vertical y axis.
	/// </summary>
	private void AddPlane(int x1, int y1, int z1, int x2, int y2, int z2, int x3, int y3, int z3, int x4, int y4, int z4)
	{
		int index = vertices.Count;

		vertices.Add(new Vector3(x1, z1, y1));
		vertices.Add(new Vector3(x2, z2, y2));
		vertices.Add(new Vector3(x3, z3, y3));
		vertices.Add(new Vector3(x4, z4, y4));

		triangles.Add(index);
		triangles.Add(index + 1);
		triangles.Add(index + 2);
		triangles.Add(index + 2);
		triangles.Add(index + 3);
		triangles.Add(index);

		// Every vertex uses entry 0 of world.lightAmounts for all four channels, alpha included.
		float colorAmount = world.lightAmounts[0];
		Color color = new Color(colorAmount, colorAmount, colorAmount, colorAmount);
		colors.Add(color);
		colors.Add(color);
		colors.Add(color);
		colors.Add(color);

		// UVs follow the corner order: the tile's minimum corner first, then up, across and down.
		// The tile is therefore stretched over the quad rather than repeated.
		Rect textureUv = world.textureAtlasUvs[(int) BlockTexture.Stone_Side];

		uvs.Add(new Vector2(textureUv.x, textureUv.y));
		uvs.Add(new Vector2(textureUv.x, textureUv.y + textureUv.height));
		uvs.Add(new Vector2(textureUv.x + textureUv.width, textureUv.y + textureUv.height));
		uvs.Add(new Vector2(textureUv.x + textureUv.width, textureUv.y));
	}
}
