/*
 * Edits the membership of one group or friend list. It loads the entries through network commands,
 * and some profiles also load a Facebook friend list. It splits the entries into a members list
 * and an available list and lets the player move them back and forth. Each move records a pending
 * action in DataChangesForNetwork, and moving the same entry back drops that action. Next submits
 * the pending actions through StateNetworkTransfer together with a fresh group load. Results from
 * the search, Facebook-ranking and transfer states all come back through OnControlNodeAdded, which
 * rebuilds both dictionaries and redraws both canvases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Achievements2;
using AdGeometry;
using App.Core;
using Networking;

public class StateEditGroup : State
{
    /// <summary>
    /// Chooses which group GetGroupCommand loads and the header captions and icon. In SubmitChanges
    /// it decides whether changes go out as friend requests (PRIVATE) or as group player requests.
    /// </summary>
    public GetGroupCommand.GroupType GroupType;

    /// <summary>
    /// Pending changes per entry object, each still to be sent. An entry is only present while its
    /// list position differs from how it was loaded. Moving it back removes the entry instead of
    /// adding an opposite action.
    /// </summary>
    private Dictionary<GetGroupCommand.GroupEntry, SetGroupPlayerRequest.GroupAction> DataChangesForNetwork = new Dictionary<GetGroupCommand.GroupEntry, SetGroupPlayerRequest.GroupAction>();
    /// <summary>
    /// Entries shown in the friends canvas, keyed by GroupEntry.Key. AddMember and RemoveMember
    /// move an entry between this dictionary and MembersDict, so an id sits in only one of them at
    /// a time.
    /// </summary>
    private Dictionary<int, GetGroupCommand.GroupEntry> AvailableDict = new Dictionary<int, GetGroupCommand.GroupEntry>();
    /// <summary>
    /// Entries shown in the members canvas, keyed by GroupEntry.Key. Its Count is the number shown
    /// in the header title.
    /// </summary>
    private Dictionary<int, GetGroupCommand.GroupEntry> MembersDict = new Dictionary<int, GetGroupCommand.GroupEntry>();
    private List<StateEditGroup.MemberListItem> AvailableControls = new List<StateEditGroup.MemberListItem>();
    private List<StateEditGroup.MemberListItem> MembersControls = new List<StateEditGroup.MemberListItem>();
    /// <summary>
    /// Facebook friends from the Facebook GetGroupCommand. They are used to keep or clear entry
    /// names in StripNonFriendNames and are added as available entries by AddFacebookFriends.
    /// </summary>
    private List<GetGroupCommand.GroupEntry> AllFbFriends = new List<GetGroupCommand.GroupEntry>();
    private List<GetGroupCommand.GroupEntry> GroupEntries = new List<GetGroupCommand.GroupEntry>();
    /// <summary>
    /// Kept so that responses can be ordered with the Facebook answer handled before the group
    /// answer.
    /// </summary>
    private GetGroupCommand FbGroupCommand;

    /// <summary>
    /// Group id passed to every SetGroupPlayerRequest. It is set from the loaded group's GroupId or
    /// from a successful CreateGroup, and reset to 0 on hide.
    /// </summary>
    private int AddToGroupInsteadOf = 0;
    /// <summary>
    /// The player's own nickname, skipped when building the lists and refused as a search pattern.
    /// </summary>
    private string CurrentPlayerNick;

    /// <summary>
    /// The swipe animators for both canvases are created in OnShow and stepped each frame in
    /// UpdateOrdered.
    /// </summary>
    private MomentumSwipeAnimator FriendManager;
    private MomentumSwipeAnimator MemberManager;

    public Magic.Gui.Unity.Controls.Button ButtonBack;
    public Magic.Gui.Unity.Controls.Button ButtonCancel;
    public Magic.Gui.Unity.Controls.Button ButtonNext;
    public Magic.Gui.Unity.Controls.Button ButtonSearch;
    public Magic.Gui.Unity.Controls.Canvas CanvasFriends;
    public Magic.Gui.Unity.Controls.Canvas CanvasMembers;
    public Magic.Gui.Unity.Controls.Image ImageGroupIcon;
    public Magic.Gui.Unity.Controls.Label LabelAdd;
    /// <summary>
    /// CurrentGameMode and CurrentTrackId are handed to StateRaceFbRanking in OnShow and reset in
    /// OnHide.
    /// </summary>
    public Magic.Game.Common.User.GameMode CurrentGameMode;
    public int CurrentTrackId;
    public Magic.Gui.Unity.Controls.Label LabelGroupTitle;
    public Magic.Gui.Unity.Controls.Label LabelMembers;
    public List<GetGroupCommand.GroupEntry> Data
    {
        get
        {
            // Returns a new list holding the same entry objects, so changing the list does not
            // change GroupEntries.
            return (from t in this.GroupEntries select t).ToList<GetGroupCommand.GroupEntry>();
        }
    }
    public Magic.Gui.Unity.Controls.TextInput TextInputSearch;

    public override void OnControlNodeAdded(ControlNode n)
    {
        // The base handler runs first. After that, each branch handles the result of one kind of
        // child state.
        base.OnControlNodeAdded(n);
        if (n is StateSearchPlayers)
        {
            StateSearchPlayers stateSearchPlayers = n as StateSearchPlayers;
            // The player picked in search is added unless it is the player's own nick
            // (case-insensitive, current culture). AddMember reads the entry from AvailableDict,
            // so it is put there first if not already present.
            if (stateSearchPlayers.SelectedPlayer != null && !stateSearchPlayers.SelectedPlayer.name.Equals(CurrentPlayerNick, StringComparison.CurrentCultureIgnoreCase))
            {
                GetGroupCommand.GroupEntry currentPlayer = new GetGroupCommand.GroupEntry
                {
                    Tag = stateSearchPlayers.SelectedPlayer.name,
                    Key = stateSearchPlayers.SelectedPlayer.id
                };
                if (!AvailableDict.ContainsKey(currentPlayer.Key))
                {
                    AvailableDict.Add(currentPlayer.Key, currentPlayer);
                }
                AddMember(currentPlayer.Key);
                return;
            }
        }
        else if (n is StateRaceFbRanking)
        {
            // Coming back from the Facebook ranking, both the group's own load and a Facebook
            // friend load are queued in one transfer. Their answers arrive together in the
            // transfer branch below.
            GetGroupCommand nextGroup = new GetGroupCommand(this, GroupType);
            Get<StateNetworkTransfer>().AddCommand(nextGroup);
            GetGroupCommand nextGroup2 = new GetGroupCommand(this, GetGroupCommand.GroupType.Facebook);
            FbGroupCommand = nextGroup2;
            Get<StateNetworkTransfer>().AddCommand(nextGroup2);
            Open<StateNetworkTransfer>();
            return;
        }
        var networkTransfer = n as StateNetworkTransfer;
        if (networkTransfer != null)
        {
            // A successful CreateGroup, queued further down for a missing group, supplies the
            // group id used by later SetGroupPlayerRequests.
            CreateGroup createGroup = networkTransfer.FindCommand<CreateGroup>();
            if (createGroup != null && !createGroup.HasError() && !(networkTransfer.HadError))
            {
                AddToGroupInsteadOf = createGroup.groupId;
            }
            List<GetGroupCommand> groupCommands = networkTransfer.FindCommands<GetGroupCommand>();
            // The Facebook command gets sort key 0 and all others key 1. For example, responses
            // [group, fb] are handled as [fb, group], so AllFbFriends is filled before
            // StripNonFriendNames and AddFacebookFriends read it.
            foreach (var groupCommand in groupCommands.OrderBy(c => c == FbGroupCommand ? 0 : 1))
            {
                if (groupCommand != null && !groupCommand.HasError() && !(networkTransfer.HadError))
                {
                    if (groupCommand.GetGroupType() == GetGroupCommand.GroupType.Facebook)
                    {
                        AllFbFriends.Clear();
                        AllFbFriends = groupCommand.Members;
                    }
                    else
                    {
                        // A non-negative GroupId means the group exists. For the zero GroupType
                        // without a group, a CreateGroup in the player's nickname is queued and
                        // its id arrives later through the CreateGroup check above.
                        if (groupCommand.GroupId >= 0)
                        {
                            AddToGroupInsteadOf = groupCommand.GroupId;
                        }
                        else if (GroupType == 0)
                        {
                            string nickname = Get<ProfileManager>().CurrentProfile.Player.Nickname;
                            CreateGroup createGroupCommand = new CreateGroup(this, nickname);
                            Get<StateNetworkTransfer>().AddCommand(createGroupCommand);
                            Open<StateNetworkTransfer>();
                        }
                        GroupEntries.Clear();
                        // GroupEntries is replaced by the command's list. Names are then cleared
                        // for non-friends before the dictionaries are split and the canvases
                        // redrawn, because RebuildLists and FillListItem depend on Name.
                        GroupEntries = groupCommand.Members;
                        StripNonFriendNames();
                        RebuildLists();
                        RefreshLists();
                    }
                }
            }

            // These request types only come from SubmitChanges. Success closes the screen. On
            // failure the screen stays open with DataChangesForNetwork still filled, so Next can
            // send again.
            SetGroupPlayerRequest setPlayerRequest = networkTransfer.FindCommand<SetGroupPlayerRequest>();
            if (setPlayerRequest != null)
            {
                if (!setPlayerRequest.HasError() && !(networkTransfer.HadError))
                {
                    Close();
                }
                return;
            }

            SetFriendRequest friendRequest = networkTransfer.FindCommand<SetFriendRequest>();
            if (friendRequest != null)
            {
                if (!friendRequest.HasError() && !(networkTransfer.HadError))
                {
                    Close();
                }
                return;
            }
            return;
        }
    }

    public override void OnHide()
    {
        // Clears per-visit lists and dictionaries so the next OnShow starts empty. GroupEntries
        // and GroupType are left as they are.
        this.DataChangesForNetwork.Clear();
        this.AllFbFriends.Clear();
        this.AvailableControls.Clear();
        this.AvailableDict.Clear();
        this.MembersControls.Clear();
        this.MembersDict.Clear();

        this.AddToGroupInsteadOf = 0;
        // -1 is the track id value after reset, until the caller sets a new one before the next
        // show.
        this.CurrentTrackId = -1;
        this.CurrentGameMode = Magic.Game.Common.User.GameMode.DEFAULT;

        Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();

        // Only MembersDict is cleared here. The other collections are expected to have been
        // emptied by OnHide.
        this.MembersDict.Clear();

        Get<MenuBarManager>().Register(this);

        // A default profile cannot edit groups, so the screen closes right after registering with
        // the menu bar.
        if (Get<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            Close();
            return;
        }

        this.CurrentPlayerNick = Get<ProfileManager>().CurrentProfile.Player.Nickname;

        base.SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateEditGroup", null));

        // Re-activates the swipe animators whenever the root layout is recomputed.
        RootControl.LayoutCallback = new Action(this.ActivateSwipeAnimators);

        ButtonBack.OnClick = this.OnBackClicked;
        ButtonCancel.OnClick = this.OnCancelClicked;
        ButtonNext.OnClick = this.OnNextClicked;
        ButtonSearch.OnClick = this.OnSearchClicked;
        // Cancel stays hidden until the first add or remove, when AddMember and RemoveMember swap
        // it in for Back. Both buttons only close the screen, and nothing pending is sent.
        ButtonCancel.Visible = false;

        this.FriendManager = new MomentumSwipeAnimator(this.CanvasFriends, SwipeAnimatorBase.SwipeAxis.Vertical);
        this.MemberManager = new MomentumSwipeAnimator(this.CanvasMembers, SwipeAnimatorBase.SwipeAxis.Vertical);

        this.UpdateHeader();

        Magic.Game.Common.Profile.XmlProfile profile = Get<ProfileManager>().CurrentProfile;
        // A mobile profile with social network type 2 and a social id goes through
        // StateRaceFbRanking first, whose return queues the group and Facebook loads. Every other
        // profile loads only the group.
        if (profile.Player.SocialNetworkType == 2 &&
            !string.IsNullOrEmpty(profile.Player.SocialId) &&
            Global.CurrentMagicPlatform() == MagicPlatform.MOBILE)
        {
            StateRaceFbRanking raceState = StateEditGroup.Get<StateRaceFbRanking>();
            raceState.CurrentTrackId = this.CurrentTrackId;
            raceState.CurrentGameMode = this.CurrentGameMode;
            raceState.CurrentWeather = Magic.Game.Common.User.Weather.SUN;
            Open<StateRaceFbRanking>();
        }
        else
        {
            GetGroupCommand nextGroup = new GetGroupCommand(this, this.GroupType);
            Get<StateNetworkTransfer>().AddCommand(nextGroup);
            Open<StateNetworkTransfer>();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.MemberManager != null)
        {
            if (this.CanvasMembers != null)
            {
                // Swiping is stepped only while the canvas is visible and no modal state disables
                // this one.
                if (this.CanvasMembers.Visible && !this.IsDisabledByModalState)
                {
                    this.MemberManager.Update();
                }
            }
        }

        if (this.FriendManager != null)
        {
            if (this.CanvasFriends != null)
            {
                if (this.CanvasFriends.Visible && !this.IsDisabledByModalState)
                {
                    this.FriendManager.Update();
                }
            }
        }
    }

    public void OpenPlayerSearch()
    {
        string searchPattern = TextInputSearch.GetCaption();

        // player is not allowed to add themselves
        if (searchPattern.Equals(CurrentPlayerNick, StringComparison.CurrentCultureIgnoreCase))
        {
            Open<StateError>().Text.SetCaption(StringTable.Translate("StateEditGroup.MemberAlreadyAdded"));
            return;
        }

        foreach (KeyValuePair<int, GetGroupCommand.GroupEntry> entry in MembersDict)
        {
            if (entry.Value.Tag.Equals(searchPattern, StringComparison.CurrentCultureIgnoreCase))
            {
                Open<StateError>().Text.SetCaption(StringTable.Translate("StateEditGroup.MemberAlreadyAdded"));
                return;
            }
        }

        List<GetGroupCommand.GroupEntry> memberslist = MembersDict.Values.ToList<GetGroupCommand.GroupEntry>();
        List<string> existingNicks = memberslist.Select(x => x.Tag).ToList<string>();
        // The search state gets every member tag plus the player's own nick as names to exclude.
        existingNicks.Add(CurrentPlayerNick);

        Get<StateSearchPlayers>().ExistingNicks = existingNicks;
        Get<StateSearchPlayers>().Pattern = TextInputSearch.GetCaption();
        Open<StateSearchPlayers>();
    }

    /// <summary>
    /// Moves an available entry into the members list. If the entry already has a pending action,
    /// such as a remove earlier in this visit, that action is dropped and nothing is sent for it.
    /// Otherwise GetAddAction picks the action. None leaves the entry where it was, although Cancel
    /// has already replaced Back.
    /// </summary>
    private void AddMember(int memberId)
    {
        ButtonCancel.Visible = true;
        ButtonBack.Visible = false;

        if (MembersDict.ContainsKey(memberId))
        {
            // A duplicate id is only logged, and both dictionaries stay as they were.
            Global.LogError("member is already added.", null);
            return;
        }

        // The dictionary indexer throws KeyNotFoundException if the id is not in AvailableDict.
        GetGroupCommand.GroupEntry member = this.AvailableDict[memberId];

        if (this.DataChangesForNetwork.ContainsKey(member))
        {
            this.DataChangesForNetwork.Remove(member);
        }
        else
        {
            SetGroupPlayerRequest.GroupAction membershipChange = GetAddAction(member.Role, !string.IsNullOrEmpty(member.Name));
            if (membershipChange == SetGroupPlayerRequest.GroupAction.None)
            {
                return;
            }
            this.DataChangesForNetwork.Add(member, membershipChange);
        }

        this.AvailableDict.Remove(memberId);
        this.MembersDict.Add(memberId, member);
        RefreshLists();
    }

    /// <summary>
    /// Clears Name on every group entry whose Tag matches no Facebook friend's Tag, and keeps Name
    /// for matches. An empty Name makes FillListItem show a single-line label with the user icon
    /// instead of the Facebook icon.
    /// </summary>
    private void StripNonFriendNames()
    {
        foreach (GetGroupCommand.GroupEntry entry in GroupEntries)
        {
            bool isMember = true;
            foreach (GetGroupCommand.GroupEntry friend in AllFbFriends)
            {
                if (entry.Tag == friend.Tag)
                {
                    isMember = false;
                    break;
                }
            }
            if (isMember)
            {
                entry.Name = string.Empty;
            }
        }
    }

    /// <summary>
    /// Level8, the zero role and None all become an Immediate add. Any other role is logged and
    /// returns None, which makes AddMember do nothing. Facebook friends added by AddFacebookFriends
    /// carry Role None.
    /// </summary>
    private SetGroupPlayerRequest.GroupAction GetAddAction(GetGroupMembershipsCommand.GroupRole membershipStatus, bool isFacebookFriend)
    {
        if (membershipStatus == GetGroupMembershipsCommand.GroupRole.Level8 || membershipStatus == 0 || membershipStatus == GetGroupMembershipsCommand.GroupRole.None)
        {
            return SetGroupPlayerRequest.GroupAction.Immediate;
        }
        Global.LogError("current membership status is wrong: " + membershipStatus, null);
        return SetGroupPlayerRequest.GroupAction.None;
    }

    /// <summary>
    /// Level1 maps to Remove and Level2 to Cancel, the two roles SplitMembers puts into the members
    /// list. An entry moved there in this visit already has a pending action, so RemoveMember drops
    /// that action instead of calling here.
    /// </summary>
    private SetGroupPlayerRequest.GroupAction GetRemoveAction(GetGroupMembershipsCommand.GroupRole membershipStatus)
    {
        if (membershipStatus == GetGroupMembershipsCommand.GroupRole.Level1)
        {
            return SetGroupPlayerRequest.GroupAction.Remove;
        }
        if (membershipStatus == GetGroupMembershipsCommand.GroupRole.Level2)
        {
            return SetGroupPlayerRequest.GroupAction.Cancel;
        }
        Global.LogError("current membership status is wrong: " + membershipStatus, null);
        return SetGroupPlayerRequest.GroupAction.None;
    }
   
    private void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Uses the first Canvas child as a hidden row template and detaches every later Canvas child,
    /// which are the clones from the previous fill. Children that are not canvases stay. Returns
    /// null after logging if the list has no Canvas child.
    /// </summary>
    private Magic.Gui.Unity.Controls.Canvas PrepareListTemplate(Magic.Gui.Unity.Controls.Canvas list)
    {
        Magic.Gui.Unity.Controls.Canvas canvas = null;
        if (list.GetChildren().Count < 0)
        {
            Global.LogError("UpdateList: no child nodes found.", null);
        }
        else
        {
            List<Magic.Gui.Unity.Controls.Canvas> extraItems = new List<Magic.Gui.Unity.Controls.Canvas>();
            foreach (Magic.Gui.Unity.Controls.Control current in list.GetChildren())
            {
                if (current is Magic.Gui.Unity.Controls.Canvas)
                {
                    if (canvas == null)
                    {
                        canvas = (current as Magic.Gui.Unity.Controls.Canvas);
                        canvas.Visible = false;
                    }
                    else
                    {
                        Magic.Gui.Unity.Controls.Canvas item = current as Magic.Gui.Unity.Controls.Canvas;
                        extraItems.Add(item);
                    }
                }
            }
            foreach (Magic.Gui.Unity.Controls.Canvas current2 in extraItems)
            {
                current2.Detach();
            }
            if (canvas == null)
            {
                Global.LogError("UpdateList: no list item found.", null);
            }
        }
        return canvas;
    }

    private void ActivateSwipeAnimators()
    {
        if (this.MemberManager != null)
        {
            this.MemberManager.Activate();
        }
        if (this.FriendManager != null)
        {
            this.FriendManager.Activate();
        }
    }

    /// <summary>
    /// Mirror of AddMember for the members list. The dictionary indexer throws if the id is not a
    /// member. When GetRemoveAction returns None, the entry stays in the members list.
    /// </summary>
    private void RemoveMember(int memberId)
    {
        ButtonCancel.Visible = true;
        ButtonBack.Visible = false;

        GetGroupCommand.GroupEntry gMember = this.MembersDict[memberId];

        if (this.DataChangesForNetwork.ContainsKey(gMember))
        {
            this.DataChangesForNetwork.Remove(gMember);
        }
        else
        {
            SetGroupPlayerRequest.GroupAction membershipChange = GetRemoveAction(gMember.Role);
            if (membershipChange == SetGroupPlayerRequest.GroupAction.None)
            {
                return;
            }
            this.DataChangesForNetwork.Add(gMember, membershipChange);
        }

        this.MembersDict.Remove(memberId);
        this.AvailableDict.Add(memberId, gMember);
        RefreshLists();
    }

    private void SubmitChanges()
    {
        // With nothing pending, Next just closes without any network call.
        if (this.DataChangesForNetwork.Count <= 0)
        {
            Close();
            return;
        }
        foreach (KeyValuePair<GetGroupCommand.GroupEntry, SetGroupPlayerRequest.GroupAction> current in this.DataChangesForNetwork)
        {
            // For PRIVATE, accept is true only for Immediate, so Remove and Cancel both send a
            // friend request with accept false.
            if (GroupType == GetGroupCommand.GroupType.PRIVATE)
            {
                bool accept = current.Value == SetGroupPlayerRequest.GroupAction.Immediate ? true : false;
                SetFriendRequest friendRequest = new SetFriendRequest(this, current.Key.Tag, accept);
                Get<StateNetworkTransfer>().AddCommand(friendRequest);
            }
            else
            {
                SetGroupPlayerRequest setPlayerRequest = new SetGroupPlayerRequest(this, current.Value, AddToGroupInsteadOf, current.Key.Tag);
                Get<StateNetworkTransfer>().AddCommand(setPlayerRequest);
            }
        }
        // A group reload goes into the same transfer, so the lists are rebuilt from the server's
        // state when the requests' response is handled.
        Get<StateNetworkTransfer>().AddCommand(new GetGroupCommand(this, GroupType));
        Open<StateNetworkTransfer>();
    }

    /// <summary>
    /// Label text is Tag, with Name on a second line when Name is set. For example, Tag "A" and
    /// Name "B" give "A\nB". The icon is the Facebook texture when Name is set and the user texture
    /// otherwise.
    /// </summary>
    private void FillListItem(StateEditGroup.MemberListItem listItem, GetGroupCommand.GroupEntry entry)
    {
        if (listItem.LabelMember != null)
        {
            string text = entry.Tag;
            if (!string.IsNullOrEmpty(entry.Name))
            {
                text = text + "\n" + entry.Name;
            }
            listItem.LabelMember.SetCaption(text);
        }
        if (listItem.ImageIcon != null)
        {
            if (string.IsNullOrEmpty(entry.Name))
            {
                listItem.ImageIcon.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/ImageUser.png") as UnityEngine.Texture2D);
            }
            else
            {
                listItem.ImageIcon.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Facebook.png") as UnityEngine.Texture2D);
            }
        }
    }

    /// <summary>
    /// Adds each Facebook friend, except the player, that is in neither dictionary as an available
    /// entry with Role None. This changes Role on the shared friend entry object.
    /// </summary>
    private void AddFacebookFriends()
    {
        foreach (GetGroupCommand.GroupEntry current in AllFbFriends)
        {
            if (!(current.Tag == CurrentPlayerNick))
            {
                int currentId = current.Key;
                if (!MembersDict.ContainsKey(currentId))
                {
                    if (!AvailableDict.ContainsKey(currentId))
                    {
                        current.Role = GetGroupMembershipsCommand.GroupRole.None;
                        AvailableDict.Add(currentId, current);
                    }
                }
            }
        }
    }

    private void RebuildLists()
    {
        // SplitMembers clears both dictionaries, so friends must be added after it, or they would
        // be wiped.
        SplitMembers();
        AddFacebookFriends();
    }

    /// <summary>
    /// Skips the player's own entry. Level1 and Level2 go to members, and every other role goes to
    /// available. Dictionary.Add throws if two entries share a Key.
    /// </summary>
    private void SplitMembers()
    {
        MembersDict.Clear();
        AvailableDict.Clear();

        foreach (GetGroupCommand.GroupEntry current in GroupEntries)
        {
            if (current.Tag == CurrentPlayerNick)
            {
                continue;
            }
            if (current.Role == GetGroupMembershipsCommand.GroupRole.Level1 || current.Role == GetGroupMembershipsCommand.GroupRole.Level2)
            {
                MembersDict.Add(current.Key, current);
            }
            else
            {
                AvailableDict.Add(current.Key, current);
            }
        }
    }

    private void UpdateHeader()
    {
        // The title comes from the translation key "Group." plus the enum name. The zero type
        // appends the player's nickname.
        string text = StringTable.Translate("Group." + GroupType);
        string text2;

        if (GroupType == 0)
        {
            text2 = "Group";
            string nickname = Get<ProfileManager>().CurrentProfile.Player.Nickname;
            text = text + " " + nickname;
            LabelAdd.SetCaption(StringTable.Translate("StateEditGroup.AddToGroup"));
            LabelMembers.SetCaption(StringTable.Translate("StateEditGroup.GroupMembers"));
        }
        else if (GroupType == GetGroupCommand.GroupType.PRIVATE)
        {
            text2 = "Fav";
            LabelAdd.SetCaption(StringTable.Translate("StateEditGroup.AddToFriends"));
            LabelMembers.SetCaption(StringTable.Translate("StateEditGroup.FriendMembers"));
        }
        else
        {
            text2 = "Fb";
            LabelAdd.SetCaption(StringTable.Translate("StateEditGroup.AddToFriends"));
            LabelMembers.SetCaption(StringTable.Translate("StateEditGroup.FriendMembers"));
        }
        // The icon path is built from the branch suffix. For example, PRIVATE loads
        // Gui/Textures/ImageFav.png.
        ImageGroupIcon.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Image" + text2 + ".png") as UnityEngine.Texture2D);

        int cnt = MembersDict.Count;
        // The member count is appended. For example, 3 members give "<title> (3)".
        LabelGroupTitle.SetCaption(text + " (" + cnt + ")");

    }

    /// <summary>
    /// Rebuilds one canvas from scratch: it resets the control list, clones the template once per
    /// entry and stacks the clones by index. Each row shows Add when available is true and Remove
    /// otherwise.
    /// </summary>
    private void FillList(Magic.Gui.Unity.Controls.Canvas list, Dictionary<int, GetGroupCommand.GroupEntry> entries, List<StateEditGroup.MemberListItem> items, bool available)
    {
        items.Clear();
        Magic.Gui.Unity.Controls.Canvas canvas = this.PrepareListTemplate(list);
        if (canvas == null)
        {
            return;
        }
        int num = 0;
        foreach (GetGroupCommand.GroupEntry value in entries.Values)
        {
            Magic.Gui.Unity.Controls.Canvas canvas2 = (Magic.Gui.Unity.Controls.Canvas)canvas.Clone(true);
            list.AddChild(canvas2);
            // A row's top is index times template height. For example, the third row (num 2) with
            // height 40 gets top 80.
            canvas2.SetTop((canvas.GetHeight().HasValue ? new float?((float)num * canvas.GetHeight().Value) : null));
            canvas2.SetY((float)num * canvas.GetBounds().height);
            num++;
            canvas2.Visible = true;
            StateEditGroup.MemberListItem listItem = new StateEditGroup.MemberListItem(canvas2);
            items.Add(listItem);
            canvas2.RefreshLayout();
            FillListItem(listItem, value);
            // memberId is a fresh local in each iteration, so every row's buttons keep their own
            // entry id.
            int memberId = value.Key;
            listItem.ButtonAdd.Visible = available;
            listItem.ButtonRemove.Visible = !available;
            listItem.ButtonAdd.OnClick = new Action<Magic.Gui.Unity.Controls.Button>((button => {
                AddMember(memberId);
            }));
            listItem.ButtonRemove.OnClick = new Action<Magic.Gui.Unity.Controls.Button>((button => {
                RemoveMember(memberId);
            }));
        }
        // The scroll position read before the layout refresh is passed to SetBottom after it.
        UnityEngine.Vector2 scrollPosition = list.ScrollPosition;
        list.RefreshLayout();
        list.SetBottom(new UnityEngine.Vector2?(scrollPosition));
    }

    private void RefreshLists()
    {
        // Both canvases, the header count and the animators are refreshed together, so they match
        // the dictionaries after every change.
        this.FillList(this.CanvasFriends, this.AvailableDict, this.AvailableControls, true);
        this.FillList(this.CanvasMembers, this.MembersDict, this.MembersControls, false);
        this.UpdateHeader();
        this.ActivateSwipeAnimators();
    }

    private void OnBackClicked(Magic.Gui.Unity.Controls.Button button)
    {
        Close();
    }

    private void OnCancelClicked(Magic.Gui.Unity.Controls.Button button)
    {
        Close();
    }

    private void OnNextClicked(Magic.Gui.Unity.Controls.Button button)
    {
        SubmitChanges();
    }

    private void OnSearchClicked(Magic.Gui.Unity.Controls.Button button)
    {
        this.OpenPlayerSearch();
    }

    /// <summary>
    /// Holds the four controls of one cloned row, found by id inside that row.
    /// </summary>
    private class MemberListItem
    {
        public Magic.Gui.Unity.Controls.Button ButtonAdd;
        public Magic.Gui.Unity.Controls.Button ButtonRemove;
        public Magic.Gui.Unity.Controls.Image ImageIcon;
        public Magic.Gui.Unity.Controls.Label LabelMember;
        public MemberListItem(Magic.Gui.Unity.Controls.Control control)
        {
            this.ImageIcon = control.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageIcon");
            this.ButtonRemove = control.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonRemove");
            this.ButtonAdd = control.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonAdd");
            this.LabelMember = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelMember");
        }
    }
}
