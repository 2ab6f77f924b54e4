/*
 * Friend duel screen that lists one line per opponent inside a swipeable canvas, built from the
 * duel lists and stats the base state loads. OnReplaysLoaded clones the hidden CanvasLine template
 * for each FriendDuels key and then for each FriendStatuses key. Each line gets buttons that
 * challenge, accept, watch replays or remove the opponent. The root layout callback measures the
 * line height once, and OnResumed stacks the lines. ResetAllDuels activates the swipe animator
 * only after RefreshDuelState has created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;
using App.Core;
using Achievements2;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using GameServerCalls;
using Results;
using Networking;

public class StateGameMenuFriendDuel : StateGameFriendDuel
{
	protected const float FullOpacity = 1f;

	protected const float HalfOpacity = 0.5f;

	public Canvas CanvasContent;

	public Canvas CanvasLine;

	public Canvas CanvasSwipe;

	/// <summary>
	/// Set on each OnEnter; when true, no tooltips are attached to the line buttons.
	/// </summary>
	protected bool isMobile;

	/// <summary>
	/// Height of one line; zero means not yet measured, and ResetAllDuels measures it once.
	/// </summary>
	protected float lineHeight;

	/// <summary>
	/// Cloned lines currently shown, in display order; their ids are "CanvasLine" plus the
	/// lowercased key, which RemoveOpponent searches for.
	/// </summary>
	private List<Canvas> m_allLines = new List<Canvas>();

	protected MomentumSwipeAnimator swipeController;

	public List<GetGroupCommand.GroupEntry> Friends
	{
		get
		{
			return GroupMembers[GetGroupCommand.GroupType.PRIVATE];
		}
	}

	protected override void OnReplaysLoaded()
	{
		// The template stays hidden; only its clones are shown.
		CanvasLine.Visible = false;
		// Old clones are detached before the list is rebuilt, so repeated loads don't stack
		// duplicate lines.
		if (m_allLines != null)
		{
			foreach (Canvas allLine in m_allLines)
			{
				allLine.Detach();
			}
		}
		m_allLines = new List<Canvas>();
		foreach (string key in FriendDuels.Keys)
		{
			Canvas canvas = (Canvas)CanvasLine.Clone(true);
			canvas.Visible = true;
			canvas.SetId("CanvasLine" + key.ToLower());
			BindFriendLine(canvas, key);
			m_allLines.Add(canvas);
			((Control)CanvasSwipe).AddChild((Control)canvas);
		}
		// Opponents with stats get their lines after those with duel lists; a key present in both
		// dictionaries gets two lines.
		foreach (string key2 in FriendStatuses.Keys)
		{
			Canvas canvas2 = (Canvas)CanvasLine.Clone(true);
			canvas2.Visible = true;
			canvas2.SetId("CanvasLine" + key2.ToLower());
			GetFriendDuelStatsRequest.DuelStats item = FriendStatuses[key2];
			BindDuelLine(canvas2, key2, item);
			m_allLines.Add(canvas2);
			((Control)CanvasSwipe).AddChild((Control)canvas2);
		}
	}

	protected override void OpenGroupEditor(GetGroupCommand.GroupType groupType)
	{
		CanvasContent.Visible = false;
		base.OpenGroupEditor(groupType);
	}

	protected override void BuildRootControl()
	{
		Add(GuiReader.LoadGui(this, "StateGameMenuFriendDuel", null));
		((Control)RootControl).LayoutCallback = ResetAllDuels;
		CanvasLine.Visible = false;
	}

	protected override void RefreshDuelState()
	{
		base.RefreshDuelState();
		// Creates the swipe animator before the lines are positioned; it is activated on the next
		// ResetAllDuels.
		StartSelectedDuel();
		OnResumed();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		isMobile = (Global.CurrentMagicPlatform() == MagicPlatform.MOBILE);
	}

	protected override void OnGroupEdited(StateEditGroup s)
	{
		// Stores the edited group, shows the content hidden by OpenGroupEditor, reloads challenges
		// and re-stacks the lines.
		GroupMembers[s.GroupType] = s.Data;
		CanvasContent.Visible = true;
		OnChallengesLoaded();
		ResetAllDuels();
	}

	protected override void OnDuelAccepted()
	{
		OnReplaysLoaded();
		OnResumed();
	}

	protected virtual void StartSelectedDuel()
	{
		// Each call replaces any previous animator with a new one.
		swipeController = new MomentumSwipeAnimator(CanvasSwipe, SwipeAnimatorBase.SwipeAxis.Horizontal);
		swipeController.FadeEdges = false;
	}

	protected virtual void OnResumed()
	{
		for (int i = 0; i < m_allLines.Count; i++)
		{
			Canvas canvas = m_allLines[i];
			// Lines stack from the top: with lineHeight 40, the third line sits at 80.
			canvas.SetTop(i * lineHeight);
			canvas.RefreshLayout();
		}
		// The scroll position is read before the refresh and written back through SetBottom, so
		// the relayout does not move the view.
		UnityEngine.Vector2 vector = CanvasSwipe.ScrollPosition;
		CanvasSwipe.RefreshLayout();
		CanvasSwipe.SetBottom((UnityEngine.Vector2?)vector);
	}

	protected virtual void ResetAllDuels()
	{
		if (CanvasLine != null && lineHeight == 0f)
		{
			// Prefers the template's explicit height and falls back to its bounds.
			lineHeight = (CanvasLine.GetHeight().HasValue ? CanvasLine.GetHeight().Value : CanvasLine.GetBounds().height);
		}
		OnResumed();
		if (swipeController != null)
		{
			swipeController.Activate();
		}
	}

	protected new void RemoveOpponent(string nick)
	{
		// Uses the same id scheme as OnReplaysLoaded; when no line matches, neither the list nor
		// the base state changes.
		Canvas canvas = m_allLines.FirstOrDefault(c => c.GetId().Equals("CanvasLine" + nick.ToLower()));
		if (canvas != null)
		{
			m_allLines.Remove(canvas);
			canvas.Detach();
			OnResumed();
			base.RemoveOpponent(nick);
		}
	}

	protected void BindFriendLine(Canvas c, string nameAccount)
	{
		var duelEntries = FriendDuels[nameAccount];
		// The list for this key is expected to hold at least one entry; the first entry supplies
		// the name and the totals.
		GetFriendDuelsRequest.FriendDuelEntry friendGroup = duelEntries[0];
		Label controlById = c.GetControlById<Label>("LabelName");
		if (friendGroup != null && friendGroup.OpponentRecord != null)
		{
			controlById.SetCaption(friendGroup.OpponentRecord.Nickname);
			// From here on the line's buttons use the opponent's nickname rather than the key.
			nameAccount = friendGroup.OpponentRecord.Nickname;
		}
		else
		{
			controlById.SetCaption(nameAccount);
		}
		Label controlById2 = c.GetControlById<Label>("LabelWins");
		controlById2.SetCaption(string.Concat(string.Empty, friendGroup.Played));
		Label controlById3 = c.GetControlById<Label>("LabelLoss");
		controlById3.SetCaption(string.Concat(string.Empty, friendGroup.Won));
		Canvas controlById4 = c.GetControlById<Canvas>("CanvasInvitations");
		Button controlById5 = c.GetControlById<Button>("ButtonChallenge");
		Label controlById6 = controlById4.GetControlById<Label>("LabelInvitations");
		Image controlById7 = c.GetControlById<Image>("ImageVs");
		// Pending challenges are inactive entries whose Created equals PlayerNick; three such
		// entries show "3", and more than 99 show "99+".
		int num = duelEntries.FindAll(entry => !entry.IsActive && entry.Created.Equals(PlayerNick)).Count;
		controlById6.SetCaption(string.Empty + ((num > 99) ? "99+" : num.ToString()));
		// When one exists, the challenge button accepts that first entry and the badge shows;
		// otherwise the button creates a new challenge and the badge hides.
		GetFriendDuelsRequest.FriendDuelEntry challengeEntry = duelEntries.FirstOrDefault(entry => !entry.IsActive && entry.Created.Equals(PlayerNick));
		controlById4.Visible = (challengeEntry != null);
		if (challengeEntry != null)
		{
			controlById5.OnClick = b => AcceptDuel(challengeEntry, nameAccount);
		}
		else
		{
			controlById5.OnClick = b => CreateChallenge(nameAccount);
		}
		// The icon is ImageVsIn for a pending challenge and ImageVsOut otherwise.
		controlById7.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/ImageVs" + ((challengeEntry != null) ? "In" : "Out") + ".png") as UnityEngine.Texture2D);
		if (!isMobile)
		{
			controlById5.SetTooltip(StringTable.Translate("StateGameMenuFriendDuel.Tooltip" + ((challengeEntry != null) ? "AcceptChallenge" : "Challenge")));
		}
		Canvas controlById8 = c.GetControlById<Canvas>("CanvasWatch");
		Button controlById9 = controlById8.GetControlById<Button>("ButtonWatch");
		Label controlById10 = controlById8.GetControlById<Label>("LabelValue");
		controlById7 = controlById8.GetControlById<Image>("ImageWatch");
		// Replays are matched by a TrackName equal to the name, case-sensitively, and the count is
		// shown as, for example, "(2)".
		num = OfflineProfile.DuelReplays.FindAll(replay => replay.TrackName.Equals(nameAccount)).Count;
		controlById10.SetCaption("(" + num + ")");
		XmlOfflineDuelProfile xmlGameReplayRecord = OfflineProfile.DuelReplays.FirstOrDefault(replay => replay.TrackName.Equals(nameAccount));
		// With no replay, the watch area is disabled and its icon is drawn at half alpha.
		controlById8.SetEnabled(xmlGameReplayRecord != null);
		controlById7.Tint.a = (controlById8.IsEnabledInTree() ? 1f : 0.5f);
		controlById9.OnClick = b =>
		{
			// The watch state reads FriendNick on entry, so it is set before the state opens.
			State.Get<StateGameMenuFriendDuelWatch>().FriendNick = nameAccount;
			OpenState<StateGameMenuFriendDuelWatch>();
		};
		if (!isMobile)
		{
			controlById9.SetTooltip(StringTable.Translate("StateGameMenuFriendDuel.TooltipWatch"));
		}
		Button controlById11 = c.GetControlById<Button>("ButtonRemove");
		controlById11.OnClick = b => RemoveOpponent(nameAccount);
	}

	protected void BindDuelLine(Canvas c, string nameAccount, GetFriendDuelStatsRequest.DuelStats friend)
	{
		// Builds the same layout as BindFriendLine, but without a duel list: the challenge button
		// always creates a new challenge and the badge is hidden.
		Label controlById = c.GetControlById<Label>("LabelName");
		if (friend != null && friend.OpponentRecord != null)
		{
			controlById.SetCaption(friend.OpponentRecord.Nickname);
			nameAccount = friend.OpponentRecord.Nickname;
		}
		else
		{
			controlById.SetCaption(nameAccount);
		}
		Label controlById2 = c.GetControlById<Label>("LabelWins");
		controlById2.SetCaption(string.Concat(string.Empty, friend.Played));
		Label controlById3 = c.GetControlById<Label>("LabelLoss");
		controlById3.SetCaption(string.Concat(string.Empty, friend.Won));
		Button controlById4 = c.GetControlById<Button>("ButtonChallenge");
		Image controlById5 = c.GetControlById<Image>("ImageVs");
		controlById4.OnClick = b => CreateChallenge(nameAccount);
		if (!isMobile)
		{
			controlById4.SetTooltip(StringTable.Translate("StateGameMenuFriendDuel.TooltipChallenge"));
		}
		Canvas controlById6 = c.GetControlById<Canvas>("CanvasInvitations");
		controlById6.Visible = false;
		Canvas controlById7 = c.GetControlById<Canvas>("CanvasWatch");
		Button controlById8 = controlById7.GetControlById<Button>("ButtonWatch");
		Label controlById9 = controlById7.GetControlById<Label>("LabelValue");
		controlById5 = controlById7.GetControlById<Image>("ImageWatch");
		int num = OfflineProfile.DuelReplays.FindAll(replay => replay.TrackName.Equals(nameAccount)).Count;
		controlById9.SetCaption("(" + num + ")");
		XmlOfflineDuelProfile xmlGameReplayRecord = OfflineProfile.DuelReplays.FirstOrDefault(replay => replay.TrackName.Equals(nameAccount));
		controlById7.SetEnabled(xmlGameReplayRecord != null);
		controlById5.Tint.a = (controlById7.IsEnabledInTree() ? 1f : 0.5f);
		controlById8.OnClick = b =>
		{
			State.Get<StateGameMenuFriendDuelWatch>().FriendNick = nameAccount;
			OpenState<StateGameMenuFriendDuelWatch>();
		};
		if (!isMobile)
		{
			controlById8.SetTooltip(StringTable.Translate("StateGameMenuFriendDuel.TooltipWatch"));
		}
		Button controlById10 = c.GetControlById<Button>("ButtonRemove");
		controlById10.OnClick = b => RemoveOpponent(nameAccount);
	}
}
