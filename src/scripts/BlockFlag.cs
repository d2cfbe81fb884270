/// <summary>
/// Single bits of a block's flags byte, tested and set by mask.
/// </summary>
public enum BlockFlag : byte {
	IsWaterFilled = 1,
	IsWaterSurface = 2
}
