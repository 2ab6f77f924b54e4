/*
 * First-person camera that sits on the target, offset back by FirstPersonOffset. Without a path
 * override, UpdateCamera and Apply push the target's pose into defaultPath. With one, Tick turns
 * defaultPath's rotation toward the override's, adds speed-based random jitter and lifts the
 * position by 0.3. ApplyTransform, run on Reset, also copies defaultPath to the transform unless
 * paused.
 */
using System;
using Achievements;
using UnityEngine;

[AddComponentMenu("Camera-Control/First Person Cam")]
public class FirstPersonCam : TargetCameraBase
{
    /// <summary>
    ///     1st Person Cam - follows the target, with a jitter derived from the velocity of the target.
    /// </summary>
    ///
    private bool isFirstPersonFlying;

    public bool IsJitterActive;
    /// <summary>
    /// Total width in degrees of the random jitter at a speed of 40; the width scales linearly with
    /// speed above 10.
    /// </summary>
    public float FirstPersionJitter = .5f;
    public float FirstPersonDamping = 6;

    public Vector3 FirstPersonOffset = new Vector3(0, 0, 0.3f);

    public bool IsFirstPersonFlying
    {
        get
        {
            return isFirstPersonFlying;
        }
        set
        {
            isFirstPersonFlying = value;
        }
    }

    protected override void UpdateCamera(float deltaTime)
    {
        if (!Target || Pause)
        {
            return;
        }

        //Instantly set the camera on the target
        Apply(Target.position, Target.rotation);
    }

    public override void Reset()
    {
        base.Reset();
        ApplyTransform();
    }

    public override void Tick(float deltaTime)
    {
        if (pathIsNull)
        {
            return;
        }

        Vector3 interPos = pathOverride.GetPosition().ToVector3();
        Quaternion idealRotation = pathOverride.GetRotation().ToQuaternion();
        Quaternion currentRotation = defaultPath.GetRotation().ToQuaternion();
        // With the default damping of 6 and a 0.02 second frame, this moves 12 percent of the way
        // toward the override rotation.
        currentRotation = Quaternion.Slerp(currentRotation, idealRotation, FirstPersonDamping * deltaTime);
        interPos -= currentRotation * FirstPersonOffset;
        //no extra jitter when in first person flying
        if (!IsFirstPersonFlying && IsJitterActive)
        {
            // Example: speed 25 gives (25 - 10) / 30 = 0.5, a jitter width of 0.25 with the
            // default FirstPersionJitter, so x and y each change by up to 0.125 degrees either
            // way. At speed 10 or below there is no jitter.
            float magnituteOfJitter = TargetVelocity.magnitude - 10;
            if (magnituteOfJitter < 0)
            {
                magnituteOfJitter = 0;
            }
            else
            {
                magnituteOfJitter /= 30f;
            }
            float localJitter = FirstPersionJitter * magnituteOfJitter;

            //X Axis
            float rnd_z_angle_jitter = UnityEngine.Random.value * localJitter - localJitter * .5f;
            //Y Axis
            float rnd_y_angle_jitter = UnityEngine.Random.value * localJitter - localJitter * .5f;

            Vector3 finalEulerAngles = currentRotation.eulerAngles;

            finalEulerAngles.x += rnd_z_angle_jitter;
            finalEulerAngles.y += rnd_y_angle_jitter;

            currentRotation.eulerAngles = finalEulerAngles;
        }
        interPos.y += 0.3f;

        defaultPath.CorrectTo(new Vec3(interPos), new Quat(currentRotation));
    }

    /// <summary>
    /// Takes the pose from the target, or from pathOverride when a path exists, sends it through
    /// Apply, and unless paused copies defaultPath's pose straight to the transform.
    /// </summary>
    protected virtual void ApplyTransform()
    {
        if (!Target)
        {
            return;
        }

        Vector3 tempWorldPosition;
        Quaternion tempWorldRotation;
        if (pathIsNull)
        {
            //Instantly set the camera on the target
            tempWorldPosition = Target.position;
            tempWorldRotation = Target.rotation;
        }
        else
        {
            tempWorldPosition = pathOverride.GetPosition().ToVector3();
            tempWorldRotation = pathOverride.GetRotation().ToQuaternion();
        }

        Apply(tempWorldPosition, tempWorldRotation);

        if (Pause == false)
        {
            cachedTransform.position = defaultPath.GetPosition().ToVector3();
            cachedTransform.rotation = defaultPath.GetRotation().ToQuaternion();
        }
    }

    private void Apply(Vector3 pos, Quaternion rot)
    {
        Vector3 tempCamPosition = pos;
        Quaternion tempCamRotation = rot;

        //Offset position behind based on target direction
        tempCamPosition -= tempCamRotation * FirstPersonOffset;

        // Position and rotation are handed to defaultPath as two separate corrections.
        defaultPath.CorrectToPos(new Vec3(tempCamPosition));
        defaultPath.CorrectTo(new Quat(tempCamRotation));
    }
}
