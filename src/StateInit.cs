using App.Core;

/// <summary>The application's start-up: LoadingFinished once the start-up states have loaded the package's bundles
/// (StateLoading is loaded), from when on the managers keep their data saved.</summary>
public class StateInit : State
{
	/// <summary>
	/// Latched: once true it stays true, even if StateLoading later reports otherwise.
	/// </summary>
	private bool loadingFinished;

	public bool LoadingFinished
	{
		get
		{
			StateLoading loading = State.Get<StateLoading>();
			loadingFinished |= loading.IsLoaded() && !loading.LoadingFailed;  // kept: a race's loading, once finished, is made anew
			return loadingFinished;
		}
	}
}
