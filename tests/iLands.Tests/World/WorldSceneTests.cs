using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Issue 3 in the Game scene: WorldBehavior applies the saved edits, meshes the chunks nearest the player first, then combines each
	// cluster's chunks, and builds the ocean, its floor and the boundaries from the world's size.
	[Collection("Game")]
	public class WorldSceneTests {
		static Mesh MeshOf(Transform transform) {
			return transform.GetComponent<MeshFilter>().sharedMesh;
		}

		static int Vertices(Transform transform) {
			// A chunk with no mesh yet counts as 0 vertices.
			return MeshOf(transform) == null ? 0 : MeshOf(transform).vertexCount;
		}

		/// <summary>
		/// A chunk sits at 16 times its index on x and z, so LandChunk(4, 4) is at (64, 0, 64).
		/// </summary>
		static Transform LandChunk(int x, int y) {
			foreach (Transform cluster in GameObject.Find("Land").transform)
				foreach (Transform chunk in cluster)
					if (chunk.position == new Vector3(x * 16, 0, y * 16))
						return chunk;
			return null;
		}

		[Fact]
		public void SavedEditsComeBeforeLight_ChunksNearestThePlayerMeshFirst_ClustersCombineThem() {
			TestGame game = new TestGame();
			// Saved edits change the blocks before light is made: a Light block and an air pocket deep in the stone.
			DatabaseHelper.ExecuteNonQuery("INSERT INTO world_updates VALUES (1, 64, 64, 5, " + (int) BlockType.Light + "), (1, 65, 64, 5, 0)");
			game.OpenSoloList();
			game.Run("click \"UI Root/Game Window/Window/Play Button\"", "frames 2");
			// Chunk (4, 4) holds the edit at 64, 64 and is meshed within two frames; corner chunk
			// (0, 0) is not yet.
			Assert.True(Vertices(LandChunk(4, 4)) > 0);
			Assert.Equal(0, Vertices(LandChunk(0, 0)));
			// The pocket next to the Light block gets 15 − 1 = 14 and no sky light.
			Assert.StartsWith("block 65 64 5: Air, flags none, sky light 0, emission light 14", game.Run("block 65 64 5"));

			game.Run("frames 200");
			Assert.True(Vertices(LandChunk(0, 0)) > 0);
			foreach (Transform cluster in GameObject.Find("Land").transform) {
				int chunkVertices = 0;
				foreach (Transform chunk in cluster) {
					chunkVertices += Vertices(chunk);
					// The cluster draws the combined mesh, so its vertex count is the sum of its
					// chunks'.
					Assert.False(chunk.GetComponent<MeshRenderer>().enabled);
				}
				Assert.Equal(chunkVertices, Vertices(cluster));
				Assert.True(cluster.GetComponent<MeshRenderer>().enabled);
			}

			Assert.Equal(new Vector3(128, 67, 128), GameObject.Find("Boundaries").GetComponent<MeshCollider>().sharedMesh.bounds.size);
			// The ocean reaches 512 past each side: 128 + 1024 = 1152.
			Assert.Equal(128 + 2 * 512, MeshOf(GameObject.Find("Ocean").transform).bounds.size.x);
			Assert.True(Vertices(GameObject.Find("Ocean Floor").transform) > 0);
		}
	}
}
