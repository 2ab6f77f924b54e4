namespace Achievements3
{
	/// <summary>A state that hosts a tracking plug-in (HasOffers, the Facebook plug-in, the tracking pixels): it runs
	/// the plug-in and reports each of the player's one-time events to it.</summary>
	public interface IPluginHost
	{
		/// <summary>Reports the event the first time it happens for this player (the user config remembers it).</summary>
		void TrackEventOnce(string eventName);
	}
}
