using GameServerCalls;
using App.Core;
using App.Configuration;
using Achievements2;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using System.Linq;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// State game menu public duel class.
/// </summary>
public class StateGameMenuPublicDuel : State
{
    /// <summary>
    /// Seconds to wait before refetching the ranking.
    /// </summary>
    private const int RankingRefreshSeconds = 600;

    /// <summary>
    /// The canvas content.
    /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasContent;

    /// <summary>
    /// The button start.
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonStart;

    /// <summary>
    /// The canvas rank.
    /// </summary>
    public Magic.Gui.Unity.Controls.Canvas CanvasRank;

    /// <summary>
    /// The user configuration
    /// </summary>
    private Magic.Game.Common.User.XmlUserConfig mUserConfig;

    /// <summary>
    /// The timestamp of the last fetch to the duel ranking.
    /// </summary>
    private float mLastRankingFetch;

    /// <summary>
    /// The player nickname
    /// </summary>
    private string mPlayerNickname;

    /// <summary>
    /// The duel configuration.
    /// </summary>
    private AcquiredDuelData mDuel;

    /// <summary>
    /// The ranking int.
    /// </summary>
    private List<GetRankingCommand.RankingEntry> mRanking;

    /// <summary>
    /// The ranking rows of the list.
    /// </summary>
    private List<Canvas> mRankingRows = new List<Canvas>();

    /// <summary>
    /// Gets or sets the ranking.
    /// </summary>
    /// <value>the ranking.</value>
    public List<GetRankingCommand.RankingEntry> RankingInt
    {
        // The getter returns the stored list without copying it, so callers share it with
        // UpdateRanking.
        get
        {
            return this.mRanking;
        }

        // Any assignment restarts the refresh window in FetchRanking, even when the assigned list
        // is null.
        set
        {
            this.mLastRankingFetch = Global.RealtimeSeconds();
            this.mRanking = value;
        }
    }

    /// <summary>
    /// Ons the finished child.
    /// </summary>
    /// <param name="node">The child that finished.</param>
    public override void OnControlNodeChanged(ControlNode node)
    {
        // Reacts when the StateNetworkTransfer child opened by AcquireDuel or FetchRanking
        // finishes. Both commands are looked up, because the same transfer may carry either one.
        base.OnControlNodeChanged(node);

        if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer transfer = node as StateNetworkTransfer;

            if (transfer != null && !transfer.HadError)
            {
                AcquireDuelRequest duelRequest = transfer.FindCommand<AcquireDuelRequest>();

                if (duelRequest != null && !duelRequest.HasError())
                {
                    // StartDuel and IsDuelTrack read mDuel, so it has to be stored before
                    // StartDuel runs.
                    this.mDuel = duelRequest.Duel;

                    this.StartDuel();
                }

                GetDuelRankingRequest rankingRequest = transfer.FindCommand<GetDuelRankingRequest>();

                if (rankingRequest != null && !rankingRequest.HasError())
                {
                    // Assigning through the property also stamps the fetch time used by
                    // FetchRanking.
                    this.RankingInt = rankingRequest.Leaders;

                    this.UpdateRanking();
                    this.CanvasContent.RefreshLayout();
                }
            }
            else
            {
                // When the transfer failed, whatever ranking is still cached is redrawn. If
                // nothing was ever fetched, UpdateRanking returns early.
                this.UpdateRanking();
                this.CanvasContent.RefreshLayout();
            }
        }
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        // Clears any duel left over from an earlier visit, so a ranking-only transfer cannot start
        // a stale duel.
        this.mDuel = null;
        this.mUserConfig = State.Get<UserConfigManager>().Config;
        this.mPlayerNickname = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;

        GuiLayout layout = (GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameMenuPublicDuel", null);
        base.ApplyLayout(layout);

        // The template row stays hidden until UpdateRanking finds at least one entry.
        this.CanvasRank.Visible = false;
        this.ButtonStart.OnClick = this.OnButtonStart;

        // An auto-started duel skips the ranking fetch entirely.
        if (State.Get<StateGameMenuDuel>().NextDuelInfo != null  && State.Get<StateGameMenuDuel>().NextDuelInfo.AutoStart)
        {
            this.AcquireDuel();
        }
        else if (!this.FetchRanking())
        {
            // FetchRanking returned false because the cached ranking is still fresh. No transfer
            // will arrive to trigger a redraw, so it is drawn here.
            this.UpdateRanking();
        }

        // NextDuelInfo is consumed once, so the next visit does not auto-start again.
        State.Get<StateGameMenuDuel>().NextDuelInfo = null;
    }

    /// <summary>
    /// Gets the index of the current.
    /// </summary>
    /// <returns>The index.</returns>
    /// <param name="ranking">The list.</param>
    private int GetCurrentIndex(List<GetRankingCommand.RankingEntry> ranking)
    {
        // Returns the first index whose nickname equals the player's nickname exactly, or -1 when
        // the list is empty or the player is absent.
        int index = -1;

        for (int i = 0; i < ranking.Count; i++)
        {
            if (ranking[i].Nickname == this.mPlayerNickname)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Updates the ranking.
    /// </summary>
    private void UpdateRanking()
    {
        // CanvasRank is the template and also shows entry 0. Each further entry gets a clone
        // stacked below it.
        if (this.RankingInt == null)
        {
            return;
        }

        int currentIndex = this.GetCurrentIndex(this.RankingInt);

        // Clones from an earlier draw are detached first, so repeated redraws do not pile up rows.
        foreach (Canvas oldRow in this.mRankingRows)
        {
            oldRow.Detach();
        }

        this.mRankingRows.Clear();

        int count = this.RankingInt.Count;

        // An empty list hides the template and creates no clones.
        this.CanvasRank.Visible = count > 0;

        float? top = this.CanvasRank.GetTop();

        for (int  i = 1; i < count; i++)
        {
            Canvas row = this.CanvasRank.Clone(true) as Canvas;

            row.Visible = true;

            if (row != null)
            {
                float? previousTop = top;
                float? height = this.CanvasRank.GetHeight();
                // Each clone sits one template height below the previous row. For example, top 100
                // and height 40 give rows at 140, 180 and 220. If either value is missing, the row
                // gets a null top.
                float? nextTop = previousTop.HasValue && height.HasValue ? new float?(previousTop.Value + height.Value) : default(float?);

                top = nextTop;
                row.SetTop(top);

                row.SetEnabled((i < count));

                if (row.IsEnabledInTree())
                {
                    // Only the row at the player's index gets its highlight shown.
                    this.UpdateRow(row, this.RankingInt[i], currentIndex == i);
                }

                this.CanvasRank.GetParent().AddChild(row);
                this.mRankingRows.Add(row);
            }
        }

        if (count > 0)
        {
            this.CanvasRank.Visible = true;
            // Entry 0 is written into the template after the loop. Clones were taken before this
            // write, but each clone received its own UpdateRow above.
            this.UpdateRow(this.CanvasRank, this.RankingInt[0], currentIndex == 0);
        }
    }

    /// <summary>
    /// Updates the control.
    /// </summary>
    /// <param name="control">Control.</param>
    /// <param name="entry">Ranking row.</param>
    /// <param name="highlighted">If set to <c>true</c> the row is highlighted.</param>
    private void UpdateRow(Control control, GetRankingCommand.RankingEntry entry, bool highlighted)
    {
        // Every lookup is optional, so the same method fills the template and the clones even when
        // a layout lacks some element.
        Image highlight = control.GetControlById<Image>("ImageHighlight");

        if (highlight != null)
        {
            highlight.Visible = highlighted;
        }

        Label label = control.GetControlById<Label>("LabelRank");

        if (label != null)
        {
            // A rank id of zero or below is shown as "--".
            if (entry.Id > 0)
            {
                label.SetCaption(entry.Id.ToString());
            }
            else
            {
                label.SetCaption("--");
            }
        }

        Image flag = control.GetControlById<Image>("ImageFlag");

        if (flag != null)
        {
            flag.SetTexture(this.GetRankingFlag(entry));
        }

        label = control.GetControlById<Label>("LabelName");

        if (label != null)
        {
            Color color = label.GetTextColor();

            // The name is forced fully opaque, whatever alpha the layout gave the label.
            color.a = 1;
            label.SetTextColor(color);

            // The nickname doubles as a string table key and falls back to itself when no
            // translation exists.
            label.SetCaption(StringTable.TranslateWithFallback(entry.Nickname, entry.Nickname));
        }

        label = control.GetControlById<Label>("LabelResult");

        if (label != null)
        {
            // A value of zero or below is shown as "0".
            if (entry.Extra > 0)
            {
                label.SetCaption(entry.Extra.ToString());
            }
            else
            {
                label.SetCaption("0");
            }
        }
    }

    /// <summary>
    /// Gets the ranking flag.
    /// </summary>
    /// <returns>The ranking flag.</returns>
    /// <param name="entry">Ranking row.</param>
    private Texture2D GetRankingFlag(GetRankingCommand.RankingEntry entry)
    {
        // The country picks the edition. Flags is passed on as the location id within that
        // edition.
        XmlAppEdition edition = AppConfig2.GetSection<XmlAppSectionEditions>().GetEdition(entry.Country);
        int locationId = entry.Flags;

        if (edition != null)
        {
            return this.GetFlagTexture(edition, locationId);
        }

        // A country without a matching edition gets the INT flag.
        return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/INT.png") as Texture2D;
    }

    /// <summary>
    /// Gets the flag texture.
    /// </summary>
    /// <returns>The flag texture.</returns>
    /// <param name="edition">The edition.</param>
    /// <param name="locationId">The location id.</param>
    private Texture2D GetFlagTexture(XmlAppEdition edition, int locationId)
    {
        string flag = string.Empty;

        if (edition != null)
        {
            // Editions that define locations pick the flag per location. Others use one
            // edition-wide flag.
            if (edition.Locations.Length > 0)
            {
                flag = edition.GetLocationFlag(locationId);
            }
            else
            {
                flag = edition.Flag;
            }
        }

        // An empty flag name falls back to INT, so a texture path is always built.
        return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/" + ((flag.Length > 0) ? flag : "INT") + ".png") as Texture2D;
    }

    /// <summary>
    /// Fetchs the ranking.
    /// </summary>
    /// <returns>True if the ranking was refreshed.</returns>
    private bool FetchRanking()
    {
        // For example, a fetch at 1000 s and a return at 1500 s gives 500 s, and the cached list
        // is kept. A return at 1700 s gives 700 s, which is over 600, so the ranking is fetched
        // again.
        float elapsed = Global.RealtimeSeconds() - this.mLastRankingFetch;

        if (this.RankingInt == null || elapsed > StateGameMenuPublicDuel.RankingRefreshSeconds)
        {
            // public ranking
            GetDuelRankingRequest request = new GetDuelRankingRequest(this, State.Get<ModeGameRace>().GetMaxPlayerCount(), GetDuelRankingRequest.RankingType.Global);

            // The result arrives in OnControlNodeChanged, which stores it and redraws.
            State.Get<StateNetworkTransfer>().AddCommand(request);
            // SilentError is set on the shared transfer state before the child opens. Failures
            // still reach OnControlNodeChanged through HadError.
            State.Get<StateNetworkTransfer>().SilentError = true;
            this.OpenChild<StateNetworkTransfer>();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Fetchs the duel configuration info.
    /// </summary>
    private void AcquireDuel()
    {
        // The response is handled in OnControlNodeChanged, which calls StartDuel only when the
        // request had no error.
        AcquireDuelRequest request = new AcquireDuelRequest(this);

        State.Get<StateNetworkTransfer>().AddCommand(request);
        State.Get<StateNetworkTransfer>().SilentError = true;
        this.OpenChild<StateNetworkTransfer>();
    }

    /// <summary>
    /// Starts the duel.
    /// </summary>
    private void StartDuel()
    {
        // This relies on mUserConfig from OnLateEnable and mDuel from the finished request. The
        // config fields are filled from the duel fields exactly as named there.
        XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;

        State.Get<ModeGameRace>().Duel = this.mDuel;

        this.mUserConfig.GameMode = (Magic.Game.Common.User.GameMode)this.mDuel.Draws;
        this.mUserConfig.RaceType = 9;
        this.mUserConfig.Weather = this.mDuel.Losses;
        // The duel track is the first edition track whose Id equals mDuel.Wins, matched through
        // IsDuelTrack.
        this.mUserConfig.TrackName = edition.GetTracks().FirstOrDefault(this.IsDuelTrack).Name;

        GhostData.Ghost ghost = new GhostData.Ghost();

        ghost.Data = this.mDuel.OpponentName;
        ghost.Id = this.mDuel.PlayerName;
        ghost.IsLoaded = false;

        // The opponent record becomes the ghost entry, and its Points take the duel score.
        ghost.Entry = this.mDuel.OpponentRecord;
        ghost.Entry.Points = this.mDuel.Score.Value;

        // Loading falls back to the duel menu, not to this state.
        State.Get<StateLoading>().FallbackState = State.Get<StateGameMenuDuel>();
        State.Get<ModeMenu>().CheckSettingsAndContinue();
        State.Get<StateLoading>().CanCancelDownload = false;

        // The ghost and the player's own record are handed to the race after loading was
        // requested.
        State.Get<ModeGameRace>().RaceInfo.AddResult(ghost);
        State.Get<ModeGameRace>().RaceInfo.SetRankInfo(this.mDuel.OwnRecord);

        State.Get<ModeGameRace>().PlayerRankingInfo = this.mDuel.OwnRecord;
    }

    /// <summary>
    /// Event on button start up.
    /// </summary>
    /// <param name="button">The button pressed.</param>
    private void OnButtonStart(Button button)
    {
        this.AcquireDuel();
    }

    /// <summary>
    /// Predicate to compare track ids.
    /// </summary>
    /// <param name="track">The track to compare.</param>
    /// <returns>True if the track has the internal duel track id.</returns>
    private bool IsDuelTrack(XmlAppTrack track)
    {
        return track.Id == this.mDuel.Wins;
    }
}
