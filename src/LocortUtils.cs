using App.Core;

/// <summary>Text lookups of the notification scheduling (StateScheduleNotifications): the string table's entries.</summary>
public static class LocortUtils
{
	public static string Localize(string key)
	{
		return StringTable.Translate(key);
	}
}
