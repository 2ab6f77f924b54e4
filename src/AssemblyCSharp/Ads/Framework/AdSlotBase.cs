using System;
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
}
