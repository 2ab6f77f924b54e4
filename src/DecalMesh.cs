/*
 * Merges many DecalBuffer objects into one world-space mesh each frame. LateUpdate checks for an
 * identity transform, then runs sortBatches, which advances fades and culls buffers by distance
 * and frustum. It also drops buffers that would exceed the vertex or index budget, and totals the
 * counts and attribute flags. combineMesh reads those fields to size its arrays, so the two calls
 * must run in that order. It copies each visible buffer in with offset indices and distance-faded
 * alpha, then replaces the mesh contents. The decal list persists across frames and is changed by
 * AddDecal, RemoveDecal, RemoveDecals and the culling pass.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using App.Core;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DecalMesh : MonoBehaviour {

    /// <summary>
    /// Hard cap: a visible decal that would push the total past this is removed from the list, not
    /// just hidden.
    /// </summary>
    public int MaxVertexCount = 1000;
    /// <summary>
    /// Compared as MaxTriangles * 3 indices.
    /// </summary>
    public int MaxTriangles = 1000;
    public float DecalCullDistance = 100f;
    /// <summary>
    /// Alpha falls from full at this distance to zero at DecalCullDistance.
    /// </summary>
    public float DecalFadeDistance = 80f;
    /// <summary>
    /// Fraction of either budget above which newly counted decals start fading. With 1000 vertices
    /// and 0.7, fading starts past 700.
    /// </summary>
    public float DecalRemovalFactor = 0.7f;

    private int vertexCount;
    /// <summary>
    /// Holds the index total for the frame, not the triangle total.
    /// </summary>
    private int triangleCount;

    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private Transform trans;

    /// <summary>
    /// Newest first because AddDecal inserts at the front. sortBatches counts in list order, so
    /// newer decals claim the budget before older ones. Null until the first AddDecal.
    /// </summary>
    private LinkedList<DecalBuffer> decals;

    private bool hasNormals = false;
    private bool hasColors = false;
    private bool hasUvs = false;
    private bool hasTangents = false;

    /// <summary>
    /// The field of view and its ratio to DefaultFov are static, so all DecalMesh instances share
    /// them. A 90 degree camera gives a multiplier of 1.5.
    /// </summary>
    public static float DefaultFov = 60f;
    private static float fieldOfView;
    private static float fovMultiplier = 1f;

    public void OnDestroy() {
        // Reading MeshFilter.mesh gives this object its own mesh instance. Unity does not free it
        // automatically, so it is destroyed here.
        Destroy(mesh);
    }

    public void Awake() {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        mesh = meshFilter.mesh;

        trans = GetComponent<Transform>();

        meshRenderer = GetComponent<MeshRenderer>();
    }

    public void AddDecal(DecalBuffer batch) {
        if(decals == null) decals = new LinkedList<DecalBuffer>();
        // Contains is a linear scan; adding the same buffer twice has no effect.
        if(!decals.Contains(batch)) decals.AddFirst(batch);
    }

    public void RemoveDecal(DecalBuffer batch) {
        decals.Remove(batch);
    }

    /// <summary>
    /// The next node is saved before removal because a removed node no longer links to the rest of
    /// the list.
    /// </summary>
    public void RemoveDecals(bool forced = false) {
        LinkedListNode<DecalBuffer> node = decals.First;
        while(node != null) {
            LinkedListNode<DecalBuffer> next = node.Next;
            if(forced || !node.Value.KeepAlive) {
                decals.Remove(node);
            }
            node = next;
        }
    }

    public void LateUpdate() {
        // With nothing to draw or the renderer disabled, the mesh is emptied so no old decals
        // remain visible.
        if(decals == null || decals.Count == 0 || !meshRenderer.enabled) {
            mesh.Clear();
            return;
        }

        // Decal vertices and bounds are treated as world positions and compared with the camera
        // position. Any offset, rotation or scale is therefore refused, and the mesh from the last
        // frame stays as it was.
        if(trans.position != Vector3.zero || trans.rotation != Quaternion.identity || trans.lossyScale != Vector3.one) {
            Global.LogError("'" + gameObject.name + "' must have identity transformation", gameObject);
            return;
        }

        Camera cam = Camera.main;
        if(cam == null) return;

        // The multiplier is recomputed only when the field of view changes.
        if(fieldOfView != cam.fieldOfView) {
            fieldOfView = cam.fieldOfView;
            fovMultiplier = fieldOfView / DefaultFov;
        }

        // Sets vertexCount, triangleCount and the has flags that combineMesh relies on.
        List<DecalBuffer> sortedBatches = sortBatches(cam);

        combineMesh(sortedBatches, cam.transform.position);
    }

    private List<DecalBuffer> sortBatches(Camera c) {
        Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(c);

        List<DecalBuffer> resBatches = new List<DecalBuffer>(decals.Count);

        // Totals and attribute flags are rebuilt from scratch every frame.
        this.vertexCount = 0;
        this.triangleCount = 0;

        hasColors = false;
        hasNormals = false;
        hasUvs = false;
        hasTangents = false;

        LinkedListNode<DecalBuffer> node = decals.First;
        float deltaTime = Time.deltaTime;

        while(node != null) {

            DecalBuffer decal = node.Value;

            // Fading runs on frame time, so the default FadeRemaining of 1 lasts one second. The
            // node's successor is saved before removal.
            if(decal.IsFading) {
                decal.FadeRemaining -= deltaTime;
                if(decal.FadeRemaining <= 0.0f) {
                    LinkedListNode<DecalBuffer> next = node.Next;
                    decals.Remove(node);
                    node = next;
                    continue;
                }
            }

            // Comparing squared distances avoids a square root. SqrDistance is zero when the
            // camera is inside the box.
            float cullRangeSqr = DecalCullDistance * DecalCullDistance;
            float distSqr = decal.BoundingBox.SqrDistance(c.transform.position);
            if(distSqr > cullRangeSqr) {
                // Out-of-range decals stay in the list and can be drawn again when the camera
                // comes closer.
                decal.IsInView = false;
                node = node.Next;
                continue;
            }

            if(GeometryUtility.TestPlanesAABB(frustumPlanes, decal.BoundingBox)) {
                int v = this.vertexCount + decal.VertexCount;
                int t = this.triangleCount + decal.IndexCount;
                // Example: 950 vertices already counted plus an 80-vertex decal gives 1030, which
                // is over 1000, so the decal is removed for good.
                if(v > MaxVertexCount || t > MaxTriangles * 3) {
                    LinkedListNode<DecalBuffer> next = node.Next;
                    decals.Remove(node);
                    node = next;
                    continue;
                }

                // The decal is still drawn this frame but begins fading from the next one.
                if(v > DecalRemovalFactor * MaxVertexCount || t > DecalRemovalFactor * MaxTriangles * 3f) {
                    decal.IsFading = true;
                }

                // process decal

                resBatches.Add(decal);
                decal.IsInView = true;

                this.vertexCount += decal.VertexCount;
                this.triangleCount += decal.IndexCount;

                // Flags are ORed: if any visible decal has a stream, the merged mesh gets it.
                // Decals without that stream are logged in combineMesh, and their slots stay zero.
                hasNormals |= decal.GetNormals() != null && decal.GetNormals().Length > 0;
                hasTangents |= decal.GetTangents() != null && decal.GetTangents().Length > 0;
                hasColors |= decal.GetColors() != null && decal.GetColors().Length > 0;
                hasUvs |= decal.GetUvs() != null && decal.GetUvs().Length > 0;
            }
            else {
                decal.IsInView = false;
            }

            node = node.Next;
        }

        return resBatches;
    }

    /// <summary>
    /// Merges the given buffers' boxes into mesh.bounds; an empty list leaves the bounds unchanged.
    /// </summary>
    public void UpdateBounds(List<DecalBuffer> resBatches) {
        if(resBatches.Count == 0) return;

        Bounds b = resBatches[0].BoundingBox;
        for(int i = 1; i < resBatches.Count; i++) {
            b.Encapsulate(resBatches[i].BoundingBox);
        }
        mesh.bounds = b;
    }

    private void combineMesh(IEnumerable<DecalBuffer> batches, Vector3 camPosition) {
        // Sized from the totals computed in sortBatches; indices uses the index total.
        Vector3[] vertices = new Vector3[vertexCount];
        int[] indices = new int[triangleCount];
        Vector3[] normals = hasNormals ? new Vector3[vertexCount] : null;
        Color32[] colors = hasColors ? new Color32[vertexCount] : null;
        Vector2[] uvs = hasUvs ? new Vector2[vertexCount] : null;
        Vector4[] tangents = hasTangents ? new Vector4[vertexCount] : null;

        int currentVertexOffset = 0;
        int currentIndicesOffset = 0;
        foreach(DecalBuffer b in batches) {
            // Uses the same budget test as sortBatches, measured against the running offsets.
            if(currentVertexOffset + b.VertexCount > MaxVertexCount || currentIndicesOffset + b.IndexCount > MaxTriangles * 3) {
                // skip decals that would overload the mesh
                continue;
            }

            // copy vertices array
            Array.Copy(b.GetVertices(), 0, vertices, currentVertexOffset, b.VertexCount);
            // copy indices array
            for(int i = 0; i < b.IndexCount; i++) {
                // Local indices are shifted by the vertices already placed: index 2 of a buffer
                // copied after 10 vertices becomes 12.
                indices[currentIndicesOffset + i] = b.GetTriangles()[i] + currentVertexOffset;
            }

            if(normals != null) {
                if(b.GetNormals() != null && b.GetNormals().Length > 0) {
                    Array.Copy(b.GetNormals(), 0, normals, currentVertexOffset, b.VertexCount);
                }
                else {
                    Global.LogError("Decal requires normals", null);
                }
            }

            if(tangents != null) {
                if(b.GetTangents() != null && b.GetTangents().Length > 0) {
                    Array.Copy(b.GetTangents(), 0, tangents, currentVertexOffset, b.VertexCount);
                }
                else {
                    Global.LogError("Decal requires tangents", null);
                }
            }

            if(colors != null) {
                if(b.GetColors() != null && b.GetColors().Length > 0) {
                    float alpha = 1f;

                    // calculate fluent fog between cull distance and fade distance
                    float fadeRangeSqr = DecalFadeDistance * DecalFadeDistance * fovMultiplier;
                    // Example with multiplier 1, fade 80 and cull 100: at distance 90, alpha = 1 -
                    // (8100 - 6400) / (10000 - 6400), about 0.53.
                    float distSqr = b.BoundingBox.SqrDistance(camPosition) * fovMultiplier;
                    if(distSqr > fadeRangeSqr) {
                        if(distSqr < fadeRangeSqr) {
                            Global.LogError("Decal fade distance must be smaller than Decal cull distance.", gameObject);
                        }

                        float cullRangeSqr = DecalCullDistance * DecalCullDistance * fovMultiplier;
                        alpha = distSqr - fadeRangeSqr;
                        alpha = 1f - alpha / (cullRangeSqr - fadeRangeSqr);
                    }

                    // Fading decals are dimmed further by their remaining fade time.
                    if(b.FadeRemaining != 1f) {
                        alpha *= b.FadeRemaining;
                    }

                    // When alpha is unchanged, the colors are block-copied instead of scaled one
                    // by one.
                    if(alpha == 1f) {
                        Array.Copy(b.GetColors(), 0, colors, currentVertexOffset, b.VertexCount);
                    }
                    else {
                        for(int i = 0; i < b.VertexCount; i++) {
                            Color32 c2 = b.GetColors()[i];
                            // The byte cast truncates: an alpha of 200 times 0.53 gives 106.
                            c2.a = (byte)(c2.a * alpha);
                            colors[currentVertexOffset + i] = c2;
                        }
                    }
                }
                else {
                    Global.LogError("Decal requires colors", null);
                }
            }

            if(uvs != null) {
                if(b.GetUvs() != null && b.GetUvs().Length > 0) {
                    Array.Copy(b.GetUvs(), 0, uvs, currentVertexOffset, b.VertexCount);
                }
                else {
                    Global.LogError("Decal requires UVs", null);
                }
            }

            currentVertexOffset += b.VertexCount;
            currentIndicesOffset += b.IndexCount;
        }

        // Clearing first and assigning triangles last keeps old indices from referring to vertices
        // that the new, possibly shorter, array lacks.
        mesh.Clear();
        mesh.vertices = vertices;
        if(hasNormals) mesh.normals = normals;
        if(hasColors) mesh.colors32 = colors;
        if(hasUvs) mesh.uv = uvs;
        if(hasTangents) mesh.tangents = tangents;
        mesh.triangles = indices;
    }
}
