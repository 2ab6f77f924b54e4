using Magic.Game;
using System;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;

using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common;
using App.Core;
using AppConfig;

/// <summary>
/// Get's the country from the IP adress and checks if showing ads is allowed in that country.
/// </summary>
public class StateCheckAdOverride : State
{
    /// <summary>
    /// key for serialized country value to retrieve and store in player prefs
    /// </summary>
    private const string keyCountry = "c";

    /// <summary>
    /// list of ad overrides
    /// </summary>
    private XmlAppAdOverride[] overrides;

    /// <summary>
    /// Gets or sets the two letter iso code of the current country
    /// </summary>
    private string countryCode;

    private bool hasOverrides;

    public bool SaveCountry = true;

    #region Methodes

    public override void OnChildFinished(ControlNode child)
    {
        base.OnChildFinished(child);

        // get the country after the check is done
        if (child is StateGetCountry)
        {
            StateGetCountry nextState = child as StateGetCountry;
            // "--" counts as no country, so it is neither saved nor applied.
            if (!string.IsNullOrEmpty(nextState.Country) && (nextState.Country != "--"))
            {
                // permanently save retreived country				
                countryCode = nextState.Country;
                if (SaveCountry)
                {
                    PlayerStorage dss = new PlayerStorage();
                    dss.SaveString(keyCountry, countryCode);
                }

                this.ApplyAdOverride();
            }
        }
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        XmlAppEdition edition = State.Get<GameArgumentsBase>().Edition;
        if (edition == null
            || edition.AdOverrides == null
            || edition.AdOverrides.Length <= 0)
        {
            // No overrides are configured, so the ad manager is left untouched.
            this.LeaveState();
            return;
        }

        this.overrides = edition.AdOverrides;

        // reload country
        if (SaveCountry)
        {
            PlayerStorage dss = new PlayerStorage();
            this.countryCode = dss.LoadString(keyCountry);
        }

        if (string.IsNullOrEmpty(this.countryCode))
        {
            // The country lookup runs as a child, and ApplyAdOverride below still runs now with an
            // empty code and uses the location fallback. OnChildFinished applies the override
            // again once a country arrives.
            this.AddChild(State.Get<StateGetCountry>());
        }

        // This flag is set only after overrides is assigned, so ApplyAdOverride cannot read a null
        // array.
        hasOverrides = true;
        this.ApplyAdOverride();
    }

    /// <summary>
    /// An event occured
    /// </summary>
    /// <param name="sender">
    /// A <see cref="System.Object"/>
    /// </param>
    /// <param name="result">
    /// A <see cref="System.Boolean"/>
    /// </param>
    public override void HandleMessage(object sender, ref bool result)
    {
        // A profile refresh can change the player location, which only matters while no country
        // code is known, because a country code takes precedence.
        if (sender is ProfileManager.ProfileRefreshArgs
            && string.IsNullOrEmpty(this.countryCode))
        {
            this.ApplyAdOverride();
        }
    }

    /// <summary>
    /// Checks for any overrides and updates the ad settings on the ad manager
    /// </summary>
    public void ApplyAdOverride()
    {
        if (!hasOverrides)
        {
            return;
        }

        int index = DetermineOverrideIndex();
        if (index >= 0)
        {
            AdManager.SetTextureReplacement(overrides[index].PathOriginal,
                overrides[index].PathOverride);
        }
        else
        {
            Global.LogCategoryInfo(LogCat.DIGA, "Ad Override: no", null);
            // Nulls clear any replacement set earlier, so no earlier override stays active.
            AdManager.SetTextureReplacement(null, null);
        }
    }

    /// <summary>
    /// Determines which override should be used and returns the index of it
    /// </summary>
    private int DetermineOverrideIndex()
    {
        if (!string.IsNullOrEmpty(this.countryCode))
        {
            for (int i = 0; i < this.overrides.Length; i++)
            {
                // The match ignores case, so "de" matches "DE". The first matching entry wins.
                if (this.countryCode.Equals(this.overrides[i].CountryFromIp, StringComparison.CurrentCultureIgnoreCase))
                {
                    Global.LogCategoryInfo(LogCat.DIGA, "Ad Override: 1", null);
                    AdManager.SetTextureReplacement(overrides[i].PathOriginal,
                        overrides[i].PathOverride);
                    return i;
                }
            }
        }
        else
        {
            // if the country is unknown, try to determine based on the location
            ProfileManager profileManager = State.Get<ProfileManager>();
            int location = profileManager.CurrentProfile.Player.Location;
            for (int j = 0; j < this.overrides.Length; j++)
            {
                // The location is used only when no country code is known. The first matching
                // entry wins.
                if (location == this.overrides[j].LocationId)
                {
                    Global.LogCategoryInfo(LogCat.DIGA, "Ad Override: 2", null);
                    return j;
                }
            }
        }

        return -1;
    }

    #endregion
}
