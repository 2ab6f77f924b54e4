/*
 * Android push-message manager that sends commands to the native plugin and keeps a
 * ScheduledNotification record per id in the user config. Those records let a schedule be
 * cancelled later by id or by id prefix, and let a rescheduled id keep its request code. Native
 * callbacks arrive as ';'-separated text, and a "receive" callback shows a popup. In the editor,
 * SendCommandInEditor answers commands itself and simulates a scheduled message with Timer.
 */
using System;
using App.Core;
using Magic.Game.Common.User;

public class PushMessageAndroidManager : PushMessagePluginManager
{
    protected override void Callback(string message) {
        if (!string.IsNullOrEmpty(message)) {
            // A "receive" callback has the layout receive;id;title;text; for example
            // "receive;x;Hello;World" logs x and shows a popup titled Hello with text World. Other
            // commands are ignored.
            ReturnParams = message.Split(';');
            var str = ReturnParams[0];
            if (str != null) {
                switch (str) {
                    case "receive":
                        global::App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "received a push message: " + ReturnParams[1]);
                        ShowPushMessage(ReturnParams[2], ReturnParams[3]);
                        break;
                }
            }
        }

        // Runs for every callback, empty ones included: on mobile, an active manager closes itself
        // afterwards.
        if (global::App.Core.Global.CurrentPlatform() == ApplicationPlatform.MOBILE && IsActive()) Close();
    }

    public override void CancelAllSchedules() {
        var xmlUserConfig = State.Get<UserConfigManager>().Config;
        // Cancels each stored schedule by id, so the native side gets one cancelSchedule per
        // record.
        foreach (var notification in xmlUserConfig.ScheduledNotifications) CancelSchedule(notification.Id);
    }

    public override void CancelSchedulesWithPrefix(string idPrefix) {
        global::App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "cancel all scheduled messages with id " + idPrefix);
        var xmlUserConfig = State.Get<UserConfigManager>().Config;
        // Prefix match on the stored ids; for example the prefix "daily" matches "daily1" and
        // "daily2".
        var list = xmlUserConfig.ScheduledNotifications.FindAll(x => x.Id.StartsWith(idPrefix));
        foreach (var notification in list) CancelSchedule(notification.Id);
    }

    public override void CancelSchedule(string id) {
        // Off mobile, scheduled messages exist only as Timer callbacks, and this clears all of
        // them, not just the one for this id.
        if (global::App.Core.Global.CurrentPlatform() != ApplicationPlatform.MOBILE) Timer.Clear();

        var xmlUserConfig = State.Get<UserConfigManager>().Config;
        var scheduledNotification = xmlUserConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        // An unknown id sends nothing; otherwise the native side gets the stored request code and
        // the three stored translations.
        if (scheduledNotification == null) return;
        global::App.Core.Global.LogCategoryMessage(LogCat.PLUGINS,
            "cancel message schedule " + id + " request code: " + scheduledNotification.RequestCode);
        var translations = scheduledNotification.GetTranslations();
        SendCommand("cancelSchedule", new[] {
            scheduledNotification.RequestCode.ToString(),
            translations[0],
            translations[1],
            translations[2]
        });
    }

    protected override string SendCommandInEditor(string command, out string result, params string[] args) {
        switch (command) {
            case "register":
                result = "register;";
                return null;
            // args follow the order ScheduleMessage sends: request code, ticker, title, text,
            // seconds; the popup shows title and text after args[4] seconds.
            case "schedule":
                result = "schedule";
                var num = Convert.ToInt32(args[4]);
                Timer.AddAfterSeconds(() => ShowPushMessage(args[2], args[3]), num);
                return null;
            default:
                global::App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "PushMessagePluginManager.ForgeCall(" + command + ")", null);
                return base.SendCommandInEditor(command, out result);
        }
    }

    public override void Register(string id) => SendCommand("register", id);

    public override void ScheduleMessage(string id, int seconds) {
        // Looks up the ticker, title and message under LocalPushNotification.<id>.*.
        var ticker = StringTable.Translate("LocalPushNotification." + id + ".Ticker");
        var title = StringTable.Translate("LocalPushNotification." + id + ".Title");
        var text = StringTable.Translate("LocalPushNotification." + id + ".Message");
        ScheduleMessage(id, seconds, ticker, title, text);
    }

    public override void ScheduleMessage(string id, int seconds, string ticker, string title, string text) {
        // The code is obtained before the record is stored, so a rescheduled id reuses its code
        // and the native side can replace the old schedule.
        var requestCode = GetRequestCode(id);
        global::App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "scheduling message " + id + " in " + seconds + " seconds");
        SendCommand("schedule", requestCode.ToString(), ticker, title, text, seconds.ToString());
        StoreSchedule(id, requestCode, ticker, title, text);
        // StoreSchedule only changes the in-memory config, so this save persists the record.
        State.Get<UserConfigManager>().Save();
    }

    /// <summary>
    /// An existing id keeps its code; a new id gets the highest stored code plus one, e.g. stored
    /// codes 3 and 7 give 8, and an empty list gives 1.
    /// </summary>
    private int GetRequestCode(string id) {
        var xmlUserConfig = State.Get<UserConfigManager>().Config;
        var scheduledNotification = xmlUserConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        if (scheduledNotification != null) return scheduledNotification.RequestCode;
        var num = 0;
        foreach (var other in xmlUserConfig.ScheduledNotifications)
            if (other.RequestCode > num)
                num = other.RequestCode;

        return num + 1;
    }

    private void StoreSchedule(string id, int requestCode, string ticker, string title, string text) {
        var xmlUserConfig = State.Get<UserConfigManager>().Config;
        var scheduledNotification = xmlUserConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        // Updates the record for a known id in place, so each id keeps at most one record.
        if (scheduledNotification != null) {
            scheduledNotification.RequestCode = requestCode;
            scheduledNotification.SetTranslations(ticker, title, text);
        } else {
            var item = new ScheduledNotification(id, requestCode, ticker, title, text);
            xmlUserConfig.ScheduledNotifications.Add(item);
        }
    }
}
