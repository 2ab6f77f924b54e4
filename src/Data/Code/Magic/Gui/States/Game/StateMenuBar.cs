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

	/// <summary>The screen is shown: it hears the state that it came from and sets its buttons.</summary>
	public override void Enter()
	{
		base.Enter();
		EnterRace();
		OnStateEntered(PreviousState);
		OnActivated(PreviousState);
		Show(PreviousState);
		UpdateButtonVisibility();
	}

	/// <summary>The race's start screens register with the menu bar here (under this name).</summary>
	public virtual void EnterRace()
	{
	}

	protected virtual void OnStateEntered(State previous)
	{
	}

	protected virtual void OnActivated(State previous)
	{
	}

	protected virtual void Show(State previous)
	{
	}

	protected virtual void UpdateButtonVisibility()
	{
	}

	/// <summary>A child state (a sub screen, a transfer) closed: the screen is on top again (OnResume).</summary>
	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		OnResume();
		UpdateButtonVisibility();
	}

	/// <summary>A sub screen (options, avatar) opened over this one, which came from previous.</summary>
	protected virtual void OpenSubState(State previous)
	{
	}

	/// <summary>True when the screen is on top again (no sub screen open).</summary>
	protected virtual bool CanReturnFromState()
	{
		return IsActive() && !IsDisabledByModalState;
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
	/// unless the screen is blocked, it goes back (OnBackPressed, HandleBack).</summary>
	public override void HandleBackRequest(ref bool back)
	{
		base.HandleBackRequest(ref back);
		OnBackRequested(ref back);
		HandleBackKey(ref back);
		if (!back)
		{
			back = true;
			OnBackRequested();
			OnBackPressed();
			HandleBack();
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

	protected virtual void OnBackRequested()
	{
	}

	protected virtual void OnBackPressed()
	{
	}

	/// <summary>True while the screen can't go back (an ad or a transfer holds it).</summary>
	protected virtual bool IsBlocked()
	{
		return !CheckBackAvailable();
	}

	/// <summary>True when there is a screen to go back to.</summary>
	protected virtual bool CheckBackAvailable()
	{
		return PreviousState != null;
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

	/// <summary>True once an interstitial ad is ready to show over the screen.</summary>
	protected virtual bool CheckAdReady()
	{
		return false;
	}

	/// <summary>The screen's pages are laid out (screens that page through their content).</summary>
	protected virtual void LayoutPages()
	{
	}

	// --- members called by the race states ---
	// (end of race states)

	// --- members called by the menus ---
	// (end of menus)

	// --- members called by the duels ---
	/// <summary>True while the screen can't go back (the same as IsBlocked).</summary>
	protected bool IsBackDisabled()
	{
		return IsBlocked();
	}

	/// <summary>The clicked button's fade as the screen leaves (drawn only; screens with a fade animation override it).</summary>
	protected virtual void ButtonClickedFade(Button button)
	{
	}

	/// <summary>The layout is loaded: screens that show the edition's own logo set it up here.</summary>
	protected virtual void MakeForInternalLogo()
	{
	}

	/// <summary>The layout is loaded: screens set their captions that depend on the language here.</summary>
	protected virtual void SetupLocalization()
	{
	}
	// (end of duels)

	// --- members called by the economy, achievements and plug-ins ---
	// (end of economy, achievements and plug-ins)

	// --- members called by the scene ---
	// (end of scene)

	// --- members called by the application ---
	// (end of application)
}
