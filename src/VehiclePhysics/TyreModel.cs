/*
 * Computes the contact force of one wheel each step. ComputeForces runs a fixed sequence: rebuild
 * the wheel frame, derive the contact-plane axes and the body's velocity at the contact point,
 * update the lateral slip (SlipAngle, TanSlipAngle) and the longitudinal slip (SlipVelocity), then
 * turn both into a force through the TireModel taken from TyreParameters in Attach. Each slip uses
 * a direct formula at speed and a relaxation state (LateralSlipState, DifferentialSlipVelocity) at
 * low speed. The force is capped and its direction set from the contact velocity. A slip flag and
 * fade are left in the base class for GetRatio.
 */
using System;
using App.Core;
using Achievements;
using Http;

namespace VehiclePhysics
{
    public class TyreModel : TyreModelBase
    {
        /// <summary>
        /// Unit axes in the contact plane, built from the wheel frame against the ground normal;
        /// they are zero while the wheel is off the ground.
        /// </summary>
        private Vec3 patchLateral;
        private Vec3 patchLongitudinal;
        private TireModel tireModel;
        /// <summary>
        /// Body velocity at the contact point, refreshed by UpdatePatchFrame before the slip
        /// updates read it.
        /// </summary>
        private Vec3 velocityWorld;
        /// <summary>
        /// Low-speed longitudinal slip state integrated in UpdateSlipRatio; it is kept between
        /// steps and copied into SlipVelocity on that path.
        /// </summary>
        public float DifferentialSlipVelocity;
        /// <summary>
        /// Previous lateral and longitudinal velocities, compared with the new ones through
        /// MathUtil.B to decide when a relaxation state is damped.
        /// </summary>
        public float LastLateralVelocity;
        public float LastLongitudinalVelocity;
        public float MaxForceMultiplier;
        public float LateralSign;
        public float LongitudinalSign;
        public float SlipCurveMultiplier;
        public float LateralSlipState;
        /// <summary>
        /// Factor that leaves a thousandth of a relaxation state on reversal. Reset sets
        /// SlipCurveMultiplier to 1.5 and MaxForceMultiplier to 2.5.
        /// </summary>
        private const float VelocityReversalDamping = 0.001f;

        /// <summary>
        /// The base constructor calls Reset through virtual dispatch, which runs the override here,
        /// so the defaults are already set when this body runs.
        /// </summary>
        public TyreModel() : base()
        {
            return;
        }

        public override bool ComputeForces(float deltaTime, out Vec3 point, out Vec3 force)
        {
            // The order matters: the patch axes read WheelTransform, and both slip updates read
            // the axes and velocity that UpdatePatchFrame has just set.
            WheelTransform = this.GetWheelFrame();
            this.UpdatePatchFrame(deltaTime);
            this.UpdateSlipAngle(deltaTime);
            this.UpdateSlipRatio(deltaTime);
            // Off the ground the outputs are zero, the slip flag and fade are cleared, and false
            // tells the caller there is no force to apply.
            if (!this.InContact)
            {
                point = Vec3.Zero;
                force = Vec3.Zero;
                this.SetSlip(false);
                SlipFade = 0f;
                return false;
            }

            return this.ComputeTyreForces(deltaTime, out point, out force);
        }

        public override bool Attach(Differential differential, TyreParameters parameters)
        {
            bool attached = base.Attach(differential, parameters);
            if (!attached)
            {
                return false;
            }

            // The radius is stored even when the call then fails for a missing Curve.
            // ComputeTyreForces reads tireModel, so only a true result leaves it set.
            base.SetWheelRadius(parameters.WheelRadius);
            if (parameters.Curve != null)
            {
                this.tireModel = parameters.Curve;
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            this.patchLateral = Vec3.Zero;
            this.patchLongitudinal = Vec3.Zero;
            this.velocityWorld = Vec3.Zero;
            this.DifferentialSlipVelocity = 0f;
            this.LastLongitudinalVelocity = 0f;
            this.LateralSlipState = 0f;
            this.LastLateralVelocity = 0f;
            this.LongitudinalSign = 1f;
            this.LateralSign = -1f;
            this.SlipCurveMultiplier = 1.5f;
            this.MaxForceMultiplier = 2.5f;
            base.Reset();
            return;
        }

        private void ComputePatchAxes(out Vec3 longitudinal, out Vec3 lateral, Vec3 normal)
        {
            // The lateral axis comes from column A(0) and the longitudinal axis from A(2) of the
            // wheel frame. Each is shifted along the normal by minus the value Vec3.a gives for
            // it, then normalized to unit length.
            Matrix3x3 frame = this.WheelTransform;
            Vec3 side = frame.A(0);
            float projection = Vec3.a(side, normal);
            side += normal * -projection;
            side.Normalize();
            Vec3 forward = frame.A(2);
            projection = Vec3.a(forward, normal);
            forward += normal * -projection;
            forward.Normalize();
            lateral = side;
            longitudinal = forward;
        }

        private bool ComputeTyreForces(float deltaTime, out Vec3 point, out Vec3 force)
        {
            float lateralStiffness = this.tireModel.LateralStiffness;
            float longitudinalStiffness = this.tireModel.LongitudinalStiffness;
            float forceScale = this.tireModel.ForceScale;
            float slipThreshold = this.tireModel.SlipThreshold;
            float peakSlip = this.tireModel.PeakSlip;
            float shapeFactor = this.tireModel.ShapeFactor;
            float asymmetry = this.tireModel.Asymmetry;
            float curvature = this.tireModel.Curvature;
            // The TireModel's PeakForce is added to the load from PlaneReaction, and muX is muY
            // scaled by PeakSlip.
            float planeReaction = this.PlaneReaction + this.tireModel.PeakForce;
            float muY = forceScale * MathUtil.D(-slipThreshold * planeReaction);
            float muX = muY * peakSlip;
            float latForce;
            float longForce;
            // Both slips are divided by the grip the load allows, so k2 combines them on a common
            // scale. With stiffnesses 10 and 20, TanSlipAngle 0.1, SlipVelocity 0.05,
            // muY*planeReaction 4 and muX*planeReaction 2, they come to 0.25 and 0.5, so k2 =
            // 0.3125.
            float normSlipAngle = lateralStiffness * this.TanSlipAngle / (muY * planeReaction);
            float normSlipRatio = longitudinalStiffness * this.SlipVelocity / (muX * planeReaction);
            float k2 = normSlipAngle * normSlipAngle + normSlipRatio * normSlipRatio;
            float k = MathUtil.H(k2);
            // The cast calls PoweredNode's GetVehicle. TyreModelBase declares its own GetVehicle
            // that returns a float, and the cast skips it.
            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                // Values are logged as the bit pattern of their double widening, so runs can be
                // compared exactly.
                Global.LogInfo("muY=" + System.BitConverter.DoubleToInt64Bits((double)muY).ToString("X"), null);
                Global.LogInfo("muX=" + System.BitConverter.DoubleToInt64Bits((double)muX).ToString("X"), null);
                Global.LogInfo("planeReaction=" + System.BitConverter.DoubleToInt64Bits((double)planeReaction).ToString("X"), null);
                Global.LogInfo("TanSlipAngle=" + System.BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle).ToString("X"), null);
                Global.LogInfo("SlipVelocity=" + System.BitConverter.DoubleToInt64Bits((double)this.SlipVelocity).ToString("X"), null);
                Global.LogInfo("normSlipAngle=" + System.BitConverter.DoubleToInt64Bits((double)normSlipAngle).ToString("X"), null);
                Global.LogInfo("normSlipRatio=" + System.BitConverter.DoubleToInt64Bits((double)normSlipRatio).ToString("X"), null);
                Global.LogInfo("k2=" + System.BitConverter.DoubleToInt64Bits((double)k2).ToString("X"), null);
                Global.LogInfo("k=" + System.BitConverter.DoubleToInt64Bits((double)k).ToString("X"), null);
            }

            // Near zero combined slip, the forces are plain stiffness times slip, without the
            // curve.
            if (k < 0.0001f)
            {
                longForce = longitudinalStiffness * this.SlipVelocity;
                latForce = lateralStiffness * this.TanSlipAngle;
                if (((PoweredNode)this).GetVehicle().EnableLogging)
                {
                    Global.LogInfo("longStiff=" + longitudinalStiffness + " SlipVelocity=" + this.SlipVelocity, null);
                    Global.LogInfo("TanSlipAngle=" + System.BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle).ToString("X"), null);
                    Global.LogInfo("latForce1=" + System.BitConverter.DoubleToInt64Bits((double)latForce).ToString("X"), null);
                }
            }
            else
            {
                // Otherwise the curve's force at k, times SlipCurveMultiplier, gives the size, and
                // fx and fy give the direction. scale divides by MathUtil.H of their squared sum,
                // and the lateral part is negated.
                float curveForce = this.tireModel.ComputeForce(k, shapeFactor, asymmetry);
                if (((PoweredNode)this).GetVehicle().EnableLogging)
                {
                    Global.LogInfo("R=" + System.BitConverter.DoubleToInt64Bits((double)curveForce).ToString("X") + " SlipCurveMulti=" + System.BitConverter.DoubleToInt64Bits((double)this.SlipCurveMultiplier).ToString("X"), null);
                }

                curveForce = curveForce * this.SlipCurveMultiplier;
                // With k2 = 0.3125 from the example above, quarterK2 is 0.078125. That makes fx =
                // 0.5 * (20 + 0.78125) ≈ 10.39 and fy = 0.25 * 10 * 1.078125 ≈ 2.695.
                float quarterK2 = k2 / 4f;
                float fx = normSlipRatio * (longitudinalStiffness + lateralStiffness * quarterK2);
                float fy = normSlipAngle * lateralStiffness * (1f + quarterK2);
                float scale = curveForce / MathUtil.H(fx * fx + fy * fy);
                float normFx = scale * fx;
                float normFy = -scale * fy;
                latForce = normFy * muY * planeReaction;
                longForce = normFx * muX * planeReaction;
                if (((PoweredNode)this).GetVehicle().EnableLogging)
                {
                    Global.LogInfo("normFx=" + System.BitConverter.DoubleToInt64Bits((double)normFx).ToString("X") + " muX=" + System.BitConverter.DoubleToInt64Bits((double)muX).ToString("X"), null);
                }
            }

            float forceLen2 = latForce * latForce + longForce * longForce;
            // The cap compares squared lengths. maxForce is 0.85 times load times muX, and its
            // square is multiplied by MaxForceMultiplier, so with the default 2.5 and maxForce 100
            // the limit is 25000.
            float maxForce = planeReaction * muX * 0.85f;
            float maxForce2 = maxForce * maxForce;
            maxForce2 = maxForce2 * this.MaxForceMultiplier;
            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                Global.LogInfo("longForce=" + longForce + " k=" + k, null);
                Global.LogInfo("longForce=" + System.BitConverter.DoubleToInt64Bits((double)longForce).ToString("X"), null);
                Global.LogInfo("forceLen2=" + System.BitConverter.DoubleToInt64Bits((double)forceLen2).ToString("X"), null);
                Global.LogInfo("maxForce=" + System.BitConverter.DoubleToInt64Bits((double)maxForce).ToString("X"), null);
                Global.LogInfo("MaxForceMulti=" + System.BitConverter.DoubleToInt64Bits((double)this.MaxForceMultiplier).ToString("X"), null);
                Global.LogInfo("maxForce2=" + System.BitConverter.DoubleToInt64Bits((double)maxForce2).ToString("X"), null);
            }

            // The slip flag and fade are cleared on each call and set again below only when Abs(k)
            // exceeds the curvature.
            this.SetSlip(false);
            SlipFade = 0f;
            // Both components are scaled by the same factor, so the direction is kept; a limit of
            // 1E-05 or below skips the cap.
            if (maxForce2 <= forceLen2 && maxForce2 > 1E-05f)
            {
                float ratio = MathUtil.H(maxForce2 / forceLen2);
                latForce = latForce * ratio;
                longForce = longForce * ratio;
            }

            if (MathUtil.Abs(k) > curvature)
            {
                // With curvature 0.5 and Abs(k) of 2, the fade is 1 - 0.25 = 0.75, and it rises
                // toward 1 as k grows.
                float fade = 1f - curvature / MathUtil.Abs(k);
                this.SetSlip(true);
                SlipFade = fade;
            }

            float sign = 1f;
            // The lateral direction comes from this test on the contact velocity, not from
            // latForce's sign; only the magnitude of latForce is used.
            if (Vec3.a(this.velocityWorld, this.patchLateral) > 0f)
            {
                sign = -1f;
            }

            Vec3 lateralVector = this.patchLateral * MathUtil.Abs(latForce) * sign;
            // The longitudinal part is flipped by LongitudinalSign, which UpdateSlipRatio sets
            // from the direction of travel along the patch.
            Vec3 longitudinalVector = this.patchLongitudinal * longForce * -this.LongitudinalSign;
            force = lateralVector + longitudinalVector;
            if (((PoweredNode)this).GetVehicle().DebugTrace)
            {
                string components = "x=" + System.BitConverter.DoubleToInt64Bits((double)force.X).ToString("X")
                    + " y=" + System.BitConverter.DoubleToInt64Bits((double)force.Z).ToString("X")
                    + " z=" + System.BitConverter.DoubleToInt64Bits((double)force.Y).ToString("X");
                Global.LogInfo("forceOut=" + components, null);
            }

            point = this.Tyre.Point;
            return true;
        }

        private void UpdateSlipAngle(float deltaTime)
        {
            // Off the ground, the slip and its relaxation state are cleared so the next contact
            // starts fresh.
            if (!this.InContact)
            {
                this.SlipAngle = 0f;
                this.TanSlipAngle = 0f;
                this.LateralSlipState = 0f;
                this.LastLateralVelocity = 0f;
                return;
            }

            Vec3 lateral = this.patchLateral;
            Vec3 longitudinal = this.patchLongitudinal;
            if (((PoweredNode)this).GetVehicle().DebugTrace)
            {
                Global.LogInfo(string.Format("mVelWorld X={0,16:X} Y={1,16:X} Z={2,16:X}", System.BitConverter.DoubleToInt64Bits((double)this.velocityWorld.X), System.BitConverter.DoubleToInt64Bits((double)this.velocityWorld.Y), System.BitConverter.DoubleToInt64Bits((double)this.velocityWorld.Z)), null);
            }

            float lateralVelocity = Vec3.a(lateral, this.velocityWorld);
            float longitudinalVelocity = Vec3.a(longitudinal, this.velocityWorld);
            float velocitySquared = lateralVelocity * lateralVelocity + longitudinalVelocity * longitudinalVelocity;
            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                Global.LogInfo(string.Format("lV={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)lateralVelocity)), null);
                Global.LogInfo(string.Format("lU={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)longitudinalVelocity)), null);
                Global.LogInfo(string.Format("lVt2={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)velocitySquared)), null);
            }

            float relaxationLength = 0.091f;
            float damping = 5E-06f;
            this.LateralSign = -1f;
            // A squared speed of 25 or more uses the direct formula, for example 3 sideways and 4
            // forward. The relaxation state is cleared, but LastLateralVelocity is left as it was.
            if (velocitySquared >= 25f)
            {
                this.SlipAngle = MathUtil.A(lateralVelocity, longitudinalVelocity);
                this.TanSlipAngle = MathUtil.h(this.SlipAngle);
                this.LateralSlipState = 0f;
                if (((PoweredNode)this).GetVehicle().EnableLogging)
                {
                    Global.LogInfo(string.Format("SlipAngle={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
                    Global.LogInfo(string.Format("TanSlipAngle={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
                }

                return;
            }

            // When MathUtil.B holds for the previous and current lateral velocity, the state keeps
            // only a thousandth of its value.
            if (MathUtil.B(this.LastLateralVelocity, lateralVelocity))
            {
                this.LateralSlipState = this.LateralSlipState * VelocityReversalDamping;
            }

            this.LastLateralVelocity = lateralVelocity;
            float absLongitudinal = MathUtil.Abs(longitudinalVelocity);
            // Relaxation step over a length of 0.091. With lateral 1, longitudinal 2, state 0 and
            // deltaTime 0.01, delta is about 10.99, the state becomes about 0.1099, and
            // TanSlipAngle is about 0.10995 before the calls with 10 and -10.
            float delta = lateralVelocity / relaxationLength - absLongitudinal / relaxationLength * this.LateralSlipState;
            this.LateralSlipState = this.LateralSlipState + delta * deltaTime;
            this.TanSlipAngle = this.LateralSlipState + damping * delta;
            this.TanSlipAngle = MathUtil.C(10f, this.TanSlipAngle);
            this.TanSlipAngle = MathUtil.b(-10f, this.TanSlipAngle);
            // Here SlipAngle is derived from TanSlipAngle, the opposite order to the fast path,
            // which derives TanSlipAngle from SlipAngle.
            this.SlipAngle = MathUtil.b(this.TanSlipAngle);
            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                Global.LogInfo("lDelta=" + System.BitConverter.DoubleToInt64Bits((double)delta).ToString("X"), null);
                Global.LogInfo(string.Format("TanSlipAngle={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
                Global.LogInfo(string.Format("SlipAngle={0,16:X}", System.BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
            }
        }

        private void UpdateSlipRatio(float deltaTime)
        {
            if (!this.InContact)
            {
                this.SlipVelocity = 0f;
                this.DifferentialSlipVelocity = 0f;
                return;
            }

            Vec3 longitudinal = this.patchLongitudinal;
            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                Global.LogInfo("mVelWorld=" + this.velocityWorld + " mPatchLong=" + this.patchLongitudinal, null);
            }

            float patchSpeed = Vec3.a(this.velocityWorld, longitudinal);
            // GetInverseInertia returns the wheel radius set in Attach, so wheelSpeed is the rim
            // speed given by the angular velocity.
            float wheelSpeed = this.WheelAngularVelocity * this.GetInverseInertia();
            if (patchSpeed < 0f)
            {
                this.LongitudinalSign = -1f;
            }
            else
            {
                this.LongitudinalSign = 1f;
            }

            float relaxationLength = 0.11f;
            // travel is the distance covered this step, in relaxation lengths of 0.11. Above 0.5
            // the direct ratio is used, which also keeps patchSpeed from being 0 in the division.
            // With patchSpeed 10 and deltaTime 0.01, travel is about 0.91, and wheelSpeed 12 then
            // gives a ratio of 0.2 and SlipVelocity -0.2.
            float travel = MathUtil.Abs(patchSpeed) * deltaTime / relaxationLength;
            if (travel > 0.5f)
            {
                float slipRatio = wheelSpeed / patchSpeed - 1f;
                slipRatio = MathUtil.b(-10f, slipRatio);
                slipRatio = MathUtil.C(10f, slipRatio);
                // Negated so that, as on the relaxed path, SlipVelocity is positive when the
                // ground moves faster than the rim in forward travel.
                this.SlipVelocity = -slipRatio;
                if (((PoweredNode)this).GetVehicle().EnableLogging)
                {
                    Global.LogInfo("SlipVelocity=" + this.SlipVelocity + " lLongWheelSpeed=" + wheelSpeed + "lLongPatchSpeed=" + patchSpeed, null);
                }

                // This path leaves DifferentialSlipVelocity and LastLongitudinalVelocity
                // untouched, so the relaxed path resumes from older values.
                return;
            }

            if (((PoweredNode)this).GetVehicle().EnableLogging)
            {
                Global.LogInfo("LastLongVel=" + this.LastLongitudinalVelocity + " lLongPatchSpeed=" + patchSpeed + " DifferentialSlipVelocity=" + this.DifferentialSlipVelocity, null);
            }

            if (MathUtil.B(this.LastLongitudinalVelocity, patchSpeed))
            {
                this.DifferentialSlipVelocity = -this.DifferentialSlipVelocity * VelocityReversalDamping;
            }

            this.LastLongitudinalVelocity = patchSpeed;
            float delta;
            // The branches mirror the formula for backward travel. With patchSpeed 1, wheelSpeed
            // 0, state 0 and deltaTime 0.01, delta is about 9.09 and the state becomes about
            // 0.0909.
            if (patchSpeed < 0f)
            {
                delta = (-patchSpeed + wheelSpeed) / relaxationLength + patchSpeed / relaxationLength * this.DifferentialSlipVelocity;
            }
            else
            {
                delta = (patchSpeed - wheelSpeed) / relaxationLength - patchSpeed / relaxationLength * this.DifferentialSlipVelocity;
            }

            this.DifferentialSlipVelocity = this.DifferentialSlipVelocity + delta * deltaTime;
            this.DifferentialSlipVelocity = MathUtil.b(-10f, this.DifferentialSlipVelocity);
            this.DifferentialSlipVelocity = MathUtil.C(10f, this.DifferentialSlipVelocity);
            this.SlipVelocity = this.DifferentialSlipVelocity;
        }

        private void UpdatePatchFrame(float deltaTime)
        {
            if (!this.InContact)
            {
                this.patchLateral = Vec3.Zero;
                this.patchLongitudinal = Vec3.Zero;
                this.velocityWorld = Vec3.Zero;
            }
            else
            {
                Vec3 contact = this.ContactPoint;
                this.velocityWorld = ((PoweredNode)this).GetVehicle().Body.GetPointVelocity(contact);
                this.ComputePatchAxes(out this.patchLongitudinal, out this.patchLateral, this.Tyre.Normal);
            }
        }
    }
}
