using System.Collections.Generic;
using RaceControls;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>The dialog over the finished race that shows the player's new personal best (and the qualification
/// message the server sent, QualifiedMsg); the ways it can be shared (BuildSharingTargets) pick its layout's parts.</summary>
public class StateGameRacePersonalBest : StateGameMenuBar
{
	public string QualifiedMsg;

	public Button ButtonClose;
	[OptionalField]
	public Label LabelTime;
	[OptionalField]
	public Label LabelQualified;

	/// <summary>The race mode, the player's race and the edition while the dialog is open.</summary>
	protected ModeGameRace pm;
	protected RaceGameData pn;
	protected XmlGameEdition pN;

	/// <summary>The ways the best time can be shared (the layout's conditions); none here.</summary>
	protected virtual List<string> BuildSharingTargets()
	{
		return new List<string>();
	}

	public override void OnEnter()
	{
		base.OnEnter();

		pm = Get<ModeGameRace>();
		pn = pm.RaceWorld.GetSkier().Session;
		pN = (XmlGameEdition)Get<GameArgumentsBase>().Edition;

		// The sharing targets are passed as the layout's conditions, so they must be built before
		// the controls are wired.
		SetGui(GuiReader.LoadGui(this, "StateGameRacePersonalBest", BuildSharingTargets()));

		ButtonClose.OnClick = OnCloseClicked;
		if (LabelTime != null)
		{
			LabelTime.SetCaption(ModeGameRace.FormatTime(pn.TotalFinalTime()));
		}
		if (LabelQualified != null)
		{
			// A null or empty message hides the label; the caption still gets an empty string
			// rather than null.
			LabelQualified.Visible = !string.IsNullOrEmpty(QualifiedMsg);
			LabelQualified.SetCaption(QualifiedMsg ?? string.Empty);
		}
	}

	public override void OnExit()
	{
		base.OnExit();
		// Cleared on exit so a later opening with no new message shows no qualification text.
		QualifiedMsg = null;
	}

	public override void OnBackPressed(ref bool block)
	{
		block = true;
		// Back closes the dialog just as the close button does.
		PopDialogState();
	}

	private void OnCloseClicked(Button sender)
	{
		PopDialogState();
	}
}
