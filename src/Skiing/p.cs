/*
 * Moves a finished skier along the nearest finish curve while slowing it down, then switches it to
 * FINISHANIMATION. On the first Update it picks the curve whose starting point lies closest to the
 * skier. Each following step computes a target point and heading, sets the point's height from a
 * ground raycast, and drives the rig so the body reaches that point and orientation within the
 * step. Without a curve but with FinishTarget set, the skier is placed at FinishTarget after one
 * second instead. Reset must run before the controller is used again.
 */
namespace Skiing
{
    using Achievements;
    using AppConfig;
    using Http;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using System.Collections.Generic;

    public class FinishJumpController
    {
        public Transform FinishTarget;
        public List<FinishCurve> PathSegments;
        public MuscleTestScript MuscleTest;
        public bool RandomFinish;
        private bool mirrored;
        private SkierController controller;
        private float deceleration;
        private float duration;
        private bool completed;
        private float startSpeed;
        private Vec3 startDirection;
        private Vec3 startPosition;
        private Vec3 startVelocity;
        private FinishCurve curve;
        private float elapsed;
        private Vec3[] normalHistory;
        private int normalIndex;
        private PhysicsManager physics;
        private SkierRun skier;
        private bool started;
        /// <summary>
        /// Seconds to wait before the FinishTarget fallback; once it reaches 0, Update does nothing
        /// until Reset.
        /// </summary>
        private float fallbackTimer = 1f;

        public FinishJumpController(PhysicsManager physics, SkierRun skier, SkierController controller)
        {
            this.physics = physics;
            this.skier = skier;
            this.controller = controller;
        }

        /// <summary>
        /// Clears progress so the next Update picks a curve again; the ground-normal history and
        /// its index are kept.
        /// </summary>
        public void Reset()
        {
            this.fallbackTimer = 1f;
            this.started = false;
            this.completed = false;
            this.elapsed = 0f;
            this.mirrored = false;
        }

        public void Update(float deltaTime)
        {
            if (this.fallbackTimer > 0f)
            {
                if (!this.started)
                {
                    this.started = true;
                    this.Start();
                }
                // With a curve, UpdateJump runs on every call until the end of the curve is
                // reached, and the fallback timer is not used.
                if (this.curve != null)
                {
                    if (!this.completed)
                    {
                        this.UpdateJump(deltaTime);
                    }
                }
                else if (this.FinishTarget != null)
                {
                    // Fallback: after one second without a curve, the skier is shown at
                    // FinishTarget's position and rotation, set to FINISHANIMATION, and all rig
                    // motion is zeroed, which is the same end state UpdateJump reaches.
                    this.fallbackTimer -= deltaTime;
                    if (this.fallbackTimer <= 0f)
                    {
                        this.skier.SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
                        this.skier.Show();
                        this.skier.ApplyState(new Vec3(this.FinishTarget.position), new Quat(this.FinishTarget.rotation), true);
                        this.skier.Physics.RandomFinish = this.RandomFinish;
                        this.controller.IsStopped = true;
                        this.controller.SetVelocity(Vec3.Zero);
                        this.controller.GetRig().LY = Vec3.Zero;
                        this.controller.GetRig().LT = Vec3.Zero;
                        this.controller.GetRig().Lt = Vec3.Zero;
                        this.controller.GetRig().LX = Vec3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the skier along the finish curve. The first call records the start speed,
        /// position and direction, and derives the run's duration and deceleration from the curve
        /// length and start speed. With exponent 1, the duration is 3·length / (2·speed), so a
        /// curve of length 30 entered at speed 10 takes 4.5.
        /// </summary>
        private void UpdateJump(float deltaTime)
        {
            float exponent = 1f;
            if (this.elapsed == 0f)
            {
                this.controller.IsStopped = true;
                this.startVelocity = this.controller.GetVelocity();
                this.startVelocity.A(1, 0f);
                this.startSpeed = this.startVelocity.Magnitude();
                this.startPosition = this.skier.ReapplyDress();
                this.startDirection = this.skier.GetStatus();
                // A negative edge alignment mirrors the run: the start direction is negated here,
                // and every later heading is negated as well.
                if (this.controller.GetEdgeAlignment() < 0f)
                {
                    this.mirrored = true;
                    this.startDirection.Y = 0f;
                    this.startDirection = -1f * this.startDirection;
                }
                float curveLength = this.curve.b();
                this.duration = ((exponent + 2f) * curveLength) / ((exponent + 1f) * this.startSpeed);
                this.deceleration = -((exponent + 1f) * this.startSpeed) / MathUtil.c(this.duration, exponent + 1f);
            }
            this.elapsed += deltaTime;
            float time = this.elapsed;
            if (time > this.duration)
            {
                time = this.duration;
            }
            Vec3 position = this.GetPathPoint(time);
            Vec3 direction;
            // In the final 20% of the duration, the heading comes from the curve at the distance
            // travelled; earlier it points from the current path point toward the one 0.1 s ahead.
            // With a 4.5 s run, the switch happens after 3.6 s.
            if ((time + (0.2f * this.duration)) > this.duration)
            {
                float distance = (time * this.startSpeed) + ((this.deceleration * MathUtil.c(time, exponent + 2f)) / ((exponent + 1f) * (exponent + 2f)));
                float curveParameter = this.curve.b(distance);
                this.curve.A(out direction, curveParameter);
                direction.A(1, 0f);
                direction.Normalize();
            }
            else
            {
                Vec3 ahead = this.GetPathPoint(time + 0.1f);
                direction = ahead - position;
                direction.A(1, 0f);
                direction.Normalize();
            }
            if (this.mirrored)
            {
                direction = -1f * direction;
            }
            Vec3 velocity = (this.startSpeed + (this.deceleration * time)) * direction;
            PhysicsHitInfo hit;
            Vec3 rayStart = position;
            // A vertical ray from height 5000 down to −5000 at the path point's horizontal
            // position looks for the ground, and the hit height plus 0.12 is passed to position.A.
            rayStart.Y = 5000f;
            Vec3 rayEnd = rayStart;
            rayEnd.Y = -rayEnd.Y;
            float groundOffset = 0.12f;
            if (this.physics.Raycast(out hit, rayStart, rayEnd, true))
            {
                position.A(1, hit.Point.Y + groundOffset);
                // The first hit fills all ten slots with its normal, so the average starts there;
                // later hits overwrite the slots in turn, so the orientation follows the average
                // of the last ten ground normals.
                if (this.normalHistory == null)
                {
                    this.normalHistory = new Vec3[10];
                    for (int i = 0; i < this.normalHistory.Length; i++)
                    {
                        this.normalHistory[i] = hit.Normal;
                    }
                }
                else
                {
                    this.normalHistory[this.normalIndex] = hit.Normal;
                }
                this.normalIndex++;
                if (this.normalIndex >= this.normalHistory.Length)
                {
                    this.normalIndex = 0;
                }
            }
            Vec3 averageNormal = Vec3.Zero;
            foreach (Vec3 normal in this.normalHistory)
            {
                averageNormal += normal;
            }
            averageNormal.Normalize();
            // Adding the gap between the target point and the value from skier.ReapplyDress(),
            // divided by the step, lets the body land on the target within one step.
            Vec3 correction = (position - this.skier.ReapplyDress()) / deltaTime;
            velocity += correction;
            this.controller.GetRig().C(velocity * this.controller.GetRig().LW);
            // The target orientation uses the averaged normal as up and the heading as forward,
            // with side and forward rebuilt through A and normalized. The rotation from the rig's
            // Lx to that target, as an axis-angle divided by deltaTime and mapped through the
            // inverse of Ly, is written to LX.
            Vec3 up = averageNormal;
            Vec3 forward = direction;
            forward.Normalize();
            Vec3 side = up.A(forward);
            forward = side.A(up);
            side.Normalize();
            forward.Normalize();
            Matrix3 targetRotation = new Matrix3(side, up, forward, true);
            Matrix3 deltaRotation = targetRotation * this.controller.GetRig().Lx.Transposed();
            Vec3 axis;
            float angle;
            deltaRotation.ToAxisAngle(out axis, out angle);
            axis = (axis * angle) / deltaTime;
            Vec3 angularVelocity = this.controller.GetRig().Ly.Inverse() * axis;
            this.controller.GetRig().LX = angularVelocity;
            float tolerance = 0f;
            // With zero tolerance, the run completes on the step whose time reaches the clamped
            // duration; the skier is then stopped and handed over to FINISHANIMATION.
            if ((time >= (this.duration - tolerance)) && !this.completed)
            {
                this.completed = true;
                this.skier.SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
                this.skier.Show();
                this.skier.Physics.RandomFinish = this.RandomFinish;
                this.controller.IsStopped = true;
                this.controller.SetVelocity(Vec3.Zero);
                this.controller.GetRig().LY = Vec3.Zero;
                this.controller.GetRig().LT = Vec3.Zero;
                this.controller.GetRig().Lt = Vec3.Zero;
                this.controller.GetRig().LX = Vec3.Zero;
            }
        }

        /// <summary>
        /// Picks the segment whose point at parameter 0 has the smallest squared distance to the
        /// position; ties keep the earlier segment, and a null or empty list gives null.
        /// </summary>
        private FinishCurve FindNearestCurve(Vec3 position)
        {
            if (this.PathSegments == null)
            {
                return null;
            }
            FinishCurve nearest = null;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < this.PathSegments.Count; i++)
            {
                FinishCurve candidate = this.PathSegments[i];
                Vec3 curveStart = candidate.a(0f);
                float distance = (curveStart - position).SqrMagnitude();
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = candidate;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Blends two paths by time: straight travel from the start position along the start
        /// direction, and the curve at the same distance. The curve's share rises as
        /// 2·time/duration until halfway. With duration 4.5, the point at time 1.125 is half of
        /// each, and from 2.25 onward it lies on the curve.
        /// </summary>
        private Vec3 GetPathPoint(float time)
        {
            float exponent = 1f;
            if (time > this.duration)
            {
                time = this.duration;
            }
            float distance = (time * this.startSpeed) + ((this.deceleration * MathUtil.c(time, exponent + 2f)) / ((exponent + 1f) * (exponent + 2f)));
            float blend = (2f * time) / this.duration;
            if (blend > 1f)
            {
                blend = 1f;
            }
            float remainder = 1f - blend;
            Vec3 curvePoint = this.curve.a(distance);
            return ((blend * curvePoint) + (remainder * (this.startPosition + (this.startDirection * distance))));
        }

        /// <summary>
        /// Runs once per run: it chooses the curve from the skier's current position and sets
        /// ForceAnimation on the muscle test script when one is assigned.
        /// </summary>
        private void Start()
        {
            this.curve = this.FindNearestCurve(this.skier.ReapplyDress());
            if (this.MuscleTest != null)
            {
                this.MuscleTest.ForceAnimation = true;
            }
        }
    }
}
