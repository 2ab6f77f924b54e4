/*
 * Convex hull collider built from a Unity mesh's vertices, each optionally moved by a transform,
 * and handed to the engine hull shape.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Core;
using ProtoBuf;

namespace Http
{
    [ProtoContract, IdForParent(1002)]
    public class ConvexHullShape : ColliderShape, IConvexHullShape
    {
        public ConvexHullShape() : base()
        {

        }

        /// <summary>
        /// Returns false and leaves NativeShape unchanged when the mesh is null or destroyed
        /// (Unity's implicit bool) or has no vertices.
        /// </summary>
        public bool SetFromMesh(Mesh mesh, Transform transform)
        {
            if (mesh && mesh.vertices.Length > 0)
            {
                List<Geometry.Vector32> points = new List<Geometry.Vector32>();
                // Unity returns a new array on each vertices access, so the array is read once
                // before the loop.
                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    Vector3 vertex = vertices[i];
                    Vector3 worldVertex = vertex;
                    // The vertex is offset by the local position, then scaled by the root's local
                    // scale, then offset by the world position, in that order; with no transform
                    // the raw mesh vertex is used.
                    if (transform != null)
                    {
                        worldVertex += transform.localPosition;
                        worldVertex.Scale(transform.root.localScale);
                        worldVertex += transform.position;
                    }
                    Geometry.Vector32 point = TypeConverter.ToInternalVector(worldVertex);
                    points.Add(point);
                }
                this.NativeShape = new Results.ConvexHullCollisionShape(points);
                return true;
            }
            return false;
        }

    }
}
