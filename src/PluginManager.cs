/// <summary>
/// Base for managers that talk to a native plugin. SendCommand clears ReturnParams, then either
/// calls the Java object, found through a class named after the package identifier and cached once
/// found, or, in the editor or off mobile, asks SendCommandInEditor for a simulated callback. That
/// callback waits in mCallback until UpdateOrdered delivers it to Callback after the simulated
/// network delay; Callback splits it on ';' into ReturnParams. RequestValue instead returns a
/// string at once.
/// </summary>
public abstract class PluginManager : State
{
	private const string PACKAGE_ANDROID_PLUGIN = "AndroidPlugin";

	public string[] ReturnParams;

	/// <summary>
	/// Real-time second before which UpdateOrdered holds back callbacks and its own base update.
	/// </summary>
	private double mSimulateNetworkDelayTimeout;

	private string mCallback;

	protected UnityEngine.AndroidJavaObject javaObject;

	public override void UpdateOrdered()
	{
		// While the delay runs, both the pending callback and the base update are skipped.
		if (mSimulateNetworkDelayTimeout > App.Core.Global.RealtimeSeconds())
		{
			return;
		}
		if (!string.IsNullOrEmpty(mCallback))
		{
			// Cleared before Callback runs, so a callback that sends a new command, whose
			// simulated answer lands in mCallback, does not have that answer wiped.
			string message = mCallback;
			mCallback = null;
			Callback(message);
		}
		base.UpdateOrdered();
	}

	public override void Initialize()
	{
		base.Initialize();
		Setup();
	}

	/// <summary>Prepares the manager on its first activation: it starts without an answer (a tracking plug-in also
	/// registers itself as the application's tracking listener).</summary>
	public virtual void Setup()
	{
		this.ReturnParams = null;
	}

	public virtual void SendCommand(string methodName, params string[] args)
	{
		// Every command restarts the delay; e.g. a configured delay of 2 sent at time 10.5 holds
		// callbacks until 12.5.
		mSimulateNetworkDelayTimeout = App.Core.Global.RealtimeSeconds() + App.Core.Global.DialogSettings().GsSimulateNetworkDelay;
		this.ReturnParams = null;
		if (UnityEngine.Application.isEditor || App.Core.Global.CurrentPlatform() != ApplicationPlatform.MOBILE)
		{
			this.SendCommandInEditor(methodName, out mCallback, args);
		}
		else
		{
			CallJava(methodName, args);
		}
	}

	public string RequestValue(string methodName, params string[] args)
	{
		this.ReturnParams = null;
		// In the editor this calls SendCommandInEditor without the args and also replaces
		// mCallback with whatever it reports.
		return (!UnityEngine.Application.isEditor) ? CallJavaForString(methodName, args) : this.SendCommandInEditor(methodName, out mCallback);
	}

	protected virtual void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			this.ReturnParams = message.Split(';');
		}
		if (IsActive())
		{
			Finish();
		}
	}

	/// <summary>
	/// Default simulation gives no result and no callback, so in the editor a command gets no
	/// answer unless a subclass overrides this.
	/// </summary>
	protected virtual string SendCommandInEditor(string methodName, out string callback, params string[] args)
	{
		string result = null;
		callback = null;
		return result;
	}

	public bool HasReturnParams()
	{
		return this.ReturnParams != null && this.ReturnParams.Length > 0;
	}

	public void LogReturnParams()
	{
		string text = string.Empty;
		string[] returnParams = this.ReturnParams;
		foreach (string text2 in returnParams)
		{
			text = text + text2 + " ";
		}
		App.Core.Global.LogCategoryMessage(LogCat.PLUGINS, "return params: " + text);
	}

	private void CallJava(string methodName, string[] args)
	{
		UnityEngine.AndroidJavaObject plugin = GetPlugin();
		if (plugin != null)
		{
			plugin.Call(methodName, (object[])args);
		}
	}

	private string CallJavaForString(string methodName, string[] args)
	{
		UnityEngine.AndroidJavaObject plugin = GetPlugin();
		return (plugin != null) ? plugin.Call<string>(methodName, (object[])args) : string.Empty;
	}

	/// <summary>
	/// Only a successful lookup is cached; on failure javaObject stays null and the lookup repeats
	/// on the next call.
	/// </summary>
	private UnityEngine.AndroidJavaObject GetPlugin()
	{
		if (javaObject == null)
		{
			XmlLocalSettingsDialogApp xmlLocalSettingsDialogApp = App.Configuration.ProjectConfig.GetOrCreateSection<XmlLocalSettingsDialogApp>();
			XmlAppSectionPackages xmlAppSectionPackages = App.Configuration.AppConfig2.GetSection<XmlAppSectionPackages>();
			XmlAppPackage packageTemplate = xmlAppSectionPackages.GetPackageTemplate(App.Core.Global.BuildTarget(), xmlLocalSettingsDialogApp.BsSelectedPackage);
			if (packageTemplate != null)
			{
				// JNI reports success as 0.
				int num = UnityEngine.AndroidJNI.AttachCurrentThread();
				if (num == 0)
				{
					string text = packageTemplate.ProductIdentifier + ".AndroidPlugin";
					System.IntPtr intPtr = UnityEngine.AndroidJNI.FindClass(text);
					if (intPtr.ToInt64() != 0)
					{
						using (UnityEngine.AndroidJavaClass javaClass = new UnityEngine.AndroidJavaClass(text))
						{
							if (javaClass != null)
							{
								// The plugin instance is the static field of
								// <package>.AndroidPlugin named by PluginClassName, e.g.
								// "IabPlugin".
								javaObject = javaClass.GetStatic<UnityEngine.AndroidJavaObject>(PluginClassName());
								if (javaObject == null)
								{
									App.Core.Global.LogError("PluginManager: failed to get java object for class '" + PluginClassName() + "'", null);
								}
							}
							else
							{
								App.Core.Global.LogError("PluginManager: failed to get java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'", null);
							}
						}
					}
					else
					{
						// Clears the Java exception left by the failed FindClass before logging.
						UnityEngine.AndroidJNI.ExceptionClear();
						App.Core.Global.LogError("PluginManager: failed to find java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'", null);
					}
				}
				else
				{
					App.Core.Global.LogError("PluginManager: failed to attach to current thread.", null);
				}
			}
		}
		return javaObject;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected abstract string PluginClassName();
}
