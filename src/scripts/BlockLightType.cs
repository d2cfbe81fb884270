/// <summary>
/// Picks which of a block's two light levels a call reads or writes.
/// </summary>
public enum BlockLightType {
	Sky,
	Emission
}
