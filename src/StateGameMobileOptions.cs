/*
 * Options screen that edits the loaded user config in place: language cycling, music and ambience
 * toggles, vibration, a graphics effects toggle that low quality settings hide, and a config reset
 * shown only with the debug tools flag. OnEnter caches the config and language list, decides the
 * graphics default, loads the layout, wraps the canvases in toggle buttons and syncs them through
 * UpdateGui. Sound changes reach the sound manager at once, while the config is written to storage
 * by SaveConfig and ClearConfig.
 */
using Client;
using System;
using System.Collections.Generic;

using App.Core;
using AppConfig;
using Networking;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

/// <summary>
/// State to open the options screen.
/// </summary>
public class StateGameMobileOptions : StateGameOptions {

	#region Member Variables

    /// <inheritdoc />
    public Button ButtonClearConfig;

    /// <inheritdoc />
	public Button ButtonLanguage;

    /// <inheritdoc />
	public Magic.Gui.Unity.Controls.Canvas CanvasMusic;

    /// <inheritdoc />
	public Magic.Gui.Unity.Controls.Canvas CanvasSound;

    /// <inheritdoc />
	public Magic.Gui.Unity.Controls.Canvas CanvasVibration;

	public Magic.Gui.Unity.Controls.Canvas CanvasGraphicsFx;

    /// <inheritdoc />
	public Label LabelLanguageValue;

	/// <summary>
	/// Toggle wrappers around the canvases, created in OnEnter; the graphics one stays null when
	/// its canvas is hidden.
	/// </summary>
	private ToggleButton m_CheckMusic;
	private ToggleButton m_CheckSound;
	private ToggleButton m_CheckVibration;
	private ToggleButton m_CheckGraphicsFx;

	private XmlGameUserConfig m_UserConfig;
	private String[] m_Languages;
	/// <summary>
	/// Position of the current language in m_Languages, kept in step by UpdateGui.
	/// </summary>
	private int m_LCurrentIndex;
	/// <summary>
	/// True when the graphics effects option is forced off and its toggle hidden.
	/// </summary>
	private bool m_CheckGraphicsFxInitState;

	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="T:StateGameMobileOptions"/>
	/// class.
	/// </summary>
	public StateGameMobileOptions() {
	}
	
	#endregion

		#region Methods

    /// <inheritdoc />
	public override void SaveConfig() {
		State.Store<UserConfigManager>().Save();
        base.SaveConfig();
    }

    /// <inheritdoc />
	public override void OnEnter() {
        base.OnEnter();

		// Config and language list must be read before EvaluateDefaultValues, which writes to the
		// config.
		this.m_UserConfig = (XmlGameUserConfig) State.Store<UserConfigManager>().Config;		
		this.m_Languages = State.Store<GameArgumentsBase>().Edition.Languages;		
		
		this.EvaluateDefaultValues();
		
        // The layout is loaded before the buttons and canvases below are wired.
        this.PopulateContentAndComps((GuiLayout) GuiReader.LoadGui(this, "StateGameOptions", null));	
	
    	this.ButtonLanguage.OnClick = this.OnBtnLanguage;
		this.m_CheckVibration = new ToggleButton(this.CanvasVibration, this.OnCheckVibrate);
		this.m_CheckMusic = new ToggleButton(this.CanvasMusic, this.OnCheckMusic);
		this.m_CheckSound = new ToggleButton(this.CanvasSound, this.OnCheckSound);
		this.CanvasGraphicsFx.Visible = !this.m_CheckGraphicsFxInitState;
        if (this.CanvasGraphicsFx.Visible) {
            this.m_CheckGraphicsFx = new ToggleButton(this.CanvasGraphicsFx, this.OnCheckGraphicsFx);
        }

        if (Global.IsRuntimeFlagEnabled(FeatureFlags.DebugTools)) {
		    this.ButtonClearConfig.Visible = true;
		    this.ButtonClearConfig.OnClick = this.OnBtnClearConfig;
		}

		// Sets every toggle and the language caption from the config.
		this.UpdateGui();
	}

	/// <summary>
	/// determins wheither to set the GraphicsFx checkbox un/available
	/// </summary>
	private void EvaluateDefaultValues() {
		var q = (int)ModeGameRace.GameQuality.NORMAL;
		this.m_CheckGraphicsFxInitState = false;
		var useLowMaterial = -1;
		
		var magicGame = MagicGame.Quality;
		if( magicGame is XmlGameQuality) {
			q = ((XmlGameQuality)magicGame).Level;
			useLowMaterial = ((XmlGameQuality)magicGame).UseLowMaterial;
		}
		
		// A quality level of 1 or less hides the option; when the quality object is not an
		// XmlGameQuality, the NORMAL value decides.
		if(q <= 1) {
			this.m_CheckGraphicsFxInitState = true;
		}
	    
		// A UseLowMaterial of 0 or 1 overrides the level rule: level 1 with UseLowMaterial 0 ends
		// with the option shown, any level with UseLowMaterial 1 ends with it hidden.
		if (useLowMaterial > -1) {
            this.m_CheckGraphicsFxInitState = useLowMaterial == 1;
        }

		if (this.m_CheckGraphicsFxInitState) {
			// A hidden option also turns the stored effects setting off.
			this.m_UserConfig.GraphicsFx = false;
		}
	}


	/// <summary>
	/// Switches the language to the next available option.
	/// </summary>
	private void SwitchLanguage() {
		
		// Cycles through the list and wraps around, e.g. with three languages index 2 goes to 0;
		// the list must not be empty.
		this.m_LCurrentIndex = (this.m_LCurrentIndex + 1) % this.m_Languages.Length;
		this.m_UserConfig.Language = this.m_Languages[this.m_LCurrentIndex];
		
		//- APPLY Language change to running app.
		State.Store<MagicGame>().ShowDebugPanel();
		
		// The new locale is broadcast to the control tree, and the network protocol locale follows
		// only when a protocol exists.
		ControlNode.Broadcast(new CultureProvider.LocaleTag(), true);
		if (State.Store<StateNetworkTransfer>().Protocol != null) {
			State.Store<StateNetworkTransfer>().Protocol.Locale = this.m_UserConfig.Language;
			
		}
		
		this.UpdateGui();
	}

	/// <summary>
	/// Toggles the music sound group.
	/// </summary>
	private void SwitchMusic() {
		SoundGroupManager.SoundGroup soundGroup = SoundGroupManager.SoundGroup.MUSIC;
		bool isOn = !this.IsSoundGroupOn(soundGroup);
		this.SetSoundGroupValues(soundGroup, isOn);
	}

	/// <summary>
	/// Toggles the ambience sound group.
	/// </summary>
	private void SwitchSound() {
		SoundGroupManager.SoundGroup soundGroup = SoundGroupManager.SoundGroup.AMBIENCE;
		bool isOn = !this.IsSoundGroupOn(soundGroup);
		this.SetSoundGroupValues(soundGroup, isOn);
	}

	/// <summary>
	/// Clears all the config.
	/// </summary>
	private void ClearConfig() {
        // Resets only these fields and saves at once; sound, vibration, graphics and language
        // settings keep their values.
        this.m_UserConfig.UiHints = new List<UiHintPair>();
		this.m_UserConfig.AcceptedLicense = false;
		this.m_UserConfig.LastActivatedTrack = string.Empty;
		this.m_UserConfig.LocationChosen = false;
		this.m_UserConfig.MainMenuVisits = -1;
		this.m_UserConfig.SeenLoadingHints = new List<string>();
		this.m_UserConfig.ShowControlHint = true;
		
		State.Store<UserConfigManager>().Save();
		
		// After saving, a missing config is only logged.
		if (State.Store<UserConfigManager>().Config == null) {
			Global.LogError("empty config", null);
		}
	}

	/// <summary>
	/// Evaluate the status of a given sound group.
	/// </summary>
	/// <returns>True if its on.</returns>
	/// <param name="soundGroup">The sound group.</param>
	private Boolean IsSoundGroupOn(SoundGroupManager.SoundGroup soundGroup) {

        SoundGroupPair sgp = this.m_UserConfig.SoundVolumes.Find(delegate(SoundGroupPair g) {
			// Entries are matched by the enum name as a string.
			return g.Id == soundGroup.ToString();
		});
        // A missing entry counts as on, and only a value of exactly 1 counts as on, so a stored
        // 0.5 reads as off.
        return sgp != null ? sgp.Value == 1f : true;
	}

	/// <summary>
	/// Updates the GUI.
	/// </summary>
	private void UpdateGui() {

		for (int i = 0; i < this.m_Languages.Length; i++) {		
        	// If the stored language is not in the list, the index keeps its previous value.
        	if (this.m_UserConfig.Language == this.m_Languages[i]) {
				this.m_LCurrentIndex = i;
				break;
			}
		}

		this.m_CheckVibration.SetOn(this.m_UserConfig.Vibration);
		this.m_CheckMusic.SetOn(this.IsSoundGroupOn(SoundGroupManager.SoundGroup.MUSIC));
		this.m_CheckSound.SetOn(this.IsSoundGroupOn(SoundGroupManager.SoundGroup.AMBIENCE));
        // Null when EvaluateDefaultValues hid the graphics canvas.
        if(this.m_CheckGraphicsFx != null) {
            this.m_CheckGraphicsFx.SetOn (this.m_UserConfig.GraphicsFx);
        }

		
		this.LabelLanguageValue.SetCaption(StringTable.Translate("Lang-" + this.m_UserConfig.Language));
	}

	/// <summary>
	/// Sets the sound group status to reflect the chosen value.
	/// </summary>
	/// <param name="soundGroup">Sound group.</param>
	/// <param name="isActive">If set to <c>true</c> is active.</param>
	private void SetSoundGroupValues(SoundGroupManager.SoundGroup soundGroup, bool isActive) {

		SoundGroupPair sgp = this.m_UserConfig.SoundVolumes.Find(delegate(SoundGroupPair g) {
			return g.Id == soundGroup.ToString();
		});
        float value = isActive ? 1f : 0f;
		if (sgp != null) {
			sgp.Value = value;
		} else {
			// The first toggle of a group creates its entry with the enum name as id.
			this.m_UserConfig.SoundVolumes.Add(new SoundGroupPair { Id = soundGroup.ToString(), Value = value });
		}

		// The volume takes effect at once; the config is only persisted when it is saved.
		State.Store<SoundGroupManager>().ApplyVolume(soundGroup, value);
	}

	#endregion

	#region Event Handlers

	private void OnBtnLanguage(Magic.Gui.Unity.Controls.Button comp) {
		this.SwitchLanguage();
	}

	private void OnCheckVibrate() {
		// Vibration and graphics effects only flip the config flag; nothing in this class applies
		// them further.
		this.m_UserConfig.Vibration = !this.m_UserConfig.Vibration;
	}

	private void OnCheckMusic() {
		this.SwitchMusic();
	}

	private void OnCheckSound() {
		this.SwitchSound();
	}

	private void OnCheckGraphicsFx() {
        this.m_UserConfig.GraphicsFx = !this.m_UserConfig.GraphicsFx;
	}

	private void OnBtnClearConfig(Magic.Gui.Unity.Controls.Button comp) {
		this.ClearConfig();
	}

	#endregion
}
