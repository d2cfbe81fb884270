/*
 * Computes sky and emission light for the world's chunks through World's light setters.
 * GenerateLight fills every column with sky light, then spreads the emission sources queued on
 * each chunk. Sky light spreads sideways only when PropagateSkyLightSources is called.
 * RegenerateBlockLight updates light around one changed block, then spreads and empties the
 * World's pending sky and emission lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightGenerator {
	World world;

	public LightGenerator (World world) {
		this.world = world;
	}

	public void GenerateLight () {
		AddSkyLightSources();
    PropagateEmissionLightSources();
	}
  
  public void AddSkyLightSources () {
    for (int x = 0; x < world.chunksWide; x ++) {
      for (int y = 0; y < world.chunksDeep; y ++) {
        AddChunkSkyLightSources(world.chunks[x, y]);
      }
    }
  }
  
	public void AddChunkSkyLightSources (Chunk chunk) {
		for (int x = 0; x < world.chunkBlockWidth; x ++) {
      int worldX = chunk.x * world.chunkBlockWidth + x;
			for (int y = 0; y < world.chunkBlockDepth; y ++) {
        int worldY = chunk.y * world.chunkBlockDepth + y;
        
				// Each column's walk starts at the topmost layer.
				int z = world.chunkBlockHeight - 1;

        AddSkyLightSource(worldX, worldY, z, false);
			}
		}
	}
	
  void AddSkyLightSource (int x, int y, int z, bool doRegeneration) {
    int lightLevel = 15;
    
    // Walks down while the block passes sky light. The level starts at 15 and drops by one per
    // water block; e.g. air over three water blocks gives 15, 14, 13, 12.
    while (Block.IsSkyLightSourceable(world.GetBlockType(x, y, z)) && z >= 0) {
      if (world.GetBlockType(x, y, z) == BlockType.Water && lightLevel > 0) {
        lightLevel --;
      }
      
      world.SetBlockLightLevel(x, y, z, BlockLightType.Sky, lightLevel, doRegeneration);
			z --;
    }
  }
  
  public void PropagateSkyLightSources () {
    for (int x = 0; x < world.chunksWide; x ++) {
      for (int y = 0; y < world.chunksDeep; y ++) {
        PropagateChunkSkyLightSources(world.chunks[x, y], false);
      }
    }
  }
  
  public void PropagateChunkSkyLightSources (Chunk chunk, bool doRegeneration) {
    for (int x = 0; x < world.chunkBlockWidth; x ++) {
      int worldX = chunk.x * world.chunkBlockWidth + x;
      for (int y = 0; y < world.chunkBlockDepth; y ++) {
        int worldY = chunk.y * world.chunkBlockDepth + y;
        int z = world.chunkBlockHeight - 1;

        PropagateSkyLightSource(worldX, worldY, z, doRegeneration);
      }
    }
  }
  
  /// <summary>
  /// The do-while clears the changed block itself, even when it is opaque, then keeps clearing the
  /// blocks below that lose this column's sky light.
  /// </summary>
  void RemoveSkyLightSource (int x, int y, int z) {
    do {
      world.ResetBlockLightLevel(x, y, z, BlockLightType.Sky);
      z --;
    } while (Block.IsSkyLightSourceable(world.GetBlockType(x, y, z)) && z >= 0);
  }
  
  /// <summary>
  /// Spreads light outward from each block of the lit column, top down, until a block stops sky
  /// light.
  /// </summary>
  void PropagateSkyLightSource (int x, int y, int z, bool doRegeneration) {
    while (Block.IsSkyLightSourceable(world.GetBlockType(x, y, z)) && z >= 0) {
      world.SetLightAroundBlock(x, y, z, BlockLightType.Sky, doRegeneration);
			z --;
    }
  }
  
  public void AddEmissionLightSources (List<IntVector3> coords) {
    foreach (IntVector3 coord in coords) {
      if (coord.x < 0 || coord.y < 0)
        continue;
      // Integer division finds the owning chunk; e.g. with chunkBlockWidth 16, x = 35 falls in
      // chunk 2. Negative coords are skipped earlier because division truncates toward zero and
      // would file them under chunk 0.
      int chunkX = coord.x / world.chunkBlockWidth;
      int chunkY = coord.y / world.chunkBlockDepth;
      if (chunkX >= world.chunksWide || chunkY >= world.chunksDeep)
        continue;
      world.chunks[chunkX, chunkY].emissionLights.Add(coord);
    }
  }
  
  public void PropagateEmissionLightSources () {
    for (int x = 0; x < world.chunksWide; x ++) {
			for (int y = 0; y < world.chunksDeep; y ++) {
        PropagateChunkEmissionLightSources(world.chunks[x, y], false);
			}
		}
  }
  
  public void PropagateChunkEmissionLightSources (Chunk chunk, bool doRegeneration) {
    foreach (IntVector3 coords in chunk.emissionLights) {
      world.SetLightAroundBlock(coords.x, coords.y, coords.z, BlockLightType.Emission, doRegeneration);
    }
    
    // Clearing the queue means each queued source is spread only once.
    chunk.emissionLights.Clear();
  }
  
  public void RegenerateBlockLight (int x, int y, int z, BlockType previousBlockType, BlockType blockType) {
    // A level of 15 just above means this block sits under an open sky column.
    if (world.GetBlockLightLevel(x, y, z + 1, BlockLightType.Sky) == 15) { // block above is sky lit
      if (Block.IsSkyLightSourceable(blockType)) { // current block is transparent
        AddSkyLightSource(x, y, z, true);
        // The column must be lit from this block down before it can spread sideways.
        PropagateSkyLightSource(x, y, z, true);
      } else { // current block is not transparent
        RemoveSkyLightSource(x, y, z);
      }
    } else if (Block.IsTransparent(blockType)) { // block above is not sky lit
      world.SetLightAroundBlock(x + 1, y, z, BlockLightType.Sky, true);
      world.SetLightAroundBlock(x - 1, y, z, BlockLightType.Sky, true);
      world.SetLightAroundBlock(x, y + 1, z, BlockLightType.Sky, true);
      world.SetLightAroundBlock(x, y - 1, z, BlockLightType.Sky, true);
      world.SetLightAroundBlock(x, y, z + 1, BlockLightType.Sky, true);
      world.SetLightAroundBlock(x, y, z - 1, BlockLightType.Sky, true);
    } else {
      // An opaque block that is not under open sky keeps no sky light.
      world.ResetBlockLightLevel(x, y, z, BlockLightType.Sky);
    }
    
    // The same six-neighbour spread, for emission light through a transparent block.
    if (Block.IsTransparent(blockType)) { // current block is transparent
      world.SetLightAroundBlock(x + 1, y, z, BlockLightType.Emission, true);
      world.SetLightAroundBlock(x - 1, y, z, BlockLightType.Emission, true);
      world.SetLightAroundBlock(x, y + 1, z, BlockLightType.Emission, true);
      world.SetLightAroundBlock(x, y - 1, z, BlockLightType.Emission, true);
      world.SetLightAroundBlock(x, y, z + 1, BlockLightType.Emission, true);
      world.SetLightAroundBlock(x, y, z - 1, BlockLightType.Emission, true);
    } else {
      world.ResetBlockLightLevel(x, y, z, BlockLightType.Emission);
    }
    
    int blockEmissionLightLevel = Block.GetEmissionLightSourceLevel(blockType);
    int previousBlockEmissionLightLevel = Block.GetEmissionLightSourceLevel(previousBlockType);
    
    if (blockEmissionLightLevel > 0)
      world.SetLightAroundBlock(x, y, z, BlockLightType.Emission, blockEmissionLightLevel, true); // block is emitting light
    if (previousBlockEmissionLightLevel > 0)
      world.ResetLightAroundBlock(x, y, z, BlockLightType.Emission, previousBlockEmissionLightLevel, true); // previous block was emitting light

    // Runs last so positions the World queued during the updates above are spread in the same
    // change.
    PropagatePendingLight(true);
  }

  /// <summary>
  /// Spreads all queued sky positions first, then all emission positions, and empties both lists
  /// only after both loops finish.
  /// </summary>
  void PropagatePendingLight (bool doRegeneration) {
    foreach (IntVector3 coords in world.pendingSkyLights) {
      world.SetLightAroundBlock(coords.x, coords.y, coords.z, BlockLightType.Sky, doRegeneration);
    }
    
    foreach (IntVector3 coords in world.pendingEmissionLights) {
      world.SetLightAroundBlock(coords.x, coords.y, coords.z, BlockLightType.Emission, doRegeneration);
    }
    
    world.pendingSkyLights.Clear();
    world.pendingEmissionLights.Clear();
  }
}
