/*
 * Builds a seed-7 island through the real menu and Game scene, then checks its terrain, trees,
 * water flags and light column by column. Island.Build and Island.Columns are shared with other
 * test classes. IslandFixture builds one island that all IslandTests facts read. Seed 8 and flat
 * worlds are generated directly from World for comparison.
 */
using System.Collections.Generic;
using Xunit;

namespace iLands.Tests {
	public static class Island {
		// A solo world of that seed as the Game scene makes it, played until every chunk is meshed and lit.
		public static World Build (int seed) {
			// Each call gets a new TestGame and data folder, so a second Build starts from
			// nothing.
			TestGame game = new TestGame();
			// The seed is written before Solo is opened, so Play generates the world from it.
			DatabaseHelper.ExecuteNonQuery("UPDATE world SET seed = " + seed);
			game.OpenSoloList();
			game.Run("click \"UI Root/Game Window/Window/Play Button\"", "frames 1");
			Net.Until(game, () => World.gameInstance.pendingChunks.Count == 0);
			return World.gameInstance;
		}

		// Every column as (x, y, ground height).
		public static IEnumerable<IntVector3> Columns (World world) {
			// Lazily yields one entry per column, with z taken from heightMap as the ground
			// block's height.
			for (int x = 0; x < world.blocksWide; x ++)
				for (int y = 0; y < world.blocksDeep; y ++)
					yield return new IntVector3(x, y, world.heightMap[x, y]);
		}
	}

	/// <summary>
	/// xUnit creates this once per test class, so every IslandTests fact reads the same island and
	/// must not change it.
	/// </summary>
	public class IslandFixture {
		public World world = Island.Build(7);
	}

	[Collection("Game")]
	public class IslandTests : IClassFixture<IslandFixture> {
		World world;

		public IslandTests (IslandFixture fixture) {
			world = fixture.world;
		}

		/// <summary>
		/// Strictly inside the middle half on both axes, for example x from 33 to 95 when the world
		/// is 128 wide.
		/// </summary>
		bool InMiddle (int x, int y) {
			return x > world.blocksWide / 4 && x < world.blocksWide * 3 / 4 && y > world.blocksDeep / 4 && y < world.blocksDeep * 3 / 4;
		}

		[Fact]
		public void IslandHasGrassBeachSeaDirtStoneCavesBedrockLavaAndTrees () {
			Dictionary<BlockType, int> counts = new Dictionary<BlockType, int>();
			int sea = world.seaLevel;
			foreach (IntVector3 c in Island.Columns(world)) {
				BlockType top = world.GetBlockType(c.x, c.y, c.z);
				// Ground above the sea is grass, ground exactly at sea level is sand, and ground
				// below it is dirt.
				if (c.z > sea)
					Assert.Contains(top, new[] { BlockType.Grass, BlockType.WoodTrunk }); // a trunk stands in the ground
				else
					Assert.Equal(c.z == sea ? BlockType.Sand : BlockType.Dirt, top);
				// Columns higher than 5 have dirt right under their top block.
				if (c.z > 5)
					Assert.Equal(BlockType.Dirt, world.GetBlockType(c.x, c.y, c.z - 1));
				Assert.Equal(BlockType.Lava, world.GetBlockType(c.x, c.y, 0));
				for (int z = 1; z < world.blocksHigh; z ++) {
					BlockType type = world.GetBlockType(c.x, c.y, z);
					counts[type] = counts.GetValueOrDefault(type) + 1;
					if (z > c.z && z <= sea)
						Assert.Equal(BlockType.Water, type);
					// Air underground is allowed only in the middle and bedrock only outside it,
					// because the assertion ties each to InMiddle.
					if (z < c.z && (type == BlockType.Air || type == BlockType.Bedrock)) // caves in the middle, bedrock at the sides
						Assert.Equal(type == BlockType.Air, InMiddle(c.x, c.y));
				}
			}
			foreach (BlockType type in new[] { BlockType.Grass, BlockType.Sand, BlockType.Stone, BlockType.Bedrock, BlockType.WoodTrunk, BlockType.WoodBranch })
				Assert.True(counts.ContainsKey(type), type + " missing");
			Assert.True(counts[BlockType.Grass] > 1000 && counts[BlockType.Water] > counts[BlockType.Grass]);
			int coast = 0;
			for (int i = 0; i < world.blocksWide; i ++)
				coast += (world.heightMap[i, 0] < sea ? 1 : 0) + (world.heightMap[i, world.blocksDeep - 1] < sea ? 1 : 0);
			Assert.True(coast > world.blocksWide, "sea around the island");
		}

		// Up the trunk, branches grow shorter: some arms above the lowest ones stop at one block.
		[Fact]
		public void TreeBranchesTaperUpTheTrunk () {
			int arms = 0, shortArms = 0;
			// Walks up each trunk from ground height and looks only at branches on the +y side.
			foreach (IntVector3 c in Island.Columns(world))
				for (int z = c.z; world.GetBlockType(c.x, c.y, z) == BlockType.WoodTrunk; z ++)
					if (world.GetBlockType(c.x, c.y + 1, z) == BlockType.WoodBranch) {
						arms ++;
						// An arm is short when the branch at y + 1 has no branch at y + 2.
						shortArms += world.GetBlockType(c.x, c.y + 2, z) == BlockType.WoodBranch ? 0 : 1;
					}
			Assert.True(arms > 0 && shortArms > 0, arms + " arms, " + shortArms + " short");
		}

		[Fact]
		public void SeaTopLayerIsTheWaterSurface () {
			foreach (IntVector3 c in Island.Columns(world)) {
				for (int z = 0; z < world.blocksHigh; z ++)
					Assert.Equal(z == world.seaLevel && c.z < z, world.HasBlockFlag(c.x, c.y, z, BlockFlag.IsWaterSurface));
			}
		}

		[Fact]
		public void SkyLightFallsToTheFirstOpaqueBlockDimmerUnderWaterCavesDarkLavaLit () {
			foreach (IntVector3 c in Island.Columns(world)) {
				int expected = 15;
				// Walks down through blocks that pass sky light: air keeps 15, and each water
				// block takes one off, so three water blocks down reads 12.
				for (int z = world.blocksHigh - 1; z >= 0 && Block.IsSkyLightSourceable(world.GetBlockType(c.x, c.y, z)); z --) {
					if (world.GetBlockType(c.x, c.y, z) == BlockType.Water)
						expected --;
					Assert.Equal(expected, world.GetBlockLightLevel(c.x, c.y, z, BlockLightType.Sky));
				}
				for (int z = 1; z < c.z; z ++) {
					if (world.GetBlockType(c.x, c.y, z) == BlockType.Air) {
						Assert.Equal(0, world.GetBlockLightLevel(c.x, c.y, z, BlockLightType.Sky));
						Assert.Equal(0, world.GetBlockLightLevel(c.x, c.y, z, BlockLightType.Emission));
					}
				}
				// The lava layer at z 0 reads emission 12 in every column.
				Assert.Equal(12, world.GetBlockLightLevel(c.x, c.y, 0, BlockLightType.Emission));
			}
		}

		[Fact]
		public void SameSeedGivesTheSameIslandBlockForBlock () {
			World again = Island.Build(7);
			for (int x = 0; x < world.chunksWide; x ++)
				for (int y = 0; y < world.chunksDeep; y ++)
					Assert.Equal(world.chunks[x, y].blocks, again.chunks[x, y].blocks); // types, light and flags
			// Only terrain is generated for seed 8, which is enough to compare height maps.
			World other = new World(8, WorldType.Normal);
			other.terrainGenerator.GenerateTerrain();
			Assert.NotEqual(world.heightMap, other.heightMap);
		}

		[Fact]
		public void FlatWorldHasItsSurfaceAtSeaLevel () {
			World flat = new World(7, WorldType.Flat);
			flat.terrainGenerator.GenerateTerrain();
			flat.terrainDecorator.DecorateTerrain();
			foreach (IntVector3 c in Island.Columns(flat)) {
				// The flat world's ground is the seed-7 island height capped at sea level, with
				// air just above the sea.
				Assert.Equal(System.Math.Min(world.heightMap[c.x, c.y], flat.seaLevel), c.z);
				if (c.z == flat.seaLevel)
					Assert.Equal(BlockType.Sand, flat.GetBlockType(c.x, c.y, c.z));
				Assert.Equal(BlockType.Air, flat.GetBlockType(c.x, c.y, flat.seaLevel + 1));
			}
		}
	}
}
