/*
 * Runs a ski race's simulation and its sound and camera output. RacePhysicsManager loads the track
 * data (physics scene, lane curves, flag lanes, finish curves, crash and ground maps) and creates
 * one skier per lane. Each frame it runs as many fixed physics steps as the accumulated frame time
 * allows, then draws skiers and camera with a 0–1 blend between steps. Each skier's finish step is
 * kept in its round's rank field. InitializeTrack and InitializePhysics must both run before
 * CreateSkier, then StartRace, then Update each frame; Reset clears the skiers, the clock count
 * and the camera rig. SkierSoundController, a SkierComponentBase, turns one skier's status, speed
 * and two per-step values into wind, ski, landing and crash sounds.
 */
namespace Skiing
{
  /// <summary>
  /// Plays one skier's sounds from the ScriptSoundGroup components on the skier's BaseSetup
  /// objects. Three looping ski sounds are mixed by volume rather than switched on and off.
  /// </summary>
  public class SkierSoundController : global::Skiing.SkierComponentBase
  {
    /// <summary>
    /// The indexes are fixed by the constructor: 0 is the soft loop, 1 the hard loop and 2 the
    /// SoundSki loop. UpdateSkiSounds sets the volumes by these indexes.
    /// </summary>
    private ScriptSoundGroup[] skiSounds;
    
    private ScriptSoundGroup crashSound;
    
    private ScriptSoundGroup flagHitSound;
    
    private ScriptSoundGroup landingSound;
    
    private ScriptSoundGroup windSound;
    
    /// <summary>
    /// IsActive2 result from the previous UpdateSkiSounds call. It is used to detect edges: a
    /// change to true fades the loops out, a change to false can trigger the landing sound.
    /// </summary>
    private bool wasActive;
    
    /// <summary>
    /// Makes PlayFromRandomPoint run only once after each Stop or fade-out, instead of restarting
    /// the loops every frame.
    /// </summary>
    private bool skiSoundsPlaying;
    
    /// <summary>
    /// The last raw value from Hide(). It is averaged with the next one, so slip is smoothed over
    /// two samples.
    /// </summary>
    private float previousSlip;
    
    /// <summary>
    /// The last raw value from DisablePhysics(), smoothed over two samples in the same way as
    /// previousSlip.
    /// </summary>
    private float previousEdge;

    /// <summary>
    /// Detects status changes between Update calls. It starts at the enum's default value.
    /// </summary>
    private global::Skiing.SkierBase.SkierStatus previousStatus;

    public SkierSoundController(global::Skiing.SkierRun skier, Magic.Game.Common.User.Weather weather) : base(skier, weather)
    {
      // Stop calls StopPlayback on these groups and on every skiSounds entry without a null check,
      // so each of these BaseSetup objects must carry a ScriptSoundGroup.
      this.landingSound = this.skier.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
      this.crashSound = this.skier.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
      this.flagHitSound = this.skier.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();
      this.windSound = this.skier.BaseSetup.SoundWindDesktop.gameObject.GetComponent<ScriptSoundGroup>();
      // The entries are filled out of order, but only the index matters: UpdateSkiSounds relies on
      // 0 = soft, 1 = hard, 2 = SoundSki.
      this.skiSounds = new ScriptSoundGroup[3];
      this.skiSounds[1] = this.skier.BaseSetup.SoundSkiDesktopHard.gameObject.GetComponent<ScriptSoundGroup>();
      this.skiSounds[2] = this.skier.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
      this.skiSounds[0] = this.skier.BaseSetup.SoundSkiDesktopSoft.gameObject.GetComponent<ScriptSoundGroup>();
    }
    
    public override void Initialize()
    {
    }
    
    /// <summary>
    /// Silences every sound at once and clears skiSoundsPlaying, so the next UpdateSkiSounds call
    /// with an inactive skier starts the loops again from random points.
    /// </summary>
    public override void Stop()
    {
      foreach (ScriptSoundGroup sound in this.skiSounds)
      {
        sound.StopPlayback();
      }
      this.skiSoundsPlaying = false;
      this.landingSound.StopPlayback();
      this.crashSound.StopPlayback();
      this.flagHitSound.StopPlayback();
      this.windSound.StopPlayback();
    }
    
    public override void Update(bool triggerFlagSound)
    {
      base.Update(triggerFlagSound);
      global::Skiing.SkierBase.SkierStatus status = ((global::Skiing.SkierBase)this.skier).GetStatus();
      // Depends on the declared order of the status enum: every status declared between STARTING
      // and RACING also gets wind and ski sounds.
      if (status >= global::Skiing.SkierBase.SkierStatus.STARTING && status <= global::Skiing.SkierBase.SkierStatus.RACING)
      {
        this.UpdateSkiSounds();
      }
      // The switch runs only when the status changes, so the crash sound starts once and is not
      // restarted every frame.
      if (this.previousStatus != status)
      {
        switch (status)
        {
          case global::Skiing.SkierBase.SkierStatus.CRASHING:
          case global::Skiing.SkierBase.SkierStatus.FINISHEDCRASH:
            // Stop runs before the crash sound starts, so the wind and ski loops never overlap the
            // crash. The crash plays only when ImpactSpeed is above zero.
            this.Stop();
            if (this.skier.ImpactSpeed > 0)
            {
              this.crashSound.StartPlayback();
            }
            break;
          case global::Skiing.SkierBase.SkierStatus.STOPPED:
          case global::Skiing.SkierBase.SkierStatus.FINISHANIMATION:
            this.Stop();
            break;
        }
      }
      // Stored after the switch so that the next call compares against this frame's status.
      this.previousStatus = status;
    }
    
    private void UpdateSkiSounds()
    {
      float fadeTime = 0.2f;
      float minWindSpeed = 10f;
      float maxWindSpeed = 40f;
      float fullVolumeSpeed = 15f;
      float speed = UnityEngine.Mathf.Abs(this.skier.GetSpeed());
      // Wind volume rises linearly from speed 10 to 40 but is capped at 0.2. For example, speed 12
      // gives 2/30 ≈ 0.067, and any speed of 16 or more gives 0.2.
      float windVolume = (speed - minWindSpeed) / (maxWindSpeed - minWindSpeed);
      if (windVolume > 0.2f)
      {
        windVolume = 0.2f;
      }
      // The integer value divided by 25500 gives a pitch of about 1 + speed/85. For example, speed
      // 17 gives 25500 + 5100 = 30600, and 30600 / 25500 = 1.2. The int cast drops any fraction of
      // the sum.
      int pitchValue = (int)(25500f + (speed * 300f));
      // The wind starts on the first call and keeps running; its volume and pitch are set again on
      // every call.
      if (!this.windSound.IsPlaying)
      {
        this.windSound.StartPlayback();
      }
      this.windSound.Volume = windVolume;
      this.windSound.AudioSource.pitch = pitchValue / 25500f;
      // Each smoothed value is the mean of the previous and current raw values: previous 2 and
      // current 4 give 3. The raw calls are repeated below to store the new "previous" values.
      float edge = (this.previousEdge + this.skier.DisablePhysics()) * 0.5f;
      float slip = (this.previousSlip + this.skier.Hide()) * 0.5f;
      this.previousEdge = this.skier.DisablePhysics();
      this.previousSlip = this.skier.Hide();
      float hardVolume = 0f;
      // The hard loop sounds only when |edge| exceeds |slip|. For example, edge 4 and slip 1 give
      // hard |4−1|/5 = 0.6 and ski 1/5 = 0.2 after the clamps, so soft gets the remaining 1 − 0.8
      // = 0.2.
      if (global::UnityEngine.Mathf.Abs(edge) > global::UnityEngine.Mathf.Abs(slip))
      {
        hardVolume = global::UnityEngine.Mathf.Abs(edge - slip) / 5f;
      }
      float skiVolume = global::UnityEngine.Mathf.Abs(slip) / 5f;
      if (hardVolume > 1)
      {
        hardVolume = 1f;
      }
      if (skiVolume > 1)
      {
        skiVolume = 1f;
      }
      float softVolume = 1f - (hardVolume + skiVolume);
      // Scales all three ski loops by speed, reaching full volume at 15: speed 7.5 gives 0.5, and
      // any speed of 15 or more gives 1.
      float speedFactor = speed / fullVolumeSpeed;
      if (speedFactor > 1)
      {
        speedFactor = 1f;
      }
      bool active = this.skier.IsActive2();
      // When IsActive2 turns true, the loops fade out over fadeTime (0.2 s). The flag is cleared
      // so they restart once IsActive2 returns false.
      if (active && !this.wasActive)
      {
        ScriptSoundGroup[] sounds = this.skiSounds;
        int count = sounds.Length;
        for (int i = 0; i < count; ++i)
        {
          ScriptSoundGroup sound = sounds[i];
          sound.FadeOut(fadeTime);
        }
        this.skiSoundsPlaying = false;
      }
      else if (!active)
      {
        // Landing plays on the change from active to inactive, and only when the skier moves
        // faster than 1 and no landing sound is already playing.
        if (this.wasActive && speed > 1f && this.landingSound != null && !this.landingSound.IsPlaying)
        {
          this.landingSound.StartPlayback();
        }
        // Volumes are updated on every inactive call, even while the loops are already playing, so
        // the mix follows edge, slip and speed continuously.
        this.skiSounds[0].Volume = softVolume * speedFactor;
        this.skiSounds[1].Volume = hardVolume * speedFactor;
        this.skiSounds[2].Volume = skiVolume * speedFactor;
        if (!this.skiSoundsPlaying)
        {
          this.skiSoundsPlaying = true;
          this.skiSounds[0].PlayFromRandomPoint(fadeTime);
          this.skiSounds[1].PlayFromRandomPoint(fadeTime);
          this.skiSounds[2].PlayFromRandomPoint(fadeTime);
        }
      }
      // Remembered for edge detection on the next call; this must come after both branches read
      // the old value.
      this.wasActive = active;
    }
  }
  
  /// <summary>
  /// Holds the skier and weather for per-skier components. Initialize, Stop and Update(bool) are
  /// virtual no-ops for subclasses to override.
  /// </summary>
  public class SkierComponentBase
  {
    protected global::Skiing.SkierRun skier;
    
    protected Magic.Game.Common.User.Weather weather;
    
    public SkierComponentBase(global::Skiing.SkierRun skier, Magic.Game.Common.User.Weather weather)
    {
      this.skier = skier;
      this.weather = weather;
    }
    
    public virtual void Initialize()
    {
    }
    
    public virtual void Stop()
    {
    }
    
    public virtual void Update(bool triggerFlagSound)
    {
    }
  }
  
  /// <summary>
  /// Owns the race's skier list, physics clock, time scaler and camera rig, and passes shared track
  /// data to every skier it creates.
  /// </summary>
  public class RacePhysicsManager
  {
    /// <summary>
    /// Taken from the posMap0 object by InitializeCrashMap. Every created skier's data points to
    /// this same map.
    /// </summary>
    public FeatureMap crashMap;
    
    /// <summary>
    /// Race time in seconds that the physics clock tries to catch up to. It is set to -1 by Reset
    /// and by TryBeginRace at elapsed time 0.
    /// </summary>
    public float simTime;
    
    /// <summary>
    /// The last frame's delta, capped at maxFrameDelta. It is also reused for pre-start rendering
    /// and camera updates.
    /// </summary>
    public float frameDeltaTime;
    
    /// <summary>
    /// Its GetEndPosition(lane) is checked only to warn when a lane has neither data source.
    /// </summary>
    public global::Skiing.EndPositionCollector finishCurves;
    
    /// <summary>
    /// Its GetCurves(lane) becomes each skier's trackSamples.
    /// </summary>
    public global::RaceControls.FinishLineCurves endPositions;
    
    public UnityEngine.GameObject cameraObject;
    
    /// <summary>
    /// Loaded only in simulation mode. It becomes each skier's boostMap, so it stays null outside
    /// simulation.
    /// </summary>
    public FeatureMap groundMap;

    /// <summary>
    /// Set only at the end of InitializeTrack. It stays false when the crash map fails and the
    /// IgnoreCrashMapErrors flag is off.
    /// </summary>
    public bool trackLoaded;

    public float splineStartPos;
    
    /// <summary>
    /// Clock rate used in simulation mode; otherwise the clock is created with 30.
    /// </summary>
    protected const float HardClockRate = 100f;
    
    protected const float UnitSpeed = 1f;
    
    private XmlGameUserConfig userConfig;
    
    private bool simulationMode;
    
    private int currentSkierIndex;
    
    private Magic.Game.Common.User.GameMode gameMode;
    
    private global::Skiing.PhysicFlagSet physicFlags;
    
    private global::Skiing.TrackCurveSet trackCurves;
    
    private global::Skiing.CameraRig cameraRig;
    
    private UnityEngine.GameObject skierRoot;
    
    /// <summary>
    /// Set by FreezeCamera and cleared only when a live skier is created. While it is true,
    /// AdvancePhysicsStep and UpdateCamera leave the camera rig alone.
    /// </summary>
    private bool cameraFrozen;
    
    private string trackName;
    
    private global::Skiing.PhysicsTimeScaler timeScaler;
    
    /// <summary>
    /// The skier the camera follows, which gets live quality and is active. SwitchToNextSkier can
    /// move this to a ghost, while spectatedSkier keeps the live skier.
    /// </summary>
    private global::Skiing.SkierRun playerSkier;
    
    private bool raceStarted;
    
    /// <summary>
    /// Set only when a live (non-ghost) skier is created, and cleared by Reset. Ghost timing,
    /// snapshot cutting and lane input go to this skier.
    /// </summary>
    private global::Skiing.SkierRun spectatedSkier;
    
    private global::Skiing.PhysicTrackBuilder physicsScene;
    
    /// <summary>
    /// Filled from the track's checkpoints in InitializeTrack. The same list object is handed to
    /// every skier as flagTimes.
    /// </summary>
    public System.Collections.Generic.List<float> checkpointDistances = new System.Collections.Generic.List<float>();
    
    private System.Collections.Generic.List<global::Skiing.SkierRun> skiers;
    
    private global::Http.PhysicsManager clock;
    
    /// <summary>
    /// Caps one frame's delta, so a 0.5 s hitch advances simTime by only 0.1 s and limits how many
    /// physics steps one Update can run.
    /// </summary>
    public float maxFrameDelta = 0.1f;
    
    private global::ModeGameRace raceMode;

    /// <summary>
    /// Simulation mode uses clock rate 100 and a 0.01 scaler step; otherwise it uses 30 and 0.02.
    /// Outside simulation the time scaler starts stopped.
    /// </summary>
    public RacePhysicsManager(string trackName, Magic.Game.Common.User.GameMode gameMode, bool simulationMode = false)
    {
      this.raceMode = global::State.Get<global::ModeGameRace>();
      this.trackName = trackName;
      this.gameMode = gameMode;
      this.simulationMode = simulationMode;
      this.SetSkiers(new System.Collections.Generic.List<global::Skiing.SkierRun>());
      this.SetClock(new global::Http.PhysicsWorld(this.simulationMode ? global::Skiing.RacePhysicsManager.HardClockRate : 30f));
      this.GetClock().IsReady();
      float stepTime = this.simulationMode ? 0.01f : 0.02f;
      this.timeScaler = new global::Skiing.PhysicsTimeScaler(stepTime, 0.1f);
      if (!this.simulationMode)
      {
        this.timeScaler.Stop();
      }
      // Read later by UpdateCamera for the camera jitter setting.
      this.userConfig = (global::XmlGameUserConfig)global::State.Get<global::UserConfigManager>().Config;
    }
    
    public global::Skiing.SkierRun GetPlayerSkier()
    {
      return this.playerSkier;
    }
    
    protected void SetPlayerSkier(global::Skiing.SkierRun skier)
    {
      this.playerSkier = skier;
    }
    
    public int GetCurrentSkierIndex()
    {
      return this.currentSkierIndex;
    }
    
    public bool IsRaceStarted()
    {
      return this.raceStarted;
    }
    
    protected void SetRaceStarted(bool started)
    {
      this.raceStarted = started;
    }
    
    public global::Skiing.SkierRun GetSpectatedSkier()
    {
      return this.spectatedSkier;
    }
    
    protected void SetSpectatedSkier(global::Skiing.SkierRun skier)
    {
      this.spectatedSkier = skier;
    }
    
    public global::Skiing.PhysicTrackBuilder GetPhysicsScene()
    {
      return this.physicsScene;
    }
    
    protected void SetPhysicsScene(global::Skiing.PhysicTrackBuilder scene)
    {
      this.physicsScene = scene;
    }
    
    public System.Collections.Generic.List<global::Skiing.SkierRun> GetSkiers()
    {
      return this.skiers;
    }
    
    protected void SetSkiers(System.Collections.Generic.List<global::Skiing.SkierRun> list)
    {
      this.skiers = list;
    }
    
    public global::Http.PhysicsManager GetClock()
    {
      return this.clock;
    }
    
    protected void SetClock(global::Http.PhysicsManager physicsClock)
    {
      this.clock = physicsClock;
    }
    
    /// <summary>
    /// Returns the new skier's index in the skier list, or -1 when validation, lane or track data
    /// checks fail. A non-ghost skier becomes the player, spectated and camera skier.
    /// </summary>
    public int CreateSkier(global::RaceControls.RaceGameData data, bool ghost)
    {
      if (this.cameraRig == null)
      {
        this.cameraRig = new global::Skiing.CameraRig(this.cameraObject, this.simulationMode);
      }
      global::ModeGameRace race = global::State.Get<global::ModeGameRace>();
      string track = race.CurrentTrackName;
      Magic.Game.Common.User.Weather weather = race.CurrentWeather;
      // When the race mode has no track name, both the track and the weather come from the
      // validation mode instead.
      if (string.IsNullOrEmpty(track))
      {
        global::ModeGameValidation validation = global::State.Get<global::ModeGameValidation>();
        track = validation.CurrentTrackName;
        weather = validation.CurrentWeather;
      }
      global::RaceControls.SkiSettings settings = data.GetTrack();
      // Only ghost data is checked against the game mode, track and weather; live skier data is
      // not validated here.
      if (ghost)
      {
        bool valid = settings.IsValid2(this.gameMode, track, weather);
        if (!valid)
        {
          global::App.Core.Global.LogError("CreateSkier: ghost could not be created, invalid ski data: " + settings.FirstValue + "-" + settings.SecondValue + "-" + settings.ThirdValue + " " + settings.Track + " " + settings.Weather, null);
          return -1;
        }
      }
      // The suffix is the current skier count, so the first skier is "SkierLive_0" and a ghost
      // added next is "SkierGhost_1".
      string name = (!ghost) ? "SkierLive_" : "SkierGhost_";
      name += this.GetSkiers().Count;
      // Outside simulation, ghosts are created invisible; in simulation every skier is visible.
      bool visible = true;
      if (!this.simulationMode)
      {
        visible = visible && !ghost;
      }
      global::XmlAppTrack trackInfo = global::State.Get<global::GameArgumentsBase>().Edition.GetTrack(track);
      global::XmlAppTrackAirfriction[] airfrictions = trackInfo.Airfrictions;
      int lane = data.CurrentRound().laneIndex;
      // The lane must index both the curve list and the flag lanes. With 2 curves, for example,
      // lane 2 is rejected.
      if (lane < 0 || lane >= this.trackCurves.curves.Count || lane >= this.physicFlags.lanes.Count)
      {
        global::App.Core.Global.LogError("invalid lane idx " + lane, null);
        return -1;
      }
      global::App.Core.Global.LogCategoryInfo(LogCat.PHYSICS, "skier " + name + " on lane " + lane, null);
      global::AppConfig.FinishCurve curve = this.trackCurves.curves[lane];
      global::Skiing.FlagLane flagLane = this.physicFlags.lanes[lane];
      if (curve == null || flagLane == null)
      {
        global::App.Core.Global.Placeholder();
        return -1;
      }
      // The mini mode is built with this lane's curve, so each skier's course follows its own
      // lane.
      global::RaceControls.MiniModeBase mode = global::RaceControls.MiniModeBase.CreateWithCourse(this.gameMode, this.GetClock(), race.RaceInfo, this.simulationMode, track, curve);
      global::Skiing.SkierRun skier = new global::Skiing.SkierRun("SkierModel", name, this.GetClock(), data, weather, mode, this, visible, airfrictions, this.simulationMode, trackInfo.StartSpeed);
      // Quality is set before SetupModelBase builds the model, so the model is created at the
      // chosen quality.
      this.ApplySkierQuality(skier, ghost);
      skier.UseMuscleTest = this.simulationMode;
      skier.SetupModelBase(ghost);
      skier.ModelBase.transform.parent = this.skierRoot.transform;
      if (this.trackCurves == null)
      {
        global::App.Core.Global.LogError("mPhysicTrackCurve == null", null);
        return -1;
      }
      if (this.physicFlags == null)
      {
        global::App.Core.Global.LogError("mPhysicFlags == null", null);
        return -1;
      }
      // Every skier shares the same crash map, ground map and checkpoint list. Only the flag
      // segments and finish samples are taken per lane.
      skier.TrackSpline = curve;
      ((global::Skiing.SkierBase)skier).GetData().crashMap = this.crashMap;
      ((global::Skiing.SkierBase)skier).GetData().boostMap = this.groundMap;
      ((global::Skiing.SkierBase)skier).GetData().flagTimes = this.checkpointDistances;
      ((global::Skiing.SkierBase)skier).GetData().flags = flagLane.segments;
      ((global::Skiing.SkierBase)skier).GetData().trackSamples = this.endPositions.GetCurves(lane);
      ((global::Skiing.SkierBase)skier).GetData().AllowRewind = (race.CurrentRaceType == Magic.Game.Common.User.RaceType.TRAINING || race.CurrentRaceType == Magic.Game.Common.User.RaceType.VIDEO);
      ((global::Skiing.SkierBase)skier).GetData().SetState(global::RaceControls.MiniModeBase.ModeState.Running);
      // Parallel tracks get two laps; otherwise lapCount keeps whatever value the skier data
      // already holds.
      if (race.CurrentTrackTypeIsParallel)
      {
        ((global::Skiing.SkierBase)skier).GetData().lapCount = 2;
      }
      // The skier is placed at its start and drawn once with blend 1 so its model is positioned
      // before the race. It is then made inactive until chosen as the player.
      skier.ResetToOrigin();
      skier.UpdateFrame(0f, 1f);
      ((global::Skiing.SkierBase)skier).GetData().SetActive(false);
      // The count is read before Add, so the returned index is the skier's position in the list
      // and also picks its line color.
      int index = this.GetSkiers().Count;
      this.GetSkiers().Add(skier);
      skier.SetLineColor(this.GetLaneColor(index));
      // A later live skier replaces the earlier one as player, spectated and camera skier. Only
      // that skier is made active.
      if (!ghost)
      {
        this.SetPlayerSkier(skier);
        this.currentSkierIndex = index;
        this.SetSpectatedSkier(skier);
        this.cameraRig.SetSkier(this.GetPlayerSkier());
        this.cameraRig.SetCameraType(global::Skiing.CameraRig.CameraType.CAM_THIRD_PERSON);
        this.cameraRig.PendulumEnabled = (this.gameMode == Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING);
        // The start camera is looked up per lane (see FindSceneObjectForLane). It is used only if
        // the scene has one.
        UnityEngine.GameObject startCam = global::Skiing.RacePhysicsManager.FindSceneObjectForLane("StartHutCam", lane);
        if (startCam != null)
        {
          this.cameraRig.SetFixedStartTransform(startCam.transform);
        }
        this.cameraFrozen = false;
        ((global::Skiing.SkierBase)this.GetPlayerSkier()).GetData().SetActive(true);
      }
      return index;
    }
    
    /// <summary>
    /// After a rewind, removes snapshots beyond the current point and clears a recorded finish step
    /// that lies in the future. For example, rank 500 with StepCount 420 resets rank to 0 so
    /// RecordGhostTime can set it again.
    /// </summary>
    public void SaveGhostTiming()
    {
      if (this.raceMode.IsReplay)
      {
        return;
      }
      this.GetSpectatedSkier().CutFutureSnapshots();
      int finishStep = this.GetSpectatedSkier().Session.CurrentRound().rank;
      if (finishStep > 0 && this.GetClock().StepCount < finishStep)
      {
        this.GetSpectatedSkier().Session.CurrentRound().rank = 0;
      }
    }
    
    /// <summary>
    /// Reset runs first so the skiers are cleaned up while the clock is still open.
    /// </summary>
    public void RestartRace()
    {
      this.Reset();
      this.GetClock().Close();
    }
    
    /// <summary>
    /// Returns the first scene object found, or null. For lane 2 it tries "StartHutCam2" and then
    /// "starthutcam2". For lane 0 it first tries "StartHutCam" and "starthutcam", then
    /// "StartHutCam0" and "starthutcam0".
    /// </summary>
    public static UnityEngine.GameObject FindSceneObjectForLane(string objectName, int lane)
    {
      if (lane == 0)
      {
        UnityEngine.GameObject found = UnityEngine.GameObject.Find(objectName);
        if (found == null)
        {
          found = UnityEngine.GameObject.Find(objectName.ToLower());
        }
        if (found != null)
        {
          return found;
        }
      }
      objectName += lane;
      {
        UnityEngine.GameObject found = UnityEngine.GameObject.Find(objectName);
        if (found != null)
        {
          return found;
        }
        return UnityEngine.GameObject.Find(objectName.ToLower());
      }
    }
    
    /// <summary>
    /// Returns 0 until InitializePhysics has created the curve set.
    /// </summary>
    public int GetLaneCount()
    {
      if (this.trackCurves == null)
      {
        return 0;
      }
      return this.trackCurves.curves.Count;
    }
    
    /// <summary>
    /// Fails if any skier is stopped. Otherwise it restores every skier to the snapshot of the
    /// given frame and aligns simTime with the clock. An elapsed time of 0 gives simTime −1 and
    /// turns off desktop camera following.
    /// </summary>
    public bool TryBeginRace(int frame)
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        if (skier.IsStopped())
        {
          return false;
        }
      }
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.RestoreSnapshot(frame);
        skier.UpdateFrame(0f, 1f);
      }
      if (!this.raceMode.IsReplay)
      {
        this.GetSpectatedSkier().CutFutureSnapshots();
      }
      this.simTime = this.GetClock().GetElapsedTime();
      if (this.simTime == 0f)
      {
        this.simTime--;
        this.cameraRig.DisableDesktopFollow();
      }
      this.UpdateCamera(0f, this.simTime);
      return true;
    }
    
    /// <summary>
    /// Points every non-player skier's GhostAlphaBlender components at the player's rig transform.
    /// It does nothing without a player or with only one skier.
    /// </summary>
    public void SetGhostBlendTargets()
    {
      if (this.GetPlayerSkier() != null && this.GetSkiers().Count > 1)
      {
        foreach (global::Skiing.SkierRun skier in this.GetSkiers())
        {
          if (skier != this.GetPlayerSkier())
          {
            GhostAlphaBlender[] blenders = skier.ModelBase.GetComponentsInChildren<GhostAlphaBlender>();
            if (blenders != null)
            {
              foreach (GhostAlphaBlender blender in blenders)
              {
                blender.Target = this.GetPlayerSkier().RigTransform.transform;
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// The physics scene is optional: on failure it is set to null and InitializeTrack builds it
    /// again. Curves and flags are required: on failure the loading failure is reported and the
    /// method returns, leaving later fields unset.
    /// </summary>
    public void InitializePhysics()
    {
      global::App.Core.Global.LogCategoryInfo(LogCat.PHYSICS, "Initialized PhysicManager.", null);
      this.SetPhysicsScene(new global::Skiing.PhysicTrackBuilder(this.GetClock(), this.trackName));
      bool ok = this.GetPhysicsScene().LoadOrCreate(UnityEngine.Application.isEditor);
      if (!ok)
      {
        this.SetPhysicsScene(null);
      }
      else
      {
        this.GetPhysicsScene().RegisterObjects();
      }
      this.trackCurves = new global::Skiing.TrackCurveSet(this.trackName);
      ok = this.trackCurves.LoadOrBuild();
      if (!ok)
      {
        global::App.Core.Global.LogError("Init track curve failed.", null);
        this.raceMode.CheckLoadingFailure();
        return;
      }
      this.physicFlags = new global::Skiing.PhysicFlagSet(this.GetClock(), this.trackName, this.trackCurves.curves, this.simulationMode);
      ok = this.physicFlags.Load();
      if (!ok)
      {
        global::App.Core.Global.LogError("Init flags failed.", null);
        this.raceMode.CheckLoadingFailure();
        return;
      }
      this.finishCurves = new global::Skiing.EndPositionCollector();
      this.finishCurves.CollectEndPositions();
      this.endPositions = new global::RaceControls.FinishLineCurves();
      this.endPositions.LoadCurves();
      // A lane missing both finish data sources only logs a warning; skiers can still be created
      // on it.
      for (int lane = 0; lane < this.trackCurves.curves.Count; lane++)
      {
        if (this.endPositions.GetCurves(lane) == null && this.finishCurves.GetEndPosition(lane) == null)
        {
          global::App.Core.Global.LogWarning("neither EndPosition nor FinishCurves specified for lane " + lane, null);
        }
      }
    }
    
    /// <summary>
    /// Must run before CreateSkier, which parents skier models under root and needs the camera
    /// object to build the rig.
    /// </summary>
    public void InitializeTrack(UnityEngine.GameObject root)
    {
      this.skierRoot = root;
      global::App.Core.Global.LogCategoryInfo(LogCat.PHYSICS, "Initialized PhysicTrack.", null);
      if (this.GetPhysicsScene() == null)
      {
        this.SetPhysicsScene(new global::Skiing.PhysicTrackBuilder(this.GetClock(), this.trackName));
        this.GetPhysicsScene().LoadOrCreate(true);
      }
      // Requires a child named "Camera" with a Camera component somewhere under it; the camera is
      // enabled here.
      this.cameraObject = root.transform.Find("Camera").gameObject;
      this.cameraObject.GetComponentInChildren<UnityEngine.Camera>().enabled = true;
      this.splineStartPos = 0f;
      global::XmlAppTrack track = global::State.Get<global::GameArgumentsBase>().Edition.GetTrack(this.trackName);
      if (track != null)
      {
        this.splineStartPos = track.SplineStartPos;
        for (int i = 0; i <= (track.Checkpoints.Length - 1); i++)
        {
          this.checkpointDistances.Add((float)track.Checkpoints[i]);
        }
      }
      // A crash map failure aborts before trackLoaded is set, unless the IgnoreCrashMapErrors
      // runtime flag is on.
      if (!this.InitializeCrashMap())
      {
        global::App.Core.Global.LogError("Init crash map failed.", null);
        if (!global::App.Core.Global.IsRuntimeFlagEnabled(global::AppConfig.FeatureFlags.IgnoreCrashMapErrors))
        {
          this.raceMode.CheckLoadingFailure();
          return;
        }
      }
      // The ground map is loaded only in simulation mode; the track counts as loaded either way.
      if (this.simulationMode && !this.InitializeGroundMap())
      {
      }
      this.trackLoaded = true;
    }
    
    public void RefreshGhostBlending()
    {
      this.SetGhostBlendTargets();
    }
    
    public void PauseSkiers()
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        // Calls ReapplyDress on each non-null skier.
        if (skier != null)
        {
          ((global::Skiing.SkierBase)skier).ReapplyDress();
        }
      }
    }
    
    /// <summary>
    /// Empties the race. Skiers are cleaned up and removed, simTime goes to −1 and the clock count
    /// to 0. Scene objects and, in simulation outside MINIMODE_ROWDY, flag bodies are registered
    /// again. The camera rig is dropped, so the next CreateSkier builds a new one.
    /// </summary>
    public void Reset()
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.Cleanup();
      }
      this.GetSkiers().Clear();
      this.SetPlayerSkier(null);
      this.SetSpectatedSkier(null);
      this.simTime = -1;
      this.GetClock().StepCount = 0;
      this.GetClock().Reset();
      if (this.GetPhysicsScene() != null)
      {
        this.GetPhysicsScene().RegisterObjects();
      }
      if (this.physicFlags != null && this.simulationMode && this.gameMode != Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
      {
        this.physicFlags.RegisterBodies();
      }
      if (this.cameraRig != null)
      {
        this.cameraRig.SetSkier(null);
        this.cameraRig.DestroyTrigger();
        this.cameraRig = null;
      }
      this.SetRaceStarted(false);
    }
    
    /// <summary>
    /// Unlike Reset, this keeps the skiers and the camera rig and only resets each skier.
    /// </summary>
    public void ResetSkiers()
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.Reset();
      }
    }
    
    /// <summary>
    /// hold = true calls SetPaused(false) and updates the rig once with zero blend, delta and time;
    /// hold = false calls SetPaused(true).
    /// </summary>
    public void SetCameraHold(bool hold)
    {
      this.cameraRig.SetPaused(!hold);
      if (hold)
      {
        this.cameraRig.UpdateRig(0f, 0f, 0f);
      }
    }
    
    /// <summary>
    /// Input goes to the spectated (live) skier, even after SwitchToNextSkier has moved the camera
    /// to another skier.
    /// </summary>
    public void ForwardSkierInput(int value)
    {
      if (this.GetSpectatedSkier() != null)
      {
        this.GetSpectatedSkier().SetLaneIndex(value);
      }
    }
    
    /// <summary>
    /// Moves the camera to the skier after the current player, wrapping at the end. With 3 skiers
    /// and the player at index 2, it goes to 0. If the player is not in the list, FindIndex returns
    /// −1 and index 0 is chosen.
    /// </summary>
    public void SwitchToNextSkier()
    {
      int index = this.GetSkiers().FindIndex(new global::System.Predicate<global::Skiing.SkierRun>(this.IsPlayerSkier));
      int next = index + 1;
      index = next;
      index = next >= this.GetSkiers().Count ? 0 : index;
      this.currentSkierIndex = index;
      this.SpectateSkier(this.GetSkiers()[index]);
    }
    
    /// <summary>
    /// Does nothing in simulation mode. At QualityLevel 0 a ghost gets HIGH and a live skier
    /// MEDIUM; at any other level a ghost gets MEDIUM and a live skier LOW. HighQuality is set to
    /// the ghost flag.
    /// </summary>
    public void ApplySkierQuality(global::Skiing.SkierBase skier, bool ghost)
    {
      if (this.simulationMode)
      {
        return;
      }
      global::ModeGameRace race = global::State.Get<global::ModeGameRace>();
      skier.HighQuality = ghost;
      skier.IsVisible = race.EnableSkierParticles;
      if (ghost)
      {
        skier.Quality = ((race.QualityLevel == 0) ? global::Skiing.SkierBase.SkierQuality.HIGH : global::Skiing.SkierBase.SkierQuality.MEDIUM);
      }
      else
      {
        skier.Quality = ((race.QualityLevel == 0) ? global::Skiing.SkierBase.SkierQuality.MEDIUM : global::Skiing.SkierBase.SkierQuality.LOW);
      }
    }
    
    public void StartRace()
    {
      this.SetRaceStarted(true);
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.Start();
      }
    }
    
    /// <summary>
    /// Every skier loads its saved values before the shared step count rises, and all skiers update
    /// after it. This way all skiers advance on the same step number. Outside a freeze, the camera
    /// updates once per step.
    /// </summary>
    protected void AdvancePhysicsStep()
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.LoadSavedValues();
      }
      this.GetClock().StepCount++;
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        skier.UpdateSkier();
      }
      if (this.cameraFrozen)
      {
        return;
      }
      this.cameraRig.UpdateCameras(this.GetClock().GetUnitScale());
    }
    
    public void FreezeCamera()
    {
      this.cameraFrozen = true;
      this.cameraRig.SetSkier(null);
    }
    
    /// <summary>
    /// Does nothing in replays. Records the current step as the spectated skier's finish only if
    /// none is recorded yet (rank ≤ 0).
    /// </summary>
    public void RecordGhostTime()
    {
      if (this.raceMode.IsReplay)
      {
        return;
      }
      if (this.GetSpectatedSkier().Session.CurrentRound().rank <= 0)
      {
        this.GetSpectatedSkier().Session.CurrentRound().rank = this.GetClock().StepCount;
      }
    }
    
    /// <summary>
    /// In MINIMODE_EXTREME a request to pause is ignored, so the camera keeps cycling.
    /// </summary>
    public void SetCameraPaused(bool paused)
    {
      if (paused && this.gameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREME)
      {
        return;
      }
      this.cameraRig.CycleCamera(paused);
    }
    
    public bool SetCameraType(global::Skiing.CameraRig.CameraType type)
    {
      return this.cameraRig.SetCameraType(type);
    }
    
    /// <summary>
    /// Before the start, skiers are only drawn, with blend 1 and the last delta. Once started,
    /// frame time is added to simTime and whole clock units of lag become physics steps. The
    /// remainder becomes the draw blend.
    /// </summary>
    public void Update()
    {
      UnityEngine.Vector3 offset;
      if (!this.IsRaceStarted())
      {
        foreach (global::Skiing.SkierRun skier in this.GetSkiers())
        {
          skier.UpdateFrame(this.frameDeltaTime, 1.0f);
        }
        return;
      }
      this.frameDeltaTime = UnityEngine.Time.deltaTime;
      if (this.timeScaler.NeedsInit)
      {
        this.frameDeltaTime = this.timeScaler.Initialize();
      }
      if (this.frameDeltaTime > this.maxFrameDelta)
      {
        this.frameDeltaTime = this.maxFrameDelta;
      }
      this.simTime += this.frameDeltaTime;
      float pendingTime = this.simTime - this.GetClock().GetElapsedTime();
      // Example: simTime 1.00, elapsed 0.95 and unit scale 0.02 give pending 0.05, so 2 steps run.
      // The leftover after those steps, divided by the unit scale and clamped to 0..1, becomes the
      // blend.
      int steps = (int)(pendingTime / this.GetClock().GetUnitScale());
      for (int i = 0; i < steps; i++)
      {
        this.AdvancePhysicsStep();
      }
      // Time scaling is checked only after at least one physics step has run in this frame.
      if (steps > 0)
      {
        this.UpdateTimeScaling();
      }
      float blend = (this.simTime - this.GetClock().GetElapsedTime()) / this.GetClock().GetUnitScale();
      blend = UnityEngine.Mathf.Max(0f, blend);
      blend = UnityEngine.Mathf.Min(1f, blend);
      // Ends as 0 if any skier has no finish step yet, otherwise as the largest finish step. It
      // stays −1 with no skiers. For example, ranks 300 and 450 give 450; ranks 300 and 0 give 0.
      int latestFinish = -1;
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        int finishStep = skier.Session.CurrentRound().rank;
        if (latestFinish != 0)
        {
          if (finishStep == 0)
          {
            latestFinish = 0;
          }
          else
          {
            latestFinish = System.Math.Max(finishStep, latestFinish);
          }
        }
        // Non-player skiers whose finish step is still ahead are hidden beyond MaxLodDistance from
        // the player and shown again within it. The distances are compared squared.
        if (skier != this.GetPlayerSkier() && this.GetPlayerSkier() != null && finishStep > 0 && finishStep >= this.GetClock().StepCount)
        {
          offset = (skier.PhysicsSettings.GetPosition() - this.GetPlayerSkier().PhysicsSettings.GetPosition()).A();
          if (!skier.IsHidden && offset.sqrMagnitude > skier.MaxLodDistance * skier.MaxLodDistance)
          {
            ((global::Skiing.SkierBase)skier).Hide();
          }
          else if (skier.IsHidden && offset.sqrMagnitude < skier.MaxLodDistance * skier.MaxLodDistance)
          {
            skier.Show();
          }
        }
        // A skier past its finish step is hidden. Outside simulation, the player's finish also
        // sets Time.timeScale to 0.
        if (finishStep > 0 && finishStep < this.GetClock().StepCount)
        {
          if (!skier.IsHidden)
          {
            ((global::Skiing.SkierBase)skier).Hide();
          }
          if (!this.simulationMode && skier == this.GetPlayerSkier())
          {
            UnityEngine.Time.timeScale = 0f;
          }
        }
        else if (this.simulationMode && skier == this.GetPlayerSkier() && skier.IsHidden)
        {
          // In simulation, the player skier is shown again if it was hidden before its finish.
          skier.Show();
        }
        skier.UpdateFrame(this.frameDeltaTime, blend);
      }
      // In simulation, the race pauses once every skier has a finish step and the clock has passed
      // the latest one.
      if (this.simulationMode && latestFinish > 0 && latestFinish < this.GetClock().StepCount)
      {
        this.raceMode.SetPaused(true);
      }
      this.UpdateCamera(blend, this.simTime);
    }
    
    public void ApplySkierVisuals()
    {
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        if (skier != null)
        {
          ((global::Skiing.SkierBase)skier).SetupModels();
        }
      }
    }
    
    public void ResetFrameTimer()
    {
      this.timeScaler.Restore();
    }
    
    /// <summary>
    /// A ragdoll skier prepares the time scaler while it is not running, unless the skier is
    /// hidden; a hidden skier's ragdoll flag is cleared instead. While the scaler runs, ragdolls
    /// are enabled. Outside simulation the scaler stops once no skier reports IsActive2.
    /// </summary>
    private void UpdateTimeScaling()
    {
      int activeCount = 0;
      foreach (global::Skiing.SkierRun skier in this.GetSkiers())
      {
        if (!this.timeScaler.IsRunning && skier.IsRagdollActive)
        {
          bool prepare = true;
          if (skier.IsHidden)
          {
            prepare = false;
            skier.IsRagdollActive = false;
          }
          if (prepare)
          {
            this.timeScaler.Prepare();
          }
        }
        if (this.timeScaler.IsRunning && skier.IsRagdollActive)
        {
          ((global::Skiing.SkierBase)skier).EnableRagdoll();
        }
        if (skier.IsActive2())
        {
          activeCount++;
        }
      }
      if (this.timeScaler.IsRunning && activeCount <= 0 && !this.simulationMode)
      {
        this.timeScaler.Stop();
      }
    }
    
    /// <summary>
    /// Skiers 0–3 get red, blue, green and magenta; index 4 and later get grey. Every color uses
    /// alpha 0.35.
    /// </summary>
    private UnityEngine.Color GetLaneColor(int index)
    {
      UnityEngine.Color color;
      switch (index)
      {
        case 0: 
          color = UnityEngine.Color.red;
          break;
        case 1: 
          color = UnityEngine.Color.blue;
          break;
        case 2: 
          color = UnityEngine.Color.green;
          break;
        case 3: 
          color = UnityEngine.Color.magenta;
          break;
        default: 
          color = UnityEngine.Color.grey;
          break;
      }
      color.a = 0.35f;
      return color;
    }
    
    /// <summary>
    /// A lone FeatureMap on posMap0 is used whatever its name. With several maps, the last one
    /// named "CrashMap" wins, and none gives failure.
    /// </summary>
    private bool InitializeCrashMap()
    {
      UnityEngine.GameObject mapObject = UnityEngine.GameObject.Find("posMap0");
      if (mapObject == null)
      {
        global::App.Core.Global.LogError("posMap0 not found.", null);
        return false;
      }
      FeatureMap[] maps = mapObject.GetComponents<FeatureMap>();
      if (maps.Length == 1)
      {
        this.crashMap = maps[0];
      }
      else
      {
        foreach (FeatureMap map in maps)
        {
          if (map.Name == "CrashMap")
          {
            this.crashMap = map;
          }
        }
      }
      if (this.crashMap == null)
      {
        global::App.Core.Global.LogError("could not find FeatureMap on posMap0 object", null);
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// The last map named "GroundFeatureMap" wins. The texture id is "ICE" or "SNOW" for those
    /// weathers and "SUN" for any other weather.
    /// </summary>
    private bool InitializeGroundMap()
    {
      UnityEngine.GameObject mapObject = UnityEngine.GameObject.Find("posMap0");
      if (mapObject == null)
      {
        return false;
      }
      global::ModeGameRace race = global::State.Get<global::ModeGameRace>();
      FeatureMap[] maps = mapObject.GetComponents<FeatureMap>();
      foreach (FeatureMap map in maps)
      {
        if (map.Name == "GroundFeatureMap")
        {
          this.groundMap = map;
        }
      }
      if (this.groundMap == null)
      {
        return false;
      }
      if (this.groundMap.TextureSwitchAndLoad != null)
      {
        string weatherName = "SUN";
        if (race.CurrentWeather == Magic.Game.Common.User.Weather.ICE)
        {
          weatherName = "ICE";
        }
        else if (race.CurrentWeather == Magic.Game.Common.User.Weather.SNOW)
        {
          weatherName = "SNOW";
        }
        this.groundMap.TextureSwitchAndLoad.SelectTextureById(weatherName);
        this.groundMap.InitializeBounds();
      }
      return true;
    }
    
    /// <summary>
    /// The current player gets ghost quality, follows the new skier as its ghost target and is made
    /// inactive. The new skier gets live quality, no ghost target, is made active and becomes the
    /// camera skier. spectatedSkier does not change.
    /// </summary>
    private void SpectateSkier(global::Skiing.SkierRun skier)
    {
      if (skier == null)
      {
        return;
      }
      global::Skiing.SkierRun previous = this.GetPlayerSkier();
      this.ApplySkierQuality(previous, true);
      ((global::Skiing.SkierBase)previous).ApplyQualitySettings();
      previous.SetGhostTarget(skier);
      ((global::Skiing.SkierBase)previous).GetData().SetActive(false);
      this.ApplySkierQuality(skier, false);
      ((global::Skiing.SkierBase)skier).ApplyQualitySettings();
      skier.SetGhostTarget(null);
      ((global::Skiing.SkierBase)skier).GetData().SetActive(true);
      this.cameraRig.SetSkier(skier);
      this.SetPlayerSkier(skier);
    }
    
    /// <summary>
    /// The jitter setting is read from the user config on every call, so a change takes effect on
    /// the next frame.
    /// </summary>
    private void UpdateCamera(float blend, float time)
    {
      if (this.cameraFrozen)
      {
        return;
      }
      this.cameraRig.UpdateRig(blend, this.frameDeltaTime, time);
      this.cameraRig.JitterEnabled = this.userConfig.CamJitter;
    }
    
    /// <summary>
    /// Compares references; used as the FindIndex predicate in SwitchToNextSkier.
    /// </summary>
    private bool IsPlayerSkier(global::Skiing.SkierRun skier)
    {
      return skier == this.GetPlayerSkier();
    }

    /// <summary>The skier of the local player (the same as GetPlayerSkier).</summary>
    public global::Skiing.SkierRun GetLocalSkier()
    {
      return this.GetPlayerSkier();
    }

    /// <summary>The ghost skiers of the race (every skier but the player's), in the order they were made.</summary>
    public class GhostSkiers
    {
      private global::Skiing.RacePhysicsManager world;

      public GhostSkiers(global::Skiing.RacePhysicsManager world)
      {
        this.world = world;
      }

      /// <summary>
      /// Counts only non-player skiers. With the list [ghostA, player, ghostB], index 1 returns
      /// ghostB. A negative or too-large index returns null.
      /// </summary>
      public global::Skiing.SkierRun GetSkier(int index)
      {
        foreach (global::Skiing.SkierRun skier in this.world.GetSkiers())
        {
          if (skier != this.world.GetPlayerSkier() && index-- == 0)
          {
            return skier;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// A new wrapper is made on each access, but it reads the manager's live list, so it reflects
    /// later changes.
    /// </summary>
    public global::Skiing.RacePhysicsManager.GhostSkiers Ghosts
    {
      get { return new global::Skiing.RacePhysicsManager.GhostSkiers(this); }
    }

    /// <summary>The player's skier, the skier the camera follows now and the player's skier whose run is shown at the finish.</summary>
    public global::Skiing.SkierRun GetSkier()
    {
      return this.GetPlayerSkier();
    }

    /// <summary>
    /// Unlike the other accessors here, this returns the spectated (live) skier rather than the
    /// camera's player skier.
    /// </summary>
    public global::Skiing.SkierRun GetCurrentSkier()
    {
      return this.GetSpectatedSkier();
    }

    public global::Skiing.SkierRun GetActiveSkier()
    {
      return this.GetPlayerSkier();
    }

    public global::Skiing.SkierRun GetPlayerPhysics()
    {
      return this.GetPlayerSkier();
    }

    /// <summary>The race camera's object (the rig moves it behind the skier).</summary>
    public UnityEngine.GameObject ThirdPersonCamera
    {
      get { return this.cameraObject; }
    }

    public UnityEngine.GameObject CameraObject
    {
      get { return this.cameraObject; }
    }

    /// <summary>The rig moves the race camera again, or leaves it to a scene animation (the start camera).</summary>
    public void EnableThirdPersonCamera(bool enabled)
    {
      if (this.cameraRig != null)
      {
        this.cameraRig.SetPaused(!enabled);
      }
    }

    /// <summary>
    /// Returns false without a camera rig, which exists only from the first CreateSkier until
    /// Reset.
    /// </summary>
    public bool DelegateSetCamera(global::Skiing.CameraRig.CameraType type)
    {
      return this.cameraRig != null && this.SetCameraType(type);
    }

    /// <summary>The rig lets go of the camera (a scene camera takes it over at the finish).</summary>
    public void ResetCamera()
    {
      if (this.cameraRig != null)
      {
        this.FreezeCamera();
      }
    }

    public bool Starting()
    {
      return this.IsRaceStarted();
    }

    /// <summary>The rounds of the player's run (two on a parallel track).</summary>
    public int GetRoundCount()
    {
      // Returns 1 before a player skier exists; otherwise the player's lapCount, which CreateSkier
      // sets to 2 on parallel tracks.
      if (this.GetPlayerSkier() == null)
      {
        return 1;
      }
      return ((global::Skiing.SkierBase)this.GetPlayerSkier()).GetData().lapCount;
    }

    /// <summary>The track is loaded: skiers can be created.</summary>
    public bool IsReady
    {
      get { return this.trackLoaded; }
    }

    /// <summary>Every ghost skier (all but the player's) has stopped or finished.</summary>
    public bool IsGhostFinished
    {
      get
      {
        // Returns true when there are no ghosts. Null entries are skipped.
        foreach (global::Skiing.SkierRun skier in this.GetSkiers())
        {
          if (skier != null && skier != this.GetPlayerSkier() && !((global::Skiing.SkierBase)skier).IsStopped())
          {
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>The same as GetPlayerSkier / GetSkiers, under the names that the duel screens call.</summary>
    public global::Skiing.SkierRun GetPlayer()
    {
      return this.GetPlayerSkier();
    }

    public global::Skiing.SkierRun GetLocalPlayer()
    {
      return this.GetPlayerSkier();
    }

    public System.Collections.Generic.List<global::Skiing.SkierRun> GetPlayers()
    {
      return this.GetSkiers();
    }

    /// <summary>The camera object that holds the race's target cameras (TargetCameraBase).</summary>
    public UnityEngine.GameObject targetCamera3d
    {
      get { return this.cameraObject; }
    }

    public UnityEngine.GameObject CachedCamCtrlObj
    {
      get { return this.cameraObject; }
    }

    /// <summary>The rig of the race cameras (made with the first skier).</summary>
    public global::Skiing.CameraRig GetRaceUiCameraRig()
    {
      return this.cameraRig;
    }

    /// <summary>The race as a duel sends it: the local player's result; null while the player has no skier.</summary>
    public global::TargetableWorld GetTargetableWorld()
    {
      if (this.GetPlayerSkier() == null)
      {
        return null;
      }
      return new global::TargetableWorld(this.GetPlayerSkier().Session);
    }
  }
}
