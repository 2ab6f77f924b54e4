/// <summary>The timing of the scheduled notifications of the race calendar (StateScheduleNotifications): how long a
/// calendar race runs after its start, and how far ahead of a race's start its notification is set.</summary>
public static class Settings
{
	/// <summary>A calendar race runs an hour from its start; a race that ended gets no notification.</summary>
	public const int RACE_DURATION_SECONDS = 60 * 60;

	/// <summary>The notification is set a minute ahead of the race's start in addition to the notice time.</summary>
	public const int SCHEDULING_PROGRESS_BUFFER = 60;
}
