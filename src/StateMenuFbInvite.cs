/*
 * Once logged in, opens the plugin's friend invite with a translated message and title; an
 * "inviteFriends" result from the plugin ends the state with success.
 */
using App.Core;

public class StateMenuFbInvite : StateFb
{
	public StateMenuFbInvite()
	{
	}

	protected override void OnLoggedIn()
	{
		string text = "\"message\":\"{0}\", \"title\":\"{1}\"";
		text = string.Format(text, StringTable.Translate("FacebookInvite.Message"), StringTable.Translate("FacebookInvite.Title"));
		Global.LogCategoryMessage(LogCat.FACEBOOK, "calling invite friends");
		// The argument is a JSON object: the formatted fields wrapped in braces.
		base.Activate<FbPluginManager>().Call("inviteFriends", new string[]
		{
			"{" + text + "}"
		});
	}

	protected override string GetMessage()
	{
		return StringTable.Translate("StateMenuFbInvite.Message");
	}

	public override void OnControlNodeChanged(ControlNode sender)
	{
		base.OnControlNodeChanged(sender);
		FbPluginManager fbPluginManager = sender as FbPluginManager;
		if (fbPluginManager != null && fbPluginManager.HasReturnParams())
		{
			switch (fbPluginManager.ReturnParams[0])
			{
				case "inviteFriends":
				{
					Global.LogCategoryMessage(LogCat.FACEBOOK, "Fb inviteFriends okay");
					this.OnSuccess();
					break;
				}
			}
		}
	}
}
