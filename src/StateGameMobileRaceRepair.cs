/*
 * Shows the mobile race repair screen with its repair and shop buttons and its color labels
 * hidden. OnEnter loads the repair GUI and sets the ski image from a texture path built from
 * GetSkiTextureName. OnLeave deactivates Timer immediately before the base leave logic runs.
 */
using System.Collections.Generic;
using Magic;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceRepair : State
{

    #region Fields

    public Button ButtonRepair;
    public Button ButtonShop;
    public Canvas CanvasContent;
    public Canvas CanvasHealthBar;
    public Canvas CanvasRepair;
    public Image ImageCoin;
    public Image ImageFill;
    public Image ImageSki;
    public Image ImageStatus;
    public Image ImageTreshold;
    public Label LabelColor0;
    public Label LabelColor10;
    public Label LabelColor100;
    public Label LabelMessage;
    public Label LabelPrice;
    public Label LabelTime;

    #endregion

    #region Constructors

    public StateGameMobileRaceRepair()
    {
    }

    #endregion

    #region Methods

    public override void OnLeave()
    {
        Timer.DeactivateImmediately();
        base.OnLeave();
    }
    
    public override void OnEnter()
    {
        base.OnEnter();

        List<string> sub = null;
        SetGui(GuiReader.LoadGui(this,"StateGameRaceRepair", sub));
        
        // The repair and shop buttons and all three color labels start hidden.
        ButtonRepair.Visible = false;
        ButtonShop.Visible = false;
        LabelColor0.Visible = LabelColor10.Visible = LabelColor100.Visible = false;

        string s = this.GetSkiTextureName();
        // GetSkiTextureName returns "default", so the path is always Gui/Textures/Ski_default.png.
        ImageSki.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Ski_" + s + ".png") as Texture2D);
        
    }
    
    string GetSkiTextureName()
    {
        return "default";
    }
    
    /////////////////////////////////////////////////////////////////////////////
    
    bool HasItem(string itemUniqueName)
    {
        return false;
    }
    
    #endregion

}
