/*
 * Simulates one skier as a rigid body sliding on raycast terrain, with Step as the per-tick entry
 * point. Each Step saves the body pose, resets forces, derives snowBlend, snowLevel and the
 * friction tables, and runs FixedStep for edging, sliding friction and drag. It then probes the
 * ground, restores the saved pose, applies contact impulses, updates bracing and the render
 * transform, and recomputes velocity from render positions. Advanced controllers raycast eight
 * contact points and run extra contact passes; basic ones test four points against a slope plane
 * and use the pivot-offset render rotation. SkierSnapshot copies the mutable state, including
 * random state and a body copy, so a run can be restored to a captured point.
 */
using System;
using System.Collections.Generic;
using Achievements;
using App.Configuration;
using App.Core;
using Http;
using RaceControls;
using UnityEngine;

namespace Skiing
{
    public class SkierController
    {
        private const float fMIN_RESPAWN_RECOVERY_SECS = 2.5f;
        private const float fMAX_RESPAWN_RECOVERY_SECS = 7.5f;
        /// <summary>
        /// Used in FixedStep as the multiplier on the push along the negative surface normal while
        /// pushTimer is positive.
        /// </summary>
        private const float fMAX_CATAPULT_RECOVERY_SECS = 15f;
        /// <summary>
        /// Rate per second at which snowBlend moves in UpdateCurrentSnow; with a step of 0.02 it
        /// moves 0.027 per call.
        /// </summary>
        private const float fSNOW_FRICTION_TIME_CONST = 1.35f;
        /// <summary>
        /// Besides its name, this 0.3 is the advanced liftOffHeight, the starting value of
        /// pushTimer and the mix factor for the target tilt in ComputeRotation.
        /// </summary>
        private const float fMIN_SKI_SPREAD = 0.3f;
        private const float fMAX_SKI_SPREAD = 0.5f;

        public float LeanAngle;
        public float CarveDepth;
        public Vec3 SlideVelocity;
        public bool ShowDebug;
        public bool IsAdvanced;
        public float SkillLevel;
        public float Balance;
        public bool Airborne;
        public float ContactTime;
        public float BaseEdgeInput;
        public float EdgeOverride;
        public float SteerInput;
        public bool IsPumping;
        public float SlipSpeed;
        public bool DebugLog;
        public bool UsePivotOffset;
        public bool IsStopped;
        /// <summary>
        /// Negative (the default −1) makes SetWeatherData read the weather table; an advanced
        /// controller with a value of zero or more samples the palette gradient at that index
        /// instead.
        /// </summary>
        public float ForcedCurveIndex = -1f;

        private float turnRateDegrees;
        private float groundDrag;
        private float pushTimer;
        private GameObject debugCube;
        private GameObject debugBoard;
        private Vec3 flatForward;
        private float tuningDelta;
        private float lateralFriction;
        private bool hasContacts;
        private Vec3 projectedForward;
        private PhysicsHitInfo groundHit;
        private int ownerId;
        private Matrix3 groundFrame;
        private float airDrag;
        /// <summary>
        /// Seconds that ContactTime has stayed positive; reset to zero whenever ContactTime is zero
        /// or less. It drives the pumping window in FixedStep and the snowBlend nudges in
        /// UpdateCurrentSnow.
        /// </summary>
        private float contactTimer;
        private bool pendingPush;
        private bool impactExpected;
        private float impactTime;
        private Vec3 previousVelocity;
        /// <summary>
        /// Height above groundPoint.Y that the body must exceed before UpdateAirborneState sets
        /// bracing: 0.3 for advanced controllers, 0.5 otherwise.
        /// </summary>
        private float liftOffHeight;
        private float groundDepth;
        private float gripFactor;
        /// <summary>
        /// Counts consecutive probes whose ray missed; reset by a hit on the owner's group and by
        /// PlaceOnGround.
        /// </summary>
        private int missedGroundFrames;
        private PhysicsManager physics;
        /// <summary>
        /// Index into the ForceTable arrays; it keeps its old value while the blend sits inside the
        /// hysteresis band in SetWeatherData.
        /// </summary>
        private int snowLevel;
        private Vec3 renderPosition;
        private Vec3 previousRenderPosition;
        private SeededRandom random;
        private Quat renderRotation;
        /// <summary>
        /// Pose copied by SaveState at the start of each Step and written back by RestoreState
        /// after the ground probe.
        /// </summary>
        private Matrix3 savedInertia;
        private Vec3 savedPosition;
        private Matrix3 savedOrientation;
        private Matrix3 savedAngular;
        private float friction;
        private SkiSettings settings;
        private Vec3 smoothedAcceleration;
        private RigidBody body;
        protected float Stance;
        private Vec3 velocity;
        private Magic.Game.Common.User.Weather weather;
        private float grip;
        private bool bracing;
        private bool canTurn;
        private float turnTimer;
        private float slopeAngle;
        private bool wasAirborne;
        private float previousHeight;
        private float descentSpeed;
        private float carveRadius;
        private float speedLimit;
        private float planeCarveRate;

        /// <summary>
        /// Body-local sample points; ProbeGround turns each into a world point and keeps it as a
        /// contact only when it lies below the surface.
        /// </summary>
        private List<Vec3> contactPoints = new List<Vec3>();
        private CameraTransition debugTransition = new CameraTransition(true);
        /// <summary>
        /// Drag coefficients before SetWeatherData scales them by snowLevel and SkillLevel; drag
        /// force grows with the square of speed.
        /// </summary>
        private float baseGroundDrag = 0.00024999998f;
        private float advancedGroundDrag = 0.00075f;
        private float baseAirDrag = 0.0015f;
        /// <summary>
        /// Applied in ResetForces multiplied by the body's LW, unless the skier is stopped.
        /// </summary>
        private Vec3 gravity = new Vec3(0f, -5.41f, 0f);
        private List<PhysicsHitInfo> contacts = new List<PhysicsHitInfo>();
        private Vec3 surfaceNormal = new Vec3(0f, 1f, 0f);
        private Vec3 groundPoint = Vec3.Zero;
        /// <summary>
        /// Starting value for the exponential average in ComputeRotation; restored from snapshots
        /// so the smoothing continues without a jump.
        /// </summary>
        private float smoothedCarveAngle = 1.5707964f;
        private Vec3 liftOffPoint = Vec3.Zero;
        private SkyPalette palette = new SkyPalette();
        /// <summary>
        /// Kept between 0 and 1 and mirrored into Balance; 0.5 is the rest value UpdateCurrentSnow
        /// relaxes back to.
        /// </summary>
        private float snowBlend = 0.5f;

        public SkierController(PhysicsManager physicsManager, Magic.Game.Common.User.Weather weatherType, int seed, int owner, bool advanced)
        {
            physics = physicsManager;
            weather = weatherType;
            // SpeedLimit starts at 0.5 and is overwritten with DescentSpeed on every grounded
            // FixedStep.
            this.SetSpeedLimit(0.5f);
            ownerId = owner;
            IsAdvanced = advanced;
            // Basic controllers build their render rotation from the pivot-offset path in
            // UpdateRenderTransform; advanced ones use Lx directly.
            UsePivotOffset = !IsAdvanced;
            groundDrag = IsAdvanced ? advancedGroundDrag : baseGroundDrag;
            airDrag = baseAirDrag;
            liftOffHeight = IsAdvanced ? fMIN_SKI_SPREAD : 0.5f;

            // The generator is drawn once per grounded FixedStep for turn-rate jitter, so
            // reproducing a run needs the same seed or a restored snapshot.
            random = new SeededRandom(seed);
            Matrix3 lhs_ = Matrix3.FromDiagonal(80f, 80f, 80f);
            body = new RigidBody(lhs_, 40f, Vec3.Zero, Matrix3.Zero());

            // Four points at y −0.1 on the ±0.4 by ±1.2 rectangle; every controller gets these.
            contactPoints.Add(new Vec3(0.4f, -0.1f, 1.2f));
            contactPoints.Add(new Vec3(-0.4f, -0.1f, 1.2f));
            contactPoints.Add(new Vec3(-0.4f, -0.1f, -1.2f));
            contactPoints.Add(new Vec3(0.4f, -0.1f, -1.2f));

            if (IsAdvanced)
            {
                // Advanced controllers add the same rectangle at y +0.1, giving eight points that
                // ProbeGround raycasts one by one.
                contactPoints.Add(new Vec3(0.4f, 0.1f, 1.2f));
                contactPoints.Add(new Vec3(-0.4f, 0.1f, 1.2f));
                contactPoints.Add(new Vec3(-0.4f, 0.1f, -1.2f));
                contactPoints.Add(new Vec3(0.4f, 0.1f, -1.2f));
            }
            // The debug cube and board are cloned from scene objects found by name, detached from
            // any parent and placed at the origin.
            if (ShowDebug)
            {
                UnityEngine.GameObject game_object_0 = UnityEngine.GameObject.Find("SkierDebugCube");
                debugCube = (UnityEngine.GameObject.Instantiate(game_object_0)) as UnityEngine.GameObject;
                if (debugCube != null)
                {
                    debugCube.transform.parent = null;
                    debugCube.transform.position = UnityEngine.Vector3.zero;
                    debugCube.transform.position = UnityEngine.Vector3.zero;
                }
                UnityEngine.GameObject game_object_1 = UnityEngine.GameObject.Find("DebugBoard");
                debugBoard = (UnityEngine.GameObject.Instantiate(game_object_1)) as UnityEngine.GameObject;
                if (debugBoard != null)
                {
                    debugBoard.transform.parent = null;
                    debugBoard.transform.position = UnityEngine.Vector3.zero;
                    debugBoard.transform.position = UnityEngine.Vector3.zero;
                    debugBoard.renderer.enabled = true;
                }
            }
        }

        public Vec3 RightSkiDirection()
        {
            return body.Lx.GetColumn(2);
        }

        public Vec3 LeftSkiDirection()
        {
            return body.Lx.GetColumn(0);
        }

        public float GetGrip()
        {
            return grip;
        }

        protected void SetGrip(float value)
        {
            grip = value;
        }

        public Vec3 GetProjectedForce()
        {
            return projectedForward;
        }

        public PhysicsHitInfo GetLastHit()
        {
            return groundHit;
        }

        public Vec3 GetSurfaceNormal()
        {
            return surfaceNormal;
        }

        public Vec3 GetGroundPoint()
        {
            return groundPoint;
        }

        public bool GetBracing()
        {
            return bracing;
        }

        protected void SetBracing(bool value)
        {
            bracing = value;
        }

        public bool GetCanTurn()
        {
            return canTurn;
        }

        protected void SetCanTurn(bool value)
        {
            canTurn = value;
        }

        public float GetTurnTimer()
        {
            return turnTimer;
        }

        protected void SetTurnTimer(float value)
        {
            turnTimer = value;
        }

        public float GetSlopeAngle()
        {
            return slopeAngle;
        }

        protected void SetSlopeAngle(float value)
        {
            slopeAngle = value;
        }

        public bool IsTouching()
        {
            return impactExpected;
        }

        public bool WasAirborne()
        {
            return wasAirborne;
        }

        private void SetWasAirborne(bool value)
        {
            wasAirborne = value;
        }

        public float GetDownhillAngle()
        {
            return impactTime;
        }

        public float GetPreviousHeight()
        {
            return previousHeight;
        }

        private void SetPreviousHeight(float value)
        {
            previousHeight = value;
        }

        public float GetDescentSpeed()
        {
            return descentSpeed;
        }

        private void SetDescentSpeed(float value)
        {
            descentSpeed = value;
        }

        public float GetCarveRadius()
        {
            return carveRadius;
        }

        protected void SetCarveRadius(float value)
        {
            carveRadius = value;
        }

        public Vec3 GetBodyPosition()
        {
            return renderPosition;
        }

        public Vec3 GetPreviousPosition()
        {
            return previousRenderPosition;
        }

        public Quat GetBodyRotation()
        {
            return renderRotation;
        }

        public float GetSpeedLimit()
        {
            return speedLimit;
        }

        protected void SetSpeedLimit(float value)
        {
            speedLimit = value;
        }

        public RigidBody GetRig()
        {
            return body;
        }

        public float GetSpeed()
        {
            return body.A().a(this.RightSkiDirection());
        }

        public void ApplySkiForce(float scale_)
        {
            body.c(this.RightSkiDirection() * scale_);
        }

        public float GetEdgeAlignment()
        {
            return body.A().a(flatForward);
        }

        public float GetPlaneCarveRate()
        {
            return planeCarveRate;
        }

        protected void SetPlaneCarveRate(float value)
        {
            planeCarveRate = value;
        }

        public Vec3 GetVelocity()
        {
            return velocity;
        }

        /// <summary>
        /// Sets both velocity and previousVelocity, so the next ComputeRotation sees no
        /// acceleration from this forced change.
        /// </summary>
        public void SetVelocity(Vec3 des_)
        {
            body.c(des_);
            velocity = des_;
            previousVelocity = des_;
        }

        public void ApplyScaledForce(Vec3 val)
        {
            body.A(body.LW * val);
        }

        public void PlaceOnGround(Vec3 position, Quat rotation, bool keepLow = false)
        {
            PhysicsHitInfo hit;
            Vec3 from = position;
            // The ray spans y 5000 down to y −5000 at the given x and z, so the input height does
            // not matter for finding the surface.
            from.Y = 5000f;
            Vec3 to = from;
            to.Y = -to.Y;
            bool found = physics.Raycast(out hit, from, to, true);
            // The normal is normalized even when nothing was hit, but it is only stored when found
            // is true.
            hit.Normal.Normalize();
            if (found)
            {
                body.Lw = hit.Point;
                if (keepLow)
                {
                    // Lift above the hit point: keepLow gives 0.06 for advanced and 0.1 for basic;
                    // otherwise 0.5 for advanced and 0.1 for basic.
                    body.Lw.Y += IsAdvanced ? 0.06f : 0.1f;
                }
                else
                {
                    body.Lw.Y += IsAdvanced ? 0.5f : 0.1f;
                }
                body.Lx = new Matrix3(rotation);
                UpdateRenderTransform();
                // GetPreviousPosition then matches the new placement until the next Step
                // overwrites it.
                previousRenderPosition = renderPosition;
                groundPoint = hit.Point;
                surfaceNormal = hit.Normal;
                this.SetGrip(0f);
                // flatForward is column 2 of Lx with Y zeroed; it is not renormalized, so its
                // length shrinks as the skier pitches.
                flatForward = body.Lx.GetColumn(2);
                flatForward.Y = 0f;
                missedGroundFrames = 0;
            }
            // Bracing is set whether or not the ray hit, so the next FixedStep takes the airborne
            // drag branch until UpdateAirborneState sees contacts and clears it.
            this.SetBracing(true);
        }

        public void UpdateDebugBoard(float debug_delta_display)
        {
            if (debugBoard != null)
            {
                debug_delta_display = 1.0f;
                debugBoard.transform.position = debugTransition.A(debug_delta_display).A();
                debugBoard.transform.rotation = debugTransition.a(debug_delta_display).A();
            }
        }

        public void SetRandomSeed(int v)
        {
            random = new SeededRandom(v);
        }

        public void SetTuning(SkiSettings new_inp, float dt)
        {
            // The settings are copied, and the palette tables that SetWeatherData reads on every
            // Step are rebuilt; RestoreTo calls this as well, so a restored controller gets
            // matching tables.
            settings = new SkiSettings(new_inp);

            tuningDelta = dt;

            palette.BuildPalettes(settings, IsAdvanced, tuningDelta);
        }

        public void Step()
        {
            // The render position from the last Step becomes the reference for this Step's
            // velocity computation.
            previousRenderPosition = renderPosition;
            SaveState();
            ResetForces();
            // SetWeatherData runs before UpdateCurrentSnow, so snowLevel and the table values come
            // from the snowBlend left by the previous Step, one step behind.
            SetWeatherData();
            UpdateCurrentSnow();
            if (!IsStopped)
            {
                FixedStep();
            }
            else
            {
                // A stopped skier skips FixedStep, and its smoothed slide values are zeroed so
                // CarveDepth and LeanAngle read zero.
                this.SetDescentSpeed(0f);
                this.SetPreviousHeight(0f);
            }
            body.A(physics.GetUnitScale());
            body.a(physics.GetUnitScale());
            if (DebugLog)
            {
                // Positions are logged as the hex bit patterns of their double values, so two runs
                // can be compared bit for bit instead of by rounded decimals.
                Global.LogInfo(string.Format("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double)previousRenderPosition.X), BitConverter.DoubleToInt64Bits((double)previousRenderPosition.Y), BitConverter.DoubleToInt64Bits((double)previousRenderPosition.Z)), null);
                Global.LogInfo(string.Format("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((double)body.Lw.X), BitConverter.DoubleToInt64Bits((double)body.Lw.Y), BitConverter.DoubleToInt64Bits((double)body.Lw.Z)), null);
            }
            if (!IsStopped)
            {
                // ProbeGround returns false only when its ray misses; then velocity is zeroed and
                // Step returns early, skipping UpdateAirborneState, the render update and
                // ComputeRotation.
                Airborne = ProbeGround();
                if (!Airborne)
                {
                    this.SetVelocity(Vec3.Zero);
                    this.ApplySkiForce(0f);
                    return;
                }
                // Contacts were gathered at the pose FixedStep produced; RestoreState then puts
                // back the pose saved at the start of Step, and the impulses act on that restored
                // pose.
                RestoreState();
                ApplyContacts();
                // Basic controllers run one contact pass; advanced ones run three before and four
                // after the body.A call, seven passes over the same contact list.
                if (IsAdvanced)
                {
                    ApplyContacts();
                    ApplyContacts();
                }
                body.A(physics.GetUnitScale());
                if (IsAdvanced)
                {
                    ApplyContacts();
                    ApplyContacts();
                    ApplyContacts();
                    ApplyContacts();
                }
                body.a(physics.GetUnitScale());
                // Basic skiers deeper than 0.1 below the ground point are lifted by the excess: a
                // groundDepth of 0.25 raises Lw.Y by 0.15.
                if (!IsAdvanced && groundDepth > 0.1f)
                {
                    body.Lw.Y += groundDepth - 0.1f;
                }
            }
            // This must follow the probe, because UpdateAirborneState reads the hasContacts value
            // it just set.
            UpdateAirborneState();
            UpdateRenderTransform();
            flatForward = body.Lx.GetColumn(2);
            flatForward.Y = 0f;
            previousVelocity = velocity;
            // Velocity is the render displacement divided by the step: moving 0.4 in a 0.02 step
            // gives a speed of 20.
            velocity = (renderPosition - previousRenderPosition) * (1f / (physics.GetUnitScale() * 1f));
            if (IsAdvanced)
            {
                ComputeRotation();
                // The prediction's return value is stored in wasAirborne, its time in impactTime
                // (read by GetDownhillAngle) and its flag in impactExpected (read by IsTouching);
                // basic controllers never update these.
                this.SetWasAirborne(this.PredictGroundImpact(out impactTime, out impactExpected));
            }
            // These public fields copy the averages FixedStep keeps in descentSpeed and
            // previousHeight.
            CarveDepth = this.GetDescentSpeed();
            LeanAngle = this.GetPreviousHeight();
            if (debugBoard != null)
            {
                debugTransition.A(body.Lw, renderRotation);
            }
        }

        private bool ProbeGround()
        {
            Vec3 reach = new Vec3(0f, 1000f, 0f);
            // The ray runs from 1000 above to 1000 below Lw and uses the same layer mask as the
            // per-point raycasts.
            bool hit = physics.Raycast(out groundHit, body.Lw + reach, body.Lw - reach, 4294967280u, true);
            if (!hit)
            {
                missedGroundFrames++;
                return false;
            }
            // A hit on another group's geometry still counts as found but updates no ground data,
            // and contacts is not cleared, so ApplyContacts reuses the previous step's list.
            if (groundHit.Tag.GroupId != ownerId)
            {
                return true;
            }
            missedGroundFrames = 0;
            groundPoint = groundHit.Point;
            surfaceNormal = groundHit.Normal;
            // Grip maps the hit Fraction linearly: 0.5 gives 0, 0.6 gives 200 and 0.4 gives −200.
            this.SetGrip(groundHit.Fraction * 2000f - 1000f);
            hasContacts = false;
            // Positive when the ground point is above Lw, that is, when the body has sunk into the
            // surface.
            groundDepth = (groundPoint - body.Lw).Y;
            contacts.Clear();
            if (IsAdvanced)
            {
                foreach (Vec3 point in contactPoints)
                {
                    this.AddContactFromRaycast(body.Lx * point + body.Lw);
                }
            }
            else
            {
                Vec3 side = body.Lx.GetColumn(0);
                Vec3 forward = body.Lx.GetColumn(2);
                Vec3 normal = surfaceNormal;
                // Side has its component along the surface normal removed and is normalized;
                // forward gets the same removal below but stays unnormalized in groundFrame.
                Vec3 sideOnSlope = side - Vec3.a(side, normal) * normal;
                sideOnSlope.Normalize();
                Vec3 forwardOnSlope = forward - Vec3.a(forward, normal) * normal;
                groundFrame = new Matrix3(sideOnSlope, normal, forwardOnSlope, true);
                foreach (Vec3 point in contactPoints)
                {
                    this.AddContactFromPlane(point);
                }
            }
            return true;
        }

        private void AddContactFromRaycast(Vec3 point)
        {
            PhysicsHitInfo hit;
            Vec3 reach = new Vec3(0f, 1000f, 0f);
            bool found = physics.Raycast(out hit, point + reach, point - reach, 4294967280u, true);
            if (!found)
            {
                return;
            }
            // Only points under the hit surface become contacts: a point at y 0.95 under a hit at
            // y 1.0 gives a depth of 0.05 stored in Fraction.
            if (point.Y < hit.Point.Y)
            {
                hit.Fraction = hit.Point.Y - point.Y;
                // The contact keeps the hit's normal but takes the sample point as its position,
                // so impulses act at the ski point rather than on the terrain.
                hit.Point = point;
                contacts.Add(hit);
                hasContacts = true;
            }
        }

        private void AddContactFromPlane(Vec3 localPoint)
        {
            PhysicsHitInfo contact;
            contact = new PhysicsHitInfo();
            // The expected surface point is the local point laid out in the slope-aligned
            // groundFrame and shifted to groundPoint, so it lies on a plane through the ground
            // hit.
            Vec3 surfacePoint = groundFrame * localPoint;
            surfacePoint += groundPoint;
            Vec3 worldPoint = body.Lx * localPoint + body.Lw;
            contact.Point = worldPoint;
            contact.Normal = surfaceNormal;
            // Depth is the vertical gap between that plane point and the body-transformed point;
            // every plane contact uses surfaceNormal as its normal.
            if (worldPoint.Y < surfacePoint.Y)
            {
                contact.Fraction = surfacePoint.Y - worldPoint.Y;
                contacts.Add(contact);
                hasContacts = true;
            }
        }

        private void ApplyContacts()
        {
            foreach (PhysicsHitInfo contact in contacts)
            {
                this.ApplyContactImpulse(contact.Point, contact.Normal, contact.Fraction);
            }
        }

        private bool PredictGroundImpact(out float time, out bool imminent)
        {
            imminent = false;
            time = 0f;
            Vec3 normal = surfaceNormal;
            Vec3 bodyVelocity = body.A();
            Vec3 planePoint = groundPoint;
            float approach = bodyVelocity.a(normal);
            if (MathUtil.d(approach) < 0.0001f)
            {
                return false;
            }
            // Time treats the ground as a plane through groundPoint with surfaceNormal: if the
            // offset term is 2 and approach is −4, time is −(2 / −4) = 0.5.
            time = -((body.Lw - planePoint).a(normal) / approach);
            // A negative time means the plane lies behind the motion, so no impact is predicted
            // and imminent stays false.
            if (time < 0f)
            {
                return false;
            }
            if (MathUtil.d(approach) < 3f)
            {
                imminent = true;
            }
            return true;
        }

        private void ApplyContactImpulse(Vec3 point, Vec3 normal, float depth)
        {
            // The basic path pushes along the body's own up column and ignores the contact normal;
            // the advanced path uses the contact normal.
            if (!IsAdvanced)
            {
                Vec3 up = body.Lx.GetColumn(1);
                float massFactor = this.EffectiveMass(point, up);
                Vec3 offset = point - body.Lw;
                Vec3 pointVelocity = body.B(offset);
                float along = Vec3.a(pointVelocity, up);
                float closing = along * -1f;
                // 0.02 is taken off the penetration before the spring term, so shallow contacts
                // add little or no push.
                depth = MathUtil.b(0f, depth - 0.02f);
                // The damping term applies only when the point moves against up (closing above
                // zero), scaled by the effective mass and 0.075; the spring term is added in
                // either case.
                Vec3 impulse = closing > 0f ? massFactor * closing * up * 0.075f : Vec3.Zero;
                impulse += up * depth * 50f;
                body.a(offset, impulse);
            }
            else
            {
                float massFactor = this.EffectiveMass(point, normal);
                Vec3 offset = point - body.Lw;
                Vec3 pointVelocity = body.B(offset);
                float along = Vec3.a(pointVelocity, normal);
                float closing = along * -1f;
                // Advanced contacts only remove closing velocity along the normal; unlike the
                // basic path they add no depth-based spring.
                if (closing > 0f)
                {
                    Vec3 impulse = massFactor * closing * normal;
                    body.a(offset, impulse);
                }
            }
        }

        private void ResetForces()
        {
            // LY is cleared every step before FixedStep adds edge terms to it, so nothing carries
            // over from the previous step.
            body.LY = Vec3.Zero;
            if (!IsStopped)
            {
                body.b(gravity * body.LW);
            }
            else
            {
                body.b(Vec3.Zero);
            }
        }

        private float EffectiveMass(Vec3 u, Vec3 v)
        {
            Vec3 lhs = u - body.Lw;
            float dot_prod = body.B(lhs, v);
            // Float division gives infinity rather than an exception when the dot product is zero,
            // and a negative result when it is negative.
            return 1f / dot_prod;
        }

        private void RestoreState()
        {
            body.Lv = savedInertia;
            body.Lw = savedPosition;
            body.Lx = savedOrientation;
            body.Ly = savedAngular;
        }

        private void SaveState()
        {
            // The four fields written here must stay in step with those RestoreState reads; a
            // field added to one must be added to the other.
            savedPosition = body.Lw;
            savedOrientation = body.Lx;
            savedInertia = body.Lv;
            savedAngular = body.Ly;
        }

        private void SetWeatherData()
        {
            if (snowBlend > 1.0f)
                snowBlend = 1.0f;
            if (snowBlend < 0.0f)
                snowBlend = 0.0f;

            // frictionSlope spans 0 to 2 for a snowBlend of 0 to 1.
            float frictionSlope = snowBlend * 2.0f;
            float threshold_edge = 0.4f;
            float base_ = MathUtil.E(frictionSlope);
            // A base_ of 2 is treated as 1; with frictionSlope at 2 the gap is then 1, above 0.6,
            // so snowLevel becomes 2.
            if (base_ == 2.0f)
                base_ = 1.0f;
            // A gap under 0.4 picks base_, a gap over 0.6 picks base_ + 1, and a gap between
            // leaves snowLevel unchanged from the last step as a hysteresis band; with base_ 1,
            // frictionSlope 1.0 gives snowLevel 1.
            if (frictionSlope - base_ < threshold_edge)
                snowLevel = (int)base_;
            else if (frictionSlope - base_ > 1.0f - threshold_edge)
                snowLevel = (int)base_ + 1;
            ForceTable replace_mx_temp;
            if (!IsAdvanced || ForcedCurveIndex < 0.0f)
            {
                replace_mx_temp = palette.GetWeatherState(weather);
            }
            else
            {
                replace_mx_temp = palette.SampleGradient(ForcedCurveIndex);
            }
            // friction, turnRateDegrees and gripFactor are read from per-level arrays indexed by
            // snowLevel, while lateralFriction is a single value for the whole table.
            friction = replace_mx_temp.la[snowLevel];
            turnRateDegrees = replace_mx_temp.LZ[snowLevel];
            gripFactor = replace_mx_temp.lA[snowLevel];
            lateralFriction = replace_mx_temp.Lz;
            // Level 0 gives −0.33, held at 0, so drag is unchanged; level 1 gives 0.52 / 0.52 = 1
            // and drag × 2.9; level 2 gives 1.37 / 0.52 ≈ 2.63 and drag × about 6.0.
            float avg_slopes_xs = snowLevel * 0.85f - 0.33f;
            if (avg_slopes_xs < 0.0f)
                avg_slopes_xs = 0.0f;

            avg_slopes_xs /= 0.52f;

            groundDrag = IsAdvanced ? advancedGroundDrag : baseGroundDrag;
            groundDrag *= 1.0f + avg_slopes_xs * 1.9f;
            airDrag = baseAirDrag * (1.0f + avg_slopes_xs * 1.9f);

            // A SkillLevel of 1 leaves drag unscaled, 1.5 doubles it and 0.5 zeroes it.
            float ttMatchSpeed = (SkillLevel - 1.0f) * 2.0f + 1.0f;
            groundDrag *= ttMatchSpeed;
            airDrag *= ttMatchSpeed;
        }

        private void UpdateCurrentSnow()
        {
            float fixedUpdate_ = physics.GetUnitScale();

            // The target falls as SteerInput rises: 1 gives 0, −1 gives 1 and 0 gives 0.5.
            float curr_snow_cover_weather_snow = MathUtil.A((SteerInput * -1.0f + 1.0f) * 0.5f, 0.0f, 1.0f);

            // Outside a ±0.1 dead band around 0.5, snowBlend moves toward the target by a fixed
            // step per call.
            if (MathUtil.d(curr_snow_cover_weather_snow - 0.5f) > 0.1f)
            {
                if (curr_snow_cover_weather_snow < snowBlend)
                {
                    snowBlend -= fixedUpdate_ * fSNOW_FRICTION_TIME_CONST;
                }
                else if (curr_snow_cover_weather_snow > snowBlend)
                {
                    snowBlend += fixedUpdate_ * fSNOW_FRICTION_TIME_CONST;
                }
            }
            else if (snowBlend > 0.5f)
            {
                snowBlend -= fixedUpdate_ * fSNOW_FRICTION_TIME_CONST;

                if (snowBlend < 0.5f)
                    snowBlend = 0.5f;
            }
            else
            {
                snowBlend += fixedUpdate_ * fSNOW_FRICTION_TIME_CONST;

                if (snowBlend > 0.5f)
                    snowBlend = 0.5f;
            }

            // During the first 0.33 s of contact, snowBlend is pushed up at 3 per second; from
            // there to 1 s it is pulled down at 1 per second.
            if (contactTimer > 0.0f)
            {
                if (contactTimer <= 0.33)
                {
                    snowBlend += fixedUpdate_ * 3f;
                }
                else if (contactTimer < 1.0f)
                {
                    snowBlend -= fixedUpdate_;
                }
            }

            snowBlend = MathUtil.C(1f, snowBlend);
            snowBlend = MathUtil.b(0f, snowBlend);

            // Balance mirrors snowBlend after the final MathUtil.C and MathUtil.b calls with
            // bounds 1 and 0.
            Balance = snowBlend;
        }

        private void UpdateAirborneState()
        {
            // CanTurn and TurnTimer take the bracing and slope-angle values from before this
            // update, so they lag by one step.
            this.SetCanTurn(this.GetBracing());
            this.SetTurnTimer(this.GetSlopeAngle());

            if (!this.GetBracing())
            {
                // A body that is not bracing starts bracing once Lw.Y rises liftOffHeight above
                // the ground point; the start point is recorded and the slope angle reset.
                if (body.Lw.Y > groundPoint.Y + liftOffHeight)
                {
                    this.SetBracing(true);
                    liftOffPoint = body.Lw;
                    this.SetSlopeAngle(0.0f);
                }
            }
            else if (!hasContacts)
            {
                // While bracing without contacts, the slope angle tracks the straight-line
                // distance from the lift-off point.
                this.SetSlopeAngle((liftOffPoint - body.Lw).Magnitude());
            }
            else
            {
                this.SetBracing(false);
                this.SetSlopeAngle((liftOffPoint - body.Lw).Magnitude());
                // On landing, a basic skier that travelled more than 30 units since lift-off gets
                // pendingPush, which FixedStep turns into a timed push into the slope.
                if (!IsAdvanced && this.GetSlopeAngle() > 30.0f)
                {
                    pendingPush = true;
                }
            }
        }

        private void ComputeRotation()
        {
            // Acceleration comes from render velocities, so it includes the effect of contact
            // impulses and the basic depth correction.
            Vec3 acceleration = (velocity - previousVelocity) * (1.0f / physics.GetUnitScale());
            // An exponential average keeping 0.92 of the old value, so a sudden change reaches
            // about 8% in one step.
            smoothedAcceleration = smoothedAcceleration * 0.92f + acceleration * 0.08f;

            Vec3 side = body.Lx.GetColumn(0);
            Vec3 up = body.Lx.GetColumn(1);

            Vec3 load = smoothedAcceleration + new Vec3(0f, 19.62f, 0f);

            Vec3 flatSide = side - side.A(1) * Vec3.ahp;
            load.A(1, 9.81f);
            flatSide.Normalize();
            load.Normalize();
            float loadSide = Vec3.a(flatSide, load);
            float loadUp = load.A(1);
            float sideTilt = Vec3.a(flatSide, up);
            float upTilt = up.A(1);
            float currentAngle = MathUtil.A(upTilt, sideTilt);
            // The target moves only 0.3 of the way from 1.5707964: an angle 0.5 above that value
            // gives a target 0.15 above it.
            float targetAngle = (MathUtil.A(loadUp, loadSide) - 1.5707964f) * fMIN_SKI_SPREAD + 1.5707964f;
            if (targetAngle > 2.5132742f)
                targetAngle = 2.5132742f;
            if (targetAngle < 0.62831855f)
                targetAngle = 0.62831855f;

            // A second, slower average (0.94 old, 0.06 new) sits between the target and the carve
            // radius output.
            smoothedCarveAngle = smoothedCarveAngle * 0.94f + targetAngle * 0.06f;
            float mV7_lhs = smoothedCarveAngle - currentAngle;
            float mV6_lhs = 0.7853982f;
            // The difference is divided by 0.7853982: a difference equal to that value gives a
            // carve radius of 1. This replaces the value FixedStep set earlier in the step.
            this.SetCarveRadius(mV7_lhs / mV6_lhs);
        }

        private void FixedStep()
        {
            float dt = physics.GetUnitScale();
            float inv_dt = 1.0f / dt;
            SlideVelocity = Vec3.Zero;
            SlipSpeed = 0;
            Vec3 side = body.Lx.GetColumn(0);
            Vec3 forward = body.Lx.GetColumn(2);
            Vec3 bodyVelocity = body.A();
            if (debugCube != null)
            {
                debugCube.transform.rotation = Quaternion.FromToRotation(UnityEngine.Vector3.up, side.A());
                Vec3 objb = GetGroundPoint();
                objb.Y = objb.Y + 1;
                debugCube.transform.position = objb.A();
            }

            Vec3 slopeNormal_ = this.GetSurfaceNormal();
            // Bracing means off the ground, so obj is true for the grounded branch with edging and
            // friction and false for air drag.
            bool obj = !this.GetBracing();
            Vec3 velocity_ = bodyVelocity;
            float speed = velocity_.Normalize();
            Vec3 resistance = body.Ly * body.LX;

            if (ContactTime > 0.0f)
            {
                contactTimer = contactTimer + dt;
            }
            else
            {
                contactTimer = 0;
            }

            // A pending push starts a 0.3 s timer, decremented in the same step; at a 0.02 step it
            // lasts about 15 steps.
            if (pendingPush)
            {
                pendingPush = false;
                pushTimer = fMIN_SKI_SPREAD;
            }
            if (pushTimer > 0.0f)
            {
                pushTimer -= dt;
            }

            if (pushTimer > 0.0f)
            {
                body.A(slopeNormal_ * -1.0f * body.LW * fMAX_CATAPULT_RECOVERY_SECS);
            }

            // Stored for GetProjectedForce and for UpdateRenderTransform, which blends the render
            // forward toward it.
            projectedForward = forward - Vec3.a(forward, slopeNormal_) * slopeNormal_;

            if (obj)
            {
                // Between 0.7 s and 1.0 s of contact time an extra push into the slope, 7 times
                // LW, is applied and IsPumping is reported.
                if (contactTimer > 0.7 && contactTimer < 1.0)
                {
                    body.A(slopeNormal_ * -1.0f * body.LW * 7.0f);
                    IsPumping = true;
                }
                else
                {
                    IsPumping = false;
                }

                Vec3 lhs = side - (Vec3.a(side, slopeNormal_) * slopeNormal_);
                lhs.Normalize();
                // The basic carve radius is minus the Y of the side axis after removing its
                // surface-normal component; advanced controllers overwrite it in ComputeRotation.
                this.SetCarveRadius(-lhs.Y);

                float dot_prod = Vec3.a(body.Lt, lhs) * body.LV;
                // The turn rate is turnRateDegrees plus a random jitter, converted to radians per
                // step: 90 degrees with jitter 0.5 and a 0.02 step gives about 0.0316.
                float alpha_scaled_with_dt_ = (turnRateDegrees + random.NextFloat()) * 3.1415927f / 180.0f * dt;
                Vec3 vec = body.Lx * body.LU * body.Lv * slopeNormal_ * alpha_scaled_with_dt_;
                // A nonzero EdgeOverride takes precedence over BaseEdgeInput.
                float ww = EdgeOverride != 0.0f ? EdgeOverride : BaseEdgeInput;
                float ww_clamped = MathUtil.A(ww, -1f, 1f);
                Vec3 obj1 = vec * ww_clamped;
                body.LY += obj1 * inv_dt;
                Vec3 tmp_called_mV0_2 = body.LU * Vec3.ahp * alpha_scaled_with_dt_ * ww_clamped * inv_dt;
                Vec3 s_r = body.Lv * resistance;
                this.SetPlaneCarveRate(s_r.Y);
                // The swerve correction runs only for player edge input, not for overrides; it
                // adds vec scaled by the gap between swerve_ (bounded at ±2) and the applied
                // input.
                if (ww_clamped != 0.0f && EdgeOverride == 0.0f)
                {
                    Vec3 scaledSpin = body.Lu * tmp_called_mV0_2 / 2f;
                    float swerve_ = (((scaledSpin - s_r) * inv_dt + s_r * 2f) / (inv_dt * alpha_scaled_with_dt_)).Y;
                    swerve_ = MathUtil.C(2.0f, swerve_);
                    swerve_ = MathUtil.b(-2.0f, swerve_);
                    float new_ww = swerve_ - ww_clamped;
                    if (new_ww != 0.0f)
                    {
                        Vec3 obj1PT1 = vec * new_ww;
                        body.LY += obj1PT1 * inv_dt;
                    }
                }

                float function_ = friction;
                // The cap on the full-cancel slide term is 9.81 times gripFactor: a gripFactor of
                // 0.5 allows 4.905.
                float maxGrip = 9.81f * gripFactor;
                float X = -dot_prod * function_;
                float dSX_slide = MathUtil.d(X);
                // dSXt_slide is the term that would remove the lateral motion within one step;
                // when over the cap it is scaled down keeping its sign.
                float dSXt_slide = -dot_prod * inv_dt;
                float dTZ_slide = MathUtil.d(dSXt_slide);
                if (dTZ_slide > maxGrip)
                {
                    dSXt_slide = dSXt_slide * maxGrip / dTZ_slide;
                    dTZ_slide = maxGrip;
                }
                float forceDrag;
                // The full-cancel term is used when its size dTZ_slide exceeds dSX_slide, the
                // friction-scaled term; otherwise the friction term X is used.
                if (dTZ_slide > dSX_slide)
                {
                    forceDrag = dSXt_slide;
                }
                else
                {
                    forceDrag = X;
                }
                SlideVelocity += forceDrag * lhs;
                float a_z = Vec3.a(projectedForward, bodyVelocity);
                // A counter term along projectedForward, scaled by lateralFriction, opposes motion
                // along the ski's forward.
                SlideVelocity += projectedForward * -1.0f * a_z * lateralFriction;
                SlipSpeed = MathUtil.d(forceDrag);
                // DescentSpeed and PreviousHeight are exponential averages (0.9 old, 0.1 new) of
                // the chosen slide term and the full-cancel term; SpeedLimit copies DescentSpeed.
                this.SetDescentSpeed(this.GetDescentSpeed() * 0.9f + forceDrag * 0.1f);
                this.SetPreviousHeight(this.GetPreviousHeight() * 0.9f + dSXt_slide * 0.1f);
                this.SetSpeedLimit(this.GetDescentSpeed());
                // Drag is quadratic: at speed 20 with groundDrag 0.00025 its size is 20 × 20 ×
                // 0.00025 = 0.1 against the direction of motion.
                SlideVelocity += -speed * speed * groundDrag * velocity_;
            }
            else
            {
                SlideVelocity += -speed * speed * airDrag * velocity_;
            }

            this.ApplyScaledForce(SlideVelocity);
            body.LY -= body.Lx * body.LU * body.Lx.Transposed() * (resistance * 2f);
        }

        private void UpdateRenderTransform()
        {
            renderPosition = body.Lw;

            if (UsePivotOffset)
            {
                Vec3 curr_rotation_ = body.Lx.GetColumn(2);
                Vec3 prev_rotation_ = body.Lx.GetColumn(1);

                if (projectedForward.SqrMagnitude() != 0.0f)
                {
                    // The blend factor rises with speed, bounded by 0.2 and 0.75: a speed of 16
                    // gives (16 − 11) / 10 = 0.5.
                    float v01_dup = (velocity.Magnitude() - 11.0f) / 10.0f;
                    v01_dup = MathUtil.b(0.2f, v01_dup);
                    v01_dup = MathUtil.C(0.75f, v01_dup);
                    curr_rotation_ = Vec3.A(curr_rotation_, projectedForward, v01_dup);
                }

                // gram schmidt orthogonal
                Vec3 mV4 = curr_rotation_;
                Vec3 initialX = Vec3.A(prev_rotation_, mV4);
                initialX.Normalize();
                Vec3 mV0 = Vec3.A(mV4, initialX);
                Matrix3x3 r = new Matrix3x3(ref initialX, ref mV0, ref mV4, false);
                Quat.A(ref r, out renderRotation);
            }
            else
            {
                // Advanced controllers take the render rotation straight from Lx.
                renderRotation = body.Lx.ToRotation();
            }
        }

        /// <summary>
        /// Holds copies of the controller's mutable state so a later RestoreTo can put the
        /// controller back to this exact point.
        /// </summary>
        public struct SkierSnapshot
        {
            public float BalanceValue;
            public bool AirborneFlag;
            public bool BracingFlagValue;
            public bool CanTurnFlag;
            public float TurnTimerValue;
            public float SlopeAngleValue;
            public bool PumpingFlag;
            public float SlipSpeedValue;
            public float PreviousHeightValue;
            public float DescentSpeedValue;
            public float CarveRadiusValue;
            public bool StoppedFlag;
            private float pushTimerValue;
            private float tuningDeltaValue;
            private Vec3 surfaceNormalValue;
            private Vec3 groundPointValue;
            private float contactTimerValue;
            private float carveAngleValue;
            private Vec3 previousVelocityValue;
            private Vec3 liftOffPointValue;
            private int missedFramesValue;
            private int snowLevelValue;
            private Vec3 renderPositionValue;
            private Vec3 previousRenderPositionValue;
            private SeededRandom randomValue;
            private Quat renderRotationValue;
            private RigidBody bodyValue;
            private SkiSettings settingsValue;
            private Vec3 accelerationValue;
            private Vec3 velocityValue;
            private float snowBlendValue;

            /// <summary>
            /// Writes every captured value back, copying random state into the controller's
            /// existing generator and the body values into its existing body.
            /// </summary>
            public void RestoreTo(SkierController t)
            {
                t.Balance = BalanceValue;
                t.Airborne = AirborneFlag;
                t.SetBracing(BracingFlagValue);
                t.SetCanTurn(CanTurnFlag);
                t.SetTurnTimer(TurnTimerValue);
                t.SetSlopeAngle(SlopeAngleValue);
                t.IsPumping = PumpingFlag;
                t.SlipSpeed = SlipSpeedValue;
                t.SetPreviousHeight(PreviousHeightValue);
                t.SetDescentSpeed(DescentSpeedValue);
                t.SetCarveRadius(CarveRadiusValue);
                t.IsStopped = StoppedFlag;
                t.pushTimer = pushTimerValue;
                t.surfaceNormal = surfaceNormalValue;
                t.groundPoint = groundPointValue;
                t.contactTimer = contactTimerValue;
                t.smoothedCarveAngle = carveAngleValue;
                t.previousVelocity = previousVelocityValue;
                t.liftOffPoint = liftOffPointValue;
                t.missedGroundFrames = missedFramesValue;
                t.renderPosition = renderPositionValue;
                t.previousRenderPosition = previousRenderPositionValue;
                t.snowLevel = snowLevelValue;
                t.random.CopyStateFrom(randomValue);
                t.renderRotation = renderRotationValue;
                t.body.A(bodyValue);
                t.smoothedAcceleration = accelerationValue;
                t.velocity = velocityValue;
                t.snowBlend = snowBlendValue;
                t.settings = new SkiSettings(settingsValue);
                t.tuningDelta = tuningDeltaValue;
                // SetTuning rebuilds the palette tables from the restored settings, so
                // SetWeatherData reads the same tables as when the snapshot was taken.
                t.SetTuning(settingsValue, tuningDeltaValue);
            }

            public void CaptureFrom(SkierController t)
            {
                BalanceValue = t.Balance;
                AirborneFlag = t.Airborne;
                BracingFlagValue = t.GetBracing();
                CanTurnFlag = t.GetCanTurn();
                TurnTimerValue = t.GetTurnTimer();
                SlopeAngleValue = t.GetSlopeAngle();
                PumpingFlag = t.IsPumping;
                SlipSpeedValue = t.SlipSpeed;
                PreviousHeightValue = t.GetPreviousHeight();
                DescentSpeedValue = t.GetDescentSpeed();
                CarveRadiusValue = t.GetCarveRadius();
                StoppedFlag = t.IsStopped;
                pushTimerValue = t.pushTimer;
                surfaceNormalValue = t.surfaceNormal;
                groundPointValue = t.groundPoint;
                contactTimerValue = t.contactTimer;
                carveAngleValue = t.smoothedCarveAngle;
                previousVelocityValue = t.previousVelocity;
                liftOffPointValue = t.liftOffPoint;
                missedFramesValue = t.missedGroundFrames;
                renderPositionValue = t.renderPosition;
                previousRenderPositionValue = t.previousRenderPosition;
                snowLevelValue = t.snowLevel;
                // Random state, the body and the settings are copied into new objects, so later
                // steps on the controller do not change the snapshot.
                randomValue = new SeededRandom();
                randomValue.CopyStateFrom(t.random);
                renderRotationValue = t.renderRotation;
                bodyValue = new RigidBody(t.body);
                accelerationValue = t.smoothedAcceleration;
                velocityValue = t.velocity;
                snowBlendValue = t.snowBlend;
                settingsValue = new SkiSettings(t.settings);
                tuningDeltaValue = t.tuningDelta;
            }
        }
    }
}
