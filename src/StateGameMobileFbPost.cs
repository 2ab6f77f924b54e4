/*
 * Mobile variant of the Facebook post flow that routes the Confirming and Retry steps through the
 * bonus message dialog instead of the base handling, then acts on that dialog's Confirmed flag
 * when it reports a change. On success it first claims the post gift and queues a notification
 * banner with the coin amount.
 */
using System;
using App.Core;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Version of <see cref="StateFbPost"/> for mobile platforms.
/// </summary>
public class StateGameMobileFbPost : StateFbPost {

	#region Constructors and Destructor

    public StateGameMobileFbPost() { }

    /// <inheritdoc />
    public override void OnControlNodeChanged(ControlNode comp) {
        base.OnControlNodeChanged(comp);

        // Only the bonus message is handled here, and only in the Confirming and Retry steps; in
        // other steps its answer is ignored.
        if (comp is StateGameBonusMessage) {

            StateGameBonusMessage message = comp as StateGameBonusMessage;
			
			switch(this.step) {
				case StateFb.FbLoginStep.Confirming: {
					if (!message.Confirmed) {
						this.Fail();
						return;
					}
					
					this.OnConfirmed();
					
					break;
				}
				
				case StateFb.FbLoginStep.Retry: {
					
                    if (!message.Confirmed) {
                        this.Fail();
                    } else {
                        // On retry the user config is saved before the step moves to LoggingIn.
                        State.Store<UserConfigManager>().Save();
					    this.SetState(StateFb.FbLoginStep.LoggingIn, this.GetMessage(), null);
                
					    //- Trigger the "login" so that "GameData" property gets set.
					    this.RequireState<FbPluginManager>().Call("login", new string[0]);
					}
					
					break;
				}
			}
        }
    }

    protected override void SetState(StateFb.FbLoginStep newState, String msgText, System.Action nextAction) {
        // Both dialog steps record the step, close any open multi message and show the bonus
        // message with gift id "gfp", which is not "gfc" and so gets the FbPost action caption;
        // nextAction is not used for these two steps.
        if (newState == StateFb.FbLoginStep.Confirming || newState == StateFb.FbLoginStep.Retry) {
	
		    this.step = newState;
			if(State.Store<StateMultiMessage>().IsOpen()) {
				State.Store<StateMultiMessage>().OnBack();
			}
			
		    State.Store<StateGameBonusMessage>().GiftId = "gfp";
		    State.Store<StateGameBonusMessage>().Message = msgText;
		    this.RequireState<StateGameBonusMessage>();
        } else {
            base.SetState(newState, msgText, nextAction);
        }

    }
    #endregion

    #region Methods

    private void EnqueueNotificationPopup() {

	var fbPostCoinsAmount = State.Store<EconomyManager>().ClaimGiftById("gfp");
	//- Enqueue notification banner
	if(fbPostCoinsAmount > 0) {
		StateNotificationPopup.NotificationEntry data = new StateNotificationPopup.NotificationEntry();
		data.title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftFbPost");
		data.title = data.title.Replace("%x%",fbPostCoinsAmount.ToString());
		data.description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftFbPost");
		data.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftFbPost");
		State.Store<StateNotificationPopup>().EnqueueEntry(data);
	}
    }

    #endregion

    /// <inheritdoc />
    protected override void OnSuccess() {
        // The banner is queued before the base success handling runs.
        this.EnqueueNotificationPopup();
        base.OnSuccess();
    }
}
