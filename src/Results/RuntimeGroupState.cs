namespace Results
{
	/// <summary>State of a group of runtime flags (XmlLocalSettingsApp.GsRuntimeGroups): the group's own flags are
	/// left as set, or all switched on, or all switched off (Global.SyncRuntimeFlags).</summary>
	public enum RuntimeGroupState
	{
		/// <summary>
		/// This is the first member, so it is the enum's default value.
		/// </summary>
		Individual,
		yL,
		yl
	}
}
