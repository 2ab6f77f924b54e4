/*
 * Tracks the player's achievements, both those triggered locally during play and those returned by
 * the server, and raises popups and gift notifications for them. Each TriggerAchievement call adds
 * one to a per-id count in PendingAchievements and records the id in the offline profile.
 * CreateSendCommand snapshots those counts into a send command, and OnNetworkTransferComplete
 * subtracts the snapshot when the server accepts it or rejects the credit. CreateSyncCommands
 * builds the rank and achievement requests, and OnNetworkTransferComplete applies the achievement
 * lists through SetAchievements, holding them until rank info has arrived whenever rank info was
 * requested. A change of nickname discards all of this state.
 */
#define DEBUG_LOG
#define DEBUG_WARNING
#define DEBUG_ERROR

using System;
using System.Collections.Generic;
using System.Linq;

using Magic.Game.Common.Profile;

using UnityEngine;

using Achievements;
using Achievements2;
using Achievements3;
using App.Core;
using AppConfig;
using Networking;

public class AchievementManager : State
{
    public List<AchievementConfig> Configs = new List<AchievementConfig>();
    /// <summary>
    /// Per-id count of popups shown by TriggerAchievement, counted only for players whose
    /// SocialNetworkType is 2 with a SocialId set; cleared on profile change.
    /// </summary>
    public Dictionary<int, int> GainedAchievements = new Dictionary<int, int>();

    #region Private fields
    /// <summary>
    /// Last GetAchievements response waiting to be applied; SetAchievements sets it back to null so
    /// the same response is applied at most once, and CreateSyncCommands clears it before a new
    /// sync.
    /// </summary>
    private GetAchievements achievementMessages;
    /// <summary>
    /// Loaded store of server achievement lists; the three properties below hand out its lists
    /// directly, so they need Initialize to have run, and additions made through them change the
    /// store.
    /// </summary>
    private AchievementData AchievementContainer;
    /// <summary>
    /// Nickname the container was loaded for; ResetOnProfileChange compares against it.
    /// </summary>
    private string AchievementPlayer;
    
    /// <summary>
    /// Temp dictionary holding all triggered achievements
    /// </summary>
    private Dictionary<int,int> PendingAchievements = new Dictionary<int,int>();
    /// <summary>
    /// Copy of PendingAchievements taken when the last send command was built;
    /// RemoveSentAchievements subtracts it and resets it to null.
    /// </summary>
    private Dictionary<int,int> SentAchievements;
    /// <summary>
    /// Sum of ClampInventoryIndex results gathered by ShowAchievementPopup during one
    /// SetAchievements call, shown as a single gift notification.
    /// </summary>
    private int AchievementSumCredits;
    
    /// <summary>
    /// Global.RealtimeSeconds value of the last SetAchievements; zero after a profile change.
    /// </summary>
    private float AchievementTimestamp;

    /// <summary>
    /// Set once the GetRankInfoCommand answer of the current sync has been handled.
    /// </summary>
    private bool AchievementTournamentLeaderboardHasReceived;
    /// <summary>
    /// True when the current sync requested rank info because CompetitionRanks was null, which
    /// means achievements must wait for that answer.
    /// </summary>
    private bool AchievementTournamentLeaderboardOnceReceived;
    /// <summary>
    /// Summary values of successful GetAchievements responses since this manager was created;
    /// ShouldRequestAchievements looks up the current nickname here.
    /// </summary>
    private List<string> RetrievedPlayerNames = new List<string>();

    public const int ACHIEVEMENT_TOURNAMENT_ATTENDED = 39;

    #endregion

    #region Properties
    public List<LevelAchievement> CollectibleAchievements
    {
        get
        {
            return this.AchievementContainer.Items;
        }
    }

    public List<TrackAchievement> TournamentAchievements
    {
        get
        {
            return this.AchievementContainer.Progress;
        }
    }

    public List<TriggeredAchievement> TriggeredAchievements
    {
        get
        {
            return this.AchievementContainer.Records;
        }
    }
    #endregion

    #region State overrides
    public override void Initialize()
    {
        base.Initialize();
        // Remembering the nickname lets ResetOnProfileChange tell a real profile switch from a
        // refresh of the same profile.
        this.AchievementContainer = AchievementData.Load();
        this.AchievementPlayer = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;
    }
    
    public override void ProcessMessage(System.Object aMessage, ref System.Boolean isConsumed)
    {
        // A refresh with an unchanged nickname does nothing inside ResetOnProfileChange; the
        // message always goes on to the base class afterwards.
        if (aMessage is ProfileManager.ProfileRefreshArgs)
        {
            this.ResetOnProfileChange();
        }
        base.ProcessMessage(aMessage, ref isConsumed);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Progress setters forward to the offline profile's achievement store and return whatever it
    /// returns.
    /// </summary>
    public int AddTriggeredProgress(int id, int progress)
    {
        return State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.AddTriggeredProgress(id, progress);
    }

    public KeyValuePair<string, int> AddTriggeredProgressEntry(int id, KeyValuePair<string,int> progress)
    {
        return State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.AddTriggeredProgress(id, progress);
    }
    
    /// <summary>
    /// Determines whether achievements shall be requested.
    /// </summary>
    /// <returns><c>true</c> if achievements should be requested; otherwise, <c>false</c>.</returns>
    public bool ShouldRequestAchievements()
    {
        string profileName = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;
        bool profileIsAvailable = !State.GetState<ProfileManager>().CurrentProfile.IsDefaultProfile;

        // The default profile never requests achievements.
        if (!profileIsAvailable)
        {
            return false;
        }

        // Requests at once when the offline profile caches nothing or no successful response has
        // yet been seen for this nickname.
        if ((State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.Encoded == null) || (!this.RetrievedPlayerNames.Contains(profileName)))
        {
            Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievements null or not retreived yet, get them");
            return true;
        }
        
        Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievements not null, do not get them now");
        // Otherwise asks again only after 600 have passed since the last SetAchievements; stamped
        // at 1000, a call at 1500 answers false and one at 1600 answers true.
        bool result = (Global.RealtimeSeconds() - this.AchievementTimestamp) >= 600f;
        
        return result;
    }
    
    public void ClearPendingAchievements()
    {
        Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Clearing achievements");
        // Counts already copied into SentAchievements are not touched.
        PendingAchievements.Clear();
    }

    /// <summary>
    /// Creates the achievement commands, ready to be called on servers.
    /// </summary>
    /// <returns>The achievement commands.</returns>
    public List<ClientCommand> CreateSyncCommands()
    {
        List<ClientCommand> result = new List<ClientCommand>();
        if (State.GetState<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            return result;
        }

        // Resetting both flags and the held response makes OnNetworkTransferComplete wait for this
        // sync's own answers.
        this.AchievementTournamentLeaderboardHasReceived = false;
        this.achievementMessages = null;

        // Rank info is requested only when none is cached; the flag then tells
        // OnNetworkTransferComplete to hold achievements back until the rank answer is handled.
        this.AchievementTournamentLeaderboardOnceReceived = (State.GetState<GameDataManager>().CompetitionRanks == null);
        if (this.AchievementTournamentLeaderboardOnceReceived)
        {
            result.Add(new GetRankInfoCommand(this));
        }

        // achievements are requested only when needed
        if (this.ShouldRequestAchievements())
        {
            string profileName = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;
            result.Add(new GetAchievements(profileName));
        }

        return result;
    }
    
    /// <summary>
    /// Creates a command to send credit on servers.
    /// </summary>
    /// <returns>The credit command, null if credit is 0 or invalid.</returns>
    public ClientCommand CreateSendCommand()
    {
        if (State.GetState<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            return null;
        }

        // The credit must still outlast a full race; see ModeRace.IsCreditValid.
        if (!State.GetState<ModeRace>().IsCreditValid)
        {
            Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is not valid, command not created");
            return null;
        }

        if (this.PendingAchievements.Count > 0)
        {
            int credit = State.GetState<ModeRace>().Credit;
            Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievements available");

            if (credit > 0)
            {
                // The command gets a copy, so triggers that arrive while it is in flight stay
                // pending after RemoveSentAchievements: pending {7:3} is sent, a fourth trigger
                // makes it {7:4}, and success leaves {7:1}.
                this.SentAchievements = new Dictionary<int,int>(this.PendingAchievements);
                ClientCommand command = new SendAchievementsRequest(credit, this.SentAchievements);
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: Creating sendAchievements command with credit: " + credit);
                return command;
            }
            else
            {
                // Pending counts are kept for a later attempt.
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is 0, command not created. Maybe next time...");
            }
        }
        else
        {
            Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "no achievements to send");
        }
        return null;
    }

    /// <summary>
    /// These getters read the offline profile's per-id progress, either as a nickname-to-value map,
    /// as a default count, or as the entry for one nickname.
    /// </summary>
    public Dictionary<string, int> GetTriggeredProgressMap(int id)
    {
        return State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.GetTriggeredProgress(id);
    }

    public int GetTriggeredProgressCount(int id)
    {
        return State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.GetTriggeredProgressDefault(id);
    }

    public KeyValuePair<string, int> GetTriggeredProgressEntry(int id, string nickname)
    {
        return State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.GetTriggeredProgress(id, nickname);
    }

    public bool HasAchievement(AchievementBase achievement)
    {
        if (achievement is LevelAchievement)
        {
            LevelAchievement collectible = achievement as LevelAchievement;
            // A collectible at level 54 never counts as held.
            if (collectible.Level == 54)
            {
                return false;
            }
            // Otherwise a stored item must match Id, Level and WeatherId and have Variant greater
            // than Amount.
            return (this.CollectibleAchievements.Find(x => x.Id==collectible.Id && x.Level==collectible.Level && x.WeatherId==collectible.WeatherId && x.Variant>x.Amount)!=null);
        }

        // Any other achievement is held when its Id appears in the tournament list or the
        // triggered list.
        return (this.TournamentAchievements.Find(x => x.Id == achievement.Id) != null) || (this.TriggeredAchievements.Find(x => x.Id == achievement.Id) != null);
    }

    public bool IsTriggeredAchievement(int id)
    {
        // The container's records are checked first, then the ids cached in the offline profile.
        TriggeredAchievement tmp = this.TriggeredAchievements.Find(x => x.Id == id);
        if (tmp != null)
        {
            return true;
        }
        bool inCache = State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.HasTriggeredAchievement(id);
        if (inCache)
        {
            return true;
        }
        return false;
    }
    
    protected virtual StateNotificationPopup.NotificationEntry ShowGiftPopup(out int creditAchievement, int id, int receiveType, int receiveCondition = -1)
    {
        StateNotificationPopup stateNotificationPopup = State.GetState<StateNotificationPopup>();
        // The out value is the inventory index from ClampInventoryIndex; a value of zero or less
        // shows nothing and returns null.
        creditAchievement = State.GetState<EconomyManagerBase>().ClampInventoryIndex(id, receiveType, receiveCondition);
        if (creditAchievement > 0)
        {
            StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
            entry.title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftAchievement");
            // The %x% marker in the translated title is replaced by the inventory name.
            entry.title = entry.title.Replace("%x%", State.GetState<EconomyManagerBase>().GetInventoryName(creditAchievement, false));
            entry.description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftAchievement");
            entry.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftAchievement");
            stateNotificationPopup.EnqueueEntry(entry);
            return entry;
        }
        return null;
    }

    /// <summary>
    /// Shows the same popup as ShowGiftPopup for an index that is already known, here the summed
    /// credits from SetAchievements.
    /// </summary>
    protected virtual StateNotificationPopup.NotificationEntry ShowGiftNotification(int creditAchievement)
    {
        StateNotificationPopup stateNotificationPopup = State.GetState<StateNotificationPopup>();
        if (creditAchievement > 0)
        {
            StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
            entry.title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftAchievement");
            entry.title = entry.title.Replace("%x%", State.GetState<EconomyManagerBase>().GetInventoryName(creditAchievement, false));
            entry.description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftAchievement");
            entry.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftAchievement");
            stateNotificationPopup.EnqueueEntry(entry);
            return entry;
        }
        return null;
    }

    public void OnNetworkTransferComplete(StateNetworkTransfer aTransfer)
    {
        // A failed transfer leaves the pending counts, the sent snapshot and any held response as
        // they are.
        if (aTransfer.HadError)
        {
            return;
        }

        SendAchievementsRequest sendCommand = aTransfer.FindCommand<SendAchievementsRequest>();

        if (sendCommand != null)
        {
            if (!sendCommand.HasError())
            {
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "sendachivements successful");
                // Only success or an invalid-credit answer clears the sent counts; any other error
                // keeps them pending for the next send.
                this.RemoveSentAchievements();
            }
            else if (sendCommand.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_INVALIDCREDIT)
            {
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievements had invalid credit");
                this.RemoveSentAchievements();
            }
        }

        // Replaces any held response, with null when this transfer carried no GetAchievements.
        this.achievementMessages = aTransfer.FindCommand<GetAchievements>();
        if (this.achievementMessages != null && !this.achievementMessages.HasError())
        {
            this.RetrievedPlayerNames.Add(this.achievementMessages.summary);

            // When rank info was requested, achievements are applied here only if it has already
            // arrived; otherwise the rank block below applies them.
            if (this.AchievementTournamentLeaderboardOnceReceived)
            {
                if (this.AchievementTournamentLeaderboardHasReceived)
                {
                    this.SetAchievements(this.achievementMessages.levels, this.achievementMessages.progress, this.achievementMessages.rewards);
                }
            }
            else
            {
                this.SetAchievements(this.achievementMessages.levels, this.achievementMessages.progress, this.achievementMessages.rewards);
            }
        }

        // When rank info arrives together with a held successful response, that response is
        // applied now, and SetAchievements nulls it so it is never applied twice.
        GetRankInfoCommand achievementLeaderboard = aTransfer.FindCommand<GetRankInfoCommand>();
        if (achievementLeaderboard != null)
        {
            this.AchievementTournamentLeaderboardHasReceived = true;
            State.GetState<GameDataManager>().CompetitionRanks = achievementLeaderboard.RankInfos;

            if (this.achievementMessages != null && !this.achievementMessages.HasError())
            {
                this.SetAchievements(this.achievementMessages.levels, this.achievementMessages.progress, this.achievementMessages.rewards);
            }
        }
    }

    private void RemoveSentAchievements()
    {
        if (this.SentAchievements == null)
        {
            return;
        }
        // Subtracts each sent count from the current pending count; ids that reach zero or less
        // are removed, and ids no longer pending are skipped.
        foreach (KeyValuePair<int,int> sent in this.SentAchievements)
        {
            int value;
            if (this.PendingAchievements.TryGetValue(sent.Key, out value))
            {
                if (value > sent.Value)
                {
                    this.PendingAchievements[sent.Key] = value - sent.Value;
                }
                else
                {
                    this.PendingAchievements.Remove(sent.Key);
                }
            }
        }
        this.SentAchievements = null;
    }

    /// <summary>
    /// Clear pending achievements and AchievementContainer states if profile was changed
    /// </summary>
    public void ResetOnProfileChange()
    {
        // Renew only if nickname is different
        if (State.GetState<ProfileManager>().CurrentProfile.Player.Nickname == this.AchievementPlayer)
        {
            return;
        }

        // Ensure there is no pending notification popup from the previous profile
        State.GetState<StateNotificationPopup>().ClearQueue();

        // Clears the local trigger state, reloads the stored lists and stamps the new nickname;
        // zeroing the timestamp makes the age check in ShouldRequestAchievements measure from
        // zero.
        this.ClearPendingAchievements();
        this.GainedAchievements.Clear();

        this.AchievementContainer = AchievementData.Load();
            this.AchievementPlayer = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;
            State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.ClearTriggered();
        this.AchievementTimestamp = 0f;
    }

    /// <summary>
    /// Removes temporarily triggered achievement from offline profile
    /// </summary>
    public void RemoveTriggeredProgress(int id, string nickname = null)
    {
        State.GetState<OfflineProfileManager>().CurrentProfile.Achievements.RemoveTriggeredProgress(id, nickname);
    }

    protected virtual StateNotificationPopup.NotificationEntry ShowAchievementPopup(AchievementBase achievement)
    {
        StateNotificationPopup stateNotificationPopup = State.GetState<StateNotificationPopup>();

        // The popup is queued in every case; credits are summed only when the offline profile's
        // ReceivedAchievements is set.
        StateNotificationPopup.NotificationEntry returnObject = stateNotificationPopup.EnqueueAchievement(achievement);

        if (State.GetState<OfflineProfileManager>().CurrentProfile.ReceivedAchievements)
        {
            if (achievement is LevelAchievement)
            {
                LevelAchievement collectible = achievement as LevelAchievement;
                // Collectibles key the index by Id, Level and WeatherId; tournament achievements
                // key it by Id, 0 and TournamentId.
                this.AchievementSumCredits += State.GetState<EconomyManagerBase>().ClampInventoryIndex(collectible.Id, collectible.Level, collectible.WeatherId);
            }
            else if (achievement is TrackAchievement)
            {
                TrackAchievement tournament = achievement as TrackAchievement;
                this.AchievementSumCredits += State.GetState<EconomyManagerBase>().ClampInventoryIndex(tournament.Id, 0, tournament.TournamentId);
            }
        }
        else
        {
            Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "34");
        }
        return returnObject;
    }

    public virtual void TriggerAchievement(int id, string nickname = null)
    {
        Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievement triggered: " + id);
        // Partial progress for this id and nickname is dropped now that the achievement is
        // reached.
        this.RemoveTriggeredProgress(id, nickname);

        int value;
        // Each call adds one to the count that CreateSendCommand sends.
        if (PendingAchievements.TryGetValue(id, out value))
        {
            PendingAchievements[id] = value + 1;
        }
        else
        {
            PendingAchievements.Add(id, 1);
        }

        XmlProfile profile = State.GetState<ProfileManager>().CurrentProfile;
        XmlOfflineProfile offlineProfile = State.GetState<OfflineProfileManager>().CurrentProfile;
        // With the runtime flag off, a popup appears only the first time an id is triggered; the
        // check reads the offline profile before AddTriggeredAchievement below marks the id.
        bool notifyOnce = !Global.IsRuntimeFlagEnabled(FeatureFlags.ShowRepeatedAchievements);

        bool triggered = offlineProfile.Achievements.HasTriggeredAchievement(id);

        bool showPopup = !notifyOnce || (notifyOnce && !triggered);

        if (showPopup)
        {
            // GainedAchievements counts only when SocialNetworkType is 2 and a SocialId is set.
            bool mobileUser = profile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(profile.Player.SocialId);

            if (mobileUser)
            {
                if (this.GainedAchievements.TryGetValue(id, out value))
                {
                    this.GainedAchievements[id] = value + 1;
                }
                else
                {
                    this.GainedAchievements.Add(id, 1);
                }
            }

            StateNotificationPopup stateNotificationPopup = State.GetState<StateNotificationPopup>();
            stateNotificationPopup.EnqueueAchievement(new TriggeredAchievement(id, 1));
        }

        int dummy;
        // Gift check with receiveType 0; the index it returns is discarded.
        this.ShowGiftPopup(out dummy, id, 0);

        // Marks the id, copies it into the container's records for display, then saves the offline
        // profile.
        offlineProfile.Achievements.AddTriggeredAchievement(id);
        this.StoreTriggeredAchievements(offlineProfile);
        State.GetState<OfflineProfileManager>().SaveConfig();
    }
    
    public virtual void OnAchievementsChanged() { }
    #endregion

    #region Private Methods
    private void StoreTriggeredAchievements(XmlOfflineProfile profile)
    {
        // Locally triggered ids that the container's records do not yet list are appended with
        // Variant 1, so they show before the server reports them; OnAchievementsChanged runs even
        // when nothing was added.
        HashSet<int> storedAchievements = profile.Achievements.GetTempTriggeredAchievements();
        if (storedAchievements.Count > 0)
        {
            List<TriggeredAchievement> triggeredAchievements = this.TriggeredAchievements;
            foreach (int achievementId in storedAchievements)
            {
                bool isTemporarlyTriggered = triggeredAchievements.Any((x)=> x.Id == achievementId);
                if (!isTemporarlyTriggered)
                {
                    // Store triggered achievement from offline profile in AchievementContainer for later processing
                    var t = new TriggeredAchievement(achievementId, 1);
                    Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "adding triggered achievement from profile for display: " + t.Id + " " + t.Variant);
                    triggeredAchievements.Add(t);
                }
            }
        }
        
        this.OnAchievementsChanged();
    }
    
    private void SetAchievements(List<TriggeredAchievement> triggeredAchievements, List<TrackAchievement> tournamentAchievements, List<LevelAchievement> collectibleAchievements)
    {
        // Cleared first so OnNetworkTransferComplete does not apply this response again.
        this.achievementMessages = null;

        this.AchievementSumCredits = 0;
        
        // Both Add calls compare against the lists stored before this update, so they must run
        // before the container is overwritten; their popups add to AchievementSumCredits, which
        // then yields one notification.
        this.AddTournamentAchievements(tournamentAchievements);
        this.AddCollectibleAchievements(collectibleAchievements);

        if (this.AchievementSumCredits > 0)
        {
            this.ShowGiftNotification(this.AchievementSumCredits);
        }
        
        // The response replaces the stored lists as a whole; StoreTriggeredAchievements then
        // merges locally triggered ids back in.
        this.AchievementContainer.Records = triggeredAchievements;
        this.AchievementContainer.Progress = tournamentAchievements;
        this.AchievementContainer.Items = collectibleAchievements;

        XmlOfflineProfile profile = State.GetState<OfflineProfileManager>().CurrentProfile;
        this.StoreTriggeredAchievements(profile);
        // The timestamp and the save come after that merge, so the saved data includes the local
        // triggers.
        this.AchievementTimestamp = Global.RealtimeSeconds();
        this.AchievementContainer.Save();
        Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "SetAchievements: player = " + State.GetState<ProfileManager>().CurrentProfile.Player.Nickname + " timestamp: " + this.AchievementTimestamp);

        ControlNode.DispatchMessage(new AchievementsSetMessage(), true);
    }

    private void AddCollectibleAchievements(List<LevelAchievement> collectibleAchievements)
    {
        if (collectibleAchievements == null)
        {
            return;
        }
        List<LevelAchievement> achievementItems;
        // A missing stored list is reported but tolerated: every incoming item except those at
        // level 54 then gets a popup.
        if (this.AchievementContainer.Items == null)
        {
            Global.Fail("AchievementContainer.CollectibleAchievements == null");
            achievementItems = collectibleAchievements.FindAll(IsNotContributionMedal);
        }
        else
        {
            // Items not contained in the stored list and not at level 54 are new; items equal to a
            // stored one join only under the condition below.
            achievementItems = collectibleAchievements.FindAll(IsAchievementItemNew);
            foreach (LevelAchievement item in collectibleAchievements)
            {
                LevelAchievement old = AchievementContainer.Items.Find(x => x.Equals(item));
                if (old == null)
                {
                    continue;
                }

                // If achievement item already exists, add it only if its level increased,
                // or if the stored one is a contribution medal (54) and the new one is not.
                if (item.Level > old.Level || (old.Level == 54 && item.Level != 54))
                {
                    achievementItems.Add(item);
                }
            }
        }
        foreach (LevelAchievement item in achievementItems)
        {
            this.ShowAchievementPopup(item);
        }
    }

    private static bool IsNotContributionMedal(LevelAchievement x)
    {
        return (x.Level != 54);
    }

    /// <summary>
    /// Predicate method for lambda expression in AddCollectibleAchievements 
    /// </summary>
    private bool IsAchievementItemNew(LevelAchievement item)
    {
        return !AchievementContainer.Items.Contains(item) && (item.Level != 54);
    }

    /// <summary>
    /// Predicate method for lambda expression in AddTournamentAchievements 
    /// </summary>
    private bool IsAchievementItemNew(TrackAchievement item)
    {
        return !AchievementContainer.Progress.Contains(item);
    }
    private void AddTournamentAchievements(List<TrackAchievement> tournamentAchievements)
    {
        if (tournamentAchievements == null)
        {
            return;
        }
        List<TrackAchievement> achievementItems;
        // A missing stored list is reported, and then every incoming item gets a popup; otherwise
        // only items not already stored get one.
        if (this.AchievementContainer.Progress == null)
        {
            Global.Fail("AchievementContainer.TournamentAchievements == null");
            achievementItems = tournamentAchievements;
        }
        else
        {
            achievementItems = tournamentAchievements.FindAll(IsAchievementItemNew);
        }
        foreach (TrackAchievement item in achievementItems)
        {
            this.ShowAchievementPopup(item);
        }
    }
    #endregion

    /// <summary>
    /// Empty message dispatched after SetAchievements so that listeners can reread the lists.
    /// </summary>
    public class AchievementsSetMessage
    {
    }

    // --- progress calls of the achievement triggers (AchievementsTri.cs) ---
    public int SetProgressState(int id, int progress) { return this.AddTriggeredProgress(id, progress); }

    /// <summary>
    /// These overloads and getters forward one-to-one to the trigger-progress methods above.
    /// </summary>
    public KeyValuePair<string, int> SetProgressState(int id, KeyValuePair<string, int> progress) { return this.AddTriggeredProgressEntry(id, progress); }

    /// <summary>No progress given: the achievement is reached.</summary>
    public void SetProgressState(int id, string nickname) { this.TriggerAchievement(id, nickname); }

    public KeyValuePair<string, int> GetProgressState(int id, string nickname) { return this.GetTriggeredProgressEntry(id, nickname); }

    public Dictionary<string, int> GetProgressStateData(int id) { return this.GetTriggeredProgressMap(id); }

    public int GetTotalProgressState(int id) { return this.GetTriggeredProgressCount(id); }

    public bool HasProgressState(int id) { return this.IsTriggeredAchievement(id); }
}
