/*
 * Lets another component force a camera's aspect; an override set before Awake is kept and applied
 * once the camera is cached.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFullscreenAspect : MagicBehaviour
{
	private float m_HorizontalAspect;

	private Camera m_camera;

	public override void Awake()
	{
		base.Awake();
		m_camera = base.camera;
		if (m_HorizontalAspect > 0f)
		{
			m_camera.aspect = m_HorizontalAspect;
		}
	}

	public void ClearAspectOverride()
	{
		// Only a non-zero override triggers ResetAspect, so repeated clears do nothing.
		if (m_HorizontalAspect != 0f)
		{
			m_HorizontalAspect = 0f;
			if (m_camera != null)
			{
				m_camera.ResetAspect();
			}
		}
	}

	public void SetAspectOverride(float aspect)
	{
		m_HorizontalAspect = aspect;
		if (m_camera != null)
		{
			m_camera.aspect = aspect;
		}
	}
}
