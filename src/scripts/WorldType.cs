/// <summary>
/// The world kind is stored as a byte: Normal is 0 and Flat is 1.
/// </summary>
public enum WorldType : byte {
	Normal,
	Flat
}
