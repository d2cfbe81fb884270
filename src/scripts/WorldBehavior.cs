/*
 * Builds and streams the voxel world for a scene. Awake creates the World from a seed and type,
 * packs the block textures into one atlas and builds the ocean and boundary meshes. It also
 * instantiates a transform grid for chunks and clusters in three render layers, then generates
 * terrain, saved edits, water and light. After Start spawns the player, each frame does one step
 * of work: it either meshes the nearest pending chunk or rebuilds one queued cluster. Meshing a
 * chunk queues its cluster in each layer, and pendingClusters holds each cluster at most once.
 */
using UnityEngine;

using System.Collections.Generic;

public class WorldBehavior : MonoBehaviour {
	/// <summary>
	/// The field is static, so every Awake replaces the one shared instance.
	/// </summary>
	public static World world;
	public Texture2D[] worldTextures;
	public Transform chunkLandPrefab;
	public Transform chunkWaterPrefab;
	public Transform chunkTransparentPrefab;
	public Transform clusterLandPrefab;
	public Transform clusterWaterPrefab;
	public Transform clusterTransparentPrefab;
	
	Transform[,] landChunks;
	Transform[,] waterChunks;
	Transform[,] transparentChunks;
	Transform[,] landClusters;
	Transform[,] waterClusters;
	Transform[,] transparentClusters;
	/// <summary>
	/// Clusters are waiting here to rebuild their meshes, in first-in, first-out order.
	/// </summary>
	List<Transform> pendingClusters = new List<Transform>();
	
	GameObject landObject;
	GameObject waterObject;
	GameObject transparentObject;
	NetworkBehavior networkScript;
	PlayerBehavior playerScript;

	void Awake () {
		landObject = GameObject.Find("Land");
		waterObject = GameObject.Find("Water");
		transparentObject = GameObject.Find("Transparent");
		networkScript = NetworkHelper.networkScript;
		playerScript = GameObject.Find("Player").GetComponent<PlayerBehavior>();
		
		// The world must exist first, because every later step reads or writes it.
		InitializeWorld();
		InitializeTextures();
		CreateOceanMesh();
		CreateBoundariesMesh();
		CreateChunkPrefabs();
		CreateWorld();
	}
	
	void Start () {
		// The player is spawned before any chunk is built, because the parameterless
		// CreateChunkInQueue sorts pending chunks by the player's position.
		playerScript.SpawnPlayer();
		
		// create first chunks for a denser starting position
		for (int i = 0; i < 16; i ++)
			CreateChunkInQueue();
	}
	
	void Update () {
		// Chunks take priority, until the chunk queue is empty or more than 10 clusters are
		// waiting. When both queues are empty, the chosen call simply returns.
		if (world.pendingChunks.Count == 0 || pendingClusters.Count > 10)
			CreateClusterInQueue();
		else
			CreateChunkInQueue();
	}
	
	void InitializeWorld () {
		// With no network script, the seed 1 and the Normal type are used as they are.
		int worldSeed = 1;
		WorldType worldType = WorldType.Normal;
		
		if (networkScript == null) {
			// create test map
		} else if (networkScript.gameMode == GameMode.Singleplayer) {
			string sql = "SELECT seed, type FROM world WHERE id = '" + networkScript.worldIdentifier.Replace("'", "''") + "'";
			DataTable worldResult = DatabaseHelper.ExecuteQuery(sql);
			// The lookup reads Rows[0], so it expects a stored row for the identifier. This local
			// DataRow hides the static world field until the assignment below.
			DataRow world = worldResult.Rows[0];
			worldSeed = System.Convert.ToInt32(world["seed"]);
			worldType = (WorldType) System.Convert.ToInt32(world["type"]);
		} else {
			// In this branch only the seed comes from the network, and the world type stays
			// Normal.
			worldSeed = networkScript.worldSeed;
		}
		
		world = new World(worldSeed, worldType);
	}

	void InitializeTextures () {
		world.textureAtlas = new Texture2D(2048, 2048);
		// PackTextures returns one UV rect per texture, in the order of worldTextures, so a
		// texture's index in that array selects its rect. The atlas grows to 2048 at most, with no
		// padding, and the final true makes it no longer readable on the CPU.
		world.textureAtlasUvs = world.textureAtlas.PackTextures(worldTextures, 0, 2048, true);
		// Point filtering and Clamp wrapping stop neighbouring atlas tiles from blending into each
		// other at the edges.
		world.textureAtlas.filterMode = FilterMode.Point;
		world.textureAtlas.wrapMode = TextureWrapMode.Clamp;
	}
	
	void CreateChunkPrefabs () {
		// Clusters are created before chunks because each chunk is parented to a cluster.
		landClusters = new Transform[world.clustersWide, world.clustersDeep];
		waterClusters = new Transform[world.clustersWide, world.clustersDeep];
		transparentClusters = new Transform[world.clustersWide, world.clustersDeep];
		
		for (int x = 0; x < world.clustersWide; x ++) {
			for (int y = 0; y < world.clustersDeep; y ++) {
				Transform landCluster = Instantiate(clusterLandPrefab) as Transform;
				landCluster.name = "Cluster";
				landCluster.parent = landObject.transform;
				landClusters[x, y] = landCluster;
				
				Transform waterCluster = Instantiate(clusterWaterPrefab) as Transform;
				waterCluster.name = "Cluster";
				waterCluster.parent = waterObject.transform;
				waterClusters[x, y] = waterCluster;
				
				Transform transparentCluster = Instantiate(clusterTransparentPrefab) as Transform;
				transparentCluster.name = "Cluster";
				transparentCluster.parent = transparentObject.transform;
				transparentClusters[x, y] = transparentCluster;
			}
		}
		
		landChunks = new Transform[world.chunksWide, world.chunksDeep];
		waterChunks = new Transform[world.chunksWide, world.chunksDeep];
		transparentChunks = new Transform[world.chunksWide, world.chunksDeep];
		
		for (int x = 0; x < world.chunksWide; x ++) {
			for (int y = 0; y < world.chunksDeep; y ++) {
				// The world's y axis maps to Unity's z axis, so chunks are laid out on the
				// horizontal plane.
				Vector3 chunkPosition = new Vector3(x * world.chunkBlockWidth, 0, y * world.chunkBlockDepth);
				// Integer division groups neighbouring chunks. For example, with a cluster width
				// of 4, chunks 0..3 fall in cluster 0 and chunks 4..7 in cluster 1.
				int clusterChunkX = x / world.clusterChunkWidth;
				int clusterChunkY = y / world.clusterChunkDepth;
		
				Transform landChunk = Instantiate(chunkLandPrefab, chunkPosition, Quaternion.identity) as Transform;
				landChunk.name = "Chunk";
				landChunk.parent = landClusters[clusterChunkX, clusterChunkY];
				landChunks[x, y] = landChunk;
				
				Transform waterChunk = Instantiate(chunkWaterPrefab, chunkPosition, Quaternion.identity) as Transform;
				waterChunk.name = "Chunk";
				waterChunk.parent = waterClusters[clusterChunkX, clusterChunkY];
				waterChunks[x, y] = waterChunk;
				
				Transform transparentChunk = Instantiate(chunkTransparentPrefab, chunkPosition, Quaternion.identity) as Transform;
				transparentChunk.name = "Chunk";
				transparentChunk.parent = transparentClusters[clusterChunkX, clusterChunkY];
				transparentChunks[x, y] = transparentChunk;
			}
		}
	}
	
	void CreateWorld () {
		world.terrainGenerator.GenerateTerrain();
		world.terrainDecorator.DecorateTerrain();
		// Saved edits are applied after terrain and decoration but before water and light, so the
		// filled water and the computed light reflect those edits.
		ApplyWorldUpdates();
		
		world.waterFiller.FillWater();
		world.lightGenerator.GenerateLight();
	}
	
	void ApplyWorldUpdates () {
		if (networkScript == null)
			return;
	
		if (networkScript.gameMode == GameMode.Singleplayer) {
			string sql = "SELECT x, y, z, block_type FROM world_updates WHERE world_id = '" + networkScript.worldIdentifier.Replace("'", "''") + "'";
			DataTable worldResult = DatabaseHelper.ExecuteQuery(sql);
			
			foreach (DataRow worldUpdate in worldResult.Rows) {
				int x = System.Convert.ToInt32(worldUpdate["x"]);
				int y = System.Convert.ToInt32(worldUpdate["y"]);
				int z = System.Convert.ToInt32(worldUpdate["z"]);
				byte blockTypeValue = System.Convert.ToByte(worldUpdate["block_type"]);
				// A stored value with no matching BlockType becomes BlockType.Error instead of
				// being cast as it is.
				BlockType blockType = (System.Enum.IsDefined(typeof(BlockType), blockTypeValue)) ? (BlockType) blockTypeValue : BlockType.Error;
				
				// An emitting block is registered as a light source before the light pass in
				// CreateWorld runs.
				if (Block.GetEmissionLightSourceLevel(blockType) > 0) {
					List<IntVector3> lightSources = new List<IntVector3>();
					lightSources.Add(new IntVector3(x, y, z));
					world.lightGenerator.AddEmissionLightSources(lightSources);
				}
				
				world.SetBlockType(x, y, z, blockType, false);
			}
		} else {
			List<NetworkBlockUpdate> blockUpdates = networkScript.worldUpdates;
			
			for (int i = 0; i < blockUpdates.Count; i ++) {
				List<IntVector3> coords = blockUpdates[i].coords;
				BlockType blockType = blockUpdates[i].blockType;
			
				// Each network update gives one block type to a whole list of coordinates, so they
				// are registered as light sources together.
				if (Block.GetEmissionLightSourceLevel(blockType) > 0)
					world.lightGenerator.AddEmissionLightSources(coords);
					
				for (int j = 0; j < coords.Count; j ++)
					world.SetBlockType(coords[j].x, coords[j].y, coords[j].z, blockType, false);
			}
			
			// The list is cleared after it is applied, so the same updates are not applied again.
			networkScript.worldUpdates.Clear();
		}
	}
	
	public void CreateChunkInQueue () {
		// Unity's x, z and y become the world's x, y and z, so the world z is height. The int
		// casts truncate toward zero.
		int posX = (int) playerScript.transform.position.x;
		int posY = (int) playerScript.transform.position.z;
		int posZ = (int) playerScript.transform.position.y;
		
		CreateChunkInQueue(new IntVector3(posX, posY, posZ));
	}
	
	public void CreateChunkInQueue (IntVector3 sortPosition) {
		if (world.pendingChunks.Count == 0) // check if there are any chunks to create
			return;
		
		// Sorting happens only when the world reports its pending list as unsorted, so the nearest
		// chunk is taken first.
		if (!world.chunksSorted) // sort chunks to guarantee a smooth world loading
			world.SortChunksByDistance(sortPosition.x, sortPosition.y, sortPosition.z);
		
		Chunk chunk = world.pendingChunks[0];
		world.pendingChunks.RemoveAt(0);
		
		// Sky light is propagated once per chunk, on its first load. The flag stops later rebuilds
		// from doing it again.
		if (!chunk.lightInitialized) { // when loading chunk for the first time, propagate its sky light
			world.lightGenerator.PropagateChunkSkyLightSources(chunk, false);
			chunk.lightInitialized = true;
		}
		
		world.meshGenerator.GenerateChunkMesh(chunk);
		
		int clusterChunkX = chunk.x / world.clusterChunkWidth;
		int clusterChunkY = chunk.y / world.clusterChunkDepth;
		
		ClusterBehavior landCluster = landClusters[clusterChunkX, clusterChunkY].GetComponent<ClusterBehavior>();
		// All three cluster layers are activated and queued for a rebuild, so the merged cluster
		// meshes pick up this chunk later, in Update.
		landCluster.ActivateChunks();
		RegenerateCluster(landClusters[clusterChunkX, clusterChunkY]);
		
		ClusterBehavior waterCluster = waterClusters[clusterChunkX, clusterChunkY].GetComponent<ClusterBehavior>();
		waterCluster.ActivateChunks();
		RegenerateCluster(waterClusters[clusterChunkX, clusterChunkY]);

		ClusterBehavior transparentCluster = transparentClusters[clusterChunkX, clusterChunkY].GetComponent<ClusterBehavior>();
		transparentCluster.ActivateChunks();
		RegenerateCluster(transparentClusters[clusterChunkX, clusterChunkY]);
		
		// Each layer's chunk object builds its own mesh from the chunk data that GenerateChunkMesh
		// has just prepared.
		ChunkWaterBehavior waterMesh = waterChunks[chunk.x, chunk.y].GetComponent<ChunkWaterBehavior>();
		waterMesh.CreateMesh(chunk);

		ChunkLandBehavior landMesh = landChunks[chunk.x, chunk.y].GetComponent<ChunkLandBehavior>();
		landMesh.CreateMesh(chunk);
		
		ChunkTransparentBehavior transparentMesh = transparentChunks[chunk.x, chunk.y].GetComponent<ChunkTransparentBehavior>();
		transparentMesh.CreateMesh(chunk);
	}
	
	public void CreateClusterInQueue () {
		if (pendingClusters.Count == 0) // check if there are any clusters to create
			return;
			
		Transform cluster = pendingClusters[0];
		pendingClusters.RemoveAt(0);
		
		ClusterBehavior clusterMesh = cluster.GetComponent<ClusterBehavior>();
		// The mesh is built before the cluster is activated.
		clusterMesh.CreateMesh();
		clusterMesh.ActivateCluster();
	}
	
	void RegenerateCluster (Transform cluster) {
		// The Contains check keeps a cluster queued only once, even when several of its chunks are
		// meshed before it is rebuilt. It is a linear scan of the list.
		if (!pendingClusters.Contains(cluster)) {
			pendingClusters.Add(cluster);
		}
	}
	
	void CreateOceanMesh () {
		// These objects are found by name, so the scene must contain objects named "Ocean" and
		// "Ocean Floor" with these components.
		GameObject oceanObject = GameObject.Find("Ocean");
		OceanBehavior ocean = oceanObject.GetComponent<OceanBehavior>();
		ocean.CreateOcean(world);
		
		GameObject oceanFloorObject = GameObject.Find("Ocean Floor");
		OceanFloorBehavior oceanFloor = oceanFloorObject.GetComponent<OceanFloorBehavior>();
		oceanFloor.CreateOceanFloor(world);
	}
	
	void CreateBoundariesMesh () {
		GameObject boundariesObject = GameObject.Find("Boundaries");
		BoundariesBehavior boundaries = boundariesObject.GetComponent<BoundariesBehavior>();
		boundaries.CreateBoundaries(world);
	}
}
