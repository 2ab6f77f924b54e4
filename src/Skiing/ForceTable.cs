namespace Skiing {
	// The snow's force values for one weather (a sky palette entry): by snow level 0..2 the turn rate in
	// degrees (LZ), the friction (la) and the grip (lA); and the lateral friction (Lz).
	public class ForceTable {
		public float Lz;
		public float[] LZ = new float[3];
		public float[] la = new float[3];
		public float[] lA = new float[3];

		// this table becomes the blend of two: to at 0, from at 1
		public void A(ForceTable from, ForceTable to, float t) {
			// A t outside 0..1 extrapolates; for example t = 0.25 between to = 2 and from = 6
			// gives 3.
			this.Lz = to.Lz + (from.Lz - to.Lz) * t;
			for (int i = 0; i < 3; i++) {
				this.LZ[i] = to.LZ[i] + (from.LZ[i] - to.LZ[i]) * t;
				this.la[i] = to.la[i] + (from.la[i] - to.la[i]) * t;
				this.lA[i] = to.lA[i] + (from.lA[i] - to.lA[i]) * t;
			}
		}
	}
}
