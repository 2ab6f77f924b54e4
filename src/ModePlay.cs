using System;
using Magic.Game.Common.Profile;

public class ModePlay : State
{
    public Action GotoModeMenuAction;

    /// <summary>
    /// Does nothing while loading would block, so callers must call again later.
    /// </summary>
    public virtual void ReturnToModeMenu()
    {
        // wait until StateLoading is finished, otherwise display flickers from
        // fade out to fade in.
        if (!((ControlNode) State.GetState<StateLoading>()).wouldBlockingOperationWait())
        {
            DeactivateState<StateLoading>();
            AssetBundleManager.ReleaseUnusedAssets();
            GC.Collect();
            // Must be assigned beforehand; invoked without a null check.
            GotoModeMenuAction();
        }
    }
}
