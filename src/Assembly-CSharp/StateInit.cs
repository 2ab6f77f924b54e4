using App.Core;

/// <summary>The application's start-up: LoadingFinished once the start-up states have loaded the package's bundles
/// (StateLoading is loaded), from when on the managers keep their data saved.</summary>
public class StateInit : State
{
	public bool LoadingFinished
	{
		get
		{
			StateLoading loading = State.Get<StateLoading>();
			return loading.IsLoaded() && !loading.LoadingFailed;
		}
	}
}
