/*
 * Holds the geometry of one decal in fixed-capacity arrays that are filled in order and never
 * grow. AddVertex appends a position plus any optional attributes and widens the bounding box, and
 * AddTriangle appends three indices local to this buffer. The Set methods overwrite vertices that
 * were already added. DecalMesh reads the counts, the arrays, the box and the fade fields each
 * frame to cull, fade and merge buffers into one mesh. It also writes IsInView, IsFading and
 * FadeRemaining back. Overflow or a missing attribute stream is logged and the call is ignored.
 */
using App.Core;
using UnityEngine;

namespace App.Configuration {
    public class DecalBuffer {

        /// <summary>
        /// Starts at 1; DecalMesh subtracts frame time while IsFading is set, drops the buffer once
        /// this reaches zero or below, and scales vertex alpha by it.
        /// </summary>
        public float FadeRemaining = 1.0f;
        /// <summary>
        /// Number of filled vertex slots, which may be below the array length; only this many are
        /// copied into the combined mesh.
        /// </summary>
        public int VertexCount;
        /// <summary>
        /// Counts indices, not triangles: each AddTriangle adds 3.
        /// </summary>
        public int IndexCount;
        /// <summary>
        /// Only grows: positions are encapsulated as they are added or moved. DecalMesh tests it
        /// for cull distance and frustum visibility.
        /// </summary>
        public Bounds BoundingBox;
        /// <summary>
        /// DecalMesh.RemoveDecals keeps buffers with this set unless the call is forced.
        /// </summary>
        public bool KeepAlive;
        public bool IsInView;
        public bool IsFading;

        #region Vertex containers
        /// <summary>
        /// The getters return the backing arrays themselves, sized to capacity rather than to
        /// VertexCount or IndexCount.
        /// </summary>
        private Vector3[] vertices;
        public Vector3[] GetVertices() { return vertices; }

        private int[] indices;
        public int[] GetTriangles() { return indices; }

        private Vector3[] normals;
        public Vector3[] GetNormals() { return normals; }

        private Vector4[] tangents;
        public Vector4[] GetTangents() { return tangents; }

        private Color32[] colors;
        public Color32[] GetColors() { return colors; }

        private Vector2[] uvs;
        public Vector2[] GetUvs() { return uvs; }
        #endregion

        /// <summary>
        /// Example: (4, 2) gives 4 vertex slots and 6 index slots. Streams whose flag is false stay
        /// null, which is how AddVertex, CopyVertex and DecalMesh tell that an attribute is absent.
        /// </summary>
        public DecalBuffer(int vertexCount, int triangleCount, bool hasNormals = false, bool hasColors = false, bool hasUvs = false, bool hasTangents = false) {
            vertices = new Vector3[vertexCount];
            indices = new int[triangleCount * 3];
            if(hasNormals) normals = new Vector3[vertexCount];
            if(hasTangents) tangents = new Vector4[vertexCount];
            if(hasColors) colors = new Color32[vertexCount];
            if(hasUvs) uvs = new Vector2[vertexCount];
        }

        public void AddVertex(Vector3 position, Vector3? normal = null, Color32? color = null, Vector2? uv = null, Vector4? tangent = null) {
            // When full, the vertex is dropped and VertexCount stays unchanged.
            if(VertexCount >= vertices.Length) {
                Global.LogError("Decal vertex array is full!", null);
                return;
            }

            // set default position
            vertices[VertexCount] = position;
            // set optional data
            if(normal != null && normals != null) this.normals[VertexCount] = normal.Value;
            // As with normals, each attribute is written only if it is passed and this buffer has
            // that stream; otherwise the slot keeps its default zero value.
            if(tangent != null && tangents != null) this.tangents[VertexCount] = tangent.Value;
            if(color != null && colors != null) this.colors[VertexCount] = color.Value;
            if(uv != null && uvs != null) this.uvs[VertexCount] = uv.Value;

            // initialize bounds if this is first vertex
            if(VertexCount == 0) {
                // Start the box at the first position with zero size; encapsulating into a default
                // Bounds would also pull in the origin.
                BoundingBox = new Bounds(position, Vector3.zero);
            }
            BoundingBox.Encapsulate(position);

            // Incremented last, so the vertex just written has index VertexCount - 1, which is the
            // number AddTriangle must use for it.
            VertexCount++;
        }

        /// <summary>
        /// Copies vertex `index` from another buffer, taking each attribute only if the source has
        /// that stream. Attributes this buffer lacks are dropped by AddVertex. The index is checked
        /// only against the source's array lengths.
        /// </summary>
        public void CopyVertex(DecalBuffer source, int index) {
            Vector3? normal = null;
            if(source.GetNormals() != null) normal = source.GetNormals()[index];
            Vector4? tangent = null;
            if(source.GetTangents() != null) tangent = source.GetTangents()[index];
            Color32? color = null;
            if(source.GetColors() != null) color = source.GetColors()[index];
            Vector2? uv = null;
            if(source.GetUvs() != null) uv = source.GetUvs()[index];
            AddVertex(source.GetVertices()[index], normal, color, uv, tangent);
        }

        /// <summary>
        /// The old position stays inside the bounding box: moving a vertex from x = 0 to x = 5
        /// widens the box to cover both, and it never shrinks.
        /// </summary>
        public void SetVertexPosition(int i, Vector3 position) {
            if(i >= VertexCount) {
                Global.LogError("Trying to set position outside of bounds!", null); return;
            }
            BoundingBox.Encapsulate(position);
            vertices[i] = position;
        }

        /// <summary>
        /// Requires a color stream: without one, nothing is written, not even the position.
        /// </summary>
        public void SetVertex(int i, Vector3 position, Color32 color, Vector2? uv = null) {
            if(i >= VertexCount || colors == null) {
                Global.LogError("No vertex or trying to set vertex outside of bounds!", null); return;
            }
            BoundingBox.Encapsulate(position);
            vertices[i] = position;
            if(colors != null) this.colors[i] = color;
            if(uv != null && uvs != null) this.uvs[i] = uv.Value;
        }
        public void SetVertexColor(int i, Color32 color) {
            if(i >= VertexCount || colors == null) {
                Global.LogError("No colors or trying to set color outside of bounds!", null); return;
            }
            this.colors[i] = color;
        }

        public void SetVertexNormal(int i, Vector3 normal) {
            if(i >= VertexCount || normals == null) {
                Global.LogError("No normals or trying to set normal outside of bounds!", null); return;
            }
            this.normals[i] = normal;
        }

        public void SetVertexTangent(int i, Vector4 tangent) {
            if(i >= VertexCount || tangents == null) {
                Global.LogError("No tangents or trying to set tangent outside of bounds!", null); return;
            }
            this.tangents[i] = tangent;
        }

        /// <summary>
        /// The capacity check comes before any write, so a triangle is stored whole or not at all.
        /// Indices are stored as given; DecalMesh adds the buffer's vertex offset when merging.
        /// </summary>
        public void AddTriangle(int a, int b, int c) {
            if(IndexCount + 3 > indices.Length) {
                Global.LogError("Decal index array is full!", null);
                return;
            }
            indices[IndexCount++] = a;
            indices[IndexCount++] = b;
            indices[IndexCount++] = c;
        }
    }
}
