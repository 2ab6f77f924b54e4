/*
 * Runs an item-collecting variant of the race. At Start it finds the template objects under the
 * scene object MiniMode-Arcade-Symbols and reads the current track's item list from the
 * XmlGameMiniModes config. It drops each item onto the ground with a raycast and clones its
 * template under a private RootNode. Each Update shows only the items near the track position,
 * bobs and spins them, and collects any item within 1.5 units. A pickup changes ride settings or
 * the star and speed-powerup counters and queues a ReplayEventInfo in events. Pickup flags,
 * counters and the ski-effect timer are kept in parallel to items, and ArcadeModeState carries
 * them through base-class snapshots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using App.Configuration;
using Magic.Game.Common.User;

namespace RaceControls

{
	public class ArcadeMode : MiniModeBase
	{
		/// <summary>
		/// One placed item: its spawned clone, its resting point and the track distance that
		/// decides whether it is shown. MysteryType is the effect applied when Type is RandomType,
		/// and oscillate is the bob amplitude, where 0 keeps the item still.
		/// </summary>
		private class ArcadeItem2
		{
			public ArcadeMode.ArcadeItemType Type;
			public ArcadeMode.ArcadeItemType MysteryType;
			public float oscillate;
			public Achievements.Vec3 basePosition;
			public UnityEngine.GameObject instance;
			public Achievements.Vec3 bobDirection;
			public float distance;
		}
		
		/// <summary>
		/// The numeric order must match the order in which LoadItemTemplates adds templates (star,
		/// exclamation_mark, ski_green, ski_blue, ski_red, interrogation_mark), because LoadItems
		/// indexes itemTemplates by (int)Type.
		/// </summary>
		public enum ArcadeItemType
		{
			SpeedPowerup,
			SlowdownItem,
			AgileSki,
			EdgySki,
			FastSki,
			RandomType
		}

		/// <summary>
		/// Extends the base snapshot with the arcade counters. CaptureFrom copies itemActive into a
		/// new list, so later pickups do not change a stored snapshot.
		/// </summary>
		public class ArcadeModeState : MiniModeBase.ModeSnapshot
		{
			private System.Collections.Generic.List<bool> itemActiveSnapshot;

			private int starCountSnapshot;

			private float skiEffectTimerSnapshot;

			private bool powerupActiveSnapshot;

			private int speedPowerupsSnapshot;

			public ArcadeModeState()
			{
			}

			/// <summary>
			/// Restores the base fields first, then the arcade fields. CheckCrash runs last so that
			/// item visibility matches the restored itemActive flags at the current track position.
			/// A target that is not an ArcadeMode only gets the base fields.
			/// </summary>
			public override void ApplyTo(MiniModeBase t)
			{
				base.ApplyTo(t);
				if (t is ArcadeMode)
				{
					ArcadeMode bT = t as ArcadeMode;
					bT.itemActive.Clear();
					bT.itemActive.AddRange(this.itemActiveSnapshot);
					bT.starCount = this.starCountSnapshot;
					bT.skiEffectTimer = this.skiEffectTimerSnapshot;
					bT.powerupActive = this.powerupActiveSnapshot;
					bT.speedPowerups = this.speedPowerupsSnapshot;
					bT.CheckCrash();
				}
			}

			public override void CaptureFrom(MiniModeBase t)
			{
				base.CaptureFrom(t);
				if (t is ArcadeMode)
				{
					ArcadeMode.ArcadeModeState bu = this;
					ArcadeMode bT = t as ArcadeMode;
					bu.itemActiveSnapshot = new System.Collections.Generic.List<bool>();
					bu.itemActiveSnapshot.AddRange(bT.itemActive);
					bu.starCountSnapshot = bT.starCount;
					bu.skiEffectTimerSnapshot = bT.skiEffectTimer;
					bu.powerupActiveSnapshot = bT.powerupActive;
					bu.speedPowerupsSnapshot = bT.speedPowerups;
				}
			}
		}
		
		/// <summary>
		/// One flag per entry of items, at the same index, true until that item is collected. Start
		/// adds one true for each loaded item.
		/// </summary>
		private System.Collections.Generic.List<bool> itemActive = new System.Collections.Generic.List<bool>();

		/// <summary>
		/// Stars collected toward the next speed powerup; it wraps back to 0 at 5.
		/// </summary>
		private int starCount;

		/// <summary>
		/// Time left on a ski item's ride-settings change, reduced by clock.GetUnitScale() each
		/// Update; 0 or less means no effect is running.
		/// </summary>
		private float skiEffectTimer;

		/// <summary>
		/// Parent of every spawned item, created under the symbols object, so destroying or
		/// deactivating it affects all items at once.
		/// </summary>
		private UnityEngine.Transform rootNode;

		private System.Collections.Generic.List<ArcadeMode.ArcadeItem2> items = new System.Collections.Generic.List<ArcadeMode.ArcadeItem2>();

		/// <summary>
		/// Set once a stored speed powerup has been used during the current positive
		/// speedPowerupTimer period, so only one is used per period.
		/// </summary>
		private bool powerupActive;

		/// <summary>
		/// Speed powerups earned from stars and not yet used.
		/// </summary>
		private int speedPowerups;

		/// <summary>
		/// Indexed by (int)ArcadeItemType; each entry is a hidden scene object that items are
		/// cloned from.
		/// </summary>
		private System.Collections.Generic.List<UnityEngine.GameObject> itemTemplates = new System.Collections.Generic.List<UnityEngine.GameObject>();

		private AppConfig.FinishCurve finishCurve;

		protected string trackName;

		/// <summary>
		/// Stores the track name as converted by ModeGameRace.GetTrackUnityName, which LoadItems
		/// matches against config entries. No scene work happens here, because clock is only
		/// assigned after construction.
		/// </summary>
		public ArcadeMode(string t, AppConfig.FinishCurve u)
		{
			this.trackName = ModeGameRace.GetTrackUnityName(t);
			this.finishCurve = u;
		}

		/// <summary>
		/// Destroying RootNode also destroys every cloned item under it; the templates are its
		/// siblings and stay.
		/// </summary>
		public override void Cleanup()
		{
			if (this.rootNode != null)
			{
				UnityEngine.Object.Destroy(this.rootNode.gameObject);
			}
			base.Cleanup();
		}

		public override MiniModeBase.ModeSnapshot CreateStateSnapshot()
		{
			return new ArcadeMode.ArcadeModeState();
		}

		/// <summary>
		/// Templates must load first, because LoadItems parents clones to rootNode and indexes
		/// itemTemplates. If the symbols object is absent, items and itemActive stay empty and
		/// every later loop does nothing.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			bool flag = this.LoadItemTemplates();
			if (!flag)
			{
				return;
			}
			this.LoadItems(this.trackName);
			for (int i = 0; i < this.items.Count; i++)
			{
				this.itemActive.Add(true);
			}
		}

		/// <summary>
		/// Sets enabled on every Renderer of the object and its children, which hides or shows it
		/// without deactivating the GameObject.
		/// </summary>
		protected void SetRenderersEnabled(UnityEngine.GameObject t, bool u)
		{
			UnityEngine.Renderer[] componentsInChildren = t.GetComponentsInChildren<UnityEngine.Renderer>();
			UnityEngine.Renderer[] array = componentsInChildren;
			for (int i = 0; i < array.Length; i++)
			{
				UnityEngine.Renderer r = array[i];
				r.enabled = u;
			}
		}

		/// <summary>
		/// Shows only active items whose distance is more than 50 behind and less than 500 ahead of
		/// the track position. At position 1000, items between 950 and 1500 are shown; collected
		/// items stay hidden.
		/// </summary>
		public void CheckCrash()
		{
			float num = this.game.GetTrackPosition();
			for (int i = 0; i < this.items.Count; i++)
			{
				if (this.itemActive[i] && this.items[i].distance < num + 500f && this.items[i].distance > num - 50f)
				{
					this.SetRenderersEnabled(this.items[i].instance, true);
				}
				else
				{
					this.SetRenderersEnabled(this.items[i].instance, false);
				}
			}
		}

		/// <summary>
		/// Order per step: use a stored speed powerup, count down the ski effect, test every active
		/// item for visibility and pickup, then spin all items.
		/// </summary>
		public override void Update()
		{
			base.Update();
			this.UpdateSpeedPowerup();
			// The pickup radius is 1.5, compared in squared form (2.25) so no square root is
			// needed.
			float num = 1.5f;
			float num2 = num * num;
			float num3 = this.game.GetTrackPosition();
			float f = this.clock.GetElapsedTime();
			float num4 = this.clock.GetUnitScale();
			if (this.skiEffectTimer > 0f)
			{
				this.skiEffectTimer -= num4;
				// When the effect expires, ride settings are rebuilt from the track's own values,
				// which undoes the +30 or +50 a ski item applied.
				if (this.skiEffectTimer <= 0f)
				{
					Global.LogInfo("restore ski settings", null);
					this.rideSettings = new SkiSettings(this.game.Session.GetTrack());
					this.SetItemsEnabled(true);
				}
			}
			for (int i = 0; i < this.items.Count; i++)
			{
				if (this.itemActive[i])
				{
					// The pickup test uses the bobbing position, not basePosition.
					Achievements.Vec3 es = this.UpdateItemPosition(this.items[i], f);
					if (this.items[i].distance < num3 + 500f && this.items[i].distance > num3 - 50f)
					{
						this.SetRenderersEnabled(this.items[i].instance, true);
					}
					else
					{
						this.SetRenderersEnabled(this.items[i].instance, false);
					}
					// Offset from the point that game.ReapplyDress() returns; a squared length
					// below 2.25 collects the item.
					Achievements.Vec3 es2 = es - this.game.ReapplyDress();
					if (es2.SqrMagnitude() < num2)
					{
						ArcadeMode.ArcadeItemType bt = this.items[i].Type;
						// A random item resolves to its configured MysteryType, and the event
						// payload records the resolved type.
						if (bt == ArcadeMode.ArcadeItemType.RandomType)
						{
							bt = this.items[i].MysteryType;
						}
						ReplayEventInfo bm = new ReplayEventInfo();
						bm.Payload = bt;
						ReplayEventInfo bm2 = bm;
						switch (bt)
						{
						case ArcadeMode.ArcadeItemType.SpeedPowerup:
							// Every fifth star becomes one speed powerup. After stars 1 to 4,
							// Frame carries the count. On the fifth, the counter wraps to 0 and
							// the queued event is replaced by one with Mode Slow, Tick set to the
							// new powerup total and Frame 0.
							this.starCount++;
							if (this.starCount == 5)
							{
								this.speedPowerups++;
								this.starCount = 0;
								Global.LogInfo("got speed powerup " + this.speedPowerups, null);
								bm = new ReplayEventInfo();
								bm.Mode = ReplayEventInfo.ReplaySpeedMode.Slow;
								bm.Tick = this.speedPowerups;
								bm2 = bm;
							}
							bm2.Frame = this.starCount;
							break;
						case ArcadeMode.ArcadeItemType.SlowdownItem:
						{
							// Sets startPosition to half the velocity direction and turns boosting
							// on.
							Achievements.Vec3 es3 = this.game.GetVelocityDirection();
							this.startPosition = es3 * 0.5f;
							this.SetBoosting(true);
							break;
						}
						case ArcadeMode.ArcadeItemType.AgileSki:
							Global.LogInfo("collected agile ski", null);
							// Each ski item starts from the track's values and raises one of them:
							// AgileSki adds 30 to FirstValue, EdgySki adds 50 to SecondValue and
							// FastSki adds 50 to ThirdValue. A second ski item replaces the first
							// one's change and restarts the timer at 7.
							this.rideSettings.ThirdValue = this.game.Session.GetTrack().ThirdValue;
							this.rideSettings.FirstValue = this.game.Session.GetTrack().FirstValue + 30;
							this.rideSettings.SecondValue = this.game.Session.GetTrack().SecondValue;
							this.SetItemsEnabled(true);
							this.skiEffectTimer = 7f;
							break;
						case ArcadeMode.ArcadeItemType.EdgySki:
							Global.LogInfo("collected edgy ski", null);
							this.rideSettings.ThirdValue = this.game.Session.GetTrack().ThirdValue;
							this.rideSettings.FirstValue = this.game.Session.GetTrack().FirstValue;
							this.rideSettings.SecondValue = this.game.Session.GetTrack().SecondValue + 50;
							this.SetItemsEnabled(true);
							this.skiEffectTimer = 7f;
							break;
						case ArcadeMode.ArcadeItemType.FastSki:
							Global.LogInfo("collected fast ski", null);
							this.rideSettings.ThirdValue = this.game.Session.GetTrack().ThirdValue + 50;
							this.rideSettings.FirstValue = this.game.Session.GetTrack().FirstValue;
							this.rideSettings.SecondValue = this.game.Session.GetTrack().SecondValue;
							this.SetItemsEnabled(true);
							this.skiEffectTimer = 7f;
							break;
						}
						// The item is then out of play: its flag goes false so later Updates skip
						// it, and it is hidden.
						this.events.Add(bm2);
						this.itemActive[i] = false;
						this.SetRenderersEnabled(this.items[i].instance, false);
					}
				}
			}
			this.RotateItems(f);
		}

		/// <summary>
		/// Unlike Update, this shows every item, collected ones included, and drives bobbing and
		/// spinning from UnityEngine.Time.time instead of the mode's clock.
		/// </summary>
		public override void PostUpdate()
		{
			base.PostUpdate();
			float time = UnityEngine.Time.time;
			foreach (ArcadeMode.ArcadeItem2 current in this.items)
			{
				this.SetRenderersEnabled(current.instance, true);
				this.UpdateItemPosition(current, time);
			}
			this.RotateItems(time);
		}

		/// <summary>
		/// speedPowerupTimer is filled from bonus key 5 in ReadBonusEvents. While it is positive,
		/// one stored powerup is used: startPosition becomes the velocity direction plus 10 along
		/// its normalized form, boosting starts, and an event with Mode Fast and the remaining
		/// count is queued. powerupActive blocks further use until the timer falls to 0, which
		/// clears it.
		/// </summary>
		private void UpdateSpeedPowerup()
		{
			if (this.speedPowerupTimer > 0f)
			{
				if (this.speedPowerups > 0 && !this.powerupActive)
				{
					Achievements.Vec3 es = this.game.GetVelocityDirection();
					Achievements.Vec3 dir = es;
					dir.Normalize();
					this.startPosition = es + (dir * 10f);
					this.SetBoosting(true);
					this.speedPowerups--;
					this.powerupActive = true;
					ReplayEventInfo item = new ReplayEventInfo
					{
						Mode = ReplayEventInfo.ReplaySpeedMode.Fast,
						Tick = this.speedPowerups
					};
					this.events.Add(item);
				}
			}
			else
			{
				this.powerupActive = false;
			}
		}

		/// <summary>
		/// Only the first config entry whose TrackName matches, ignoring case, is used. For each
		/// item, the curve point at its distance is shifted along bobDirection by Offset. A ray
		/// from Y 5000 toward Y -5000 at the same X and Z then sets the height 0.8 above the hit.
		/// Items whose ray finds no ground, or whose clone comes back null, are left out, so items
		/// can be shorter than the config list.
		/// </summary>
		private void LoadItems(string t)
		{
			XmlGameMiniModes xmlGameMiniModes = AppConfig2.GetSection<XmlGameMiniModes>();
			if (xmlGameMiniModes == null)
			{
				Global.LogError("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
				return;
			}
			foreach (XmlGameMiniModes.ArcadeInfo current in xmlGameMiniModes.Arcade)
			{
				if (current.TrackName.Equals(t, System.StringComparison.InvariantCultureIgnoreCase))
				{
					for (int i = 0; i < current.ArcadeItems.Count; i++)
					{
						XmlGameMiniModes.ArcadeItem arcadeItem = current.ArcadeItems[i];
						ArcadeMode.ArcadeItem2 bU = new ArcadeMode.ArcadeItem2();
						bU.distance = (float)arcadeItem.Dist;
						// Config Type and MysteryType values map to ArcadeItemType by number, and
						// Type must be 0 to 5 for the itemTemplates lookup.
						bU.Type = (ArcadeMode.ArcadeItemType)arcadeItem.Type;
						float ox = (float)arcadeItem.Offset;
						bU.MysteryType = (ArcadeMode.ArcadeItemType)arcadeItem.MysteryType;
						bU.oscillate = arcadeItem.Oscillate;
						Achievements.Vec3 m = this.finishCurve.a(bU.distance);
						float x = this.finishCurve.b(bU.distance);
						Achievements.Vec3 v;
						this.finishCurve.A(out v, x);
						Achievements.Vec3 es = Achievements.Vec3.A(v, -Achievements.Vec3.ahp);
						bU.bobDirection = es;
						bU.basePosition = m + es * ox;
						Achievements.Vec3 value = bU.basePosition;
						value.Y = 5000f;
						Achievements.Vec3 value2 = value;
						value2.Y = -value2.Y;
						Http.PhysicsHitInfo hit;
						bool flag = this.clock.Raycast(out hit, value, value2, true);
						if (!flag)
						{
							Global.LogError("ground not found on pos: " + bU.basePosition, null);
						}
						else
						{
							bU.basePosition.Y = hit.Point.Y + 0.8f;
							if (this.itemTemplates[(int)bU.Type])
							{
								bU.instance = (UnityEngine.Object.Instantiate(this.itemTemplates[(int)bU.Type]) as UnityEngine.GameObject);
								if (bU.instance == null)
								{
									Global.LogError("could not create item type: " + bU.Type, null);
									continue;
								}
								else
								{
									// Clone names carry the config index, so clones of the same
									// template can be told apart.
									bU.instance.name = this.itemTemplates[(int)bU.Type].name + "_" + i;
									bU.instance.transform.parent = this.rootNode;
									bU.instance.transform.position = bU.basePosition.A();
									this.SetRenderersEnabled(bU.instance, true);
								}
							}
							else
							{
								Global.LogError(bU.Type + " not found.", null);
							}
							this.items.Add(bU);
						}
					}
					break;
				}
			}
			// Zero items only logs a warning; the mode still runs with nothing to collect.
			if (this.items.Count <= 0)
			{
				Global.LogWarning("GamePlayArcade: no items found.", null);
				return;
			}
		}

		/// <summary>
		/// Shows or hides all items together; the templates are not affected.
		/// </summary>
		public override void SetActive(bool t)
		{
			if (this.rootNode != null)
			{
				this.rootNode.gameObject.SetActive(t);
			}
		}

		/// <summary>
		/// Returns false when the symbols object is absent. Otherwise it creates RootNode under
		/// that object, adds the six children in ArcadeItemType order and hides the templates, so
		/// only clones are seen.
		/// </summary>
		private bool LoadItemTemplates()
		{
			UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("MiniMode-Arcade-Symbols");
			if (gameObject == null)
			{
				Global.LogMessage("MiniMode-Symbol not found.");
				return false;
			}
			UnityEngine.GameObject gameObject2 = new UnityEngine.GameObject("RootNode");
			gameObject2.transform.parent = gameObject.transform;
			this.rootNode = gameObject2.transform;
			this.itemTemplates.Add(gameObject.transform.FindChild("star").gameObject);
			this.itemTemplates.Add(gameObject.transform.FindChild("exclamation_mark").gameObject);
			this.itemTemplates.Add(gameObject.transform.FindChild("ski_green").gameObject);
			this.itemTemplates.Add(gameObject.transform.FindChild("ski_blue").gameObject);
			this.itemTemplates.Add(gameObject.transform.FindChild("ski_red").gameObject);
			this.itemTemplates.Add(gameObject.transform.FindChild("interrogation_mark").gameObject);
			foreach (UnityEngine.GameObject current in this.itemTemplates)
			{
				this.SetRenderersEnabled(current, false);
			}
			return true;
		}

		/// <summary>
		/// A non-oscillating item returns basePosition, and its transform stays where LoadItems
		/// placed it. An oscillating item moves along bobDirection by oscillate times MathUtil.g of
		/// (time*2 + distance*0.25), so its phase depends on its distance.
		/// </summary>
		private Achievements.Vec3 UpdateItemPosition(ArcadeMode.ArcadeItem2 t, float u)
		{
			Achievements.Vec3 iK = t.basePosition;
			if (t.oscillate != 0f)
			{
				float d = Achievements.MathUtil.g(u * 2f + t.distance * 0.25f) * t.oscillate;
				iK = t.basePosition + t.bobDirection * d;
				t.instance.transform.position = iK.A();
			}
			return iK;
		}

		/// <summary>
		/// All items share one angle of 100 degrees per time unit about the up axis, so at t = 3.6
		/// each has turned 360. Null instances are skipped.
		/// </summary>
		private void RotateItems(float t)
		{
			float num = t * 100f;
			for (int i = 0; i < this.items.Count; i++)
			{
				UnityEngine.GameObject ik = this.items[i].instance;
				if (!(ik == null))
				{
					ik.transform.localRotation = UnityEngine.Quaternion.AngleAxis(num, UnityEngine.Vector3.up);
				}
			}
		}
	}
}
