using System;
using System.Collections.Generic;
using App.Core;
using AppConfig;
using UnityEngine;
using Random=UnityEngine.Random;

public abstract class AdSlotBase : MagicBehaviour
{
	private static bool mIsSeedInitialized;
	protected float mLastTime;

	public string SceneName;
	public AdGroup AdGroup;
	public bool DebugDrawAdRects;
	public int Id = -1;

	public abstract void NotifyNearInstances(int adId);

	public float VisibleArea { get; protected set; }

	protected static float PercentageOfAdsEvaluated
	{
		// With the flag on, every slot is evaluated; otherwise about one in ten is.
		get { return Global.IsRuntimeFlagEnabled( FeatureFlags.PerfHalfAdvert ) ? 1f : 0.1f; }
	}

	// To avoid ad clustering, the random generator is seeded once
	protected static float mRandom
	{
		get
		{
			if (!mIsSeedInitialized)
			{
				mIsSeedInitialized = true;

				DateTime t = DateTime.Now;
				// Setting Random.seed resets Unity's shared generator, so this runs only on the
				// first read. The long-to-int casts keep only the low bits.
				Random.seed = t.Millisecond ^ (t.Minute * 63) ^ (t.Hour * 4095) ^ (t.DayOfYear * 262143) ^ (t.Year * 16777215) ^ (int)(t.Ticks * 31) ^ (int)(Global.RealtimeSeconds() * 9999991);
			}

			return Random.value;
		}
	}

	public abstract void ResetAdSamples();

	public abstract int GetAdRectCount();

	public abstract AdStatistics CollectAdData();

	public virtual void ResetVisibility()
	{
		this.VisibleArea = 0;
	}

	private static readonly List<AdSlotBase> mEnabledSlots = new List<AdSlotBase>();
	private static List<AdSlotBase> mTrackedSlots;
	private static Action<AdSlotBase> mOnEnter;
	private static Action<AdSlotBase> mOnLeave;

	/// <summary>The enabled ad slots enter the list, those enabled now and each one as it is enabled (onEnter hears it);
	/// a slot that is disabled leaves it (onLeave hears it).</summary>
	public static void Track(List<AdSlotBase> slots, Action<AdSlotBase> onEnter, Action<AdSlotBase> onLeave)
	{
		mTrackedSlots = slots;
		mOnEnter = onEnter;
		mOnLeave = onLeave;
		// A copy is iterated so that callbacks which enable or disable slots do not change the
		// list being walked.
		foreach (AdSlotBase slot in mEnabledSlots.ToArray())
		{
			slot.EnterTracking();
		}
	}

	/// <summary>A new run of the application (State.ClearInstances): no slot of the run before is enabled or tracked.</summary>
	internal static void Forget()
	{
		mEnabledSlots.Clear();
		mTrackedSlots = null;
	}

	private void EnterTracking()
	{
		// The Contains check keeps a slot reached by both Track and OnEnable from being added, or
		// announced to onEnter, twice.
		if (mTrackedSlots != null && !mTrackedSlots.Contains(this))
		{
			mTrackedSlots.Add(this);
			mOnEnter(this);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		if (!mEnabledSlots.Contains(this))
		{
			mEnabledSlots.Add(this);
		}
		EnterTracking();
	}

	public override void OnDisable()
	{
		base.OnDisable();
		// Remove does nothing if the slot is absent.
		mEnabledSlots.Remove(this);
		if (mTrackedSlots != null)
		{
			mTrackedSlots.Remove(this);
			mOnLeave(this);
		}
	}
}
