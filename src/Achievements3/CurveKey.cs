namespace Achievements3 {
	// One key of a KeyframeCurve: its frame, and whether Simplify dropped it.
	public class CurveKey {
		public int Frame;
		/// <summary>
		/// Removed keys stay in Keys; only this flag marks them.
		/// </summary>
		public bool Removed;

		public CurveKey(int frame) {
			Frame= frame;
		}
	}
}
