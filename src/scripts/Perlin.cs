// Seeded gradient noise in three dimensions: the same seed gives the same values.
public class Perlin {
	/// <summary>
	/// The shuffled values 0..255 stored twice, so table indices up to 511 need no wrapping.
	/// </summary>
	int[] permutation = new int[512];

	public Perlin (int seed) {
		System.Random random = new System.Random(seed);
		for (int i = 0; i < 256; i ++)
			permutation[i] = i;
		// Fisher-Yates shuffle driven by the seeded Random, so one seed gives one fixed table.
		for (int i = 255; i > 0; i --) {
			int j = random.Next(i + 1);
			int swap = permutation[i];
			permutation[i] = permutation[j];
			permutation[j] = swap;
		}
		for (int i = 0; i < 256; i ++)
			permutation[i + 256] = permutation[i];
	}

	// A value in [-1, 1]; 0 on every whole coordinate.
	public double Noise (double x, double y, double z) {
		int cellX = (int) System.Math.Floor(x), cellY = (int) System.Math.Floor(y), cellZ = (int) System.Math.Floor(z);
		x -= cellX;
		y -= cellY;
		z -= cellZ;
		// Wraps cells into 0..255, so the noise repeats every 256 units; the mask also maps
		// negatives, e.g. -1 to 255.
		cellX &= 255;
		cellY &= 255;
		cellZ &= 255;
		double u = Fade(x), v = Fade(y), w = Fade(z);
		// Each corner hash stays inside the table: a is at most 255 + 255 = 510, a + 1 at most
		// 511, and the same holds for aa + 1.
		int a = permutation[cellX] + cellY, aa = permutation[a] + cellZ, ab = permutation[a + 1] + cellZ;
		int b = permutation[cellX + 1] + cellY, ba = permutation[b] + cellZ, bb = permutation[b + 1] + cellZ;
		double value = Lerp(w,
			Lerp(v, Lerp(u, Gradient(aa, x, y, z), Gradient(ba, x - 1, y, z)),
				Lerp(u, Gradient(ab, x, y - 1, z), Gradient(bb, x - 1, y - 1, z))),
			Lerp(v, Lerp(u, Gradient(aa + 1, x, y, z - 1), Gradient(ba + 1, x - 1, y, z - 1)),
				Lerp(u, Gradient(ab + 1, x, y - 1, z - 1), Gradient(bb + 1, x - 1, y - 1, z - 1))));
		return System.Math.Max(-1, System.Math.Min(1, value));
	}

	static double Fade (double t) {
		// 6t^5 - 15t^4 + 10t^3 gives 0 at 0 and 1 at 1, with zero first and second derivatives at
		// both ends.
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	static double Lerp (double t, double a, double b) {
		return a + t * (b - a);
	}

	// Dot product with one of twelve edge directions of a cube, picked by the hashed corner.
	double Gradient (int corner, double x, double y, double z) {
		int hash = permutation[corner] & 15;
		double u = hash < 8 ? x : y;
		double v = hash < 4 ? y : (hash == 12 || hash == 14 ? x : z);
		return ((hash & 1) == 0 ? u : -u) + ((hash & 2) == 0 ? v : -v);
	}
}
