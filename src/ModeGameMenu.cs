using UnityEngine;
using App.Controls;
using App.Core;

/// <summary>
/// Mode game menu class.
/// </summary>
[ObfuscatorSkipTypeAttribute]
[ObfuscatorSkipPropertiesAttribute]
[ObfuscatorSkipFieldsAttribute]
public class ModeGameMenu : ModeMenu
{
    /// <summary>
    /// The ads camera.
    /// </summary>
    private Camera mCameraAds;

    /// <summary>
    /// The message of the day.
    /// </summary>
    public string MessageOfTheDay = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ModeGameMenu"/> ads camera is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled camera ads; otherwise, <c>false</c>.</value>
    public bool EnabledCameraAds
    {
        get
        {
            // Reads false when no CameraAds object was found.
            return this.mCameraAds != null && this.mCameraAds.enabled;
        }
        set
        {
            if (this.mCameraAds != null)
            {
                this.mCameraAds.enabled = value;
            }
        }
    }

    /// <summary>
    /// Checks the settings and continues without loading delay.
    /// </summary>
    public override void CheckSettingsAndContinue()
    {
        // Set before the base call so the loading state already skips its delay when the base
        // continues.
        State.Get<StateLoading>().NoDelay = true;

        base.CheckSettingsAndContinue();
    }

    /// <summary>
    /// Destroy this instance.
    /// </summary>
    public override void Cleanup()
    {
        // Cleared before the scene objects are destroyed, so EnabledCameraAds then reads false and
        // its setter does nothing.
        this.mCameraAds = null;

        Object.Destroy(GameObject.Find("Menu"));

        base.Cleanup();
    }

    /// <summary>
    /// In stack.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        AvatarCustomizer2.GetInstance().EnsureDressColors();

        // Re-shows the child that was active before, falling back to the main menu state when none
        // was active.
        this.ShowChild(this.ActiveChild ?? State.Get<StateGameMenuMain>());
        this.SetSceneVisible("Menu", false);
    }

    /// <summary>
    /// Handles the callback
    /// </summary>
    /// <param name="notification">Object of the callback.</param>
    /// <param name="callbackTriggered">If set to <c>true</c> callback triggered.</param>
    public override void HandleLoginNotification(object notification, ref bool callbackTriggered)
    {
        base.HandleLoginNotification(notification, ref callbackTriggered);

        if (notification is StateGameMenuLogin.ChallengeNotification)
        {
            StateGameMenuLogin.ChallengeNotification challenge = (StateGameMenuLogin.ChallengeNotification)notification;

            // save duel invitations
            State.Get<StateGameMenuFriendDuel>().NewChallenges = challenge.challengeCount;

            // NewChallenges is always updated above, so a zero count resets it; the popup is
            // queued only when there are invitations.
            if (challenge.challengeCount > 0)
            {
                StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();

                entry.title = StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
                entry.description = StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
                // The translated text carries a %c% placeholder that receives the invitation
                // count.
                entry.description = entry.description.Replace("%c%", challenge.challengeCount.ToString());
                entry.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");

                State.Get<StateNotificationPopup>().EnqueueEntry(entry);
            }

            // Marks the notification handled for any challenge notification, even when the count
            // is zero.
            callbackTriggered = true;
        }
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        this.ShowMenuUi();
        State.TrackEvent("menu", null);

        GameObject cameraObject = GameObject.Find("CameraAds");

        if (cameraObject != null)
        {
            this.mCameraAds = cameraObject.GetComponent<Camera>();
        }
    }

    /// <summary>
    /// Called when the mode changes.
    /// </summary>
    protected override void OnModeChanged(string mode)
    {
        base.OnModeChanged(mode);

        this.ShowMenuUi();
    }

    /// <summary>
    /// Sets the help button visibility, except on mobile.
    /// </summary>
    /// <param name="visible">If set to <c>true</c> the help button is shown.</param>
    public override void SetHelpButtonVisible(bool visible)
    {
        // On mobile the call is ignored, so the help button keeps its current visibility.
        if (Global.CurrentMagicPlatform() != MagicPlatform.MOBILE)
        {
            base.SetHelpButtonVisible(visible);
        }
    }

    /// <summary>
    /// Shows the menu user interface.
    /// </summary>
    protected virtual void ShowMenuUi()
    {
        Global.SetAudioListenerEnabled("Menu", true);
    }
}
