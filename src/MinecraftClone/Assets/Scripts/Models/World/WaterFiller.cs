using System;
using UnityEngine;

public class WaterFiller {
	public WaterFiller(World world) {
		this.world = world;
	}
		
	public void FillWater() {
		for (int x = 0; x < world.blocksWide; x++) {
			for (int y = 0; y < world.blocksDeep; y++) {
				for (int z = 0; z < world.blocksHigh; z++) {
					try {
						FillBlockWater(x, y, z);
					}
					catch (Exception e) {
						Debug.Log(e);
					}
				}
			}
		}
		
		// Update water surface flags.
		for (int x = 0; x < world.blocksWide; x++) {
			for (int y = 0; y < world.blocksDeep; y++) {
				for (int z = 0; z < world.blocksHigh; z++) {
					world.SetWaterSurface(x, y, z);
				}
			}
		}
	}
	
	private void FillBlockWater(int x, int y, int z) {
		
		// All underwater blocks are raised to a maximum of sea level.
		if (z > world.seaLevel) {
			return;
		}
		
		// Don't need to do anything if it's already set as having water.
		if (world.HasBlockFlag(x, y, z, BlockFlag.IsWaterFilled)) {
			return;
		}
		
		BlockType blockType = world.GetBlockType(x, y, z);
		
		// Only fill blocks that can hold water.
		if (!Block.IsFillable(blockType)) {
			return;
		}

		// Only test blocks next to water.
		if(!world.AdjacentToWater(x, y, z)) {
			return;
		}
		
		world.FillWithWater(x, y, z, false);
	}
	
	public void RefillWater(int x, int y, int z, 
	                        BlockType previousBlockType, BlockType blockType) {
		
		// If the block was a water source, but not anymore, destroy it to unfill.
		if (blockType != BlockType.Water && !Block.IsFillable(blockType)) {
			world.ClearBlockFlag(x, y, z, BlockFlag.IsWaterFilled);
			world.ClearBlockFlag(x, y, z, BlockFlag.IsWaterSurface);
		}
		
		// Attempt to recreate statically generated dynamic water sources. Will
		// only activate if the block is newly filled.
		if (previousBlockType == BlockType.Water && 
		    Block.IsFillable(blockType)) {
			world.SetBlockFlag(x, y, z, BlockFlag.IsWaterFilled);
		}
	}
	
	private World world;
}
