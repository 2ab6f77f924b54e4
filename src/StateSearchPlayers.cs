/*
 * Searches for players by a name pattern through the shared network transfer state and lets the
 * user pick one. OnShow queues a FindPlayers command and attaches the transfer state as a child.
 * When that child changes, OnChildChanged drops results whose names are already in ExistingNicks,
 * then selects a single remaining player, shows a button list for several, or sets an error
 * caption for none. Pattern and ExistingNicks are cleared on hide, so callers set them before each
 * show.
 */
using System.Collections.Generic;
using AdGeometry;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateSearchPlayers : State
{
    #region Members

    public string Pattern;

    public FindPlayers.PlayerEntry SelectedPlayer;

    public Button ButtonBack;

    public Canvas CanvasResult;

    // existing nicks
    public List<string> ExistingNicks = new List<string>();

    #endregion

    public override void OnChildChanged(ControlNode n)
    {
        base.OnChildChanged(n);
        StateNetworkTransfer con = n as StateNetworkTransfer;
        if (con != null && !con.HadError)
        {
            FindPlayers cmd = con.FindCommand<FindPlayers>();
            if (cmd != null && !cmd.HasError() && cmd.players != null)
            {
                // Walks backwards so removing an entry does not shift the entries still to be
                // checked. For example, with names "Ann" and "bob" and ExistingNicks holding
                // "BOB", index 1 is removed first, "Ann" remains, and she is selected.
                for (int i = cmd.players.Count - 1; i >= 0; i--)
                {
                    FindPlayers.PlayerEntry player = cmd.players[i];
                    string conflict = ExistingNicks.Find(x => x.Equals(player.name, System.StringComparison.CurrentCultureIgnoreCase));
                    if (!string.IsNullOrEmpty(conflict))
                    {
                        cmd.players.Remove(player);
                    }
                }

                if (cmd.players.Count == 0)
                {
                    Find<StateError>().Text.SetCaption(StringTable.Translate("StateSearchPlayers.NotFound"));
                    // Returns without closing, so the state stays open with the message.
                    return;
                }
                else if (cmd.players.Count == 1)
                {
                    SelectedPlayer = cmd.players[0];
                }
                else
                {
                    ShowResult(cmd.players);
                    return;
                }
            }
        }

        // Reached on a transfer error, a missing or failed command, or a single match.
        // SelectedPlayer stays null unless it was set just above.
        Close();
    }

    /// <summary>
    /// Frees all memory, this state needs.
    /// </summary>
    public override void OnHide()
    {
        this.Pattern = string.Empty;
        this.ExistingNicks.Clear();
        State.Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
    }

    /// <summary>
    /// Called before entering the state.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // Register to the menu bar manager
        State.Get<MenuBarManager>().Register(this);

        SelectedPlayer = null;
        IsModal = true;

        // Patterns shorter than three characters send no request.
        if (!string.IsNullOrEmpty(Pattern) && Pattern.Length >= 3)
        {
            FindPlayers search = new FindPlayers(this, Pattern);

            // The command is added before the transfer state becomes a child, because AddCommand
            // fails while that state is active.
            State.Get<StateNetworkTransfer>().AddCommand(search);
            this.AddChildNode(State.Get<StateNetworkTransfer>());
        }
        else
        {
            this.Find<StateError>().Text.SetCaption(StringTable.Translate("StateSearchPlayers.TooShortPattern"));
        }
    }

    private void ShowResult(List<FindPlayers.PlayerEntry> result)
    {
        this.Show(GuiReader.LoadGui(this, "StateSearchPlayers", null));

        ButtonBack.OnClick = b => Close();

        List<Button> childlist = new List<Button>(CanvasResult.GetAllControlsByType<Button>());
        for (int i = 0; i < childlist.Count; i++)
        {
            // Copies the index so each click handler captures its own value instead of the shared
            // loop variable.
            int idx = i;
            // Results beyond the number of buttons in CanvasResult are not shown, and spare
            // buttons are hidden.
            if (idx < result.Count)
            {
                childlist[idx].Visible = true;
                childlist[idx].SetCaption(result[idx].name);
                childlist[idx].OnClick = b =>
                    {
                        SelectedPlayer = result[idx];
                        Close();
                    };
            }
            else
            {
                childlist[i].Visible = false;
            }
        }
    }
}
