using UnityEngine;

/// Smooth look at game.
[AddComponentMenu("Camera-Control/Smooth Look At Game")]
public class SmoothLookAtGame : TargetCameraBase
{
	// public fields
	public float Distance = 10.0f;
	public float Height = 5.0f;
	public float HeightDamping = 2.0f;
	public bool  Smooth = true;
	public float Damping = 6.0f;
	
	protected override void UpdateCamera (float pDt)
	{
		// Early out if we don't have a target
		if (!Target || Pause)
			return;
		
		if (Smooth)
		{
			// Look at and dampen the rotation
			Quaternion rotation = Quaternion.LookRotation(Target.position - cachedTransform.position);
			// Slerp factor is pDt*Damping. 6 with 0.02 turns 12% per update, and 1 or more snaps.
			cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation,rotation, pDt * Damping);
		}
		else
		{
			// Just lookat
			cachedTransform.LookAt(Target);
		}
		
		// Damp to the new height
		float wantedHeight = Target.position.y + Height;
		float currentHeight = cachedTransform.position.y;
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, HeightDamping * pDt);
		
		// Damp the transform position to the new target position
		Vector3 vec = Target.position;
		// Position follows the damped rotation, keeping the camera Distance behind along its view;
		// y is overridden.
		vec -= cachedTransform.rotation * Vector3.forward * Distance;
		
		vec.y = currentHeight;
		cachedTransform.position = vec;
	}

	public override void        Start ()
	{
		base.Start();
		
		// Freezing rotation stops physics from turning the body, so only this script sets
		// rotation.
		if(rigidbody)
			rigidbody.freezeRotation = true;
	}
}
