/*
 * Starts a session with an advertiser id and key, sending EnableDebugMode first when the tracking
 * log category is on. Events are forwarded only after that; earlier TrackEvent calls are logged as
 * warnings and dropped.
 */
using App.Core;

public class HasOffersPluginManager : PluginManager
{
	private bool sessionStarted;
	protected override string PluginClassName()
	{
		{
			return "HasOffersPlugin";
		}
	}
	public override void Setup()
	{
	}
	public void StartSession(string advertiserId, string appKey)
	{
		if (Global.IsLogCategoryEnabled(LogCat.TRACKING))
		{
			this.SendCommand("EnableDebugMode", new string[0]);
		}
		this.SendCommand("StartSession", new string[]
		{
			advertiserId,
			appKey
		});
		this.sessionStarted = true;
	}
	public void TrackEvent(string eventId)
	{
		if (!this.sessionStarted)
		{
			Global.LogWarning("hasoffers session not started", null);
			return;
		}
		Global.LogCategoryMessage(LogCat.TRACKING, "HasOffers tracked event: " + eventId);
		this.SendCommand("TrackAction", new string[]
		{
			eventId
		});
	}
}
