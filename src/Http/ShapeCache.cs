/*
 * Converts Unity colliders into body descriptions and shares collision shapes between them.
 * CreateFromCollider bakes the GameObject's world scale into the shape dimensions and the collider
 * centre, then asks the abstract Get*Shape methods for a shape. The protected Find*Shape helpers
 * round a key in place and return any cached entry, leaving creation and storage to subclasses.
 * The counters record how many lookups each shape kind received.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Http
{
	public abstract class ShapeCache
	{
		protected Dictionary<Achievements.Vec3, Shape> BoxShapes = new Dictionary<Achievements.Vec3, Shape>();
		protected Dictionary<CapsuleKey, Shape> CapsuleShapes = new Dictionary<CapsuleKey, Shape>();
		protected Dictionary<float, Shape> SphereShapes = new Dictionary<float, Shape>();
		protected Dictionary<CylinderKey, Shape> CylinderShapes = new Dictionary<CylinderKey, Shape>();

		/// <summary>
		/// Decimal places used when rounding keys; 0 turns rounding off, and values outside 0 to 15
		/// make System.Math.Round throw.
		/// </summary>
		public int RoundingDigits = 5;
		/// <summary>
		/// These counters rise on every Find call, hit or miss, so GetStatistics reports lookups
		/// rather than cache hits.
		/// </summary>
		protected int BoxReturns = 0;
		protected int CapsuleReturns = 0;
		protected int SphereReturns = 0;
		protected int CylinderReturns = 0;

		public string GetStatistics()
		{
			string text = "BoxShapes: " + this.BoxShapes.Count + " cached, " + this.BoxReturns + " returned" +
				"\nCapsuleShape: " + this.CapsuleShapes.Count + " cached, " + this.CapsuleReturns + " returned" +
				"\nSphereShape: " + this.SphereShapes.Count + " cached, " + this.SphereReturns + " returned" +
				"\nCylinderShape: " + this.CylinderShapes.Count + " cached, " + this.CylinderReturns + " returned";
			return text;
		}

		public BodyDescription CreateFromCollider(Collider collider)
		{
			if (collider == null)
			{
				return null;
			}
			// An enabled collider only draws a warning; the conversion still goes ahead.
			if (collider.enabled)
			{
				App.Core.Global.LogCategoryWarning(LogCat.PHYSICS, collider.GetType() + " on " + collider.gameObject.name + " is enabled (i.e. in use by PhysX)", collider.gameObject);
			}
			Transform transform = collider.gameObject.transform;
			Achievements.Vec3 scale = new Achievements.Vec3( transform.lossyScale );
			Achievements.Vec3 position = new Achievements.Vec3( transform.position );
			Achievements.Quat rotation = new Achievements.Quat( transform.rotation );
			Achievements.Matrix3x3 basis = Achievements.Matrix3x3.FromQuaternion( rotation );
			// Mass stays 0 when the GameObject has no Rigidbody.
			float mass = 0f;
			Rigidbody rigidbody = collider.gameObject.GetComponent<Rigidbody>();
			if ( rigidbody != null )
			{
				mass = rigidbody.mass;
			}
			BoxCollider boxCollider = collider as BoxCollider;
			if ( boxCollider != null )
			{
				Achievements.Vec3 size = new Achievements.Vec3();
				// Each axis of the box size takes its own lossyScale: size (1,2,1) at scale
				// (2,1,1) becomes (2,2,1).
				size.X = boxCollider.size.x * scale.X;
				size.Y = boxCollider.size.y * scale.Y;
				size.Z = boxCollider.size.z * scale.Z;
				Achievements.Vec3 boxCenter = new Achievements.Vec3( boxCollider.center );
				// The local centre, scaled per axis, is rebuilt as a weighted sum of basis.A(0),
				// basis.A(1) and basis.A(2), taken from the rotation.
				boxCenter = basis.A( 0 ) * boxCenter.X * scale.X + basis.A( 1 ) * boxCenter.Y * scale.Y + basis.A( 2 ) * boxCenter.Z * scale.Z;
				Shape boxShape = this.GetBoxShape( size );
				return new BodyDescription( boxShape, position, rotation, boxCenter, mass );
			}
			CapsuleCollider capsuleCollider = collider as CapsuleCollider;
			if ( capsuleCollider != null )
			{
				// A direction of 1 is Unity's Y axis; any other direction only warns, and the
				// shape below is still sized as if it ran along Y.
				if ( capsuleCollider.direction != 1 )
				{
					App.Core.Global.LogWarning( "Capsule Collider on " + collider.gameObject.name + " does not have Y-Axis direction!", collider.gameObject );
				}
				float height = capsuleCollider.height * scale.Y;
				// The radius uses the larger of the X and Z scales; the Y scale goes only into the
				// height.
				float radius = capsuleCollider.radius * Mathf.Max( scale.X, scale.Z );
				// The cylinder part excludes both caps: height 2 with radius 0.5 gives 1, while
				// height 0.8 gives -0.2, which is clamped to 0.
				float cylinderHeight = height - 2f * radius;
				cylinderHeight = ( ( cylinderHeight >= 0f ) ? cylinderHeight : 0f );
				Shape capsuleShape = this.GetCapsuleShape( cylinderHeight, radius );
				Achievements.Vec3 capsuleCenter = new Achievements.Vec3( capsuleCollider.center );
				capsuleCenter = basis.A( 0 ) * capsuleCenter.X * scale.X + basis.A( 1 ) * capsuleCenter.Y * scale.Y + basis.A( 2 ) * capsuleCenter.Z * scale.Z;
				return new BodyDescription( capsuleShape, position, rotation, capsuleCenter, mass );
			}
			else
			{
				SphereCollider sphereCollider = collider as SphereCollider;
				if ( sphereCollider != null )
				{
					// Spheres use the largest of the three scales for both radius and centre, so
					// radius 0.5 at scale (1,3,2) becomes 1.5.
					float maxScale = Mathf.Max( Mathf.Max( scale.X, scale.Y ), scale.Z );
					Shape sphereShape = this.GetSphereShape( sphereCollider.radius * maxScale );
					Achievements.Vec3 sphereCenter = new Achievements.Vec3( sphereCollider.center );
					sphereCenter = basis.A( 0 ) * sphereCenter.X * maxScale + basis.A( 1 ) * sphereCenter.Y * maxScale + basis.A( 2 ) * sphereCenter.Z * maxScale;
					return new BodyDescription( sphereShape, position, rotation, sphereCenter, mass );
				}
				// Any other collider type, such as MeshCollider, logs an error and falls through
				// to return null.
				App.Core.Global.LogError( collider.GetType() + " on " + collider.gameObject.name + " not supported!", collider.gameObject );
            }
            return null;
		}

		public abstract Shape GetBoxShape(Achievements.Vec3 size);

		protected Shape FindBoxShape(ref Achievements.Vec3 size)
		{
			this.BoxReturns++;
			if ( this.RoundingDigits != 0 )
			{
				// Rounding goes through the ref parameter, so the caller gets back the rounded
				// size and can store a new shape under the same key later lookups will produce; at
				// five digits, 1.0000049 becomes 1.
				size.X = (float)System.Math.Round( (double)size.X, this.RoundingDigits );
				size.Y = (float)System.Math.Round( (double)size.Y, this.RoundingDigits );
				size.Z = (float)System.Math.Round( (double)size.Z, this.RoundingDigits );
			}
			Shape result;
			// On a miss TryGetValue leaves result null, and the caller receives that null.
			this.BoxShapes.TryGetValue( size, out result );
			return result;
		}

		public abstract Shape GetCapsuleShape(float height, float radius);

		protected Shape FindCapsuleShape(ref CapsuleKey key)
		{
			this.CapsuleReturns++;
			if ( this.RoundingDigits != 0 )
			{
				key.Radius = (float)System.Math.Round( (double)key.Radius, this.RoundingDigits );
				key.Height = (float)System.Math.Round( (double)key.Height, this.RoundingDigits );
			}
			Shape result;
			this.CapsuleShapes.TryGetValue( key, out result );
			return result;
		}

		protected Shape FindCylinderShape(ref CylinderKey key)
		{
			this.CylinderReturns++;
			if ( this.RoundingDigits != 0 )
			{
				key.Radius = (float)System.Math.Round( (double)key.Radius, this.RoundingDigits );
				key.Height = (float)System.Math.Round( (double)key.Height, this.RoundingDigits );
			}
			Shape result;
			this.CylinderShapes.TryGetValue( key, out result );
			return result;
		}

		public abstract Shape GetCylinderShape(float height, float radius);

		public abstract Shape GetScaledShape(Shape baseShape, Achievements.Vec3 offset, Achievements.Quat rotation);

		public abstract Shape GetSphereShape(float radius);

		protected Shape FindSphereShape(ref float radius)
		{
			this.SphereReturns++;
			if ( this.RoundingDigits != 0 )
			{
				radius = (float)System.Math.Round( (double)radius, this.RoundingDigits );
			}
			Shape result;
			this.SphereShapes.TryGetValue( radius, out result );
			return result;
		}

		public abstract Shape GetMeshShape(Mesh mesh, Transform transform);

		public abstract Shape GetConvexMeshShape(Mesh mesh, Transform transform);

		/// <summary>
		/// Value structs used as dictionary keys; default struct equality compares both fields, so
		/// two capsules share a shape only when height and radius are equal after rounding.
		/// </summary>
		protected struct CapsuleKey
		{
			public float Height;
			public float Radius;
		}

		protected struct CylinderKey
		{
			public float Height;
			public float Radius;
		}
	}
}
