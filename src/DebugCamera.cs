/*
 * Free-flying camera driven by keys and mouse on real time rather than game time. The position and
 * rotation live in fields and are written to the transform every LateUpdate, so other changes to
 * the transform are overwritten while the component is enabled.
 */
using App.Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviourAttribute]
public class DebugCamera : MonoBehaviour
{
	public float Acceleration = 0.5f;

	public float RotationAcceleration = 0.5f;

	public bool UseRotationAcceleration;

	private float m_deltaTime = 0f;

	private float m_speedLeft = 0f;

	private float m_speedRight = 0f;

	private float m_speedUp = 0f;

	private float m_speedDown = 0f;

	private float m_speedForward = 0f;

	private float m_speedBackward = 0f;

	private float m_fLastTime = 0f;

	private Vector3 m_startMousePosition;

	private Vector3 m_cameraPosition;

	private Quaternion m_cameraRotation;

	private Quaternion m_ZQuat = Quaternion.identity;

	private Quaternion m_XQuad = Quaternion.identity;

	private Quaternion m_YQuad = Quaternion.identity;

	public void LateUpdate()
	{
		// The first frame only records the time; otherwise the first delta would span all real
		// time since the start.
		if (m_fLastTime <= 0f)
		{
			m_fLastTime = Global.RealtimeSeconds();
			return;
		}

		m_deltaTime = Global.RealtimeSeconds() - m_fLastTime;
		m_fLastTime = Global.RealtimeSeconds();
		MoveCamera(KeyCode.W, new Vector3(0f, 0f, 1f), 1, ref m_speedForward);
		MoveCamera(KeyCode.S, new Vector3(0f, 0f, 1f), -1, ref m_speedBackward);
		MoveCamera(KeyCode.A, new Vector3(1f, 0f, 0f), -1, ref m_speedLeft);
		MoveCamera(KeyCode.D, new Vector3(1f, 0f, 0f), 1, ref m_speedRight);
		MoveCamera(KeyCode.X, new Vector3(0f, 1f, 0f), 1, ref m_speedUp);
		MoveCamera(KeyCode.Y, new Vector3(0f, 1f, 0f), -1, ref m_speedDown);
		// Degrees per pixel of mouse travel. Without acceleration the travel is measured from the
		// last frame: with 0.5 and a 10-pixel move, the view turns 5 degrees. With acceleration it
		// is measured from the press point and scaled by frame time, so holding the mouse off the
		// press point keeps turning.
		float num = ((!UseRotationAcceleration) ? RotationAcceleration : (RotationAcceleration * m_deltaTime));
		if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
		{
			m_startMousePosition = Input.mousePosition;
		}

		Vector3 mousePosition = Input.mousePosition;
		if (Input.GetKey(KeyCode.Mouse0))
		{
			Vector3 vector = (mousePosition - m_startMousePosition) * num;
			Quaternion quaternion = Quaternion.AngleAxis(vector.x, Vector3.up);
			Quaternion quaternion2 = Quaternion.AngleAxis(vector.y, Vector3.left);
			// The left button accumulates pitch and yaw separately, and the right button adds roll
			// around the view axis.
			m_XQuad *= quaternion2;
			m_YQuad *= quaternion;
		}

		if (Input.GetKey(KeyCode.Mouse1))
		{
			Vector3 vector2 = (mousePosition - m_startMousePosition) * num;
			Quaternion quaternion3 = Quaternion.AngleAxis(vector2.x, Vector3.forward);
			m_ZQuat *= quaternion3;
		}

		// The yaw is applied outermost, then pitch, then roll, so pitch and roll follow the
		// current heading.
		m_cameraRotation = m_YQuad * m_XQuad * m_ZQuat;
		if (!UseRotationAcceleration)
		{
			m_startMousePosition = mousePosition;
		}

		base.transform.position = m_cameraPosition;
		base.transform.rotation = m_cameraRotation;
	}

	/// <summary>
	/// Takes the current transform as the starting pose and resets the accumulated rotations.
	/// </summary>
	public void OnEnable()
	{
		m_cameraPosition = base.transform.position;
		m_cameraRotation = base.transform.rotation;
		m_ZQuat = Quaternion.identity;
		m_YQuad = Quaternion.identity;
		m_XQuad = Quaternion.identity;
	}

	private void MoveCamera(KeyCode key, Vector3 axis, int operation, ref float speed)
	{
		if (Input.GetKey(key))
		{
			// The speed is used before it grows, so the first held frame moves nothing. The speed
			// is in units per frame and grows by Acceleration per real second: with 0.5, after 2
			// seconds each frame moves 1 unit along the rotated axis.
			axis *= speed;
			axis = m_cameraRotation * axis;
			m_cameraPosition += axis * operation;
			speed += Acceleration * m_deltaTime;
		}
		else
		{
			// Releasing a key drops its speed to zero, so the next press starts slow again.
			speed = 0f;
		}
	}
}
