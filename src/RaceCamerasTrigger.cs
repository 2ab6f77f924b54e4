/*
 * Relays Unity's per-frame LateUpdate to the assigned CameraRig, and does nothing while Target is
 * null.
 */
using Skiing;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class RaceCamerasTrigger : MonoBehaviour
{
	public CameraRig Target;

	public void LateUpdate()
	{
		if (Target != null)
		{
			Target.LateUpdate();
		}
	}
}
