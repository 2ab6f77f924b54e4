/*
 * Shows scrolling credits with a revision line, then returns to the previous state. The text
 * starts at the bottom of the screen and moves up each frame at a tenth of the screen height per
 * second. The state leaves by itself once every text's bottom edge has passed the top of the
 * screen. Clicks on the click area, the back button or a back request also leave, but scrolling
 * and the click exit pause while the web view is open.
 */
using System;
using System.Collections.Generic;
using App.Core;
using AppConfig;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using ProtoBuf;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateMenuCredits : State
{
    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonAgb;

    public Button ButtonBack;

    public Canvas CanvasClickArea;

    public Text TextRevision;

    private float m_scrollingSpeedPixelPerSecond;

    private LinkedList<Text> m_textList;

    private float m_currentScrollingOffset;


    #region ImplicitElements
    public override void OnShow()
    {
        Initialize(GuiReader.LoadGui(this, "StateMenuCredits", null));
        RootControl.Update();

        if (ButtonAgb != null)
        {
            var urlStr = StringTable.Translate("AgbUrl");
            // The %lang% placeholder in the terms URL is replaced with the configured language
            // before the web view opens it.
            urlStr = urlStr.Replace("%lang%", Get<UserConfigManager>().Config.Language);
            ButtonAgb.OnClick = delegate(Button button)
            {
                OpenState<WebViewPluginManager>().SendCommand("Open", new[] { urlStr });
            };
        }

        ButtonBack.OnClick = HandleBackPressed;
        var text = Get<ApplicationArguments>().BuildInfo.SvnRevision;
        if (Get<UpdateManager>().IsEnabled())
        {
            text += " v" + Get<UpdateManager>().ClientVersion;
        }
        if (Global.IsRuntimeFlagEnabled(FeatureFlags.ShowServerInfo))
        {
            text += "\n" + Global.GetServiceHub().GetServerInfo();
        }
        TextRevision.SetCaption(text);

        // credits appearance setup
        var rc = RootControl as Control;
        if (rc != null)
        {
            m_textList = new LinkedList<Text>();
            m_textList.AddFirst(rc.GetControlById<Text>("Text"));
            rc.LayoutCallback = ScrollTextVertically;
        }
        m_currentScrollingOffset = 0.0f;
        // The speed scales with screen size; for example, a 1080-pixel-high screen scrolls 108
        // pixels per second.
        m_scrollingSpeedPixelPerSecond = Screen.height * 0.1f;
        ScrollTextVertically();
    }

    public override void HandleBackRequest(ref bool back)
    {
        if (!Get<WebViewPluginManager>().IsEnabled())
        {
            back = true;
            SwitchToState(PreviousState);
        }
        else
        {
            // While the web view is open, the back request is declined and this state stays.
            back = false;
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (!Get<WebViewPluginManager>().IsEnabled())
        {
            // advance credits appearance
            m_currentScrollingOffset += Time.deltaTime * m_scrollingSpeedPixelPerSecond;
            ScrollTextVertically();
        }
        if (Input.GetMouseButtonDown(0) && CanvasClickArea.IsMouseOver() && !Get<WebViewPluginManager>().IsEnabled())
        {
            SwitchToState(PreviousState);
        }
    }
    #endregion


    private void ScrollTextVertically()
    {
        bool goBack = false;
        foreach (var text in m_textList)
        {
            // Y is the screen height minus the offset, so at offset 0 the text sits at the bottom
            // edge. If the bounds follow the set Y, a 1000-pixel screen with 900-pixel-tall text
            // gives a bottom of 1900.5 minus the offset. That reaches zero at offset 1900.5, about
            // 19 seconds at 100 pixels per second.
            text.SetY(Screen.height - m_currentScrollingOffset + 0.5f);
            goBack |= (text.GetBounds().y + text.GetBounds().height) > 0;
        }
        // if text is out of screen area go back
        if (!goBack)
        {
            SwitchToState(PreviousState);
        }
    }


    #region events
    private void HandleBackPressed(Button sender)
    {
        SwitchToState(PreviousState);
    }
    #endregion
}
