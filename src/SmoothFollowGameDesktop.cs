using UnityEngine;

using Achievements;

/// Smooth follow game desktop.
[AddComponentMenu("Camera-Control/Smooth Follow Game Desktop")]
public class SmoothFollowGameDesktop : TargetCameraBase
{
	
	// public fields
	public Vector3 CameraOffset = new Vector3(0, 1.37f, -2.26f);
	public float Height = 5.0f;
	public Vector3 TargetOffset = new Vector3(0, 0.9f, -0.92f);
	public Vector3 TargetOffset2 = new Vector3(0, 0.075f, 0);
	public float VelocityDirLag = 0.1f;
	public bool FreezePosition;	// Is this not the current camera - freeze its position?

	public Transform FixedStartCamTransform;		// at the start of the level we can stare at a specific point, we can transition smoothly to and away from this point
	public float FixedStartCamFov = 60;
	public float FixedStartCamTransitionDuration = 3f;

	protected Camera[] cameras; 
	protected float defaultFov; 

	private float mCurrentCamFov; 

	protected bool wasActive;
	
	private Vector3 mLookAhead;
	private Vector3 TargetPosition2 = Vector3.zero;
	private Vector3 mLookTarget = Vector3.zero;

	private float mFixedStartTransitionTimer;
	private float mFixedStartTransitionTimerPrev;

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
			// Height raises the follow point above the target.
			cachedTransform.position = DoSplineCalcs(
					Target.position + new Vector3(0,Height,0),
					TargetDirection, TargetVelocity, cachedTransform.position);
			cachedTransform.rotation = QuaternionForPosition(cachedTransform.position);

			cachedTransform.LookAt(Target);
		}
	}
	
	public override void LateUpdate()
	{
		base.LateUpdate();
		
		if (Pause || Target == null)
		{
			if (wasActive)  // Old default cam now transitioning back to proper cam
			{
				wasActive = false;
				RestoreFov();
			}
		}
		else
			wasActive = true;
	}

	public override void     ApplyTransformAt (float pFramePercent)
	{
		if (!Target || Pause || pathIsNull)
			return;

		// Interpolates between the path's previous and current pose within the tick.
		Vector3 camPos = defaultPath.LerpPosition(pFramePercent).ToVector3();
		Quaternion camRot = defaultPath.SlerpRotation(pFramePercent).ToQuaternion();

		// Remaining time of the intro cam transition
		float useFOV = MathUtil.Lerp(mFixedStartTransitionTimerPrev, mFixedStartTransitionTimer, pFramePercent);

		// Update this camera to use a custom "start" FOV for the intro cam transition
		if (useFOV > 0f)
		{
			// useFOV is the remaining intro time, interpolated between the previous and current
			// tick. Zero or less means the intro is over.
			if (FixedStartCamTransform != null)
			{
				// If the start FOV hasn't been initialized yet
				if(defaultFov <= 0)
				{
					// Update the start FOV
					CaptureDefaultFov();
				}

				// r = remaining / duration and t = 1 - r⁴. Full time gives 0 (fixed camera); half
				// left gives 0.9375, already mostly on the game camera.
				float tChange = useFOV / FixedStartCamTransitionDuration;
				// Ease out, then invert
				tChange = 1.0f - Mathf.Pow(tChange, 4);

				// If intro cam was used, blend from it to the proper camera start position once the timer reaches that point.
				camPos = Vector3.Lerp(FixedStartCamTransform.position, camPos, tChange);
				camRot = Quaternion.Slerp(FixedStartCamTransform.rotation, camRot, tChange);

				// Lerp from the intro cam fov to the in-game fov
				mCurrentCamFov = MathUtil.Lerp(FixedStartCamFov, defaultFov, tChange);
				SetDeltaOverride(mCurrentCamFov);
			}
		}
		// When the intro cam is not being used
		else if (defaultFov > 0 && defaultFov != mCurrentCamFov)
		{
			// restore the original FOV
			mCurrentCamFov = defaultFov;
			// mCurrentCamFov records the restore, so it happens once instead of every frame.
			SetDeltaOverride(defaultFov);
		}

		cachedTransform.position = camPos;
		cachedTransform.rotation = camRot;
	}
	
	public override void            Reset ()
	{
		base.Reset ();	
		
		FreezePosition = false;

		ApplyTransform ();
	}

	public override void                Start ()
	{
		base.Start();
		

		cameras = GetComponentsInChildren<Camera>();
		if (cameras.Length > 0)
			defaultFov = cameras[0].fieldOfView;
	}

	public override void Tick (float pFramePercent)
	{
		if (pathOverride == null)
			return;

		Vector3 targetPos = pathOverride.GetPosition().ToVector3();
		Vector3 currCamPos = defaultPath.GetPosition().ToVector3();
		Quaternion currCamRot;

		if (!FreezePosition)
		{
			currCamPos = DoSplineCalcs(targetPos, TargetDirection, TargetVelocity, currCamPos);
			currCamRot = QuaternionForPosition(currCamPos);
		}
		else
		{
			Vector3 lookPos = targetPos - currCamPos;
			currCamRot = Quaternion.LookRotation(lookPos, Vector3.up);
		}

		// Prev is stored before the decrement so ApplyTransformAt can interpolate inside this
		// tick. The timer can end up to one step below zero.
		mFixedStartTransitionTimerPrev = mFixedStartTransitionTimer;
		if (mFixedStartTransitionTimer > 0f)
			mFixedStartTransitionTimer -= pFramePercent;

		defaultPath.MakeLastCopySafeAndSet(new Vec3(currCamPos), new Quat(currCamRot));
	}
	
	// protected member functions
	protected void          ApplyTransform()
	{
		if (!(Target))
			return;

		
		// Seeds the look target and clears the look-ahead history.
		TargetPosition2 = Target.position + new Vector3(0, Height, 0);
		mLookTarget = TargetPosition2;
		mLookAhead = Vector3.zero;
		
		if (pathIsNull && !Pause)
		{
			// The offset follows the target's rotation; the default (0, 1.37, -2.26) is above and
			// behind.
			cachedTransform.position = Target.position + Target.rotation * CameraOffset;

			TargetPosition2 = Target.position + Target.rotation * TargetOffset;
			mLookTarget = TargetPosition2;
			cachedTransform.LookAt(Target);
			defaultPath.SetPosition(new Vec3(cachedTransform.position));
			defaultPath.SetRotation(new Quat(cachedTransform.rotation));

		}
		else
		{
			Vector3 camPos = pathOverride.GetPosition().ToVector3();
			Quaternion camRot = pathOverride.GetRotation().ToQuaternion();
			
			Vector3 currCamPos = camPos + camRot * CameraOffset;
			TargetPosition2 = camPos + camRot * TargetOffset;
			mLookTarget = TargetPosition2;
			Quaternion currCamRot = QuaternionForPosition(currCamPos);
			
			defaultPath.SetPosition(new Vec3(currCamPos));
			defaultPath.SetRotation(new Quat(currCamRot));
			if (!Pause)
			{
				cachedTransform.position = currCamPos;
				cachedTransform.rotation = currCamRot;
			}
		}
	}
	
	// called in startcar intro mode to trigger the fixed camera transition
	public void BeginFixedStart()
	{
		// Both timers start equal, so the first interpolated frame begins at full duration.
		mFixedStartTransitionTimer = FixedStartCamTransitionDuration;
		mFixedStartTransitionTimerPrev = mFixedStartTransitionTimer;
	}

	/// 
	/// Captures the current camera fov as the original FOV
	/// 
	protected void CaptureDefaultFov ()
	{
		if (cameras.Length > 0)
		{
			defaultFov = cameras[0].fieldOfView;
		}
	}

	/// 
	/// Resets the FOV to the orginal FOV
	/// 
	protected void RestoreFov ()
	{
		if (defaultFov > 0)
		{
			SetDeltaOverride(defaultFov);
		}
	}
	
	/// <summary>
	/// Unlike ReplayCameraControl, there is no early-out when the fov already matches. Every call
	/// writes all cameras.
	/// </summary>
	protected void          SetDeltaOverride (float pTarget)
	{
		if(defaultFov <= 0)
			CaptureDefaultFov();
		
		for (int i = 0; i < cameras.Length; i++)
		{
			cameras[i].fieldOfView = pTarget;
		}
	}
	
	// Calculate the position of the camera using the closest point on the spline
	private Vector3   DoSplineCalcs(Vector3 pTargetPos, Vector3 pVelDir, Vector3 pVel, Vector3 pPrevCamPos)
	{
		pTargetPos += TargetOffset2;
		
		// this variable is used to init the estimator
		TargetPosition2 = mLookTarget;

		// A zero direction would give LookRotation no heading, so forward is used.
		if (pVelDir.sqrMagnitude == 0f)
		{
			pVelDir = Vector3.forward;
		}
		 
		Vector3 lookAheadTarget = pVel;
		// Normalizing a zero velocity yields zero in Unity, leaving only the driving direction
		// below.
		lookAheadTarget.Normalize();

		// Alignment is the velocity component along pVelDir. Below 6 it becomes max(0, 2*(x/6 -
		// 0.5)): 4.5 weights velocity 0.5, 3 or less uses direction only, and 6 or more uses
		// velocity only.
		float velDirAlignment = Vector3.Dot(pVel, pVelDir);

		// If kart velocity is significantly different then the intended driving direction, favor the driving direction more
		if (velDirAlignment<6)
		{
			velDirAlignment /= 6;
			velDirAlignment = Mathf.Max(0, 2*(velDirAlignment-0.5f));
			lookAheadTarget = pVelDir*(1-velDirAlignment)+velDirAlignment*lookAheadTarget;
			lookAheadTarget.Normalize();
		}

		// Exponential smoothing: with lag 0.1, 10% of the new direction is added per call. The
		// history is kept unnormalized.
		lookAheadTarget = mLookAhead * (1 - VelocityDirLag) + lookAheadTarget * VelocityDirLag;
		mLookAhead = lookAheadTarget;
		lookAheadTarget.Normalize();

		var lookOrientation = Quaternion.LookRotation(lookAheadTarget, Vector3.up);

		var offset2 = lookOrientation * CameraOffset;
		
		var targetCameraPosition = pTargetPos + offset2;
		
		// The camera moves 10% toward the target position. Its component along the look direction
		// is then matched exactly, so only sideways and vertical motion lag.
		Vector3 retVec = 0.9f * pPrevCamPos + 0.1f * targetCameraPosition;
		retVec += Vector3.Dot(targetCameraPosition - retVec, lookAheadTarget) * lookAheadTarget;
		
		// Updated after positioning; QuaternionForPosition aims at this point.
		mLookTarget = pTargetPos + lookOrientation * TargetOffset;

		return retVec;	
	}
	
	private Quaternion QuaternionForPosition(Vector3 pPoint)
	{
		// -neg equals mLookTarget - pPoint, so the camera faces the look target.
		var neg = -mLookTarget + pPoint;
		
		return Quaternion.LookRotation(-neg, Vector3.up);
	}
}
