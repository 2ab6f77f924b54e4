/*
 * Runs one skier down a slope track. Each step feeds player input into a SkierController, steps
 * it, checks crash and finish rules through the mode data returned by base.GetData(), and copies
 * controller state onto the animator, shadow, racing line, ski tracks and cameras. A crash starts
 * a countdown; when it ends, the skier is put back on the spline some distance behind, or at a
 * target the mode supplies. In advanced mode the run also keeps TrackSnapshot copies of its whole
 * state every 500 steps, which RestoreSnapshot and CutFutureSnapshots use to move through the run
 * while keeping the round's key events in step. Body positions are either recorded every 300 steps
 * or, when the round already holds recorded states, compared against them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Core;
using AppConfig;
using Achievements;
using Http;
using RaceControls;

namespace Skiing
{
	public class SkierRun : SkierBase
	{
		/// <summary>
		/// Camera pivot height above the body. UpdateCamera blends from MaxCameraHeight at pose
		/// blend 0 to MinCameraHeight at blend 1, and subtracts MinCameraHeight again to get the
		/// look-at target.
		/// </summary>
		private const float MaxCameraHeight = 1.6f;
		private const float MinCameraHeight = 1.1f;
		protected const int IndexZero = 0;
		protected const int IndexOne = 1;
		protected const float UnitScale = 1f;
		protected const int DefaultStartPush = 5;
		protected const float DefaultCrashDelay = 3f;
		protected const float DefaultSpeedFactor = 1f;

		/// <summary>
		/// Speed at the last obstacle hit in CheckCrash. Other crash causes leave it as it was,
		/// BeginRace resets it to 0, and SkierSounds plays the crash sound only when it is above
		/// zero.
		/// </summary>
		public float ImpactSpeed;
		public bool DebugLogging;
		public FinishCurve TrackSpline;
		public bool NeedsRefresh;

		/// <summary>
		/// Index of the last air-friction entry the track position has reached. -1 means none yet,
		/// and UpdateAirFriction only moves it forward.
		/// </summary>
		private int airFrictionIndex;
		private XmlAppTrackAirfriction[] airFrictions;
		private SkierController controller;
		protected BodyBase obstacles;
		protected float cameraHeight;
		/// <summary>
		/// Set at construction when the round already holds recorded body states; it switches
		/// LoadSavedValues from recording to comparing.
		/// </summary>
		protected bool usesGhostData;
		private XmlAppTrackAirfriction currentAirFriction;
		private bool advancedMode;
		private bool finishedWithCrash;
		private float forceAnimationTimer;
		private float lastHeight;
		private float lastDescentSpeed;
		/// <summary>
		/// Created only in advanced mode and null otherwise. Entries are appended at rising frames,
		/// and CutFutureSnapshots and the index scan in UpdateSkier rely on that order.
		/// </summary>
		private List<TrackSnapshot> snapshots;
		protected SnowParticleEffect effects;
		private FinishJumpController finishJump;
		private bool withSounds;
		/// <summary>
		/// Push given when STARTANIMATION turns into STARTING.
		/// </summary>
		protected float startPush;
		/// <summary>
		/// While above zero the skier is in crash recovery: IsStopped() is true, UpdatePhysics only
		/// counts this down, and at zero Recover puts the skier back on the track.
		/// </summary>
		protected float crashCountdown;
		/// <summary>
		/// Advanced-mode countdown after a crash past the finish; the skier is hidden when it runs
		/// out.
		/// </summary>
		protected float finishCountdown;
		/// <summary>
		/// Set to 1.5 on a missed flag; while positive, steering input is forced to -0.5 and the
		/// animator balance follows it.
		/// </summary>
		protected float missedFlagTimer;
		/// <summary>
		/// Read and written through the new GetData() and SetActive below, not through the base
		/// members of those names. Missed flags and snapshot restores set it.
		/// </summary>
		private bool recovering;
		private float trackPosition;
		private float previousTrackPosition;

		public CameraTransition cameraPivot = new CameraTransition(true);
		public CameraTransition cameraAnchor = new CameraTransition(true);
		public CameraTransition cameraLookAt = new CameraTransition(true);

		/// <summary>
		/// Advanced mode changes these to a 5-unit rewind and a 5-unit crash duration.
		/// rewindPosition -1 means no rewind target is set, and snapshotIndex -1 means no snapshot
		/// is at or before the current step.
		/// </summary>
		private float crashDuration = 3f;
		private float rewindDistance = 20f;
		private float rewindPosition = -1f;
		private int snapshotIndex = -1;

		public SkierRun(string skierName, string modelName, PhysicsManager physicsManager, RaceGameData raceData, Magic.Game.Common.User.Weather weather, MiniModeBase mode, RacePhysicsManager raceManager, bool withSounds, XmlAppTrackAirfriction[] airFrictions, bool advanced = false, float startPush = 5)
			: base(skierName, modelName, physicsManager, raceData, weather, mode, raceManager)
		{
			this.withSounds = withSounds;
			advancedMode = advanced;
			this.startPush = startPush;
			// A start push of zero or less falls back to DefaultStartPush.
			if (this.startPush <= 0f)
				this.startPush = DefaultStartPush;

			base.GetData().SetGame(this);
			controller = new SkierController(physicsManager, weather, raceData.Credit, 0, advancedMode);
			controller.SetTuning(raceData.GetTrack(), base.GetData().speedScale);
			effects = new SnowParticleEffect(this, controller, Weather);

			if (advancedMode)
			{
				// Advanced mode adds a 0.8 × 0.2 × 2.4 box body that UpdatePhysics moves with the
				// skier each step. Its contacts take the place of the forward raycast in
				// CheckCrash.
				Shape shape = SkierState.Shapes.GetBoxShape(new Vec3(0.8f, 0.2f, 2.4f));
				obstacles = SkierState.CreateObject(shape, true, true);
				SkierState.AddObject(obstacles);
				rewindDistance = 5f;
				crashDuration = 5f;
				snapshots = new List<TrackSnapshot>();
			}

			// Recorded states at this point mean the run replays an earlier one, so
			// LoadSavedValues checks positions instead of storing them.
			if (Session.CurrentRound().keyEvents.GetStates().Count > 0)
				usesGhostData = true;

			ResetStatistics();
			this.airFrictions = airFrictions;
			airFrictionIndex = -1;

			finishJump = new FinishJumpController(SkierState, this, controller);
			finishJump.FinishTarget = GameContext.finishCurves.GetEndPosition(raceData.CurrentRound().laneIndex);
			finishJump.PathSegments = GameContext.endPositions.GetCurves(raceData.CurrentRound().laneIndex);
		}

		/// <summary>
		/// The members declared with new below hide SkierBase members of the same names and only
		/// apply through a SkierRun reference. The casts to SkierBase elsewhere in this class reach
		/// the base versions, and base.GetData() is the mode data, not the recovering flag.
		/// </summary>
		public new Vec3 GetStatus()
		{
			return controller.RightSkiDirection();
		}

		public new bool GetData()
		{
			return recovering;
		}

		protected new void SetActive(bool value)
		{
			recovering = value;
		}

		/// <summary>
		/// True only while a crash countdown runs; base.IsStopped(), called in UpdatePhysics and
		/// Crash, is a different check.
		/// </summary>
		public new bool IsStopped()
		{
			return crashCountdown > 0f;
		}

		public new bool IsActive2()
		{
			return controller.GetBracing();
		}

		public new bool GetStateIndex()
		{
			return controller.GetCanTurn();
		}

		public new float GetStateValue()
		{
			return controller.GetTurnTimer();
		}

		public new float ApplyQualitySettings()
		{
			return controller.GetSlopeAngle();
		}

		public new float EnableRagdoll()
		{
			return controller.SlipSpeed;
		}

		public new float Hide()
		{
			return controller.GetPreviousHeight();
		}

		public new float DisablePhysics()
		{
			return controller.GetDescentSpeed();
		}

		public new Vec3 ReapplyDress()
		{
			return controller.GetBodyPosition();
		}

		public new Vec3 StopShadow()
		{
			return controller.GetPreviousPosition();
		}

		/// <summary>
		/// Number of stored snapshots, or 0 when the list does not exist.
		/// </summary>
		public new int SetupModels()
		{
			if (snapshots == null)
				return 0;
			return snapshots.Count;
		}

		public int GetSnapshotIndex()
		{
			return snapshotIndex;
		}

		public float GetSpeed()
		{
			return controller.GetSpeed();
		}

		public float GetTrackPosition()
		{
			return trackPosition;
		}

		protected void SetTrackPosition(float value)
		{
			trackPosition = value;
		}

		public Vec3 GetVelocityDirection()
		{
			return controller.GetVelocity();
		}

		public float GetPreviousTrackPosition()
		{
			return previousTrackPosition;
		}

		protected void SetPreviousTrackPosition(float value)
		{
			previousTrackPosition = value;
		}

		/// <summary>
		/// Puts the skier 5 track units before the mode's NextFlagTime() value with a push of 5.
		/// UpdateInput calls this whenever SavedDepth is exactly 1.
		/// </summary>
		public override void Initialize()
		{
			PlaceOnTrack(base.GetData().NextFlagTime() - 5f, false);
			controller.ApplySkiForce(5f);
		}

		public override void Cleanup()
		{
			base.Cleanup();
			// The follower gets an Initialize call and is then dropped; for a SkierSounds follower
			// that unloads its ground-movement clip.
			if (Follower != null)
			{
				Follower.Initialize();
				Follower = null;
			}
		}

		/// <summary>
		/// Steps the simulation through UpdatePhysics and moves the cameras smoothly. It then
		/// copies controller state onto the animator before base.UpdateSkier runs, and in advanced
		/// mode afterwards maintains the snapshot list and index.
		/// </summary>
		public override void UpdateSkier()
		{
			UpdatePhysics();
			UpdateCamera(false);

			Physics.Steering = controller.GetCarveRadius();
			Physics.IsPushing = controller.GetBracing();
			Physics.Lean = controller.BaseEdgeInput;
			Physics.TargetSteer = controller.EdgeOverride;
			Physics.LateralSpeed = controller.GetSpeedLimit();
			Physics.TargetLean = controller.Balance;
			if (advancedMode)
				Physics.UseBlendTiming = controller.GetBracing() && controller.WasAirborne() && controller.GetDownhillAngle() < 1.2f && !controller.IsTouching();

			// For the first 1.5 units of elapsed time the animator balance is held at -1. While
			// the missed-flag timer runs it follows the controller's steering, which UpdateInput
			// has forced to -0.5.
			float balance = SkierState.GetElapsedTime() <= 1.5f ? -1f : SavedLift;
			if (missedFlagTimer > 0f)
				balance = controller.SteerInput;
			Physics.Balance = balance;

			if (ShadowBlob != null)
			{
				Vec3 shadowPosition = controller.GetGroundPoint();
				shadowPosition.Y += 0.15f;
				ShadowBlob.RecordPose(shadowPosition, controller.GetSurfaceNormal(), controller.GetGrip());
			}
			if (RacingLineTrail != null)
			{
				Vec3 linePosition = controller.GetGroundPoint();
				linePosition.Y += 0.125f;
				RacingLineTrail.A(linePosition, controller.LeftSkiDirection());
			}
			if (IsVisible)
				effects.EmitSnow(SkierState.StepCount);

			base.UpdateSkier();

			// Snapshot upkeep needs the advanced-mode list and stops once status reaches STOPPED
			// or later in enum order.
			if (snapshots == null || (int)base.GetStatus() >= (int)SkierStatus.STOPPED)
				return;

			if (SkierState.StepCount % 500 == 0)
			{
				// Every 500th step adds a snapshot unless the newest one is already at or past
				// this frame, which can happen after a restore has set StepCount back.
				if (snapshots.Count <= 0 || snapshots[snapshots.Count - 1].frame < SkierState.StepCount)
				{
					TrackSnapshot snapshot = new TrackSnapshot();
					snapshot.CaptureFrom(this);
					snapshots.Add(snapshot);
					Global.LogCategoryInfo(LogCat.PHYSICS, "Add physic snapshot " + snapshots.Count, null);
				}
			}

			// snapshotIndex ends as the last snapshot whose frame is at or before StepCount. It
			// restarts from -1 when it points past the list or at a later frame. Example: frames
			// 0, 500 and 1000 with StepCount 750 give index 1.
			if (snapshotIndex >= snapshots.Count || snapshotIndex >= 0 && snapshots[snapshotIndex].frame > SkierState.StepCount)
				snapshotIndex = -1;

			for (int i = snapshotIndex + 1; i < snapshots.Count; i++)
			{
				if (snapshots[i].frame > SkierState.StepCount)
					break;
				snapshotIndex = i;
			}
		}

		public override void LoadSavedValues()
		{
			base.LoadSavedValues();
			// A fresh run stores the body position every 300 steps while status is STOPPED or
			// earlier. A replaying run compares each stored position at its step and logs any
			// difference, which means the physics has left the recorded path.
			if ((int)base.GetStatus() <= (int)SkierStatus.STOPPED)
			{
				if (!usesGhostData)
				{
					if (SkierState.StepCount % 300 == 0)
						Session.CurrentRound().keyEvents.AddState(SkierState.StepCount, controller.GetBodyPosition());
				}
				else
				{
					Vec3 recordedPosition;
					bool found = Session.CurrentRound().keyEvents.ReadState(SkierState.StepCount, out recordedPosition);
					if (found && recordedPosition != controller.GetBodyPosition())
					{
						Global.LogError("Physic is asynchron! " + SkierState.StepCount, null);
						Global.LogError(recordedPosition.ToString(), null);
						Global.LogError(controller.GetBodyPosition().ToString(), null);
					}
				}
			}
		}

		public override void UpdateFrame(float deltaTime, float interpolation)
		{
			NeedsRefresh = PhysicsSettings.A();
			// When the refresh flag is set, the animator is reset. The shadow and racing line each
			// receive the same pose twice, so their two latest poses both sit at the new spot.
			if (NeedsRefresh)
			{
				PhysicsSettings.B();
				Physics.Reset();
				if (ShadowBlob != null)
				{
					ShadowBlob.RecordPose(controller.GetGroundPoint(), controller.GetSurfaceNormal(), 0f);
					ShadowBlob.RecordPose(controller.GetGroundPoint(), controller.GetSurfaceNormal(), 0f);
				}
				if (RacingLineTrail != null)
				{
					RacingLineTrail.A(controller.GetGroundPoint(), controller.LeftSkiDirection());
					RacingLineTrail.A(controller.GetGroundPoint(), controller.LeftSkiDirection());
					RacingLineTrail.A(false, false);
				}
			}

			// Without MuscleTest the model follows the interpolated PhysicsSettings pose. With it,
			// animation is forced in statuses up to STARTING and in FINISHANIMATION, and the
			// animation root is kept on the rig.
			if (MuscleTest == null)
			{
				ModelBaseTransform.position = PhysicsSettings.A(interpolation).A();
				ModelBaseTransform.rotation = PhysicsSettings.a(interpolation).A();
			}
			else
			{
				if ((int)base.GetStatus() <= (int)SkierStatus.STARTING || base.GetStatus() == SkierStatus.FINISHANIMATION)
				{
					MuscleTest.ForceAnimation = true;
					MuscleTest.a(controller.GetRig());
				}
				Setup.SkierAnimationRoot.transform.position = Setup.SkierRig.transform.position;
			}

			base.UpdateFrame(deltaTime, interpolation);

			if (ShadowBlob != null)
				ShadowBlob.ApplyInterpolated(interpolation);

			UpdateTracks();
			UpdateRacingLine(interpolation);
			controller.UpdateDebugBoard(interpolation);
		}

		protected override void SetupSkier()
		{
			// Base setup runs first, so finishJump gets the MuscleTest as base setup leaves it.
			base.SetupSkier();
			Physics.UseAdaptiveAnimation = advancedMode;
			Physics.IsFinished = advancedMode;
			finishJump.MuscleTest = MuscleTest;
		}

		public override void SetupModelBase(bool value)
		{
			base.SetupModelBase(value);
			// Only runs built with sounds get a Follower: SkierSoundController in advanced mode,
			// SkierSounds otherwise.
			if (withSounds)
			{
				if (advancedMode)
					Follower = new SkierSoundController(this, Weather);
				else
					Follower = new SkierSounds(this, Weather);
			}
		}

		public override void Show()
		{
			// During a crash countdown only IsHidden is cleared, and base.Show is skipped.
			if (IsStopped())
			{
				IsHidden = false;
				return;
			}
			base.Show();
		}

		public override void Start()
		{
			base.Start();
			// STARTANIMATION is turned into STARTING, with the start push, by the next
			// UpdatePhysics. In advanced mode the first snapshot is taken here, so a start frame
			// is always there to restore.
			base.SetStatus(SkierStatus.STARTANIMATION);
			if (MuscleTest != null)
			{
				MuscleTest.ForceAnimation = true;
				MuscleTest.CalculateExtraHeight = false;
			}
			if (snapshots != null)
			{
				TrackSnapshot snapshot = new TrackSnapshot();
				snapshot.CaptureFrom(this);
				snapshots.Add(snapshot);
			}
		}

		public void ApplyState(Vec3 position, Quat rotation, bool resetVelocity = false)
		{
			// Places the body, syncs the muscle rig to it, then sets the interpolated pose from
			// the placed body position and the given rotation.
			controller.PlaceOnGround(position, rotation, resetVelocity);
			if (MuscleTest != null)
				MuscleTest.A(controller.GetRig());
			PhysicsSettings.A(controller.GetBodyPosition());
			PhysicsSettings.A(rotation);
		}

		public void ResetToOrigin()
		{
			PlaceOnTrack(GameContext.splineStartPos, true);
		}

		/// <summary>
		/// Sets current and previous track position to the same value, so the next progress update
		/// starts without a jump. Puts the body on the spline point at height 0, facing along the
		/// flattened tangent.
		/// </summary>
		public void PlaceOnTrack(float position, bool resetVelocity = false)
		{
			SetTrackPosition(position);
			SetPreviousTrackPosition(position);

			Vec3 point = TrackSpline.a(GetTrackPosition());
			point.Y = 0f;
			float curveParameter = TrackSpline.b(GetTrackPosition());
			Vec3 tangent;
			TrackSpline.A(out tangent, curveParameter);

			Vec3 forward = tangent;
			forward.Y = 0f;
			forward.Normalize();
			// axisZ is the horizontal track direction. The other two axes are built from it with
			// Vec3.A, then all three are normalized into the rotation basis.
			Vec3 axisX = Vec3.A(Vec3.ahp, forward);
			Vec3 axisY = Vec3.A(forward, axisX);
			Vec3 axisZ = forward;
			axisX.Normalize();
			axisY.Normalize();
			axisZ.Normalize();
			Matrix3x3 basis = new Matrix3x3(ref axisX, ref axisY, ref axisZ, false);

			// Speed is read before placing, so the value from before the move is used even when
			// resetVelocity is set. The new velocity is the unflattened tangent times that speed.
			float speed = controller.GetSpeed();
			controller.PlaceOnGround(point, Quat.A(basis), resetVelocity);
			if (MuscleTest != null)
				MuscleTest.A(controller.GetRig());
			controller.SetVelocity(tangent * speed);

			// Placing clears any missed-flag penalty and snaps the cameras instead of blending
			// them.
			missedFlagTimer = 0f;
			UpdateCamera(true);
		}

		public void PlaceAndAnimate(float position, bool resetVelocity = false)
		{
			PlaceOnTrack(position, resetVelocity);
			if (MuscleTest != null)
			{
				// Keeps the animation forced for 0.5 units of step time so the rig follows the
				// jump to the new spot.
				forceAnimationTimer = 0.5f;
				MuscleTest.ForceAnimation = true;
			}
		}

		/// <summary>
		/// Drops the key events and snapshots after the current frame. It assumes the snapshot list
		/// exists, which only advanced mode creates. Scanning from the end stops at the first
		/// snapshot not later than now, because frames only rise along the list.
		/// </summary>
		public void CutFutureSnapshots()
		{
			int currentFrame = SkierState.StepCount;
			Global.LogCategoryInfo(LogCat.PHYSICS, "CutFutureOff: " + currentFrame, null);
			Session.CurrentRound().keyEvents.Rewind(currentFrame);
			for (int i = snapshots.Count - 1; i >= 0; i--)
			{
				if (snapshots[i].frame > currentFrame)
					snapshots.RemoveAt(i);
				else
					break;
			}
		}

		public void RestoreSnapshot(int index)
		{
			if (snapshots == null)
				return;

			Global.LogCategoryInfo(LogCat.PHYSICS, "GotoSnapshot " + index + " statecount: " + snapshots.Count, null);
			// Out-of-range indexes do nothing; a run without snapshots returns before this.
			if (index >= 0 && index < snapshots.Count)
			{
				bool wasCrashing = IsStopped();
				Global.LogCategoryInfo(LogCat.PHYSICS, "LoadSnapshot " + index + " Frame: " + snapshots[index].frame, null);
				snapshots[index].RestoreTo(this);
				NeedsRefresh = true;

				// Restoring the current index or an earlier one counts as going back, so the
				// key-event cursors seek backward to the restored StepCount; a later index seeks
				// forward.
				bool goingBack = index <= snapshotIndex;
				snapshotIndex = index;
				if (goingBack)
				{
					Session.CurrentRound().keyEvents.SeekEventBack(SkierState.StepCount);
					Session.CurrentRound().keyEvents.SeekStateBack(SkierState.StepCount);
				}
				else
				{
					Session.CurrentRound().keyEvents.SeekEvent(SkierState.StepCount);
					Session.CurrentRound().keyEvents.SeekState(SkierState.StepCount);
				}

				// Crash state is recomputed from the restored crashCountdown.
				base.SetActiveState(IsStopped(), Vec3.Zero);

				if (MuscleTest != null && !IsStopped())
				{
					if (base.GetStatus() == SkierStatus.RACING)
					{
						forceAnimationTimer = 0.5f;
						MuscleTest.ForceAnimation = true;
					}
					MuscleTest.A(controller.GetRig());
					MuscleTest.ApplyAcceleration = controller.SlideVelocity;
					MuscleTest.a(controller.GetRig());
				}

				// Leaving a crash through a restore resets the ghost blend targets, as BeginRace
				// does.
				if (wasCrashing && !IsStopped())
					GameContext.SetGhostBlendTargets();
			}
		}

		public void BeginRace(float position)
		{
			// Starts or resumes racing at a track position. Negative positions clamp to 0, e.g. a
			// recover target of -8 becomes 0. It gives a push of 10 and forces animation for 0.5
			// units.
			base.SetStatus(SkierStatus.RACING);
			base.SetActiveState(false, Vec3.Zero);
			GameContext.SetGhostBlendTargets();
			ImpactSpeed = 0f;
			if (position < 0f)
				position = 0f;
			PlaceOnTrack(position, false);
			controller.ApplySkiForce(10f);
			if (MuscleTest != null)
			{
				forceAnimationTimer = 0.5f;
				MuscleTest.ForceAnimation = true;
			}
		}

		public void SetLaneIndex(int lane)
		{
			// The lane is stored as Session.Credit and used as the controller's random seed.
			Session.Credit = lane;
			controller.SetRandomSeed(lane);
		}

		public void ApplyConfig(SkiSettings settings)
		{
			Session.SetTrack(settings);
			// Stores the settings on the session and retunes the controller with the current speed
			// scale.
			controller.SetTuning(settings, base.GetData().speedScale);
		}

		public int GetSnapshotFrame(int index)
		{
			// No bounds check; index must be inside the snapshot list.
			return snapshots[index].frame;
		}

		/// <summary>
		/// Tests crash causes in a fixed order and crashes on the first match. The order is: a hit
		/// with GroupId 1, edge alignment below -10 (velocity zeroed), the crash map, then obstacle
		/// contacts in advanced mode or a forward raycast otherwise, and last the mode's CheckCrash
		/// while no countdown runs. Log lines are written only when no countdown is running.
		/// </summary>
		private bool CheckCrash()
		{
			if (controller.GetLastHit().Tag.GroupId == 1)
			{
				if (!IsStopped())
					Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: ground obstacle.", null);
				ImpactSpeed = controller.GetVelocity().Magnitude();
				Crash();
				return true;
			}

			if (controller.GetEdgeAlignment() < -10f)
			{
				if (!IsStopped())
					Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: backwards driving", null);
				controller.SetVelocity(Vec3.Zero);
				Crash();
				return true;
			}

			if (base.GetData().CheckCrashMap())
			{
				if (!IsStopped())
					Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: crashmap", null);
				Crash();
				return true;
			}

			if (obstacles != null)
			{
				if (obstacles.HasContacts)
				{
					if (!IsStopped())
						Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: obsticles", null);
					Crash();
					return true;
				}
			}
			else
			{
				PhysicsHitInfo hit;
				// The ray runs from 0.5 above the previous position to 0.5 above a point ahead of
				// the body. It points along velocity, or along the ski direction below speed 1.
				// Its length is 1 + 4 × factor, where the factor starts as speed / 20 (speed 10
				// gives 0.5) before the two MathUtil calls.
				Vec3 offset = new Vec3(0f, 0.5f, 0f);
				Vec3 from = controller.GetPreviousPosition() + offset;
				float speed = controller.GetVelocity().Magnitude();
				Vec3 direction = speed >= 1f ? controller.GetVelocity() : controller.RightSkiDirection();
				direction.Normalize();
				float speedFactor = speed / 20f;
				speedFactor = MathUtil.C(1f, speedFactor);
				speedFactor = MathUtil.b(0f, speedFactor);
				float reach = 1f + 4f * speedFactor;
				Vec3 to = controller.GetBodyPosition() + direction * reach;
				to += offset;

				// The trackColl ghost flag is set only around this raycast and cleared right after
				// it.
				GameContext.GetPhysicsScene().SetGhost("trackColl", true);
				bool hasHit = SkierState.Raycast(out hit, from, to, true);
				GameContext.GetPhysicsScene().SetGhost("trackColl", false);

				if (hasHit && hit.Tag.GroupId == 1)
				{
					if (!IsStopped())
						Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: obstacle", null);
					ImpactSpeed = controller.GetVelocity().Magnitude();
					Crash();
					return true;
				}
			}

			if (!IsStopped())
			{
				if (base.GetData().CheckCrash())
				{
					Crash();
					return true;
				}
			}
			return false;
		}

		private void Crash()
		{
			// Once status is STOPPED or later, a normal run hides and returns. Advanced mode
			// instead switches to FINISHEDCRASH and starts finishCountdown from the mode's
			// Progress() when positive, else from crashDuration.
			if ((int)base.GetStatus() >= (int)SkierStatus.STOPPED)
			{
				if (!advancedMode)
				{
					((SkierBase)this).Hide();
					return;
				}
				base.SetStatus(SkierStatus.FINISHEDCRASH);
				finishCountdown = base.GetData().Progress() > 0f ? base.GetData().Progress() : crashDuration;
			}

			if (base.GetStatus() != SkierStatus.CRASHING && base.GetStatus() != SkierStatus.FINISHEDCRASH)
			{
				Global.LogCategoryMessage(LogCat.PHYSICS, "crashing");
				base.SetStatus(SkierStatus.CRASHING);
			}

			// A new crash starts only when no countdown runs and base.IsStopped() is false. It
			// adds a ResetEvent and one to the round's duration field, which snapshots save as the
			// crash count. It takes the countdown and rewind target from TryGetRewind, else the
			// countdown from Progress() or crashDuration.
			if (crashCountdown <= 0f && !base.IsStopped())
			{
				ResetEvent resetEvent = new ResetEvent();
				base.GetData().events.Add(resetEvent);
				Session.CurrentRound().duration = Session.CurrentRound().duration + 1;

				float rewindTime, rewindTarget;
				if (base.GetData().TryGetRewind(out rewindTime, out rewindTarget))
				{
					crashCountdown = rewindTime;
					rewindPosition = rewindTarget;
				}
				else
				{
					crashCountdown = base.GetData().Progress() > 0f ? base.GetData().Progress() : crashDuration;
				}
			}

			// Every call, even during an ongoing crash, refreshes the active state with the
			// current velocity.
			base.SetActiveState(true, controller.GetVelocity());
		}

		private void ResetStatistics()
		{
			Session.CurrentRound().checkPointTimes.Clear();
			Session.CurrentRound().duration = 0;
			Session.CurrentRound().distance = 0;
			Session.CurrentRound().finalTime = 0;
			Session.CurrentRound().SetMaxJumpDistance(0);
			Session.CurrentRound().SetTopSpeed(0);
		}

		private void Finish(bool crashed)
		{
			IsStopped2 = true;
			// finishResult 1 selects a random finish. Status is raised to FINISHED only from an
			// earlier status, so later statuses such as FINISHEDCRASH are kept.
			finishJump.RandomFinish = base.GetData().finishResult == 1;
			if ((int)base.GetStatus() < (int)SkierStatus.FINISHED)
				base.SetStatus(SkierStatus.FINISHED);
			finishedWithCrash = crashed;
			if (crashed)
				Crash();
		}

		private void Recover()
		{
			// Uses the mode's rewind target when one was set, else goes rewindDistance back.
			// Example: position 120 with the normal 20 gives 100. The target is then cleared.
			float position = rewindPosition >= 0f ? rewindPosition : GetTrackPosition() - rewindDistance;
			rewindPosition = -1f;
			BeginRace(position);
		}

		private void UpdatePhysics()
		{
			// A positive rank acts as a step limit: once StepCount passes it, the skier becomes
			// STOPPED and no other step logic runs.
			if (Session.CurrentRound().rank > 0 && SkierState.StepCount > Session.CurrentRound().rank)
			{
				if ((int)base.GetStatus() < (int)SkierStatus.STOPPED)
				{
					Global.LogCategoryInfo(LogCat.PHYSICS, "Set Stopped", null);
					base.SetStatus(SkierStatus.STOPPED);
				}
				return;
			}

			// Start sequence: STARTANIMATION gets the push and becomes STARTING, and STARTING
			// becomes RACING after 3 units of elapsed time, handing the rig back from forced
			// animation.
			if (base.GetStatus() == SkierStatus.STARTANIMATION)
			{
				controller.ApplySkiForce(startPush);
				base.SetStatus(SkierStatus.STARTING);
			}
			else if (base.GetStatus() == SkierStatus.STARTING && SkierState.GetElapsedTime() > 3f)
			{
				base.SetStatus(SkierStatus.RACING);
				if (MuscleTest != null)
				{
					MuscleTest.ForceAnimation = false;
					MuscleTest.CalculateExtraHeight = true;
				}
			}

			float step = SkierState.GetUnitScale();

			// The finish jump runs after the finish only if the skier did not finish by crashing
			// and no crash countdown is running.
			if (!finishedWithCrash && (int)base.GetStatus() >= (int)SkierStatus.FINISHED && !IsStopped())
				finishJump.Update(step);

			// During a crash countdown nothing else is simulated; Recover runs on the step it
			// reaches zero.
			if (crashCountdown > 0f)
			{
				crashCountdown -= step;
				if (crashCountdown <= 0f)
					Recover();
				return;
			}

			if (finishCountdown > 0f)
			{
				finishCountdown -= step;
				if (finishCountdown <= 0f)
					((SkierBase)this).Hide();
			}

			// A crash after the finish freezes the simulation; only the finish countdown above
			// keeps running.
			if (base.GetStatus() == SkierStatus.FINISHEDCRASH)
				return;

			if (missedFlagTimer > 0f)
				missedFlagTimer -= step;

			UpdateInput();
			UpdateAirFriction();
			controller.ForcedCurveIndex = base.GetData().GetBoostValue();

			// The obstacleColl ghost flag is set only for the controller step.
			GameContext.GetPhysicsScene().SetGhost("obstacleColl", true);
			controller.Step();
			GameContext.GetPhysicsScene().SetGhost("obstacleColl", false);

			if (obstacles != null)
			{
				// The advanced-mode obstacle box is moved to the body pose and re-added to the
				// scene with the trackColl flag set, so its contacts match the new position.
				obstacles.interpolator.a(controller.GetBodyPosition(), controller.GetBodyRotation());
				obstacles.RestoreState();
				GameContext.GetPhysicsScene().SetGhost("trackColl", true);
				SkierState.OnObjectAdded(obstacles);
				GameContext.GetPhysicsScene().SetGhost("trackColl", false);
			}

			if (MuscleTest != null)
			{
				if (forceAnimationTimer > 0f)
				{
					forceAnimationTimer -= step;
					if (forceAnimationTimer <= 0f)
						MuscleTest.ForceAnimation = false;
				}
				MuscleTest.ApplyAcceleration = controller.SlideVelocity;
				MuscleTest.a(controller.GetRig());
			}

			// The code treats a false Airborne flag as having lost the ground and crashes at once.
			if (!controller.Airborne)
			{
				if (!IsStopped())
					Global.LogCategoryInfo(LogCat.PHYSICS, "Skicrash: missing ground", null);
				Crash();
				return;
			}

			if (CheckCrash())
				return;

			if (base.IsStopped())
				return;

			base.GetData().Update();

			if (base.GetData().Started())
			{
				Crash();
				return;
			}

			// A missed flag sets the recovering flag, starts the 1.5 missed-flag penalty and tells
			// the animator which side the flag was on.
			if (base.GetData().Dead())
			{
				SetActive(true);
				missedFlagTimer = 1.5f;
				Physics.FlagTriggered = true;
				Physics.MissedFlagIsLeft = base.GetData().Reversed();
			}

			if (base.GetData().ItemsEnabled())
				controller.SetTuning(base.GetData().rideSettings, base.GetData().speedScale);

			// The stored vector is used as the boost velocity. Example: stored length 20 at speed
			// 12 gives a velocity of length 20 along the projected force. At speed 25 the stored
			// vector is used as it is.
			if (base.GetData().Boosting())
			{
				Vec3 boost;
				if (base.GetData().startPosition.SqrMagnitude() > controller.GetVelocity().SqrMagnitude())
				{
					boost = controller.GetProjectedForce();
					boost.Normalize();
					boost *= base.GetData().startPosition.Magnitude();
				}
				else
				{
					boost = base.GetData().startPosition;
				}
				controller.SetVelocity(boost);
			}

			UpdateRaceProgress();
		}

		private void UpdateRaceProgress()
		{
			UpdateTrackPosition();
			base.GetData().UpdateProgress();
			// The mode's Stopped() ends the race; Failed() decides whether the finish counts as a
			// crash.
			if (base.GetData().Stopped())
				Finish(base.GetData().Failed());

			if (!controller.GetBracing() && controller.GetCanTurn())
			{
				// Round records are kept as integers in thousandths, e.g. speed 12.3456 is stored
				// as 12345. Jump distance only updates while not bracing and GetCanTurn is true.
				int jumpDistance = (int)(controller.GetSlopeAngle() * 1000f);
				if (jumpDistance > Session.CurrentRound().GetMaxJumpDistance())
					Session.CurrentRound().SetMaxJumpDistance(jumpDistance);
			}

			int speed = (int)(controller.GetSpeed() * 1000f);
			if (speed > Session.CurrentRound().GetTopSpeed())
				Session.CurrentRound().SetTopSpeed(speed);
		}

		private void UpdateTrackPosition()
		{
			SetPreviousTrackPosition(GetTrackPosition());
			SetTrackPosition(base.GetData().GetTrackProgress());
			// Round distance is the whole-unit part of the track position.
			Session.CurrentRound().distance = (int)GetTrackPosition();
		}

		private void UpdateAirFriction()
		{
			// Only normal mode reads the table; advanced mode, or no table, keeps friction at 1 in
			// controller.SkillLevel. An entry applies once track position reaches its Position.
			// The check appears twice, so one call can move up to two entries forward.
			float friction = 1f;
			if (!advancedMode)
			{
				if (airFrictions != null)
				{
					if (airFrictionIndex >= 0)
						currentAirFriction = airFrictions[airFrictionIndex];
					if (airFrictionIndex + 1 < airFrictions.Length)
					{
						XmlAppTrackAirfriction next = airFrictions[airFrictionIndex + 1];
						if (next != null && GetTrackPosition() >= next.Position)
						{
							currentAirFriction = next;
							airFrictionIndex++;
						}
					}
					if (currentAirFriction != null)
						friction = currentAirFriction.Friction;
				}

				if (airFrictions != null && currentAirFriction != null)
				{
					if (airFrictionIndex + 1 < airFrictions.Length)
					{
						XmlAppTrackAirfriction next = airFrictions[airFrictionIndex + 1];
						if (next != null && GetTrackPosition() >= next.Position)
						{
							currentAirFriction = next;
							airFrictionIndex++;
						}
					}
					friction = currentAirFriction.Friction;
				}
			}
			controller.SkillLevel = friction;
		}

		private void UpdateInput()
		{
			// Raw inputs are copied first, then overridden along the start timeline: steering 0 up
			// to 1 unit of elapsed time, 1 from there to 3 unless a crash countdown runs, and edge
			// inputs 0 until 3. A missed flag forces -0.5, and advanced mode zeroes steering after
			// the finish.
			controller.SteerInput = SavedLift;
			controller.BaseEdgeInput = SavedWidth;
			controller.EdgeOverride = SavedDrag;
			controller.ContactTime = SavedHeight;

			// Values are logged as raw 64-bit patterns in hex so two runs can be compared bit for
			// bit.
			if (DebugLogging)
				Global.LogInfo(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits((double)SavedLift), BitConverter.DoubleToInt64Bits((double)SavedWidth)), null);

			bool noAccel = SkierState.GetElapsedTime() <= 1f;
			bool doAccel = SkierState.GetElapsedTime() > 1f && SkierState.GetElapsedTime() <= 3f && !IsStopped();

			if (SkierState.GetElapsedTime() <= 3f)
			{
				controller.BaseEdgeInput = 0f;
				controller.EdgeOverride = 0f;
			}

			if (noAccel)
				controller.SteerInput = 0f;
			else if (doAccel)
				controller.SteerInput = 1f;

			if (missedFlagTimer > 0f)
				controller.SteerInput = -0.5f;

			if (advancedMode && (int)base.GetStatus() >= (int)SkierStatus.FINISHED)
				controller.SteerInput = 0f;

			if (DebugLogging)
			{
				Global.LogInfo(string.Format("mPhysicsManager.Time={0,16:X}", BitConverter.DoubleToInt64Bits((double)SkierState.GetElapsedTime())), null);
				Global.LogInfo("noAccel=" + noAccel + " doAccel=" + doAccel, null);
				Global.LogInfo(string.Format("mTimeoutMissedFlag={0,16:X}", BitConverter.DoubleToInt64Bits((double)missedFlagTimer)), null);
				Global.LogInfo(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits((double)controller.SteerInput), BitConverter.DoubleToInt64Bits((double)controller.BaseEdgeInput)), null);
			}

			// A SavedDepth input of exactly 1 places the skier again through Initialize.
			if (SavedDepth == 1f)
				Initialize();
		}

		private void UpdateCamera(bool snap = false)
		{
			Vec3 direction;
			// The camera faces along velocity only when edge alignment passes 10 through
			// MathUtil.A and squared speed is above 15; otherwise it faces along the ski
			// direction.
			if (MathUtil.A(controller.GetEdgeAlignment()) > 10f && controller.GetVelocity().SqrMagnitude() > 15f)
				direction = controller.GetVelocity();
			else
				direction = controller.RightSkiDirection();

			Quaternion lookRotation = Quaternion.LookRotation(direction.A());
			// Without an animator the blend is 0.5, giving a camera height of 1.35.
			float blend = Physics != null ? Physics.InvertedPoseBlend() : 0.5f;
			cameraHeight = Mathf.Lerp(MaxCameraHeight, MinCameraHeight, blend);
			Vec3 heightOffset = new Vec3(0f, cameraHeight, 0f);
			Vec3 pivot = controller.GetBodyPosition() + heightOffset;

			// Snap sets each transition's position and rotation directly. The other path passes a
			// new target pose to each transition for blending.
			if (snap)
			{
				PhysicsSettings.A(controller.GetBodyPosition());
				PhysicsSettings.A(controller.GetBodyRotation());
				cameraPivot.A(pivot);
				cameraPivot.A(controller.GetBodyRotation());
				cameraAnchor.A(controller.GetBodyPosition());
				cameraAnchor.A(controller.GetBodyRotation());
				pivot.Y -= MinCameraHeight;
				cameraLookAt.A(pivot);
				cameraLookAt.A(controller.GetBodyRotation());
			}
			else
			{
				PhysicsSettings.A(controller.GetBodyPosition(), controller.GetBodyRotation());
				cameraPivot.A(pivot, new Quat(lookRotation));
				cameraAnchor.A(controller.GetBodyPosition(), controller.GetBodyRotation());
				pivot.Y -= MinCameraHeight;
				cameraLookAt.A(pivot, controller.GetBodyRotation());
			}
		}

		private void UpdateRacingLine(float interpolation)
		{
			if (RacingLineTrail != null)
				RacingLineTrail.A(interpolation);
		}

		/// <summary>
		/// Each track set pauses while bracing, below speed 10, or during a crash countdown, and
		/// bracing without being able to turn trims 4 off its tail. Resuming starts a new stripe.
		/// </summary>
		private void UpdateTracks()
		{
			foreach (SkierTracks tracks in Tracks)
			{
				bool wasPaused = tracks.Paused;
				if (controller.GetBracing() || GetSpeed() < 10f || IsStopped())
				{
					if (controller.GetBracing() && !controller.GetCanTurn())
						tracks.TrimTail(4f);
					tracks.Paused = true;
				}
				else
				{
					if (wasPaused)
						tracks.AddStripe(false, false);
					tracks.Paused = false;

					float carve = controller.GetCarveRadius() * 5f;
					// Descent speed and height are averaged with the previous frame's values, both
					// of which start at 0. Slip only counts when the descent magnitude is larger.
					float descent = (lastDescentSpeed + DisablePhysics()) * 0.5f;
					float height = (lastHeight + Hide()) * 0.5f;
					lastDescentSpeed = DisablePhysics();
					lastHeight = Hide();

					float slip = 0f;
					if (Mathf.Abs(descent) > Mathf.Abs(height))
						slip = Mathf.Abs(descent - height) / 5f;

					// Example: carve radius 0.1 gives carve 0.5; with no slip, right is 0.5 and
					// left 1. Intensity 0.5 makes the scale 1 / 1.5 × 0.5, so right becomes about
					// 0.167 and left about 0.333.
					float alphaRight = Mathf.Max(0f, 1f - Mathf.Clamp01(carve) - slip);
					float alphaLeft = Mathf.Max(0f, 1f - Mathf.Clamp01(-carve) - slip);
					float intensity = 0.5f;
					if (controller.IsAdvanced)
						intensity = Mathf.Pow(Mathf.Clamp01(controller.ForcedCurveIndex * 2f), 2f);

					float scale = 1f / Mathf.Max(1f, alphaRight + alphaLeft) * intensity;
					alphaRight *= scale;
					alphaLeft *= scale;
					tracks.AlphaRight = alphaRight;
					tracks.AlphaLeft = alphaLeft;
				}
			}
		}

		/// <summary>
		/// Holds a copy of run, controller, mode, round statistics and animation state at one
		/// frame. CaptureFrom and RestoreTo cover the same fields, so a field added to one must be
		/// handled in the other.
		/// </summary>
		public struct TrackSnapshot
		{
			public bool wasRecovering;
			public int frame;
			public CameraTransition snapCameraPivot;
			public CameraTransition snapCameraAnchor;
			public CameraTransition snapPosition;
			public float snapTrackPosition;
			public bool snapNeedsRefresh;
			private int airFrictionIndex;
			private SkierController.SkierSnapshot controllerState;
			private SkierBase.SkierStatus status;
			private bool stopped;
			private bool forceAnimation;
			private float forceAnimationTimer;
			private MiniModeBase.ModeSnapshot modeState;
			private MuscleSimulation.MuscleState muscleState;
			private List<int> roundEntries;
			private int crashCount;
			private int distance;
			private int roundCounter;
			private int maxJump;
			private int maxSpeed;
			private float rewindPosition;
			private SkierAnimator.SkierAnimatorState animatorState;
			private float previousTrackPosition;
			private float crashCountdown;
			private float missedFlagTimer;

			public void RestoreTo(SkierRun skier)
			{
				skier.SetActive(wasRecovering);
				skier.PhysicsSettings.A(snapPosition.b());
				skier.PhysicsSettings.A(snapPosition.C());
				skier.cameraPivot.A(snapCameraPivot);
				skier.cameraAnchor.A(snapCameraAnchor);
				skier.SetTrackPosition(snapTrackPosition);
				skier.NeedsRefresh = snapNeedsRefresh;
				skier.SetPreviousTrackPosition(previousTrackPosition);
				skier.airFrictionIndex = airFrictionIndex;
				controllerState.RestoreTo(skier.controller);
				skier.forceAnimationTimer = forceAnimationTimer;
				skier.crashCountdown = crashCountdown;
				skier.rewindPosition = rewindPosition;
				skier.missedFlagTimer = missedFlagTimer;
				// StepCount is written back here, and RestoreSnapshot reads it afterwards to seek
				// the key events.
				skier.SkierState.StepCount = frame;
				((SkierBase)skier).SetStatus(status);
				skier.IsStopped2 = stopped;
				modeState.ApplyTo(((SkierBase)skier).GetData());

				// Round statistics are replaced, not merged, so check point times after the
				// snapshot frame are discarded.
				skier.Session.CurrentRound().checkPointTimes.Clear();
				skier.Session.CurrentRound().checkPointTimes.AddRange(roundEntries);
				skier.Session.CurrentRound().duration = crashCount;
				skier.Session.CurrentRound().distance = distance;
				skier.Session.CurrentRound().finalTime = roundCounter;
				skier.Session.CurrentRound().SetMaxJumpDistance(maxJump);
				skier.Session.CurrentRound().SetTopSpeed(maxSpeed);

				if (skier.MuscleTest != null)
					skier.MuscleTest.ForceAnimation = forceAnimation;
				animatorState.Restore(skier.Physics);
				if (skier.MuscleTest != null)
					skier.MuscleTest.A(muscleState);
			}

			public void CaptureFrom(SkierRun skier)
			{
				wasRecovering = skier.GetData();
				snapPosition = new CameraTransition(true);
				snapPosition.A(skier.PhysicsSettings);
				snapCameraPivot = new CameraTransition(true);
				snapCameraPivot.A(skier.cameraPivot);
				snapCameraAnchor = new CameraTransition(true);
				snapCameraAnchor.A(skier.cameraAnchor);
				snapTrackPosition = skier.GetTrackPosition();
				snapNeedsRefresh = skier.NeedsRefresh;
				previousTrackPosition = skier.GetPreviousTrackPosition();
				airFrictionIndex = skier.airFrictionIndex;
				// Controller and animator states start from default values and are then filled
				// from the live objects.
				controllerState = default(SkierController.SkierSnapshot);
				controllerState.CaptureFrom(skier.controller);
				forceAnimationTimer = skier.forceAnimationTimer;
				crashCountdown = skier.crashCountdown;
				rewindPosition = skier.rewindPosition;
				missedFlagTimer = skier.missedFlagTimer;
				frame = skier.SkierState.StepCount;
				status = ((SkierBase)skier).GetStatus();
				stopped = skier.IsStopped2;
				modeState = ((SkierBase)skier).GetData().CreateStateSnapshot();
				modeState.CaptureFrom(((SkierBase)skier).GetData());

				// A fresh list copied from the round's check point times, so later changes to the
				// round do not change this snapshot.
				roundEntries = new List<int>();
				roundEntries.AddRange(skier.Session.CurrentRound().checkPointTimes);
				crashCount = skier.Session.CurrentRound().duration;
				distance = skier.Session.CurrentRound().distance;
				roundCounter = skier.Session.CurrentRound().finalTime;
				maxJump = skier.Session.CurrentRound().GetMaxJumpDistance();
				maxSpeed = skier.Session.CurrentRound().GetTopSpeed();

				if (skier.MuscleTest != null)
					forceAnimation = skier.MuscleTest.ForceAnimation;
				animatorState = default(SkierAnimator.SkierAnimatorState);
				animatorState.Capture(skier.Physics);
				if (skier.MuscleTest != null)
					muscleState = skier.MuscleTest.aE();
			}
		}

		/// <summary>The skier has passed the finish (its status is FINISHED or later).</summary>
		public bool IsFinished()
		{
			return ((SkierBase)this).GetStatus() >= SkierBase.SkierStatus.FINISHED;
		}

		/// <summary>How far the skier has come along the track.</summary>
		public float GetDistance()
		{
			return GetTrackPosition();
		}
	}
}
