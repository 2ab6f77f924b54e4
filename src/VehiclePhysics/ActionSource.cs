using System;
using System.Collections.Generic;
using App.Core;

namespace VehiclePhysics
{
	/// <summary>The source of a check run: it makes the list of timed checks for a context and hears of each
	/// check that passed. Aborted, when set, picks the log lines that the run expects (they are kept out of the
	/// log's errors while the run goes).</summary>
	public abstract class ActionSource
	{
		public Predicate<string> Aborted;

		/// <summary>The runner that runs this source's checks.</summary>
		public CheckRunner context;

		/// <summary>
		/// Called once, by the CheckRunner constructor. The runner reads the first entry at once,
		/// so the list must not be empty.
		/// </summary>
		public abstract List<TimedCheck> Get(CheckContext context);

		/// <summary>A check passed: the runner reports it with its number (the log stays quiet while checks run).</summary>
		public virtual void Report(TimedCheck check, int index)
		{
			// The index is zero-based, so index 0 is reported as "check 1". The text is escaped
			// because it sits inside a quoted TeamCity message value.
			this.context.Report("##teamcity[message text='" + LogFileWriter.Escape("check " + (index + 1) + " passed: " + check.Describe()) + "']");
		}
	}
}
