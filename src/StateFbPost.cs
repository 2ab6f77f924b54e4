/*
 * Once logged in, posts either a screenshot or a link post to Facebook. A screenshot is handed to
 * FbPluginManager and posted with the message. Otherwise the link and picture URLs are fetched one
 * after the other through StateRetreiveUrl before Post runs. A "post" or "postScreenShot" result
 * from the plugin ends the state with success.
 */
using System;
using App.Core;

public class StateFbPost : StateFb
{
	public string PostMessage;
	public FbPluginManager.ScreenShotImage ScreenShot;
	/// <summary>
	/// postLink and postPicture are not cleared on exit, so once fetched, later posts reuse them.
	/// </summary>
	private string postLink = string.Empty;
	private string postPicture = string.Empty;

	public StateFbPost()
	{
	}

	protected override void OnLoggedIn()
	{
		base.OnLoggedIn();
		if (this.ScreenShot != null)
		{
			string text = "\"message\":\"{0}\"";
			// %name% in PostMessage becomes the logged-in user's name; the result is the only
			// field of a JSON object.
			text = string.Format(text, this.PostMessage.Replace("%name%", this.currentUserInfo.UserName));
			Global.LogCategoryMessage(LogCat.FACEBOOK, "calling post screenshot");
			State.GetManager<FbPluginManager>().ScreenShotData = this.ScreenShot;
			base.Activate<FbPluginManager>().Call("postScreenShot", new string[]
			{
				"{" + text + "}"
			});
			return;
		}
		Global.LogCategoryMessage(LogCat.FACEBOOK, "start with action");
		// The link callback chains to the picture fetch, and that callback calls Post.
		if (string.IsNullOrEmpty(this.postLink))
		{
			State.GetManager<StateRetreiveUrl>().Url = StringTable.Translate("FacebookPost.Link");
			State.GetManager<StateRetreiveUrl>().UrlReceivedCallback = new Action<string>(this.SetPostLink);
			base.Activate<StateRetreiveUrl>();
			return;
		}
		this.Post();
	}

	protected override string GetMessage()
	{
		return StringTable.Translate("StateFbPost.Message");
	}

	public override void OnControlNodeChanged(ControlNode sender)
	{
		base.OnControlNodeChanged(sender);
		FbPluginManager fbPluginManager = sender as FbPluginManager;
		if (fbPluginManager != null && fbPluginManager.HasReturnParams())
		{
			switch (fbPluginManager.ReturnParams[0])
			{
				case "post":
				case "postScreenShot":
				{
					this.OnSuccess();
					break;
				}
			}
		}
	}

	public override void OnExit()
	{
		this.ScreenShot = null;
		base.OnExit();
	}

	public override void OnBackPressed(ref bool initDone)
	{
		// Sets initDone without calling the base handler.
		initDone = true;
	}

	private void Post()
	{
		Global.LogCategoryMessage(LogCat.FACEBOOK, "posting");
		// The message field is left empty and PostMessage goes into description; fbid is the
		// profile's SocialId.
		string text = "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", \"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";
		text = string.Format(text, new object[]
		{
			State.GetManager<ProfileManager>().CurrentProfile.Player.SocialId,
			string.Empty,
			StringTable.Translate("FacebookPost.Name"),
			this.postLink,
			StringTable.Translate("FacebookPost.Caption"),
			this.PostMessage.Replace("%name%", this.currentUserInfo.UserName),
			this.postPicture
		});
		Global.LogCategoryMessage(LogCat.PLUGINS, "calling post");
		base.Activate<FbPluginManager>().Call("post", new string[]
		{
			"{" + text + "}"
		});
	}

	private void SetPostLink(string link)
	{
		Global.LogCategoryMessage(LogCat.FACEBOOK, "got fbpostlink: " + link);
		this.postLink = link;
		State.GetManager<StateRetreiveUrl>().Url = StringTable.Translate("FacebookPost.Pic");
		State.GetManager<StateRetreiveUrl>().UrlReceivedCallback = new Action<string>(this.SetPostPic);
		base.Activate<StateRetreiveUrl>();
	}

	private void SetPostPic(string picUrl)
	{
		Global.LogCategoryMessage(LogCat.FACEBOOK, "got fb pic url: " + picUrl);
		this.postPicture = picUrl;
		this.Post();
	}
}
