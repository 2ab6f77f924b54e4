/*
 * Drives the replay camera from ReplaySegment volumes laid along the track spline. Start measures
 * which spline-parameter range each segment covers. On each step, the segment holding the car,
 * preferring CurrentCamType and priority, supplies camera position, rotation and field of view.
 * Tick stores that pose into defaultPath and records fovFrom/fovTo, which ApplyTransformAt
 * interpolates. The first field-of-view change stashes particle and doppler settings, and
 * LateUpdate restores them once Pause is set or the target is lost.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Achievements;
using App.Core;

/// Replay mode cam.
[AddComponentMenu("Replay/Replay Camera Control")]
public class ReplayCameraControl : TargetCameraBase
{
	// public fields
	public ReplaySegment.CamType CurrentCamType;					// ****main public interface for the script****
	public GameObject ReplaySegmentRoot;							// the root transform under which all the segments are children
	public SplineController TrackSpline;							// reference to the track spline
	
	protected Camera[] cameras; 
	protected float defaultFov; 
	
	protected Dictionary<AudioSource, float> dopplerLevels;
	private bool mRestoreDopplerFactors;
	
	protected bool segmentsReady;			// whether we have calculated the position each segment on the track
	
	protected float savedFov;
	
	protected ReplaySegment activeSegment;			// pointer to the segment we are currently in
	protected float segmentBlend;
	protected Vector3 lastCameraPosition;
	protected float fovFrom;
	protected float fovTo;
	protected bool wasPaused;

	private bool m_IsRestoreParticleEffects;
	private float m_ParticleCamVelocityScale;
	private float m_ParticleVelocityScale;
	private float m_ParticleFallVelocity;
	private ParticleWrapper m_ParticleScriptWrapper;
	private ParticleSystemRenderer m_ParticleSystemRenderer;

	protected ReplaySegment[] segments;								// track all the segments we need to use in this level

	protected override void UpdateCamera (float pDt)
	{
		if (!Target || Pause)
			return;
		
		Vector3 camPos;
		Quaternion camRot;
		float fov;
		bool instant;
		if (DoSegmentCalc( Target.position, pDt, out camPos, out camRot, out fov, out instant ))
		{
			cachedTransform.position = camPos;
			cachedTransform.rotation = camRot;
			SetDeltaOverride(fov);
		}
	}

	// public member functions
	public override void            Reset()
	{
		base.Reset ();	
		
		// Work out our segments and positions
		Vector3 camPos;
		Quaternion camRot;
		float fov;
		bool instant;
		if (!DoSegmentCalc( Target.position, 0f, out camPos, out camRot, out fov, out instant ))
			return;
		
		// Reset sets the pose like an instant cut in Tick, with no field-of-view blend.
		defaultPath.SetAndMakeCopySafe(new Vec3(camPos),new Quat(camRot));
		fovFrom = fov;
		fovTo = fov;

		if (!Pause)
		{
			cachedTransform.position = camPos;
			cachedTransform.rotation = camRot;
			SetDeltaOverride(fov);
		}
	}
	
	public override void            LateUpdate ()
	{
		base.LateUpdate ();
		
		if (Pause || Target == null)
		{
			if (wasPaused)  // Old default cam now transitioning back to proper cam
			{
				wasPaused = false;
				
				if( m_ParticleSystemRenderer != null && m_IsRestoreParticleEffects )
				{
					// restore the particle effects
					m_ParticleSystemRenderer.cameraVelocityScale = m_ParticleCamVelocityScale;
					m_ParticleSystemRenderer.velocityScale = m_ParticleVelocityScale;
					if( m_ParticleScriptWrapper != null )
						m_ParticleScriptWrapper.FallVelocity = m_ParticleFallVelocity;
				}
				
				// restore doppler
				if (dopplerLevels != null)
				{
					// Holds originals captured by SetDeltaOverride; sources that Unity reports as
					// destroyed compare equal to null and are skipped.
					for ( int i = 0; i < dopplerLevels.Count; i++)
					{
						var key = dopplerLevels.Keys.ElementAt(i);
						if (key == null)
							continue;
						
						key.dopplerLevel = dopplerLevels.Values.ElementAt(i);
					}
					
					dopplerLevels.Clear();
				}
				
				// Runs before mRestoreDopplerFactors is cleared, so its own SetDeltaOverride call
				// does not capture the particle and doppler settings again.
				RestoreFov();
				
				mRestoreDopplerFactors = false;
			}
		}
		else
			wasPaused = true;
	}
	
	public override void            Start ()
	{
		base.Start();
		
		cameras = GetComponentsInChildren<Camera>();
		if (cameras.Length > 0)
			defaultFov = cameras[0].fieldOfView;

		fovFrom = defaultFov;
		fovTo = defaultFov;
		
		m_ParticleSystemRenderer = GetComponentInChildren<ParticleSystemRenderer>();
		m_ParticleScriptWrapper = GetComponentInChildren<ParticleWrapper>();
		
		// Without a spline or segment root, segmentsReady stays false and DoSegmentCalc retries
		// ApplyTransform later.
		if( TrackSpline == null || ReplaySegmentRoot == null )
			return;
		
		if (TrackSpline)
		{
			TrackSpline.Start();
		}
		
		segmentsReady = ApplyTransform();
	}
	
	public override void Tick(float pFramePercent)
	{
		base.Tick (pFramePercent);
		
		if (pathOverride == null)
			return;
		
		// Work out our segments and positions
		Vector3 camPos;
		Quaternion camRot;
		float fov;
		bool instant;
		if (!DoSegmentCalc( pathOverride.GetPosition().ToVector3(), pFramePercent, out camPos, out camRot, out fov, out instant ))
			return;
		
		// Place our transform appropriately
		if(instant)
		{
			defaultPath.SetAndMakeCopySafe(new Vec3(camPos),new Quat(camRot));
			fovFrom = fov;
			fovTo = fov;
		}
		else
		{
			// A non-instant step blends field of view from the previous target to the new one
			// across the frame.
			defaultPath.MakeLastCopySafeAndSet(new Vec3(camPos),new Quat(camRot));
			fovFrom = fovTo;
			fovTo = fov;
		}
	}
	
	public override void ApplyTransformAt (float pFramePercent)
	{
		base.ApplyTransformAt (pFramePercent);
		
		if (!Target || Pause || pathIsNull)
			return;
		
		// Example: fovFrom 60, fovTo 70 and a frame percent of 0.5 give 65.
		pFramePercent = Mathf.Clamp(pFramePercent,0,1);
		
		float fov = Mathf.Lerp(fovFrom,fovTo,pFramePercent);
		
		SetDeltaOverride(fov);
	}

	// private member functions
	protected bool              ApplyTransform ()
	{
		// Calculate thetas for all segment points
		if (TrackSpline == null || TrackSpline.SplineInterp == null)
		{
			Global.LogError("replay camera: track spline is null", null);
			return false;
		}
		
		// find the segments 
		if (ReplaySegmentRoot == null)
		{
			Global.LogError("calcintersections: replay camera has no ReplaySegmentRoot", null);
			return false;
		}
		
		if (segments == null)
		{
			segments = ReplaySegmentRoot.GetComponentsInChildren<ReplaySegment>();
			if (segments == null)
			{
				Global.LogError("calcintersections: replay camera has no segments", null);
				return false;
			}
		}
		
		segmentsReady = true;
		
		// go along the spline 
		float sequenceLength = 1 / TrackSpline.SplineInterp.Length;
		
		// reset the theta range of every segment
		foreach(ReplaySegment s in segments)
			s.SetStartAndEndThetasForSpline(1f,0f);
		
		// The parameter step is 1/Length, so a spline of length 200 is sampled every 0.005, about
		// 201 points.
		for (float i=0; i<=1f; i+= sequenceLength)
		{
			// which segments are we in?
			Vector3 p = TrackSpline.SplineInterp.interp(i);
			float minTheta, maxTheta;
			foreach (ReplaySegment segment in segments.Where(x=>x.Contains(p)))
			{
				segment.GetStartAndEndThetasForSpline(out minTheta, out maxTheta);
				if (i < minTheta)
					minTheta=i;
				if (i > maxTheta)
					maxTheta=i;
				
				segment.SetStartAndEndThetasForSpline(minTheta,maxTheta);
			}
		}

		return true;
	}
	
	#region screen shake
	protected void  RefreshDefaultFov ()
	{
		if (cameras.Length > 0)
		{
			defaultFov = cameras[0].fieldOfView;
		}
	}

	protected void  RestoreFov ()
	{
		if (defaultFov > 0)
		{
			SetDeltaOverride(defaultFov);
		}
	}
	
	protected void  SetDeltaOverride (float target)
	{
		// Returning early when the value already matches means no particle or doppler capture
		// occurs.
		if (target == cameras[0].fieldOfView)
			return;
		
		// Captured once per override: saves the renderer's velocity scales and fall velocity,
		// zeroes the scales, raises falling 1.5 times, and zeroes doppler on audio under the
		// object named Track. mRestoreDopplerFactors blocks another capture until LateUpdate
		// restores.
		if (!mRestoreDopplerFactors && m_ParticleSystemRenderer != null)
		{
			m_IsRestoreParticleEffects = true;
			if( m_ParticleScriptWrapper != null )
			{
				m_ParticleFallVelocity = m_ParticleScriptWrapper.FallVelocity;
				m_ParticleScriptWrapper.FallVelocity = m_ParticleFallVelocity * 1.5f;
			}
			m_ParticleCamVelocityScale = m_ParticleSystemRenderer.cameraVelocityScale;
			m_ParticleVelocityScale = m_ParticleSystemRenderer.velocityScale;
			m_ParticleSystemRenderer.cameraVelocityScale = 0;
			m_ParticleSystemRenderer.velocityScale = 0;
			
			// doppler factors
			GameObject track = GameObject.Find("Track");
			if (track != null)
			{
				AudioSource[] audioSources = track.GetComponentsInChildren<AudioSource>();
				dopplerLevels = new Dictionary<AudioSource, float>(audioSources.Length);
				foreach (var source in audioSources)
				{
					dopplerLevels.Add(source, source.dopplerLevel);
					source.dopplerLevel = 0;
				}
			}
		}
		
		mRestoreDopplerFactors = true;
		
		// save the orginal fov once only
		if (defaultFov <= 0)
			RefreshDefaultFov();
		
		for (int i = 0; i < cameras.Length; i++)
		{
			cameras[i].fieldOfView = target;
		}
	}
	
	#endregion
	
	#region segment logic
	private bool              DoSegmentCalc (Vector3 currCarPos, float framePercent, out Vector3 camPos, out Quaternion camRot, out float fov, out bool instant)
	{
		camPos = Vector3.zero;
		camRot = Quaternion.identity;
		instant = true;  // Default is generally to change view immediately
		
		fov = 60;
		
		if (!segmentsReady)
		{
			segmentsReady = ApplyTransform();
			if (!segmentsReady)
				return false;
		}
		
		// Find the current segment.  We give priority to the segment we are currently in.
		var seg = (ReplaySegment)null;
		// -100 lets any matching segment win when the active one is not kept.
		var priority = -100;
		// The active segment is kept while it still holds the car and matches the type; another
		// matching segment replaces it only with strictly higher priority (active 2: another 2
		// loses, a 3 wins).
		if (activeSegment != null && activeSegment.Contains(currCarPos) && CurrentCamType == activeSegment.CameraType)
		{
			seg = activeSegment;
			priority = activeSegment.Priority;
		}

		var altSeg = (ReplaySegment)null;
		
		foreach (ReplaySegment replaySegment in segments)
		{
			if (replaySegment.Contains(currCarPos))
			{
				if (replaySegment.CameraType == CurrentCamType)
				{
					if (replaySegment.Priority > priority)
					{
						seg = replaySegment;
						priority = replaySegment.Priority;
					}
				}
				else
					altSeg = replaySegment;
			}
		}
		
		if (seg == null)
			seg = altSeg;
		
		if (seg != null)
		{
			Vector3 camPosStart;
			float theta = TrackSpline.SplineInterp.calcIntersectPointAndThetaFromPoint(currCarPos, out camPosStart);
			// Cut to the new view instantly when the segment changes
			instant = seg != activeSegment;
			
			seg.DoUpdateThetasAndVectors(theta, TrackSpline.SplineInterp, currCarPos, out camPos, out camRot, out fov );
			
			activeSegment = seg;
			return true;
		}
		else
			return false;
	}
	#endregion
}
