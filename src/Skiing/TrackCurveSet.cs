/*
 * Holds one spline curve per lane of a track, read from a prebuilt asset or, in the editor only,
 * built from scene objects and then saved. LoadOrBuild tries the asset first. In the editor it
 * then builds curves from lane-indexed scene objects, stopping at the first missing index, and
 * writes them to a file whether or not any were found. PhysicFlagSet takes one lane per curve in
 * this list, so the curve count fixes the lane count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ProtoBuf;
using System.IO;
using App.Core;

namespace Skiing {
	public class TrackCurveSet {
		/// <summary>
		/// LoadFromAsset replaces this list with the deserialized one, or with a new empty list
		/// after a failed read, so BuildCurves starts again at index 0.
		/// </summary>
		public List<AppConfig.FinishCurve> curves = new List<AppConfig.FinishCurve>();
		private string trackName;

		public TrackCurveSet(string track) {
			trackName = track;
		}

		public bool LoadOrBuild() {
			bool loaded = this.LoadFromAsset();

			if (!loaded) {
				if (!Application.isEditor) {
					Global.LogError("track curve deserialization failed!", null);
					return false;
				}

				loaded = this.BuildCurves();

				if (Application.isEditor) {
					this.SaveToFile();
				}
			}

			return loaded;
		}

		/// <summary>
		/// Uses the TrackCurve object for the index or, failing that, the trackCurve_spline object;
		/// returns null when neither exists or the object has no DSplineController.
		/// </summary>
		private AppConfig.FinishCurve LoadCurve(int index) {
			GameObject curveObject = RacePhysicsManager.FindSceneObjectForLane("TrackCurve", index);

			if (curveObject == null) {
				curveObject = RacePhysicsManager.FindSceneObjectForLane("trackCurve_spline", index);
				if (curveObject == null) {
					return null;
				}
			}

			DSplineController controller = curveObject.GetComponent<DSplineController>();

			if (controller == null) {
				Global.LogError("could not find spline controller on track curve " + curveObject.name, null);
				return null;
			}

			// Start is called here, before the FinishCurve is built from the controller.
			controller.Start();

			AppConfig.FinishCurve curve = new AppConfig.FinishCurve(controller, 1F, false, true);

			// The scene object is removed once its curve is built; Unity defers Destroy to the end
			// of the frame.
			GameObject.Destroy(curveObject);

			return curve;
		}

		private bool BuildCurves() {
			// Indices must be contiguous: curve objects for lanes 0, 1 and 3 give only two curves,
			// because the search stops at 2.
			while (true) {
				AppConfig.FinishCurve curve = this.LoadCurve(this.curves.Count);

				if (curve == null) {
					break;
				}

				Global.LogCategoryInfo(LogCat.PHYSICS, "track curve " + this.curves.Count + " length= " + curve.b(), null);
				this.curves.Add(curve);
			}

			if (this.curves.Count == 0) {
				Global.LogError("no TrackCurves found", null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// An asset that holds an empty list still counts as success, which leaves the track with
		/// zero curves.
		/// </summary>
		private bool LoadFromAsset() {
			double startTime = Global.RealtimeSeconds();
			bool success = false;
			string path = "Physic/" + this.trackName + "/PhysicTrackCurves.bytes";
			TextAsset asset = AssetBundleManager.LoadAssetForOwner(null, path) as TextAsset;
			double assetTime = Global.RealtimeSeconds();

			if (asset != null) {
				using (MemoryStream stream = new MemoryStream(asset.bytes)) {
					try {
						this.curves = Serializer.Deserialize<List<AppConfig.FinishCurve>>(stream);
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
						this.curves = null;
					}
					// Deserialization errors are caught above, so the stream is always closed
					// here.
					stream.Close();
				}

				if (this.curves != null) {
					double endTime = Global.RealtimeSeconds();

					success = true;
					Global.LogCategoryMessage(LogCat.PHYSICS, "track curve loading done, path=" + path + ", count=" + this.curves.Count);
					Global.LogCategoryInfo(LogCat.PHYSICS, "Load Times: ", null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "GetAsset = " + (assetTime - startTime), null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "Deserialize = " + (endTime - assetTime), null);
				} else {
					Global.LogCategoryMessage(LogCat.PHYSICS, "track curve loading failed.");
					this.curves = new List<AppConfig.FinishCurve>();
				}

				Resources.UnloadAsset(asset);
			} else {
				Global.LogCategoryMessage(LogCat.PHYSICS, "track curve asset not found.");
			}
			return success;
		}

		/// <summary>
		/// In the editor this also runs after a failed build, and then writes the empty list.
		/// </summary>
		private void SaveToFile() {
			Global.LogCategoryMessage(LogCat.PHYSICS, "serializing track curve ...");

			using (FileStream stream = new System.IO.FileStream("Assets/Physic/" + this.trackName + "/PhysicTrackCurves.bytes", FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
				if (this.curves != null) {
					try {
						Serializer.Serialize(stream, this.curves);
						Global.LogCategoryMessage(LogCat.PHYSICS, "serialized track curve");
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
					}
				}

				stream.Close();
			}
		}
	}
}
