/*
 * Shape factory built on ShapeCache. Box, capsule, cylinder and sphere shapes are looked up by
 * size, and on a miss they are created and stored, so equal sizes share one shape instance across
 * bodies. Scaled, mesh and convex-mesh requests build a new shape on each call and are not cached.
 * Compound and triangle-grid results are returned unbuilt, and PhysicsBody builds them the first
 * time it uses them.
 */
using UnityEngine;

namespace Http
{
    public class ShapeFactory : ShapeCache
    {
        public ShapeFactory() : base()
        {

        }

        public override Shape GetBoxShape(Achievements.Vec3 size)
        {
            // A box request on a miss creates a PointShape, whose SetPoint makes the engine box.
            Shape cachedShape = this.FindBoxShape(ref size);
            if (cachedShape != null)
            {
                return cachedShape;
            }
            PointShape pointShape = new PointShape();
            pointShape.SetPoint(size);
            this.BoxShapes.Add(size, pointShape);
            return pointShape;
        }

        public override Shape GetCapsuleShape(float radius, float height)
        {
            // The key holds radius and height, so two requests for radius 1 and height 2 share one
            // shape, while radius 1 and height 3 gets its own.
            ShapeCache.CapsuleKey key;
            key.Radius = radius;
            key.Height = height;
            Shape cachedShape = this.FindCapsuleShape(ref key);
            if (cachedShape != null)
            {
                return cachedShape;
            }
            CapsuleShape capsuleShape = new CapsuleShape();
            capsuleShape.SetCapsuleSize(key.Radius, key.Height);
            this.CapsuleShapes.Add(key, capsuleShape);
            return capsuleShape;
        }

        /// <summary>
        /// Wraps the shape as the only child of a new compound with the given offset and rotation;
        /// the child must already have its engine shape.
        /// </summary>
        public override Shape GetScaledShape(Shape shape, Achievements.Vec3 position, Achievements.Quat rotation)
        {
            CompoundShape compoundShape = new CompoundShape();
            compoundShape.AddChild(shape, position, rotation);
            return compoundShape;
        }

        /// <summary>
        /// If the mesh is null or empty, the hull gets no engine shape, and a body made from it
        /// gets no engine body.
        /// </summary>
        public override Shape GetMeshShape(Mesh mesh, Transform transform)
        {
            ConvexHullShape hullShape = new ConvexHullShape();
            hullShape.SetFromMesh(mesh, transform);
            return hullShape;
        }

        public override Shape GetCylinderShape(float radius, float height)
        {
            ShapeCache.CylinderKey key;
            key.Radius = radius;
            key.Height = height;
            Shape cachedShape = this.FindCylinderShape(ref key);
            if (cachedShape != null)
            {
                return cachedShape;
            }
            CylinderShape cylinderShape = new CylinderShape();
            cylinderShape.SetCylinderSize(key.Radius, key.Height);
            this.CylinderShapes.Add(key, cylinderShape);
            return cylinderShape;
        }

        public override Shape GetSphereShape(float radius)
        {
            Shape cachedShape = this.FindSphereShape(ref radius);
            if (cachedShape != null)
            {
                return cachedShape;
            }
            SphereShape sphereShape = new SphereShape();
            sphereShape.SetRadius(radius);
            this.SphereShapes.Add(radius, sphereShape);
            return sphereShape;
        }

        /// <summary>
        /// Returns a triangle-mesh grid holding one mesh; more meshes can be added with AddMesh
        /// before a body is created from it.
        /// </summary>
        public override Shape GetConvexMeshShape(Mesh mesh, Transform transform)
        {
            TriangleMeshGridShape gridShape = new TriangleMeshGridShape();
            gridShape.AddMesh(mesh, transform);
            return gridShape;
        }
    }
}
