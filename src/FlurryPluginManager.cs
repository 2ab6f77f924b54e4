/*
 * Acts as the app's tracking listener and forwards events, timed events, page views and user
 * attributes to the native analytics plugin. Setup claims State.TrackingListener only if it is
 * still free and clears the session flag. After that, every forwarding method except StartSession
 * is ignored until StartSession has set sessionStarted. Event parameters are flattened into one
 * comma-separated string by FormatParameters before sending.
 */
using System.Collections.Generic;
using System.IO;
using App.Core;

public class FlurryPluginManager : PluginManager, ITrackingListener
{
	private bool sessionStarted;
	protected override string PluginClassName()
	{
		{
			return "FlurryPlugin";
		}
	}
	public override void Setup()
	{
		// If another listener is already registered, this instance stays unregistered but still
		// has sessionStarted reset.
		this.sessionStarted = false;
		if (State.TrackingListener != null)
		{
			Global.LogCategoryError(LogCat.TRACKING, "FlurryPluginManager: ControlNode.TrackingListener already set", null);
			return;
		}
		State.TrackingListener = this;
	}
	public void OnError(string errorId, string message, string errorClass)
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.OnError(" + errorId + ", " + message + ", " + errorClass + ")", null);
			this.SendCommand("onError", new string[]
			{
				errorId,
				message,
				errorClass
			});
		}
	}
	public void OnControlNodeAdded(ControlNode sender)
	{
	}
	public void EndTimedEvent(string eventName)
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.EndTimedEvent(" + eventName + ")", null);
			this.SendCommand("endTimedEvent", new string[]
			{
				eventName
			});
		}
	}
	public void LogEvent(string eventName, Dictionary<string, string> parameter = null)
	{
		if (this.sessionStarted)
		{
			// A null parameter dictionary is sent as an empty string, so the plugin always gets
			// exactly two arguments.
			string value = this.FormatParameters(parameter);
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.LogEvent(" + eventName + "," + value + ")", null);
			this.SendCommand("logEvent", new string[]
			{
				eventName,
				value
			});
		}
	}
	public void OnPageView()
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.onPageView()", null);
			this.SendCommand("onPageView", new string[0]);
		}
	}
	public void LogTimedEvent(string eventName, Dictionary<string, string> parameter = null)
	{
		if (this.sessionStarted)
		{
			string value = this.FormatParameters(parameter);
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.LogTimedEvent(" + eventName + "," + value + ")", null);
			this.SendCommand("logTimedEvent", new string[]
			{
				eventName,
				value
			});
		}
	}
	public void OnControlNodeRemoved(ControlNode sender)
	{
	}
	public void SetAge(int age)
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.SetAge(" + age + ")", null);
			this.SendCommand("setAge", new string[]
			{
				age.ToString()
			});
		}
	}
	public void SetGender(string gender)
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.SetGender(" + gender + ")", null);
			this.SendCommand("setGender", new string[]
			{
				gender
			});
		}
	}
	public void SetUserId(string userId)
	{
		if (this.sessionStarted)
		{
			Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.SetUserId(" + userId + ")", null);
			this.SendCommand("setUserId", new string[]
			{
				userId
			});
		}
	}
	public void StartSession(string appKey)
	{
		// Not gated by sessionStarted; calling it again re-sends onStartSession with the new key.
		this.sessionStarted = true;
		Global.LogCategoryInfo(LogCat.TRACKING, "FlurryPluginManager.OnStartSession(" + appKey + ")", null);
		this.SendCommand("onStartSession", new string[]
		{
			appKey
		});
	}
	/// <summary>
	/// Writes keys and values alternately with commas, in the dictionary's enumeration order, so
	/// {a:1, b:2} gives "a,1,b,2". An empty dictionary gives "" just like null, and the first flag
	/// keeps a leading comma off.
	/// </summary>
	private string FormatParameters(Dictionary<string, string> parameters)
	{
		if (parameters == null)
		{
			return string.Empty;
		}
		string result;
		using (StringWriter stringWriter = new StringWriter())
		{
			bool first = true;
			foreach (KeyValuePair<string, string> current in parameters)
			{
				if (!first)
				{
					stringWriter.Write(",");
				}
				stringWriter.Write(current.Key);
				stringWriter.Write(",");
				stringWriter.Write(current.Value);
				first = false;
			}
			result = stringWriter.ToString();
		}
		return result;
	}
}
