/*
 * Decides whether a tree grows at one world position and, if so, builds it from block writes.
 * Create checks the surroundings, rolls the spawn chance, picks a height and then stacks trunk
 * blocks. On each layer near the top it calls CreateBranch once per side, and it finishes with
 * CreateTop. The branch depth counter d is passed down from Create so that higher layers get
 * shorter branches.
 */
using UnityEngine;

public static class StandardTree {

  public static bool Create (World world, int x, int y, int z) {
    // Create returns false before drawing any random number, so rejected positions never consume a
    // spawn roll.
    if (world.NextToBlockType(x, y, z, BlockType.Air)) // must not be next to air
      return false;
      
    // Next(100) gives 0..99, and only 0 or 1 pass.
    if (world.random.Next(100) > 1) // 2% chance to spawn
      return false;

    // Next(5, 8) has an exclusive upper bound, so the height is 5, 6 or 7.
    int height = world.random.Next(5, 8);

    if (world.GetBlockType(x, y, z + 1) != BlockType.Air || world.GetBlockType(x, y, z + 2) != BlockType.Air || world.GetBlockType(x, y, z + 3) != BlockType.Air || !world.SpaceAroundIsEmpty(x, y, z + 4, 2, 2, height - 3))
      return false;

    int d = 1;
    // The loop is inclusive, so height + 1 trunk blocks are placed, and the first one replaces the
    // block at z itself.
    for (int i = z; i <= z + height; i ++) {
      world.SetBlockType(x, y, i, BlockType.WoodTrunk);
      
      int cHeight = i - z;
      // With height 5 the branch layers are at offsets 3..5 with d = 1..3; with height 7 they are
      // at offsets 4..7 with d = 1..4.
      if (height < 7 && cHeight > 2 || height >= 7 && cHeight > 3) {
        // Each call covers one side with a two-wide arm that reaches up to two blocks out. The
        // four calls are the same shape rotated a quarter turn each.
        CreateBranch(world, x, y + 1, x, y + 2, x + 1, y + 1, x + 1, y + 2, x + 2, y + 1, x + 2, y + 2, i, d);
        CreateBranch(world, x + 1, y, x + 2, y, x + 1, y - 1, x + 2, y - 1, x + 1, y - 2, x + 2, y - 2, i, d);
        CreateBranch(world, x, y - 1, x, y - 2, x - 1, y - 1, x - 1, y - 2, x - 2, y - 1, x - 2, y - 2, i, d);
        CreateBranch(world, x - 1, y, x - 2, y, x - 1, y + 1, x - 2, y + 1, x - 1, y + 2, x - 2, y + 2, i, d);
        d ++;
      }
    }
    CreateTop(world, x, y, z + height + 1);
    
    return true;
  }
  
  static void CreateBranch (World world, int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int x5, int y5, int z, int canopyHeight) {
    world.SetBlockType(x0, y0, z, BlockType.WoodBranch);
    // At d = 1 the first pair is always placed. At d = 3 the chance is 6/10, because Next(10) must
    // be 4..9.
    if (canopyHeight == 1 || world.random.Next(10) > canopyHeight) {
      world.SetBlockType(x1, y1, z, BlockType.WoodBranch);
      world.SetBlockType(x2, y2, z, BlockType.WoodBranch);
      
      // At d = 1 this passes 6 times in 8; at d = 4 it passes 3 times in 8, which thins out the
      // upper branches.
      if (world.random.Next(8) > canopyHeight) {
        world.SetBlockType(x3, y3, z, BlockType.WoodBranch);
        world.SetBlockType(x4, y4, z, BlockType.WoodBranch);
        
        if (world.random.Next(8) > canopyHeight) {
          world.SetBlockType(x5, y5, z, BlockType.WoodBranch);
        }
      }
    }
  }
  
  /// <summary>
  /// Places a plus-shaped cap of five branch blocks one level above the last trunk block.
  /// </summary>
  static void CreateTop (World world, int x, int y, int z) {
    world.SetBlockType(x, y, z, BlockType.WoodBranch);
    world.SetBlockType(x + 1, y, z, BlockType.WoodBranch);
    world.SetBlockType(x - 1, y, z, BlockType.WoodBranch);
    world.SetBlockType(x, y + 1, z, BlockType.WoodBranch);
    world.SetBlockType(x, y - 1, z, BlockType.WoodBranch);
  }
}
