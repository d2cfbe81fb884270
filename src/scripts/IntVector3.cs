/// <summary>
/// Integer block coordinate with value equality; the hash scales each axis by its own constant and
/// XORs the three.
/// </summary>
public struct IntVector3 {
	public int x;
	public int y;
	public int z;

	public IntVector3 (int x, int y, int z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public override bool Equals (object other) {
		if (!(other is IntVector3))
			return false;
		IntVector3 v = (IntVector3) other;
		return x == v.x && y == v.y && z == v.z;
	}

	public override int GetHashCode () {
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}
}
