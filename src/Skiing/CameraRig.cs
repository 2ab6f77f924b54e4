/*
 * Drives a set of camera components found on one GameObject for one skier, keeping one camera
 * active and the others paused. The constructor sorts the components into follow, first-person,
 * crash and extra cameras, and builds the parallel lists cameras and cameraOptions, where
 * cameraOptions[i] describes cameras[i]. The caller ticks the cameras through UpdateCameras and
 * advances the rig through UpdateRig. While the skier crashes, UpdateRig hands the view to
 * crashCam if the active camera doesn't handle crashes, then applies every camera's transform and
 * the pendulum. LateUpdate is reached through the RaceCamerasTrigger component added here and
 * finishes a first-person refresh that UpdateRig defers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Achievements;
using App.Core;
using AppConfig;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Skiing
{
	public class CameraRig
	{
		[ObfuscatorSkipType]
		public enum CameraType
		{
			CAM_GENERIC,
			CAM_THIRD_PERSON,
			CAM_FIRST_PERSON,
			CAM_REPLAY,
			CAM_DEBUG,
			CAM_HELICOPTER
		}

		/// <summary>
		/// Per-camera flags used by cycling and crash handling. CycleCamera skips IsInternalCam
		/// cameras, and skips IsReplayCam ones when replay cameras are excluded. IsReplayCam
		/// cameras also block the pendulum. HandlesCrashes cameras keep the view during a crash
		/// instead of handing it to crashCam.
		/// </summary>
		[ObfuscatorSkipType]
		public struct CameraOptions
		{
			public CameraType Type;

			public bool IsFirstPerson;

			public bool IsInternalCam;

			public bool IsReplayCam;

			public bool HandlesCrashes;
		}

		/// <summary>
		/// Mirrors IsFirstPerson of the active camera. When it changes outside a crash, the skier's
		/// meshes are hidden or shown.
		/// </summary>
		public bool IsFirstPersonActive;

		public bool JitterEnabled;

		public bool PendulumEnabled;

		/// <summary>
		/// Rig-level pause state, applied to whichever camera is currently displaying. It starts
		/// true.
		/// </summary>
		private bool paused;

		private Transform rigTransform;

		/// <summary>
		/// Either a usable replay control or, failing that, the look-at camera. It takes over the
		/// view during crashes for cameras that don't handle them.
		/// </summary>
		private TargetCameraBase crashCam;

		/// <summary>
		/// Remembers the crash state between UpdateRig calls, so replay paths are changed only when
		/// a crash starts or ends.
		/// </summary>
		private bool inCrashTransition;

		private TargetCameraBase activeCam;

		private int activeIndex;

		private bool lightweightMode;

		private FirstPersonCam firstPersonCam;

		private SkierRun skier;

		private bool started;

		/// <summary>
		/// Skier status seen on the previous UpdateRig call, compared against the current status to
		/// detect a change.
		/// </summary>
		private SkierBase.SkierStatus lastStatus;

		private Pendulum pendulum;

		private TargetCameraBase followCam;

		private RaceCamerasTrigger trigger;

		/// <summary>
		/// Set by UpdateRig on a skier refresh and consumed by the next LateUpdate.
		/// </summary>
		private bool refreshFirstPersonPending;

		private List<CameraOptions> cameraOptions = new List<CameraOptions>();

		private List<TargetCameraBase> cameras = new List<TargetCameraBase>();

		/// <summary>
		/// Needs at least one recognised camera component on cameraObject, because cameras[0] is
		/// read at the end of the constructor.
		/// </summary>
		public CameraRig(GameObject cameraObject, bool lightweight)
		{
			started = false;
			paused = true;
			lightweightMode = lightweight;
			rigTransform = cameraObject.transform;
			trigger = rigTransform.gameObject.AddComponent<RaceCamerasTrigger>();
			trigger.Target = this;
			pendulum = new Pendulum(rigTransform);
			// A classified component is removed without advancing num, so the next element slides
			// into the same index; only unclassified components advance it. When several
			// components of one kind exist, the last one seen wins.
			List<TargetCameraBase> list = rigTransform.GetComponents<TargetCameraBase>().ToList();
			TargetCameraBase targetCameraBase = null;
			int num = 0;
			while (num < list.Count)
			{
				TargetCameraBase targetCameraBase2 = list[num];
				if (targetCameraBase2 is FirstPersonCam)
				{
					firstPersonCam = targetCameraBase2 as FirstPersonCam;
					list.RemoveAt(num);
					continue;
				}
				if (targetCameraBase2 is SmoothFollowGame || targetCameraBase2 is SmoothFollowGameDesktop)
				{
					followCam = targetCameraBase2;
					if (targetCameraBase2 is SmoothFollowGameDesktop)
					{
						(targetCameraBase2 as SmoothFollowGameDesktop).BeginFixedStart();
					}
					list.RemoveAt(num);
					continue;
				}
				if (targetCameraBase2 is SmoothLookAtGame)
				{
					targetCameraBase = targetCameraBase2 as SmoothLookAtGame;
					list.RemoveAt(num);
					continue;
				}
				if (targetCameraBase2 is ReplayCameraControl)
				{
					ReplayCameraControl replayCameraControl = targetCameraBase2 as ReplayCameraControl;
					// A replay control becomes the crash camera only when both its spline and its
					// segment root are set. Otherwise it is dropped and not used at all.
					if (replayCameraControl.TrackSpline != null && replayCameraControl.ReplaySegmentRoot != null)
					{
						replayCameraControl.CurrentCamType = ReplaySegment.CamType.REPLAY;
						crashCam = replayCameraControl;
					}
					list.RemoveAt(num);
					continue;
				}
				if (targetCameraBase2 is DebugReplayCam)
				{
					// With the flag enabled, the debug camera stays in the list and becomes an
					// extra camera. Without it, the debug camera is paused and dropped.
					if (Global.IsRuntimeFlagEnabled(FeatureFlags.aCa))
					{
						num++;
						continue;
					}
					targetCameraBase2.Pause = true;
					list.RemoveAt(num);
					continue;
				}
				num++;
			}
			// The look-at camera serves only as a fallback crash camera, used when no usable
			// replay control was found.
			if (crashCam == null && targetCameraBase != null)
			{
				crashCam = targetCameraBase;
			}
			// The order in cameras is follow, first person, crash, then extras. So with a follow
			// camera present, index 0 is the third-person view.
			if (followCam != null)
			{
				cameras.Add(followCam);
				cameraOptions.Add(new CameraOptions
				{
					Type = CameraType.CAM_THIRD_PERSON
				});
			}
			if (firstPersonCam != null)
			{
				cameras.Add(firstPersonCam);
				cameraOptions.Add(new CameraOptions
				{
					IsFirstPerson = true,
					Type = CameraType.CAM_FIRST_PERSON
				});
			}
			if (crashCam != null)
			{
				cameras.Add(crashCam);
				// A look-at crash camera is marked internal and doesn't handle crashes, so
				// CycleCamera skips it and it shows only while a crash takes over the view.
				if (crashCam is SmoothLookAtGame)
				{
					cameraOptions.Add(new CameraOptions
					{
						IsInternalCam = true
					});
				}
				else
				{
					cameraOptions.Add(new CameraOptions
					{
						IsReplayCam = true,
						HandlesCrashes = true,
						Type = CameraType.CAM_REPLAY
					});
				}
			}
			// Any remaining components count as replay cameras that handle crashes. Only debug and
			// helicopter cameras get a specific Type; the rest keep CAM_GENERIC.
			foreach (TargetCameraBase extraCam in list)
			{
				cameras.Add(extraCam);
				CameraOptions item = new CameraOptions
				{
					HandlesCrashes = true,
					IsReplayCam = true
				};
				if (extraCam is DebugReplayCam)
				{
					item.Type = CameraType.CAM_DEBUG;
				}
				else if (extraCam is HelicopterCam)
				{
					item.Type = CameraType.CAM_HELICOPTER;
				}
				cameraOptions.Add(item);
			}
			// Every camera is paused. Because paused is still true here, index 0 also stays paused
			// until SetPaused(false) is called.
			foreach (TargetCameraBase cam in cameras)
			{
				cam.Pause = true;
			}
			activeIndex = 0;
			cameras[activeIndex].Pause = paused;
			activeCam = cameras[activeIndex];
			IsFirstPersonActive = cameraOptions[activeIndex].IsFirstPerson;
		}

		public void SetFixedStartTransform(Transform startTransform)
		{
			if (followCam is SmoothFollowGameDesktop)
			{
				SmoothFollowGameDesktop smoothFollowGameDesktop = followCam as SmoothFollowGameDesktop;
				smoothFollowGameDesktop.FixedStartCamTransform = startTransform;
			}
		}

		public bool IsPaused()
		{
			return paused;
		}

		/// <summary>
		/// While crashing with an active camera that doesn't handle crashes, crashCam is the one
		/// being shown, so it receives the pause state instead of activeCam.
		/// </summary>
		public void SetPaused(bool value)
		{
			paused = value;
			if (IsCrashing() && !cameraOptions[activeIndex].HandlesCrashes)
			{
				crashCam.Pause = paused;
			}
			else
			{
				activeCam.Pause = paused;
			}
		}

		public void DestroyTrigger()
		{
			// Once the relay component is removed, LateUpdate is no longer called, so any deferred
			// first-person refresh stays pending.
			UnityEngine.Object.Destroy(trigger);
		}

		public void LateUpdate()
		{
			// Repeats the first-person hiding that UpdateRig requested after a skier refresh, one
			// more time after that frame's update.
			if (refreshFirstPersonPending)
			{
				refreshFirstPersonPending = false;
				if (IsFirstPersonActive)
				{
					ApplyFirstPersonMode(skier, true);
				}
			}
		}

		public void DisableDesktopFollow()
		{
			// Acts only on a desktop follow camera; with any other follow camera this does
			// nothing.
			if (followCam is SmoothFollowGameDesktop)
			{
				(followCam as SmoothFollowGameDesktop).BeginFixedStart();
			}
		}

		public void SetSkier(SkierRun newSkier)
		{
			// First-person mode hid the old skier's meshes, so they are restored before the rig
			// switches to another skier.
			if (skier != null && skier != newSkier && IsFirstPersonActive)
			{
				ApplyFirstPersonMode(skier, false);
			}
			// Captures whether the old skier was crashing before the swap, so a hand-back from
			// crashCam can be detected below.
			bool num = skier != null && IsCrashing();
			skier = newSkier;
			if (newSkier == null)
			{
				// A null skier clears every camera's target and returns early, leaving crash state
				// and replay paths untouched.
				foreach (TargetCameraBase item in cameras)
				{
					item.Target = null;
					item.TargetDirection = Vector3.forward;
					item.TargetVelocity = Vector3.zero;
				}
				return;
			}
			lastStatus = ((SkierBase)skier).GetStatus();
			foreach (TargetCameraBase item2 in cameras)
			{
				item2.Target = newSkier.CamTarget;
				item2.TargetDirection = newSkier.GetStatus().A();
				item2.TargetVelocity = Vector3.zero;
			}
			// Replay cameras follow the new skier's pivot only when that skier isn't already
			// crashing.
			SetReplayPath(IsCrashing() ? null : newSkier.cameraPivot);
			if (followCam != null)
			{
				if (followCam is SmoothFollowGameDesktop)
				{
					followCam.SetPath(newSkier.cameraAnchor);
				}
				else
				{
					followCam.SetPath(newSkier.cameraPivot);
				}
			}
			if (firstPersonCam != null)
			{
				// In lightweight mode the first-person camera follows cameraLookAt rather than the
				// pivot.
				firstPersonCam.SetPath(lightweightMode ? newSkier.cameraLookAt : newSkier.cameraPivot);
			}
			// If the old skier was crashing and the new one isn't, crashCam hands the view back to
			// activeCam, which takes the rig's pause state.
			if (num && !IsCrashing() && !cameraOptions[activeIndex].HandlesCrashes)
			{
				crashCam.Pause = true;
				UpdateReplayCamType();
				activeCam.Pause = paused;
			}
			foreach (TargetCameraBase item3 in cameras)
			{
				item3.Reset();
			}
		}

		public void UpdateCameras(float deltaTime)
		{
			// Needs a skier to be set. Direction and velocity are written after Tick, so each Tick
			// sees the values from the previous call.
			Vector3 direction = skier.GetStatus().A();
			Vector3 velocity = skier.GetVelocityDirection().A();
			foreach (TargetCameraBase item in cameras)
			{
				item.Tick(deltaTime);
				item.TargetDirection = direction;
				item.TargetVelocity = velocity;
			}
		}

		public void CycleCamera(bool skipReplayCams)
		{
			// Walks forward from the camera after the active one, wrapping to 0, until it finds
			// one that isn't internal and, when skipReplayCams is set, isn't a replay camera.
			// Reaching the start index ends the walk there, and SelectCamera then does nothing.
			// Example with [third person, first person, replay], active index 1, skipping replays:
			// index 2 is a replay, 3 wraps to 0, and 0 is chosen.
			int num = activeIndex;
			bool flag = false;
			int num2 = num + 1;
			while (!flag)
			{
				if (num2 >= cameraOptions.Count)
				{
					num2 = 0;
				}
				if (num2 == num)
				{
					flag = true;
				}
				if (!cameraOptions[num2].IsInternalCam)
				{
					if (skipReplayCams)
					{
						if (!cameraOptions[num2].IsReplayCam)
						{
							flag = true;
						}
					}
					else
					{
						flag = true;
					}
				}
				if (!flag)
				{
					num2++;
				}
			}
			SelectCamera(num2);
		}

		public bool SetCameraType(CameraType type)
		{
			// Returns true if the active camera already has the type, or selects the first camera
			// that has it. False leaves the selection unchanged. A CAM_GENERIC camera such as a
			// look-at crash camera can be selected this way even though cycling skips it.
			if (cameraOptions[activeIndex].Type == type)
			{
				return true;
			}
			for (int i = 0; i < cameraOptions.Count; i++)
			{
				if (cameraOptions[i].Type == type)
				{
					SelectCamera(i);
					return true;
				}
			}
			return false;
		}

		public void UpdateRig(float deltaTime, float deltaOverride, float pendulumDelta)
		{
			if (!started)
			{
				started = true;
			}
			// Delta overrides reach every camera before any other step, even when no skier is set.
			SetDeltaOverrides(deltaOverride);
			if (firstPersonCam != null)
			{
				// Flying and jitter are reset on each call. Flying is set again only in the
				// unfinished branch below, so it stays false after the finish.
				firstPersonCam.IsFirstPersonFlying = false;
				firstPersonCam.IsJitterActive = JitterEnabled;
			}
			if (skier == null)
			{
				return;
			}
			// True when the skier's status differs from the previous call.
			bool num = ((SkierBase)skier).GetStatus() != lastStatus;
			lastStatus = ((SkierBase)skier).GetStatus();
			// Statuses ordered at or after FINISHED freeze the follow camera's position outside
			// lightweight mode, and the crash handling below is skipped for that call.
			if (!lightweightMode && ((SkierBase)skier).GetStatus() >= SkierBase.SkierStatus.FINISHED)
			{
				if (followCam is SmoothFollowGame)
				{
					(followCam as SmoothFollowGame).FreezePosition = true;
				}
				else if (followCam is SmoothFollowGameDesktop)
				{
					(followCam as SmoothFollowGameDesktop).FreezePosition = true;
				}
			}
			else
			{
				if (firstPersonCam != null)
				{
					firstPersonCam.IsFirstPersonFlying = skier.IsActive2();
				}
				bool handlesCrashes = cameraOptions[activeIndex].HandlesCrashes;
				// A skier refresh takes the view back from crashCam and resets the active camera.
				// It also applies first-person hiding now and flags it to run again in LateUpdate.
				if (skier.NeedsRefresh)
				{
					if (!crashCam.Pause && !handlesCrashes)
					{
						crashCam.Pause = true;
						UpdateReplayCamType();
						activeCam.Pause = paused;
					}
					activeCam.Reset();
					skier.PhysicsSettings.B();
					refreshFirstPersonPending = true;
					if (IsFirstPersonActive)
					{
						ApplyFirstPersonMode(skier, true);
					}
				}
				// The takeover happens once per crash, because it requires crashCam to be paused
				// and activeCam running. crashCam inherits the rig's pause state, and the skier's
				// meshes are shown again.
				if (IsCrashing() && !handlesCrashes && crashCam.Pause && !activeCam.Pause)
				{
					UpdateReplayCamType();
					crashCam.Pause = paused;
					activeCam.Pause = true;
					if (IsFirstPersonActive)
					{
						ApplyFirstPersonMode(skier, false);
					}
				}
				bool num2 = IsCrashing();
				// Replay paths change only on transitions: they are cleared when a crash starts
				// and restored to the skier's pivot when it ends.
				if (num2 && !inCrashTransition)
				{
					inCrashTransition = true;
					SetReplayPath(null);
				}
				else if (!num2 && inCrashTransition)
				{
					inCrashTransition = false;
					SetReplayPath(skier.cameraPivot);
				}
				if (num)
				{
					UpdateReplayCamType();
				}
			}
			// Runs even without a skier, so camera transforms and the pendulum keep being applied.
			ApplyCameras(deltaTime, pendulumDelta);
		}

		private void UpdateReplayCamType()
		{
			ReplayCameraControl replayCameraControl = null;
			ReplaySegment.CamType currentCamType = ReplaySegment.CamType.REPLAY;
			// Targets crashCam with CRASH while crashing, otherwise the active replay control with
			// REPLAY. Only one control is touched per call, and it is written only when its type
			// differs.
			if (IsCrashing() && crashCam is ReplayCameraControl)
			{
				replayCameraControl = crashCam as ReplayCameraControl;
				currentCamType = ReplaySegment.CamType.CRASH;
			}
			else if (activeCam is ReplayCameraControl)
			{
				replayCameraControl = activeCam as ReplayCameraControl;
			}
			if (replayCameraControl != null && replayCameraControl.CurrentCamType != currentCamType)
			{
				replayCameraControl.CurrentCamType = currentCamType;
			}
		}

		private void ApplyCameras(float deltaTime, float pendulumDelta)
		{
			foreach (TargetCameraBase item in cameras)
			{
				// Every camera in the rig gets ApplyTransformAt here, the paused ones included.
				item.ApplyTransformAt(deltaTime);
			}
			// The pendulum swings only when it is enabled, the skier isn't crashing and the active
			// camera isn't a replay camera.
			if (PendulumEnabled && !IsCrashing() && pendulum != null && !cameraOptions[activeIndex].IsReplayCam)
			{
				pendulum.Swing(pendulumDelta);
			}
		}

		private void SetReplayPath(CameraTransition path)
		{
			for (int i = 0; i < cameras.Count; i++)
			{
				TargetCameraBase targetCameraBase = cameras[i];
				// Only replay controls receive the path; passing null detaches them.
				if (targetCameraBase is ReplayCameraControl)
				{
					targetCameraBase.SetPath(path);
				}
			}
		}

		private bool IsCrashing()
		{
			if (skier == null)
			{
				return false;
			}
			// Both CRASHING and FINISHEDCRASH count as crashing.
			return ((SkierBase)skier).GetStatus() == SkierBase.SkierStatus.CRASHING || ((SkierBase)skier).GetStatus() == SkierBase.SkierStatus.FINISHEDCRASH;
		}

		private void SelectCamera(int index)
		{
			// Selecting the current index does nothing, which also covers CycleCamera ending at
			// its start index.
			if (activeIndex == index)
			{
				return;
			}
			// Read before activeIndex changes, so it describes the outgoing camera.
			bool handlesCrashes = cameraOptions[activeIndex].HandlesCrashes;
			activeIndex = index;
			TargetCameraBase targetCameraBase = cameras[index];
			CameraOptions options = cameraOptions[index];
			bool flag = IsCrashing();
			bool flag2 = false;
			// During a crash, moving between a camera that handles crashes and one that doesn't
			// swaps which of crashCam and the chosen camera runs. For example, going from a
			// helicopter camera to the follow camera pauses the helicopter and resumes crashCam,
			// while the follow camera waits paused.
			if (flag && handlesCrashes != options.HandlesCrashes)
			{
				if (!options.HandlesCrashes)
				{
					if (activeCam != crashCam)
					{
						activeCam.Pause = true;
						crashCam.Pause = paused;
						flag2 = true;
					}
					targetCameraBase.Pause = true;
				}
				else if (targetCameraBase != crashCam)
				{
					crashCam.Pause = true;
					targetCameraBase.Pause = paused;
					flag2 = true;
				}
			}
			else
			{
				// Otherwise the new camera inherits the old one's pause state and the old camera
				// is paused.
				targetCameraBase.Pause = activeCam.Pause;
				activeCam.Pause = true;
			}
			activeCam = targetCameraBase;
			if (IsFirstPersonActive != options.IsFirstPerson)
			{
				IsFirstPersonActive = options.IsFirstPerson;
				// While crashing, only the flag changes and mesh visibility is left alone.
				if (!flag)
				{
					ApplyFirstPersonMode(skier, IsFirstPersonActive);
				}
			}
			// The new camera snaps into place unless a crash is on and the displayed camera stayed
			// the same.
			if (!flag || flag2)
			{
				activeCam.ApplyTransform();
			}
		}

		private void SetDeltaOverrides(float deltaOverride)
		{
			foreach (TargetCameraBase item in cameras)
			{
				item.SetDeltaOverride(deltaOverride);
			}
		}

		private void ApplyFirstPersonMode(SkierRun target, bool firstPerson)
		{
			// A null or hidden skier is left as it is.
			if (target == null || target.IsHidden)
			{
				return;
			}
			GameObject gameObject = target.Setup.MeshesRoot.gameObject;
			LevelOfDetail component = gameObject.GetComponent<LevelOfDetail>();
			// In full mode, level-of-detail handling is turned off in first person and its states
			// are marked dirty. In lightweight mode, shadow-blob materials are switched instead,
			// but only on switchers that hold at least four materials.
			if (!lightweightMode)
			{
				component.enabled = !firstPerson;
				component.MarkStatesDirty();
			}
			else
			{
				MaterialSwitcher[] components = target.Setup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>();
				if (components != null)
				{
					MaterialSwitcher[] array = components;
					foreach (MaterialSwitcher materialSwitcher in array)
					{
						if (materialSwitcher.Materials.Length >= 4)
						{
							materialSwitcher.SetMaterial(firstPerson ? MaterialSwitcher.EMaterial.SHADOW : MaterialSwitcher.EMaterial.NORMAL, true);
						}
					}
				}
			}
			Renderer[] renderersToDisableForFirstPersonMode = target.Setup.RenderersToDisableForFirstPersonMode;
			foreach (Renderer renderer in renderersToDisableForFirstPersonMode)
			{
				renderer.enabled = !firstPerson;
			}
			// In full mode, first person also disables every renderer under each LodRoot child,
			// and leaving first person doesn't re-enable them here.
			if (firstPerson && !lightweightMode)
			{
				foreach (Transform item in component.LodRoot)
				{
					List<Renderer> list = LevelOfDetail.GetRenderers(item);
					foreach (Renderer item2 in list)
					{
						item2.enabled = false;
					}
				}
			}
			// Animation-root material switchers are disabled while in first person and enabled
			// otherwise.
			MaterialSwitcher[] components2 = target.Setup.SkierAnimationRoot.GetComponents<MaterialSwitcher>();
			MaterialSwitcher[] array2 = components2;
			foreach (MaterialSwitcher materialSwitcher2 in array2)
			{
				materialSwitcher2.enabled = !firstPerson;
			}
		}
	}
}
