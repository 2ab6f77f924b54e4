/*
 * Registers with the push-message plugin on entry, then polls the plugin's return parameters on
 * each ordered update. A register or unregister result is checked against the saved user config.
 * If the token or its validity changed, the config is saved, a device request is queued and the
 * network transfer state is opened. Otherwise, or on a general error, the state closes. OnEnter
 * must run first, because polling stays idle while the manager field is null.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using UnityEngine;
using App.Core;
using GameServerCalls;

public class
StateInitPushMessage : State {

    /// <summary>
    /// Stays null until OnEnter, so the null check in UpdateOrdered turns polling into a no-op
    /// before then.
    /// </summary>
    private PushMessagePluginManager pushMessagePluginManager = null;

    public StateInitPushMessage () {
    }

    public override void OnChildChanged ( ControlNode n ) {
        base.OnChildChanged( n );
        // A change in a StateNetworkTransferShop child, such as the one opened by UpdatePushToken,
        // closes this state; other child types leave it open.
        StateNetworkTransferShop register = n as StateNetworkTransferShop;
        if ( register != null ) {
            this.Close();
        }
    }

    public override void OnEnter () {
        base.OnEnter();
        // The cast assumes GameSettings is an XmlGameSettings; any other type throws
        // InvalidCastException here.
        XmlGameSettings gameSettings = (XmlGameSettings)Get<GameArgumentsBase>().GameSettings;
        pushMessagePluginManager = Get<PushMessagePluginManager>();
        pushMessagePluginManager.Register(gameSettings.PushMessageId);
    }

    public override void UpdateOrdered () {
        base.UpdateOrdered();
        if ( pushMessagePluginManager != null && pushMessagePluginManager.HasReturnParams() ) {
            string unregisterResult; string registerResult;
            // Element 0 names the action and element 1 carries its payload; an unrecognized action
            // is ignored but the params are still cleared below.
            switch ( pushMessagePluginManager.ReturnParams[0] ) {
                case "register":
                registerResult = pushMessagePluginManager.ReturnParams[1]; this.UpdatePushToken( registerResult, true );
                break;
                case "unregister":
                unregisterResult = pushMessagePluginManager.ReturnParams[1]; this.UpdatePushToken( unregisterResult,false );
                break;
                case "general":
                // A "general" result other than "error" changes nothing besides clearing the
                // params.
                if ( pushMessagePluginManager.ReturnParams[1] == "error" ) {
                        this.Close();
                    }
                break;
            }
            // Resetting to null consumes the result once it has been dispatched.
            pushMessagePluginManager.ReturnParams = null;
        }
    }

    private void UpdatePushToken ( string token, bool tokenValid ) {
        XmlUserConfig config = Get<UserConfigManager>().Config;
        // The flag is true when either value differs, e.g. stored "abc"/true against incoming
        // "abc"/false gives true.
        bool flag = !( config.PushMessageToken.Equals( token ) && config.PushMessageTokenValid == tokenValid );
        // In the editor the server update is forced even when nothing changed.
        if ( Application.isEditor ) {
            flag = true;
        }
        if ( flag ) {
            Global.LogCategoryMessage( LogCat.PLUGINS, "StateInitPushMessage: token or tokenValid changed, updating token on server" );
            config.PushMessageToken = token; config.PushMessageTokenValid = tokenValid;
            Get<UserConfigManager>().Save();
            GameArgumentsBase gameArguments = Get<GameArgumentsBase>();
            string id = gameArguments.Edition.Id;
            // For an unregister result tokenValid is false, so null is sent in place of the token.
            Get<StateNetworkTransferShop>().AddCommand( new RegisterInstallationDeviceRequest( this, id, config.Language, tokenValid ? token : null ) );
            Open<StateNetworkTransferShop>();
        } else {
            // Nothing changed, so no server call is made and the state ends at once.
            Close();
        }
    }

}
