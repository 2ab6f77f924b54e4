/*
 * Moves a controlled object along a Catmull-Rom spline whose nodes are this object's child
 * transforms. RebuildSpline, run from Start, collects the children and feeds them to the required
 * DSplineInterpolator with arc-length parameters. Advance then moves a position capped at 1 and
 * asks the interpolator for the pose at that point. OnDrawGizmos draws the spline, rebuilding the
 * interpolator on each draw while not playing. Update can hide the control-point children once at
 * runtime.
 */
using Achievements;
using UnityEngine;

[RequireComponent(typeof(DSplineInterpolator))]
[AddComponentMenu("Spline/DSpline Controller")]
public class DSplineController : SplineControllerBase {
    private DSplineInterpolator mSplineInterp;

    public DSplineInterpolator SplineInterp {
        get { return mSplineInterp; }
        private set { mSplineInterp = value; }
    }

    public void OnDrawGizmos() {
        if (HideControlPoints) {
            return;
        }

        DSplineInterpolator dSplineInterpolator = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        if (dSplineInterpolator == null) {
            return;
        }

        // A change in child count marks the cached array as stale, so the children are collected
        // again.
        if (mChildArray == null || mChildArray.Length != transform.childCount) {
            ChangedChildsInEditor = true;
        }
        if (ChangedChildsInEditor) {
            ChangedChildsInEditor = false;
            mChildArray = CollectChildArray();
        }

        if (mChildArray == null || mChildArray.Length < 2) {
            return;
        }
        // Outside play mode, or before Start has set SplineInterp, the interpolator is rebuilt on
        // every draw so that edits to the children show at once.
        if (!Application.isPlaying || SplineInterp == null) {
            UpdateSplineInterp(dSplineInterpolator, mChildArray);
            dSplineInterpolator.CalculateCatmullRom(null, false, WrapMode);
        }
        Vector3 p = mChildArray[0].position;
        for (int i = 1; i <= DrawSteps; i++) {
            float t = i/(float) DrawSteps;
            Vector3 vector2 = dSplineInterpolator.PositionAt(t).ToVector3();
            // The red channel is twice the step's length, so a step of 0.5 units or longer draws
            // fully red and shorter steps draw darker.
            float num4 = (vector2 - p).magnitude*2f;

            Gizmos.color = new Color(num4, 0f, 0f, 1f);
            Gizmos.DrawLine(p, vector2);
            p = vector2;
        }
    }

    public void Start() {
        RebuildSpline(0f);
    }

    public void RebuildSpline(float newSplinePos) {
        SplineInterp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        mChildArray = CollectChildArray();
        if (SplineInterp != null) {
            ((SplineInterpolatorBase)SplineInterp).Reset();
            UpdateSplineInterp();
        }
        // Set after UpdateSplineInterp, which zeroes the position, so the requested start position
        // survives.
        mSplinePos = newSplinePos;
    }

    public void Update() {
        // Hides every child once and then clears the flag, so this loop runs only on the first
        // frame after the flag is set.
        if (HideControlPoints) {
            for (int i = 0; i < gameObject.transform.childCount; i++) {
                gameObject.transform.GetChild(i).gameObject.SetActive(false);
            }
            HideControlPoints = false;
        }
    }

    /// <summary>
    /// The delta is scaled by Speed and the result capped at 1; there is no lower bound.
    /// SplineInterp must already be set by Start or RebuildSpline. The object's current pose is
    /// passed by reference for the interpolator to overwrite.
    /// </summary>
    public void Advance(float splinePosDelta) {
        mSplinePos += (splinePosDelta*Speed);
        if (mSplinePos > 1f) {
            mSplinePos = 1f;
        }
        if (ControlledObject != null) {
            Vec3 position = new Vec3(ControlledObject.transform.position);
            Quat rotation = new Quat(ControlledObject.transform.rotation);
            SplineInterp.Interpolate(mSplinePos, ref position, ref rotation);

            ControlledObject.transform.position = position.ToVector3();
            ControlledObject.transform.rotation = rotation.ToQuaternion();
        }
    }

    private void UpdateSplineInterp() {
        // With no children nothing is added, and the interpolator keeps the state left by Reset.
        if (mChildArray.Length > 0) {
            UpdateSplineInterp(SplineInterp, mChildArray);
            SplineInterp.CalculateCatmullRom(null, true, WrapMode);
        }
    }

    /// <summary>
    /// Each node's parameter t is its cumulative path length divided by the total length. For
    /// example, children at (0,0,0), (3,0,0) and (3,4,0) give segment lengths 3 and 4 and a total
    /// of 7, so t = 0, 3/7 and 1. With AutoClose the closing length 5 joins the total, giving t =
    /// 0, 0.25 and 7/12, which leaves the last part of the range for the return to the first node.
    /// </summary>
    private void UpdateSplineInterp(DSplineInterpolator splineInterpolator, Transform[] childArray) {
        mSplinePos = 0f;
        splineInterpolator.Reset();
        float num = AutoClose ? (1f/childArray.Length) : (1f/(childArray.Length - 1));
        int num3;
        float num4 = 0f;
        for (int i = 1; i < childArray.Length; i++) {
            num4 += (childArray[i].position - childArray[i - 1].position).magnitude;
        }
        if (AutoClose) {
            num4 += (childArray[childArray.Length - 1].position - childArray[0].position).magnitude;
        }
        float num5 = 0f;
        for (num3 = 0; num3 < childArray.Length; num3++) {
            if (num3 > 0) {
                num5 += (childArray[num3].position - childArray[num3 - 1].position).magnitude;
            }
            float t = num5/num4;
            if (OrientationMode == EOrientationMode.NODE) {
                splineInterpolator.AddPoint(new Vec3(childArray[num3].position), new Quat(childArray[num3].rotation), t, new Point2(0f, 1f));
            } else {
                // In TANGENT mode each node faces the next one. The last node faces the first when
                // AutoClose is set, and otherwise looks along its incoming segment.
                if (OrientationMode == EOrientationMode.TANGENT) {
                    Quaternion orientation;
                    if (num3 != childArray.Length - 1) {
                        orientation = Quaternion.LookRotation(childArray[num3 + 1].position - childArray[num3].position, childArray[num3].up);
                    } else if (AutoClose) {
                        orientation = Quaternion.LookRotation(childArray[0].position - childArray[num3].position,
                            childArray[num3].up);
                    } else if (num3 == childArray.Length - 1) {
                        orientation = Quaternion.LookRotation(childArray[num3].position - childArray[num3 - 1].position,
                            childArray[num3].up);
                    } else {
                        orientation = childArray[num3].rotation;
                    }
                    splineInterpolator.AddPoint(new Vec3(childArray[num3].position), new Quat(orientation), t, new Point2(0f, 1f));
                }
            }
        }
        // After the loop num3 equals the child count, so the argument is num times that count,
        // which is 1 for a closed spline.
        if (AutoClose) {
            splineInterpolator.Calculate(num*num3);
        }
    }
}
