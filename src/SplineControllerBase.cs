using UnityEngine;

// Moves an object along a spline through the child transforms of this object (the control points).
public abstract class SplineControllerBase : MonoBehaviour {
    public enum EOrientationMode {
        NODE,
        TANGENT
    }

    public enum EWrapMode {
        ONCE,
        LOOP
    }

    public GameObject ControlledObject;
    public float Speed = 1f;
    public EOrientationMode OrientationMode = EOrientationMode.NODE;
    public EWrapMode WrapMode = EWrapMode.ONCE;
    public bool AutoClose = false;
    public bool HideControlPoints = false;
    public int DrawSteps = 100;
    public bool ChangedChildsInEditor = false;

    protected Transform[] mChildArray;
    protected float mSplinePos;

    // the control points: this object's children in hierarchy order
    protected Transform[] CollectChildArray() {
        // One slot per direct child only, so grandchildren are no control points. Reordering
        // siblings in the hierarchy reorders the spline.
        Transform[] children = new Transform[transform.childCount];
        for (int i = 0; i < children.Length; i++) {
            children[i] = transform.GetChild(i);
        }
        return children;
    }
}
