using System;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// A screen with the menu bar (its layout's CanvasMenuBar), which the MenuBarManager shows and hides.
/// </summary>
public class StateMenuBar : State
{
	/// <summary>
	/// Follows the menu bar: while the bar is hidden, the open user sub-menu (CanvasSubUserMenu) closes with it.
	/// </summary>
	public void UpdateSocialMenu(bool visible)
	{
		Control root = RootControl as Control;
		// Only hiding acts; showing the bar leaves the sub-menu as it was.
		if (root == null || visible)
		{
			return;
		}
		Canvas subMenu = root.GetControlById<Canvas>("CanvasSubUserMenu");
		if (subMenu != null)
		{
			subMenu.Visible = false;
		}
	}

	/// <summary>The screen is shown: the hooks of a sub screen's opening hear it with none (the result screens set their
	/// ad there) and it sets its buttons.</summary>
	public override void Enter()
	{
		base.Enter();
		EnterRace();
		OnStateEntered(null);
		OnActivated(null);
		Show(null);
	}

	/// <summary>The race's start screens register with the menu bar here (under this name).</summary>
	public virtual void EnterRace()
	{
	}

	/// <summary>The same as OpenSubState under the names that the finish, disqualified and duel finish screens call (the
	/// screen's Enter calls them with none).</summary>
	protected virtual void OnStateEntered(State subState)
	{
		if (subState != null) OpenSubState(subState);
	}

	protected virtual void OnActivated(State subState)
	{
		if (subState != null) OpenSubState(subState);
	}

	/// <summary>The duel finish screen's: one sub screen at a time (the bar's Settings over its Controls), the one open before closes.</summary>
	protected virtual void Show(State subState)
	{
		// IsBlocked is reached only when a top screen exists, and it closes that screen as a side
		// effect before the new one opens.
		if (subState != null && subState != GetTopScreenState() && (GetTopScreenState() == null || IsBlocked())) OpenSubState(subState);
	}

	/// <summary>The back button of a race's start screen: it returns from the sub screen open over it, or leaves.</summary>
	protected virtual void UpdateButtonVisibility()
	{
	}

	/// <summary>A child state (a sub screen, a transfer) closed: the screen is on top again (OnResume).</summary>
	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		OnResume();
	}

	/// <summary>A sub screen (options, avatar) opened over this one, which came from previous.</summary>
	protected virtual void OpenSubState(State previous)
	{
		if (previous != null)
		{
			AddChild(previous);
		}
	}

	/// <summary>True while a sub screen is open over the screen: the back button returns from it, the sub screen closes
	/// (else it leaves the screen).</summary>
	protected virtual bool CanReturnFromState()
	{
		State current = GetCurrentState();
		// Returns false with nothing removed when the screen is inactive, under a modal state, or
		// has no current child.
		if (!IsActive() || IsDisabledByModalState || current == null)
		{
			return false;
		}
		RemoveChild(current);
		Timer.AddAfterFrames(() => Forget(current), 0);  // made anew once its close was heard (the start menu reads its ski settings after it): opened again, it starts as a new one does
		return true;
	}

	/// <summary>A sub screen asks to be left (ReturnState, which it broadcasts; TargetState names it, or none for the
	/// one on top): the screen returns from it as from its back button.</summary>
	public override void HandleMessage(object message, ref bool handled)
	{
		base.HandleMessage(message, ref handled);
		Achievements3.ReturnState returnState = message as Achievements3.ReturnState;
		State current = GetCurrentState();
		// A null TargetState means the current child. A message aimed at another state leaves
		// handled as the base set it.
		if (returnState != null && current != null && (returnState.TargetState == null || returnState.TargetState == current))
		{
			handled = CanReturnFromState();
			if (handled)
			{
				AddOnceDelegate(ShowMainContent, false);  // the screen's content shows again, as its back button shows it
			}
		}
	}

	protected virtual void OnResume()
	{
	}

	/// <summary>The screen is left: it lets go of what it registered (ClearReferences).</summary>
	public override void OnExit()
	{
		base.OnExit();
		ExitRace();
		ClearReferences();
	}

	public virtual void ExitRace()
	{
	}

	public virtual void ClearReferences()
	{
	}

	/// <summary>The back key: a screen that takes it itself (OnBackRequested, HandleBackKey, OnKeyUp) sets back; else,
	/// unless the screen is blocked, it goes back (OnBackPressed: by default HandleBack). A screen under a modal state leaves it.</summary>
	public override void HandleBackRequest(ref bool back)
	{
		// Under a modal state the back request is left untouched.
		if (IsDisabledByModalState)
		{
			return;
		}
		foreach (ControlNode child in ChildList)
		{
			State dialog = child as State;
			// The sub screen opened by OpenAt is excluded, so a modal one in the content area does
			// not swallow back.
			if (dialog != null && dialog.IsActive() && dialog.IsModal && dialog != openedAt)
			{
				return;  // a modal dialog over the screen (the quick help) keeps the back key from it
			}
		}
		base.HandleBackRequest(ref back);
		OnBackRequested(ref back);
		HandleBackKey(ref back);
		// If no hook claimed the key, the screen claims it and runs its own back action. From here
		// back is always true.
		if (!back)
		{
			back = true;
			OnBackRequested();
		}
	}

	public virtual void OnBackRequested(ref bool back)
	{
	}

	public virtual void HandleBackKey(ref bool back)
	{
	}

	/// <summary>The menu key (a device's menu button): a screen that takes it sets handled.</summary>
	public virtual void HandleMenuKey(ref bool handled)
	{
		OnKeyDown(ref handled);
		OnKeyUp(ref handled);
	}

	public virtual void OnKeyDown(ref bool handled)
	{
	}

	public virtual void OnKeyUp(ref bool handled)
	{
	}

	/// <summary>The screen's own back action (the disqualification's, the health check's); by default OnBackPressed, or the
	/// Home of a screen that may close (CanClose: the duel's surrender result).</summary>
	protected virtual void OnBackRequested()
	{
		bool canClose = false;
		CanClose(ref canClose);
		// Home is clicked only when CanClose agreed and the layout has ButtonHome; otherwise
		// OnBackPressed runs.
		Button home = canClose && RootControl != null ? RootControl.GetControlById<Button>("ButtonHome") : null;
		if (home != null)
		{
			home.Click();  // pressed as a click presses it
			return;
		}
		OnBackPressed();
	}

	/// <summary>The screen's back action: by default it goes back (HandleBack); a screen that overrides it goes back its own way.</summary>
	protected virtual void OnBackPressed()
	{
		HandleBack();
	}

	/// <summary>True when a sub screen was open over the screen (not its HUD or messages): it closes (CanReturnFromState)
	/// and the screen (the finish and duel finish screens) shows its content again, instead of going back.</summary>
	protected virtual bool IsBlocked()
	{
		// Calling this is not side-effect free: with a top screen present, CanReturnFromState
		// removes the current child.
		return GetTopScreenState() != null && CanReturnFromState();
	}

	/// <summary>True when there is a screen to go back to; a sub screen open in the content area (OpenAt) is closed
	/// first (the screen then shows its content again).</summary>
	protected virtual bool CheckBackAvailable()
	{
		// CloseOpenedAt runs first and closes the content sub screen. PreviousState decides only
		// when none was open.
		return CloseOpenedAt() || PreviousState != null;
	}

	/// <summary>The screen goes back: by default to where it came from (GoBack).</summary>
	protected virtual void HandleBack()
	{
		GoBack();
	}

	protected virtual void GoBack()
	{
		GotoPreviousState();
	}

	/// <summary>Saves what the screen changed, then goes on with callback (screens that save to the server wait for it).</summary>
	protected virtual void SaveProfileThen(Action callback, bool playSound = true)
	{
		if (playSound)
		{
			PlayBlipSound();
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>The back key on a result screen: a screen that may close sets canClose (it then leaves).</summary>
	public virtual void CanClose(ref bool canClose)
	{
	}

	/// <summary>The same as IsBlocked under the name that the disqualified screen calls.</summary>
	protected virtual bool CheckAdReady()
	{
		return IsBlocked();
	}

	/// <summary>The screen's pages are laid out (screens that page through their content).</summary>
	protected virtual void LayoutPages()
	{
	}

	/// <summary>The screen's content (hidden while a sub screen is open over it).</summary>
	public Canvas CanvasContent;

	/// <summary>The menu bar of the screen's layout (the MenuBarManager shows and hides it).</summary>
	public Canvas CanvasMenuBar;

	/// <summary>The menu bar's back button.</summary>
	public Button ButtonBack;

	/// <summary>The menu bar's home button: back to the main menu.</summary>
	public Button ButtonHome;

	/// <summary>The menu bar's user sub menu (made by GetButtonSubMenuHandler or SetupMenuBar).</summary>
	private Networking.FadeTransition subMenuTransition;

	/// <summary>The user sub menu whose place was taken from the laid-out layout (Update(true)).</summary>
	private Networking.FadeTransition placedSubMenu;

	/// <summary>Actions that run on the next update (AddOnceDelegate).</summary>
	private readonly System.Collections.Generic.List<Action> onceDelegates = new System.Collections.Generic.List<Action>();

	/// <summary>The user sub menu of the menu bar: it closes before a button's action runs (FadeAndInvoke).</summary>
	protected Networking.FadeTransition DialogService
	{
		get { return subMenuTransition; }
	}

	/// <summary>Plays the short sound of a menu action (the scene's SoundBlip object).</summary>
	protected void PlayBlipSound()
	{
		UnityEngine.GameObject blip = UnityEngine.GameObject.Find("SoundBlip");
		// Nothing plays when the scene has no SoundBlip object or it has no audio source.
		if (blip != null && blip.audio != null)
		{
			blip.audio.PlayOneShot(blip.audio.clip);
		}
	}

	/// <summary>Sets up the menu bar of the loaded layout: home leads to the main menu, back goes back, and the user
	/// sub menu (ButtonToggleUserMenu over CanvasSubUserMenu) opens and closes; the screen's pages are laid out with the
	/// layout (LayoutPages).</summary>
	protected void SetupMenuBar()
	{
		// A LayoutCallback set earlier is kept; LayoutPages is used only when none was set.
		if (RootControl != null && RootControl.LayoutCallback == null)
		{
			RootControl.LayoutCallback = LayoutPages;
		}
		if (ButtonHome != null)
		{
			// With takeover, home runs on the next update, drops other waiting actions and blocks
			// input until it runs.
			ButtonHome.OnClick = b => AddOnceDelegate(GoHome, true);
		}
		// A back handler assigned before SetupMenuBar is kept.
		if (ButtonBack != null && ButtonBack.OnClick == null)
		{
			ButtonBack.OnClick = b => HandleBack();
		}
		Control root = RootControl;
		// Built once. A later call keeps the first transition, including one made by
		// GetButtonSubMenuHandler.
		if (subMenuTransition == null && root != null)
		{
			Button toggle = root.GetControlById<Button>("ButtonToggleUserMenu");
			Canvas subMenu = root.GetControlById<Canvas>("CanvasSubUserMenu");
			if (toggle != null && subMenu != null)
			{
				subMenuTransition = new Networking.FadeTransition(toggle, subMenu);
			}
		}
	}

	/// <summary>The home button: the screens over the main menu leave, the main menu shows its content again.</summary>
	protected virtual void GoHome()
	{
		StateGameMenuMain main = State.Get<StateGameMenuMain>();
		// On the main menu itself, home acts as back.
		if (main == this)
		{
			HandleBack();
			return;
		}
		StateMenuBar home = main;
		// Walks up to the node directly under the main menu. The one OpenAt put in main's content
		// goes through main's back; any other finishes.
		for (ControlNode node = this; node != null && node != main; node = node.Parent)
		{
			if (node.Parent == main)
			{
				if (node == home.openedAt)
				{
					home.HandleBack();  // the main menu closes its sub screen and shows its content
				}
				else
				{
					node.Finish();
				}
				return;
			}
		}
		// Reached only when this screen is not below the main menu.
		GotoPreviousState();
	}

	/// <summary>The toggle button opens and closes the sub menu canvas (the image turns with it); the menu bar's
	/// actions close it before they run.</summary>
	protected Networking.FadeTransition GetButtonSubMenuHandler(Button toggle, Canvas subMenu, Control rotated, Action onToggle, Action<float> onPosition)
	{
		subMenuTransition = new Networking.FadeTransition(toggle, subMenu, rotated, onToggle, onPosition);
		return subMenuTransition;
	}

	/// <summary>Runs action on the next update, once; takeover drops the actions waiting before it (the last
	/// choice wins; the content shown again after a sub screen closed stays) and blocks the screen's input until it ran.</summary>
	protected void AddOnceDelegate(Action action, bool takeover)
	{
		if (takeover)
		{
			// Delegates compare equal by target and method, so a queued ShowMainContent of this
			// screen survives the takeover.
			onceDelegates.RemoveAll(waiting => waiting != (Action)ShowMainContent);
			// Unblocked in UpdateOrdered when the queue runs.
			SetBlockInput(true);
		}
		onceDelegates.Add(action);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		State current = GetCurrentState();
		// Content stays hidden while the OpenAt sub screen, or a state that came from it, is
		// current.
		if (openedAt != null && current != null && (current == openedAt || current.PreviousState == openedAt) && CanvasContent != null)
		{
			CanvasContent.Visible = false;  // the sub screen came back with the screen (a race left), over its layout loaded anew
		}
		if (subMenuTransition != null)
		{
			// Update(true) runs once per transition object, and only on a frame where the root
			// reports no screen change. Replacing the transition makes it run again.
			if (placedSubMenu != subMenuTransition && !RootControl.IsScreenChanged())
			{
				placedSubMenu = subMenuTransition;
				subMenuTransition.Update(true);  // the laid-out sub menu's place and the screen's height, once
			}
			subMenuTransition.Update(false);
		}
		if (onceDelegates.Count > 0)
		{
			// Copied and cleared before running, so an action queued by an action waits for the
			// next update. Input is unblocked first, so a takeover queued there blocks again.
			Action[] run = onceDelegates.ToArray();
			onceDelegates.Clear();
			SetBlockInput(false);
			foreach (Action action in run)
			{
				action();
			}
		}
	}

	/// <summary>Opens the state of class T over this screen (a dialog, a login), unless it is open already.</summary>
	protected T InjectOverOnce<T>() where T : State
	{
		T open = GetChild<T>();
		// A child of T that is no longer active is not reused; OpenState's result is returned
		// instead.
		if (open != null && open.IsActive())
		{
			return open;
		}
		return OpenState<T>();
	}

	/// <summary>Opens the sub screen of class T in this screen's place (its content hidden); the sub screen open
	/// before it leaves.</summary>
	protected T OpenAt<T>() where T : State
	{
		T next = Get<T>();
		OpenAt(next);
		return next;
	}

	/// <summary>Opens the sub screen in this screen's content area; the sub screen open before it leaves.</summary>
	protected void OpenAt(State next)
	{
		// A copy is walked, so the loop holds even if Finish changes the child list.
		foreach (ControlNode child in ChildList.ToArray())
		{
			// Only menu-bar screens finish; other child states such as dialogs stay open.
			if (child is StateMenuBar && child != next)
			{
				child.Finish();
			}
		}
		if (CanvasContent != null)
		{
			CanvasContent.Visible = false;
		}
		openedAt = next;
		// An already running next is only marked as openedAt. A new one is added with
		// PreviousState cleared.
		if (!next.IsActive())
		{
			next.PreviousState = null;
			AddChild(next);
		}
	}

	/// <summary>The sub screen (a running child state) open over this screen, or null.</summary>
	protected State GetActiveChild()
	{
		return GetCurrentState();
	}

	/// <summary>Makes the loaded layout the screen's GUI (its controls bound to the fields of the same id).</summary>
	protected void AddElements(GuiLayout layout)
	{
		SetLayout(layout);
	}

	/// <summary>The same under the name that the mode selection calls.</summary>
	protected void Inline(Control layout)
	{
		SetLayout((GuiLayout)layout);
	}

	/// <summary>The sub screen that OpenAt opened in the content area (none when the content shows).</summary>
	private State openedAt;

	protected override bool IsOpenedAt(State state)
	{
		return state == openedAt;
	}

	/// <summary>The sub screen that OpenAt opened left (or the one it switched over to, as the mode selection
	/// switches to the track selection): the content shows again.</summary>
	public override void OnTransferCompleted(ControlNode node)
	{
		base.OnTransferCompleted(node);
		// openedAt clears only when it is inactive and the completed node is it, or came from it,
		// and is itself inactive.
		if (node != null && openedAt != null && !openedAt.IsActive() && (node == openedAt || (node is State && ((State)node).PreviousState == openedAt)) && !node.IsActive())
		{
			openedAt = null;
			AddOnceDelegate(ShowMainContent, false);  // on the next update: the press that closed the sub screen does not reach the content
		}
	}

	/// <summary>The screen shows its content again (the main menu also its bar's Exit in place of Back).</summary>
	protected virtual void ShowMainContent()
	{
		if (CanvasContent != null)
		{
			CanvasContent.Visible = true;
		}
	}

	/// <summary>The sub screen asked for over this one (the running child state), or null.</summary>
	protected State AskedForState
	{
		get { return GetActiveChild(); }
	}

	/// <summary>True while a sub screen that the menu opened covers the content: back saves the profile (its sync sends
	/// what the sub screen changed) and closes it, the content shows again.</summary>
	protected bool IsAdByMenu()
	{
		// With no running OpenAt sub screen this returns false and closes nothing. Otherwise the
		// close goes through SaveProfileThen without sound.
		if (openedAt == null || !openedAt.IsActive())
		{
			return false;
		}
		SaveProfileThen(() => CloseOpenedAt(), false);
		return true;
	}

	/// <summary>The same as InjectOverOnce under the name that the track selection calls.</summary>
	protected T CreateState<T>() where T : State { return InjectOverOnce<T>(); }

	/// <summary>The same as OpenAt under the name that the duel menu calls (its content hidden by the caller).</summary>
	public void SetClear(State state) { OpenAt(state); }

	/// <summary>The same as OpenAt under the names that the track selections call.</summary>
	protected void LoadState(State next) { OpenAt(next); }

	protected void ChangeState(State next) { OpenAt(next); }

	/// <summary>The same as GetButtonSubMenuHandler under the name that the track selection calls.</summary>
	protected Networking.FadeTransition CreateToggleUserMenu(Button toggle, Canvas subMenu, Control rotated, Action onToggle, Action<float> onPosition)
	{
		return GetButtonSubMenuHandler(toggle, subMenu, rotated, onToggle, onPosition);
	}

	/// <summary>Goes over to the screen of class T: back to it when it is open under this one (the screens over it
	/// leave), else it opens in the content area of the screen that holds this one.</summary>
	protected void OnStateChange<T>() where T : State
	{
		T target = Get<T>();
		for (ControlNode node = this; node != null; node = node.Parent)
		{
			// When target is an ancestor, finishing the child directly under it closes everything
			// above target in one step.
			if (node.Parent == target)
			{
				node.Finish();
				return;
			}
		}
		// Otherwise target opens in the parent's content area when the parent is a menu-bar
		// screen, else in this one.
		StateMenuBar holder = Parent as StateMenuBar;
		if (holder != null)
		{
			holder.OpenAt(target);
		}
		else
		{
			OpenAt(target);
		}
	}

	/// <summary>The same as InjectOverOnce and OpenAt under the names that the mode selection calls.</summary>
	protected T ChangeTo<T>() where T : State { return InjectOverOnce<T>(); }

	protected void ChangeTo(State next) { OpenAt(next); }

	/// <summary>The same as DialogService under the name that the mode selection calls.</summary>
	protected Networking.FadeTransition Fade
	{
		get { return DialogService; }
	}

	/// <summary>The same as GetButtonSubMenuHandler under the name that the mode selection calls.</summary>
	protected Networking.FadeTransition AddGestureHelper(Button toggle, Canvas subMenu, Control rotated, Action onToggle, Action<float> onPosition)
	{
		return GetButtonSubMenuHandler(toggle, subMenu, rotated, onToggle, onPosition);
	}

	/// <summary>Closes the sub screen that OpenAt opened in the content area; true if one was open.</summary>
	protected bool CloseOpenedAt()
	{
		// A finished openedAt stays in the field until OnTransferCompleted clears it; here it
		// counts as not open.
		if (openedAt == null || !openedAt.IsActive())
		{
			return false;
		}
		openedAt.Finish();
		return true;
	}

	/// <summary>True while the screen can't go back (no screen to go back to).</summary>
	protected bool IsBackDisabled()
	{
		return !CheckBackAvailable();
	}

	/// <summary>The clicked button's fade as the screen leaves (drawn only; screens with a fade animation override it).</summary>
	protected virtual void ButtonClickedFade(Button button)
	{
		PlayBlipSound();
	}

	/// <summary>The layout is loaded: screens that show the edition's own logo set it up here.</summary>
	protected virtual void MakeForInternalLogo()
	{
	}

	/// <summary>The layout is loaded: screens set their captions that depend on the language here.</summary>
	protected virtual void SetupLocalization()
	{
	}

}
