/*
 * Turns a transform to look along its own forward axis, tilted by two sine waves of distance,
 * giving a swinging motion. The up tilt has amplitude 0.2; the sideways tilt runs at 0.3 times the
 * rate with a 0.5 phase.
 */
using System;
using Achievements;
using UnityEngine;

[ObfuscatorSkipFields]
[ObfuscatorSkipTypeName]
[ObfuscatorSkipProperties]
public class Pendulum
{
    private Transform transformRef = null;

    public Pendulum(Transform transfRef)
    {
        transformRef = transfRef;
    }

    public void Swing(float distance)
    {
        Matrix3x3 basisCoords = Matrix3x3.FromQuaternion(transformRef.rotation);

        Vec3 forward = basisCoords.GetAxis(2);
        Vec3 up = basisCoords.GetAxis(1);
        Vec3 right = basisCoords.GetAxis(0);

        Vec3 dir = forward + up * Mathf.Sin(distance) * 0.2f + right * Mathf.Sin(distance * 0.3f + 0.5f) * -0.2f;
        dir.Normalize();

        Quaternion q = Quaternion.identity;
        q.SetLookRotation(dir.ToVector3(), Vector3.up);
        transformRef.rotation = q;
    }
}
