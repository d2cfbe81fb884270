/*
 * Exercises World.SetBlockType on a freshly built seed-7 island and checks sky and emission light
 * and the pending chunk queue after each change. Each test clears pendingChunks first, so the only
 * chunks seen afterwards are those the change queued.
 */
using System.Linq;
using Xunit;

namespace iLands.Tests {
	// World.SetBlockType with regeneration, as building, mining and the network change blocks; each test builds its own island.
	[Collection("Game")]
	public class BlockChangeTests {
		/// <summary>
		/// Field initializers run for each fact, so every test edits its own island.
		/// </summary>
		World world = Island.Build(7);

		int Sky (int x, int y, int z) {
			return world.GetBlockLightLevel(x, y, z, BlockLightType.Sky);
		}

		int Emission (int x, int y, int z) {
			return world.GetBlockLightLevel(x, y, z, BlockLightType.Emission);
		}

		Chunk ChunkOf (int x, int y) {
			return world.chunks[x / world.chunkBlockWidth, y / world.chunkBlockDepth];
		}

		[Fact]
		public void OpaqueBlockOverOpenSkyDarkensBelowAndRemovingItBringsTheSkyBack () {
			// Picks a land column above the sea, not at x 0, with empty space above the ground, so
			// the stone at z + 3 stands in open sky.
			IntVector3 c = Island.Columns(world).First(g => g.z > world.seaLevel && g.x > 0 && world.SpaceAroundIsEmpty(g.x, g.y, g.z + 1, 1, 1, 5));
			world.pendingChunks.Clear();
			world.SetBlockType(c.x, c.y, c.z + 3, BlockType.Stone);
			// The stone reads 0, and the two blocks under it read 14: their sky light now comes
			// one step from the side.
			Assert.Equal(new[] { 14, 14, 0 }, new[] { Sky(c.x, c.y, c.z + 1), Sky(c.x, c.y, c.z + 2), Sky(c.x, c.y, c.z + 3) });
			Assert.Contains(ChunkOf(c.x, c.y), world.pendingChunks);
			Assert.False(world.chunksSorted);

			world.SetBlockType(c.x, c.y, c.z + 3, BlockType.Air);
			// With the stone gone, sky light falls straight down at 15 again.
			Assert.Equal(new[] { 15, 15, 15 }, new[] { Sky(c.x, c.y, c.z + 1), Sky(c.x, c.y, c.z + 2), Sky(c.x, c.y, c.z + 3) });
		}

		[Fact]
		public void LightBlockInADarkCaveLightsItAndRemovingItTakesTheLightAway () {
			// Searches every column below its ground height for an air block with air on its +x
			// side.
			IntVector3 c = Island.Columns(world).SelectMany(g => Enumerable.Range(1, g.z - 1).Select(z => new IntVector3(g.x, g.y, z)))
				.First(p => world.GetBlockType(p.x, p.y, p.z) == BlockType.Air && world.GetBlockType(p.x + 1, p.y, p.z) == BlockType.Air);
			world.pendingChunks.Clear();
			world.SetBlockType(c.x, c.y, c.z, BlockType.Light);
			// The Light block reads 15, and its neighbour one step away reads 14.
			Assert.Equal(new[] { 15, 14 }, new[] { Emission(c.x, c.y, c.z), Emission(c.x + 1, c.y, c.z) });
			Assert.Contains(ChunkOf(c.x, c.y), world.pendingChunks);

			world.SetBlockType(c.x, c.y, c.z, BlockType.Air);
			// A range of 15 each way covers all that a level-15 source can reach, and z starts at
			// 1 because layer 0 is lava.
			for (int x = c.x - 15; x <= c.x + 15; x ++)
				for (int y = c.y - 15; y <= c.y + 15; y ++)
					for (int z = 1; z < world.blocksHigh; z ++)
						Assert.Equal(0, Emission(x, y, z));
		}
	}
}
