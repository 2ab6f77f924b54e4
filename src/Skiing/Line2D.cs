using Achievements;

namespace Skiing {
	// A line on the ground plane (x, z): the points p with normal . p = distance. A gate's line splits
	// the track into its left and right side.
	public class Line2D {
		private Point2 normal;
		private float distance;

		public Line2D(Point2 normal, float distance) {
			this.normal = normal;
			this.distance = distance;
		}

		// the line along normal's perpendicular through point
		public Line2D(Point2 normal, Point2 point) : this(normal, Point2.B(normal, point)) {
		}

		// how far the point lies on the normal's side of the line (negative: the other side), in lengths of the normal
		public float A(Point2 point) {
			// With normal (0, 1), distance 2 and point (5, 3), this gives 1.
			return Point2.B(this.normal, point) - this.distance;
		}
	}
}
