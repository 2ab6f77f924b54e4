/*
 * Points are added with AddPoint, optionally closed with Calculate, then fixed by
 * CalculateCatmullRom, which adds one outer control node at each end and sets mReady. After that
 * no point may be added, and every query (PositionAt, Length, interp,
 * calcIntersectPointAndThetaFromPoint, Interpolate) goes through Sample, which throws until the
 * spline is ready. Reset clears the nodes and the ready flag so a new spline can be built in the
 * same object.
 */
using System;
using System.Collections.Generic;
using Achievements;
using UnityEngine;

// Catmull-Rom spline through nodes given with a parameter in [0, 1] each: position by Hermite blending,
// rotation by spherical interpolation between the nodes, each span eased in and out by its node's ease pair.
public class DSplineInterpolator : SplineInterpolatorBase {
    /// <summary>
    /// Time is the node's parameter; EaseIO.X and EaseIO.Y are the ease bounds k1 and k2 of the
    /// span that starts at this node.
    /// </summary>
    private class SplineNode {
        public Vec3 Point;
        public Quat Rot;
        public float Time;
        public Point2 EaseIO;

        public SplineNode(Vec3 point, Quat rot, float time, Point2 easeIO) {
            Point = point;
            Rot = rot;
            Time = time;
            EaseIO = easeIO;
        }

        /// <summary>
        /// Builds a separate node, so setting Point or Time on the copy leaves the node it came
        /// from as it was.
        /// </summary>
        public SplineNode(SplineNode other) : this(other.Point, other.Rot, other.Time, other.EaseIO) {
        }
    }

    /// <summary>
    /// Once ready, index 0 and the last index are control nodes only; spans run between indices 1
    /// and Count-2.
    /// </summary>
    private readonly List<SplineNode> mNodes = new List<SplineNode>();
    private bool mAutoClosed;
    private bool mReady;
    private bool mRotations;
    private SplineControllerBase.EWrapMode mWrapMode;
    private Action mOnEndCallback;

    public override void Reset() {
        mNodes.Clear();
        mAutoClosed = false;
        mReady = false;
        mRotations = false;
        mOnEndCallback = null;
    }

    public void AddPoint(Vec3 position, Quat rotation, float time, Point2 easeInOut) {
        if (mReady) {
            throw new InvalidOperationException("Cannot add points after the spline was calculated");
        }
        mNodes.Add(new SplineNode(position, rotation, time, easeInOut));
    }

    // closes the spline: the first node comes again at joiningPointTime
    public void Calculate(float joiningPointTime) {
        if (mReady) {
            throw new InvalidOperationException("Cannot close the spline after it was calculated");
        }
        // With no nodes there is nothing to close, and mAutoClosed stays false.
        if (mNodes.Count == 0) {
            return;
        }
        mAutoClosed = true;
        SplineNode closing = new SplineNode(mNodes[0]);
        closing.Time = joiningPointTime;
        mNodes.Add(closing);
    }

    // makes the spline ready to sample: adds the outer control points that Catmull-Rom needs at both ends
    public void CalculateCatmullRom(Action onEnd, bool rotations, SplineControllerBase.EWrapMode wrapMode) {
        // A closed spline built from one point passes this check, because Calculate has already
        // added the closing copy.
        if (mNodes.Count < 2) {
            throw new InvalidOperationException("A spline needs at least 2 points");
        }
        if (mAutoClosed) {
            SplineNode before = new SplineNode(mNodes[mNodes.Count - 2]);
            SplineNode after = new SplineNode(mNodes[1]);
            // The closing node shares node 0's point, so this works out to the point of the last
            // real node, and after gets node 1's point: for A, B, C closed back to A, the outer
            // nodes sit at C and B and the curve stays smooth through the joint.
            before.Point = mNodes[0].Point - (mNodes[mNodes.Count - 1].Point - before.Point);
            after.Point = mNodes[mNodes.Count - 1].Point + (after.Point - mNodes[0].Point);
            mNodes.Insert(0, before);
            mNodes.Add(after);
        } else {
            SplineNode first = mNodes[0];
            SplineNode second = mNodes[1];
            SplineNode last = mNodes[mNodes.Count - 1];
            SplineNode beforeLast = mNodes[mNodes.Count - 2];
            SplineNode before = new SplineNode(first);
            // Mirrors the second node through the first: first (0,0,0) and second (1,0,0) give
            // (-1,0,0), so the start tangent is (1,0,0).
            before.Point = first.Point + (first.Point - second.Point);
            SplineNode after = new SplineNode(last);
            after.Point = last.Point + (last.Point - beforeLast.Point);
            mNodes.Insert(0, before);
            mNodes.Add(after);
        }
        mRotations = rotations;
        mWrapMode = wrapMode;
        mOnEndCallback = onEnd;
        mReady = true;
    }

    public Vec3 PositionAt(float t) {
        Vec3 position = Vec3.Zero;
        Quat rotation = new Quat(0f, 0f, 0f, 1f);
        Sample(t, out position, out rotation);
        return position;
    }

    /// <summary>
    /// Every Length read and every nearest-point search evaluates at least 201 spline points.
    /// </summary>
    private const int LengthSamples = 200;

    // the length of the spline in metres, measured along LengthSamples points
    public float Length {
        get {
            float length = 0f;
            Vec3 last = PositionAt(0f);
            for (int i = 1; i <= LengthSamples; i++) {
                Vec3 p = PositionAt(i / (float)LengthSamples);
                length += (p - last).Magnitude();
                last = p;
            }
            return length;
        }
    }

    public UnityEngine.Vector3 interp(float t) {
        return PositionAt(t).ToVector3();
    }

    // the t (0..1) of the spline point nearest to point, and that point: the nearest of LengthSamples
    // points, then refined between its neighbours
    public float calcIntersectPointAndThetaFromPoint(UnityEngine.Vector3 point, out UnityEngine.Vector3 nearest) {
        float step = 1f / LengthSamples;
        float best = 0f;
        float bestSqr = float.MaxValue;
        for (int i = 0; i <= LengthSamples; i++) {
            float sqr = (interp(i * step) - point).sqrMagnitude;
            // A strict comparison keeps the earliest sample when two are equally near.
            if (sqr < bestSqr) {
                bestSqr = sqr;
                best = i * step;
            }
        }
        float lo = Math.Max(0f, best - step);
        float hi = Math.Min(1f, best + step);
        // Ternary search on the window of two steps around the best sample; each round keeps two
        // thirds, so after 20 rounds about 0.0003 of the 0.01 window is left. It finds the true
        // nearest point only if the distance has one minimum in that window.
        for (int i = 0; i < 20; i++) {
            float a = lo + (hi - lo) / 3f;
            float b = hi - (hi - lo) / 3f;
            if ((interp(a) - point).sqrMagnitude < (interp(b) - point).sqrMagnitude) {
                hi = b;
            } else {
                lo = a;
            }
        }
        best = (lo + hi) / 2f;
        nearest = interp(best);
        return best;
    }

    // the pose at t; the rotation is only set when the spline was calculated with rotations
    public void Interpolate(float t, ref Vec3 position, ref Quat rotation) {
        Vec3 samplePosition;
        Quat sampleRotation;
        bool atEnd = Sample(t, out samplePosition, out sampleRotation);
        position = samplePosition;
        if (mRotations) {
            rotation = sampleRotation;
        }
        // The callback fires on every call whose t is at or past the end, not only the first one.
        if (atEnd && mOnEndCallback != null) {
            mOnEndCallback();
        }
    }

    // true when t is at or past the end of a spline that plays once
    private bool Sample(float t, out Vec3 position, out Quat rotation) {
        if (!mReady) {
            throw new InvalidOperationException("The spline is not calculated");
        }
        int first = 1;
        int last = mNodes.Count - 2;
        float start = mNodes[first].Time;
        float end = mNodes[last].Time;
        bool atEnd = false;
        if (mWrapMode == SplineControllerBase.EWrapMode.LOOP && end > start) {
            // For example, start 0, end 1 and t 1.25 gives 0.25; t equal to end wraps to start, so
            // a looping spline never reports its end.
            t = start + Mod(t - start, end - start);
        } else if (t >= end) {
            // Clamping happens when the mode is not LOOP, or when end is not after start.
            t = end;
            atEnd = true;
        }
        if (t < start) {
            t = start;
        }
        int idx = first;
        // Finds the last node whose Time is at or below t, capped at last-1 so that idx+1 and
        // idx+2 (the outer control node) both exist for Hermite.
        while (idx < last - 1 && t >= mNodes[idx + 1].Time) {
            idx++;
        }
        float span = mNodes[idx + 1].Time - mNodes[idx].Time;
        // A span of zero length gives param 1, so the sample jumps straight to the far node.
        float param = span > 0f ? (t - mNodes[idx].Time) / span : 1f;
        if (param > 1f) {
            param = 1f;
        }
        // The same eased value drives both the position and the rotation.
        param = Ease(param, mNodes[idx].EaseIO.X, mNodes[idx].EaseIO.Y);
        position = Hermite(idx, param);
        rotation = Slerp(mNodes[idx].Rot, mNodes[idx + 1].Rot, param);
        return atEnd;
    }

    private Vec3 Hermite(int idx, float t) {
        const float tension = 0.5f;
        float t2 = t * t;
        float t3 = t2 * t;
        Vec3 p0 = mNodes[idx - 1].Point;
        Vec3 p1 = mNodes[idx].Point;
        Vec3 p2 = mNodes[idx + 1].Point;
        Vec3 p3 = mNodes[idx + 2].Point;
        Vec3 tangent1 = (p2 - p0) * tension;
        Vec3 tangent2 = (p3 - p1) * tension;
        // Cubic Hermite basis: t 0 gives p1 and t 1 gives p2. The tangents come from the
        // neighbouring nodes, with tension 0.5 as in Catmull-Rom.
        float blend1 = 2f * t3 - 3f * t2 + 1f;
        float blend2 = -2f * t3 + 3f * t2;
        float blend3 = t3 - 2f * t2 + t;
        float blend4 = t3 - t2;
        return p1 * blend1 + p2 * blend2 + tangent1 * blend3 + tangent2 * blend4;
    }

    // sine ease: slow from 0 to k1, even from k1 to k2, slow again from k2 to 1 ((0, 1) is linear)
    private static float Ease(float t, float k1, float k2) {
        if (t <= 0f) {
            return 0f;
        }
        if (t >= 1f) {
            return 1f;
        }
        float halfPi = (float) Math.PI / 2f;
        // f is the value of s at t 1, so s / f ends at exactly 1. For k1 0.2 and k2 0.8, f is
        // about 0.8546, and t 0.5 gives s 0.4273, which divides to 0.5.
        float f = k1 / halfPi + k2 - k1 + (1f - k2) / halfPi;
        float s;
        // When k1 is 0, t is above 0 here, so this branch and its division by k1 are never
        // reached.
        if (t < k1) {
            s = k1 / halfPi * ((float) Math.Sin(t / k1 * halfPi - halfPi) + 1f);
        } else if (t < k2) {
            s = k1 / halfPi + t - k1;
        } else {
            s = k1 / halfPi + k2 - k1 + (1f - k2) / halfPi * (float) Math.Sin((t - k2) / (1f - k2) * halfPi);
        }
        return s / f;
    }

    private static Quat Slerp(Quat from, Quat to, float t) {
        float cos = from.X * to.X + from.Y * to.Y + from.Z * to.Z + from.W * to.W;
        // q and -q stand for the same rotation; flipping one keeps the interpolation on the
        // shorter arc.
        if (cos < 0f) {
            to = Quat.Scale(to, -1f);
            cos = -cos;
        }
        float a;
        float b;
        // With nearly equal rotations sin(angle) is close to 0, so a linear blend, normalized
        // below, takes the place of the sine weights.
        if (cos > 0.9995f) {
            a = 1f - t;
            b = t;
        } else {
            float angle = (float) Math.Acos(cos);
            float sin = (float) Math.Sin(angle);
            a = (float) Math.Sin((1f - t) * angle) / sin;
            b = (float) Math.Sin(t * angle) / sin;
        }
        Quat result = Quat.Scale(from, a) + Quat.Scale(to, b);
        float length = result.Magnitude();
        return length > 0f ? Quat.Scale(result, 1f / length) : to;
    }

    private static float Mod(float value, float length) {
        // C# % keeps the sign of the value: Mod(-0.25, 1) gives -0.25 + 1 = 0.75.
        float r = value % length;
        return r < 0f ? r + length : r;
    }
}
