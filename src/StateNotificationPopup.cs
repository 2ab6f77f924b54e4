using System.Collections.Generic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using App.Core;
using Achievements;

public class StateNotificationPopup : State
{
    #region Members

    /// <summary>
    /// ID used for achievement_tournament_attended.
    /// </summary>
    public const int ACHIEVEMENT_TOURNAMENT_ATTENDED = 39;

    /// <summary>
    /// Max notifications for queue
    /// </summary>
    private const int NOTIFICATION_MAX_STACK = 6;

    /// <summary>
    /// Animation time in seconds
    /// </summary>
    private const float ShowAnimationTime = 0.5f;

    private const int WAIT_TIME = 5;

    /// <summary>
    /// Canvas for content
    /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasContent;

    /// <summary>
    /// Canvas to place value
    /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasDialog;

    /// <summary>
    /// Image for Achievement
    /// </summary>
    public Image ImageIcon;

    /// <summary>
    /// Label for title of achiecment
    /// </summary>
    public Label LabelTitle;

    /// <summary>
    /// Label to place description
    /// </summary>
    public Text TextDesc;

    /// <summary>
    /// Flag if is moving where stop where needed
    /// </summary>
    private bool isMoving;

    /// <summary>
    /// Current animation position
    /// </summary>
    private Vector2 oldPosition;

    /// <summary>
    /// Offset for showing element
    /// </summary>
    private Vector2 offset;

    /// <summary>
    /// Animation destination
    /// </summary>
    private Vector2 outPosition;

    /// <summary>
    /// Offset for hide element
    /// </summary>
    private Vector2 outside;

    /// <summary>
    /// Timer for waiting
    /// </summary>
    private float waitTimer;

    /// <summary>
    /// Top position
    /// </summary>
    private Vector2 position;

    /// <summary>
    /// Bottom position no Ad
    /// </summary>
    private float positionY;

    /// <summary>
    /// Screen size the popup was laid out for
    /// </summary>
    private Vector2 scrCopy;

    private bool scrCopyChanged;

    /// <summary>
    /// Ad network plugin
    /// </summary>
    private AdMobPluginManager m_aAPI;

    /// <summary>
    /// Queue for displaying
    /// </summary>
    private Queue<NotificationEntry> notifications = new Queue<NotificationEntry>();

    /// <summary>
    /// Previous time of update call
    /// </summary>
    private float timeBefore = -1F;
    #endregion

    #region Methods

    /// <summary>
    /// Called before entering the state.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // The screen size is recorded on show. ShowFirst compares against it for each later entry
        // and reloads the layout if the size changed.
        scrCopy = new Vector2(ScreenManager.Width, ScreenManager.Height);
        m_aAPI = State.Get<AdMobPluginManager>();

        // cancel, if there are no notifications
        if (!ShowFirst())
        {
            Close();
        }
    }

    /// <summary>
    /// Called once per frame after LateUpdate, only gets called if state is visible.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // caltulate time
        if (timeBefore <= 0)
        {
            timeBefore = Global.AppTimeSeconds();
        }

        float passed = Global.AppTimeSeconds() - timeBefore;
        timeBefore = Global.AppTimeSeconds();

        // show animation
        if (isMoving)
        {
            // Lower and upper bounds are taken per axis, so clamping works in either direction.
            // Sliding from y=-80 to y=20 gives yout=-80 and ymax=20.
            float yout = oldPosition.y < outPosition.y ? oldPosition.y : outPosition.y;
            float ymax = yout == oldPosition.y ? outPosition.y : oldPosition.y;
            float xout = oldPosition.x < outPosition.x ? oldPosition.x : outPosition.x;
            float xmax = xout == oldPosition.x ? outPosition.x : oldPosition.x;
            // The position moves linearly, covering the whole offset in ShowAnimationTime. A 0.1 s
            // frame moves 20% of it. The clamp stops overshoot, so the position lands exactly on
            // the destination.
            float x = oldPosition.x + (passed / ShowAnimationTime) * offset.x;
            float y = oldPosition.y + (passed / ShowAnimationTime) * offset.y;
            y = Mathf.Clamp(y, yout, ymax);
            x = Mathf.Clamp(x, xout, xmax);
            CanvasDialog.SetX(x);
            CanvasDialog.SetY(y);
            oldPosition.x = x;
            oldPosition.y = y;
            if (oldPosition == outPosition)
            {
                this.EndAnimation(oldPosition);
            }
        }

        // wait animation
        if (waitTimer > 0)
        {
            waitTimer -= passed;
            if (waitTimer <= 0)
            {
                // Setting -1 stops the countdown from firing the slide-out a second time.
                waitTimer = -1;
                this.StartAnimation(outside);
            }
        }
    }

    /// <summary>
    /// Clears the queue.
    /// </summary>
    public void ClearQueue()
    {
        notifications.Clear();
    }

    /// <summary>
    /// Enqueues a notification.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="msg">The MSG.</param>
    /// <param name="icon">The icon.</param>
    /// <returns>False, if stack is full.</returns>
    public bool EnqueueNotification(string title, string msg, string icon)
    {
        // The entry on screen has already been dequeued, so up to six can wait besides the one
        // displayed.
        if (notifications.Count >= NOTIFICATION_MAX_STACK)
        {
            return false;
        }

        NotificationEntry n = new NotificationEntry();
        n.title = title;
        n.description = msg;
        n.iconPath = icon;

        this.EnqueueEntry(n);
        return true;
    }

    /// <summary>
    /// Pushes the achievement in the stack.
    /// </summary>
    /// <param name="a">The achievement.</param>
    /// <returns>The Notification, or NULL, if stack is full.</returns>
    public NotificationEntry EnqueueAchievement(AchievementBase a)
    {
        if (notifications.Count >= NOTIFICATION_MAX_STACK)
        {
            return null;
        }

        NotificationEntry n = CreateAchievementEntry(a);
        if (n != null)
        {
            this.EnqueueEntry(n);
            return n;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the notification.
    /// </summary>
    /// <param name="n">The n.</param>
    public void EnqueueEntry(NotificationEntry n)
    {
        if (n == null)
        {
            return;
        }

        notifications.Enqueue(n);
        // Only an inactive popup is attached here. An active one picks up new entries when the
        // current one finishes sliding out.
        if (!this.IsActive())
        {
            ControlNode.GetRoot().AddChild(this);
        }
    }

    /// <summary>
    /// Builds the notification.
    /// </summary>
    /// <param name="a">The achievement.</param>
    /// <returns>The notification to show</returns>
    public NotificationEntry CreateAchievementEntry(AchievementBase a)
    {
        // build notification
        NotificationEntry n = new NotificationEntry();
        n.iconPath = a.GetIconPath();
        n.title = a.GetTitle();
        n.description = a.GetDescription();

        string desc = StringTable.Translate("AchievementNotification");
        // The translated text wraps the achievement title through the %a% placeholder. A
        // translation without it drops the title.
        desc = desc.Replace("%a%", n.title);
        n.title = desc;
        return n;
    }

    /// <summary>
    /// Starts the animation.
    /// </summary>
    /// <param name="des">The destionation.</param>
    private void StartAnimation(Vector2 des)
    {
        oldPosition = new Vector2(CanvasDialog.GetBounds().x, CanvasDialog.GetBounds().y);
        outPosition = des;
        offset = outPosition - oldPosition;
        isMoving = true;
    }

    /// <summary>
    /// Shows the first.
    /// </summary>
    /// <returns>True when action started</returns>
    private bool ShowFirst()
    {
        // show Our Stuff at right place
        if (notifications.Count == 0)
        {
            return false;
        }

        // Resetting here keeps time that passed before this entry from eating into its slide-in or
        // wait.
        timeBefore = -1f; // reset time for restart
        waitTimer = WAIT_TIME;

        // get first element from queue and show it
        NotificationEntry n = notifications.Dequeue();
        if (n != null)
        {
            if (!scrCopyChanged)
            {
                if ((scrCopy.x != (float)ScreenManager.Width) || (scrCopy.y != (float)ScreenManager.Height))
                {
                    scrCopyChanged = true;
                }
            }

            // The layout is loaded on the first display or after a screen size change, and the
            // resting and offscreen positions are recalculated from it.
            if (RootControl == null || scrCopyChanged)
            {
                scrCopy = new Vector2(ScreenManager.Width, ScreenManager.Height);
                scrCopyChanged = false;
                // attach controls and display
                SetLayout(GuiReader.LoadGui(this, "StateNotificationPopup", null));
                RootControl.RefreshTooltipTree();
                RootControl.InvokeLayout();

                // calculate positions
                positionY = CanvasDialog.GetBounds().y;
                // The offscreen y is one full dialog height on the negative side of zero.
                outside = new Vector2(CanvasDialog.GetBounds().x, -CanvasDialog.GetBounds().height);
            }

            float bot = positionY;

            // check adnetwork offset
            if (this.m_aAPI != null && this.m_aAPI.Enabled && this.m_aAPI.IsVisible() && this.m_aAPI.AdHeight > 0)
            {
                bot += this.m_aAPI.AdHeight;
            }

            position = new Vector2(CanvasDialog.GetBounds().x, bot);

            // Maybe load icon from parameter string
            if (!string.IsNullOrEmpty(n.iconPath))
            {
                Texture2D tex = AssetBundleManager.LoadAssetForOwner(this, n.iconPath) as Texture2D;
                ImageIcon.SetTexture(tex);
            }

            // fill controls
            LabelTitle.SetCaption(n.title);
            TextDesc.SetCaption(n.description);

            CanvasDialog.RefreshLayout();
            // Every entry starts its slide from the same offscreen spot.
            CanvasDialog.SetX(outside.x);
            CanvasDialog.SetY(outside.y);

            this.StartAnimation(position);
        }
        else
        {
            Global.LogCategoryWarning(LogCat.DEFAULT, "StateNotificationPopup: Notification is null", null);
            Close();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ends the animation and decides if animation is hide animation
    /// close state if queue is empty
    /// </summary>
    /// <param name="position">The position.</param>
    private void EndAnimation(Vector2 position)
    {
        isMoving = false;

        // if not moving ... we finished sub animation
        if (position == outside)
        {
            // queue empty, so close
            if (!ShowFirst())
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Notification container.
    /// </summary>
    public class NotificationEntry
    {
        /// <summary>
        /// The description
        /// </summary>
        public string description;

        /// <summary>
        /// The title
        /// </summary>
        public string title;

        /// <summary>
        /// The icon
        /// </summary>
        public string iconPath;
    }

    #endregion
}
