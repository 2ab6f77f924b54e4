using UnityEngine;
using System;
using App.Configuration;
using App.Core;

/// <summary>
/// A decal mesh that grows into a long strip following a moving position.
/// </summary>
[ObfuscatorSkipTypeName]
[ObfuscatorSkipProperties]
[ObfuscatorSkipFields]
public class DecalStripe : DecalBuffer
{
    private float fadeInLength;
    private float trailWidth;
    private bool spawnToSkier = false;

    private float _maxBendAngle;
    private float _maxSegmentLength;
    private float _minSegmentLength;

    private float _uvbias;
    private float _uvscale = 1f;
    private float tMin = 0.5f;
    private float v = 0.5f;
    private bool blitTexture = true;

    public DecalStripe(int vc, int tc, float width, float minlen, float maxlen, float maxangle, float fadelen, bool spawnToSkier, bool debug = false, bool debugquads = false, bool debugtriangles = false, bool debugnormals = false, bool _blitTexture = true) : base(vc, tc, debug, debugquads, debugtriangles, debugnormals)
    {
        trailWidth = width; // the width of the strip
        _minSegmentLength = minlen; // the distance to travel before a new segment is added
        _maxSegmentLength = maxlen; // beyond this distance a new segment is always added
        _maxBendAngle = maxangle; // a bend sharper than this angle adds a new segment early
        fadeInLength = fadelen; // the distance over which the first segment fades in
        this.spawnToSkier = spawnToSkier;
        blitTexture = _blitTexture;
    }

    /// <summary>
    /// Determines if the strip is full, i.e. the buffers have no room for another segment.
    /// </summary>
    /// <returns> A bool indicitating if the strip is full or not</returns>
    public bool IsFull()
    {
        // A segment needs two more vertices and six more indices (two triangles), so the strip is
        // full when either buffer can't take that.
        return (VertexCount + 2 > GetVertices().Length) || (IndexCount + 6 > GetTriangles().Length);
    }

    /// <summary>
    /// Update the strip.
    /// </summary>
    /// <param name="pos">Position of the skier.</param>
    /// <param name="normal">Normal of the ground the skier is standing on</param>
    /// <param name="rot">Rotation of the skier.</param>
    public void Update(Vector3 pos, Vector3 normal, Quaternion rot)
    {
        normal.Normalize();

        Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);

        Vector3 right = matrix.GetColumn(0);

        float dot = Vector3.Dot(right, normal);
        // Removes the part of right that lies along the normal, so the strip lies in the ground
        // plane. Example: right (1,0,0), normal (0.6,0.8,0), dot 0.6, result (0.64,-0.48,0).
        right += normal * -dot;

        Update(pos, right, normal);
    }

    /// <summary>
    /// Updates the DecalStrip.
    /// </summary>
    /// <param name="pos">Position to update to.</param>
    /// <param name="right">Side-axis of the stripe.</param>
    /// <param name="normal">Normal of the surface the stripe lies on.</param>
    public void Update(Vector3 pos, Vector3 right, Vector3? normal = null)
    {
        if (IsFull())
        {
            Global.LogInfo("DecalStripe is full!!", null);
            return;
        }

        Vector3 upOffset = normal.HasValue ? normal.Value : Vector3.up;

        right.Normalize();
        // Half the width on each side, so the pair ends up trailWidth apart.
        right *= trailWidth * 0.5f;
        Vector4 tangent = new Vector4(right.x, right.y, right.z, 1);

        // Left-edge vertices sit at even indices, so testing pos - right compares like with like
        // in ShouldIAdd.
        var shouldadd = ShouldIAdd(pos - right);
        if (shouldadd)
        {
            if (blitTexture)
            {
                float step = 0f;
                if (VertexCount >= 4)
                {
                    // v grows by four per unit of distance from the left vertex of the older pair.
                    step = (pos - GetVertices()[VertexCount - 4]).magnitude * 4f;
                }
                v += step;
            }
            Color32 color = new Color32(255, 255, 255, 255);
            Vector2 uv0 = new Vector2(_uvbias, v);
            Vector2 uv1 = new Vector2(_uvscale, v);

            // The first two pairs are transparent, restart v at 0, and use tMin for their UVs.
            if (VertexCount < 4
                && !spawnToSkier)
            {// the very first vertices start invisible
                color = new Color32(255, 255, 255, 0);
                v = 0;
                uv0 = new Vector2(_uvbias, tMin);
                uv1 = new Vector2(_uvscale, tMin);
            }

            AddVertex(pos - right, upOffset, color, uv0);
            AddVertex(pos + right, upOffset, color, uv1);

            if (GetTangents() != null)
            {
                SetVertexTangent(VertexCount - 2, tangent);
                SetVertexTangent(VertexCount - 1, tangent);
            }


        }

        if(VertexCount < 4)
        {
            return;
        }

        // After an add, j is the previous pair and k the new one. Otherwise k is the live pair
        // being dragged along.
        int j = VertexCount - 4;
        int k = VertexCount - 2;
        // j and k refer to the two most recent vertex pairs.
        if (shouldadd)
        {
            // j, j+1 and k, k+1 form a quad, split into two triangles.
            AddTriangle(j + 1, j, k);
            AddTriangle(j + 1, k, k + 1);

        }
        else
        {// move the newest vertex pair to the current position
            if (VertexCount == 4
                && !spawnToSkier)
            {
                var delta = pos - GetVertices()[VertexCount - 4];
                // Example: fadeInLength 2 and a distance of 1 give alpha 127. The value is capped
                // at 255 once the length is reached.
                var alpha = (int)(delta.magnitude / fadeInLength * 255);
                alpha = Mathf.Min(alpha, 255);
                var fadeColor = new Color32(255, 255, 255, (byte)alpha); // the first segment fades in over its length

                SetVertex(k, pos - right, fadeColor);
                SetVertex(k + 1, pos + right, fadeColor);
            }
            else
            {
                SetVertexPosition(k, pos - right);
                SetVertexPosition(k + 1, pos + right);
            }

            // Without a supplied normal, the normals set by AddVertex are kept.
            if (normal.HasValue)
            {
                SetVertexNormal(k, upOffset);
                SetVertexNormal(k + 1, upOffset);

                if (GetTangents() != null)
                {
                    SetVertexTangent(k, tangent);
                    SetVertexTangent(k + 1, tangent);
                }
            }
        }
    }

    /// <summary>
    /// Detemines if the strip should add to its current point or not.
    /// </summary>
    /// <param name="point"> the proposed addition. (most recent skier position)</param>
    /// <returns>True if the point should be added; false if not.</returns>
    private bool ShouldIAdd(Vector3 point)
    {

        if (VertexCount < 4)

        { // until the first segment exists, we always add.
            // The first two calls always add, which creates the first segment.
            return true;
        }

        Vector3 delta = point - GetVertices()[VertexCount - 4];

        // This is checked before the minimum length, so the fading segment is closed at
        // fadeInLength even if that is shorter than _minSegmentLength.
        if (!spawnToSkier && VertexCount == 4 && delta.sqrMagnitude >= fadeInLength * fadeInLength)
        { // the fading first segment is complete.
            return true;
        }

        if (delta.sqrMagnitude < _minSegmentLength * _minSegmentLength)
        { // we haven't travelled far enough for a new segment
            return false;
        }

        if (delta.sqrMagnitude > _maxSegmentLength * _maxSegmentLength)
        { // the segment has grown too long
            return true;
        }


        var from = GetVertices()[VertexCount - 4];
        var to = GetVertices()[VertexCount - 2];
        // "to" is the live pair, which sits at the previous update's position, so this compares
        // the segment direction with the latest movement.
        if (Vector3.Angle(to - from, point - to) > _maxBendAngle)
        {// a sharp bend adds a vertex even if we haven't traveled far enough
            return true;
        }

        return false;
    }
}
