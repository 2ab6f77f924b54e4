/*
 * Triangle-mesh collider that gathers vertices and triangles from one or more Unity meshes. Build
 * then turns them into an engine triangle grid, or an octree when the grid is off, and stores it
 * in NativeShape. AddMesh may be called several times; each call appends to the arrays and shifts
 * the new triangles' indices past the existing vertices. Build drops the arrays afterwards, so all
 * meshes must be added before Build, which PhysicsBody runs when NativeShape is still null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geometry;
using App.Core;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1005)]
    public class TriangleMeshGridShape : ColliderShape, ITriangleMeshGridShape
    {
        /// <summary>
        /// Cell size passed to the engine grid; it is serialized and defaults to 5.
        /// </summary>
        [ProtoMember(1)]
        public float GridBoxSize = 5f;

        private Geometry.Octree.TriangleIndices[] triangles;

        private Geometry.Vector32[] vertices;

        private bool useGrid = true;

        public TriangleMeshGridShape() : base()
        {

        }

        /// <summary>
        /// Returns false and changes nothing when the mesh is null or destroyed, or has no vertices
        /// or no triangles.
        /// </summary>
        public bool AddMesh(Mesh mesh, Transform transform)
        {
            if (mesh && mesh.vertices.Length > 0 && mesh.triangles.Length > 0)
            {
                // The arrays grow by copying into a new array sized old plus new; vertexOffset is
                // where this mesh's vertices start.
                int vertexOffset = (this.vertices != null) ? this.vertices.Length : 0;
                Geometry.Vector32[] newVertices = new Geometry.Vector32[vertexOffset + mesh.vertices.Length];
                if (this.vertices != null)
                {
                    this.vertices.CopyTo(newVertices, 0);
                }
                this.vertices = newVertices;
                int vertexIndex = 0;
                Vector3[] meshVertices = mesh.vertices;
                for (int i = 0; i < meshVertices.Length; i++)
                {
                    Vector3 vertex = meshVertices[i];
                    Vector3 worldVertex = vertex;
                    // Converts local to world: scale by lossyScale, then rotate, then translate.
                    // With no transform the raw vertex is kept.
                    if (transform != null)
                    {
                        worldVertex.Scale(transform.lossyScale);
                        worldVertex = transform.rotation * worldVertex;
                        worldVertex += transform.position;
                    }
                    Geometry.Vector32 point = TypeConverter.ToInternalVector(worldVertex);
                    this.vertices[vertexOffset + vertexIndex] = point;
                    vertexIndex++;
                }
                int[] meshTriangles = mesh.triangles;
                int triangleOffset = (this.triangles != null) ? this.triangles.Length : 0;
                Geometry.Octree.TriangleIndices[] newTriangles = new Geometry.Octree.TriangleIndices[triangleOffset + (meshTriangles.Length / 3)];
                if (this.triangles != null)
                {
                    this.triangles.CopyTo(newTriangles, 0);
                }
                this.triangles = newTriangles;
                for (int index = 0; index < meshTriangles.Length; index += 3)
                {
                    // Indices are shifted by vertexOffset, and the second and third are swapped,
                    // which reverses the winding. With 4 earlier vertices, the mesh triangle
                    // (0,1,2) becomes (4,6,5).
                    Geometry.Octree.TriangleIndices triangle = new Geometry.Octree.TriangleIndices(meshTriangles[index] + vertexOffset, meshTriangles[index + 2] + vertexOffset, meshTriangles[index + 1] + vertexOffset);
                    this.triangles[triangleOffset + index / 3] = triangle;
                }
                return true;
            }
            return false;
        }

        public void Build()
        {
            // Needs at least one successful AddMesh since construction or since the last Build,
            // because the arrays are read here and then set to null.
            if (!this.useGrid)
            {
                Global.LogCategoryInfo(LogCat.PHYSICS, "Warning: using normal JOctree instead of JGrid -> could lead to problems on big meshes.", null);
                List<Geometry.Vector32> vertexList = new List<Geometry.Vector32>(this.vertices);
                List<Geometry.Octree.TriangleIndices> triangleList = new List<Geometry.Octree.TriangleIndices>(this.triangles);
                Geometry.Octree octree = new Geometry.Octree(vertexList, triangleList);
                this.NativeShape = new Results.TriangleMeshCollisionShape(octree);
            }
            else
            {
                Global.LogCategoryInfo(LogCat.PHYSICS, "Finalized TriangleMeshGrid, vertices: " + this.vertices.Length + " triangles: " + this.triangles.Length, null);
                Geometry.TriangleGrid grid = new Geometry.TriangleGrid(this.vertices, this.triangles, this.GridBoxSize);
                this.NativeShape = new Results.CollisionShape(grid);
            }
            // Dropping the arrays releases the mesh data once the engine shape has been built from
            // it, and a later AddMesh starts from empty.
            this.vertices = null;
            this.triangles = null;
        }
    }
}
