/*
 * Shows a modal notice that a sponsored ski was won; its caption is the translation of the text
 * control's qualified id plus ".Won", and OK closes it.
 */
using System;
using App.Core;
using Magic.Game;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Magic.Gui.Unity.Reader;
using System.Collections.Generic;

public class StateGameMobileRaceSponsoredSki : State
{
    public Button ButtonOk;
    public Text Text;
    
    public StateGameMobileRaceSponsoredSki()
    {
    }

    public override void OnEnter()
    {
        base.OnEnter();
        IsModal = true;
        
        List<string> sub = null;
        SetGui(GuiReader.LoadGui(this,"StateGameRaceSponsoredSki", sub));

        Text.SetCaption(StringTable.Translate(this.Text.GetQualifiedId() + ".Won"));
        ButtonOk.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(delegate(Button b)
        {
            this.Close();
        });
    }
}
