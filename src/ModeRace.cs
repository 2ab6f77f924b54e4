/*
 * Base state for a race. It holds the current game mode, weather, track and tournament, the race
 * credit with its expiry, and the pause, replay and time-scale state. SetCredit turns a relative
 * lifetime into an absolute expiry from Global.RealtimeSeconds, and IsCreditValid requires more
 * than RaceTimeMax of it to remain, which AchievementManager checks before it sends. Static
 * helpers map race types to RaceData data types and to ghost types.
 */
using System;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Achievements3;
using App.Core;
using UnityEngine;

/// <summary>
/// Type: race mode in game.
/// </summary>
public abstract class ModeRace : ModePlay
{
    /// <summary>
    /// The credit must have more validity than this left for IsCreditValid to hold.
    /// </summary>
    private const float RACE_TIME_MAX = 660f;

    public GameMode CurrentGameMode;
    public Weather CurrentWeather;

    public int CurrentTournamentId;
    public int CurrentTrackId;
    public string CurrentTrackName;

    /// <summary>
    /// Time scale that unpausing restores; 1 after Initialize.
    /// </summary>
    private float _speedScale;
    private int _credit;
    private float _creditExpireTimestamp;
    private RaceType _currentRaceType;
    private bool _isPaused;
    private bool _isReplay;

    public abstract void SetupRace();

    public int Credit
    {
        get
        {
            return _credit;
        }
        protected set
        {
            _credit = value;
        }
    }

    public float CreditExpireTimestamp
    {
        get
        {
            return _creditExpireTimestamp;
        }
        protected set
        {
            _creditExpireTimestamp = value;
        }
    }

    /// <summary>
    /// Remaining validity, which is negative once the credit has expired.
    /// </summary>
    public float CreditValidityTime
    {
        get
        {
            return this.CreditExpireTimestamp - Global.RealtimeSeconds();
        }
    }

    public RaceType CurrentRaceType
    {
        get
        {
            return this._currentRaceType;
        }
        protected set
        {
            this._currentRaceType = value;
        }
    }

	/// <summary>
	/// SetCredit(5, 700) at time 100 sets the expiry to 800: at 130 the remaining 670 exceeds 660
	/// and is valid, while at 145 the remaining 655 is not.
	/// </summary>
	public bool IsCreditValid
    {
        get{return CreditValidityTime > RaceTimeMax;}
    }

    public bool IsPaused
    {
        get
        {
            return this._isPaused;
        }
        protected set
        {
            this._isPaused = value;
        }
    }

    public bool IsReplay
    {
        get
        {
            return this._isReplay;
        }
        protected set
        {
            this._isReplay = value;
        }
    }

    public float RaceTimeMax
    {
        get { return RACE_TIME_MAX; }
    }

	/// <summary>
	/// Values run from 0 to 4, with QUANTITY at 5 as the count and -1 for undefined.
	/// </summary>
	public enum GhostType
	{
		UNDEFINED		= -1,
		TRAINING		= 0,
		QUALIFYING		,
		TOURNAMENT		,
		PRIVATETOURNAMENT,
		SAVED			,
		QUANTITY		,
	}

	public override void Initialize()
	{
		base.Initialize();
		
        CurrentGameMode = GameMode.DEFAULT;
		Credit = 0;
		CreditExpireTimestamp = 0.0f;
        this._speedScale = 1.0f;
		
        // Level of detail stays off until OnLateEnable, which also clears its camera transform.
        LevelOfDetail.Enabled = false;
	}

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        LevelOfDetail.CameraTransform = null;
        LevelOfDetail.Enabled = true;
    }

	/// <summary>
	/// Private tournaments share the qualifying type and friend matches share the closed-tournament
	/// type; no race type yields DATATYPE_BROADCAST, and unlisted types log an error and return
	/// DATATYPE_NONE.
	/// </summary>
	public static RaceData.DataType ToDataType( RaceType _raceType )
	{
		switch( _raceType )
        {
            case RaceType.TRAINING				: return RaceData.DataType.DATATYPE_TRAINING;
			case RaceType.PRIVATETOURNAMENT:
            case RaceType.QUALIFYING			: return RaceData.DataType.DATATYPE_QUALIFYING;
            case RaceType.TOURNAMENT			: return RaceData.DataType.DATATYPE_TOURNAMENT;
            case RaceType.FRIENDMATCH			:
            case RaceType.TOURNAMENT_CLOSED		: return RaceData.DataType.DATATYPE_TOURNAMENT_CLOSED;
            case RaceType.CASH					: return RaceData.DataType.DATATYPE_CASH;
            case RaceType.DUEL_PUBLIC			:
			case RaceType.DUEL_FRIEND			: return RaceData.DataType.DATATYPE_DUEL;
        }
        Global.LogError( "ConvertRaceTypeToDataType(): RaceType '" + _raceType + "' not supported", null );
		return RaceData.DataType.DATATYPE_NONE;
	}

    /// <summary>
    /// Closed tournaments reuse the tournament ghost; cash, duel and friend-match types yield
    /// UNDEFINED.
    /// </summary>
    public static GhostType ToGhostType(RaceType _raceType)
    {
        GhostType retVal;
        switch (_raceType)
        {
            case RaceType.TRAINING      : retVal = GhostType.TRAINING       ; break;
            case RaceType.QUALIFYING	: retVal = GhostType.QUALIFYING		; break;
            case RaceType.TOURNAMENT	: retVal = GhostType.TOURNAMENT		; break;
            case RaceType.PRIVATETOURNAMENT: retVal = GhostType.PRIVATETOURNAMENT; break;
            case RaceType.TOURNAMENT_CLOSED   : retVal = GhostType.TOURNAMENT; break;
            default:
                retVal = GhostType.UNDEFINED;
                break;
        }
        return retVal;
    }
    
    public virtual void SetReplay(bool value) {
		IsReplay = value;
    }

    /// <summary>
    /// expiretime is relative and is turned into an absolute RealtimeSeconds value.
    /// </summary>
    public virtual void SetCredit(int credit, float expiretime){
        Credit = credit;
        CreditExpireTimestamp = expiretime + Global.RealtimeSeconds();
    }

    public virtual void SetPaused(bool doPause){
        IsPaused = doPause;
        // Pausing sets Unity's timeScale to 0; unpausing restores the last value passed to
        // SetTimeScale.
        UnityEngine.Time.timeScale = IsPaused?0.0f:_speedScale;
    }
    
    public void SetTimeScale(float _scale)
    {
        _speedScale = _scale;
		UnityEngine.Time.timeScale = _scale;
    }

	/// <summary>Runs the action once the scene's bundles are loaded (the asset bundle manager's post loading
	/// actions); an action that answers false is asked again.</summary>
	public void InitScene(string reason, i.InitWorldAction action)
	{
		Get<AssetBundleManager>().SchedulePostLoadingAction(this, reason, action, OnSceneInitialized, delegate { });
	}

	/// <summary>The action of InitScene has run and answered true: the scene is set up.</summary>
	protected virtual void OnSceneInitialized()
	{
	}
}
