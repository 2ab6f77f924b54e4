/*
 * Decides when to offer the rate-app prompt from counters kept in the user config: app starts,
 * recorded best times, and whole days since a stored UTC timestamp. A() must run first, because it
 * loads the config, computes the thresholds from the postpone count, counts the start and saves.
 * ShouldShowRating compares the counters with those thresholds. PostponeRating raises the postpone
 * count and clears the counters, which makes the next thresholds larger.
 */
using System;
using UnityEngine;

using Magic;
using Magic.Gui.Unity;
using Magic.Game.Common.User;

using App.Core;

public class RateAppManager : State
{
	const int BestTimesFactor = 3;
	const int DaysFactor = 10;
	const int StartsFactor = 7;

	private int m_BestTimesBase;
	private XmlGameUserConfig m_UserConfig;
	private int m_StartsBase;
	private int m_DaysBase;

	public RateAppManager()
	{
	}

	public override void A()
	{
		m_UserConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;

		if (m_UserConfig.RateDialog.Enabled)
		{
			// Index Later+1 grows each threshold with every postponement. With Later 0 the
			// thresholds are 7 starts, 10 days and 3 best times; with Later 1 they are 14, 20 and
			// 6.
			m_StartsBase = FibonacciRecursive(StartsFactor, m_UserConfig.RateDialog.Later + 1);
			m_DaysBase = FibonacciRecursive(DaysFactor, m_UserConfig.RateDialog.Later + 1);
			m_BestTimesBase = FibonacciRecursive(BestTimesFactor, m_UserConfig.RateDialog.Later + 1);
		
			m_UserConfig.RateDialog.AppStarts++;
			// Zero means no start has been stamped since the first run or the last postponement.
			if (m_UserConfig.RateDialog.TimestampTicks == 0)
			{
				DateTime fts = DateTime.Now.ToUniversalTime();
				m_UserConfig.RateDialog.TimestampTicks = fts.Ticks;
			}

			Get<UserConfigManager>().Save();
		}
	}
	
	public void RecordBestTime()
	{
		if (m_UserConfig.RateDialog.Enabled)
		{
			m_UserConfig.RateDialog.BestTimes++;
			Get<UserConfigManager>().Save();
		}
	}

	public void DisableRating()
	{
		m_UserConfig.RateDialog.Enabled = false;
		Get<UserConfigManager>().Save();
	}

	public void PostponeRating()
	{
		// The thresholds in the m_*Base fields are only recomputed on the next A() call.
		m_UserConfig.RateDialog.Later++;
		m_UserConfig.RateDialog.AppStarts = 0;
		m_UserConfig.RateDialog.BestTimes = 0;
		m_UserConfig.RateDialog.TimestampTicks = 0;
		Get<UserConfigManager>().Save();
	}

	public bool ShouldShowRating()
	{
		if (!m_UserConfig.RateDialog.Enabled)
			return false;

		DateTime dayn = DateTime.Now.ToUniversalTime();

		long ticks = (dayn.Ticks - m_UserConfig.RateDialog.TimestampTicks) / TimeSpan.TicksPerMillisecond;
		TimeSpan ts = TimeSpan.FromMilliseconds(ticks);

		bool result = (m_UserConfig.RateDialog.AppStarts >= m_StartsBase);
		// Best times and elapsed days only count before the first postponement; after that, only
		// the start count can trigger the prompt.
		result = result || (m_UserConfig.RateDialog.Later == 0 && !(m_UserConfig.RateDialog.BestTimes < m_BestTimesBase));
		result = result || (m_UserConfig.RateDialog.Later == 0 && !(ts.Days < m_DaysBase));

		return result;
	}

	/// <summary>
	/// f(0) and f(1) return factor, and each higher index sums the two below it. So f(2) is
	/// 2×factor and f(3) is 3×factor; with factor 7, index 3 gives 21.
	/// </summary>
	private int FibonacciRecursive(int factor, int i)
	{
		return (i < 2) ? factor : FibonacciRecursive(factor, i-2) + FibonacciRecursive(factor, i-1);
	}
}
