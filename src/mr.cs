/*
 * Drives the game-mode selection menu. It loads a GUI layout, picked by the edition's Facebook
 * flag, and builds one entry per mode the edition offers. It then preselects the entry whose
 * mini-mode matches the saved user config. Button clicks go through a nested ButtonHandlers object
 * that calls back into this state, usually saving the profile before changing to another state.
 * SaveProfileThen writes the selected entry into the user config as a track group plus game mode
 * before delegating, and OnTransferCompleted reacts to finished account and Facebook sub-states by
 * refreshing the profile canvases and sometimes chaining into the next sub-state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Core;
using Networking;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

public class StateGameMenuModeSelection : StateGameMenuBar
{
	public Button ButtonAchievements;
	public Button ButtonAvatar;
	public Button ButtonBack;
	public Button ButtonCredits;
	public Button ButtonEdit;
	/// <summary>
	/// ButtonFbConnect and ButtonFbInvite may be absent from the loaded layout, and the code
	/// touches them only when both are non-null.
	/// </summary>
	[OptionalField] public Button ButtonFbConnect;
	[OptionalField] public Button ButtonFbInvite;
	public Button ButtonLogin;
	public Button ButtonLogout;
	public Button ButtonSettings;
	public Button ButtonToggleUserMenu;
	public Button ButtonTracks;
	public Canvas CanvasLoggedIn;
	public Canvas CanvasLoggedOut;
	public Canvas CanvasSubUserMenu;
	public Image ImageUserUp;
	public Label LabelUsername;
	public Text TextInfo;
	/// <summary>
	/// Fade for the user sub-menu, created in OnLateEnable; the edit, logout and Facebook handlers
	/// run through it before navigating.
	/// </summary>
	protected FadeTransition UserMenuToggle;
	/// <summary>
	/// Entry currently shown; SaveProfileThen reads its ModeId and MiniMode, so it must be set
	/// before any save.
	/// </summary>
	protected StateGameMenuModeSelection.GameModeEntry SelectedEntry;
	protected XmlGameEdition Edition;
	protected List<GameModeEntry> ModeEntries;

	protected override void GoBack()
	{
		// When IsAdByMenu is true, back only re-shows the content canvas that settings, avatar and
		// achievements hide, instead of leaving the screen.
		if (this.IsAdByMenu())
		{
			CanvasContent.Visible = true;
			return;
		}

		this.SaveProfileThen(new Action(this.CbExitToSplash));
	}

	protected override void SaveProfileThen(Action n, bool o = true)
	{
		var userConfig = (State.Current<UserConfigManager>().Config as XmlGameUserConfig);
		if (userConfig == null)
		{
			Global.Fail("XmlGameUserConfig is null");
			return;
		}

		// MINIMODE is the track group for every mini-mode entry; only PARALLEL and DEFAULT replace
		// it below.
		userConfig.TrackGroup = TrackGroup.MINIMODE;
		// PARALLEL and DEFAULT both store GameMode.DEFAULT, so only the track group tells them
		// apart: PARALLEL gives MINIMODE_PARALLEL, DEFAULT gives BONUS_DOWNHILL.
		if (this.SelectedEntry.ModeId == StateGameMenuModeSelection.Mode.PARALLEL)
		{
			userConfig.TrackGroup = TrackGroup.MINIMODE_PARALLEL;
			userConfig.SelectedMiniMode = Magic.Game.Common.User.GameMode.DEFAULT;
			userConfig.GameMode = userConfig.SelectedMiniMode;
		}
		else
		{
			if (this.SelectedEntry.ModeId == StateGameMenuModeSelection.Mode.DEFAULT)
			{
				userConfig.TrackGroup = TrackGroup.BONUS_DOWNHILL;
				userConfig.SelectedMiniMode = Magic.Game.Common.User.GameMode.DEFAULT;
				userConfig.GameMode = userConfig.SelectedMiniMode;
			}
			else
			{
				// Mini-mode entries copy the MiniMode their constructor derived through
				// ToGameMode.
				userConfig.SelectedMiniMode = this.SelectedEntry.MiniMode;
				userConfig.GameMode = userConfig.SelectedMiniMode;
			}
		}
		// The config is saved before the base class runs the continuation n.
		State.Current<UserConfigManager>().Save();
		base.SaveProfileThen(n, o);
	}

	public override void OnTransferCompleted(ControlNode n)
	{
		if (n is StateNetworkTransfer)
		{
			var networkTransfer = (n as StateNetworkTransfer);
			if (networkTransfer != null)
			{
				// Network transfers are only forwarded to the achievement manager, then fall
				// through to the base call.
				State.Current<AchievementManager>().OnNetworkTransferComplete(networkTransfer);
			}
		}
		else
		{
			if (this.IsAccountFlow(n))
			{
				this.RefreshProfileState();
				// Follows IsFlowComplete: when it is false, reloads achievements if that screen is
				// active and, after a register flow, continues into Facebook connect.
				if (!this.IsFlowComplete(n))
				{
					if (this.GetActiveChild() is StateGameAchievements)
					{
						State.Current<StateGameAchievements>().Reload();
					}
					if (n is StateMenuRegister)
					{
						this.ChangeTo<StateMenuFbConnect>();
					}
				}
			}
			else
			{
				// After Facebook connect the profile state is refreshed either way, but the invite
				// screen opens only on success.
				if (n is StateMenuFbConnect)
				{
					this.RefreshProfileState();
					if ((n as StateMenuFbConnect).WasSuccess)
					{
						this.ChangeTo<StateMenuFbInvite>();
					}
				}
			}
		}
		base.OnTransferCompleted(n);
	}

	public override void OnStateExit()
	{
		// Saves the user config and hands the menu bar back through ShowLast, pairing with the
		// Register call in OnLateEnable.
		State.Current<UserConfigManager>().Save();
		State.Current<MenuBarManager>().ShowLast(this);
		base.OnStateExit();
	}

	public override void OnDataChanged(object n, ref bool o)
	{
		// Both profile refreshes and locale changes update the username label and the
		// logged-in/out canvases.
		if (n is ProfileManager.ProfileRefreshArgs || n is CultureProvider.LocaleTag)
		{
			this.RefreshProfileState();
		}
		if (n is CultureProvider.LocaleTag)
		{
			// Each entry label is retranslated with the key "StateMenuModeSelection." plus the
			// enum name, e.g. "StateMenuModeSelection.MINIMODE_ROWDY"; reselecting the current
			// entry then rebuilds the info text in the new locale.
			foreach (GameModeEntry m in this.ModeEntries)
			{
				m.Label.SetCaption(StringTable.Translate(new StringBuilder().Append("StateMenuModeSelection.").Append(m.ModeId).ToString()));
			}
			this.SelectEntry(this.SelectedEntry);
		}
		base.OnDataChanged(n, ref o);
	}

	protected override void OnLateEnable()
	{
		// The handlers object gets Owner here but UserConfig only after CreateEntries, and
		// MatchesSelected is used only after that assignment.
		StateGameMenuModeSelection.ButtonHandlers v = new StateGameMenuModeSelection.ButtonHandlers();
		v.Owner = this;
		base.OnLateEnable();
		Edition = (XmlGameEdition) State.Current<GameArgumentsBase>().Edition;
		// The edition's Facebook flag picks the string handed to LoadGui together with the layout
		// name.
		var fbEditionSuffix = Edition.IsFacebookEnabled() ? "facebook" : "non-facebook";

		Inline(GuiReader.LoadGui(this, "StateMenuModeSelection", new List<string>{fbEditionSuffix}));

		RootControl.LayoutCallback = new Action(this.CbExitToTracks);
		State.Current<MenuBarManager>().Register(this);
		this.RefreshProfileState();

		this.UserMenuToggle = this.AddGestureHelper(this.ButtonToggleUserMenu, this.CanvasSubUserMenu, this.ImageUserUp, null, null);
		// The avatar button is hidden when the edition lacks dress customization; its click
		// handler is still attached below.
		if (!Edition.DressCustomization)
		{
			ButtonAvatar.Visible = false;
		}

		ButtonTracks.OnClick = new Action<Button>(v.OnTracks);
		ButtonSettings.OnClick = new Action<Button>(v.OnSettings);
		ButtonCredits.OnClick = new Action<Button>(v.OnCredits);
		ButtonEdit.OnClick = new Action<Button>(v.OnEdit);
		ButtonLogout.OnClick = new Action<Button>(v.OnLogout);
		ButtonBack.OnClick = new Action<Button>(v.OnBack);
		ButtonLogin.OnClick = new Action<Button>(v.OnLogin);
		ButtonAvatar.OnClick = new Action<Button>(v.OnAvatar);
		ButtonAchievements.OnClick = new Action<Button>(v.OnAchievements);
		// Facebook handlers are attached only when both buttons exist in the layout.
		if (ButtonFbConnect != null && ButtonFbInvite != null)
		{
			ButtonFbConnect.OnClick = new Action<Button>(v.OnFbConnect);
			ButtonFbInvite.OnClick = new Action<Button>(v.OnFbInvite);
		}
		this.CreateEntries();

		v.UserConfig = (State.Current<UserConfigManager>().Config as XmlGameUserConfig);
		if (v.UserConfig == null)
		{
			Global.Fail("XmlGameUserConfig is null");
			return;
		}

		// Find returns the first entry whose MiniMode equals the saved SelectedMiniMode. If the
		// edition offers both PARALLEL and DEFAULT, both map to GameMode.DEFAULT, so whichever the
		// edition lists first wins.
		this.SelectedEntry = ModeEntries.Find(v.MatchesSelected);
		this.SelectEntry(this.SelectedEntry);
		this.RefreshProfileState();
	}

	protected virtual bool IsAccountFlow(ControlNode n)
	{
		// These sub-states are treated as account flows by OnTransferCompleted.
		return (n is StateMenuSignup || n is StateMenuLogin || n is StateMenuRegister || n is StateMenuProfileDelete);
	}

	/// <summary>
	/// Mini-modes map one to one. Any other value falls back to PARALLEL when o is true and to
	/// DEFAULT otherwise, e.g. ToMode(GameMode.DEFAULT, true) gives PARALLEL.
	/// </summary>
	public static StateGameMenuModeSelection.Mode ToMode(Magic.Game.Common.User.GameMode n, bool o = false)
	{
		switch (n)
		{
			case Magic.Game.Common.User.GameMode.MINIMODE_ARCADE:
				return StateGameMenuModeSelection.Mode.MINIMODE_ARCADE;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREME:
				return StateGameMenuModeSelection.Mode.MINIMODE_EXTREME;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE:
				return StateGameMenuModeSelection.Mode.MINIMODE_EXTREMEICE;
			case Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING:
				return StateGameMenuModeSelection.Mode.MINIMODE_LASTDOWNSWING;
			case Magic.Game.Common.User.GameMode.MINIMODE_ROWDY:
				return StateGameMenuModeSelection.Mode.MINIMODE_ROWDY;
			case Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK:
				return StateGameMenuModeSelection.Mode.MINIMODE_TIMEATTACK;
		}

		return o ? StateGameMenuModeSelection.Mode.PARALLEL : StateGameMenuModeSelection.Mode.DEFAULT;
	}

	protected virtual void CreateEntries()
	{
		// The list is rebuilt on each call, in the edition's order. Each canvas is looked up by
		// "Canvas" plus the enum name, e.g. "CanvasMINIMODE_ARCADE".
		ModeEntries = new List<GameModeEntry>();
		foreach (StateGameMenuModeSelection.Mode aMode in Edition.GetModeSelectionModes())
		{
			ModeEntries.Add(new GameModeEntry(aMode, RootControl.GetControlById<Canvas>("Canvas" + aMode)));
		}
	}

	/// <summary>
	/// Inverse of ToMode for the six mini-modes; PARALLEL and DEFAULT both become GameMode.DEFAULT,
	/// so only ToMode's o argument can restore the difference.
	/// </summary>
	public static Magic.Game.Common.User.GameMode ToGameMode(StateGameMenuModeSelection.Mode n)
	{
		switch (n)
		{
			case StateGameMenuModeSelection.Mode.MINIMODE_ARCADE:
				return Magic.Game.Common.User.GameMode.MINIMODE_ARCADE;
			case StateGameMenuModeSelection.Mode.MINIMODE_EXTREME:
				return Magic.Game.Common.User.GameMode.MINIMODE_EXTREME;
			case StateGameMenuModeSelection.Mode.MINIMODE_EXTREMEICE:
				return Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE;
			case StateGameMenuModeSelection.Mode.MINIMODE_LASTDOWNSWING:
				return Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING;
			case StateGameMenuModeSelection.Mode.MINIMODE_ROWDY:
				return Magic.Game.Common.User.GameMode.MINIMODE_ROWDY;
			case StateGameMenuModeSelection.Mode.MINIMODE_TIMEATTACK:
				return Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK;
		}

		return Magic.Game.Common.User.GameMode.DEFAULT;
	}

	/// <summary>
	/// Hook for subclasses to rewrite the translated info text; it does nothing here.
	/// </summary>
	protected virtual void FormatInfoText(ref string n)
	{
	}

	protected virtual void SelectEntry(StateGameMenuModeSelection.GameModeEntry n)
	{
		this.SelectedEntry = n;
		// The info text key is TextInfo's qualified id, a dot, then the mode's enum name.
		var text = StringTable.Translate(this.TextInfo.GetQualifiedId() + "." + this.SelectedEntry.ModeId);
		this.FormatInfoText(ref text);
		this.TextInfo.SetCaption(text);
	}

	/// <summary>
	/// Returns HadError for login and register, Cancelled for profile delete, and true for any
	/// other node.
	/// </summary>
	protected virtual bool IsFlowComplete(ControlNode n)
	{
		var stateMenuLogin = n as StateMenuLogin;
		if (stateMenuLogin != null)
		{
			return stateMenuLogin.HadError;
		}

		var stateMenuRegister = n as StateMenuRegister;
		if (stateMenuRegister != null)
		{
			return stateMenuRegister.HadError;
		}

		var stateMenuProfileDelete = n as StateMenuProfileDelete;
		if (stateMenuProfileDelete != null)
		{
			return stateMenuProfileDelete.Cancelled;
		}

		return true;
	}

	protected virtual void RefreshProfileState()
	{
		var currentProfile = State.Current<ProfileManager>().CurrentProfile;
		// Any profile other than the default one counts as logged in.
		var flag = !currentProfile.IsDefaultProfile;
		CanvasLoggedIn.Visible = flag;
		CanvasLoggedOut.Visible = !flag;
		// A logged-in player's nickname is shown as is. The default profile's nickname is used as
		// a translation key, falling back to itself when no translation exists.
		LabelUsername.SetCaption(flag ? currentProfile.Player.Nickname : StringTable.TranslateWithFallback(currentProfile.Player.Nickname, currentProfile.Player.Nickname));

		if (this.ButtonFbConnect != null && this.ButtonFbInvite != null)
		{
			// Connect is shown only while the profile has no SocialId, and invite is shown exactly
			// when connect is hidden.
			this.ButtonFbConnect.Visible = string.IsNullOrEmpty(State.Current<ProfileManager>().CurrentProfile.Player.SocialId);
			this.ButtonFbInvite.Visible = !this.ButtonFbConnect.Visible;
		}
	}

	private void CbExitToTracks()
	{
		this.SwitchTo<StateGameMenuTrackSelection>();
	}

	/// <summary>
	/// Settings and avatar hide the content and turn off camera ads before changing state.
	/// Achievements only hides the content, and credits saves first, then switches. Any other
	/// button is ignored.
	/// </summary>
	protected virtual void OnButtonClicked(Button n)
	{
		if (n == this.ButtonCredits)
		{
			this.SaveProfileThen(new Action(this.CbExitToCredits), true);
		}
		else if (n == this.ButtonSettings)
		{
			CanvasContent.Visible = false;
			State.Current<ModeGameMenu>().EnabledCameraAds = false;
			this.ChangeTo(State.Current<StateGameOptions>());
		}
		else if (n == this.ButtonAvatar)
		{
			CanvasContent.Visible = false;
			State.Current<ModeGameMenu>().EnabledCameraAds = false;
			this.ChangeTo(State.Current<StateGameAvatar>());
		}
		else if (n == this.ButtonAchievements)
		{
			CanvasContent.Visible = false;
			this.ChangeTo(State.Current<StateGameAchievements>());
		}
	}

	private void CbExitToSplash()
	{
		this.SwitchTo<StateGameMenuMain>();
	}

	private void CbExitToCredits()
	{
		this.SwitchTo<StateMenuCredits>();
	}

	/// <summary>
	/// Pairs a menu mode with its canvas, the first label inside that canvas, and the game mode
	/// from ToGameMode.
	/// </summary>
	protected class GameModeEntry
	{
		public Canvas Canvas;
		public Label Label;
		public StateGameMenuModeSelection.Mode ModeId;
		public Magic.Game.Common.User.GameMode MiniMode;

		public GameModeEntry(StateGameMenuModeSelection.Mode n, Canvas o)
		{
			Canvas = o;
			ModeId = n;
			MiniMode = StateGameMenuModeSelection.ToGameMode(ModeId);
			// The canvas may be missing from the layout, and Label then stays null.
			if (Canvas != null)
			{
				Label = o.GetAllControlsByType<Label>().FirstOrDefault();
			}
		}
	}

	/// <summary>
	/// Click targets bound in OnLateEnable. Most either fade and call back into Owner, or save the
	/// profile with false as the second argument and then change state.
	/// </summary>
	private sealed class ButtonHandlers
	{
		internal XmlGameUserConfig UserConfig;
		internal StateGameMenuModeSelection Owner;

		internal void OnTracks(Button n)
		{
			Owner.SaveProfileThen(new Action(Owner.CbExitToTracks), true);
		}

		internal void OnSettings(Button n)
		{
			Owner.Fade.FadeAndInvoke(Owner, () => Owner.OnButtonClicked(n));
		}

		internal void OnCredits(Button n)
		{
			Owner.Fade.FadeAndInvoke(Owner, () => Owner.OnButtonClicked(n));
		}

		internal void OnEdit(Button n)
		{
			// The login state's EditData flag is set before the fade and save that lead to it.
			State.Current<StateMenuLogin>().EditData = true;
			Owner.UserMenuToggle.FadeAndInvoke(Owner, new Action(this.NavigateToLogin));
		}

		internal void OnLogout(Button n)
		{
			Owner.UserMenuToggle.FadeAndInvoke(Owner, new Action(this.NavigateToProfileDelete));
		}

		internal void OnBack(Button n)
		{
			Owner.GoBack();
		}

		internal void OnLogin(Button n)
		{
			// The login button leads to signup; the login state is reached only through the edit
			// button.
			Owner.SaveProfileThen(new Action(this.OpenSignup), false);
		}

		internal void OnAvatar(Button n)
		{
			Owner.OnButtonClicked(n);
		}

		internal void OnAchievements(Button n)
		{
			Owner.OnButtonClicked(n);
		}

		internal void OnFbConnect(Button n)
		{
			Owner.UserMenuToggle.FadeAndInvoke(Owner, new Action(this.NavigateToFbConnect));
		}

		internal void OnFbInvite(Button n)
		{
			Owner.UserMenuToggle.FadeAndInvoke(Owner, new Action(this.NavigateToFbInvite));
		}

		internal bool MatchesSelected(StateGameMenuModeSelection.GameModeEntry n)
		{
			// Compares against the UserConfig assigned in OnLateEnable before the Find call.
			return n.MiniMode == UserConfig.SelectedMiniMode;
		}

		internal void NavigateToLogin()
		{
			Owner.SaveProfileThen(new Action(this.OpenLogin), false);
		}

		internal void NavigateToProfileDelete()
		{
			Owner.SaveProfileThen(new Action(this.OpenProfileDelete), false);
		}

		internal void OpenSignup()
		{
			Owner.ChangeTo<StateMenuSignup>();
		}

		internal void NavigateToFbConnect()
		{
			Owner.SaveProfileThen(new Action(this.OpenFbConnect), false);
		}

		internal void NavigateToFbInvite()
		{
			Owner.SaveProfileThen(new Action(this.OpenFbInvite), false);
		}

		internal void OpenLogin()
		{
			Owner.ChangeTo<StateMenuLogin>();
		}

		internal void OpenProfileDelete()
		{
			Owner.ChangeTo<StateMenuProfileDelete>();
		}

		internal void OpenFbConnect()
		{
			Owner.ChangeTo<StateMenuFbConnect>();
		}

		internal void OpenFbInvite()
		{
			Owner.ChangeTo<StateMenuFbInvite>();
		}
	}

	[ObfuscatorSkipType]
	public enum Mode
	{
		/// <summary>
		/// DEFAULT and PARALLEL have no mini-mode counterpart; the remaining six mirror GameMode
		/// values in ToMode and ToGameMode.
		/// </summary>
		DEFAULT = 0,
		PARALLEL = 1,
		MINIMODE_ROWDY = 2,
		MINIMODE_EXTREMEICE = 3,
		MINIMODE_TIMEATTACK = 4,
		MINIMODE_LASTDOWNSWING = 5,
		MINIMODE_ARCADE = 6,
		MINIMODE_EXTREME = 7,
	}
}
