/*
 * Owns one FlagLane for each track curve and gets their gate segments either from a prebuilt track
 * asset or, only in the editor, by scanning the scene. Load tries the asset first. If that fails
 * in a player build it gives up, while in the editor it builds every lane from the scene and
 * writes the result to a file for later loads. Collision bodies are created only when the
 * constructor asked for them and loading succeeded. RegisterBodies is meant to run after Load,
 * because before that the lanes hold no bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ProtoBuf;
using System.IO;
using App.Core;

namespace Skiing {
	public class PhysicFlagSet {
		public List<FlagLane> lanes = new List<FlagLane>();
		private string trackName;
		private bool createBodies;

		/// <summary>
		/// Lane i gets curves[i] as its spline and index i, so lane order matches curve order.
		/// </summary>
		public PhysicFlagSet(Http.PhysicsManager physics, string track, List<AppConfig.FinishCurve> curves, bool withBodies) {
			for (int i = 0; i < curves.Count(); i++) {
				lanes.Add(new FlagLane(physics, i) {
					spline = curves[i]
				});
			}

			trackName = track;
			createBodies = withBodies;
		}

		public void RegisterBodies() {
			foreach (FlagLane lane in lanes) {
				lane.RegisterBodies();
			}
		}

		public bool Load() {
			bool loaded = this.LoadFromAsset();

			// Outside the editor a missing or mismatched asset is final: the scene is never
			// scanned.
			if (!loaded) {
				if (!Application.isEditor) {
					Global.LogError("flag deserialization failed!", null);
					return false;
				}

				loaded = true;

				// Every lane is tried even after one fails, but a single failure makes Load return
				// false.
				foreach (FlagLane lane in lanes) {
					if (!lane.BuildSegments()) {
						loaded = false;
					}
				}
				
				// The file is written even if some lanes failed, so it can hold lanes whose
				// segments are null.
				if (Application.isEditor) {
					this.SaveToFile();
				}
			}

			// Bodies are created only after segments exist, whether they came from the asset or
			// from the scene.
			if (loaded && createBodies) {
				foreach (FlagLane lane in lanes) {
					lane.CreateSegmentBodies();
				}
			}

			return loaded;
		}

		/// <summary>
		/// On success it sets each lane's segments from the asset; otherwise it leaves lanes
		/// untouched and returns false.
		/// </summary>
		private bool LoadFromAsset() {
			double startTime = Global.RealtimeSeconds();
			bool success = false;
			string path = "Physic/" + this.trackName + "/PhysicFlags.bytes";
			TextAsset asset = AssetBundleManager.LoadAssetForOwner(null, path) as TextAsset;
			double assetTime = Global.RealtimeSeconds();

			if (asset != null) {
				List<LaneRecord> records = null;

				using (MemoryStream stream = new MemoryStream(asset.bytes)) {
					try {
						records = Serializer.Deserialize<List<LaneRecord>>(stream);
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
					}

					stream.Close();
				}

				// The asset is only used when it has exactly one record per lane; records are
				// matched to lanes by position.
				if (records != null && records.Count == this.lanes.Count) {
					for (int i = 0; i < records.Count; i++) {
						this.lanes[i].segments = records[i].Segments;
					}

					double endTime = Global.RealtimeSeconds();

					success = true;

					Global.LogCategoryMessage(LogCat.PHYSICS, "flag loading done: lanes=" + this.lanes.Count);

					foreach (FlagLane lane in this.lanes) {
						Global.LogCategoryInfo(LogCat.PHYSICS, "lane " + lane.laneIndex + ", count " + ((lane.segments == null) ? 0 : lane.segments.Count), null);
					}

					Global.LogCategoryInfo(LogCat.PHYSICS, "Load Times: ", null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "GetAsset = " + (assetTime - startTime), null);
					Global.LogCategoryInfo(LogCat.PHYSICS, "Deserialize = " + (endTime - assetTime), null);
				} else {
					Global.LogCategoryMessage(LogCat.PHYSICS, "flag loading failed, path " + path);
				}

				// The asset is unloaded after reading, whether or not its contents were accepted.
				Resources.UnloadAsset(asset);
			} else {
				Global.LogCategoryMessage(LogCat.PHYSICS, "flag asset not found.");
			}

			return success;
		}

		/// <summary>
		/// FileMode.Create replaces any existing file; with no lanes it leaves an empty file.
		/// </summary>
		private void SaveToFile() {
			Global.LogCategoryMessage(LogCat.PHYSICS, "serializing flags ...");

			using (System.IO.FileStream stream = new System.IO.FileStream("Assets/Physic/" + trackName + "/" + "PhysicFlags.bytes", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
				if (lanes.Count > 0) {
					List<LaneRecord> records = lanes.Select(ToLaneRecord).ToList();

					try {
						Serializer.Serialize(stream, records);

						Global.LogCategoryMessage(LogCat.PHYSICS, "serialized flag lanes=" + records.Count);
					} catch (Exception ex) {
						Global.LogError(ex.Message, null);
					}
				}

				stream.Close();
			}
		}

	    private static LaneRecord ToLaneRecord(FlagLane lane)
	    {
	        return new LaneRecord
	        {
	            Segments = lane.segments
	        };
	    }

		/// <summary>
		/// Protobuf record for one lane, stored in lane order; only field 1, the segment list, is
		/// written.
		/// </summary>
		[ProtoContract]
		public class LaneRecord {
			[ProtoMember(1)]
	        public List<RaceControls.GateCrossing> Segments;
		}

	}
}
