using UnityEngine;

using Achievements;

/// Smooth follow game.
[AddComponentMenu("Camera-Control/Smooth Follow Game")]
public class SmoothFollowGame : TargetCameraBase
{
	
	// public fields
	public float Distance = 10.0f;	
	public float Height = 5.0f;
	public float HeightDamping = 2.0f;
	public float RotationDamping = 3.0f;
	public bool  FreezePosition;
	public float StartDamping = 2.0f;
	/// <summary>
	/// Below this speed the camera damping gradually takes larger values.
	/// Above it the camera damping will be equal to `StartDamping`.
	/// </summary>
	public float StartDampingSpeedLimit = 30f;
	
	/// <summary>
	/// The number of seconds the camera will wait while damping with the StartDamping values.
	/// StartDamping should only be used on start, this is why an additional time limit is added.
	/// </summary>
	public float StartDuration = 5.0f;
	
	float       mTimeFromReset;
	
	protected override void     UpdateCamera (float pDt)
	{
		if (!Target || Pause)
			return;
		
		if (FreezePosition)
		{
			cachedTransform.LookAt(Target);
		}
		else
		{
			cachedTransform.position = DoSplineCalcs(Target.position, Target.rotation, 
			                                   cachedTransform.position, cachedTransform.rotation, 
			                                   pDt, true);
			
			cachedTransform.LookAt(Target);
			
		}
	}
	public override void        Reset ()
	{
		base.Reset ();
		
		FreezePosition = false;
		
		mTimeFromReset = 0;
		
		ApplyTransform ();
	}
	public override void            Tick (float pFramePercent)
	{
		if (pathIsNull)
			return;
		
		// Accumulates the pFramePercent values. DoSplineCalcs compares the total against
		// StartDuration.
		mTimeFromReset += pFramePercent;
		
		Vector3 camPos = pathOverride.GetPosition().ToVector3();
		Quaternion camRot = pathOverride.GetRotation().ToQuaternion();
		
		Vector3 currCamPos = defaultPath.GetPosition().ToVector3();
		Quaternion currCamRot = defaultPath.GetRotation().ToQuaternion();
		
		if (!FreezePosition)
		{
			currCamPos = DoSplineCalcs(camPos, camRot, 
			                           currCamPos, currCamRot, 
			                           pFramePercent, true);
		}
		
		// Rotation looks from the new camera position toward the path target.
		Vector3 lookPos = camPos - currCamPos;
		currCamRot = Quaternion.LookRotation(lookPos,Vector3.up);
		
		defaultPath.MakeLastCopySafeAndSet(new Vec3(currCamPos),new Quat(currCamRot));
	}
	
	// protected member functions
	protected virtual   void ApplyTransform ()
	{
		if(!Target)
			return;

		// Without a path override, the undamped pose is written straight to the transform and
		// seeds defaultPath.
		if(pathIsNull && !Pause)
		{
			cachedTransform.position = DoSplineCalcs(Target.position, Target.rotation,
			                                   cachedTransform.position, cachedTransform.rotation,
			                                   0, false);
			cachedTransform.LookAt(Target);
			defaultPath.SetPosition(new Vec3(cachedTransform.position));
			defaultPath.SetRotation(new Quat(cachedTransform.rotation));
		}
		else
		{
			Vector3 camPos = pathOverride.GetPosition().ToVector3();
			Quaternion camRot = pathOverride.GetRotation().ToQuaternion();
			
			Vector3 currCamPos = defaultPath.GetPosition().ToVector3();
			Quaternion currCamRot = defaultPath.GetRotation().ToQuaternion();
			
			currCamPos = DoSplineCalcs(camPos, camRot, 
			                           currCamPos, currCamRot, 
			                           0, false);
			
			Vector3 lookPos = camPos - currCamPos;
			currCamRot = Quaternion.LookRotation(lookPos,Vector3.up);
			
			defaultPath.SetPosition(new Vec3(currCamPos));
			defaultPath.SetRotation(new Quat(currCamRot));
			
			if (!Pause)
			{
				cachedTransform.position = currCamPos;
				cachedTransform.rotation = currCamRot;
			}
		}
	}

	// Calculate the position of the camera using the closest point on the spline
	private Vector3 DoSplineCalcs (Vector3 pTargetPos, Quaternion pTargetRot, Vector3 pPrevCamPos, Quaternion pPrevCamRot, float pFramePerc, bool useDamping)
	{
		// Calculate the current rotation angles
		float wantedRotationAngle = pTargetRot.eulerAngles.y;
		float wantedHeight = pTargetPos.y + Height;
		
		// Damping settings
		float heightDamping = HeightDamping;
		// The start-damping blend is skipped when both values are equal.
		if (StartDamping != HeightDamping)
		{
			// gradually increase heightdamping as our speed increases
			float dampingControl = 1f;
			if (StartDampingSpeedLimit > 0f)
			{
				// Speed ratio, for example 15 / 30 = 0.5. A limit of zero or less skips this and
				// leaves 1.
				dampingControl = TargetVelocity.magnitude / StartDampingSpeedLimit;
				dampingControl = Mathf.Max(0,dampingControl);
			}
			
			// get the ratio through the start damping time period
			float dampPeriodRatio = 1;
			if (mTimeFromReset < StartDuration)
			{
				// For example, 2.5 into a 5 duration gives 0.5. A StartDuration of 0 never enters
				// here, so there is no division by zero.
				dampPeriodRatio = mTimeFromReset/StartDuration;
			}
			
			// damping shoud occur around reset(level start) and during game - this calculation does both
			dampingControl = MathUtil.DampBetweenValues(dampingControl, dampPeriodRatio);
			
			if (dampingControl < 1)
			{
				// Below 1, damping lies between StartDamping and HeightDamping; at 1 or more,
				// HeightDamping is used unchanged.
				heightDamping = Mathf.Lerp(StartDamping, heightDamping, dampingControl);
			}
		}
		
		// Current Rotation angles
		float currentRotationAngle = pPrevCamRot.eulerAngles.y;
		// Lerp factors are damping * step, and Lerp clamps them to 1. RotationDamping 3 with step
		// 0.02 moves 6% of the way per call.
		float currentHeight = pPrevCamPos.y;
		
		// Apply damping
		if (useDamping)
		{
			// Damp the rotation around the y-axis
			currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, RotationDamping * pFramePerc);
			
			// Damp the height
			currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightDamping * pFramePerc);
		}
		else
		{
			// no damping
			currentRotationAngle = wantedRotationAngle;
			currentHeight = wantedHeight;
		}
		
		// Convert the angle into a rotation
		Quaternion currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		Vector3 retVec = pTargetPos;
		// Only yaw places the camera Distance behind. Height is replaced on the next line.
		retVec -= currentRotation * Vector3.forward * Distance;
		
		// Set the height of the camera
		retVec.y = currentHeight;
		
		return retVec;	
	}

}
