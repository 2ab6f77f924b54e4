/*
 * Measures a screen-space ad rectangle as its share of the screen times the time it is shown.
 * UpdateVisibleArea takes the drawn rectangle each frame; NotifyNearInstances books the last
 * sample under a creative id; CollectAdData hands over the totals and starts fresh.
 */
using App.Core;
using UnityEngine;

public class AdSlotGui : AdSlotBase
{
	private AdStatistics mAd = new AdStatistics();
	private float mLastDuration;
	private float mLastIntegral;
	private Rect mLastRect;
	private bool mRenderedLastFrame;
	private float mVisibleTime;
	private int mLastFrame;
	public int MxmlId;

	public bool IsActive
	{
		// Only the first 30 s of unbroken visibility count toward area.
		get { return this.mVisibleTime <= 30; }
	}

	public bool SkipThisAd { get; private set; }

	public override void NotifyNearInstances(int adId)
	{
		this.mAd.AddIntegral( this.mLastIntegral, adId );
		this.mAd.AddTime( this.mLastDuration, adId );
	}

	public override void Awake()
	{
		base.Awake();
		// Sampled once, with the same share as AdSlot.
		this.SkipThisAd = AdSlotBase.mRandom > AdSlotBase.PercentageOfAdsEvaluated;
	}

	public override void ResetAdSamples()
	{
		this.mAd.Reset();
	}

	public override int GetAdRectCount()
	{
		return this.mAd == null ? 0 : 1;
	}

	public override AdStatistics CollectAdData()
	{
		if (this.SkipThisAd)
		{
			return null;
		}

		AdStatistics ad = this.mAd;
		this.mAd = new AdStatistics();
		return ad;
	}
	

	public override void ResetVisibility()
	{
		base.ResetVisibility();

		if (this.mRenderedLastFrame)
		{
			this.mRenderedLastFrame = false;
			return;
		}

		if (this.mLastTime != 0)
		{
			this.UpdateVisibleArea( this.mLastRect );
			this.mLastTime = 0;
		}
	}

	public void UpdateVisibleArea( Rect r )
	{
		if( this.SkipThisAd ) return;
		
		this.mRenderedLastFrame = true;
		int frame = Time.frameCount;
		// A first sample, a skipped frame or a clock going backwards restarts timing without
		// counting.
		if (this.mLastTime == 0 || this.mLastTime > Global.FocusedAppTimeSeconds() || mLastFrame != frame - 1)
		{
			this.mLastTime = Global.FocusedAppTimeSeconds();
			this.mLastFrame = frame;
			this.mVisibleTime = 0;
			return;
		}

		// Clips to the screen; for example, x = -20 with width 100 becomes x = 0 with width 80.
		if (r.x < 0)
		{
			r.width += r.x;
			r.x = 0;
		}
		if (r.y < 0)
		{
			r.height += r.y;
			r.y = 0;
		}
		if (r.x + r.width > Screen.width)
		{
			r.width = Screen.width - r.x;
		}
		if (r.y + r.height > Screen.height)
		{
			r.height = Screen.height - r.y;
		}

		this.mLastRect = r;

		this.mLastDuration = Global.FocusedAppTimeSeconds() - this.mLastTime;
		this.mLastTime = Global.FocusedAppTimeSeconds();
		this.mLastFrame = frame;

		this.mVisibleTime += this.mLastDuration;

		if( IsActive )
		{
			// A quarter of the screen shown for 0.02 s gives 0.005.
			this.VisibleArea =
				this.mLastIntegral =
					( r.width * r.height / (Screen.width * Screen.height) ) * this.mLastDuration;
		}
		else
		{
			this.VisibleArea =
				this.mLastIntegral =
					0.0f;
		}
	}
}
