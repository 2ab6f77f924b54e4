using UnityEngine;

/// <summary>
/// A part of the track watched by one replay camera: the volume of its collider. The camera stands at the
/// segment's position and follows the skier; its view zooms from StartFov where the segment meets the track
/// spline first to EndFov where it leaves it.
/// </summary>
[AddComponentMenu("Replay/Replay Segment")]
public class ReplaySegment : MonoBehaviour
{
	public enum CamType
	{
		REPLAY,
		CRASH
	}

	public CamType CameraType = CamType.REPLAY;
	public int Priority;
	public float StartFov = 60f;
	public float EndFov = 60f;

	private float startTheta;
	private float endTheta;

	public bool Contains(Vector3 point)
	{
		Collider volume = GetComponent<Collider>();
		return volume != null && volume.bounds.Contains(point);
	}

	public void SetStartAndEndThetasForSpline(float start, float end)
	{
		startTheta = start;
		endTheta = end;
	}

	public void GetStartAndEndThetasForSpline(out float start, out float end)
	{
		start = startTheta;
		end = endTheta;
	}

	public void DoUpdateThetasAndVectors(float theta, DSplineInterpolator spline, Vector3 target, out Vector3 camPos, out Quaternion camRot, out float fov)
	{
		camPos = transform.position;
		camRot = Quaternion.LookRotation(target - camPos, Vector3.up);
		float progress = endTheta > startTheta ? Mathf.Clamp01((theta - startTheta) / (endTheta - startTheta)) : 0f;
		fov = Mathf.Lerp(StartFov, EndFov, progress);
	}
}
