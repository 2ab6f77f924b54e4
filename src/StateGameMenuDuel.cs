/*
 * Duel menu that sends a public or friend duel choice through an online check before opening the
 * matching duel screen. Clicking either button, or a pending NextDuelInfo on enable, stores the
 * chosen button and adds StateMenuOnline. When that finishes with a valid online profile,
 * StateGameMenuUpdateDuelTracks is added, and when that finishes the stored button picks the
 * screen. The invitations badge mirrors the friend duel state's NewChallenges count.
 */
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using App.Core;
using Magic.Gui.Unity.Reader;

public class StateGameMenuDuel : StateGameMenuBar
{
	public Button ButtonBack;

	public Button ButtonFriendDuel;

	public Button ButtonPublicDuel;

	public Canvas CanvasInvitations;

	public Label LabelInvitations;

	/// <summary>
	/// When set before enabling, its Race makes OnLateEnable start the public or friend route at
	/// once; a null value or any other race opens nothing.
	/// </summary>
	public DuelInfo NextDuelInfo;

	/// <summary>
	/// Button chosen in CheckDuelInfo, read back in SwitchButton once both child states have
	/// completed.
	/// </summary>
	private Button m_selectedButton;

	protected override void OnBackPressed()
	{
		// When the base allows going back, the hidden content is shown again with a fresh badge
		// count; otherwise the state leaves for the main menu.
		if (CheckBackAvailable())
		{
			CanvasContent.Visible = true;
		}
		else
		{
			Set<StateGameMenuMain>();
		}
	}

	public override void OnTransferCompleted(ControlNode n)
	{
		base.OnTransferCompleted(n);
		if (n is StateMenuOnline)
		{
			StateMenuOnline stateMenuOnline = n as StateMenuOnline;
			if (stateMenuOnline.HasValidOnlineProfile)
			{
				Add<StateGameMenuUpdateDuelTracks>();
			}
		}
		else if (n is StateGameMenuUpdateDuelTracks)
		{
			SwitchButton(m_selectedButton);
		}
	}

	public override void OnHide()
	{
		State.Get<MenuBarManager>().ShowLast(this);
		base.OnHide();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		State.Get<MenuBarManager>().Register(this);
		Add(GuiReader.LoadGui(this, "StateGameMenuDuel", null));
		CanvasInvitations.Visible = false;
		ButtonPublicDuel.OnClick = OnClickButtonPublicDuel;
		ButtonFriendDuel.OnClick = OnClickButtonFriendDuel;
		ButtonBack.OnClick = OnClickButtonBack;
		UpdateInvitations();
		if (TryOpenNextDuel())
		{
			return;
		}
	}

	private void UpdateInvitations()
	{
		int newChallenges = State.Get<StateGameMenuFriendDuel>().NewChallenges;
		CanvasInvitations.Visible = (newChallenges > 0);
		// Counts above 99 are capped, so 150 shows "99+" and 7 shows "7"; the badge is hidden at
		// zero.
		LabelInvitations.SetCaption(string.Empty + ((newChallenges > 99) ? "99+" : newChallenges.ToString()));
	}

	protected bool TryOpenNextDuel()
	{
		if (NextDuelInfo != null)
		{
			if (NextDuelInfo.Race == RaceType.DUEL_PUBLIC)
			{
				CheckDuelInfo(ButtonPublicDuel);
				return true;
			}
			if (NextDuelInfo.Race == RaceType.DUEL_FRIEND)
			{
				CheckDuelInfo(ButtonFriendDuel);
				return true;
			}
		}
		return false;
	}

	private void CheckDuelInfo(Button b)
	{
		m_selectedButton = b;
		Add<StateMenuOnline>();
	}

	protected override bool CheckBackAvailable()
	{
		bool flag = base.CheckBackAvailable();
		if (flag)
		{
			UpdateInvitations();
		}
		return flag;
	}

	private void SwitchButton(Button b)
	{
		// Content stays hidden while the duel screen is shown; OnBackPressed makes it visible
		// again.
		CanvasContent.Visible = false;
		if (b == ButtonPublicDuel)
		{
			SetClear(State.Get<StateGameMenuPublicDuel>());
		}
		else if (b == ButtonFriendDuel)
		{
			SetClear(State.Get<StateGameMenuFriendDuel>());
		}
	}

	private void OnClickButtonPublicDuel(Button b)
	{
		CheckDuelInfo(b);
	}

	private void OnClickButtonFriendDuel(Button b)
	{
		CheckDuelInfo(b);
	}

	private void OnClickButtonBack(Button b)
	{
		OnBackPressed();
	}

	public class DuelInfo
	{
		public RaceType Race;

		public bool IsOpen;

		public bool IsLocked;

		public DuelInfo(RaceType race, bool isOpen, bool isLocked)
		{
			Race = race;
			IsOpen = isOpen;
			IsLocked = isLocked;
		}

		/// <summary>The next duel starts at once (the duel menu opens with its loading).</summary>
		public bool AutoStart
		{
			get { return IsOpen; }
		}

		/// <summary>The friend duel menu goes straight on to the selected duel.</summary>
		public bool IsWatch
		{
			get { return IsOpen; }
		}

		/// <summary>A new challenge (a revenge) to the same opponent, after the last duel.</summary>
		public bool IsNew
		{
			get { return IsLocked; }
		}
	}
}
