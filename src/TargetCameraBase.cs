/*
 * Base for a camera that follows Target. LateUpdate calls UpdateCamera with either a one-off delta
 * set through SetDeltaOverride or the frame's delta, but only while no path override is set.
 * ApplyTransform and ApplyTransformAt copy a pose from defaultPath onto the cached transform,
 * which Start fills, so Start must run before they are called.
 */
using Achievements;
using UnityEngine;

[AddComponentMenu("Camera-Control/Target Camera Base")]
[ObfuscatorSkipMonoBehaviourAttribute]
public class TargetCameraBase : MonoBehaviour {
    public bool Pause;
    public Transform Target;
    public Vector3 TargetDirection;
    public Vector3 TargetVelocity;

    protected float pendingDelta;
    protected CameraTransition pathOverride;
    protected Transform cachedTransform;
    protected bool hasPendingDelta;
    protected CameraTransition defaultPath = new CameraTransition(true);
    protected bool pathIsNull = true;

    /// <summary>
    /// The override is used by the next LateUpdate that reaches UpdateCamera, after which normal
    /// frame deltas resume.
    /// </summary>
    public void SetDeltaOverride(float fixedSmoothTimeStep) {
        pendingDelta = fixedSmoothTimeStep;
        hasPendingDelta = true;
    }

    protected virtual void UpdateCamera(float fixedSmoothTimeStep) {
        // Unity's object test treats a destroyed Target as missing.
        if (!Target || Pause) {
            return;
        }
    }

    public virtual void ApplyTransform() {
        if (!Target || Pause) {
            return;
        }

        cachedTransform.position = defaultPath.GetPosition().ToVector3();
        cachedTransform.rotation = defaultPath.GetOrientation().ToQuaternion();
    }

    public virtual void LateUpdate() {
        if (!pathIsNull) { return; }
        this.UpdateCamera(hasPendingDelta ? pendingDelta : Time.deltaTime);
        hasPendingDelta = false;
    }

    public virtual void ApplyTransformAt(float t) {
        if (!Target || Pause || pathIsNull) { return; }

        cachedTransform.position = defaultPath.GetPosition(t).ToVector3();
        cachedTransform.rotation = defaultPath.GetOrientation(t).ToQuaternion();
    }

    public virtual void Reset() {
    }

    public virtual void SetPath(CameraTransition path) {
        pathOverride = path;
        // A non-null path also triggers Reset; passing null brings back the per-frame updates in
        // LateUpdate.
        pathIsNull = (path == null);

        if (!pathIsNull) {
            Reset();
        }
    }

    public virtual void Start() {
        cachedTransform = transform;
    }

    public virtual void Tick(float deltaTime) {
    }
}
