/*
 * Base for the platform push-message managers: it binds to the native plugin class
 * "PushMessagePlugin" and declares the register, schedule and cancel calls as empty virtuals that
 * subclasses override. ShowPushMessage turns a received message into a queued notification popup.
 */
using App.Core;

public abstract class PushMessagePluginManager : PluginManager
{
    protected override string PluginClassName() => "PushMessagePlugin";

    public virtual void Register(string id) {}

    public virtual void ScheduleMessage(string id, int seconds) {}

    public virtual void ScheduleMessage(string id, int seconds, string ticker, string title, string text) {}

    public virtual void CancelSchedule(string id) {}

    public virtual void CancelAllSchedules() {}

    public virtual void CancelSchedulesWithPrefix(string idPrefix) {}

    /// <summary>
    /// Uses the fixed push-message icon for every message, so only the title and description vary.
    /// </summary>
    protected void ShowPushMessage(string title, string description) {
        var instance = State.Get<StateNotificationPopup>();
        var entry = new StateNotificationPopup.NotificationEntry {
            title = title,
            description = description,
            iconPath = StringTable.Translate("StateNotificationPopup.IconPath.PushMessage")
        };
        instance.EnqueueEntry(entry);
    }
}
