/*
 * Checks World's rules for light, water, chunk queueing and bounds on a world of seed 1 that is
 * never generated. Each fact gets a new world from the field initializer, so blocks set in one
 * test do not reach another. Light is spread and reset by direct calls, and pendingEmissionLights
 * is replayed by hand as the generator would.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace iLands.Tests {
	// The rules the island rests on, in an empty (all Air) world.
	[Collection("Game")]
	public class WorldRuleTests {
		World world = new World(1, WorldType.Normal);

		int Emission (int x, int y, int z) {
			return world.GetBlockLightLevel(x, y, z, BlockLightType.Emission);
		}

		/// <summary>
		/// Both corners are inclusive: 10 to 14 is five blocks a side.
		/// </summary>
		void Box (int x0, int y0, int z0, int x1, int y1, int z1, BlockType type) {
			for (int x = x0; x <= x1; x ++)
				for (int y = y0; y <= y1; y ++)
					for (int z = z0; z <= z1; z ++)
						world.SetBlockType(x, y, z, type, false);
		}

		[Fact]
		public void LightSpreadsOneLessEachStepAndResetClearsOnlyWhatItsSourceLit () {
			world.SetBlockType(21, 20, 20, BlockType.Stone, false);
			// Spreads level 15 from (20, 20, 20), which is air, so the level is given explicitly.
			world.SetLightAroundBlock(20, 20, 20, BlockLightType.Emission, 15, false);
			world.SetBlockType(40, 20, 20, BlockType.Light, false);
			world.SetLightAroundBlock(40, 20, 20, BlockLightType.Emission, false); // an emitter spreads its own level
			// east of the stone the light comes round it: two steps more
			Assert.Equal(new[] { 14, 13, 0, 11, 6, 15 }, new[] { Emission(19, 20, 20), Emission(18, 20, 20), Emission(21, 20, 20), Emission(22, 20, 20), Emission(27, 20, 20), Emission(40, 20, 20) });

			// The reset clears what that source lit and queues the edges where other light remains
			// to be spread again.
			world.ResetLightAroundBlock(20, 20, 20, BlockLightType.Emission, 15, false);
			Assert.NotEmpty(world.pendingEmissionLights);
			foreach (IntVector3 p in world.pendingEmissionLights) // as LightGenerator spreads pending light
				world.SetLightAroundBlock(p.x, p.y, p.z, BlockLightType.Emission, false);
			// After the replay, only the emitter at 40 lights the row: x 27 reads 15 − 13 = 2 and
			// x 35 reads 15 − 5 = 10.
			Assert.Equal(new[] { 0, 0, 2, 10, 15 }, new[] { Emission(20, 20, 20), Emission(19, 20, 20), Emission(27, 20, 20), Emission(35, 20, 20), Emission(40, 20, 20) });
		}

		[Fact]
		public void WaterFillsConnectedFillableBlocksUpToSeaLevel () {
			int sea = world.seaLevel;
			// A stone tub with a 3 × 3 air inside from sea − 2 upward, and Leaves at its bottom
			// centre.
			Box(10, 10, sea - 3, 14, 14, sea + 2, BlockType.Stone);
			Box(11, 11, sea - 2, 13, 13, sea + 2, BlockType.Air);
			world.SetBlockType(12, 12, sea - 2, BlockType.Leaves, false);
			// Filling from above sea level fills nothing.
			Assert.Empty(world.FillWithWater(12, 12, sea + 1));

			List<IntVector3> filled = world.FillWithWater(12, 12, sea);
			// 3 × 3 columns times 3 levels (sea − 2 to sea) make 27; the Leaves block is among
			// them and keeps its type but gets the water-filled flag.
			Assert.Equal(27, filled.Distinct().Count());
			Assert.Equal(BlockType.Leaves, world.GetBlockType(12, 12, sea - 2));
			Assert.True(world.HasBlockFlag(12, 12, sea - 2, BlockFlag.IsWaterFilled));
			Assert.Equal(new[] { BlockType.Water, BlockType.Air }, new[] { world.GetBlockType(11, 13, sea), world.GetBlockType(11, 13, sea + 1) });
			Assert.Equal(new[] { false, true }, new[] { world.HasBlockFlag(11, 13, sea - 1, BlockFlag.IsWaterSurface), world.HasBlockFlag(11, 13, sea, BlockFlag.IsWaterSurface) });
			// The stone wall beside the water at sea level counts as adjacent, but the air
			// directly above the water does not.
			Assert.Equal(new[] { false, true }, new[] { world.AdjacentToWater(12, 12, sea + 1), world.AdjacentToWater(10, 12, sea) });
		}

		[Fact]
		public void AChangedBlockQueuesItsChunkAndTheNeighbourAcrossAChunkEdge () {
			world.pendingChunks.Clear();
			world.SetBlockType(16, 17, 5, BlockType.Stone);
			// x 16 is the first column of chunk column 1, so the chunk across the edge at x 0 is
			// queued after it; y 17 is not on an edge, so no y neighbour is queued.
			Assert.Equal(new[] { world.chunks[1, 1], world.chunks[0, 1] }, world.pendingChunks);
			Assert.False(world.chunksSorted);
		}

		[Fact]
		public void PendingChunksSortNearestTheGivenPositionFirst () {
			// Position 100, 20 falls in chunk (6, 1), which sorts first; chunk (0, 7), the far
			// corner, sorts last.
			world.SortChunksByDistance(100, 20, 40);
			Assert.True(world.chunksSorted);
			Assert.Equal(new[] { world.chunks[6, 1], world.chunks[0, 7] }, new[] { world.pendingChunks[0], world.pendingChunks[world.pendingChunks.Count - 1] });
			// A fresh world has every chunk pending, each exactly once.
			Assert.Equal(world.chunksWide * world.chunksDeep, world.pendingChunks.Distinct().Count());
		}

		[Fact]
		public void OutsideTheWorldIsAirWithoutLightAndCannotBeChanged () {
			// x = blocksWide and x = −1 are off the world, so neither write has any effect.
			world.SetBlockType(world.blocksWide, 0, 0, BlockType.Stone);
			world.SetBlockFlag(-1, 0, 0, BlockFlag.IsWaterFilled);
			world.SetLightAroundBlock(0, 0, world.blocksHigh - 1, BlockLightType.Sky, 15, false);
			Assert.Equal(BlockType.Air, world.GetBlockType(world.blocksWide, 0, 0));
			Assert.False(world.HasBlockFlag(-1, 0, 0, BlockFlag.IsWaterFilled));
			// The top layer keeps its light, while one layer above the world reads 0.
			Assert.Equal(new[] { 15, 0 }, new[] { world.GetBlockLightLevel(0, 0, world.blocksHigh - 1, BlockLightType.Sky), world.GetBlockLightLevel(0, 0, world.blocksHigh, BlockLightType.Sky) });
		}
	}
}
