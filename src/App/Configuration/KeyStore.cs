/*
 * Sets up a Unity game on top of MagicApplication and defines the states that run while it starts.
 * MagicGame.Initialize reads a version hash, picks a device quality profile, fills string-table
 * values, applies volumes, attaches managers to the root control node, links the menu and play
 * modes to each other, and starts licensing on Android when KeyStore.HasKey is set.
 * StateGameInitApplication adds an edition chooser; once that child changes, the user language and
 * the thread culture are derived from the chosen edition. StateGameInitLoadBase attaches profile
 * and user-config managers and lets failed "Ads_" bundles drop out. StateGameInitSplashAnimator
 * draws a black screen and fades each listed splash image in and out, ending after the last one or
 * on a click.
 */
using App.Configuration;
using App.Core;
using AppConfig;
using Magic.Game.Common.User;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MagicGame : MagicApplication
{
    /// <summary>
    /// Set by CheckHardwareConfig and read by ApplyAudioSettings, so Initialize must run the
    /// hardware check first. Left null when no profile matches.
    /// </summary>
    public static XmlAppQuality Quality;

    public MagicGame()
    {

    }

    /// <summary>
    /// Detaches two of the managers that Initialize attached to the tree.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();

        Parent.RemoveChild(Get<StateConnectionManager>());
        Parent.RemoveChild(Get<AssetReplacementManager>());
    }

    public override void Initialize()
    {
        base.Initialize();

        XmlWatchdog watchdogStub = Application.WatchdogStub;

         if (watchdogStub != null)
         {
             string versionHash = watchdogStub.Get("versionhash");

             // A hash of "OK" counts as no hash, so ValidVersionHash is only set for a real value.
             if (versionHash.Length > 0 && versionHash != "OK")
             {

                 Global.LogInfo("got versionhash " + versionHash, null);

                 Get<GameArgumentsBase>().ValidVersionHash = true;
                 Get<GameArgumentsBase>().VersionHash = versionHash;

             }
             else
             {
                 Global.LogInfo("got no versionhash " + versionHash, null);
             }
         }

        CheckHardwareConfig();

        FillBreadcrumbs();

        ApplyAudioSettings();

        ControlNode.GetRoot().AddChild(Get<StateConnectionManager>());
        ControlNode.GetRoot().AddChild(Get<AssetReplacementManager>());

        // Reads the edition's Id, so an edition must already be set on GameArgumentsBase when this
        // runs.
        Get<AssetReplacementManager>().Edition = Get<GameArgumentsBase>().Edition.Id;

        ControlNode.GetRoot().AddChild(Get<MenuBarManager>());
        ControlNode.GetRoot().AddChild(Get<GameDataManager>());
        ControlNode.GetRoot().AddChild(Get<AdManager>());
        
        // Cross-links the two modes: each one switches to the other through these methods, which
        // also resend IGA data.
        Get<ModeMenu>().GotoModePlayAction = OpenPlayMode;
        Get<ModePlay>().GotoModeMenuAction = OpenMenuMode;

        Global.LogCategoryInfo(LogCat.DIGA, "sending IGA data", null);
        Get<AdManagerIga>().SendIgaData();


        if (Global.BuildTarget() == MagicBuildTarget.Android && KeyStore.HasKey)
        {
            string packageId = Get<ApplicationArguments>().Package.ProductIdentifier;
            // The local is named deviceId but holds KeyStore.PublicKey; the Unity device
            // identifier is passed separately.
            string deviceId = KeyStore.PublicKey;

            ControlNode.GetRoot().AddChild(Get<LicensePluginManager>());
            Get<LicensePluginManager>().StartLicensing(packageId, SystemInfo.deviceUniqueIdentifier, deviceId);
        }
    }

    /// <summary>
    /// Reacts only to LicenseFailedEvent. An active StateLicenseFeedback is finished before one is
    /// added again as a child, with CanRetry copied from the event's Terminal flag.
    /// </summary>
    public override void HandleMessage(object e, ref bool ok)
    {
        base.HandleMessage(e, ref ok);

        LicensePluginManager.LicenseFailedEvent devChkEvent = e as LicensePluginManager.LicenseFailedEvent;

        if (devChkEvent != null)
        {
            State stateLicensePlugin = Get<StateLicenseFeedback>();

            if (stateLicensePlugin.IsActive())
            {
                stateLicensePlugin.Finish();
            }

            StateLicenseFeedback stateLicensePluginFb  = Get<StateLicenseFeedback>();
            stateLicensePluginFb.CanRetry = devChkEvent.Terminal;

            AddChild(stateLicensePluginFb);
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // debug panel
        if (Global.IsRuntimeFlagEnabled(FeatureFlags.USER_CONFIG_EDITOR) &&
            MagicApplication.IsUserInputAllowed() &&
            Input.GetKeyDown(KeyCode.F9))
        {
            ShowDebugPanel();
        }
    }

    /// <summary>
    /// A non-zero RaceType clears the menu's TournamentInfo before the switch. IGA data is resent
    /// only when hasReturned&lt;AdManagerIga&gt;() is true.
    /// </summary>
    public virtual void OpenMenuMode()
    {
        int raceType = Get<UserConfigManager>().Config.RaceType;
        if (raceType != 0)
        {
            Get<ModeMenu>().TournamentInfo = null;
        }

        GotoMode<ModeMenu>(0);

        if (hasReturned<AdManagerIga>())
            Get<AdManagerIga>().SendIgaData();
    }

    public virtual void OpenPlayMode()
    {
        GotoMode<ModePlay>(0);

        if (hasReturned<AdManagerIga>())
            Get<AdManagerIga>().SendIgaData();
    }

    /// <summary>
    /// Refreshes text: writes the string-table values again, recreates the table and reloads
    /// tooltips across the whole control tree.
    /// </summary>
    public void ShowDebugPanel()
    {
        FillBreadcrumbs();
        StringTable.Recreate();
        Magic.Gui.Unity.Controls.Control.ReloadTooltips(ControlNode.GetRoot());
    }

    public void ApplyAudioSettings()
    {
        // main volume
        AudioListener.volume = FindVolume("VOLUME");

        // sound group volumes
        SoundGroupManager soundGroupManager = Get<SoundGroupManager>();
        // Group ids are the enum names, for example "AMBIENCE", matched against SoundGroupPair.Id.
        float ambienceVolume = FindVolume(SoundGroupManager.SoundGroup.AMBIENCE.ToString());
        soundGroupManager.ApplyVolume(SoundGroupManager.SoundGroup.AMBIENCE, ambienceVolume);
        soundGroupManager.ApplyVolume(SoundGroupManager.SoundGroup.MUSIC, FindVolume(SoundGroupManager.SoundGroup.MUSIC.ToString()));
        soundGroupManager.ApplyVolume(SoundGroupManager.SoundGroup.PLAYER, FindVolume(SoundGroupManager.SoundGroup.PLAYER.ToString()));

        // set sound priority for Android
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            // Without a quality profile, level 2 is assumed, which leaves GlobalPriority
            // unchanged. For example, level 1 sets priority 0 and level 3 sets priority 2.
            int qualityLevel = 2;
            if (Quality != null)
            {
                qualityLevel = Quality.Level;
            }

            if (qualityLevel < 2)
            {
                soundGroupManager.GlobalPriority = 0;
            }
            else if (qualityLevel > 2)
            {
                soundGroupManager.GlobalPriority = 2;
            }
        }
    }

    /// <summary>
    /// Looks in the user's settings, then in the default XmlUserConfig section. If neither has the
    /// id, it returns full volume 1.
    /// </summary>
    private float FindVolume(string soundGroupId)
    {
        // search in user configuration
        SoundGroupPair soundVolume = Get<UserConfigManager>().Config.SoundVolumes.Find((pair) => { return pair.Id == soundGroupId; });

        // search in default configuration
        if (soundVolume == null)
        {
            soundVolume = AppConfig2.GetSection<XmlUserConfig>().SoundVolumes.Find((pair) => { return pair.Id == soundGroupId; });
        }

        return (soundVolume != null ? soundVolume.Value : 1f);
    }

    private void CheckHardwareConfig()
    {
        // read hardware info
        Global.LogCategoryInfo(LogCat.PHYSICS, "HW: Model=" + DeviceInfo.GetDeviceModel(), null);
        Global.LogCategoryInfo(LogCat.PHYSICS, "HW: Cpu=" + DeviceInfo.GetCpuInfo(), null);
        string sCpuFreq = DeviceInfo.GetMaxCpuFrequency();
        // An empty frequency string becomes 0; a non-numeric one makes Convert.ToInt32 throw.
        int iCpuFreq = ((sCpuFreq != string.Empty) ? System.Convert.ToInt32(sCpuFreq) : 0);
        Global.LogCategoryInfo(LogCat.PHYSICS, "HW: CpuFreq=" + iCpuFreq, null);
        Global.LogCategoryInfo(LogCat.PHYSICS, "HW: Width=" + UnityEngine.Screen.width, null);
        Global.LogCategoryInfo(LogCat.PHYSICS, "HW: Height=" + UnityEngine.Screen.height, null);

        // Without a device-quality section, Quality keeps whatever value it already had.
        if (!AppConfig2.HasSection<XmlAppSectionDeviceQuality>())
        {
            return;
        }
        
        XmlAppSectionDeviceQuality deviceQuality = AppConfig2.GetSection<XmlAppSectionDeviceQuality>();

        // find quality by device
        Quality = deviceQuality.GetQualityByDevice(DeviceInfo.GetDeviceModel());

        if (Quality != null)
        {
            Global.LogCategoryInfo(LogCat.PHYSICS, "found quality by device", null);
	        return;
        }
        
        // find quality by specs
        Quality = deviceQuality.GetQualityBySpecs(DeviceInfo.GetCpuInfo(), iCpuFreq, UnityEngine.Screen.width, UnityEngine.Screen.height);

        if (Quality != null)
        {
            Global.LogCategoryInfo(LogCat.PHYSICS, "found quality by specs", null);
        }
    }

    /// <summary>
    /// Clears translations, then sets the language, edition, platform and package values. Platform
    /// is the MagicBuildTarget member name, for example "Android".
    /// </summary>
    private void FillBreadcrumbs()
    {
        XmlUserConfig userConfig = Get<UserConfigManager>().Config;
        GameArgumentsBase app = Get<GameArgumentsBase>();
        XmlAppEdition edition = app.Edition;

        StringTable.ClearTranslations();
        StringTable.SetValue("language", userConfig.Language);
        StringTable.SetValue("edition", edition.Id);
        StringTable.SetValue("platform", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));
        StringTable.SetValue("package", app.PackageTemplateId);
    }
}

public class StateGameEditionChooserBase : State
{
    public StateGameEditionChooserBase()
    {
    }

    /// <summary>
    /// Has no UI of its own: it picks an edition and finishes within the same Enter call.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        SelectEdition();
        Finish();
    }

    /// <summary>
    /// In the editor, an enabled override with a non-empty startup edition wins. Otherwise the
    /// first configured edition is used. With none configured, SetEdition receives an empty string.
    /// </summary>
    public void SelectEdition()
    {
        string edition = string.Empty;

        // use a specific edition if defined in the project configuration
        if (UnityEngine.Application.isEditor)
        {
            XmlProjectSectionGame projSectionGame = ProjectConfig.GetOrCreateSection<XmlProjectSectionGame>();
            if (projSectionGame != null && projSectionGame.BsToggleOverrideEdition &&
                !string.IsNullOrEmpty(projSectionGame.BsStartupEdition))
            {
                edition = projSectionGame.BsStartupEdition;
            }
        }

        string[] editions = Get<GameArgumentsBase>().GameSettings.Editions;
        if (string.IsNullOrEmpty(edition) && editions != null && editions.Length > 0)
        {
            // select first edition as default
            edition = editions[0];
        }
        
        Get<GameArgumentsBase>().SetEdition(edition);
    }
}

public class StateGameInitApplication : StateInitApplication
{
    public StateGameInitApplication()
    {
    }

    /// <summary>
    /// Runs language and culture setup once the edition chooser changes, which requires an edition
    /// to be set. Language runs first; both read the edition.
    /// </summary>
    public override void OnChildChanged(ControlNode n)
    {
        base.OnChildChanged(n);

        if (n is StateGameEditionChooserBase)
        {
            UpdateUserLanguage();
            SetCulture();
        }
    }

    public override void Enter()
    {
        base.Enter();

        // add game edition chooser
        AddInitChildState<StateGameEditionChooserBase>();

        // add plugin manager to tree
        ControlNode.GetRoot().AddChild(Get<NativeToolsPluginManager>());

        // add optional ads asset
        AddOptionalAsset("Ads_Tracks");
    }

    /// <summary>
    /// The thread culture is always en-GB; only its DateTimeFormat comes from the edition culture.
    /// For example, "de-DE" gives German date formats with British number formatting. An invalid
    /// culture name is logged and plain en-GB is kept.
    /// </summary>
    private void SetCulture()
    {
        if (Global.CurrentMagicPlatform() == MagicPlatform.MOBILE && !UnityEngine.Application.isEditor)
        {
            // do not change culture on mobile platform
            return;
        }

        System.Globalization.CultureInfo gbCulture = new System.Globalization.CultureInfo("en-GB");

        System.Globalization.CultureInfo culture = null;
        string cultureLang = Get<GameArgumentsBase>().Edition.Culture;
        if (!string.IsNullOrEmpty(cultureLang))
        {
            try
            {
                culture = new System.Globalization.CultureInfo(cultureLang);
            }
            catch (Exception)
            {
                Global.LogError("Error: could not set culture info: " + cultureLang, null);
            }
        }
        if (culture != null)
        {
            gbCulture.DateTimeFormat = culture.DateTimeFormat;
        }

        // set global info
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = gbCulture;
    }

    /// <summary>
    /// Only acts when no language is stored yet. The system language is mapped to a code, and that
    /// code must also appear in the edition's Languages. For example, a code missing from the
    /// edition's list falls back to DefaultLanguageCode.
    /// </summary>
    private void UpdateUserLanguage()
    {
        XmlUserConfig config = Get<UserConfigManager>().Config;
        if (string.IsNullOrEmpty(config.Language))
        {
            string fallBackLang = CultureProvider.DefaultLanguageCode();
            string[] availableLangs = Get<GameArgumentsBase>().Edition.Languages;

            if (availableLangs.Length == 0)
            {
                Global.LogError("UserConfigManager: no languages defined for edition " + Get<GameArgumentsBase>().Edition, null);
                return;
            }

            SystemLanguage userLang = UnityEngine.Application.systemLanguage;
            string lang;

            if (CultureProvider.GetLanguageCodes().TryGetValue(userLang, out lang))
            { 
                // map system language.
                config.Language = lang; 
            }
            else
            {
                // use fallback language whenever system language is not supported.
                config.Language = fallBackLang;
            }

            // When the lookup above failed, lang is null, so no entry equals it and the fallback
            // is assigned again.
            if (System.Array.TrueForAll(availableLangs, (string inLang) => !inLang.Equals(lang)))
            {
                // use fallback if edition doesn't support user's language.
                config.Language = fallBackLang;
            }
        }
    }
}

public class StateGameInitLoadBase : StateInitLoad
{
    public StateGameInitLoadBase()
    {
    }

    public override void Enter()
    {
        base.Enter();

        // add managers to tree
        ControlNode.GetRoot().AddChild(Get<ProfileManager>());

        ControlNode.GetRoot().AddChild(Get<OfflineProfileManager>());

        ControlNode.GetRoot().AddChild(Get<UserConfigManager>());
    }

    /// <summary>
    /// Ad bundles are optional: a failed id starting with "Ads_" is logged and removed from the
    /// optional assets. Any other failure goes to the base handling.
    /// </summary>
    protected override void OnBundleError(string id)
    {
        if (id.StartsWith("Ads_"))
        {
            Global.LogWarning("could not load adbundle " + id, null);
            RemoveOptionalAsset(id);
            return;
        }
        
        base.OnBundleError(id);
    }
}

public class StateGameInitSplashAnimator : State
{
    /// <summary>
    /// Each splash fades in for 0.7 s, holds for 1.6 s and fades out for 0.7 s, filling the 3.0 s
    /// duration set in Cleanup.
    /// </summary>
    private const float kTextureFadeDuration = 0.7f;
    private const float kTextureDuration = 1.6f;

    private UnityEngine.Rect mSplashRect;

    private Texture2D mSplashTexture;
    private Texture2D mBlackTexture;

    private readonly List<string> mSplashTextures = new List<string>() { "Splash01.png", "Splash02.png" };
    /// <summary>
    /// Index into mSplashTextures; equal to Count once every splash has been shown.
    /// </summary>
    private int mTextureIndex;
    /// <summary>
    /// GUI.color as it was on Enter; restored on exit because OnGui tints GUI.color by the fade
    /// alpha.
    /// </summary>
    private Color mSplashColor;

    private int mHeight;
    private int mWidth;

    private float mElapsedTime;
    private float mDuration;

    private float mAlpha = 0.0f;

    public override void OnExit()
    {
        UnityEngine.GUI.color = mSplashColor;
        
        base.OnExit();
    }

    public override void Enter()
    {
        base.Enter();

        mSplashColor = UnityEngine.GUI.color;
        Cleanup();

        // A 1x1 point-filtered black texture, stretched over the screen behind each splash.
        // Apply(false, true) skips mipmaps and makes the pixels unreadable afterwards.
        mBlackTexture = new Texture2D(1, 1);
        mBlackTexture.SetPixels(new Color[] { Color.black });
        mBlackTexture.filterMode = FilterMode.Point;
        mBlackTexture.Apply(false, true);

        // In batch mode, no splash is shown.
        if (Global.IsBatchMode())
        {
            Finish();
        }
    }

    public override void OnGui()
    {
        base.OnGui();

        ApplyResolution();

        mSplashRect = new Rect(0, 0, mWidth, mHeight);

        GUI.DrawTexture(mSplashRect, mBlackTexture, ScaleMode.ScaleAndCrop);

        // A splash is loaded on the first frame of its turn and is only drawn on later frames.
        if (mSplashTexture == null && mSplashTextures.Count > mTextureIndex)
        {
            mSplashTexture = LoadSplash(mSplashTextures[mTextureIndex]);
        }
        else
        {
            // Ends the state once the index has passed the last name.
            if (mSplashTextures.Count == mTextureIndex || mSplashTexture == null)
            {
                HandleClick();
                return;
            }

            // Scaling white by alpha fades the splash in and out.
            GUI.color = UnityEngine.Color.white * mAlpha;

            GUI.DrawTexture(mSplashRect, mSplashTexture, ScaleMode.ScaleAndCrop); 
        }

        // A click ends the whole sequence, not only the current image.
        if (UnityEngine.Input.GetMouseButtonDown(0))
        {
            HandleClick();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Checked before the time advances, so the switch to the next image happens on the frame
        // after alpha reaches 0, once more than 3.0 s have passed.
        if (mElapsedTime > mDuration && mAlpha <= 0.0f)
        {
            mSplashTexture = null;
            mTextureIndex++;
            Cleanup();
        }

        mElapsedTime += Time.deltaTime;

        if (mElapsedTime < kTextureFadeDuration)
        {
            mAlpha = System.Math.Min(mElapsedTime / kTextureFadeDuration, 1.0f);
        }
        else if (mElapsedTime > kTextureDuration + kTextureFadeDuration)
        {
            mAlpha = System.Math.Max((mDuration - mElapsedTime) / kTextureFadeDuration, 0.0f);
        }
        else
        {
            mAlpha = 1.0f;
        }
    }

    /// <summary>
    /// Outside the editor, loads from Resources without the extension, so "Splash01.png" becomes
    /// "Splash01". In the editor, it finds the selected package's file mapping that targets
    /// "Assets/Resources/" + id for the current build target and loads the first Source. It returns
    /// null when nothing matches.
    /// </summary>
    public static Texture2D LoadSplash(string id)
    {
        if (!UnityEngine.Application.isEditor)
        {
            return UnityEngine.Resources.Load(StripExtension(id)) as Texture2D;
        }

        string packageId = Global.DialogSettings().BsSelectedPackage;

        XmlAppPackage packageDefinition = AppConfig2.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget(), packageId);
        string assetPath = "Assets/Resources/" + id;

        if (packageDefinition.Preprocessing != null && packageDefinition.Preprocessing.FileMappings != null)
        {
            IEnumerable<XmlAppFileMapping> mappings = from mapping in packageDefinition.Preprocessing.FileMappings
                                                      where mapping.Target.Equals(assetPath) &&
                                                          (mapping.Platforms == null || BuildTargetExtensions.Contains(mapping.Platforms, Global.BuildTarget()))
                                                      select mapping;

            string assetToLoad = (from mapping in mappings select mapping.Source).FirstOrDefault();

            if (assetToLoad != null)
            {
                return AssetLoader.Load(assetToLoad) as Texture2D;
            }
        }

        return null;
    }

    private void ApplyResolution()
    {
        int width = 0;
        int height = 0;

        // ScreenManager sizes are only used while debug features are off. A zero from it, or debug
        // mode, falls back to the real screen size.
        if (!Global.IsDebugFeatureEnabled())
        {
            width = ScreenManager.WidthScaled;
            height = ScreenManager.Height;
        }

        // default to screen resolution
        if (width == 0) width = UnityEngine.Screen.width;
        if (height == 0) height = UnityEngine.Screen.height;

        if (width != mWidth || height != mHeight)
        {
            mWidth = width;
            mHeight = height;
        }
    }

    /// <summary>
    /// Finishes the state and then reports the change through OnChildChanged.
    /// </summary>
    private void HandleClick()
    {
        Finish();
        OnChildChanged(this);
    }

    private static string StripExtension(string id)
    {
        // Only the last dot counts, so "a.b.png" gives "a.b". Names with no dot, or only a leading
        // dot, are returned unchanged.
        int extPos = id.LastIndexOf('.');
        return (extPos > 0 ? id.Remove(extPos) : id);
    }

    /// <summary>
    /// Restarts the fade timeline for the next splash.
    /// </summary>
    private void Cleanup()
    {
        mElapsedTime = 0.0f;
        mDuration = 3.0f;
        mAlpha = 0.0f;
    }
}
