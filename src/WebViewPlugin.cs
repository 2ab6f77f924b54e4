/// <summary>
/// Opens web pages for the native web view plugin and, off device, simulates its Open command. In
/// the web player the page opens through a script-built window.open call with escaped arguments,
/// elsewhere through Application.OpenURL. Either way the simulated callback is "close", which
/// PluginManager delivers after the configured delay.
/// </summary>
public class WebViewPluginManager : PluginManager
{
	[System.Runtime.CompilerServices.SpecialName]
	protected override string PluginClassName()
	{
		return "WebViewPlugin";
	}

	protected override string SendCommandInEditor(string methodName, out string callback, params string[] args)
	{
		callback = null;
		switch (methodName)
		{
		case "Open":
			if (App.Core.Global.CurrentPlatform() == ApplicationPlatform.WEBPLAYER)
			{
				string text2 = App.Core.StringTable.Translate("GameTitle");
				string text3 = "window.open('" + EscapeScriptString(args[0]) + "', '" + EscapeScriptString(text2) + "')";
				UnityEngine.Application.ExternalEval(text3);
			}
			else
			{
				UnityEngine.Application.OpenURL(args[0]);
			}
			callback = "close";
			return null;
		}
		return base.SendCommandInEditor(methodName, out callback);
	}

	private static string EscapeScriptString(string value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		// Backslashes are escaped first so those added before quotes are not doubled; e.g. it's
		// becomes it\'s.
		return value.Replace("\\", "\\\\").Replace("'", "\\'");
	}

	public override void HandleMessage(object message, ref bool handled)
	{
		if (message is App.Core.EscapeKeyBinding && State.Get<WebViewPluginManager>().IsActive())
		{
			State.Get<WebViewPluginManager>().SendCommand("onBackPressed", new string[0]);
			handled = true;
		}
		base.HandleMessage(message, ref handled);
	}
}
