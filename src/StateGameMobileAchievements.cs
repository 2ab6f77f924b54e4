/*
 * Extends the achievement gallery with a price panel: after the base class draws a list entry or
 * the detail view, the entry's price is looked up in the economy store and shown only while the
 * achievement is locked and not owned.
 */
using Achievements;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// State to display the Achievements - gallery of unlocked
/// and yet locked achievments
/// </summary>
public class StateGameMobileAchievements : StateGameAchievements {

    #region Member Variables

    /// <inheritdoc />
    public Magic.Gui.Unity.Controls.Canvas CanvasPrice;
    /// <inheritdoc />
    public Image ImageCoin;
    /// <inheritdoc />
    public Label LabelPrice;
	
	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="T:StateGameMobileAchievements"/>
	/// class.
	/// </summary>
	public StateGameMobileAchievements() {
	}

    /// <inheritdoc />
    protected override void ShowEntry(AchievementEntry quad, int ic, bool force = false) {

        base.ShowEntry(quad, ic, force);

        // Runs after the base call so the price panel matches the entry just drawn.
        this.UpdatePriceDisplay(quad);
    }

	/// <inheritdoc />
    protected override void ShowCollectibleDetails(AchievementEntry quad) {
		base.ShowCollectibleDetails(quad);

        this.UpdatePriceDisplay(quad);
	}

	
	private void UpdatePriceDisplay (AchievementEntry quad) {
		int price = 0;
		bool unlocked = false;

		if(quad.Achievement is LevelAchievement) {
            LevelAchievement ama = quad.Achievement as LevelAchievement;
            // The lookup arguments depend on the achievement type; a level of 54 is passed as 40,
            // any other level as it is, together with the weather id.
            price = State.Store<EconomyManager>().GetInventoryCount(ama.Id, ama.Level == 54 ? 40 : ama.Level, ama.WeatherId);
		
		} else if(quad.Achievement is TrackAchievement) {
            price = State.Store<EconomyManager>().GetInventoryCount(39, 0, -1);
		
		} else {
            price = State.Store<EconomyManager>().GetInventoryCount(quad.Achievement.Id, 0, -1);
		}

        unlocked = State.Store<AchievementManager>().HasAchievement(quad.Achievement);
        // The caption below is set even when the panel stays hidden, e.g. for a price of 0.
        this.CanvasPrice.Visible = !this.IsDetailUnlocked && price > 0 && !unlocked;
        this.LabelPrice.SetCaption(State.Store<EconomyManager>().GetInventoryName(price, true));		
	}
	
	#endregion
}
