/*
 * Drives two child IPoseSolver instances, one per side segment, all built on the same RigidBody as
 * this solver. SolveStep and ApplyPose run both children before the base implementation. ApplyPose
 * also calls UpdateTargets, which rewrites the children's kB/kA/kb/ka from the current side
 * segments and this solver's kb/ka from the body segment. With isHeightSmoothed set, the body
 * height there comes from the two side heights instead of a fixed 0.1.
 */
using UnityEngine;

namespace Skiing
{
	public class PairedLimbController : IPoseSolver
	{
		public bool isHeightSmoothed;

		private readonly RigidBody joint;

		private readonly LimbSegment bodySegment;

		private readonly LimbSegment leftSegment;

		private readonly IPoseSolver leftSolver;

		private readonly LimbSegment rightSegment;

		private readonly IPoseSolver rightSolver;
		
		public PairedLimbController(LimbSegment left, LimbSegment right, LimbSegment body, RigidBody joint)
		{
			this.leftSegment = left;
			this.rightSegment = right;
			this.bodySegment = body;
			this.joint = joint;
			this.Kx = this.joint;
			this.KY = this.bodySegment.LG;
			this.kC = false;
			// This solver starts with all four kc entries at float.MaxValue, while each child
			// below gets 0.05, float.MaxValue, 0.01 and 0.01.
			for (int i = 0; i < 4; i++)
			{
				this.kc[i] = float.MaxValue;
			}
			this.isHeightSmoothed = true;
			// Carries the point (0, 0.1, 0) through the body's LI, then Lq/LR, then LL/Lk, and
			// finally into the joint's Lx/Lw. The Lq/LR stage becomes kb/ka and the joint stage
			// becomes kB/kA, and kb/ka match what UpdateTargets computes with the fixed height
			// 0.1.
			Matrix3 identity = Matrix3.Identity();
			Achievements.Vec3 offset = new Achievements.Vec3(0f, 0.1f, 0f);
			Matrix3 localRotation = new Matrix3(body.LI.kw).Transposed() * identity;
			Achievements.Vec3 localOffset = new Matrix3(body.LI.kw).Transposed() * (offset - new Achievements.Vec3(body.LI.ku));
			Matrix3 segmentRotation = body.Lq * localRotation;
			Achievements.Vec3 segmentOffset = body.Lq * localOffset + this.bodySegment.LR;
			Matrix3 worldRotation = body.LL * segmentRotation;
			Achievements.Vec3 worldOffset = body.LL * segmentOffset + this.bodySegment.Lk;
			Matrix3 jointRotation = joint.Lx.Transposed() * worldRotation;
			Achievements.Vec3 jointOffset = joint.Lx.Transposed() * (worldOffset - joint.Lw);
			this.kb = segmentOffset;
			this.ka = segmentRotation;
			this.kB = jointOffset;
			this.kA = jointRotation;
			Achievements.Vec3 zero = Achievements.Vec3.Zero;
			bool option = false;
			Achievements.Vec3 zero2 = Achievements.Vec3.Zero;
			this.leftSolver = new IPoseSolver(this.joint, this.leftSegment.LG, zero2, zero, option);
			this.leftSolver.kc[0] = 0.05f;
			this.leftSolver.kc[1] = float.MaxValue;
			this.leftSolver.kc[2] = 0.01f;
			this.leftSolver.kc[3] = 0.01f;
			this.rightSolver = new IPoseSolver(this.joint, this.rightSegment.LG, zero2, zero, option);
			this.rightSolver.kc[0] = 0.05f;
			this.rightSolver.kc[1] = float.MaxValue;
			this.rightSolver.kc[2] = 0.01f;
			this.rightSolver.kc[3] = 0.01f;
			// Starting values only; UpdateTargets overwrites all of them except the right child's
			// kb and ka.
			this.leftSolver.kB = new Achievements.Vec3(this.leftSegment.LI.ku);
			this.leftSolver.kb = Achievements.Vec3.Zero;
			this.leftSolver.ka = Matrix3.Identity();
			this.leftSolver.kA = Matrix3.Identity();
			this.rightSolver.kB = new Achievements.Vec3(this.rightSegment.LI.ku);
			this.rightSolver.kb = Achievements.Vec3.Zero;
			this.rightSolver.ka = Matrix3.Identity();
			this.rightSolver.kA = Matrix3.Identity();
		}

		public override void SolveStep(Http.PhysicsManager physics, int k, int l)
		{
			// Children are stepped before this solver, with the same arguments.
			this.leftSolver.SolveStep(physics, k, l);
			this.rightSolver.SolveStep(physics, k, l);
			base.SolveStep(physics, k, l);
		}

		public override void ApplyPose(Http.PhysicsManager physics)
		{
			this.leftSolver.ApplyPose(physics);
			this.rightSolver.ApplyPose(physics);
			// Refreshes this solver's kb/ka after the children have applied their pose and before
			// base.ApplyPose runs.
			this.UpdateTargets();
			base.ApplyPose(physics);
		}

		public void Reset()
		{
		}

		public void Release()
		{
		}

		/// <summary>
		/// Affects only the two children's KZ; SetEnabled changes this solver's own.
		/// </summary>
		public void SetBothEnabled(bool enabled)
		{
			this.leftSolver.KZ = enabled;
			this.rightSolver.KZ = enabled;
		}

		public void SetEnabled(bool enabled)
		{
			this.KZ = enabled;
		}

		public void UpdateTargets()
		{
			Achievements.Vec3 leftAxis = this.leftSegment.LI.kw.GetColumn(2);
			Achievements.Vec3 leftOffset = this.leftSegment.LI.ku;
			Achievements.Vec3 rightAxis = this.rightSegment.LI.kw.GetColumn(2);
			Achievements.Vec3 rightOffset = this.rightSegment.LI.ku;
			float leftHeight = Achievements.MathUtil.A(leftAxis.A(1) * 0.04f);
			float rightHeight = Achievements.MathUtil.A(rightAxis.A(1) * 0.04f);
			this.leftSolver.kB = this.leftSegment.LI.ku;
			// Component 1 of each child's kB is replaced by that side's computed height minus
			// 0.01.
			this.leftSolver.kB.A(1, leftHeight - 0.01f);
			this.leftSolver.kA = this.leftSegment.LI.kw * this.leftSegment.Lq.Transposed();
			this.leftSolver.kb = Achievements.Vec3.Zero;
			this.leftSolver.ka = Matrix3.Identity();
			this.rightSolver.kB = this.rightSegment.LI.ku;
			this.rightSolver.kB.A(1, rightHeight - 0.01f);
			this.rightSolver.kA = this.rightSegment.LI.kw * this.rightSegment.Lq.Transposed();
			Matrix3 identity = Matrix3.Identity();
			float height;
			// The smoothed height combines both sides' component-1 offsets through C and adds
			// 0.06; otherwise the constructor's fixed 0.1 applies.
			if (this.isHeightSmoothed)
			{
				height = Achievements.MathUtil.C(-Achievements.MathUtil.A(leftHeight) + leftOffset.A(1), -Achievements.MathUtil.A(rightHeight) + rightOffset.A(1)) + 0.06f;
			}
			else
			{
				height = 0.1f;
			}
			// Same chain as the constructor's segment stage, with the computed height in place of
			// 0.1.
			Achievements.Vec3 target = new Achievements.Vec3(0f, height, 0f);
			Matrix3 localRotation = this.bodySegment.LI.kw.Transposed() * identity;
			Achievements.Vec3 localOffset = this.bodySegment.LI.kw.Transposed() * (target - this.bodySegment.LI.ku);
			Matrix3 rotation = this.bodySegment.Lq * localRotation;
			Achievements.Vec3 position = this.bodySegment.Lq * localOffset + this.bodySegment.LR;
			this.kb = position;
			this.ka = rotation;
		}
	}
}
