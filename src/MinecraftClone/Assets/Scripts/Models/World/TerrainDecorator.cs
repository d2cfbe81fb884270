/*
 * Walks every column of the world and may plant a standard tree at its stored surface height when
 * that height is above sea level. Placement blends two Perlin octaves with a term that grows
 * toward the world's edges, and columns scoring above 0.3 get a tree. The height map must be
 * filled before DecorateTerrain runs.
 */
using UnityEngine;

public class TerrainDecorator {
	public TerrainDecorator(World world) {
		this.world = world;
	}
	
	public void DecorateTerrain() {
		for (int blockX = 0; blockX < world.blocksWide; blockX++) {
			for (int blockY = 0; blockY < world.blocksDeep; blockY++) {
				DecorateBlockTerrain(blockX, blockY, 
					world.heightMap[blockX, blockY]);
			}
		}
	}
	
	private void DecorateBlockTerrain(int blockX, int blockY, int blockZ) {
		// Don't add to the world where under the ocean.
		if (blockZ > world.seaLevel) {
			Vector2 centerPoint = new Vector2(
				world.blocksWide / 2, world.blocksDeep / 2);
			float distanceToCenter = Vector2.Distance(
				new Vector2(blockX, blockY), centerPoint);
			float centerDistance = Vector2.Distance(
				new Vector2(0, 0), centerPoint);
			// The ratio is 0 at the center and 1 at corner (0, 0), so this term runs from -0.5 to
			// 0.5.
			double islandFactor = (distanceToCenter / centerDistance) - 0.5d;
			
			// Perlin for tree placement.
			double perlinSizeFactor = 64d;
			double perlin1 = world.perlin.Noise(
				blockX / perlinSizeFactor, 
				blockY / perlinSizeFactor, 
				0d);
			double perlin2 = world.perlin.Noise(
				blockX * 2 / perlinSizeFactor, 
				blockY * 2 / perlinSizeFactor, 
				0d);
			double perlin = 
				perlin1 * 4 + perlin2 * 2 + islandFactor * 1;
			
			// We're only working with the top of the world for trees.
			if (perlin > 0.3d) {
				StandardTree.Create(world, blockX, blockY, blockZ);
			}
		}
	}
	
	private World world;
}
