/*
 * Holds one block's state in a compact struct, with its type, two 4-bit light levels sharing one
 * byte and a flags byte. Its static helpers sort block types into groups (height, light emission,
 * sky light, fluid, transparency, partial and double-sided shapes, fillable) by fixed lists of
 * types.
 */
using UnityEngine;

public struct Block {
  /// <summary>
  /// Sixteen levels fit a 4-bit nibble, so each light level runs from 0 to 15.
  /// </summary>
  public const int lightLevels = 16;
	BlockType blockType;
  /// <summary>
  /// The low nibble holds the sky light level and the high nibble holds the emission light level.
  /// </summary>
  byte blockLight;
	byte blockFlags;
	
	public BlockType type {
		get { return blockType; }
		set { blockType = value; }
	}
  
  public int skyLightLevel {
    get { return blockLight & 0x0f; }
    // Clears the low nibble and ORs in the new value, which is not masked, so it must be 0 to 15;
    // e.g. blockLight 0xA3 set to 9 gives 0xA0 | 0x09 = 0xA9.
    set {
      blockLight &= 0xf0;
      blockLight |= (byte) value;
    }
  }
	
  public int emissionLightLevel {
    // Shifting right by 4 drops the sky nibble, so the result is always 0 to 15.
    get { return blockLight >> 4; }
    set {
      blockLight &= 0x0f;
      // Keeps the sky nibble and shifts the value into the top four bits; e.g. 12 becomes 0xC0.
      blockLight |= (byte) (value << 4);
    }
  }
	
	public byte flags {
		get { return blockFlags; }
		set { blockFlags = value; }
	}
	
	/// <summary>
	/// Returns height as a fraction of a full block: 0.5 for the four half types, 0.9 for water, 1
	/// for everything else.
	/// </summary>
	public static float GetBlockHeight (BlockType blockType) {
		switch (blockType) {
			case BlockType.Water:
				return 0.9f;
			case BlockType.HalfWood:
        return 0.5f;
      case BlockType.HalfSlab:
        return 0.5f;
      case BlockType.HalfBrick:
        return 0.5f;
      case BlockType.HalfStoneBrick:
        return 0.5f;
			default:
				return 1;
		}
	}
  
  /// <summary>
  /// Returns 0 for any type that does not emit light; 15 is the highest level a nibble can hold.
  /// </summary>
  public static int GetEmissionLightSourceLevel (BlockType blockType) {
		switch (blockType) {
			case BlockType.Light:
				return 15;
			case BlockType.Lava:
				return 12;
			default:
				return 0;
		}
	}
  
  /// <summary>
  /// Sky light passes straight down through these types; LightGenerator stops its downward column
  /// walk at the first type not listed here.
  /// </summary>
  public static bool IsSkyLightSourceable (BlockType blockType) {
    if (blockType == BlockType.Air || blockType == BlockType.Water || blockType == BlockType.Glass || blockType == BlockType.Window) {
      return true;
    }
    
    return false;
  }
	
	
	public static bool IsFluid (BlockType blockType) {
		if (blockType == BlockType.Air || blockType == BlockType.Water) {
			return true;
		}
		return false;
	}
	
	public static bool IsTransparent (BlockType blockType) {
		if (blockType == BlockType.Air || blockType == BlockType.Water || blockType == BlockType.Leaves || blockType == BlockType.Sakura || blockType == BlockType.Berries || blockType == BlockType.Glass || blockType == BlockType.Window || blockType == BlockType.Table) {
			return true;
		}
		return false;
  }
  
  public static bool IsPartialBlock (BlockType blockType) {
    if (blockType == BlockType.HalfWood || blockType == BlockType.HalfSlab || blockType == BlockType.HalfBrick || blockType == BlockType.HalfStoneBrick) {
      return true;
    }
    return false;
  }
  
  public static bool IsDoubleSided (BlockType blockType) {
    if (blockType == BlockType.Glass || blockType == BlockType.Window || blockType == BlockType.Table) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Also counts every type that IsPartialBlock accepts.
  /// </summary>
  public static bool IsFillable (BlockType blockType) {
    if (blockType == BlockType.Air || blockType == BlockType.Leaves || blockType == BlockType.Sakura || blockType == BlockType.Berries || blockType == BlockType.Table || IsPartialBlock(blockType)) {
      return true;
    }
    return false;
  }
}
