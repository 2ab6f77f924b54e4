namespace i
{
	/// <summary>Work that runs once the scenes of a state are loaded (AssetBundleManager.SchedulePostLoadingAction);
	/// false when it failed.</summary>
	public delegate bool InitWorldAction();
}
