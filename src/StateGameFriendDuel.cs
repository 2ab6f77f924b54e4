/*
 * Drives the friend duel screen: it loads the player's duels, group lists and per-opponent stats
 * from the server, keeps part of them in the offline profile, and starts new, accepted or replayed
 * duel races. Every server call is queued on the shared StateNetworkTransfer, and the results come
 * back through OnChildChanged, which reads each command type and may queue a second round of
 * requests. FriendDuels, FriendStatuses and GroupMembers cache the server data per nickname or
 * group. OfflineProfile keeps the remembered nicks, the ignored duels and friends, and the stored
 * replays. Both new duels and replays reach the race through SetUpDuel, which reads CurrentDuel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Achievements2;
using GameServerCalls;
using Networking;
using Results;

public class StateGameFriendDuel : State
{
    /// <summary>
    /// Count of open challenges. It drops by one, never below zero, when a challenge is accepted or
    /// declined here.
    /// </summary>
    public int NewChallenges;
    
    /// <summary>
    /// Win and played stats for opponents that have no duel entries. It is filled from stats
    /// results, and when an opponent's last entry is removed after a multiple-accept error.
    /// </summary>
    protected Dictionary<string, GetFriendDuelStatsRequest.DuelStats> FriendStatuses = new Dictionary<string, GetFriendDuelStatsRequest.DuelStats>();
    /// <summary>
    /// Duel entries grouped by the other player's nick. HandleDuels rebuilds it on each duel list
    /// result, and it stays null until the first one arrives.
    /// </summary>
    protected Dictionary<string, List<GetFriendDuelsRequest.FriendDuelEntry>> FriendDuels;
    protected FriendDuelData CurrentDuel;
    /// <summary>
    /// Group members keyed by group type, without the player's own entry. Each type can be added
    /// only once until ResetAllDuels clears the dictionary.
    /// </summary>
    protected Dictionary<GetGroupCommand.GroupType, List<GetGroupCommand.GroupEntry>> GroupMembers;
    /// <summary>
    /// Set when a second round of requests is queued, so that the next transfer result is read for
    /// replays and stats.
    /// </summary>
    protected bool HasPendingRequests;
    protected bool IsReplayDuel;
    protected string OpponentNick;
    protected string PlayerNick;
    protected XmlGameUserConfig UserConfig;
    protected XmlGameOfflineProfile OfflineProfile;
    /// <summary>
    /// The challenge being accepted, kept so that the accept result can be applied to it or
    /// removed.
    /// </summary>
    protected GetFriendDuelsRequest.FriendDuelEntry SelectedDuel;

    /// <summary>
    /// Reacts to the child screen that just closed. The search and watch screens lead to a
    /// challenge, a replay or a selected opponent. A network transfer result is read command type
    /// by command type, in the order below.
    /// </summary>
    public override void OnChildChanged(ControlNode newState)
    {
        base.OnChildChanged(newState);

        if (newState is StateEditGroup)
        {
            StateEditGroup group = newState as StateEditGroup;
			OnGroupEdited(group);
        }
        else if (newState is StateSearchPlayers)
        {
            StateSearchPlayers statePlayers = newState as StateSearchPlayers;
            if (statePlayers.SelectedPlayer != null)
            {
                CreateChallenge(statePlayers.SelectedPlayer.name);
            }
        }
        else if (newState is StateGameMenuFriendDuelWatch)
        {
            StateGameMenuFriendDuelWatch stateFriend = (newState as StateGameMenuFriendDuelWatch);
            if (stateFriend.SelectedReplay != null)
            {
                WatchReplay(stateFriend.SelectedReplay, stateFriend.SelectedReplay.TrackName);
            }
            else
            {
                // The nick is lowercased before the hook, while the FriendDuels keys keep the
                // spelling of the server data.
                string nick = stateFriend.FriendNick.ToLower();
                OnOpponentSelected(nick);
            }
        }
        else if (newState is StateNetworkTransfer)
        {
            StateNetworkTransfer stateTransfer = (newState as StateNetworkTransfer);
            if (stateTransfer != null)
            {
                // Group results are stored only when the transfer had no error. An error while the
                // race mode is active closes this screen instead.
                List<GetGroupCommand> groups = stateTransfer.FindCommands<GetGroupCommand>();
                if (!stateTransfer.HadError)
                {
                    foreach (GetGroupCommand group in groups)
                    {
                        HandleAdminGroup(group);
                    }
                }
                else if (State.Get<ModeGameRace>().IsActiveMode)
                {
                    Deactivate();
                }

                GetFriendDuelsRequest duels = stateTransfer.FindCommand<GetFriendDuelsRequest>();
                if (!stateTransfer.HadError && duels != null)
                {
                    // The duel list is indexed first because both follow-up builders read
                    // FriendDuels. One builds a fetch per open duel in which the player was
                    // challenged, the other a stats fetch per remembered nick that has no duel
                    // entry.
                    HandleDuels(duels.Entries);
                    List<ClientCommand> requests = AcceptOpenDuels();
                    List<ClientCommand> requests_top_up = AcceptFriendsWithounOpenDuels();
                    requests.AddRange(requests_top_up);
                    // Any follow-up requests go out as a quiet transfer, and the method returns.
                    // When that transfer comes back here, HasPendingRequests is set. If there are
                    // no follow-ups, the screen refreshes at once.
                    if (requests.Count > 0)
                    {
                        HasPendingRequests = true;
                        foreach (ClientCommand request in requests)
                        {
                            State.Get<StateNetworkTransfer>().AddCommand(request);
                        }
                        State.Get<StateNetworkTransfer>().SilentError = true;
                        QueueForActivation<StateNetworkTransfer>();
                        return;
                    }
                    else
                    {
                        RefreshDuelState();
                    }
                }

                if (HasPendingRequests)
                {
                    HasPendingRequests = false;
                    
                    // Second-round results: each fetched replay is stored only if its duel id is
                    // not stored yet.
                    List<GetFriendDuelRequest> replays = stateTransfer.FindCommands<GetFriendDuelRequest>();
                    foreach (GetFriendDuelRequest replay in replays)
                    {
                        if (replay == null || replay.HasError()) continue;
                        if (OfflineProfile.DuelReplays.Find(x => x.Slot.Equals(replay.DuelId)) == null)
                        {
                            this.CreateReplaysFromNetwork(replay);
                        }
                    }
                    // Saves whenever replay commands came back, even if every one was already
                    // stored.
                    if (replays.Count > 0)
                    {
                        State.Get<OfflineProfileManager>().Save();
                    }
                    
                    List<GetFriendDuelStatsRequest> players = stateTransfer.FindCommands<GetFriendDuelStatsRequest>();
                    foreach (GetFriendDuelStatsRequest player in players)
                    {
                        // A failed stats fetch removes that nick from the remembered list,
                        // compared without case, so it is not requested again.
                        if (player.HasError())
                        {
                            string nick = player.Player2;
                            if (!string.IsNullOrEmpty(nick)) OfflineProfile.DuelNicks.RemoveAll(x => x.Equals(nick, StringComparison.OrdinalIgnoreCase));
                            continue;
                        }
                        
                        // Dictionary.Add throws on a nick that is already a key, so each stats
                        // result must be for a different opponent.
                        this.FriendStatuses.Add(player.Stats.OpponentRecord.Nickname, player.Stats);
                    }
                    RefreshDuelState();
                }
                
                FriendDuelChallengeRequest response = stateTransfer.FindCommand<FriendDuelChallengeRequest>();
                // A new challenge: the server duel becomes CurrentDuel. The player's own record is
                // built locally with zero points, the edition name as country and the profile
                // location as flags.
                if (response != null && !response.HasError())
                {
                    CurrentDuel = response.Duel;
                    
                    XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
                    GetRankingCommand.RankingEntry player = new GetRankingCommand.RankingEntry();
                    player.Nickname = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
                    player.Country = edition.ToString();
                    player.Flags = State.Get<ProfileManager>().CurrentProfile.Player.Location;
                    player.Points = 0;
                    
                    CurrentDuel.OwnRecord = player;
                    
                    // The stats fetched beside the challenge supply the opponent record and the
                    // counts. Without them, the opponent record from the challenge is kept.
                    GetFriendDuelStatsRequest stats = stateTransfer.FindCommand<GetFriendDuelStatsRequest>();
                    if (stats != null && !stats.HasError()) {
                        CurrentDuel.OpponentRecord = stats.Stats.OpponentRecord;
                        CurrentDuel.Played = stats.Stats.Played;
                        CurrentDuel.Won = stats.Stats.Won;
                    }
                    // The opponent nick is added to the remembered list only once, matched without
                    // case.
                    string friend = OfflineProfile.DuelNicks.Find(IsCurrentOpponent);
                    if (string.IsNullOrEmpty(friend)) {
                        OfflineProfile.DuelNicks.Add(CurrentDuel.OpponentRecord.Nickname);
                    }
                    OpponentNick = CurrentDuel.OpponentRecord.Nickname;
                    SetUpDuel(false);
                }
                else if (response != null && response.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
                {
                    string nickLower = response.FriendNick.ToLower();
                    if (this.FriendDuels != null && FriendDuels.Any(x => x.Key.Equals(nickLower, StringComparison.OrdinalIgnoreCase)))
                    {
                        RefreshDuelState();
                    }
                    else if (this.FriendStatuses != null && FriendStatuses.Any(x => x.Key.Equals(nickLower, StringComparison.OrdinalIgnoreCase)))
                    {
                        RefreshDuelState();
                    }
                    else
                    {
                        ResetAllDuels();
                    }
                    return;
                }
                
                AcceptFriendDuelRequest r = stateTransfer.FindCommand<AcceptFriendDuelRequest>();
                // An accepted challenge becomes CurrentDuel with the server's level, time, names
                // and records, and the challenger's score becomes the opponent's points. The race
                // is then set up.
                if (r != null && !r.HasError() && r.Accepted)
                {
                    this.CurrentDuel = this.SelectedDuel;
                    this.CurrentDuel.Level = r.DuelId;
                    this.CurrentDuel.Time = r.Seconds;
                    this.CurrentDuel.OpponentName = r.PlayerInfo;
                    this.CurrentDuel.PlayerName = r.PlayerName;
                    this.CurrentDuel.OwnRecord = r.OpponentRecord;
                    this.CurrentDuel.OpponentRecord = r.ChallengerRecord;
                    this.CurrentDuel.OpponentRecord.Points = r.Score.Value;
                    this.NewChallenges = Math.Max(0, this.NewChallenges - 1);
                    
                    this.SetUpDuel(false);
                }
                else if (r != null && r.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_DUEL_MULTIPLE_ACCEPT)
                {
                    this.FriendDuels[this.OpponentNick].Remove(this.SelectedDuel);
                    this.NewChallenges = Math.Max(0, this.NewChallenges - 1);
                    this.OfflineProfile.IgnoredFriendDuels.Add(this.SelectedDuel.Id);
                    // If no entries are left for this opponent, the nick moves to FriendStatuses
                    // with the duel's counts and OnDuelAccepted runs. Otherwise OnDuelsEmpty runs.
                    if (this.FriendDuels[this.OpponentNick].Count == 0)
                    {
                        FriendDuels.Remove(OpponentNick);
                        GetFriendDuelStatsRequest.DuelStats d = new GetFriendDuelStatsRequest.DuelStats();
                        d.Played = this.SelectedDuel.Played;
                        d.Won = this.SelectedDuel.Won;
                        FriendStatuses.Add(OpponentNick, d);
                        this.OnDuelAccepted();
                    }
                    else
                    {
                        OnDuelsEmpty();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the user config and the offline profile whenever the screen hides, since duel handling
    /// changes the profile lists in memory.
    /// </summary>
    public override void OnHide()
    {
        State.Get<UserConfigManager>().Save();
        State.Get<OfflineProfileManager>().Save();
        base.OnHide();
    }

    /// <summary>
    /// Reads the config, the profile and the player nick each time the screen is enabled. In the
    /// menu mode, a pending watch request starts at once; anything else builds the screen and
    /// reloads every list. The pending duel info is cleared in both cases.
    /// </summary>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        HasPendingRequests = false;
        UserConfig = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
        OfflineProfile = (XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile;
        PlayerNick = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;

        if (State.Get<ModeMenu>().IsActiveMode)
        {
            if(State.Get<StateGameMenuDuel>().NextDuelInfo!=null && State.Get<StateGameMenuDuel>().NextDuelInfo.IsWatch) StartSelectedDuel();
            else OnGuiDuel();
        }
        State.Get<StateGameMenuDuel>().NextDuelInfo = null;
    }

    /// <summary>
    /// Removes the challenge from the local list before the server answers. The accept result is
    /// read in OnChildChanged.
    /// </summary>
    protected void AcceptDuel(GetFriendDuelsRequest.FriendDuelEntry challenge, string nick)
    {
        this.OpponentNick = nick;
        this.SelectedDuel = challenge;
        this.FriendDuels[nick].Remove(challenge);

        AcceptFriendDuelRequest data = new AcceptFriendDuelRequest(this, challenge.Id, true);
        State.Get<StateNetworkTransfer>().AddCommand(data);
        QueueForActivation<StateNetworkTransfer>();
    }

    protected virtual void OnChallengesLoaded() { }

    protected virtual void OnReplaysLoaded() { }

    protected virtual void OpenGroupEditor(GetGroupCommand.GroupType groupType)
    {
        State.Get<StateEditGroup>().GroupType = groupType;
        this.QueueForActivation<StateEditGroup>();
    }
    
    /// <summary>
    /// Counts the opponent's entries that are not active and were created by the player, with
    /// case-sensitive nick matching. Example: three entries created by the player with IsActive
    /// false, false and true give 2. Returns 0 when there is no opponent or no list.
    /// </summary>
    public int CountChallengesForOpponent()
    {
        if(!string.IsNullOrEmpty(OpponentNick) && FriendDuels!=null && FriendDuels.ContainsKey(OpponentNick))
        {
            return FriendDuels[OpponentNick].Count(IsRedItemCurrentFriend);
        }
        return 0;
    }

    /// <summary>
    /// True if a stored replay's TrackName, which holds the opponent nick, equals OpponentNick.
    /// </summary>
    public bool HasDuelReplay()
    {
        return OfflineProfile.DuelReplays.FirstOrDefault(isActiveReplay) != null ? true : false;
    }

    /// <summary>The open challenges from the current opponent (the same as CountChallengesForOpponent).</summary>
    public int GetInvitationsQty()
    {
        return CountChallengesForOpponent();
    }

    /// <summary>True when a replay of the finished duel is ready to watch (the same as HasDuelReplay).</summary>
    public bool IsDuelMatchEnded()
    {
        return HasDuelReplay();
    }

    /// <summary>The duel's result counts for the selected opponent (the same as UpdateDuelCounters).</summary>
    public void SetDuelMatchStatus_(bool won)
    {
        UpdateDuelCounters(won);
    }

    protected virtual void BuildRootControl() { }

    /// <summary>
    /// Builds the root control on first use, then runs the replay hook before the challenge hook.
    /// </summary>
    protected virtual void RefreshDuelState()
    {
        if (this.RootControl == null)
        {
            this.BuildRootControl();
        }
        OnReplaysLoaded();
        OnChallengesLoaded();
    }

    /// <summary>
    /// Needs NextDuelInfo to be set. It picks, in this order: a new challenge, the first stored
    /// replay for the opponent, the first inactive entry the player created for that opponent, and
    /// otherwise a new challenge.
    /// </summary>
    public void StartSelectedDuel()
    {
        if (State.Get<StateGameMenuDuel>().NextDuelInfo.IsNew)
        {
            CreateChallenge(OpponentNick);
        }
        else if (this.IsReplayDuel)
        {
            XmlOfflineDuelProfile replay = OfflineProfile.DuelReplays.FirstOrDefault(isRedItem);
            if (replay != null) this.WatchReplay(replay, this.OpponentNick);
        }
        else if (CountChallengesForOpponent() > 0)
        {
            GetFriendDuelsRequest.FriendDuelEntry challenge = FriendDuels[this.OpponentNick].FirstOrDefault(isBlueItem);
            if (challenge != null)
            {
                this.AcceptDuel(challenge, this.OpponentNick);
            }
        }
        else
        {
            CreateChallenge(OpponentNick);
        }
    }

    protected virtual void OnGroupEdited(StateEditGroup state) { }

    protected virtual void OnOpponentSelected(string nick) { }

    /// <summary>
    /// Forgets an opponent. Inactive entries the player created are declined on the server.
    /// Inactive entries from the other side add the creator to IgnoredOpenFriends once. Stored
    /// replays of every listed duel are removed. The transfer is queued only if a decline was
    /// added.
    /// </summary>
    protected void RemoveOpponent(string nick)
    {
        OfflineProfile.DuelNicks.Remove(nick);
        bool flag = false;
        if (FriendDuels.ContainsKey(nick))
        {
            foreach (GetFriendDuelsRequest.FriendDuelEntry dueli in FriendDuels[nick])
            {
                if (!dueli.IsActive && dueli.Created == this.PlayerNick)
                {
                    ClientCommand request = new AcceptFriendDuelRequest(this, dueli.Id, false);
                    State.Get<StateNetworkTransfer>().AddCommand(request);
                    flag = true;
                    NewChallenges = Math.Max(0,NewChallenges-1);
                }
                else if (!dueli.IsActive && dueli.Opponent == PlayerNick)
                {
                    string nicky = OfflineProfile.IgnoredOpenFriends.Find(x => x.Equals(dueli.Created));
                    if (string.IsNullOrEmpty(nicky))
                    {
                        OfflineProfile.IgnoredOpenFriends.Add(dueli.Created);
                    }
                }

                OfflineProfile.DuelReplays.RemoveAll(x => x.Slot == dueli.Id);
            }
        }

        if (flag)
        {
            this.QueueForActivation<StateNetworkTransfer>();
        }
    }

    public void OnResumed()
    {
    }

    /// <summary>
    /// Clears the caches and queues the duel list and the WEB and PRIVATE group fetches. Their
    /// results arrive in OnChildChanged and rebuild the caches.
    /// </summary>
    protected virtual void ResetAllDuels()
    {
        if (FriendDuels != null)
        {
            FriendDuels.Clear();
        }

        if (FriendStatuses != null)
        {
            FriendStatuses.Clear();
        }

        if (GroupMembers != null)
        {
            GroupMembers.Clear();
        }

        State.Get<StateNetworkTransfer>().AddCommand(new GetFriendDuelsRequest(this));
        State.Get<StateNetworkTransfer>().AddCommand(new GetGroupCommand(this, GetGroupCommand.GroupType.WEB));
        State.Get<StateNetworkTransfer>().AddCommand(new GetGroupCommand(this, GetGroupCommand.GroupType.PRIVATE));
        QueueForActivation<StateNetworkTransfer>();
    }

    /// <summary>
    /// Sends a duel id of -1 unless the pending duel info is new. In that case CurrentDuel's id is
    /// reused, so CurrentDuel must be set. The stats request goes along so that the challenge
    /// result can fill in the opponent record.
    /// </summary>
    public void CreateChallenge(string nick)
    {
        int duelId = -1;
        if (State.Get<StateGameMenuDuel>().NextDuelInfo != null && State.Get<StateGameMenuDuel>().NextDuelInfo.IsNew)
        {
            duelId = CurrentDuel.Id;
        }
        // The pending info and CurrentDuel are cleared before sending, so the challenge result
        // builds a fresh duel.
        State.Get<StateGameMenuDuel>().NextDuelInfo = null;
        CurrentDuel = null;

        FriendDuelChallengeRequest challenge = new FriendDuelChallengeRequest(this, nick, duelId);
        GetFriendDuelStatsRequest stats = new GetFriendDuelStatsRequest(this, nick);
        State.Get<StateNetworkTransfer>().AddCommand(challenge);
        State.Get<StateNetworkTransfer>().AddCommand(stats);
        QueueForActivation<StateNetworkTransfer>();
    }

    protected virtual void OnDuelAccepted() { }

    protected virtual void OnDuelsEmpty() { }

    /// <summary>
    /// Changes the counts on every entry listed under the selected duel's opponent nick. It does
    /// nothing if no duel is selected.
    /// </summary>
    public void UpdateDuelCounters(bool won)
    {
        if (SelectedDuel != null)
        {
            foreach (GetFriendDuelsRequest.FriendDuelEntry duel in FriendDuels[SelectedDuel.OpponentRecord.Nickname])
            {
                duel.Played = won ? duel.Played + 1 : duel.Played;
                duel.Won = won ? duel.Won : duel.Won + 1;
            }
        }
    }

    /// <summary>
    /// Stores a group's members without the player's own entry. Add throws if the same group type
    /// arrives twice before a reset.
    /// </summary>
    private void HandleAdminGroup(GetGroupCommand group)
    {
        if (this.GroupMembers == null)
        {
            this.GroupMembers = new Dictionary<GetGroupCommand.GroupType, List<GetGroupCommand.GroupEntry>>();
        }

        List<GetGroupCommand.GroupEntry> groups = group.Members;
        groups.RemoveAll(IsOwnGroupEntry);
        this.GroupMembers.Add(group.GetGroupType(), groups);
    }

    /// <summary>
    /// Rebuilds FriendDuels from the server list, keyed by the other player's nick, and keeps the
    /// profile lists in step with it.
    /// </summary>
    private void HandleDuels(IEnumerable<GetFriendDuelsRequest.FriendDuelEntry> data)
    {
        this.FriendDuels = new Dictionary<string, List<GetFriendDuelsRequest.FriendDuelEntry>>();
        var users = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
        foreach (GetFriendDuelsRequest.FriendDuelEntry duel in data)
        {
            string nick = duel.Opponent == users ? duel.Created : duel.Opponent;
            // Played and Won are rewritten for each side. If the player was challenged, they take
            // GetPlayed and GetWon; otherwise the two are swapped. Example: GetPlayed 3 and GetWon
            // 1 give Played 3 and Won 1 if the player was challenged, and Played 1 and Won 3 if
            // the player created the duel.
            int wins = duel.Opponent == users ? duel.GetPlayed() : duel.GetWon();
            int losts = duel.Opponent == users ? duel.GetWon() : duel.GetPlayed();
            // Challenges from an ignored friend are skipped. Any other duel with that nick clears
            // the ignore.
            if(duel.Opponent == users && OfflineProfile.IgnoredOpenFriends.Contains(nick)) continue;
            OfflineProfile.IgnoredOpenFriends.Remove(nick);
            duel.Played = wins;
            duel.Won = losts;
            // Ignored duel ids stay out of the list, but their nick is still remembered below.
            if (!OfflineProfile.IgnoredFriendDuels.Contains(duel.Id))
            {
                bool containsKey = this.FriendDuels.ContainsKey(nick);
                if (!containsKey)
                {
                    List<GetFriendDuelsRequest.FriendDuelEntry> data2 = new List<GetFriendDuelsRequest.FriendDuelEntry>();
                    data2.Add(duel);
                    this.FriendDuels.Add(nick, data2);
                }
                else
                {
                    this.FriendDuels[nick].Add(duel);
                }
            }

            string text = OfflineProfile.DuelNicks.Find(x => x.Equals(nick, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(text))
            {
                OfflineProfile.DuelNicks.Add(nick);
            }
        }

        // Removes ignored ids that the server no longer lists. Walking backward keeps the indexes
        // still to be visited valid after each Remove.
        for (int i = OfflineProfile.IgnoredFriendDuels.Count - 1; i >= 0; i--)
        {
            int id = OfflineProfile.IgnoredFriendDuels[i];
            if (data.FirstOrDefault(x => x.Id == id) == null)
            {
                OfflineProfile.IgnoredFriendDuels.Remove(id);
            }
        }
    }

    /// <summary>
    /// Builds a stats request for every remembered nick that has no FriendDuels key, matched
    /// without case. FriendDuels must already be built.
    /// </summary>
    private List<ClientCommand> AcceptFriendsWithounOpenDuels()
    {
        List<ClientCommand> list = new List<ClientCommand>();
        foreach (string current in OfflineProfile.DuelNicks)
        {
            string text = FriendDuels.Keys.FirstOrDefault(x => x.Equals(current, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(text))
            {
                list.Add(new GetFriendDuelStatsRequest(this, current));
            }
        }

        return list;
    }

    /// <summary>
    /// Rewrites DuelNicks without empty entries and without case-insensitive duplicates, keeping
    /// the first spelling. Example: Ann, ann, an empty entry and Bob become Ann and Bob.
    /// </summary>
    private void RemoveUnusedNickListsEntries()
    {
        List<string> list = new List<string>();
        foreach (string current in OfflineProfile.DuelNicks)
        {
            if (string.IsNullOrEmpty(current))
            {
                continue;
            }

            if (string.IsNullOrEmpty(list.Find(x => x.Equals(current, StringComparison.OrdinalIgnoreCase))))
            {
                list.Add(current);
            }
        }

        OfflineProfile.DuelNicks = list;
    }

    private void OnGuiDuel()
    {
        this.BuildRootControl();
        this.ResetAllDuels();
    }

    /// <summary>
    /// Copies CurrentDuel into the user config and the race mode. Draws becomes the game mode,
    /// Losses the weather, and the track is the edition track whose Id equals Wins, which must
    /// exist. From the menu, the race goes through the loading screen, which cannot cancel the
    /// download; otherwise it starts at once.
    /// </summary>
    private void SetUpDuel(bool isWatch)
    {
        IsReplayDuel = isWatch;
        XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        XmlGameUserConfig userConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        this.CurrentDuel.IsFinished = isWatch;
        userConfig.GameMode = (GameMode)this.CurrentDuel.Draws;
        userConfig.RaceType = 10;
        userConfig.Weather = this.CurrentDuel.Losses;
        userConfig.TrackName = edition.GetTracks().FirstOrDefault(isCurrentTrack).Name;
        if (State.Get<ModeMenu>().IsActiveMode)
        {
            State.Get<ModeGameRace>().Duel = this.CurrentDuel;
            State.Get<StateLoading>().FallbackState = State.Get<StateGameMenuDuel>();
            State.Get<ModeMenu>().CheckSettingsAndContinue();
            State.Get<StateLoading>().CanCancelDownload = false;
        }
        else
        {
            State.Get<ModeGameRace>().StartDuel(this.CurrentDuel);
        }

        // Old results are cleared. The opponent's ghost is added only if the duel carries ghost
        // data in OpponentName.
        State.Get<ModeGameRace>().RaceInfo.SetResults(null);
        if (!string.IsNullOrEmpty(this.CurrentDuel.OpponentName))
        {
            GhostData.Ghost syncUnTrack = new GhostData.Ghost();
            syncUnTrack.Data = this.CurrentDuel.OpponentName;
            syncUnTrack.Id = this.CurrentDuel.PlayerName;
            syncUnTrack.IsLoaded = false;
            syncUnTrack.Entry = this.CurrentDuel.OpponentRecord;
            State.Get<ModeGameRace>().RaceInfo.AddResult(syncUnTrack);
        }
        State.Get<ModeGameRace>().RaceInfo.SetRankInfo(this.CurrentDuel.OwnRecord);
        State.Get<ModeGameRace>().PlayerRankingInfo = this.CurrentDuel.OwnRecord;
    }

    /// <summary>
    /// Stores a fetched replay under the side that is not the player. Wins, Losses and Draws go to
    /// Rank, Position and GameMode. TrackName holds the nick, which WatchReplay and the replay
    /// lookups read back. The nick must be a FriendDuels key.
    /// </summary>
    private void CreateReplaysFromNetwork(GetFriendDuelRequest replay)
    {
        string nick = replay.Duel.Challenger.Ranking.Nickname.Equals(PlayerNick) ? replay.Duel.Challenged.Ranking.Nickname : replay.Duel.Challenger.Ranking.Nickname;
        GetFriendDuelsRequest.FriendDuelEntry duel = FriendDuels[nick].FirstOrDefault(x => x.Id.Equals(replay.DuelId));
        if (duel != null)
        {
            XmlOfflineDuelProfile profile = new XmlOfflineDuelProfile();
            profile.Slot = replay.DuelId;
            profile.Rank = duel.Wins;
            profile.Position = duel.Losses;
            profile.GameMode = duel.Draws;
            profile.Players = replay.Duel;
            profile.TrackName = nick;
            OfflineProfile.DuelReplays.Add(profile);
            ControlNode.LoadGUI(new ReplayState { Replay = profile }, true);
        }
    }

    /// <summary>
    /// Rebuilds CurrentDuel from a stored replay, reversing the field mapping used when it was
    /// stored, and starts it as a finished duel. IsHost is true only if player 1 won and the
    /// challenger is the player.
    /// </summary>
    private void WatchReplay(XmlOfflineDuelProfile replay, string nick)
    {
        if (replay == null)
        {
            return;
        }

        this.OpponentNick = nick;
        replay.Players.SetRaceTimes();
        this.CurrentDuel = new FriendDuelData();
        this.CurrentDuel.Id = replay.Slot;
        this.CurrentDuel.Draws = replay.GameMode;
        this.CurrentDuel.Losses = replay.Position;
        this.CurrentDuel.Wins = replay.Rank;
        this.CurrentDuel.IsActive = true;
        bool allowOverride = replay.IsPlayer1Winner();
        this.CurrentDuel.IsHost = allowOverride && replay.Players.Challenger.Ranking.Nickname.Equals(this.PlayerNick, StringComparison.OrdinalIgnoreCase);
        this.CurrentDuel.OwnRecord = replay.Players.Challenger.Ranking;
        this.CurrentDuel.OpponentRecord = replay.Players.Challenged.Ranking;
        this.CurrentDuel.OpponentName = replay.Players.Challenged.GhostStream;
        this.CurrentDuel.PlayerName = replay.Players.Challenged.GhostLapTime;
        this.SetUpDuel(true);
    }

    /// <summary>
    /// Matches against CurrentDuel's opponent nick without case. CurrentDuel must be set.
    /// </summary>
    private bool IsCurrentOpponent(string nick)
    {
        return nick.Equals(this.CurrentDuel.OpponentRecord.Nickname, StringComparison.OrdinalIgnoreCase);
    }

    private bool IsRedItemCurrentFriend(GetFriendDuelsRequest.FriendDuelEntry item)
    {
        return !item.IsActive && item.Created.Equals(this.PlayerNick);
    }

    private bool isActiveReplay(XmlOfflineDuelProfile item)
    {
        return item.TrackName.Equals(this.OpponentNick);
    }

    private bool isRedItem(XmlOfflineDuelProfile item)
    {
        return item.TrackName.Equals(this.OpponentNick);
    }

    private bool isBlueItem(GetFriendDuelsRequest.FriendDuelEntry item)
    {
        return !item.IsActive && item.Created.Equals(this.PlayerNick);
    }

    private bool IsOwnGroupEntry(GetGroupCommand.GroupEntry item)
    {
        return item.Tag.Equals(this.PlayerNick);
    }

    /// <summary>
    /// An active entry in which the player is the challenged side. AcceptOpenDuels builds a full
    /// duel fetch for each one.
    /// </summary>
    private bool IsOpenDuel(GetFriendDuelsRequest.FriendDuelEntry item)
    {
        return item.IsActive && item.Opponent.Equals(this.PlayerNick);
    }

    /// <summary>
    /// Track lookup for SetUpDuel: CurrentDuel.Wins holds the track id.
    /// </summary>
    private bool isCurrentTrack(XmlAppTrack track)
    {
        return track.Id == this.CurrentDuel.Wins;
    }

    public class ReplayState
    {
        public XmlOfflineDuelProfile Replay;
    }

    /// <summary>
    /// Collects one GetFriendDuelRequest per open duel across all opponents. Their results are
    /// stored as replays in the second transfer round.
    /// </summary>
    private List<ClientCommand> AcceptOpenDuels()
    {
        List<ClientCommand> list = new List<ClientCommand>();
        foreach (string current in this.FriendDuels.Keys)
        {
            List<GetFriendDuelsRequest.FriendDuelEntry> list3 = this.FriendDuels[current].FindAll(IsOpenDuel);
            foreach (GetFriendDuelsRequest.FriendDuelEntry current2 in list3)
            {
                list.Add(new GetFriendDuelRequest(this, current2.Id));
            }
        }

        return list;
    }
}
