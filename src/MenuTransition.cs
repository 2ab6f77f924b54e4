using System;

/// <summary>A menu screen's transition to what a button opens: the transition is only drawn, so the action goes on at once.</summary>
public static class MenuTransition
{
	public static void Run(State state, Action action)
	{
		// A null or inactive state, or a null action, drops the call; nothing is kept for later.
		if (state != null && state.IsActive() && action != null)
		{
			action();
		}
	}
}
