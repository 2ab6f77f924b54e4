/*
 * Lets the player pick a country flag, with one flag per location in the edition. Entering marks
 * the location as chosen. If the edition has no locations, the state finishes at once. Otherwise
 * it loads the GUI, builds the flag items and lights the flag of the profile's current location.
 * While the mouse button is held, each frame lights the flag under the pointer, dims the others
 * and passes that flag's id to the avatar customizer. Leaving saves the user config and restores
 * the menu bar.
 */
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// Zeigt den aktuellen Spielstand, sortiert nach Ländern, an.
/// </summary>
public class StateGameMenuLocation : State
{
    /// <summary>
    /// Der aufhellende Betrag.
    /// </summary>
    protected const float SelectedScale = 1f;

    /// <summary>
    /// Der abdunkelnde Betrag.
    /// </summary>
    protected const float UnselectedAlpha = 0.3f;

    /// <summary>
    /// Der "Akzeptieren"-Knopf.
    /// </summary>
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonOk;

    /// <summary>
    /// Die Ansicht für die Länderflaggen.
    /// </summary>
    public Canvas CanvasFlags;

    /// <summary>
    /// Wird gesetzt, falls der Flaggenwähler derzeit aktiv ist.
    /// </summary>
    protected bool isSelecting;

    /// <summary>
    /// Das Profil, welches im Zentrum der Anzeige steht.
    /// </summary>
    protected XmlProfile profile;

    /// <summary>
    /// Holds one item per edition location, in the edition's order. The list is rebuilt by
    /// RefreshFlags.
    /// </summary>
    private List<LocationItem> mFlags = new List<LocationItem>();

    public override void OnExit()
    {
        // Saving here persists the LocationChosen flag set on enter.
        State.GetManager<UserConfigManager>().SaveConfig();
        State.GetManager<MenuBarManager>().ShowLast(this);
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        this.IsModal = true;
        State.GetManager<MenuBarManager>().Register(this);
        XmlGameUserConfig user = (XmlGameUserConfig)State.GetManager<UserConfigManager>().Config;
        user.LocationChosen = true;
        this.isSelecting = true;
        this.profile = State.GetManager<ProfileManager>().CurrentProfile;
        // Daten
        XmlAppEdition edition = State.GetManager<GameArgumentsBase>().Edition;
        // When the edition has no locations, no GUI is loaded, so RootControl stays null and
        // UpdateOrdered skips input handling.
        if (edition.Locations.Length > 0)
        {
            this.Initialize(GuiReader.LoadGui(this, "StateGameMenuLocation", null));
            if (this.ButtonOk != null) {
                this.ButtonOk.OnClick = this.OnClickButton;
            }
            this.RefreshFlags();
            this.RootControl.InvokeLayout();
            // aktuelle Position markieren
            foreach (LocationItem flag in this.mFlags)
            {
                flag.SetSelected(flag.location.Id == this.profile.Player.Location);
            }
        }
        else
        {
            this.Finish();
        }
    }

    public override void UpdateOrdered()
    {
        if (this.RootControl != null && this.isSelecting)
        {
            // This runs on every frame the button is held, so dragging across the flags moves the
            // highlight with the pointer.
            if (Input.GetMouseButton(0))
            {
                // Position der besetzten Karte ermitteln
                LocationItem holderFlag = this.mFlags[0];
                bool didHit = false;
                foreach (LocationItem flag in this.mFlags)
                {
                    if (flag.location.Id == this.profile.Player.Location)
                    {
                        holderFlag = flag;
                    }
                    // Items without an image control can never be hit.
                    if (flag.Image != null && flag.Image.ContainsPoint(Control.GetMousePosition()))
                    {
                        didHit = true;
                        flag.SetSelected();
                        App.Controls.AvatarCustomizer2.GetInstance().SetLocation(flag.location.Id);
                    }
                    else
                    {
                        flag.SetSelected(false);
                    }
                }
                // If the press missed every flag, all flags were just dimmed, so the profile's
                // flag is lit again. If no item matches the profile's location, the first item
                // stays dimmed.
                if (!didHit)
                {
                    holderFlag.SetSelected(holderFlag.location.Id == this.profile.Player.Location);
                }
            }
        }
        base.UpdateOrdered();
    }

    /// <summary>
    /// Teilt die Länderflaggen dem Profil zu.
    /// </summary>
    private void RefreshFlags()
    {
        //disable all flags
        foreach (Image image in this.CanvasFlags.GetAllControlsByType<Image>()) {
            // Every image on the canvas is hidden first, so slots beyond the location count stay
            // hidden. For example, with five ImageFlag controls and three locations, ImageFlag3
            // and ImageFlag4 remain hidden.
            image.Visible = false;
        }

        this.mFlags = new List<LocationItem>();
        XmlAppLocation[] locations = State.GetManager<GameArgumentsBase>().Edition.Locations;
        for (int i = 0; i < locations.Length; i++) {
            LocationItem flag = this.CreateLocationItem(i);
            // Slot i is found by the id "ImageFlag" plus i. A missing control leaves Image null,
            // but the item is still added.
            flag.Image = this.CanvasFlags.GetControlById<Image>("ImageFlag" + i);
            flag.location = locations[i];
            if (flag.Image != null) { 
                flag.Image.Visible = true;
                flag.Image.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Flag" + locations[i].Flag + ".png") as Texture2D);
            }
            this.mFlags.Add(flag);
        }
    }

    /// <summary>
    /// Lets a subclass supply a derived item for each location index. The base version ignores the
    /// index.
    /// </summary>
    protected virtual LocationItem CreateLocationItem(int iLocation)
    {
        return new LocationItem();
    }
    
    /// <summary>
    /// Auf den Knopf wurde geklickt.
    /// </summary>
    private void OnClickButton(Button button)
    {
        this.Finish();
    }
    
    /// <summary>
    /// Beschreibt eine Flagge im Profil.
    /// </summary>
    protected class LocationItem
    {
        /// <summary>
        /// Die Ansicht.
        /// </summary>
        public Image Image;
        
        /// <summary>
        /// Die Definition.
        /// </summary>
        public XmlAppLocation location;
        
        /// <summary>
        /// Markiert diese Flagge als aktiv.
        /// </summary>
        public virtual void SetSelected(bool markAsActive = true)
        {
            if (this.Image != null)
            {
                // The tint alpha is 1 for the selected flag and 0.3 for the others.
                this.Image.Tint.a = markAsActive ? SelectedScale : UnselectedAlpha;
            }
        }
    }
}
