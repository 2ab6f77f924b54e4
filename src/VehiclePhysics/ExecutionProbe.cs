using System.Collections.Generic;
using Networking;

namespace VehiclePhysics
{
	/// <summary>The checks that probe the running game: after a short wait for the game to settle, its frame rate is
	/// measured and reported as the build statistics GameFPS and GameFPSWorst.</summary>
	public class ExecutionProbe : ActionSource
	{
		/// <summary>Seconds the game runs before the measuring starts.</summary>
		public const float SettleSeconds = 0.5f;

		/// <summary>Seconds over which the frame rate is measured.</summary>
		public const float MeasureSeconds = 1f;

		/// <summary>
		/// The settle check is listed before the measuring check so that start-up frames stay out
		/// of GameFPS and GameFPSWorst.
		/// </summary>
		public override List<TimedCheck> Get(CheckContext context)
		{
			return new List<TimedCheck>
			{
				new DelayTrigger(typeof(MagicApplication), SettleSeconds, "settle"),
				new FpsTrigger(typeof(MagicApplication), MeasureSeconds, "Game", "frame rate")
			};
		}
	}
}
