using App.Core;

/// <summary>The mobile app's calls into the device (StateScheduleNotifications): local notifications go to the push plug-in.</summary>
public static class AppMobile
{
	/// <summary>Schedules a local notification in the given seconds; the text is the string table's entry of the key
	/// with the arguments filled in ({0}, {1}...): the title, the hour and the minutes, which a clock shows with two digits
	/// ("{1}:{2}": 7:04). An empty type schedules under the key.</summary>
	public static void ScheduleNotification(string type, double seconds, string textKey, params string[] args)
	{
		if (seconds <= 0)
		{
			return;
		}
		string id = string.IsNullOrEmpty(type) ? textKey : type;
		if (args.Length > 2) args[2] = args[2].PadLeft(2, '0');
		string text = string.Format(LocortUtils.Localize(textKey), args);
		string title = args.Length > 0 ? args[0] : string.Empty;
		State.Get<PushMessagePluginManager>().ScheduleMessage(id, (int)seconds, title, title, text);
	}
}
