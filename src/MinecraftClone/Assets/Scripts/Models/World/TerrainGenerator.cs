using UnityEngine;

public class TerrainGenerator {
	// Called only once at initialization to set up references.
	public TerrainGenerator(World world) {
		this.world = world;
	}
	
	public void GenerateTerrain() {
		for (int x = 0; x < world.chunksWide; x++) {
			for (int y = 0; y < world.chunksDeep; y++) {
				GenerateChunkTerrain(world.chunks[x, y]);
			}
		}
	}
	
	private void GenerateChunkTerrain(Chunk chunk) {
		for (int x = 0; x < world.chunkBlockWidth; x++) {
			int blockX = (chunk.x * world.chunkBlockWidth) + x;
			for (int y = 0; y < world.chunkBlockDepth; y++) {
				int blockY = (chunk.y * world.chunkBlockDepth) + y;
				GenerateBlockTerrain(chunk, x, y, blockX, blockY);
			}
		}
	}
	
	private void GenerateBlockTerrain(Chunk chunk, int x, int y, 
	                                  int blockX, int blockY) {
		// Get the ground height.
		int groundHeight = GetGroundHeight(blockX, blockY);
		// Clamping to 1..blocksHigh-1 keeps z 0 as the lava layer and the surface inside the
		// column.
		if (groundHeight < 1) {
			groundHeight = 1;
		} 
		else if (groundHeight > world.blocksHigh - 1) {
			groundHeight = world.blocksHigh - 1;
		}
		
		// If world is flat, just make surface at sea level.
		if (world.type == WorldType.Flat && 
			groundHeight > world.seaLevel) {
			// Flat worlds only lower terrain that is above sea level. Lower columns keep their
			// noise height.
			groundHeight = world.seaLevel;
		}
		
		// Store lowest blocks of the world to serve as the ground.
		world.heightMap[blockX, blockY] = groundHeight;
		
		BlockType blockType = BlockType.Air;

		// Start from the top of the world and work downwards.
		for (int z = world.blocksHigh - 1; z >= 0; z--) {
			// Bands for groundHeight 50: dirt at 41–49, stone, cave or bedrock at 21–40, plain
			// stone at 1–20, lava at 0.
			if (z > groundHeight) {
				// Above ground.
				
				if (z > world.seaLevel) {
					// Above ocean.
					blockType = BlockType.Air;
				} 
				else {
					// Under ocean with no LOS, so water.
					blockType = BlockType.Water;
				}
			} 
			else if (z == groundHeight) {
				// Ground surface.
				
				if (z > world.seaLevel) {
					// Above ocean.
					blockType = BlockType.Grass;
				}
				else if (z == world.seaLevel) {
					// Beach.
					blockType = BlockType.Sand;
				}
				else {
					// Seafloor.
					blockType = BlockType.Dirt;
				}
			} 
			else if (z > groundHeight * 0.8) {
				// The layer of dirt between the surface and the stone.
				blockType = BlockType.Dirt;
			} 
			else if (z > groundHeight * 0.4) {
				// Caves only appear inside the middle half of the world on both axes. The rest of
				// this band is bedrock.
				double stoneRangeFactor = 1/4f;
				
				// Check if blocks are within the center range where caves can 
				// spawn.
				if (blockX > world.blocksWide * stoneRangeFactor && 
					blockX < world.blocksWide * (1 - stoneRangeFactor) && 
					blockY > world.blocksDeep * stoneRangeFactor && 
					blockY < world.blocksDeep * (1 - stoneRangeFactor)) {
					double perlinSizeFactor = 64;
					// z is scaled 5 times more than x and y, so cave noise changes faster
					// vertically.
					double perlin1 = world.perlin.Noise(
						blockX / perlinSizeFactor, 
						blockY / perlinSizeFactor, 
						z / perlinSizeFactor * 5);
					double perlin2 = world.perlin.Noise(
						blockX * 2 / perlinSizeFactor, 
						blockY * 2 / perlinSizeFactor, 
						z * 2 / perlinSizeFactor * 5);
					double perlin = perlin1 * 1 + perlin2 * 2;
					
					if (perlin > 0.5) {
						// Create caves.
						blockType = BlockType.Air;
					} 
					else {
						// Stone layer.
						blockType = BlockType.Stone;
					}
				}
				else {
					// Bedrock sides to prevent lava flowing out of the world.
					blockType = BlockType.Bedrock;
				}
			} 
			else if (z > 0) {
				// Stone everywhere else underground.
				blockType = BlockType.Stone;
			}
			else {
				// Lava at the bottom.
				blockType = BlockType.Lava;
				// Every lava cell is registered as an emission light source of its chunk.
				chunk.emissionLights.Add(new IntVector3(blockX, blockY, z));
			}
				
			chunk.blocks[x, y, z].type = blockType;
		}
	}
	
	private int GetGroundHeight(int blockX, int blockY) {
		// Limit world to an island by creating a falloff.
		Vector2 centerPoint = new Vector2(
			world.blocksWide / 2, world.blocksDeep / 2);
		float distanceToCenter = Vector2.Distance(
			new Vector2(blockX, blockY), centerPoint);
		float centerDistance = Vector2.Distance(
			new Vector2(0, 0), centerPoint);
		// 0.5 at the center, 0 halfway to the corner distance, -0.5 at the corners. Times 16, this
		// shifts height by up to 8 blocks either way.
		double islandFactor = 0.5d - (distanceToCenter / centerDistance);
		
		// Use some Perlin noise with different scaling levels and blend the 
		// results together.
		double perlinSizeFactor = 64d;
		double perlin1 = world.perlin.Noise(
			blockX / perlinSizeFactor, 
			blockY / perlinSizeFactor, 
			0d);
		double perlin2 = world.perlin.Noise(
			blockX * 2 / perlinSizeFactor, 
			blockY * 2 / perlinSizeFactor, 
			0d);
		double perlin4 = world.perlin.Noise(
			blockX * 4 / perlinSizeFactor, 
			blockY * 4 / perlinSizeFactor, 
			0d);
		double perlin8 = world.perlin.Noise(
			blockX * 8 / perlinSizeFactor, 
			blockY * 8 / perlinSizeFactor, 
			0d);
		double perlin16 = world.perlin.Noise(
			blockX * 16 / perlinSizeFactor, 
			blockY * 16 / perlinSizeFactor, 
			0d);
		double perlin = 
			islandFactor * 16 + 
			perlin1 * 16 + 
			perlin2 * 8 + 
			perlin4 * 4 + 
			perlin8 * 2 +
			perlin16 * 1;

		// Move it up to sea level.
		int height = (int)perlin + world.seaLevel;
		
		
		// The int cast truncates toward zero (e.g. -3.7 becomes -3) before sea level is added. The
		// caller clamps the result.
		return height;
	}
	
	private World world;
}
