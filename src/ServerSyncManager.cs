/*
 * Runs a sync as a queue of child states, one at a time. StartSync calls the registered listeners,
 * which may queue states through AddSyncState, and then runs the first queued state. Each time a
 * queued child finishes, OnChildFinished removes it and runs the next, and the sync ends when the
 * queue is empty. mSyncIsActive blocks a second StartSync until then. The manager also starts a
 * sync itself when it becomes enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;

public class ServerSyncManager : State {
    protected bool mSyncIsActive;
    private Action<ServerSyncManager> mOnSyncAction;
    protected List<State> mSyncStates = new List<State>();

    public void OnSync(Action<ServerSyncManager> action) {
        // Delegate combination keeps duplicates, so adding the same action twice makes it run
        // twice per sync; each removal takes off one copy.
        mOnSyncAction += action;
    }

    public void RemoveSyncListener(Action<ServerSyncManager> action) {
        mOnSyncAction -= action;
    }

    public override void OnChildFinished(ControlNode node) {
        State state = node as State;
        // A finished state that is not in the queue goes only to the base handling.
        if (state != null && mSyncStates.Contains(state)) {
            mSyncStates.Remove(state);
            if (mSyncStates.Count == 0) {
                SyncingActionFinished();
            } else {
                State newState = mSyncStates.First();
                Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager adding next from queue: " + newState);
                RunChildState(newState);
            }
        }
        base.OnChildFinished(node);
    }

    protected override void OnLateEnable() {
        base.OnLateEnable();
        StartSync();
    }

    public void AddSyncState(State state) {
        // A state that is already queued, or already running, is not queued again.
        if (mSyncStates.Contains(state)) {
            Global.Placeholder();
            return;
        }

        if (state.IsEnabled()) {
            Global.Placeholder();
            return;
        }

        Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager queuing state: " + state);
        mSyncStates.Add(state);
    }

    public void StartSync() {
        // With no listeners nothing starts, even if states are queued.
        if (mOnSyncAction == null) {
            return;
        }

        if (!IsEnabled()) {
            Global.LogWarning("sync manager not enabled", null);
            return;
        }

        if (mSyncIsActive) {
            Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager can not start sync because sync is already active");
            return;
        }

        Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager starting sync");
        mSyncIsActive = true;
        // Listeners run before the queue is read, so any states they add during this call are part
        // of this sync.
        mOnSyncAction(this);

        if (mSyncStates.Count > 0) {
            State newState = mSyncStates.First();
            Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager adding next from queue: " + newState);
            RunChildState(newState);
        } else {
            SyncingActionFinished();
        }
    }

    private void SyncingActionFinished() {
        Global.LogCategoryMessage(LogCat.ECONOMY, "ServerSyncManager syncing finished");
        // Only resets the flag; listeners are not notified.
        mSyncIsActive = false;
    } 

    // --- called by the economy manager under the names of its sync hooks ---
    public void AddSyncAction(State state) { AddSyncState(state); }

    public void RegisterOnStartCompleteCallback(Action<ServerSyncManager> action) { OnSync(action); }

    public void DeregisterOnStartCompleteCallback(Action<ServerSyncManager> action) { RemoveSyncListener(action); }
    /// <summary>Sends the achievement progress that was triggered since the last sync (the sync listeners queue their transfers).</summary>
    public void PutTriggeredAchievementProgress() {
        StartSync();
    }
}
