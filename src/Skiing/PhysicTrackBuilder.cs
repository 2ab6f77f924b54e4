/*
 * Builds the track and obstacle collision of a track as grid-based triangle mesh bodies, from a
 * prebuilt asset or from scene meshes. The constructor makes sure the Track object has a
 * TrackSetup, filling a new one from objects found by fixed names. LoadOrCreate tries the asset
 * and can fall back to CreateFromScene, which merges all meshes of each category into one shape
 * and, in the editor, writes the shapes to a file before creating bodies. Both paths end in
 * CreateObjects, which fills objectsByGroup with bodies keyed by category name. RegisterObjects
 * and SetGhost then act on those groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ProtoBuf;
using System.IO;
using App.Core;

namespace Skiing {
	public class PhysicTrackBuilder {
		public const string ObstacleObjectName = "obstacleColl";
		public const string TrackObjectName = "trackColl";
		private const string LowTrackObjectName = "trackColl_low";
		/// <summary>
		/// Keys are the shape group names, such as trackColl or obstacleColl, from the asset or
		/// scene; each list holds the bodies created for that group.
		/// </summary>
		public Dictionary<string, List<Http.BodyBase>> objectsByGroup = new Dictionary<string, List<Http.BodyBase>>();
		public TrackSetup Setup;
		private Http.PhysicsManager physics;
		private string trackName;
		/// <summary>
		/// Obstacle material; track bodies get the separate trackMaterial below.
		/// </summary>
		protected Http.PhysicsGroupInfo collisionMaterial = new Http.PhysicsGroupInfo(1, 0.85F);
		protected Http.PhysicsGroupInfo trackMaterial = new Http.PhysicsGroupInfo(0, 0.85F);

		public PhysicTrackBuilder(Http.PhysicsManager physicsManager, string track) {
			physics = physicsManager;
			trackName = track;
			Global.LogCategoryInfo(LogCat.PHYSICS, "PhysicTrack: find TrackSetup", null);

			// GameObject.Find only sees active objects, so the Track object must be active when
			// the builder is constructed.
			GameObject trackObject = GameObject.Find("Track");

			this.Setup = (trackObject.GetComponent<TrackSetup>());
			// An existing TrackSetup is used as it is; the name lookups below only fill a newly
			// added one.
			if (this.Setup == null) {
				Global.LogCategoryMessage(LogCat.PHYSICS, "PhysicTrack: create TrackSetup");

				this.Setup = (trackObject.AddComponent<TrackSetup>());

				GameObject trackCollision = GameObject.Find(TrackObjectName);

				if (trackCollision != null) {
					this.Setup.TrackCollision.Add(trackCollision);
				}

				GameObject lowTrackCollision = GameObject.Find(LowTrackObjectName);

				if (lowTrackCollision != null) {
					// The low-detail track object goes into TrackCollisionUnity, which the mesh
					// collection in this class does not read.
					this.Setup.TrackCollisionUnity.Add(lowTrackCollision);
				}

				GameObject obstacleCollision = GameObject.Find(ObstacleObjectName);

				if (obstacleCollision != null) {
					this.Setup.ObstacleCollision.Add(obstacleCollision);
				}
			}
		}

		public void RegisterObjects() {
			foreach (KeyValuePair<string, List<Http.BodyBase>> group in objectsByGroup) {
				foreach (Http.BodyBase body in group.Value) {
					physics.AddObject(body);
				}
			}
		}

		/// <summary>
		/// A failed load builds from the scene whenever createIfMissing is set, also in player
		/// builds after logging an error, and then reports true.
		/// </summary>
		public bool LoadOrCreate(bool createIfMissing) {
			bool loaded = this.LoadFromAsset();

			if (!loaded && createIfMissing) {
				if (!Application.isEditor) {
					Global.LogError("physic deserialization failed!", null);
				}
				this.CreateFromScene();
				return true;
			}

			return loaded;
		}

		/// <summary>
		/// Looks up the group by exact key and passes ghost to SetCollidable for every body in it.
		/// </summary>
		public void SetGhost(string name, bool ghost) {
			if (!objectsByGroup.ContainsKey(name)) {
				Global.LogError("PhysicTrack.SetGhost: PhysicObject not found: " + name, null);
				return;
			}

			for (int i = 0; i < objectsByGroup[name].Count; i++) {
				objectsByGroup[name][i].SetCollidable(ghost);
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a key that is already present, so this fills objectsByGroup
		/// only once per builder.
		/// </summary>
		private void CreateObjects(Dictionary<string, List<Results.CollisionShape>> shapesByGroup) {
			if (shapesByGroup != null && shapesByGroup.Count > 0) {
				foreach (KeyValuePair<string, List<Results.CollisionShape>> group in shapesByGroup) {
					List<Http.BodyBase> groupBodies = new List<Http.BodyBase>();

					foreach (Results.CollisionShape shape in group.Value) {
						Http.TriangleMeshGridShape gridShape = new Http.TriangleMeshGridShape() {
							NativeShape = shape
						};

						Http.BodyBase body = this.physics.CreateObject(gridShape, true, false);

						// Only the two known group names get a material; bodies in any other group
						// keep whatever the physics manager gives them.
						if (group.Key == TrackObjectName) {
							body.SetGroup(this.trackMaterial);
						} else if (group.Key == ObstacleObjectName) {
							body.SetGroup(this.collisionMaterial);
							// Obstacle bodies share mask 15 with the flag boxes in FlagLane.
							body.ExcludeMask = 15L;
						}

						groupBodies.Add(body);
					}

					objectsByGroup.Add(group.Key, groupBodies);
				}
			} else {
				Global.LogCategoryMessage(LogCat.PHYSICS, "physic creation failed.");
			}
		}

		/// <summary>
		/// Callers must pass at least one filter; the first one creates the shape and the others
		/// are added to it, so one combined shape covers all meshes.
		/// </summary>
		private Results.CollisionShape BuildShape(List<MeshFilter> meshFilters) {
			Http.TriangleMeshGridShape gridShape = this.physics.Shapes.GetConvexMeshShape(meshFilters[0].sharedMesh, meshFilters[0].transform) as Http.TriangleMeshGridShape;

			// If the manager does not return a grid shape, the result is null and callers log and
			// stop.
			if (gridShape != null) {
				for (int i = 1; i < meshFilters.Count;  i++) {
					gridShape.AddMesh(meshFilters[i].sharedMesh, meshFilters[i].transform);
				}

				// The grid cell size of 4 is set before Build, which uses it.
				gridShape.GridBoxSize = 4F;
				gridShape.Build();

				Results.CollisionShape shape = gridShape.NativeShape as Results.CollisionShape;

				return shape;
			}
			return null;
		}

		/// <summary>
		/// Track collision is required: without it nothing is saved or created. Obstacle collision
		/// is optional and missing obstacles only log an error.
		/// </summary>
		private void CreateFromScene() {
			double startTime = Global.RealtimeSeconds();
			Dictionary<string, List<Results.CollisionShape>> shapes = new Dictionary<string, List<Results.CollisionShape>>();

			// Track collision
			if (this.Setup.TrackCollision.Count <= 0) {
				Global.LogError("TrackSetup.TrackCollision is empty!", null);
				return;
			}

			List<MeshFilter> filters = new List<MeshFilter>();

			foreach (GameObject collisionObject in this.Setup.TrackCollision) {
				MeshFilter filter = collisionObject.GetComponent<MeshFilter>();

				if (filter != null) {
					filters.Add(filter);
				}

				// In Unity, GetComponentsInChildren also returns components on the object itself,
				// so this collects the object's own mesh and all meshes below it.
				filters.AddRange(collisionObject.GetComponentsInChildren<MeshFilter>());
			}

			if (filters.Count <= 0) {
				Global.LogError("Mesh not found!", null);
				return;
			}

			foreach (MeshFilter filter in filters) {
				Global.LogCategoryMessage(LogCat.PHYSICS, filter.name);
			}

			Results.CollisionShape trackShape = this.BuildShape(filters);

			if (trackShape == null) {
				Global.LogError("shape not found!", null);
				return;
			}

			if (!shapes.ContainsKey(TrackObjectName)) {
				shapes.Add(TrackObjectName, new List<Results.CollisionShape>());
			}

			shapes[TrackObjectName].Add(trackShape);

			// Obstacle collision
			if ((this.Setup.ObstacleCollision.Count <= 0)) {
				Global.LogError("TrackSetup.ObstacleCollision is empty!", null);
			} else {
				// The filter list is reused for obstacles, so it is cleared to keep track meshes
				// out of the obstacle shape.
				filters.Clear();

				foreach (GameObject obstacle in this.Setup.ObstacleCollision) {
					if (obstacle == null) {
						continue;
					}

					MeshFilter obstacleFilter = obstacle.GetComponent<MeshFilter>();

					if (obstacleFilter != null) {
						filters.Add(obstacleFilter);
					}

					filters.AddRange(obstacle.GetComponentsInChildren<MeshFilter>());
				}

				if (filters.Count <= 0) {
					Global.LogError("Mesh not found!", null);
				} else {
					foreach (MeshFilter filter in filters) {
						Global.LogCategoryMessage(LogCat.PHYSICS, filter.name);
					}

					Results.CollisionShape obstacleShape = this.BuildShape(filters);

					if (obstacleShape == null) {
						Global.LogError("shape not found!", null);
						// A failed obstacle shape stops the whole build, so even the track shape
						// built above is neither saved nor turned into bodies.
						return;
					}

					shapes.Add(ObstacleObjectName, new List<Results.CollisionShape> {
						obstacleShape
					});
				}
			}

			double createTime = Global.RealtimeSeconds();

			// Shapes are saved before bodies are created, so the file holds exactly what
			// CreateObjects receives.
			if (Application.isEditor) {
				this.SaveToFile(shapes);
			}
			double saveTime = Global.RealtimeSeconds();

			this.CreateObjects(shapes);

			Global.LogCategoryInfo(LogCat.PHYSICS, "Create Times: ", null);
			Global.LogCategoryInfo(LogCat.PHYSICS, "Create = " + (createTime - startTime), null);
			if (Application.isEditor) {
				Global.LogCategoryInfo(LogCat.PHYSICS, "Save = " + (saveTime - createTime), null);
			}
		}

		/// <summary>
		/// Bodies are created here on success; an empty or unreadable shape dictionary counts as
		/// failure and creates nothing.
		/// </summary>
		private bool LoadFromAsset() {
			double startTime = Global.RealtimeSeconds();
			bool success = false;
			TextAsset asset = AssetBundleManager.LoadAssetForOwner(null, "Physic/" + this.trackName + "/PhysicTrack.bytes") as TextAsset;
			double assetTime = Global.RealtimeSeconds();

			if (asset != null) {
				Dictionary<string, List<Results.CollisionShape>> shapes = null;

				using (MemoryStream stream = new MemoryStream(asset.bytes)) {
					try {
						shapes = Serializer.Deserialize<Dictionary<string, List<Results.CollisionShape>>>(stream);
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
					}
					stream.Close();
				}

				if (shapes != null && shapes.Count > 0) {
					double deserializeTime = Global.RealtimeSeconds();

					success = true;
					Global.LogCategoryMessage(LogCat.PHYSICS, "physic loading done: " + shapes.Count);
					this.CreateObjects(shapes);
					double createTime = Global.RealtimeSeconds();

					Global.LogCategoryInfo(LogCat.PHYSICS, "Load Times: ", null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "GetAsset = " + (assetTime - startTime), null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "Deserialize = " + (deserializeTime - assetTime), null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "CreateObject = " + (createTime - deserializeTime), null);
				} else {
					Global.LogCategoryMessage(LogCat.PHYSICS, "physic loading failed.");
				}

				// The asset is unloaded after reading, whether or not its contents were accepted.
				Resources.UnloadAsset(asset);
			} else {
				Global.LogCategoryMessage(LogCat.PHYSICS, "physic asset not found.");
			}
			return success;
		}

		private void SaveToFile(Dictionary<string, List<Results.CollisionShape>> shapes) {
			Global.LogCategoryMessage(LogCat.PHYSICS, "serializing physic ...");

			// The track folder is created first, so writing works for a track that has never been
			// saved.
			if (!Directory.Exists("Assets/Physic/" + trackName)) {
				Directory.CreateDirectory("Assets/Physic/" + trackName);
			}

			using (FileStream stream = new System.IO.FileStream("Assets/Physic/" + trackName + "/PhysicTrack.bytes", FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
				// With no shapes the file is still created or truncated, and left empty.
				if (shapes.Count > 0) {
					try {
						Serializer.Serialize(stream, shapes);
						Global.LogCategoryMessage(LogCat.PHYSICS, "serialized " + shapes.Count);
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
					}
				}

				stream.Close();
			}
		}
	}
}
