using System;
using System.Collections.Generic;
using App.Core;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Object = UnityEngine.Object;

/// <summary>
/// Zeigt den Spielstartbildschirm an.
/// </summary>
public class StateGameMenuLoading : StateLoading
{
	/// <summary>
	/// Die Zeitdauer, in der ein Ladehinweis angezeigt wird.
	/// </summary>
	public const float HINT_DURATION = 10f;

	/// <summary>
	/// Die Ansicht für die Ladehinweise.
	/// </summary>
	public Canvas CanvasHint;

	/// <summary>
	/// Die Ansicht für die Spielmodushinweise.
	/// </summary>
	public Canvas CanvasMode;

	/// <summary>
	/// Das Bild für die Disziplin.
	/// </summary>
	public Image ImageDiscipline;

	/// <summary>
	/// Die Länderflagge.
	/// </summary>
	public Image ImageFlag;

	/// <summary>
	/// Das Bild für den Ladebildschirm.
	/// </summary>
	public Image ImageLoadingscreen;

	/// <summary>
	/// Das Label für den Spielmodus.
	/// </summary>
	public Label LabelMode;

	/// <summary>
	/// Die Beschriftung für die Strecke.
	/// </summary>
	public Label LabelTrack;

	/// <summary>
	/// Der Ladehinweis.
	/// </summary>
	public Text TextHint;

	/// <summary>
	/// Der Beschreibungstext für den Spielmodus.
	/// </summary>
	public Text TextMode;

	/// <summary>
	/// Der Werbebanneradapter.
	/// </summary>
	private AdMobPluginManager mAdMobPluginManager;

	/// <summary>
	/// Wird gesetzt, falls ein Werberahmen auf dem Weg ist.
	/// </summary>
	private bool mRequestAd;

	/// <summary>
	/// Das Bild für das Wetter.
	/// </summary>
	public Image ImageWeather;

	/// <summary>
	/// Die Benutzerkonfiguration.
	/// </summary>
	protected XmlGameUserConfig userConfig;

	/// <summary>
	/// Liste von Hinweisen, die noch ausstehen.
	/// </summary>
	private List<LoadingHint> mHints;

	/// <summary>
	/// Die Zeit, seit der zuletzt Hinweise gewechselt wurden.
	/// </summary>
	private float mLastHintTime;

	/// <summary>
	/// Wird gesetzt, falls es sich um ein Parallel-Rennen handelt.
	/// </summary>
	protected bool isParallel;

	/// <summary>
	/// Wird gesetzt, sobald der Bildschirm bereit ist.
	/// </summary>
	private bool mShowTips;

	/// <summary>
	/// Zufallsgenrator.
	/// </summary>
	private System.Random mRandom = new System.Random();

	protected override void OnLoadingStarted()
	{
		base.OnLoadingStarted();
		// Requests a one-time shift of the hint canvases in UpdateOrdered once the banner reports
		// its height.
		this.mRequestAd = true;
	}

	public override void OnExit()
	{
		base.OnExit();
		AssetBundleManager.ReleaseUnusedAssets();
		// The banner is hidden and both flags are reset, so a later entry starts with no pending
		// shift and no hint rotation.
		State.GetManager<AdMobPluginManager>().SetVisible(false);
		this.mRequestAd = false;
		this.mShowTips = false;
	}

	protected override void OnEnterLoading()
	{
		base.OnEnterLoading();
		this.mShowTips = true;
		// Positions the banner on the right, shows it and requests a fresh ad on every entry.
		this.mAdMobPluginManager = State.GetManager<AdMobPluginManager>();
		this.mAdMobPluginManager.SetPosition(AdMobPluginManager.AdToggle.On, AdMobPluginManager.AdAlignment.Right);
		this.mAdMobPluginManager.SetVisible(true);
		this.mAdMobPluginManager.RequestNewAd();
		this.mLastHintTime = 0f;
		this.userConfig = (XmlGameUserConfig)State.GetManager<UserConfigManager>().Config;
		// Parallel tracks override the game mode for the discipline icon, the weather icon and the
		// mode title.
		this.isParallel = (State.GetManager<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(this.userConfig.TrackName);
		// Track picture, track name, discipline and flag are only set up when the loading screen
		// image exists.
		if (this.ImageLoadingscreen != null)
		{
			Texture2D track = this.LoadTrackTexture(this.userConfig.TrackName);
			if (track != null)
			{
				this.ImageLoadingscreen.SetTexture(track);
			}
			this.LabelTrack.SetCaption(StringTable.Translate(this.LabelTrack.GetQualifiedId() + "." + this.userConfig.TrackName));
			// The discipline and weather images stay hidden while the cancel canvas is visible;
			// UpdateOrdered re-evaluates this every frame.
			this.ImageDiscipline.Visible = !this.CanvasCancelLoading.Visible;
			this.LoadDisciplineBar();
			XmlAppEdition gm = State.GetManager<GameArgumentsBase>().Edition;
			XmlAppTrack gmt = gm.GetTrack(this.userConfig.TrackName);
			if (gmt != null)
			{
				String country = gm.GetTrack(this.userConfig.TrackName).Country;
				// Flag path from the track's country, for example country "XY" gives
				// "Gui/Textures/Avatar/Flag/XY.png".
				track = AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/" + country + ".png") as Texture2D;
			}
			if (track != null)
			{
				this.ImageFlag.SetTexture(track);
			}
		}
		// During game validation no hint pool is built, so the timed rotation in UpdateOrdered
		// finds nothing to show.
		if (!State.GetManager<ModeGameValidation>().IsActive()) {
			ShowNextHint();
		}
		if (this.ImageLoadingscreen != null)
		{
			string weathertype;
			// Parallel races and non-default modes always show the sun icon, whatever weather is
			// configured.
			if (isParallel || this.userConfig.GameMode != GameMode.DEFAULT)
			{
				weathertype = "Sun";
			}
			else
			{
				switch (this.userConfig.Weather)
				{
					// weather icon
					case (int)Weather.ICE:
						weathertype = "Ice";
						break;
					case (int)Weather.SNOW:
						weathertype = "Snow";
						break;
					default:
						weathertype = "Sun";
						break;
				}
			}
			Texture2D weather = AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/LoadingBar" + weathertype + ".png") as Texture2D;
			this.ImageWeather.SetTexture(weather);
			this.ImageWeather.Visible = !this.CanvasCancelLoading.Visible;
		}
	}

	/// <summary>
	/// Returns the track's UnityTrack name, falling back to the given name when no track matches or
	/// UnityTrack is empty.
	/// </summary>
	protected string GetTrackUnityName (string track)
	{
		XmlAppTrack a_track = State.GetManager<GameArgumentsBase>().Edition.GetTracks().Find(a => a.Name.Equals(track));
		String map = track;
		if (a_track != null && !string.IsNullOrEmpty(a_track.UnityTrack))
		{
			map = a_track.UnityTrack;
		}
		return map;
	}

	/// <summary>
	/// Diese Methode sucht nach dem Ladebildschirm für die angegebene Strecke und gibt diese zurück.
	/// </summary>
	protected virtual Texture2D LoadTrackTexture(string track)
	{
		// For example, track "A" with UnityTrack "B" loads "Gui/Textures/LoadingB.jpg".
		return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Loading" + GetTrackUnityName(track) + ".jpg") as Texture2D;
	}

	protected override void RefreshDisciplineImage()
	{
		base.RefreshDisciplineImage();
		this.ImageDiscipline.Visible = !this.CanvasCancelLoading.Visible;
	}

	/// <summary>
	/// Diese Methode bestimmt das Disziplin-Symbol anhand der derzeitigen Konfiguration.
	/// </summary>
	protected virtual void LoadDisciplineBar()
	{
		// The code builds "Gui/Textures/LoadingBar<code>.png", the same prefix as the weather
		// icons. New codes must not collide with "Sun", "Ice" or "Snow".
		string modeName;
		if (this.isParallel)
		{
			modeName = "Pa";
		}
		else
		{
			switch (this.userConfig.GameMode)
			{
				case GameMode.MINIMODE_ARCADE:
					modeName = "Ar";
					break;
				case GameMode.MINIMODE_EXTREME:
					modeName = "Ex";
					break;
				case GameMode.MINIMODE_EXTREMEICE:
					modeName = "Bi";
					break;
				case GameMode.MINIMODE_LASTDOWNSWING:
					modeName = "Ld";
					break;
				case GameMode.MINIMODE_ROWDY:
					modeName = "Fr";
					break;
				case GameMode.MINIMODE_TIMEATTACK:
					modeName = "Ta";
					break;
				default:
					modeName = "Dh";
					break;
			}
		}
		Texture2D weather = AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/LoadingBar" + modeName + ".png") as Texture2D;
		this.ImageDiscipline.SetTexture(weather);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.RootControl != null)
        {
			this.ImageDiscipline.Visible = !this.CanvasCancelLoading.Visible;
		}
		// Shifts both canvases down by the ad height once, then clears the request. With AdHeight
		// still 0 the shift is retried each frame.
		if (this.mRequestAd && this.mAdMobPluginManager != null && this.mAdMobPluginManager.Enabled && this.RootControl != null && this.mAdMobPluginManager.AdHeight > 0)
		{
			this.CanvasHint.SetY(this.CanvasHint.GetBounds().y + this.mAdMobPluginManager.AdHeight);
			this.CanvasMode.SetY(this.CanvasMode.GetBounds().y + this.mAdMobPluginManager.AdHeight);
			this.mRequestAd = false;
		}
		if (this.mShowTips)
		{
			// Uses scaled frame time. The timer resets to 0 rather than subtracting, so any
			// overshoot past 10 s is dropped.
			this.mLastHintTime += UnityEngine.Time.deltaTime;
			if (this.mLastHintTime >= HINT_DURATION)
			{
				this.mLastHintTime = 0f;
				// -1 picks a random hint. Shown hints are removed, so rotation stops once the pool
				// is used up.
				this.ShowNextHint(-1);
			}
		}
	}

	/// <summary>
	/// Ersetzt die Platzhalter im übergebenen Text um die Daten der derzeitigen Strecke.
	/// </summary>
	protected virtual String FormatHintText (String text)
	{
		// The base version returns the text unchanged.
		return text;
	}

	/// <summary>
	/// Diese Methode formatiert das übergebene Datum als Zeichenkette.
	/// </summary>
	private string FormatDate(DateTime date)
	{
		String language = State.GetManager<UserConfigManager>().Config.Language;
		String culture = State.GetManager<GameArgumentsBase>().Edition.Culture;
		System.Globalization.CultureInfo lc = CultureProvider.GetCulture(culture, language);
		// "g" is the short date plus short time pattern of the culture built from the edition
		// culture and the user language.
		return date.ToString("g", lc);
	}
	
	/// <summary>
	/// Lädt die Hinweise und weist einen zufällig aus.
	/// </summary>
	private void ShowNextHint()
	{
		if (this.TextHint == null)
		{
			return;
		}
		// Rebuilds the pool on each call. The key shown last, persisted in the user config, is
		// excluded from all three groups so it never repeats first.
		this.mHints = new List<LoadingHint>();
		// den letzten Ladehinweis speichern und wählen
		String lastLoadingHint = this.userConfig.LastLoadingHint;
		StateGameMenuTrackSelection.TrackEntry chosenTracck = State.GetManager<StateGameMenuTrackSelection>().CurrentTrack;
		int indexNewHint = -1;
		
		// Canvas "Hint"
		List<KeyValuePair<string, string>> pairs = StringTable.FindMatchingEntries("^" + this.TextHint.GetQualifiedId() + ".\\d+");
		foreach (KeyValuePair<string, string> pair in pairs)
		{
			if (lastLoadingHint == pair.Key)
			{
				continue;
			}
			LoadingHint hint = new LoadingHint(pair, false);
			this.mHints.Add(hint);
		}
		
		// Canvas "Mode"
		pairs = StringTable.FindMatchingEntries("^StateLoading." + this.userConfig.GameMode + "." + this.userConfig.RaceType);
		foreach (KeyValuePair<string, string> pair in pairs)
		{
			if (lastLoadingHint == pair.Key)
			{
				continue;
			}
			LoadingHint hint = new LoadingHint(pair, true);
			
			bool allow = true;
			
			// Prüft, ob der Modus Bonus oder NonBonus ist, bzw keines von beidem
			int lastIndex = hint.hintKey.LastIndexOf(".");
			String pairKey = hint.hintKey.Substring(lastIndex + 1, hint.hintKey.Length - lastIndex - 1);

			if (chosenTracck != null && chosenTracck.TournamentEntry != null)
			{
				if (pairKey.Equals("Bonus"))
				{
					allow = false;
				}
				
				// Der Text wird um die aktuelle Schwellzeit erweitert.
				int threshold = chosenTracck.TournamentEntry.QualificationThreshold;
				// Threshold in milliseconds becomes "m:ss.fff"; 83456 gives 83.456 s, so 1 minute
				// and "1:23.456".
				float raceCutoff = threshold / 1000f;
				int raceCutoffM = (int)(raceCutoff / 60);
				raceCutoff -= raceCutoffM * 60;
				string race = raceCutoffM + ":" + raceCutoff.ToString ("00.000");
				hint.Text = hint.Text.Replace("%time%", race); 
			}
			else if (pairKey.Equals("NonBonus"))
			{
				allow = false;
			}
			
			if (allow)
			{
				this.mHints.Add(hint);
				bool seen = this.userConfig.SeenLoadingHints.Contains(pair.Key);
				if (!seen)
				{
					// The last unseen mode hint in list order wins and is shown first instead of a
					// random one.
					indexNewHint = this.mHints.Count - 1;
				}
			}
		}
		
		// Turnierhinweise
		pairs = StringTable.FindMatchingEntries("StateLoading.TournamentHint." + this.userConfig.GameMode);
		StateGameMenuTrackSelection.TrackEntry upcomingTrack = State.GetManager<StateGameMenuTrackSelection>().FindUpcomingTrack();
		if (upcomingTrack != null && upcomingTrack.TournamentEntry != null) {
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				if (lastLoadingHint == pair.Key) {
					continue;
				}
				// LoadingHint is a struct, so Text must be edited before Add; later edits to the
				// local copy would not reach the list.
				LoadingHint hint = new LoadingHint(pair, false);
				hint.Text = hint.Text.Replace("%track%", StringTable.Translate(upcomingTrack.Name));
				hint.Text = hint.Text.Replace("%date%", this.FormatDate(upcomingTrack.TournamentEntry.LocalStartDate));
				this.mHints.Add(hint);
			}
		}
		this.ShowNextHint(indexNewHint);
	}
	
	/// <summary>
	/// Diese Methode wechselt den Hinweis. Dabei wird der mit dem übergebenen index gewählt.
	/// Andernfalls wird ein zufälliger Hinweis gewählt.
	/// </summary>
	private void ShowNextHint(int index = -1)
	{
		// With a null or empty pool nothing changes and the current caption stays.
		if (this.mHints == null || this.mHints.Count == 0)
		{
			return;
		}
		if (index < 0)
		{
			index = this.mRandom.Next(0, this.mHints.Count);
		}
		LoadingHint hint = this.mHints[index];
		this.CanvasMode.Visible = hint.isModeHint;
		this.CanvasHint.Visible = !this.CanvasMode.Visible;
		if (hint.isModeHint)
		{
			// Only mode hints are recorded as seen, which is what the unseen-first choice relies
			// on.
			if (!this.userConfig.SeenLoadingHints.Contains(hint.hintKey))
			{
				this.userConfig.SeenLoadingHints.Add(hint.hintKey);
			}
			String modeInfo = StringTable.Translate(this.userConfig.RaceType.ToString());
			StateGameMenuTrackSelection stateTrackSelection = State.GetManager<StateGameMenuTrackSelection>();
			bool isTournament = false;
			if (stateTrackSelection.CurrentTrack != null) {
				isTournament = stateTrackSelection.CurrentTrack.Setting.IsExtraTrack();
			}
			// For extra tracks or non-default modes the race type label becomes "Online", except
			// for ONLINE_SPLIT_SCREEN.
			if (isTournament || this.userConfig.GameMode != GameMode.DEFAULT)
			{
				if (this.userConfig.RaceType != (int)RaceType.ONLINE_SPLIT_SCREEN)
				{
					modeInfo = StringTable.Translate("Online");
				}
			}
			this.LabelMode.SetCaption(StringTable.Translate(this.GetModeTitle()) + " - " + modeInfo);
			this.TextMode.SetCaption(this.FormatHintText(hint.Text));
		}
		else
		{
			this.TextHint.SetCaption(this.FormatHintText(hint.Text));
		}
		// The shown key is remembered for the next load and removed so it is not repeated within
		// this load.
		this.userConfig.LastLoadingHint = this.mHints[index].hintKey;
		this.mHints.RemoveAt(index);
	}

	/// <summary>
	/// Ermittelt den derzeitigen Spielmodus.
	/// </summary>
	private string GetModeTitle()
	{
		if (isParallel)
		{
			return "ModeParallel";
		}
		switch (this.userConfig.GameMode)
		{
			case GameMode.MINIMODE_ARCADE:
				return "ModeArcade";
			case GameMode.MINIMODE_EXTREME:
				return "ModeExtreme";
			case GameMode.MINIMODE_EXTREMEICE:
				return "ModeExtremeIce";
			case GameMode.MINIMODE_LASTDOWNSWING:
				return "ModeLastDownswing";
			case GameMode.MINIMODE_ROWDY:
				return "ModeRowdy";
			case GameMode.MINIMODE_TIMEATTACK:
				return "ModeTimeAttack";
			default:
				return "ModeDefault";
		}
	}

	private struct LoadingHint
	{
		public String hintKey;
		public bool isModeHint;
		public String Text;

		public LoadingHint(KeyValuePair<String, String> pair, bool mode)
		{
			this.hintKey = pair.Key;
			this.Text = pair.Value;
			this.isModeHint = mode;
		}
	}
}
