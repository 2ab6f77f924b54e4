/*
 * Accumulates per-category time and integral sums for MAXCATEGORIES (5) categories, plus an
 * impression counter. Callers add and read values by category index. Bounds are asserted only in
 * the editor, so in a player build an index outside 0 to 4 fails at the array access instead.
 */
using UnityEngine;

public class AdStatistics
{
	public const int MAXCATEGORIES = 5;
	
	private int mImpressionCount;

	private float[] mTimes = new float[MAXCATEGORIES];
	private float[] mIntegrals = new float[MAXCATEGORIES];
	
	public void RecordImpression ()
	{
		mImpressionCount++;
	}
	
	public void AddIntegral (float v, int cat)
	{
		if (Application.isEditor) {
			App.Core.Global.AssertWithMessage (cat >= 0 && cat < mIntegrals.Length, "Invalid category");
		}
		mIntegrals [cat] += v;
	}
	
	public void AddTime (float v, int cat)
	{
		if (Application.isEditor) {
			App.Core.Global.AssertWithMessage (cat >= 0 && cat < mTimes.Length, "Invalid category");	
		}
		mTimes [cat] += v;	
	}
	
	/// <summary>
	/// Clears the time and integral sums of every category; mImpressionCount is left unchanged.
	/// </summary>
	public void Reset ()
	{
		for (int i = 0; i < MAXCATEGORIES; i++) {
			mTimes [i] = 0f;
			mIntegrals [i] = 0f;
		}
	}
	
	public float GetIntegral (int cat)
	{
		if (Application.isEditor) {
			App.Core.Global.AssertWithMessage (cat >= 0 && cat < mIntegrals.Length, "Invalid category");	
		}

		return mIntegrals [cat];
	}
	
	public float GetTime (int cat)
	{
		if (Application.isEditor) {
			App.Core.Global.AssertWithMessage (cat >= 0 && cat < mTimes.Length, "Invalid category");
		}	

		return mTimes [cat];	
	}	
}
