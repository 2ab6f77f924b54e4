using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("LOD")]

public class LevelOfDetail : MonoBehaviour {
    /// <summary>
    /// Parallel to Distances: index 0 is the most detailed level. Distances[i] is the farthest
    /// distance at which level i is shown, and a value of 0 or less never shows it.
    /// </summary>
    public List<Transform> LodRoot = new List<Transform>(); 
    public List<float> Distances = new List<float>();
    
    public static Camera CameraMain = null;    
    public static Transform CameraTransform = null;
    public static bool Enabled = true;        // set to false to disable all LOD processing
    public static float DefaultFov = 60.0f;
    
    private float[] mDistances = null;             // squared distances with bounding box extents added
    private bool mInitFrame = true;
    private Bounds mBounds = new Bounds();
    private bool mIsStatic = false; 
    private List<List<Renderer>> mRenderers = null;
    private List<bool[]> mRendererStates = null;
    
    private static float sLastCameraFov = 0.0f;
    private static float sLodSensitivity = 1;      // compensate for camera fov

    public LevelOfDetail()
    {
    }
     
    /// <summary>
    /// Adds a lod root, keeping the list ordered by descending triangle count
    /// </summary>
    /// <param name="t"></param>
    public void AddLodRoot(Transform t)
    {
        /* check if this lod is valid and actually relevant */ 
        if (t == null || LodRoot.Contains(t)) { return; }
        List<Renderer> rs = GetRenderers(t);
        if (rs.Count == 0) 
        { 
            App.Core.Global.LogError("'" + t.gameObject.name + "' has no Renderers.", null); return; 
        }

        int triangles = GetTriangleCount(t);

        // Inserts before the first root with fewer triangles, keeping descending order; equal
        // counts go after the existing ones. A 0 distance is added only where Distances is short,
        // so the two lists stay aligned.
        int index;
        for (index = 0; index < LodRoot.Count; index++) 
        {
            if (GetTriangleCount(LodRoot[index]) < triangles) 
            {
                LodRoot.Insert(index, t);
                if (LodRoot.Count > Distances.Count) { Distances.Insert(index, 0.0f); }
                break;
            }
        }
        // A new root gets distance 0 and stays hidden until a distance is set and Refresh runs.
        if (index == LodRoot.Count) { LodRoot.Add(t); }
        if (index == Distances.Count) { Distances.Add(0.0f); }
    }

    /// <summary>
    /// Compute the distance from the camera to the bounds of the first lod level
    /// </summary>
    /// <param name="lod"></param>
    /// <param name="cameraTransform"></param>
    /// <returns></returns>
    public static float DistanceToLod(LevelOfDetail lod, Transform cameraTransform)
    {
        // Approximate distance to the bounds surface: center distance minus the half-diagonal.
        // With the center 10 away and extents (3,4,0), it returns 5. The result is negative inside
        // the bounds and NegativeInfinity when LodRoot[0] has no renderers.
        float maxDistanceCull = float.NegativeInfinity;
        
        List<Renderer> renderers = LevelOfDetail.GetRenderers(lod.LodRoot[0]);
        
        if (renderers.Count <= 0)
            return maxDistanceCull;

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Count; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
            
        maxDistanceCull = ((bounds.center - cameraTransform.position).magnitude - bounds.extents.magnitude);
        
        return maxDistanceCull;
    }

    /// <summary>
    /// square distance object (lowest LOD level includes bounding box) to camera
    /// </summary>
    /// <param name="cameraTransform"></param>
    public float GetDistanceSq(Transform cameraTransform)
    {
        // Static bounds come from Refresh. Non-static bounds need mRenderers[0] to be non-empty,
        // which LateUpdate checks first.
        if (mIsStatic) 
        {
            return (mBounds.center - cameraTransform.position).sqrMagnitude; 
        }
        else
        {
            // non-static objects may move, so the bounds are recomputed
            mBounds = mRenderers[0][0].bounds;
            for (int index = 1; index < mRenderers[0].Count; index++)
            {
                mBounds.Encapsulate(mRenderers[0][index].bounds);
            }
            return (mBounds.center - cameraTransform.position).sqrMagnitude;
        }
    }

    /// <summary> Returns a list of renderers from given transform, or empty list on invalid input. </summary>
    public static List<Renderer> GetRenderers(Transform t)
    {
        return t != null ? t.GetComponentsInChildren<Renderer>().ToList() : new List<Renderer>();
    }

    /// <summary>
    /// call this manually after changing inspector values in play mode
    /// </summary>
    public void Refresh()
    {
        // Distances stays in plain units while mDistances holds squared thresholds. If renderers
        // haven't been gathered yet, this returns before the squaring step.
        mDistances = Distances.ToArray();
        
        if (mRenderers == null || mRenderers.Count < 1) { return; }
        if (mRenderers[0].Count > 0)
        {
            mIsStatic = mRenderers[0][0].gameObject.isStatic;
            // check if all renderers share the same static flag
            foreach (var renderers in mRenderers) 
            { 
                foreach (Renderer r in renderers.Where(e => e.gameObject.isStatic != mIsStatic)) 
                { 
                    App.Core.Global.LogError(r.gameObject.name + " and " + mRenderers[0][0].gameObject.name + " have different Static flags", renderers[0].gameObject); 
                }
            }
            
            // reinitialize mBounds
            mBounds = mRenderers[0][0].bounds;
            for (int index = 1; index < mRenderers[0].Count; index++) { mBounds.Encapsulate(mRenderers[0][index].bounds); }
        }
        
        for (int index = 0; index < mDistances.Length; index++)
        {
            if (mDistances[index] > 0.0f)
            {
                // For example, distance 20 plus an extents magnitude of 5 gives 25, stored as 625
                // and compared with the squared center distance.
                mDistances[index] += mBounds.extents.magnitude;
                mDistances[index] = mDistances[index] * mDistances[index];
            }
        }
    }

    public void LateUpdate()
    {
        if (!Enabled || mRenderers == null || mRenderers.Count == 0 || mRenderers[0].Count == 0)
            return;
        
        // Checks mDistances, not Distances, so inspector edits count only after Refresh.
        if (mRenderers.Count != mDistances.Length)
        {
            App.Core.Global.LogError("Amount of Lods does not match amount of distances", base.gameObject);
            return;
        }
        
        // The camera is cached statically and shared by every LevelOfDetail instance.
        if (CameraMain == null)
        {
            CameraMain = Camera.main;
        }
        
        if (CameraTransform == null)
        {
            if (CameraMain != null)
            {
                CameraTransform = CameraMain.transform;
            }
            else
            {
                return;
            }
        }
        
        // Cached states are re-read from the renderers on the first frame and after OnDisable or
        // MarkStatesDirty, so external changes to enabled are picked up.
        if (mInitFrame)
        {
            CacheRenderersState();
        }
        
        // square distance object to camera
        float sqCameraObjectDistance = GetDistanceSq(CameraTransform);
        
        // Recomputed only when the FOV changes, and shared across instances. FOV 30 gives 0.5.
        // Since that scales the squared distance, it acts like about 0.71 on plain distance, so
        // detailed levels are kept farther out.
        if (sLastCameraFov != CameraMain.fieldOfView)
        {
            sLastCameraFov = CameraMain.fieldOfView;
            sLodSensitivity = sLastCameraFov / LevelOfDetail.DefaultFov;
        }
        
        sqCameraObjectDistance *= sLodSensitivity;
        
        int i = 0;
        // The first level whose threshold exceeds the distance is shown; earlier levels are
        // hidden. If none match, every level is hidden.
        for (; i < mDistances.Length; i++)
        {
            var visibleLevelRenderers = mRenderers[i];
            var visibleLevelRendererStates = mRendererStates[i];
            
            // get highest lod level to be shown
            if (sqCameraObjectDistance < mDistances[i])
            {
                // enable all renderers for this level
                for (int r = 0; r < visibleLevelRenderers.Count; r++)
                {
                    // Renderer.enabled is written only when the cached state differs, so the cache
                    // must match the real flags.
                    if (visibleLevelRendererStates[r] != true)
                    {
                        visibleLevelRenderers[r].enabled = true;
                        visibleLevelRendererStates[r] = true;
                    }
                }
                
                // Steps past the shown level so the loop below hides only the levels after it.
                ++i;
                break;
            }
            else
            {
                // disable all renderers for this level
                for (int r = 0; r < visibleLevelRenderers.Count; r++)
                {

                    if (visibleLevelRendererStates[r] != false)
                    {
                        visibleLevelRenderers[r].enabled = false;
                        visibleLevelRendererStates[r] = false;
                    }
                }
            }
        }

        // disable all remaining lod levels
        for (; i < mDistances.Length; i++)
        {
            var visibleLevelRenderers = mRenderers[i];
            var visibleLevelRendererStates = mRendererStates[i];
            
            for (int r = 0; r < visibleLevelRenderers.Count; r++)
            {
                if (visibleLevelRendererStates[r] != false)
                {
                    visibleLevelRenderers[r].enabled = false;
                    visibleLevelRendererStates[r] = false;
                }
            }
        }
    }

    public void OnDisable()
    {
        mInitFrame = true;
    }

    public void MarkStatesDirty()
    {
        mInitFrame = true;
    }

    /// <summary>
    /// Called automatically, use Refresh to update distances in play mode
    /// </summary>
    public void Start()
    {        
        // Renderers are gathered once here; Refresh does not pick up later LodRoot changes. Each
        // state array is sized to its level's renderer count.
        mRenderers = new List<List<Renderer>>();
        mRendererStates = new List<bool[]>();
        
        foreach (var lodroot in LodRoot)
        {
            var ren = LevelOfDetail.GetRenderers(lodroot);
            mRenderers.Add(ren);

            var states = new bool[ren.Count];
            mRendererStates.Add(states);
        }
        
        Refresh();
    }

    /// <summary>
    /// counts the amount of triangles in a given Lod transform
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    private int GetTriangleCount(Transform t)
    {
        List<Renderer> renderers = GetRenderers(t);
        //return 0 on invalid input
        if (renderers == null) { return 0;}

        int triangleCount = 0;
        foreach (Renderer r in renderers) 
        {
            UnityEngine.Mesh mesh = null;
            // check for skinned mesh renderer
            SkinnedMeshRenderer meshRender = r.gameObject.GetComponent<SkinnedMeshRenderer>(); 
            // A SkinnedMeshRenderer is checked before a MeshFilter.
            if (meshRender) 
            {
                mesh = meshRender.sharedMesh; 
            } 
            else 
            {
                // check for mesh filter
                MeshFilter meshFilter = r.gameObject.GetComponent<MeshFilter>(); 
                if (meshFilter) 
                {
                    mesh = meshFilter.sharedMesh; 
                }
            }
                
            if (mesh != null) 
            {
                // This is the index count, three per triangle. It is used only to compare roots,
                // so the factor does not change the order.
                triangleCount += mesh.triangles.Length;
            }
        }
        return triangleCount;
    }
    
    private void CacheRenderersState()
    {
        // Cleared first so the states are read only once until marked dirty again.
        mInitFrame = false;
        
        if (mRenderers == null) { return; }
        
        for (int i = 0; i < mRenderers.Count; i++)
        {
            var renderList = mRenderers[i];
            var boolList = mRendererStates[i];
            for (int rIndex = 0; rIndex < renderList.Count; rIndex++)
            {
                boolList[rIndex] = renderList[rIndex].enabled;
            }
        }
    }
}
