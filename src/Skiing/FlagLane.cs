/*
 * Turns one lane's flag meshes into gate crossings and, optionally, static collision boxes at each
 * gate's ends. BuildSegments finds the lane's flag root in the scene, gives each flag a position
 * on the lane's spline, pairs flags that are neighbours along the spline, and orders each pair by
 * which side of the spline its first flag is on. CreateSegmentBodies then puts two boxes per gate,
 * set on the ground by a downward raycast, into bodies. RegisterBodies hands those bodies to the
 * physics manager, so it only has an effect after CreateSegmentBodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using App.Core;

namespace Skiing {
	public class FlagLane {
		public List<Http.BodyBase> bodies = new List<Http.BodyBase>();
		/// <summary>
		/// Stays null until BuildSegments runs or PhysicFlagSet assigns deserialized segments;
		/// CreateSegmentBodies does nothing while it is null.
		/// </summary>
		public List<RaceControls.GateCrossing> segments;
		public int laneIndex;
		/// <summary>
		/// One group info object is shared by every body this lane creates.
		/// </summary>
		protected Http.PhysicsGroupInfo bodyMaterial = new Http.PhysicsGroupInfo(1, 0.85F);
		/// <summary>
		/// Must be set before BuildSegments, which samples it for every flag; PhysicFlagSet sets it
		/// from the initializer when it creates the lane.
		/// </summary>
		public AppConfig.FinishCurve spline;
		private Http.PhysicsManager physics;

		public FlagLane(Http.PhysicsManager physicsManager, int index) {
			this.physics = physicsManager;
			this.laneIndex = index;
		}

		public void RegisterBodies() {
			foreach (Http.BodyBase body in this.bodies) {
				this.physics.AddObject(body);
			}
		}

		/// <summary>
		/// Returns false only when neither flag root is found; otherwise it rebuilds segments from
		/// scratch and returns true.
		/// </summary>
		public bool BuildSegments() {
			GameObject root = RacePhysicsManager.FindSceneObjectForLane("Flags", this.laneIndex);

			if (root == null) {
				root = RacePhysicsManager.FindSceneObjectForLane("flag_prefabs", laneIndex);
				if (root == null) {
					Global.LogError("Flags" + this.laneIndex + " not found.", null);
					return false;
				}
			}

			segments = new List<RaceControls.GateCrossing>();

			List<GameObject> flagObjects = new List<GameObject>();
			List<LevelOfDetail> lods = root.GetComponentsInChildren<LevelOfDetail>().ToList();

			// When level-of-detail components exist, only the first entry of each LodRoot is used,
			// so each flag is counted once and not once per detail level.
			if (lods.Count > 0) {
				foreach (LevelOfDetail lod in lods) {
					if (lod.LodRoot.Count > 0) {
						SkinnedMeshRenderer skinned = (lod.LodRoot[0].gameObject.GetComponent<SkinnedMeshRenderer>());
						if (skinned != null) {
							flagObjects.Add((skinned.gameObject));
						} else {
							MeshFilter meshFilter = (lod.LodRoot[0].gameObject.GetComponent<MeshFilter>());
							flagObjects.Add(meshFilter.gameObject);
						}
					}
				}
			} else {
				// Without level-of-detail components, every MeshFilter under the root counts as
				// one flag.
				List<Component> components = new List<Component>(root.GetComponentsInChildren(typeof(MeshFilter)));
				flagObjects = components.ConvertAll<GameObject>(GetGameObject);
			}

			flagObjects.Sort(CompareByName);
			List<float> positions = new List<float>();
			Dictionary<float, Achievements.Vec3> centers = new Dictionary<float, Achievements.Vec3>();

			Global.LogCategoryInfo(LogCat.PHYSICS, "Flag count: " + flagObjects.Count, null);

			foreach (GameObject flag in flagObjects) {
				Achievements.Vec3 origin = new Achievements.Vec3(flag.transform.position);
				Achievements.Vec3 center;
				MeshFilter filter = flag.transform.GetComponent<MeshFilter>();

				if (filter != null) {
					// The mesh bounds centre is in local space; adding the transform position
					// below moves it to the world without applying rotation or scale.
					center = new Achievements.Vec3(filter.sharedMesh.bounds.center);
				} else {
					SkinnedMeshRenderer skinnedRenderer = flag.transform.GetComponent<SkinnedMeshRenderer>();
					center = new Achievements.Vec3(skinnedRenderer.sharedMesh.bounds.center);
				}

				center += origin;
				Achievements.Vec3 samplePoint = center;

				Global.LogCategoryInfo(LogCat.PHYSICS, flag.name + " get spline pos at " + samplePoint, null);

				float splinePos = this.spline.a(samplePoint, false);

				positions.Add(splinePos);
				// Spline positions are the dictionary keys, so a flag with the same position as an
				// earlier one replaces that flag's centre.
				centers[splinePos] = center;
			}

			positions.Sort();

			int gateIndex = 0;

			// Sorted positions are paired as neighbours: flags at 10, 12, 30 and 31 give gate 0
			// from (10, 12) and gate 1 from (30, 31).
			for (int i = 0; i < positions.Count; i += 2) {
				float first = positions[i];
				float second = positions[i + 1];

				Achievements.Vec3 firstCenter = centers[first];
				Achievements.Vec3 secondCenter = centers[second];

				float middle = (first + second) / 2F;

				// The pair's midpoint, such as 11 for (10, 12), is divided by spline.b() before it
				// is passed to spline.B and spline.A.
				middle /= spline.b();
				Achievements.Vec3 point = spline.B(middle);
				Achievements.Vec3 tangent;
				(this.spline).A(out tangent, middle);
				// (tangent.Z, -tangent.X) is perpendicular to the tangent in the XZ plane, so the
				// line runs across the lane at the gate.
				Achievements.Point2 normal = new Achievements.Point2(tangent.Z, -tangent.X);

				Line2D line = new Line2D(normal, new Achievements.Point2(point.X, point.Z));
				float side = line.A(new Achievements.Point2(firstCenter.X, firstCenter.Z));
				// The sign of line.A for the first centre picks the order, so every gate gets its
				// two centres in the same order with respect to the line.
				RaceControls.GateCrossing gate = (side < 0F ? new RaceControls.GateCrossing(gateIndex, firstCenter, secondCenter) : new RaceControls.GateCrossing(gateIndex, secondCenter, firstCenter));

				// Width holds the mean spline position of the pair, not a distance between the
				// flags.
				gate.Width = ((first + second) / 2F);
				segments.Add(gate);
				gateIndex++;
			}

			return true;
		}

		/// <summary>
		/// Adds two bodies per gate; calling it twice adds a second set to bodies.
		/// </summary>
		public void CreateSegmentBodies() {
			Http.Shape shape = this.physics.Shapes.GetBoxShape(new Achievements.Vec3(0.42F, 0.54F, 0.84F));

			if (this.segments == null) {
				return;
			}

			foreach (RaceControls.GateCrossing gate in segments) {
				Achievements.Vec3 start = gate.Start();
				Achievements.Vec3 end = gate.End();
				Achievements.Vec3 direction = end - start;
				Achievements.Vec3 up = Achievements.Vec3.ahp;
				direction -= direction.a(up) * up;
				direction.Normalize();
				Achievements.Vec3 side = direction.A(up);
				// The basis is built from the flattened gate direction, up and their cross vector,
				// so both boxes of a gate share one rotation.
				Matrix3 rotation = new Matrix3(direction, up, side, true);
				float offset = 0.22F;

				// Both ends are pushed 0.22 outward: a gate from x=0 to x=10 along X gives boxes
				// at x=-0.22 and x=10.22.
				start -= direction * offset;
				end += direction * offset;
				// The ground is sampled back at the flag's own position, 0.42 to the side, and the
				// result plus 0.2 is passed to start.A with index 1.
				start.A(1, this.GetGroundHeight(start + 0.42F * side + offset * direction) + 0.2F);
				end.A(1, this.GetGroundHeight(end + 0.42F * side - offset * direction) + 0.2F);

				Http.BodyBase left = this.physics.CreateObject(shape, true, false);

				left.interpolator.a(start, rotation.ToRotation());
				left.SetGroup(this.bodyMaterial);
				// Mask 15 is also given to obstacle bodies in PhysicTrackBuilder.
				left.ExcludeMask = 15L;
				left.RestoreState();
				bodies.Add(left);

				Http.BodyBase right = this.physics.CreateObject(shape, true, false);

				right.interpolator.a(end, rotation.ToRotation());
				right.SetGroup(bodyMaterial);
				right.ExcludeMask = 15L;
				right.RestoreState();
				bodies.Add(right);
			}
		}

		/// <summary>
		/// Casts straight down from Y=5000 to Y=-5000 at the given X and Z, so ground outside that
		/// range is not found.
		/// </summary>
		private float GetGroundHeight(Achievements.Vec3 position) {
			Http.PhysicsHitInfo hit;
			Achievements.Vec3 from = position;

			from.Y = 5000F;

			Achievements.Vec3 to = from;

			to.Y = -to.Y;

			bool hasHit = this.physics.Raycast(out hit, from, to, true);

			if (hasHit) {
				return hit.Point.Y;
			}

			// A miss is logged and gives height 0, so the box is then placed at 0.2.
			Global.LogError("no hit.", null);
			return 0F;
		}

		private static GameObject GetGameObject(Component component) {
			return component.gameObject;
		}

		private static int CompareByName(GameObject first, GameObject second) {
			return first.name.CompareTo(second.name);
		}
	}
}
