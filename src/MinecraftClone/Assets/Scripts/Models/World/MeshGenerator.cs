using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Builds each chunk's land, transparent and water lists. Faces are only emitted while visiting
/// transparent or partial blocks, so a solid block's visible face is added from the empty cell next
/// to it and tagged with the solid block's type.
/// </summary>
public class MeshGenerator {
	// Called only once at initialization to set up references.
	public MeshGenerator(World world) {
		this.world = world;
	}
	
	public void GenerateMesh() {
		for (int x = 0; x < world.chunksWide; x++) {
			for (int y = 0; y < world.chunksDeep; y++) {
				GenerateChunkMesh(world.chunks[x, y]);
			}
		}
	}
	
	public void GenerateChunkMesh(Chunk chunk) {
		for (int x = 0; x < world.chunkBlockWidth; x++) {
			int blockX = (chunk.x * world.chunkBlockWidth) + x;
			for (int y = 0; y < world.chunkBlockDepth; y++) {
				int blockY = y + (chunk.y * world.chunkBlockDepth);
				for (int z = 0; z < world.chunkBlockHeight; z++) {
					int blockZ = z;
					GenerateBlockMesh(chunk, x, y, z, blockX, blockY, blockZ);
				} // Next block
			} // Next y row
		} // Next x row
	}
	
	private void GenerateBlockMesh(Chunk chunk, int x, int y, int z, 
	                               int blockX, int blockY, int blockZ) {
		// Skip mesh generation for solid full blocks.
		BlockType blockType = chunk.blocks[x, y, z].type;
		// A solid full block adds nothing itself. Its faces come from adjacent transparent or
		// partial blocks, so changing these predicates changes which faces exist at all.
		if (!Block.IsTransparent(blockType) && !Block.IsPartialBlock(blockType)) {
			return;
		}
		
		// Block lighting.
		int skyLightLevel = chunk.blocks[x, y, z].skyLightLevel;
		int emissionLightLevel = chunk.blocks[x, y, z].emissionLightLevel;
		
		// Inherit light levels from partial blocks above
		if (Block.GetBlockHeight(blockType) < 1) {
			// Blocks shorter than 1 use the larger of their own sky light and the sky light of the
			// block at z + 1.
			int lightLevel = world.GetBlockLightLevel(
				blockX, blockY, blockZ + 1, BlockLightType.Sky);
			skyLightLevel = (lightLevel > skyLightLevel) ? lightLevel
				: skyLightLevel;
		}
			
		
		// Add left side.
		if (blockY > 0) {
			// Faces toward the world edge are never built. Each neighbour face is clipped to the
			// height returned by GetBlockHeight rather than drawn full height.
			BlockType adjacentBlockType = world.GetBlockType(
				blockX, blockY - 1, blockZ);
			float adjacentBlockHeight = GetBlockHeight(
				blockX, blockY, blockZ, adjacentBlockType);
			
			// The fixed shade factors give each direction flat shading: 0.65 for y sides, 0.75 for
			// x sides, 0.55 bottom, 0.85 top.
			AddBlockSide(x + 1, y, z, 
			             x + 1, y, z + adjacentBlockHeight, 
			             x, y, z + adjacentBlockHeight, 
			             x, y, z, 
			             chunk, adjacentBlockType, blockType, 
			             BlockFace.Side, 0.65f, 
			             skyLightLevel, emissionLightLevel);
		}

		// Add front side.
		if (blockX > 0) {
			BlockType adjacentBlockType = world.GetBlockType(
				blockX - 1, blockY, blockZ);
			float adjacentBlockHeight = GetBlockHeight(
				blockX, blockY, blockZ, adjacentBlockType);
			
			AddBlockSide(x, y, z,
			             x, y, z + adjacentBlockHeight, 
			             x, y + 1, z + adjacentBlockHeight, 
			             x, y + 1, z, 
			             chunk, adjacentBlockType, blockType,
			             BlockFace.Side, 0.75f, 
			             skyLightLevel, emissionLightLevel);
		}
		
		// Add right side.
		if (blockY < world.blocksDeep - 1) {
			BlockType adjacentBlockType = world.GetBlockType(
				blockX, blockY + 1, blockZ);
			float adjacentBlockHeight = GetBlockHeight(
				blockX, blockY, blockZ, adjacentBlockType);
			
			AddBlockSide(x, y + 1, z,
			             x, y + 1, z + adjacentBlockHeight, 
			             x + 1, y + 1, z + adjacentBlockHeight, 
			             x + 1, y + 1, z, 
			             chunk, adjacentBlockType, blockType,
			             BlockFace.Side, 0.65f, 
			             skyLightLevel, emissionLightLevel);
		}
		
		// Add back side.
		if (blockX < world.blocksWide - 1) {
			BlockType adjacentBlockType = world.GetBlockType(
				blockX + 1, blockY, blockZ);
			float adjacentBlockHeight = GetBlockHeight(
				blockX, blockY, blockZ, adjacentBlockType);
			
			AddBlockSide(x + 1, y + 1, z,
			             x + 1, y + 1, z + adjacentBlockHeight, 
			             x + 1, y, z + adjacentBlockHeight, 
			             x + 1, y, z, 
			             chunk, adjacentBlockType, blockType,
			             BlockFace.Side, 0.75f, 
			             skyLightLevel, emissionLightLevel);
		}
		
		// Add bottom side.
		if (blockZ < world.blocksHigh - 1) {
			BlockType adjacentBlockType = world.GetBlockType(
				blockX, blockY, blockZ + 1);
			
			AddBlockSide(x + 1, y, z + 1, 
			             x + 1, y + 1, z + 1, 
			             x, y + 1, z + 1, 
			             x, y, z + 1, 
			             chunk, adjacentBlockType, blockType,
			             BlockFace.Bottom, 0.55f, 
			             skyLightLevel, emissionLightLevel);
		}
		
		// Add top side.
		if (blockZ > 0) {
			BlockType adjacentBlockType = world.GetBlockType(
				blockX, blockY, blockZ - 1);
			float adjacentBlockHeight = GetBlockHeight(
				blockX, blockY, blockZ, adjacentBlockType);
			
			// Only a full-height block below gets its top face here. A partial block's top is
			// added at its own height by the partial-block step further down, since partial blocks
			// always get past the early return.
			if (adjacentBlockHeight >= 1) {
				AddBlockSide(x, y, z - 1 + adjacentBlockHeight, 
				             x, y + 1, z - 1 + adjacentBlockHeight, 
				             x + 1, y + 1, z - 1 + adjacentBlockHeight, 
				             x + 1, y, z - 1 + adjacentBlockHeight, 
				             chunk, adjacentBlockType, blockType, 
				             BlockFace.Top, 0.85f, 
				             skyLightLevel, emissionLightLevel);
			}
			
		}
		
		// Add extra mesh for partial blocks.
		float blockHeight = Block.GetBlockHeight(blockType);
		if (Block.IsPartialBlock(blockType)) {
			// Air as the neighbour makes IsBlockSideValid pass for any non-Air partial block.
			AddBlockSide(x, y, z + blockHeight, 
			             x, y + 1, z + blockHeight, 
			             x + 1, y + 1, z + blockHeight, 
			             x + 1, y, z + blockHeight, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Top, 0.85f, 
			             skyLightLevel, emissionLightLevel);
		}
		
		// If block is surface water, override some of the block sides 
		// previously added and make a slightly sunken face, a.k.a. the water 
		// surface.
		if (world.HasBlockFlag(blockX, blockY, blockZ, BlockFlag.IsWaterSurface)) {
			float fillHeight = Block.GetBlockHeight(BlockType.Water);
			// The surface sits at water's fill height and gets a back side, so it is also built
			// facing the other way.
			AddWaterSide(x, y, z + fillHeight, 
			             x, y + 1, z + fillHeight, 
			             x + 1, y + 1, z + fillHeight, 
			             x + 1, y, z + fillHeight, 
			             chunk, 1.0f, 
			             skyLightLevel, emissionLightLevel, 
			             true);
		}
		
		// Add extra mesh for double-sided blocks like tables.
		if (Block.IsDoubleSided(blockType)) {
			// The 0.01 offset keeps these faces just inside the cell instead of coinciding with
			// faces on the cell boundary.
			float d = 0.01f;
			
			// Sides.
			AddBlockSide(x + 1, y + d, z, 
			             x + 1, y + d, z + blockHeight, 
			             x, y + d, z + blockHeight, 
			             x, y + d, z, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Side, 0.6f, 
			             skyLightLevel, emissionLightLevel);
			AddBlockSide(x + d, y, z, 
			             x + d, y, z + blockHeight, 
			             x + d, y + 1, z + blockHeight, 
			             x + d, y + 1, z, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Side, 0.7f, 
			             skyLightLevel, emissionLightLevel);
			AddBlockSide(x, y + 1 - d, z, 
			             x, y + 1 - d, z + blockHeight, 
			             x + 1, y + 1 - d, z + blockHeight, 
			             x + 1, y + 1 - d, z, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Side, 0.6f, 
			             skyLightLevel, emissionLightLevel);
			AddBlockSide(x + 1 - d, y + 1, z, 
			             x + 1 - d, y + 1, z + blockHeight, 
			             x + 1 - d, y, z + blockHeight, 
			             x + 1 - d, y, z, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Side, 0.7f, 
			             skyLightLevel, emissionLightLevel);
			
			// Top.
			AddBlockSide(x, y, z + d, 
			             x, y + 1, z + d, 
			             x + 1, y + 1, z + d, 
			             x + 1, y, z + d, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Bottom, 0.8f, 
			             skyLightLevel, emissionLightLevel);
			AddBlockSide(x + 1, y, z + blockHeight - d, 
			             x + 1, y + 1, z + blockHeight - d, 
			             x, y + 1, z + blockHeight - d, 
			             x, y, z + blockHeight - d, 
			             chunk, blockType, BlockType.Air, 
			             BlockFace.Top, 0.5f, 
			             skyLightLevel, emissionLightLevel);
		}
		
	}
	
	/// <summary>
	/// Water not flagged as a surface counts as height 1, so faces against it span the whole side.
	/// Every other type uses its normal height.
	/// </summary>
	private float GetBlockHeight(int x, int y, int z, BlockType blockType) {
		// Returns a full height if it shouldn't be rendered as a water surface
		// when checking the block above. In addition, validate with blockType
		// just to be safe.
		if (blockType == BlockType.Water && 
		    !world.HasBlockFlag(x, y, z, BlockFlag.IsWaterSurface)) {
			return 1.0f;
		} 
		else {
			return Block.GetBlockHeight(blockType);
		}
	}
	
	/// <summary>
	/// Rules in order: Air never draws; water never draws against a fillable neighbour; equal types
	/// cull each other, except partial blocks and Table.
	/// </summary>
	private bool IsBlockSideValid(BlockType blockType, 
	                              BlockType neighborBlockType) {
		if (blockType == BlockType.Air) {
			// Invalid because there's nothing actually there.
			return false;
		}
		else if (blockType == BlockType.Water && 
		Block.IsFillable(neighborBlockType)) {
			// Invalid if next to something the water can fill up, this prevents
			// double water sides and flat water against things like tables.
			return false;
		}
		// Invalid if both blocks are transparent (exception for partial 
		// blocks).
		else if (blockType == neighborBlockType && 
		         !Block.IsPartialBlock(blockType) && 
		         blockType != BlockType.Table) {
			return false;
		}
		return true;
	}
	
	private void AddBlockSide(float x1, float y1, float z1,
	                           float x2, float y2, float z2,
	                           float x3, float y3, float z3,
	                           float x4, float y4, float z4,
	                           Chunk chunk,
	                           BlockType blockType, 
	                           BlockType neighborBlockType, 
	                           BlockFace blockFace, float blockFaceColor, 
	                           int skyLightLevel, int emissionLightLevel) {
		
		if (!IsBlockSideValid(blockType, neighborBlockType)) {
			// Block side exists where a block isn't, so no need to draw.
			// Also keeps water from stacking and some outlining for blocks
			// touching.
			return;
		}
		
		// Water has a slightly different mesh and material, so treat it 
		// differently.
		if (blockType == BlockType.Water) {
			AddWaterSide(x1, y1, z1,
				         x2, y2, z2,
				         x3, y3, z3,
				         x4, y4, z4,
				         chunk,
				         1.0f,
			             skyLightLevel, emissionLightLevel,
				         false);
			return;
		}
		 
		List<Vector3> vertices;
		List<Vector2> uvs;
		List<Color> colors;
		List<int> triangles;
		// The list is chosen by the face's own type, so a solid neighbour's face goes to the land
		// lists even when added while visiting a transparent block.
		if (Block.IsTransparent(blockType)) {
		    // Transparent blocks get their own list of vertex stuff, one more 
			// of a limitation of Unity meshes.
			vertices = chunk.transparentVertices;
			uvs = chunk.transparentUvs;
			colors = chunk.transparentColors;
			triangles = chunk.transparentTriangles;
		}
		else {
			// Solid blocks like stone.
		    vertices = chunk.landVertices;
			uvs = chunk.landUvs;
			colors = chunk.landColors;
			triangles = chunk.landTriangles;
		}

		// Read the count before adding, since triangle indices are offsets into this list.
		// Vertices swap y and z, so world z (height) becomes Unity's up axis. Both triangles use
		// the same winding, which decides the quad's front side.
		int vertexIndex = vertices.Count;
		
		// Transform to Minecraft coordinates, since I got the models
		// from Minecraft.
		vertices.Add(new Vector3(x1, z1, y1));
		vertices.Add(new Vector3(x2, z2, y2));
		vertices.Add(new Vector3(x3, z3, y3));
		vertices.Add(new Vector3(x4, z4, y4));

		// Lighting and color tints.
		float lightShade = blockFaceColor * world.lightAmounts[skyLightLevel];
		float emissionShade = blockFaceColor * 
			world.lightAmounts[emissionLightLevel];
		// Alpha holds the emission shade, not opacity. Example: face factor 0.75 with a
		// lightAmounts entry of 0.8 gives 0.6. lightAmounts needs an entry for every light level
		// passed in.
		Color color = new Color(lightShade, lightShade, lightShade, 
			emissionShade);

		colors.Add(color);
		colors.Add(color);
		colors.Add(color);
		colors.Add(color);

		// Triangles for each side.
		triangles.Add(vertexIndex + 0);
		triangles.Add(vertexIndex + 1);
		triangles.Add(vertexIndex + 2);
		triangles.Add(vertexIndex + 2);
		triangles.Add(vertexIndex + 3);
		triangles.Add(vertexIndex + 0);

		// Texture the side depending on the block type by choosing the correct
		// UV from the texture atlas.
		int textureIndex = (int)Enum.Parse(typeof(BlockTexture), 
			blockType.ToString() + "_" + blockFace.ToString());
		// The texture is looked up by the name "<BlockType>_<BlockFace>", e.g. Grass_Top. A pair
		// with no BlockTexture member makes Enum.Parse throw. The member's numeric value indexes
		// textureAtlasUvs.
		Rect textureUv = world.textureAtlasUvs[textureIndex];

		// Generate the UVs, with an optional margin to avoid leaking from 
		// other textures.
		float marginWidth = textureUv.width * 0.0f;
		// With margin factors of 0 the UVs cover the whole atlas tile. A small factor would inset
		// them.
		float marginHeight = textureUv.height * 0.0f;
		float uvX1 = textureUv.x + marginWidth;
		float uvY1 = textureUv.y + marginHeight;
		float uvX2 = textureUv.x + marginWidth;
		float uvY2 = textureUv.y + textureUv.height - marginHeight;
		float uvX3 = textureUv.x + textureUv.width - marginWidth;
		float uvY3 = textureUv.y + textureUv.height - marginHeight;
		float uvX4 = textureUv.x + textureUv.width - marginWidth;
		float uvY4 = textureUv.y + marginHeight;

		// If partial block, need to shrink the side to fit. Assume partial
		// blocks are only half-blocks or 0.25 step for now, this should catch 
		// them.
		if (blockFace == BlockFace.Side) {
			// Side faces sample only the bottom blockHeight share of the tile. Example: tile y
			// 0.5, height 0.25, blockHeight 0.5 gives a top v of 0.5 + 0.125 = 0.625.
			float blockHeight = Block.GetBlockHeight(blockType);

			// Assume bottom-left is originally y1 - y2 corner, top-right is 
			// originally y4 - y3 corner.
			uvY2 = uvY3 = textureUv.y + (textureUv.height - 2 * marginHeight) * blockHeight + marginHeight;
		}

		uvs.Add(new Vector2(uvX1, uvY1));
		uvs.Add(new Vector2(uvX2, uvY2));
		uvs.Add(new Vector2(uvX3, uvY3));
		uvs.Add(new Vector2(uvX4, uvY4));
	}
	
	/// <summary>
	/// Water gets positions, colors and triangles but no UVs. The back side swaps vertices 1 and 3
	/// to flip the winding, uses half the brightness, and passes false, so recursion stops after
	/// one level.
	/// </summary>
	private void AddWaterSide(float x1, float y1, float z1,
	                           float x2, float y2, float z2,
	                           float x3, float y3, float z3,
	                           float x4, float y4, float z4,
	                           Chunk chunk, float blockFaceColor, 
	                           int skyLightLevel, int emissionLightLevel,
	                           bool addBackSide) {
		
		// Water uses its own vertices and stuff because of restrictions.
		int vertexIndex = chunk.waterVertices.Count;
		
		// Transform to Minecraft coordinates, since I got the models
		// from Minecraft.
		chunk.waterVertices.Add(new Vector3(x1, z1, y1));
		chunk.waterVertices.Add(new Vector3(x2, z2, y2));
		chunk.waterVertices.Add(new Vector3(x3, z3, y3));
		chunk.waterVertices.Add(new Vector3(x4, z4, y4));
		
		// Lighting and color tints.
		float lightShade = blockFaceColor * world.lightAmounts[skyLightLevel];
		float emissionShade = blockFaceColor * 
			world.lightAmounts[emissionLightLevel];
		Color color = new Color(lightShade, lightShade, lightShade, 
			emissionShade);
		chunk.waterColors.Add(color);
		chunk.waterColors.Add(color);
		chunk.waterColors.Add(color);
		chunk.waterColors.Add(color);
		
		// Triangles for each side.
		chunk.waterTriangles.Add(vertexIndex + 0);
		chunk.waterTriangles.Add(vertexIndex + 1);
		chunk.waterTriangles.Add(vertexIndex + 2);
		chunk.waterTriangles.Add(vertexIndex + 2);
		chunk.waterTriangles.Add(vertexIndex + 3);
		chunk.waterTriangles.Add(vertexIndex + 0);
		
		// Add a backside if necessary, since water shows through the other 
		// side.
		if (addBackSide) {
			// Go counterclockwise.
			AddWaterSide(x3, y3, z3,
	                     x2, y2, z2,
	                     x1, y1, z1,
	                     x4, y4, z4,
			             chunk, blockFaceColor * 0.5f,
					     skyLightLevel, emissionLightLevel,
			             false);
		}
	}
	
	private World world;
}
