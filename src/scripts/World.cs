/*
 * Holds an island's blocks in a grid of chunks, each a full-height column of 16 by 16 blocks by
 * default, and reads and changes their types, water flags and light levels. A coordinate picks its
 * chunk by division and its block inside the chunk by remainder; anything outside the world reads
 * as an empty block. SetBlockType passes each change to the light generator and water filler,
 * resets surface flags, then queues the touched chunks in pendingChunks for new meshes. Light
 * spreads by a breadth-first flood that loses one level per step, and is removed by a reverse
 * flood that hands brighter neighbours to the pending light lists.
 */
using System.Collections.Generic;
using UnityEngine;

// The block model of an island: x and y across, z up (a Unity position is (x, z, y)).
public class World {
	/// <summary>
	/// Sizes in blocks; the constructor derives chunk and cluster counts from them by whole
	/// division, with defaults 128 / 16 = 8 chunks and 8 / 4 = 2 clusters each way.
	/// </summary>
	public int blocksWide = 128;
	public int blocksDeep = 128;
	public int blocksHigh = 64;
	public int chunkBlockWidth = 16;
	public int chunkBlockDepth = 16;
	/// <summary>
	/// Set to blocksHigh, so each chunk holds whole columns and only x and y pick the chunk.
	/// </summary>
	public int chunkBlockHeight;
	public int chunksWide;
	public int chunksDeep;
	public int clusterChunkWidth = 4;
	public int clusterChunkDepth = 4;
	public int clustersWide;
	public int clustersDeep;
	public int seaLevel = 32;
	public int oceanDistance = 512;
	public WorldType type;
	public Chunk[,] chunks;
	public int[,] heightMap;
	public System.Random random;
	public Perlin perlin;
	/// <summary>
	/// Brightness for each light level, filled in the constructor.
	/// </summary>
	public float[] lightAmounts = new float[Block.lightLevels];
	public Texture2D textureAtlas;
	public Rect[] textureAtlasUvs;
	public TerrainGenerator terrainGenerator;
	public TerrainDecorator terrainDecorator;
	public WaterFiller waterFiller;
	public LightGenerator lightGenerator;
	public MeshGenerator meshGenerator;
	/// <summary>
	/// Chunks waiting for a mesh; every chunk starts here, and QueueChunk adds others without
	/// duplicates and clears chunksSorted.
	/// </summary>
	public List<Chunk> pendingChunks = new List<Chunk>();
	public bool chunksSorted;
	/// <summary>
	/// Positions that ResetLightAroundBlock found lit from elsewhere; one position can be added
	/// more than once.
	/// </summary>
	public List<IntVector3> pendingSkyLights = new List<IntVector3>();
	public List<IntVector3> pendingEmissionLights = new List<IntVector3>();

	// The six neighbours: four across first, then above, then below.
	static readonly int[] neighbourX = { 1, -1, 0, 0, 0, 0 };
	static readonly int[] neighbourY = { 0, 0, 1, -1, 0, 0 };
	static readonly int[] neighbourZ = { 0, 0, 0, 0, 1, -1 };
	/// <summary>
	/// Positions and levels of the current flood, pushed and popped in pairs through EnqueueLight;
	/// each flood empties both before returning.
	/// </summary>
	Queue<IntVector3> lightQueue = new Queue<IntVector3>();
	Queue<int> lightQueueLevels = new Queue<int>();

	public static World gameInstance {
		get { return WorldBehavior.world; }
	}

	public World (int seed, WorldType type) {
		this.type = type;
		chunkBlockHeight = blocksHigh;
		chunksWide = blocksWide / chunkBlockWidth;
		chunksDeep = blocksDeep / chunkBlockDepth;
		clustersWide = chunksWide / clusterChunkWidth;
		clustersDeep = chunksDeep / clusterChunkDepth;
		// With defaults, chunk (x, y) covers blocks x*16 to x*16+15 across; each one is queued for
		// meshing from the start.
		chunks = new Chunk[chunksWide, chunksDeep];
		for (int x = 0; x < chunksWide; x ++) {
			for (int y = 0; y < chunksDeep; y ++) {
				chunks[x, y] = new Chunk(this, x, y);
				pendingChunks.Add(chunks[x, y]);
			}
		}
		heightMap = new int[blocksWide, blocksDeep];
		random = new System.Random(seed);
		perlin = new Perlin(seed);
		for (int i = 0; i < lightAmounts.Length; i ++)
			lightAmounts[i] = (float) System.Math.Pow(0.8, lightAmounts.Length - 1 - i);
		// Built last, so each helper gets a world whose chunks, height map, random source and
		// noise already exist.
		terrainGenerator = new TerrainGenerator(this);
		terrainDecorator = new TerrainDecorator(this);
		waterFiller = new WaterFiller(this);
		lightGenerator = new LightGenerator(this);
		meshGenerator = new MeshGenerator(this);
	}

	bool IsInside (int x, int y, int z) {
		return x >= 0 && y >= 0 && z >= 0 && x < blocksWide && y < blocksDeep && z < blocksHigh;
	}

	// Outside the world: Air, no light, no flags.
	Block GetBlock (int x, int y, int z) {
		if (!IsInside(x, y, z))
			return new Block();
		// Block 37 across lies in chunk 37 / 16 = 2 at local index 37 % 16 = 5; z is used as is
		// since chunks are full height.
		return chunks[x / chunkBlockWidth, y / chunkBlockDepth].blocks[x % chunkBlockWidth, y % chunkBlockDepth, z];
	}

	/// <summary>
	/// No bounds check here: callers test IsInside first.
	/// </summary>
	void PutBlock (int x, int y, int z, Block block) {
		chunks[x / chunkBlockWidth, y / chunkBlockDepth].blocks[x % chunkBlockWidth, y % chunkBlockDepth, z] = block;
	}

	// Queues the chunk holding the column (x, y) for remeshing.
	void QueueChunk (int x, int y) {
		// Only the column is tested, as chunks hold full height.
		if (!IsInside(x, y, 0))
			return;
		Chunk chunk = chunks[x / chunkBlockWidth, y / chunkBlockDepth];
		// Contains keeps each chunk in the list once, at the cost of a linear scan.
		if (!pendingChunks.Contains(chunk))
			pendingChunks.Add(chunk);
		chunksSorted = false;
	}

	public BlockType GetBlockType (int x, int y, int z) {
		return GetBlock(x, y, z).type;
	}

	public void SetBlockType (int x, int y, int z, BlockType blockType) {
		SetBlockType(x, y, z, blockType, true);
	}

	public void SetBlockType (int x, int y, int z, BlockType blockType, bool doRegeneration) {
		if (!IsInside(x, y, z))
			return;
		// Reads, changes and writes back through PutBlock; with doRegeneration false only the
		// stored type changes, and light, water, surface flags and meshes stay as they were.
		Block block = GetBlock(x, y, z);
		BlockType previousBlockType = block.type;
		block.type = blockType;
		PutBlock(x, y, z, block);
		if (!doRegeneration)
			return;

		// Both helpers get the old and the new type; light is handled before water.
		lightGenerator.RegenerateBlockLight(x, y, z, previousBlockType, blockType);
		waterFiller.RefillWater(x, y, z, previousBlockType, blockType);
		// The block below is rechecked too, since whether it is a surface depends on whether this
		// block holds water.
		SetWaterSurface(x, y, z);
		SetWaterSurface(x, y, z - 1);
		QueueChunk(x, y);
		// A neighbouring column can lie in another chunk whose faces against this block change; a
		// neighbour in the same chunk is already queued and not added twice.
		for (int i = 0; i < 4; i ++)
			QueueChunk(x + neighbourX[i], y + neighbourY[i]);
	}

	public bool NextToBlockType (int x, int y, int z, BlockType blockType) {
		for (int i = 0; i < 4; i ++) {
			if (GetBlockType(x + neighbourX[i], y + neighbourY[i], z) == blockType)
				return true;
		}
		return false;
	}

	// Whether the box x +- rx, y +- ry, from z up height blocks is all Air.
	public bool SpaceAroundIsEmpty (int x, int y, int z, int rx, int ry, int height) {
		// A box partly outside the world can pass, since outside reads as Air; rx = ry = 1 with
		// height 3 checks 27 blocks, and height 0 returns true.
		for (int i = x - rx; i <= x + rx; i ++) {
			for (int j = y - ry; j <= y + ry; j ++) {
				for (int k = z; k < z + height; k ++) {
					if (GetBlockType(i, j, k) != BlockType.Air)
						return false;
				}
			}
		}
		return true;
	}

	public bool HasBlockFlag (int x, int y, int z, BlockFlag flag) {
		return (GetBlock(x, y, z).flags & (byte) flag) != 0;
	}

	public void SetBlockFlag (int x, int y, int z, BlockFlag flag) {
		ChangeBlockFlag(x, y, z, flag, true);
	}

	public void ClearBlockFlag (int x, int y, int z, BlockFlag flag) {
		ChangeBlockFlag(x, y, z, flag, false);
	}

	void ChangeBlockFlag (int x, int y, int z, BlockFlag flag, bool isSet) {
		if (!IsInside(x, y, z))
			return;
		Block block = GetBlock(x, y, z);
		// E.g. flags 3 with IsWaterSurface cleared: 3 & ~2 = 1; an unchanged byte skips the write.
		byte flags = (byte) (isSet ? block.flags | (byte) flag : block.flags & ~(byte) flag);
		if (flags == block.flags)
			return;
		block.flags = flags;
		PutBlock(x, y, z, block);
	}

	bool IsWater (int x, int y, int z) {
		Block block = GetBlock(x, y, z);
		// Water is either a Water block or any block flagged IsWaterFilled.
		return block.type == BlockType.Water || (block.flags & (byte) BlockFlag.IsWaterFilled) != 0;
	}

	// A neighbour across or above holds water.
	public bool AdjacentToWater (int x, int y, int z) {
		for (int i = 0; i < 5; i ++) {
			if (IsWater(x + neighbourX[i], y + neighbourY[i], z + neighbourZ[i]))
				return true;
		}
		return false;
	}

	public void SetWaterSurface (int x, int y, int z) {
		// The top layer, whose block above is outside and reads as dry, is a surface whenever it
		// holds water.
		ChangeBlockFlag(x, y, z, BlockFlag.IsWaterSurface, IsWater(x, y, z) && !IsWater(x, y, z + 1));
	}

	public List<IntVector3> FillWithWater (int x, int y, int z) {
		return FillWithWater(x, y, z, true);
	}

	// Fills the block and every connected fillable block at or below sea level; returns the filled coordinates.
	public List<IntVector3> FillWithWater (int x, int y, int z, bool doRegeneration) {
		List<IntVector3> filled = new List<IntVector3>();
		// Depth-first with a stack; a position pushed several times is rechecked on each pop and
		// skipped once filled.
		Stack<IntVector3> open = new Stack<IntVector3>();
		open.Push(new IntVector3(x, y, z));
		while (open.Count > 0) {
			IntVector3 p = open.Pop();
			BlockType blockType = GetBlockType(p.x, p.y, p.z);
			// GetBlockType before the bounds test is harmless since outside reads as Air; the
			// IsWaterFilled test keeps flagged blocks from being filled again.
			if (!IsInside(p.x, p.y, p.z) || p.z > seaLevel || !Block.IsFillable(blockType) || HasBlockFlag(p.x, p.y, p.z, BlockFlag.IsWaterFilled))
				continue;
			// Air becomes a Water block; other fillable blocks keep their type and only gain the
			// flag.
			if (blockType == BlockType.Air)
				SetBlockType(p.x, p.y, p.z, BlockType.Water, doRegeneration);
			else
				SetBlockFlag(p.x, p.y, p.z, BlockFlag.IsWaterFilled);
			filled.Add(p);
			for (int i = 0; i < 6; i ++)
				open.Push(new IntVector3(p.x + neighbourX[i], p.y + neighbourY[i], p.z + neighbourZ[i]));
		}
		// Surfaces are set after the whole fill so each block sees its final neighbour above;
		// flag-only fills get their chunks queued only here.
		foreach (IntVector3 p in filled) {
			SetWaterSurface(p.x, p.y, p.z);
			SetWaterSurface(p.x, p.y, p.z - 1);
			if (doRegeneration)
				QueueChunk(p.x, p.y);
		}
		return filled;
	}

	public int GetBlockLightLevel (int x, int y, int z, BlockLightType lightType) {
		return LightLevel(GetBlock(x, y, z), lightType);
	}

	static int LightLevel (Block block, BlockLightType lightType) {
		return lightType == BlockLightType.Sky ? block.skyLightLevel : block.emissionLightLevel;
	}

	public void SetBlockLightLevel (int x, int y, int z, BlockLightType lightType, int level, bool doRegeneration) {
		Block block = GetBlock(x, y, z);
		// Outside the world the level reads 0, so a request for 0 returns on the first test and
		// any other level on the second.
		if (LightLevel(block, lightType) == level || !IsInside(x, y, z))
			return;
		if (lightType == BlockLightType.Sky)
			block.skyLightLevel = level;
		else
			block.emissionLightLevel = level;
		PutBlock(x, y, z, block);
		if (doRegeneration)
			QueueChunk(x, y);
	}

	// Spreads the block's light (an emitter's own level at least) to its transparent neighbours.
	public void SetLightAroundBlock (int x, int y, int z, BlockLightType lightType, bool doRegeneration) {
		Block block = GetBlock(x, y, z);
		int level = LightLevel(block, lightType);
		if (lightType == BlockLightType.Emission)
			level = System.Math.Max(level, Block.GetEmissionLightSourceLevel(block.type));
		SetLightAroundBlock(x, y, z, lightType, level, doRegeneration);
	}

	// Sets the level at the block, then spreads it: one level less each step through transparent blocks.
	public void SetLightAroundBlock (int x, int y, int z, BlockLightType lightType, int level, bool doRegeneration) {
		if (!IsInside(x, y, z))
			return;
		SetBlockLightLevel(x, y, z, lightType, level, doRegeneration);
		// From level 4 the neighbours get 3, theirs 2, theirs 1, and a level-1 block spreads
		// nothing since the next level would be 0.
		EnqueueLight(x, y, z, level);
		while (lightQueue.Count > 0) {
			IntVector3 p = lightQueue.Dequeue();
			int nextLevel = lightQueueLevels.Dequeue() - 1;
			if (nextLevel <= 0)
				continue;
			for (int i = 0; i < 6; i ++) {
				int nx = p.x + neighbourX[i], ny = p.y + neighbourY[i], nz = p.z + neighbourZ[i];
				Block neighbour = GetBlock(nx, ny, nz);
				// Only a lower level is raised, so overlapping sources keep the brightest and no
				// block is darkened; opaque blocks stop the spread, though the starting block is
				// set even if opaque.
				if (LightLevel(neighbour, lightType) < nextLevel && Block.IsTransparent(neighbour.type) && IsInside(nx, ny, nz)) {
					SetBlockLightLevel(nx, ny, nz, lightType, nextLevel, doRegeneration);
					EnqueueLight(nx, ny, nz, nextLevel);
				}
			}
		}
	}

	void EnqueueLight (int x, int y, int z, int level) {
		lightQueue.Enqueue(new IntVector3(x, y, z));
		lightQueueLevels.Enqueue(level);
	}

	public void ResetBlockLightLevel (int x, int y, int z, BlockLightType lightType) {
		// Takes the block's own current level as the source level and always queues remeshing.
		ResetLightAroundBlock(x, y, z, lightType, GetBlockLightLevel(x, y, z, lightType), true);
	}

	// Clears the light that a source of the given level at the block lit: darkens the block and every neighbour
	// lit from it (lower levels); brighter neighbours and emitters, lit from elsewhere, wait in the pending lights.
	public void ResetLightAroundBlock (int x, int y, int z, BlockLightType lightType, int level, bool doRegeneration) {
		if (!IsInside(x, y, z))
			return;
		List<IntVector3> pendingLights = lightType == BlockLightType.Sky ? pendingSkyLights : pendingEmissionLights;
		// The block is darkened first; the queue then carries each darkened block's old level.
		SetBlockLightLevel(x, y, z, lightType, 0, doRegeneration);
		EnqueueLight(x, y, z, level);
		while (lightQueue.Count > 0) {
			IntVector3 p = lightQueue.Dequeue();
			int pLevel = lightQueueLevels.Dequeue();
			for (int i = 0; i < 6; i ++) {
				int nx = p.x + neighbourX[i], ny = p.y + neighbourY[i], nz = p.z + neighbourZ[i];
				int nLevel = GetBlockLightLevel(nx, ny, nz, lightType);
				// Zero-level neighbours, including outside ones and blocks already darkened, end
				// the search there.
				if (nLevel == 0)
					continue;
				bool isEmitter = lightType == BlockLightType.Emission && Block.GetEmissionLightSourceLevel(GetBlockType(nx, ny, nz)) > 0;
				// A dimmer neighbour drew its light from this block, so it is darkened in turn
				// with its old level: from source 5, a neighbour at 4 goes to 0 and its neighbour
				// at 3 follows. An equal or brighter neighbour, or an emitter, keeps its light and
				// is recorded.
				if (nLevel < pLevel && !isEmitter) {
					SetBlockLightLevel(nx, ny, nz, lightType, 0, doRegeneration);
					EnqueueLight(nx, ny, nz, nLevel);
				} else {
					pendingLights.Add(new IntVector3(nx, ny, nz));
				}
			}
		}
	}

	// Nearest chunk centre to the block position first.
	public void SortChunksByDistance (int x, int y, int z) {
		// Compares squared distances, which order the chunks the same as true distances.
		pendingChunks.Sort(delegate (Chunk a, Chunk b) {
			return ChunkDistance(a, x, y).CompareTo(ChunkDistance(b, x, y));
		});
		chunksSorted = true;
	}

	float ChunkDistance (Chunk chunk, int x, int y) {
		// With defaults chunk (0, 0) has centre (8, 8); block (20, 8) gives dx = -12, dy = 0 and a
		// squared distance of 144.
		float dx = (chunk.x + 0.5f) * chunkBlockWidth - x;
		float dy = (chunk.y + 0.5f) * chunkBlockDepth - y;
		return dx * dx + dy * dy;
	}
}
