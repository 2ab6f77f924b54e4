using UnityEngine;

// A spline's interpolator component: holds the nodes that a controller feeds it.
public abstract class SplineInterpolatorBase : MonoBehaviour {
    /// <summary>
    /// Every concrete interpolator must supply this; there is no default body.
    /// </summary>
    public abstract void Reset();
}
