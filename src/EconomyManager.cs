/*
 * Manages coins, gifts, health and a sponsored ski on top of the in-app billing inventory, reading
 * credit amounts from the XmlEconomy config section. Gift claims go through awardByItem:
 * GetUnclaimedCredits returns configured credits only while the gift's counter is not above the
 * level, then the counter is bumped and the credits granted. EconomyState is loaded from secure
 * storage in Initialize, can be replaced from a base64 blob, and SafeSaveProgress writes it
 * together with the inventory after each change. Setting InventoryInitialized to true hooks
 * OnStartComplete into server sync, which queues get, send-purchases and set-inventory actions as
 * needed. A debug canvas shows the clock and a play-speed slider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Configuration;
using App.Core;
using AppConfig;
using AdGeometry;
using Avatars;
using Magic.Gui.Unity.Controls;

public class EconomyManager : EconomyManagerBase
{
    public const string ITEM_CREDITS = "c";

    public const string ITEM_GIFT_ACHIEVEMENT_PREFIX = "a";

    public const string ITEM_GIFT_FACEBOOK_CONNECT = "gfc";

    public const string ITEM_GIFT_FACEBOOK_POST = "gfp";

    public const string ITEM_GIFT_ONLINE_USER = "go";

    public const string ITEM_GIFT_RACE_METERS = "gm";

    public const string ITEM_HEALTH_FREE = "hf";

    public const string ITEM_HEALTH_PAID = "hp";

    public const string ITEM_LAST_UPDATE_TIME = "tu";

    public const string ITEM_TOTAL_RACE_METERS = "tm";

    public const string ALIAS_DECRYPTOR = "Decryptor";

    public const string ALIAS_MEGAPACK = "MegaPack";

    public const string ITEM_SKI_DEFAULT = "default";

    public const string ITEM_SKI_SPONSORED = "ss";

    /// <summary>
    /// Secure-storage key for EconomyState; Initialize, ResetState and SafeSaveProgress use the
    /// literal "e", which has the same value.
    /// </summary>
    public const string STORAGE_KEY = "e";

    private const float cachedSpendingRate = 1800f;

    private string cachedDecimalSeparator;

    Button debugButtonReset;

    Canvas debugCanvas;

    /// <summary>
    /// Thousands separator for formatThousands, taken from the currency group separator of the
    /// culture built from edition and language. It is cached on first read, so a later language
    /// change is not picked up by this instance.
    /// </summary>
    string decimalSeparator
    {
        get
        {
            if (cachedDecimalSeparator != null) return cachedDecimalSeparator;
            string lang = State.Get<UserConfigManager>().Config.Language;
            string edition = State.Get<GameArgumentsBase>().Edition.Culture;
            CultureInfo culture = CultureProvider.GetCulture(edition, lang);
            cachedDecimalSeparator = culture.NumberFormat.CurrencyGroupSeparator;
            return cachedDecimalSeparator;
        }
    }

    StateGameDebugMenu debugMenu;

    EconomyState economyState;

    Text labelDebugTime;

    /// <summary>
    /// Setting a new value toggles server sync: true registers OnStartComplete and starts the
    /// ServerSyncManager, false removes the callback. Assigning the current value returns early, so
    /// this setter does not register the callback twice.
    /// </summary>
    public override bool InventoryInitialized
    {
        get { return inventoryInitialized; }
        set
        {
            if (value == inventoryInitialized) return;
            inventoryInitialized = value;
            var serverSyncManager = State.Get<ServerSyncManager>();
            if (inventoryInitialized)
            {
                serverSyncManager.RegisterOnStartCompleteCallback(OnStartComplete);
                serverSyncManager.Start();

            }
            else 
            {
                serverSyncManager.DeregisterOnStartCompleteCallback(OnStartComplete);
            }
        }
    }

    private bool inventoryInitialized;

    /// <summary>
    /// AppTimeSeconds of the last SafeSaveProgress; used with the 30 second wait to throttle saves
    /// requested with timeout true.
    /// </summary>
    float lastLogDebugSavedTime = 0.0f;

    const float CACHED_LOG_DEBUG_SAVED_WAIT = 30.0f;

    IabManager iabManager
    {
        get { return cachedIabManager ?? (cachedIabManager = State.Get<IabManager>()); }
    }

    IabManager cachedIabManager;

    /// <summary>
    /// Resolves an alias such as ALIAS_MEGAPACK to the product configured for the current package
    /// and asks the billing inventory whether it is owned. Returns false when the inventory is not
    /// loaded or no product has that alias.
    /// </summary>
    public bool IsProductOwned(string n)
    {
        InAppInventory inventory = iabManager.Inventory;
        if (inventory == null)
        {
            return false;
        }

        string packageId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        List<XmlInAppProduct> products = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(packageId);
        XmlInAppProduct product = products.Find((XmlInAppProduct o) => o.Alias.Equals(n));
        if (product != null)
        {
            return inventory.OwnsProduct(product.Id);
        }

        return false;
    }

    /// <summary>
    /// Debug slider position in -1..1; values near 0.5 map to realtime in debugPlayFrequencyCurve.
    /// </summary>
    float debugPlayFactor = 0.5f;

    /// <summary>
    /// Speed factor derived from debugPlayFactor and shown by writeDebugTime.
    /// </summary>
    float debugPlayDbFactorFloat = 1f;

    bool isDebugMenuOpen;

    Slider debugDbFactor;

    float debugTimeOffset;

    /// <summary>
    /// Health item counts copied from the inventory on each ordered update while initialized;
    /// GetAvailableHealth reads them.
    /// </summary>
    int healthFreeCount;

    int healthPaidCount;

    XmlEconomy economyData;

    /// <summary>
    /// Replaces the in-memory economy state with one decoded from a base64 protobuf blob, the
    /// inverse of GetInventoryKey. A null result leaves the current state untouched, and nothing is
    /// saved here.
    /// </summary>
    public override void ReportInventoryWarning(string inventoryData)
    {
        EconomyState state = MagicSerializer.DeserializeBase64<EconomyState>(inventoryData);
        if (state != null)
        {
            economyState = state;
            Global.LogCategoryInfo(LogCat.ECONOMY, "new economy state", null);
        }
    }

    /// <summary>
    /// Credits still claimable for an achievement level. The key is "a" plus the id, with
    /// "-variant" appended when variant is not negative: id 7 with variant 2 gives "a7-2", and
    /// variant -1 gives "a7".
    /// </summary>
    public override int GetInventoryCount(int achievementId, int level = 0, int variant = -1)
    {
        return GetUnclaimedCredits("a" + achievementId, variant < 0 ? string.Empty : "-" + variant, level);
    }

    /// <summary>
    /// Formats a coin amount with the culture's group separator, e.g. 1234567 becomes "1,234,567"
    /// with a comma; sign adds a "+ " prefix.
    /// </summary>
    public override string GetInventoryName(int currency, bool sign = false)
    {
        string text = formatThousands(currency, decimalSeparator);
        return sign ? "+ " + text : text;
    }

    public override ItemCounts CreateInitialInventory()
    {
        return economyData.InitialInventory;
    }

    /// <summary>
    /// Config has to be loaded before any credit lookup. A missing stored state falls back to a
    /// fresh EconomyState.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        economyData = AppConfig2.GetSection<XmlEconomy>();

        economyState = iabManager.SecureStorage.Load<EconomyState>("e") ?? new EconomyState();
    }

    /// <summary>
    /// Reloads the economy config when a live asset archive becomes ready, and toggles the debug
    /// canvas when the economy debug menu notifies.
    /// </summary>
    public override void OnAssetChanged(object sender, ref bool refused)
    {
        base.OnAssetChanged(sender, ref refused);
        if (sender is LiveAssetManager.ArchiveReadyNotice)
        {
            economyData = AppConfig2.GetSection<XmlEconomy>();
        }
        else if (sender is StateGameDebugMenu.EconomyMenuState)
        {
            initDebugCanvas();
        }
    }

    /// <summary>
    /// Claims the achievement gift by building the same key as GetInventoryCount and handing it to
    /// awardByItem. Returns the credits granted, or 0 when nothing is claimable.
    /// </summary>
    public override int ClampInventoryIndex(int achievementId, int level, int variant)
    {
        return awardByItem("a" + achievementId, variant < 0 ? string.Empty : "-" + variant, level);
    }

    public override string GetInventoryKey()
    {
        return Convert.ToBase64String(MagicSerializer.Serialize(economyState));
    }

    /// <summary>
    /// Refreshes the debug clock label while the menu is open. Once the inventory is initialized,
    /// it also caches the free and paid health counts for GetAvailableHealth.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (isDebugMenuOpen)
        {
            writeDebugTime();
        }

        if (!InventoryInitialized)
            return;

        healthFreeCount = iabManager.Inventory.GetItemCounts().GetCount(ITEM_HEALTH_FREE);
        healthPaidCount = iabManager.Inventory.GetItemCounts().GetCount(ITEM_HEALTH_PAID);
    }

    /// <summary>
    /// Adds meters / 1000 to the race-meters counter. Integer division drops the remainder, so 1999
    /// adds 1 and 999 adds 0. Nothing is saved here.
    /// </summary>
    public void AddRaceMeters(int meters)
    {
        int prevMeters = iabManager.Inventory.GetItemCounts().GetCount(ITEM_GIFT_RACE_METERS);
        iabManager.Inventory.GetItemCounts().Set(ITEM_GIFT_RACE_METERS, prevMeters + meters / 1000);
    }

    /// <summary>
    /// Grants the configured credit amount for the purchased item; a missing config entry logs an
    /// error and yields 0. Only on success does it track a "vpurchase" event with the common
    /// analytics fields plus item, coins and parent, and broadcast a text message with the item id.
    /// </summary>
    public bool PurchaseItem(XmlInAppItem item, int price, string userID)
    {
        int currency = GetItemCredits(item.Id, string.Empty, 0, true);
        bool ok = iabManager.Inventory.GrantItem(ITEM_CREDITS, currency, item.Id, price, true);

        if (ok)
        {
			Dictionary<string, string> trackingData = BuildAnalyticsParams(); 
			trackingData.Add("item", item.Id);
			trackingData.Add("coins", string.Empty + currency);
			trackingData.Add("parent", userID);

			State.TrackForgetOld("vpurchase", trackingData);

            ControlNode.Broadcast(new IabManager.TextMessage { Text = item.Id }, true);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Deletes the stored economy state and starts over in memory; unlike Reset, the inventory
    /// itself is not touched.
    /// </summary>
    public void ResetState()
    {
        iabManager.SecureStorage.Remove("e");
        economyState = new EconomyState();
    }

    public int GetCoins()
    {
        if (!InventoryInitialized)
            return 0;

        return iabManager.Inventory.GetItemCounts().GetCount(ITEM_CREDITS);
    }

    /// <summary>
    /// Returns 0 when the inventory is not ready or the counter for id+suffix is already above
    /// level. Otherwise it returns the configured credits, without logging if the config entry is
    /// missing.
    /// </summary>
    protected int GetUnclaimedCredits(string id, string suffix, int level)
    {
        if (!InventoryInitialized)
            return 0;

        // bonus awarded?
        if (isGiftClaimed(id + suffix, level))
            return 0;

        return GetItemCredits(id, suffix, level, false);
    }

    /// <summary>
    /// Looks for an exact id+suffix entry at the level first and falls back to the bare id, so
    /// "a7-2" can use the "a7" entry when no variant-specific one exists. Returns 0 when neither
    /// exists, and logs only if checkMissingItem is set.
    /// </summary>
    public int GetItemCredits(string id, string suffix, int level = 0, bool checkMissingItem = true)
    {
        XmlEconomyItem item =
            economyData.Items.FirstOrDefault((XmlEconomyItem o) => o.Id == id + suffix && o.Level == level) ??
            economyData.Items.FirstOrDefault((XmlEconomyItem o) => o.Id == id && o.Level == level);

        if (item == null)
        {
            if (checkMissingItem)
                Global.LogError(string.Format("item '{0}' not found", id + suffix), null);
            return 0;
        }

        return item.Credits;
    }

    public int GetItemCreditsById(string id)
    {
        return GetUnclaimedCredits(id, string.Empty, 0);
    }

    public int GetNoCredits()
    {
        return 0;
    }

    /// <summary>
    /// Builds the base tracking fields. Callers add their own keys afterwards, and these must not
    /// repeat the base keys because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public Dictionary<string, string> BuildAnalyticsParams()
    {
        var config = (XmlGameUserConfig) State.Get<UserConfigManager>().Config;

        Dictionary<string, string> trackingData = new Dictionary<string, string>();
        trackingData.Add("country", State.Get<StateCheckCountry>().Country);
        trackingData.Add("racetimetotal", string.Empty + config.TotalRaceTime);
        trackingData.Add("racetimesession", string.Empty + State.Get<Game>().SessionRaceTime);
        trackingData.Add("coinsremaining", string.Empty + iabManager.Inventory.GetItemCounts().GetCount(ITEM_CREDITS));
        trackingData.Add("player", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);

        return trackingData;
    }

    /// <summary>
    /// Compares rank with the configured percentage. Holding the ski with a rank above it removes
    /// the ski (lost); lacking the ski with a rank at or below it grants one (gotit). Any other
    /// case leaves both false and saves nothing: with a threshold of 10, rank 12 loses the ski and
    /// rank 10 wins it.
    /// </summary>
    public void UpdateSponsoredSki(int rank, out bool gotit, out bool lost)
    {
        lost = false;
        gotit = false;

        bool hasSki = iabManager.Inventory.GetItemCounts().GetCount(ITEM_SKI_SPONSORED) > 0;

        if (hasSki && rank > economyData.SponsoredRankPercentage)
        {
            lost = true;
            iabManager.Inventory.GetItemCounts().Set(ITEM_SKI_SPONSORED, 0);
            SafeSaveProgress(false);
            Global.LogCategoryInfo(LogCat.ECONOMY,
                string.Format("lost sponsored ski, best rank {0}%", rank), null);
            return;
        }
        else if (!hasSki && rank <= economyData.SponsoredRankPercentage)
        {
            gotit = true;
            iabManager.Inventory.GetItemCounts().Set(ITEM_SKI_SPONSORED, 1);
            SafeSaveProgress(false);
            Global.LogCategoryInfo(LogCat.ECONOMY,
                string.Format("won sponsored ski, best rank {0}%", rank), null);
            return;
        }
    }

    // calculate race gift progress, returns gift ammount
    public int ClaimRaceGift()
    {
        if (!InventoryInitialized)
            return 0;

        int prevMeters = iabManager.Inventory.GetItemCounts().GetCount(ITEM_GIFT_RACE_METERS);

        int totalMeters = iabManager.Inventory.GetItemCounts().GetCount(ITEM_TOTAL_RACE_METERS);
        // The gift is giftCurve at the total already rewarded minus giftCurve at that total plus
        // the new meters.
        int s = (int) computeItemGiftAmount(totalMeters, totalMeters + prevMeters);

        // Amounts under 5 return before the counter is cleared, so the meters keep accumulating
        // until a later claim is worth at least 5.
        if (s < 5)
            return 0;

        // update meters tracking
        totalMeters = totalMeters + prevMeters;
        // The counter is cleared and folded into the total before granting, so these meters are
        // not counted again on the next claim.
        iabManager.Inventory.GetItemCounts().Set(ITEM_GIFT_RACE_METERS, 0);
        iabManager.Inventory.GetItemCounts().Set(ITEM_TOTAL_RACE_METERS, totalMeters);

        // add inventory item
        iabManager.Inventory.GrantItem(ITEM_GIFT_RACE_METERS, 0, ITEM_CREDITS, s, true);		

		Dictionary<string, string> trackingData = new Dictionary<string, string>();
		trackingData.Add("item", ITEM_GIFT_RACE_METERS);
		trackingData.Add("suffix", string.Empty);
		trackingData.Add("level", string.Empty + totalMeters);
		trackingData.Add("coins", string.Empty + s);
		State.TrackForgetOld("gift", trackingData);

        // update state
        SafeSaveProgress(false);

        return s;
    }

    public int ClaimGiftById(string id)
    {
        return awardByItem(id, string.Empty, 0);
    }

    public void DoNothing()
    {
    }

    public void SetTimeDebugEnabled(bool enabled)
    {
        isDebugMenuOpen = enabled;
    }

    /// <summary>
    /// diff is in milliseconds. A positive value is converted to seconds and passed to
    /// negativeTimeDetected; zero or negative discards the pending ticks. The call does nothing
    /// until the inventory is initialized, and after that the state is saved in either case.
    /// </summary>
    public void SetServerTimeDiff(long diff)
    {
        if (!InventoryInitialized)
            return;

        Global.LogCategoryInfo(LogCat.ECONOMY, "server time diff set " + diff, null);
        if (diff > 0L)
        {
            negativeTimeDetected(diff / 1000d);
        }
        else
        {
            economyState.PendingTicks = 0;
        }

        SafeSaveProgress(false);
    }

    /// <summary>
    /// Meters are turned into km offset by 1, so 0 m maps to 1 and, for non-negative meters, the
    /// curve's logarithm is at least 0. For example, 0 to 2000 m evaluates the curve at 1 and 3.
    /// </summary>
    double computeItemGiftAmount(int fromMeters, int toMeters)
    {
        double from = 1d + fromMeters / 1000d;
        double to = 1d + toMeters / 1000d;
        return giftCurve(from) - giftCurve(to);
    }

    /// <summary>
    /// Computes -FinishGiftKm0 * ln10 * km * km^(-log10 FinishGiftDecay) / (ln10 - ln
    /// FinishGiftDecay); the Exp term is that power of km written through logarithms.
    /// </summary>
    double giftCurve(double km)
    {
        double log10 = Math.Log(10d);
        double logKm = Math.Log(km);
        double logDecay = Math.Log(economyData.FinishGiftDecay);
        return -economyData.FinishGiftKm0 * log10 * km * Math.Exp(-logDecay * logKm / log10) / (log10 - logDecay);
    }

    /// <summary>
    /// Recursively splits off the last three digits and zero-pads them, so 1005 gives "1" +
    /// separator + "005". Values under 1000, negatives included, are truncated to int and returned
    /// as they are.
    /// </summary>
    string formatThousands(double value, string separator)
    {
        if (value < 1000d)
        {
            return string.Empty + (int)value;
        }

        double thousands = Math.Floor(value / 1000d);
        string rest = string.Empty + (int)(value - thousands * 1000d);
        while (rest.Length < 3)
        {
            rest = "0" + rest;
        }

        return string.Empty + formatThousands(thousands, separator) + separator + rest;
    }

    /// <summary>
    /// Maps the slider position f to a speed factor. Within 0.05 of 0.5 it snaps to 1 (realtime).
    /// Below 0 it gives -(1001^-f - 1), reaching -1000 at -1. From 0 to 0.5 it gives 2^(2f) - 1,
    /// which stays below 1. Above that it gives 1001^(2(f-0.5)) - 1, reaching 1000 at 1.
    /// </summary>
    float debugPlayFrequencyCurve()
    {
        if (Math.Abs(debugPlayFactor - 0.5) < 0.05f)
        {
            return 1f;
        }

        float max = 1000f;
        double logMax = Math.Log((double)(max + 1f));
        if (debugPlayFactor < 0f)
        {
            return (float)(-(Math.Exp(-debugPlayFactor * logMax) - 1d));
        }

        if (debugPlayFactor < 0.5f)
        {
            return (float)Math.Exp(debugPlayFactor * 2f * Math.Log(2d)) - 1f;
        }

        return (float)Math.Exp((debugPlayFactor - 0.5f) * 2f * logMax) - 1f;
    }

    /// <summary>
    /// A gift level counts as claimed when the stored counter is above it. purchaseCounterForItem
    /// sets the counter to level + 1, so claiming level 2 also marks levels 0 and 1 as claimed.
    /// </summary>
    bool isGiftClaimed(string id, int level)
    {
        return iabManager.Inventory.GetItemCounts().GetCount(id) > level;
    }

    /// <summary>
    /// Shifts the clock by debugTimeOffset only when the DebugTime runtime flag is on.
    /// </summary>
    DateTime getDebugNow()
    {
        if (!Global.IsRuntimeFlagEnabled(FeatureFlags.DebugTime))
        {
            return DateTime.Now;
        }

        return DateTime.Now.AddSeconds(debugTimeOffset);
    }

    void handleResetEvent(Button button)
    {
        Reset();
    }

    void handleSliderPlayFrequency(Slider button)
    {
        debugPlayFactor = debugDbFactor.Value;
        debugPlayDbFactorFloat = debugPlayFrequencyCurve();
    }

    /// <summary>
    /// Runs on every economy debug menu notice, so it flips the open flag each time and rebinds the
    /// label, slider and reset button by their ids.
    /// </summary>
    void initDebugCanvas()
    {
        isDebugMenuOpen = !isDebugMenuOpen;

        debugCanvas = State.Get<StateGameDebugMenu>().CanvasEconomy;
        labelDebugTime = debugCanvas.GetControlById<Text>("Text1");
        debugDbFactor = debugCanvas.GetControlById<Slider>("Slider1");
        debugButtonReset = debugCanvas.GetControlById<Button>("ButtonReset");

        debugButtonReset.SetCaption("Reset");
        debugButtonReset.OnClick = this.handleResetEvent;
    }

    /// <summary>
    /// Labels the debug clock with the current play factor, then re-applies the slider range, value
    /// and handler on every call.
    /// </summary>
    void writeDebugTime()
    {
        if (!isDebugMenuOpen)
            return;

        var now = getDebugNow();
        string text = "time " + now.ToShortDateString() + " " + now.ToLongTimeString() + " - ";

        if (debugPlayDbFactorFloat < 0f)
        {
            text = text + "running backward " + debugPlayDbFactorFloat;
        }
        else if (debugPlayDbFactorFloat < 1f)
        {
            text = text + "slow down " + debugPlayDbFactorFloat;
        }
        else if (debugPlayDbFactorFloat == 1f)
        {
            text = text + "realtime";
        }
        else if (debugPlayDbFactorFloat > 1f)
        {
            text = text + "fast forward " + debugPlayDbFactorFloat;
        }

        labelDebugTime.SetCaption(text);
        debugDbFactor.Minimum = -1f;
        debugDbFactor.Maximum = 1f;
        debugDbFactor.Value = debugPlayFactor;
        debugDbFactor.ValueChanged = handleSliderPlayFrequency;
    }

    /// <summary>
    /// Differences under 600 seconds are ignored. Larger ones move all pending ticks into health
    /// spent and save.
    /// </summary>
    void negativeTimeDetected(double dif) // dif in seconds
    {
        // ignore small fluctuation
        if (dif < (10 * 60))
            return;
        
        economyState.HealthSpent += economyState.PendingTicks;
        economyState.PendingTicks = 0;
        Global.LogCategoryInfo(LogCat.ECONOMY, "negative time detected " + dif + ", " + economyState.HealthSpent, null);
        SafeSaveProgress(false);
    }

    /// <summary>
    /// Returns 0 without tracking when nothing is claimable. The counter is bumped before the grant
    /// so the level reads as claimed, and then state and inventory are saved.
    /// </summary>
    int awardByItem(string id, string suffix, int level)
    {
		int amount = GetUnclaimedCredits(id, suffix, level);

        if(amount == 0)
		    return 0;

        Dictionary<string, string> trackingData = new Dictionary<string, string>();
        trackingData.Add("item", id);
        trackingData.Add("suffix", suffix);
        trackingData.Add("level", string.Empty + level);
        trackingData.Add("coins", string.Empty + amount);
        State.TrackForgetOld("gift", trackingData);

        purchaseCounterForItem(id, suffix, level);

        iabManager.Inventory.GrantItem(id, 0, ITEM_CREDITS, amount, true);

        SafeSaveProgress(false);
        return amount;
    }

    /// <summary>
    /// Refused while the init-economy state is already running. Clearing InventoryInitialized first
    /// detaches the sync callback. After the inventory and state are wiped and the shop server
    /// registration is cleared, the init state is reactivated with a server-side clear requested.
    /// </summary>
    void Reset()
    {
        StateInitEconomy stateInitEconomyParameters = State.Get<StateInitEconomy>();
        if (stateInitEconomyParameters.IsActive())
        {
            Global.LogWarning("3", null);
            return;
        }

        InventoryInitialized = false;
        iabManager.Inventory.Reset();
        economyState = new EconomyState();
        SafeSaveProgress(false);
        Magic.Game.Common.User.XmlUserConfig config = State.Get<UserConfigManager>().Config;
        config.ShopServerRegistered = false;
        State.Get<UserConfigManager>().Save();

        // reset  on server
        stateInitEconomyParameters.ClearInventoryOnServer = true;
        State.Get<Game>().Activate(stateInitEconomyParameters);
    }

    /// <summary>
    /// With timeout true, the save is skipped if less than 30 seconds of app time have passed since
    /// the last one. Otherwise the economy state and then the inventory are written, and the time
    /// is recorded.
    /// </summary>
    void SafeSaveProgress(bool timeout = false)
    {
        if (timeout && lastLogDebugSavedTime + CACHED_LOG_DEBUG_SAVED_WAIT > Global.AppTimeSeconds())
            return;

        iabManager.SecureStorage.Save<EconomyState>("e", economyState);

        iabManager.Inventory.Save();

        lastLogDebugSavedTime = Global.AppTimeSeconds();
    }

    /// <summary>
    /// Marks level as claimed for id+suffix by setting its counter to level + 1.
    /// </summary>
    void purchaseCounterForItem(string id, string suffix, int level)
    {
        iabManager.Inventory.GetItemCounts().Set(id + suffix, level + 1);
    }

    /// <summary>
    /// Runs when server sync starts and queues up to three actions in this order: fetch the
    /// inventory if it has not been received yet, send pending virtual purchases, and push the
    /// inventory if it has changes.
    /// </summary>
    private void OnStartComplete(ServerSyncManager manager)
    {
        addInventoryFromServerSync(manager);
        addVirtualPurchasesSync(manager);
        addSetInventorySync(manager);
    }

    void addInventoryFromServerSync(ServerSyncManager manager)
    {
        if (!State.Get<EconomyManagerBase>().GotInventoryFromServer)
		{
            manager.AddSyncAction(State.Get<StateGetInventory>());
		}
    }

    void addVirtualPurchasesSync(ServerSyncManager manager)
    {
        IabManager iabManager = State.Get<IabManager>();
        // Skips when there is no inventory or no queued transfers.
        if (iabManager.Inventory == null || iabManager.Inventory.GetTransfers().Count == 0)
        {
            Global.LogCategoryMessage(LogCat.ECONOMY, "skipping adding SyncActionSendVirtualPurchases, because empty inventory");
            return;
        }

        var stateSendVirtualPurchases = State.Get<StateSendVirtualPurchases>();
        manager.AddSyncAction(stateSendVirtualPurchases);
    }

    void addSetInventorySync(ServerSyncManager serverSyncManager)
    {
        if (iabManager == null || iabManager.Inventory == null)
        {
            Global.Placeholder();
            return;
        }

        if (iabManager.Inventory.hasChanges)
        {
            serverSyncManager.AddSyncAction(State.Get<StateSetInventory>());
        }
        else
        {
            Global.LogCategoryMessage(LogCat.ECONOMY, "skipping SyncActionSetInventory, because inventory is clean");
        }
    }

    /// <summary>
    /// Free plus paid health minus spent, floored at 0: 3 free, 2 paid and 7 spent give 0 instead
    /// of -2. Uses the counts cached by UpdateOrdered.
    /// </summary>
    public int GetAvailableHealth()
    {
        int health = healthFreeCount + healthPaidCount - economyState.HealthSpent;
        return health >= 0 ? health : 0;
    }
}
