/*
 * Holds race event data types, the loader for finish-line curves, and the gate geometry that
 * decides how a skier's path crossed a pair of flags. FinishLineCurves builds one list of curves
 * per stage from scene objects looked up by index until a lookup fails. GateCrossing is serialized
 * with ProtoBuf and tests one path segment against the line from its start point to its end point.
 * It classifies the crossing as passed, missed or crashed on either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Skiing;
using App.Core;
using Achievements;
using AppConfig;

using UnityEngine;

namespace RaceControls
{
	public class RaceEventBase
	{
		public RaceEventBase()
		{
		}
	}

	public class ReplayEventInfo : RaceEventBase
	{
		public ReplaySpeedMode Mode;
		public int Frame;
		public ArcadeMode.ArcadeItemType Payload;
		public int Tick;

		public ReplayEventInfo()
		{
		}

		public enum ReplaySpeedMode
		{
			Normal,
			Slow,
			Fast
		}
	}

	public class ScoreEvent : RaceEventBase
	{
		public int Lap;
		public bool IsValid;
		public int Rank;

		public ScoreEvent(int p_lap, int p_rank, bool p_isValid)
		{
			Lap = p_lap;
			Rank = p_rank;
			IsValid = p_isValid;
		}
	}

	public class CheckpointEvent : RaceEventBase
	{
		public int Checkpoint;
		public bool Crashed;

		public CheckpointEvent(int p_checkpoint, bool p_crashed)
		{
			Checkpoint = p_checkpoint;
			Crashed = p_crashed;
		}
	}

	public class PauseEvent : RaceEventBase
	{
	}

	public class ResetEvent : RaceEventBase
	{
	}

	public class TimingEvent : RaceEventBase
	{
		public bool Passed;
		public float Time;
		public TimingEvent(bool p_hasFinished, float p_finishTime)
		{
			Passed = p_hasFinished;
			Time = p_finishTime;
		}
	}

	public class StateEvent : RaceEventBase
	{
		public float Value;
		public bool Flagged;
	}

	public class FinishLineCurves
	{
		private List<List<FinishCurve>> curveStages = new List<List<FinishCurve>>();

		public FinishLineCurves()
		{
		}

		public List<FinishCurve> GetCurves(int p_level)
		{
			// Levels past the loaded stages return null; a negative level makes the list indexer
			// throw.
			if (p_level >= curveStages.Count) return null;
			return curveStages[p_level];
		}

		public void LoadCurves()
		{
			while (true)
			{
				// Stages are requested by the next free index, 0, 1, 2 and so on, so the first
				// index with no scene object ends loading.
				var curves = LoadStage(curveStages.Count);
				if (curves == null) break;
				
				Global.LogCategoryInfo(LogCat.PHYSICS, string.Format("finish curves {0}: {1} curves", curveStages.Count, curves.Count), null);

				curveStages.Add(curves);
			}
		}

		private List<FinishCurve> LoadStage(int p_finishCurveStage)
		{
			var finishObject = RacePhysicsManager.FindSceneObjectForLane("finishCurves", p_finishCurveStage);
			if (finishObject == null) return null;

			var result = new List<FinishCurve>();

			var curveScripts = finishObject.GetComponentsInChildren<DSplineController>().ToList();
			foreach (var curveScript in curveScripts)
			{
				curveScript.Start();
				var curve = new FinishCurve(curveScript, 0.1f, false, true);
				result.Add(curve);
			}

			// The scene object is destroyed once its splines are wrapped; only the FinishCurve
			// list is kept.
			GameObject.Destroy(finishObject);

			return result;
		}
	}

	[ProtoBuf.ProtoContract]
	public class GateCrossing
	{
		/// <summary>
		/// Member numbers are the ProtoBuf field tags, so changing them breaks reading gates
		/// serialized earlier.
		/// </summary>
		[ProtoBuf.ProtoMember(1)]
		public int GateId;
		[ProtoBuf.ProtoMember(2)]
		public float Width;
		[ProtoBuf.ProtoMember(3)]
		protected Vec3 StartPoint;
		[ProtoBuf.ProtoMember(4)]
		protected Vec3 EndPoint;
		/// <summary>
		/// PassMargin is the strip near each end of the gate that counts as out of bounds.
		/// CrashTolerance is the window around each end that counts as hitting it.
		/// </summary>
		protected const float PassMargin = 0.75f;
		protected const float CrashTolerance = 0.55f;

		[ObfuscatorSkipTypeAttribute]
		public enum FlagPassed
		{
			FLAG_NOT_PASSED,
			FLAG_MISSED_LEFT,
			FLAG_CRASHED_LEFT,
			FLAG_PASSED,
			FLAG_CRASHED_RIGHT,
			FLAG_MISSED_RIGHT
		}

		public GateCrossing()
		{
		}

		public GateCrossing(int p_flagIndex, Vec3 p_leftPosition, Vec3 p_rightPosition)
		{
			GateId = p_flagIndex;
			StartPoint = p_leftPosition;
			EndPoint = p_rightPosition;
		}

		public Vec3 Start()
		{
			return StartPoint;
		}

		public Vec3 End()
		{
			return EndPoint;
		}

		/// <summary>
		/// Checks if a car path has intersected this flag
		/// </summary>
		/// <param name="p_carPath"></param>
		/// <param name="p_checkCrash"></param>
		/// <returns></returns>
		public bool TestCrossing(SkierRun p_carPath, bool p_checkCrash, out FlagPassed p_flagPassed, out bool p_outOfBounds)
		{
			p_outOfBounds = false;
			var flagDirVector = EndPoint - StartPoint;
			// A normal of the flag line in the XZ plane; the path points are also compared through
			// their X and Z only.
			Point2 flagNormal = new Point2(flagDirVector.Z, -flagDirVector.X);

			var p1 = p_carPath.ReapplyDress();
			var p2 = p_carPath.StopShadow();

			var pathDirVector = p1 - p2;

			Line2D leftRightDividePlane = new Line2D(flagNormal, Point2.B(flagNormal, new Point2(StartPoint.X, StartPoint.Z)));

			bool isLeftSegmentSideNegativ = MathUtil.G(leftRightDividePlane.A(new Point2(p2.X, p2.Z)));
			bool isRightSegmentSideNegativ = MathUtil.G(leftRightDividePlane.A(new Point2(p1.X, p1.Z)));
			// Continues only when the values computed for p2 and p1 through leftRightDividePlane.A
			// and MathUtil.G differ. Otherwise the method reports FLAG_NOT_PASSED and returns
			// false.
			if (isLeftSegmentSideNegativ != isRightSegmentSideNegativ)
			{
				float denominator = pathDirVector.X * flagDirVector.Z - flagDirVector.X * pathDirVector.Z;
				float numerator = -((p2.X - StartPoint.X) * pathDirVector.Z - (p2.Z - StartPoint.Z) * pathDirVector.X);
				// t is the fraction along the flag line, from StartPoint at 0 to EndPoint at 1,
				// where the path's line meets it. d is that point's distance from StartPoint: a 4
				// unit gate crossed at t 0.25 gives d 1.
				float t = numerator / denominator;

				// magnitude of the p4-p3
				float magnitude = flagDirVector.Magnitude();

				// find the point of intersection
				float d = magnitude * t;

				// Crash checks run before the pass classification. With p_checkCrash, a crossing
				// at d 0.5 on a 4 unit gate is FLAG_CRASHED_LEFT; without it, the same crossing is
				// FLAG_PASSED but out of bounds.
				if (p_checkCrash)
				{
					// check for a left crash (hit the left rod)

					// check for a hit left
					if (d > -CrashTolerance && d < CrashTolerance)
					{
						p_flagPassed = FlagPassed.FLAG_CRASHED_LEFT;

						p_outOfBounds = true;

						return true;
					}

					// check for a hit right
					if (d > magnitude - CrashTolerance && d < magnitude + CrashTolerance)
					{
						p_flagPassed = FlagPassed.FLAG_CRASHED_RIGHT;

						p_outOfBounds = true;

						return true;
					}
				}

				// With a 4 unit gate: d -0.5 is missed left and out of bounds, d -1 is missed left
				// only, d 2 is a clean pass, and d 4.5 is missed right and out of bounds.
				if (t < 0.0f)
				{
					p_flagPassed = FlagPassed.FLAG_MISSED_LEFT;
					// check for a missed_left
					if (d > -PassMargin) p_outOfBounds = true;
				}
				else if (t <= 1.0f)
				{
					p_flagPassed = FlagPassed.FLAG_PASSED;
					// check for a out of border
					if (d < PassMargin || d > magnitude - PassMargin) p_outOfBounds = true;
				}
				else
				{
					p_flagPassed = FlagPassed.FLAG_MISSED_RIGHT;
					// check for a missed_right
					if (d < magnitude + PassMargin) p_outOfBounds = true;
				}

				return true;
			} // test if hit

			p_flagPassed = FlagPassed.FLAG_NOT_PASSED;
			return false;
		}
	}
}
