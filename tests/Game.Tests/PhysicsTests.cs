/*
 * Unit tests for the vehicle and physics math: engine torque lookup, the tyre force formula,
 * speed-dependent steering, box inertia, conversions between Unity and internal rotation types,
 * Matrix3 rotation and inversion, spline following and the physics time scaler. Each test builds
 * its subject directly and compares the results with values worked out by hand, using a decimal
 * precision in Assert.Equal or the FloatNear comparer for arrays. The spline tests build an
 * inactive GameObject tree whose children are the control points and advance the controller by
 * hand. The time-scaler test changes Unity's static Time settings and resets the time scale at the
 * end.
 */
using System;
using Achievements;
using Geometry;
using Http;
using Skiing;
using UnityEngine;
using VehiclePhysics;
using Xunit;

namespace Game.Tests
{
    /// <summary>J15 and J16 (physics world and vehicle physics): the math and the drivetrain curves they rest on;
    /// the splines that the track curves of J14 are sampled from.</summary>
    public class PhysicsTests
    {
        [Fact]
        public void EngineCurveInterpolatesTorqueAndHoldsItOutsideTheTable()
        {
            // Torque rises from 100 at 1000 rpm to 300 at 3000 rpm and falls to 200 at 5000 rpm;
            // the two lists pair up by index.
            var curve = new EngineCurve();
            curve.RpmPoints.AddRange(new[] { 1000f, 3000f, 5000f });
            curve.TorquePoints.AddRange(new[] { 100f, 300f, 200f });
            Assert.Equal(3000f, curve.GetPeakRpm());
            // 2000 rpm lies halfway between 1000 and 3000, so torque is halfway between 100 and
            // 300: 200; 4000 rpm likewise gives 250.
            Assert.Equal(200f, curve.Interpolate(2000f), 3);
            Assert.Equal(250f, curve.Interpolate(4000f), 3);
            // Outside the table the end values are held, not extrapolated: 500 rpm gives 100 and
            // 6000 rpm gives 200.
            Assert.Equal(100f, curve.Interpolate(500f));
            Assert.Equal(200f, curve.Interpolate(6000f));
        }

        [Fact]
        public void TyreForceFollowsTheMagicFormula()
        {
            var tyre = new TireModel();
            Assert.Equal(0f, tyre.ComputeForce(0f, tyre.ShapeFactor, tyre.Asymmetry));
            // sin(C * atan(x/C - E * (x/C - atan(x/C)))) with C = 1.2, E = -0.2
            float force = tyre.ComputeForce(1f, tyre.ShapeFactor, tyre.Asymmetry);
            // With slip 1 and C = 1.2 the ratio is about 0.833; minus E becomes plus 0.2 because E
            // is -0.2.
            double ratio = 1.0 / 1.2;
            double expected = Math.Sin(1.2 * Math.Atan(ratio + 0.2 * (ratio - Math.Atan(ratio))));
            Assert.Equal(expected, force, 4);
            Assert.Equal(-force, tyre.ComputeForce(-1f, tyre.ShapeFactor, tyre.Asymmetry), 5);
        }

        [Fact]
        public void SteeringAngleBlendsFromLowToHighSpeed()
        {
            var specs = new VehicleSpecs { SpeedRangeMin = 20f, SpeedRangeMax = 120f, SteerAngleLowSpeed = 30f, SteerAngleHighSpeed = 10f };
            Assert.Equal(30f, specs.SteerAngleAt(0f), 4);
            Assert.Equal(10f, specs.SteerAngleAt(200f), 4);
            // The expectation matches a blend fraction of (70 - 20) / (120 - 20) = 0.5 taken
            // through sin(fraction * pi / 2), about 0.707, giving roughly 8.79 + 7.07 = 15.86
            // degrees.
            float k = (float)Math.Sin(Math.PI / 4);
            Assert.Equal(30f * (1f - k) + 10f * k, specs.SteerAngleAt(70f), 3);
        }

        [Fact]
        public void BoxInertiaAndRotationsConvertBetweenUnityAndThePhysicsTypes()
        {
            // Mass / 12 times the sum of the other two sides squared: 1 * (16 + 36) = 52, 1 * (4 +
            // 36) = 40, 1 * (4 + 16) = 20.
            Vec3 inertia = UnityConversions.ComputeBoxInertia(new Vec3(2f, 4f, 6f), 12f);
            Assert.Equal(new[] { 52f, 40f, 20f }, new[] { inertia.X, inertia.Y, inertia.Z });

            // 90 degrees about Y turns +X into -Z (Unity's left-handed rotation)
            var quarterTurn = new Quaternion(0f, (float)Math.Sin(Math.PI / 4), 0f, (float)Math.Cos(Math.PI / 4));
            // The conversion must keep Unity's handedness, so the internal matrix has to turn +X
            // into -Z as Unity does.
            Vector32 turned = Vector32.Transform(new Vector32(1f, 0f, 0f), TypeConverter.QuaternionToMatrix(UnityConversions.ToInternalQuaternion(quarterTurn)));
            Assert.Equal(0f, turned.X, 5);
            Assert.Equal(0f, turned.Y, 5);
            Assert.Equal(-1f, turned.Z, 5);

            Quaternion back = UnityConversions.ToUnityQuaternion(UnityConversions.ToCompressedQuaternion(quarterTurn));
            Assert.Equal(new[] { quarterTurn.x, quarterTurn.y, quarterTurn.z, quarterTurn.w }, new[] { back.x, back.y, back.z, back.w }, new FloatNear(1e-5f));
            Quat viaMatrix = TypeConverter.MatrixToQuaternion(TypeConverter.QuaternionToMatrix(UnityConversions.ToInternalQuaternion(quarterTurn)));
            Assert.Equal(quarterTurn.y, viaMatrix.Y, 5);
            Assert.Equal(quarterTurn.w, viaMatrix.W, 5);
        }

        [Fact]
        public void Matrix3RotationsAgreeAndASingularMatrixHasNoInverse()
        {
            var axis = new Vec3(0f, 1f, 0f);
            Matrix3 fromAxis = Matrix3.FromAxisAngle(axis, (float)(Math.PI / 2));
            Matrix3 fromQuat = Matrix3.FromRotation(new Quat(0f, (float)Math.Sin(Math.PI / 4), 0f, (float)Math.Cos(Math.PI / 4)));
            Vec3 a = fromAxis * new Vec3(1f, 0f, 0f);
            Vec3 b = fromQuat * new Vec3(1f, 0f, 0f);
            Assert.Equal(new[] { a.X, a.Y, a.Z }, new[] { b.X, b.Y, b.Z }, new FloatNear(1e-5f));

            Vec3 turnAxis;
            float angle;
            fromQuat.ToAxisAngle(out turnAxis, out angle);
            Assert.Equal(Math.PI / 2, angle, 4);
            Assert.Equal(1f, turnAxis.Y, 4);

            Matrix3 inverse = fromAxis.Inverse();
            Vec3 undone = inverse * a;
            Assert.Equal(1f, undone.X, 5);
            Assert.Equal(0f, undone.Z, 5);

            // The second row is twice the first, so the determinant is zero and Inverse gives back
            // zeros; only the diagonal is checked.
            Matrix3 singular = new Matrix3(1f, 2f, 3f, 2f, 4f, 6f, 0f, 0f, 1f);
            Matrix3 none = singular.Inverse();
            Assert.Equal(0f, none.M11);
            Assert.Equal(0f, none.M22);
            Assert.Equal(0f, none.M33);
        }

        [Fact]
        public void SplineControllerMovesItsObjectAlongTheControlPointsAndStopsAtTheEnd()
        {
            var spline = new GameObject("TrackCurve");
            spline.SetActive(false); // kept out of the frame loop: the test drives it
            spline.AddComponent<DSplineInterpolator>();
            var controller = spline.AddComponent<DSplineController>();
            foreach (float z in new[] { 0f, 10f, 20f })
            {
                var point = new GameObject("point");
                point.transform.parent = spline.transform;
                point.transform.position = new Vector3(0f, 0f, z);
            }
            var skier = new GameObject("skier");
            controller.ControlledObject = skier;
            controller.Speed = 1f;
            controller.RebuildSpline(0f);

            // At speed 1, one unit of Advance spans the whole 20-unit spline: 0.5 reaches z = 10
            // and a further 0.25 reaches 15.
            controller.Advance(0.5f);
            Assert.Equal(10f, skier.transform.position.z, 4);
            controller.Advance(0.25f);
            Assert.Equal(15f, skier.transform.position.z, 4);
            // Overshooting by 5 stops at the last point, z = 20, and the points on a straight line
            // keep x at 0.
            controller.Advance(5f);
            Assert.Equal(20f, skier.transform.position.z, 4);
            Assert.Equal(0f, skier.transform.position.x, 4);
        }

        [Fact]
        public void ASplineOfOneControlPointIsRefused()
        {
            var spline = new GameObject("TrackCurve");
            spline.SetActive(false); // kept out of the frame loop: the test drives it
            spline.AddComponent<DSplineInterpolator>();
            var controller = spline.AddComponent<DSplineController>();
            new GameObject("point").transform.parent = spline.transform;
            Assert.Throws<InvalidOperationException>(() => controller.RebuildSpline(0f));
        }

        private sealed class FloatNear : System.Collections.Generic.IEqualityComparer<float>
        {
            private readonly float tolerance;

            public FloatNear(float tolerance) { this.tolerance = tolerance; }

            public bool Equals(float x, float y) { return Math.Abs(x - y) <= tolerance; }

            /// <summary>
            /// Every value hashes to 0 because values within tolerance of each other must hash
            /// alike; Equals alone decides.
            /// </summary>
            public int GetHashCode(float obj) { return 0; }
        }
    

        [Fact]
        public void TimeScalerRunsPhysicsFastAndGivesTheGameItsTimeScaleBack()
        {
            Time.timeScale = 0.5f;
            var scaler = new PhysicsTimeScaler(0.01f, 0.1f);
            Assert.True(scaler.IsRunning);
            // Prepare sets time scale 99 and takes the fixed and maximum steps from the
            // constructor's 0.01 and 0.1.
            scaler.Prepare();
            Assert.Equal(99f, Time.timeScale);
            Assert.Equal(0.01f, Time.fixedDeltaTime);
            Assert.Equal(0.1f, Time.maximumDeltaTime);
            // A second Prepare before Restore must not replace the saved 0.5 with 99, or Restore
            // would leave the game at 99.
            scaler.Prepare();
            scaler.Restore();
            Assert.Equal(0.5f, Time.timeScale);
            Assert.True(scaler.NeedsInit);
            scaler.Initialize();
            Assert.False(scaler.NeedsInit);
            // stopping outside the fast run keeps the game's scale and parks the steps
            scaler.Stop();
            Assert.False(scaler.IsRunning);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(10f, Time.fixedDeltaTime);
            Time.timeScale = 1f;
        }
    }
}
