using System.Collections.Generic;
using Achievements;
using ProtoBuf;

namespace AppConfig {
	// A track or finish curve as a polyline sampled from a spline at an even step: positions are
	// distances along the curve (0 .. length) or, where a parameter is asked for, that distance
	// over the length (0 .. 1). Serialized with the track's physics data (PhysicTrackCurves.bytes).
	[ProtoContract]
	public class FinishCurve {
		[ProtoMember(1)]
		public List<float> xs = new List<float>();
		[ProtoMember(2)]
		public List<float> ys = new List<float>();
		[ProtoMember(3)]
		public List<float> zs = new List<float>();
		[ProtoMember(4)]
		public List<float> distances = new List<float>();

		public FinishCurve() {
		}

		// controller: the spline (started); step: the sample spacing in metres; closed: the curve
		// runs back to its first point; flat: the samples lie in the ground plane (height kept at 0
		// for the distances, so lengths and projections are measured over the ground).
		public FinishCurve(DSplineController controller, float step, bool closed, bool flat) {
			DSplineInterpolator interp = controller.SplineInterp;
			// The length estimate sums 100 chords of the spline and serves only to choose how many
			// samples to take.
			float rough = 0f;
			Vec3 last = interp.PositionAt(0f);
			for (int i = 1; i <= 100; i++) {
				Vec3 p = interp.PositionAt(i / 100f);
				rough += (p - last).Magnitude();
				last = p;
			}
			// Example: rough 95 with step 10 gives ceil(9.5) + 1 = 11 samples. The minimum of 2
			// keeps count - 1 above zero in the division below. Samples are even in the spline
			// parameter.
			int count = System.Math.Max(2, (int)System.Math.Ceiling(rough / step) + 1);
			for (int i = 0; i < count; i++) {
				this.AddSample(interp.PositionAt(i / (float)(count - 1)), flat);
			}
			// A closed curve repeats its first point, so the last segment runs back to the start
			// and the length includes it.
			if (closed) {
				this.AddSample(interp.PositionAt(0f), flat);
			}
		}

		private void AddSample(Vec3 p, bool flat) {
			float d = 0f;
			if (this.xs.Count > 0) {
				Vec3 prev = this.Point(this.xs.Count - 1);
				Vec3 delta = p - prev;
				if (flat) {
					delta.Y = 0f;
				}
				// Distances are cumulative and never decrease: the first sample is 0 and the last
				// is the length. a() and A() rely on that order for their searches.
				d = this.distances[this.distances.Count - 1] + delta.Magnitude();
			}
			this.xs.Add(p.X);
			this.ys.Add(p.Y);
			this.zs.Add(p.Z);
			this.distances.Add(d);
		}

		private Vec3 Point(int i) {
			return new Vec3(this.xs[i], this.ys[i], this.zs[i]);
		}

		// the length of the curve
		public float b() {
			return this.distances.Count == 0 ? 0f : this.distances[this.distances.Count - 1];
		}

		// the parameter (0 .. 1) of a distance along the curve
		public float b(float distance) {
			float length = this.b();
			if (length <= 0f) {
				return 0f;
			}
			return System.Math.Min(1f, System.Math.Max(0f, distance / length));
		}

		// the point at a distance along the curve
		public Vec3 a(float distance) {
			int last = this.distances.Count - 1;
			// With a single sample, every distance maps to that point.
			if (distance <= 0f || last == 0) {
				return this.Point(0);
			}
			if (distance >= this.distances[last]) {
				return this.Point(last);
			}
			int lo = 0;
			int hi = last;
			// The loop keeps distances[lo] <= distance < distances[hi] until the two indices are
			// neighbours, so the result lies on that one segment.
			while (hi - lo > 1) {
				int mid = (lo + hi) / 2;
				if (this.distances[mid] <= distance) {
					lo = mid;
				} else {
					hi = mid;
				}
			}
			float span = this.distances[hi] - this.distances[lo];
			// A zero-length segment (duplicate samples) gives its start point instead of dividing
			// by zero.
			float f = span > 0f ? (distance - this.distances[lo]) / span : 0f;
			return this.Point(lo) + (this.Point(hi) - this.Point(lo)) * f;
		}

		// the point at a parameter (0 .. 1)
		public Vec3 B(float parameter) {
			return this.a(parameter * this.b());
		}

		// the unit direction of the curve at a parameter (0 .. 1)
		public void A(out Vec3 tangent, float parameter) {
			int last = this.distances.Count - 1;
			float distance = parameter * this.b();
			int i = 0;
			// This scans linearly for the segment that holds the distance. It stops at last - 1 so
			// that i + 1 stays a valid index.
			while (i < last - 1 && this.distances[i + 1] < distance) {
				i++;
			}
			tangent = this.Point(i + 1) - this.Point(i);
			tangent.Normalize();
		}

		// the distance along the curve of the point nearest to a position; height counts only if asked
		public float a(Vec3 position, bool withHeight) {
			return this.A(position, 0f, this.b(), withHeight);
		}

		// as above, searching the part of the curve between two distances
		public float A(Vec3 position, float from, float to, bool withHeight) {
			// If no segment overlaps the window, the result is from.
			float best = from;
			float bestSqr = float.MaxValue;
			for (int i = 0; i < this.distances.Count - 1; i++) {
				// Segments lying wholly outside [from, to] are skipped.
				if (this.distances[i + 1] < from || this.distances[i] > to) {
					continue;
				}
				Vec3 p0 = this.Point(i);
				Vec3 seg = this.Point(i + 1) - p0;
				Vec3 rel = position - p0;
				if (!withHeight) {
					seg.Y = 0f;
					rel.Y = 0f;
				}
				float segSqr = seg.SqrMagnitude();
				float f = segSqr > 0f ? Vec3.a(rel, seg) / segSqr : 0f;
				// The fraction is clamped to 0..1 so the candidate stays on the segment. A
				// zero-length segment uses its start.
				f = System.Math.Min(1f, System.Math.Max(0f, f));
				float d = this.distances[i] + f * (this.distances[i + 1] - this.distances[i]);
				// A projection outside the window is pulled to its nearest edge and f is
				// recomputed. The returned distance therefore always lies in [from, to], and the
				// offset is measured from that clamped point.
				if (d < from || d > to) {
					d = System.Math.Min(to, System.Math.Max(from, d));
					f = (this.distances[i + 1] > this.distances[i]) ? (d - this.distances[i]) / (this.distances[i + 1] - this.distances[i]) : 0f;
				}
				Vec3 off = rel - seg * f;
				float sqr = off.SqrMagnitude();
				if (sqr < bestSqr) {
					bestSqr = sqr;
					best = d;
				}
			}
			return best;
		}
	}
}
