/// <summary>
/// Three block face values, numbered in order: Top 0, Side 1, Bottom 2.
/// </summary>
public enum BlockFace {
	Top,
	Side,
	Bottom
}
