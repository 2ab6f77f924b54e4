using System.Collections.Generic;
using Achievements;
using UnityEngine;

/// <summary>
/// The line the skier draws in the snow, in his colour: stretches of ground points, each started anew
/// where the skier was set down elsewhere; the drawn tip moves between the last two points with the
/// frame's interpolation.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class RacingLine : MonoBehaviour
{
	private const float MinSpacing = 0.5f;
	private const int MaxPoints = 500;

	public Color LineColor = Color.white;

	private readonly List<List<Vector3>> stretches = new List<List<Vector3>>();
	private readonly List<bool> lockedStretches = new List<bool>();
	private Vector3 lastPoint;
	private bool hasLastPoint;

	public Vector3 Tip { get; private set; }

	// a ground point of the line, with the ski's direction
	public void A(Vec3 point, Vec3 direction)
	{
		Vector3 p = point.ToVector3();
		if (stretches.Count == 0)
		{
			A(false, false);
		}
		List<Vector3> current = stretches[stretches.Count - 1];
		// A point closer than MinSpacing (0.5) to the stretch's last point replaces that point
		// instead of being added, so stored points stay at least 0.5 apart.
		if (current.Count == 0 || (p - current[current.Count - 1]).magnitude >= MinSpacing)
		{
			current.Add(p);
			if (current.Count > MaxPoints)
			{
				current.RemoveAt(0);
			}
		}
		else
		{
			current[current.Count - 1] = p;
		}
		// lastPoint takes the previous Tip, which may be an interpolated position. Right after a
		// reset it is the new point itself, so the tip starts there.
		lastPoint = hasLastPoint ? Tip : p;
		Tip = p;
		hasLastPoint = true;
	}

	// starts a new stretch; a locked one is kept when the line is reset, the others go
	public void A(bool locked, bool reset)
	{
		if (reset)
		{
			// Walking backwards lets RemoveAt run without skipping entries. Both lists stay
			// index-aligned.
			for (int i = stretches.Count - 1; i >= 0; i--)
			{
				if (!lockedStretches[i])
				{
					stretches.RemoveAt(i);
					lockedStretches.RemoveAt(i);
				}
			}
			hasLastPoint = false;
		}
		stretches.Add(new List<Vector3>());
		lockedStretches.Add(locked);
	}

	// the drawn tip at the frame's interpolation between the last two points
	public void A(float interpolation)
	{
		if (hasLastPoint && stretches.Count > 0)
		{
			List<Vector3> current = stretches[stretches.Count - 1];
			if (current.Count > 0)
			{
				Tip = Vector3.Lerp(lastPoint, current[current.Count - 1], interpolation);
			}
		}
	}

}
