using System.Collections.Generic;

/// <summary>The analytics plug-in that hears the application's tracking (State.TrackingListener): the pages
/// (states) shown, errors, and events with their parameters, timed or not.</summary>
public interface ITrackingListener
{
	void OnControlNodeAdded(ControlNode sender);

	void OnControlNodeRemoved(ControlNode sender);

	void OnPageView();

	void OnError(string errorId, string message, string errorClass);

	void LogEvent(string eventName, Dictionary<string, string> parameter = null);

	/// <summary>
	/// Pairs with EndTimedEvent, which takes only the event name, so the name is what ties the two
	/// calls together.
	/// </summary>
	void LogTimedEvent(string eventName, Dictionary<string, string> parameter = null);

	void EndTimedEvent(string eventName);
}
