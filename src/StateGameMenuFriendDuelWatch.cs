/*
 * Modal list of the stored duel replays against one friend, named by FriendNick, which is read on
 * entry and must be set beforehand. OnEnter loads the GUI, fills the title and builds one cloned
 * line for each replay whose TrackName matches FriendNick, ignoring case. The layout callback
 * measures and stacks the lines the same way the friend duel list does. Watching stores the replay
 * in SelectedReplay and goes back; removals change the current offline profile, which is saved
 * when the state hides.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using Networking;
using Results;

public class StateGameMenuFriendDuelWatch : State
{
	public Button ButtonBack;

	public Button ButtonRemoveAll;

	public Canvas CanvasContent;

	public Canvas CanvasLine;

	public Canvas CanvasSwipe;

	public string FriendNick;

	private List<Canvas> m_allLines = new List<Canvas>();

	private XmlGameOfflineProfile m_currentOnlineProfile;

	protected float lineHeight;

	public Label LabelTitle;

	/// <summary>
	/// Cleared on each entry; holds the replay picked with a watch button when the state goes back,
	/// and stays null otherwise.
	/// </summary>
	public XmlOfflineDuelProfile SelectedReplay;

	private MomentumSwipeAnimator m_swiper;

	/// <summary>
	/// Current player's nickname, used in the title and to decide won or lost.
	/// </summary>
	private string MyNick;

	public override void OnHide()
	{
		// Saving here persists any replay removals made in this state.
		State.Get<OfflineProfileManager>().Save();
		State.Get<MenuBarManager>().ShowLast(this);
		base.OnHide();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		SelectedReplay = null;
		IsModal = true;
		State.Get<MenuBarManager>().Register(this);
		Add(GuiReader.LoadGui(this, "StateGameMenuFriendDuelWatch", null));
		((Control)RootControl).LayoutCallback = UpdateLayout;
		m_currentOnlineProfile = (XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile;
		MyNick = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
		string text = StringTable.Translate(LabelTitle.GetQualifiedId());
		// The title placeholders %p% and %me% become the friend's and the player's nicknames.
		text = text.Replace("%p%", FriendNick);
		text = text.Replace("%me%", MyNick);
		LabelTitle.SetCaption(text);
		CanvasLine.Visible = false;
		PopulateReplays();
		ButtonRemoveAll.OnClick = OnClickButtonRemoveAll;
		ButtonBack.OnClick = OnClickButtonBack;
		// Created after the lines exist; UpdateLayout activates it only once it is set.
		m_swiper = new MomentumSwipeAnimator(CanvasSwipe, SwipeAnimatorBase.SwipeAxis.Horizontal);
		m_swiper.FadeEdges = false;
	}

	protected void UpdateLayout()
	{
		// Line height is measured once, from the template's explicit height or else its bounds.
		if (CanvasLine != null && lineHeight == 0f)
		{
			lineHeight = (CanvasLine.GetHeight().HasValue ? CanvasLine.GetHeight().Value : CanvasLine.GetBounds().height);
		}
		CheckNextDuel();
		if (m_swiper != null)
		{
			m_swiper.Activate();
		}
	}

	private void CheckNextDuel()
	{
		for (int i = 0; i < m_allLines.Count; i++)
		{
			Canvas canvas = m_allLines[i];
			// Lines stack at i times lineHeight, and the scroll position is restored after the
			// relayout.
			canvas.SetTop(i * lineHeight);
			canvas.RefreshLayout();
		}
		UnityEngine.Vector2 vector = CanvasSwipe.ScrollPosition;
		CanvasSwipe.RefreshLayout();
		CanvasSwipe.SetBottom((UnityEngine.Vector2?)vector);
	}

	private void PopulateReplays()
	{
		m_allLines = new List<Canvas>();
		List<XmlOfflineDuelProfile> duelReplays = m_currentOnlineProfile.DuelReplays.FindAll(Filter);
		foreach (XmlOfflineDuelProfile current in duelReplays)
		{
			XmlOfflineDuelProfile replay = current;
			Canvas canvas = (Canvas)CanvasLine.Clone(true);
			canvas.Visible = true;
			// The line id is keyed by Slot so that RemoveGameRecordByGameId can find it.
			canvas.SetId("CanvasLine" + replay.Slot);
			Label controlById = canvas.GetControlById<Label>("LabelResult");
			Label controlById2 = canvas.GetControlById<Label>("LabelGame");
			Button controlById3 = canvas.GetControlById<Button>("ButtonRemove");
			Button controlById4 = canvas.GetControlById<Button>("ButtonWatch");
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
			// The replay's Rank is matched against the track Ids to get the track name.
			XmlAppTrack xmlAppTrack = xmlGameEdition.GetTracks().FirstOrDefault(track => track.Id == replay.Rank);
			string name = string.Empty;
			if (xmlAppTrack != null)
			{
				name = xmlAppTrack.Name;
			}
			// Position is cast to Weather, which is appended as "track, weather" except on
			// parallel tracks.
			Weather weather = (Weather)replay.Position;
			string labelText = StringTable.Translate(name);
			if (!xmlGameEdition.IsParallelTrack(name))
			{
				labelText = labelText + ", " + StringTable.Translate(weather.ToString());
			}
			controlById2.SetCaption(labelText);
			controlById3.OnClick = b => RemoveGameRecordByGameId(replay.Slot);
			if (Global.CurrentMagicPlatform() != MagicPlatform.MOBILE)
			{
				controlById4.SetTooltip(StringTable.Translate("StateGameMenuFriendDuelWatch.TooltipWatch"));
			}
			controlById4.OnClick = b =>
			{
				SelectedReplay = replay;
				// Back leaves the state with SelectedReplay set for whoever reads it next.
				Back();
			};
			// Players are loaded before the winner and the challenger are read.
			replay.Players.Load();
			bool flag = replay.IsPlayer1Winner();
			// Won when player 1 won and the challenger is this player, or when player 1 lost and
			// the challenger is someone else; the nickname compare ignores case.
			bool flag2 = flag == replay.Players.Challenger.Ranking.Nickname.Equals(MyNick, System.StringComparison.CurrentCultureIgnoreCase);
			controlById.SetCaption(StringTable.Translate(flag2 ? "Duel.Won" : "Duel.Lost"));
			m_allLines.Add(canvas);
			((Control)CanvasSwipe).AddChild((Control)canvas);
		}
	}

	private void RemoveGameRecordByGameId(int gameId)
	{
		Canvas canvas = m_allLines.FirstOrDefault(c => c.GetId().Equals("CanvasLine" + gameId));
		if (canvas != null)
		{
			// Every replay with that slot is removed from the profile, not only the first; the
			// change is saved in OnHide.
			m_currentOnlineProfile.DuelReplays.RemoveAll(replay => replay.Slot == gameId);
			m_allLines.Remove(canvas);
			canvas.Detach();
			CheckNextDuel();
		}
	}

	private void RemoveAllGameRecords()
	{
		if (m_allLines != null)
		{
			foreach (Canvas allLine in m_allLines)
			{
				allLine.Detach();
			}
		}
		// Removes from the profile only this friend's replays, using the same Filter as
		// PopulateReplays.
		m_currentOnlineProfile.DuelReplays.RemoveAll(Filter);
		CheckNextDuel();
	}

	private void OnClickButtonRemoveAll(Button b)
	{
		RemoveAllGameRecords();
	}

	private void OnClickButtonBack(Button b)
	{
		Back();
	}

	private bool Filter(XmlOfflineDuelProfile g)
	{
		// Case-insensitive under the current culture, unlike the case-sensitive replay match in
		// the friend duel list.
		return g.TrackName.Equals(FriendNick, System.StringComparison.CurrentCultureIgnoreCase);
	}
}
