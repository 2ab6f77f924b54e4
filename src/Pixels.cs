/*
 * Sends campaign tracking pixels for a game hosted in a web page. HookExternalParameters asks the
 * page to pass its query string to SetParameters, which parses it into urlParameters. When an
 * sb_src campaign id is present, it builds the Install and FirstDeposit pixels and sends Install;
 * without one, the state is closed. The Track methods then check that the registered Pixels state
 * is active. They send a pixel by name either every time or, through the user config, only once
 * per user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Achievements3;
using App.Core;
using UnityEngine;

public class Pixels : State, IPluginHost
{
	private PixelEvent firstDepositPixel;

	private PixelEvent installPixel;

	private Dictionary<string, PixelEvent> pixelsByName;

	/// <summary>
	/// Static, so parameters outlive any instance; each SetParameters call overwrites entries of
	/// the same name and never clears the rest.
	/// </summary>
	private static Dictionary<string, string> urlParameters = new Dictionary<string, string>();

	public void TrackInstall()
	{
		if (IsTrackingAllowed())
		{
			SendPixelOnce(installPixel);
		}
	}

	public void TrackEvent(string eventName)
	{
		if (!IsTrackingAllowed())
		{
			return;
		}
		if (pixelsByName.ContainsKey(eventName))
		{
			SendPixel(pixelsByName[eventName]);
		}
	}

	public void TrackPurchase()
	{
		Global.LogCategoryError(LogCat.TRACKING, "Pixels: TrackPurchase() not supported yet", null);
	}

	public void TrackEventOnce(string eventName)
	{
		if (!IsTrackingAllowed())
		{
			return;
		}
		if (pixelsByName.ContainsKey(eventName))
		{
			SendPixelOnce(pixelsByName[eventName]);
		}
	}

	/// <summary>
	/// The amount is sent as sb_v. Once the first deposit has been recorded, later calls only
	/// update the parameter and send nothing.
	/// </summary>
	public void TrackFirstDeposit(int amount)
	{
		if (!IsTrackingAllowed())
		{
			return;
		}
		firstDepositPixel.SetParameter("sb_v", amount.ToString());
		SendPixelOnce(firstDepositPixel);
	}

	public override void HookExternalParameters()
	{
		base.HookExternalParameters();
		// Runs script in the host page that calls SetParameters on this object by name, passing
		// document.location.search.
		Application.ExternalEval("UnityObject2.instances[0].getUnity().SendMessage('" + name + "', 'SetParameters', document.location.search);");
	}

	public void SetParameters(string query)
	{
		Global.LogCategoryMessage(LogCat.TRACKING, "Pixels setting parameters: " + query);
		char[] separators = new char[2]
		{
			'?',
			'&'
		};
		// For example "?sb_src=abc&x" splits into "sb_src=abc" and "x", storing sb_src as "abc"
		// and x as an empty string. For "a=b=c" only "b" is kept as the value.
		string[] pairs = query.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		char[] assignment = new char[1]
		{
			'='
		};
		for (int i = 0; i < pairs.Length; i++)
		{
			string[] parts = pairs[i].Split(assignment);
			if (parts.Length >= 2)
			{
				urlParameters[WWW.UnEscapeURL(parts[0])] = WWW.UnEscapeURL(parts[1]);
			}
			else if (parts.Length == 1)
			{
				urlParameters[WWW.UnEscapeURL(parts[0])] = string.Empty;
			}
		}
		InitializePixels();
	}

	/// <summary>
	/// pixelsByName and both pixels exist only after this method has found sb_src, so the Track
	/// methods depend on SetParameters having run.
	/// </summary>
	private void InitializePixels()
	{
		string campaignId = string.Empty;
		if (urlParameters.ContainsKey("sb_src"))
		{
			campaignId = urlParameters["sb_src"];
		}
		if (string.IsNullOrEmpty(campaignId))
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "Pixel sb_src not found, removing");
			Close();
		}
		else
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "Pixel campaign Id SB_SRC = " + campaignId);
			installPixel = new PixelEvent(1, "Install", campaignId);
			firstDepositPixel = new PixelEvent(2, "FirstDeposit", campaignId);
			pixelsByName = new Dictionary<string, PixelEvent>();
			pixelsByName.Add(installPixel.Name, installPixel);
			pixelsByName.Add(firstDepositPixel.Name, firstDepositPixel);
			TrackInstall();
		}
	}

	private bool IsTrackingAllowed()
	{
		// Checks the registered Pixels state, not necessarily this instance.
		bool allowed = Get<Pixels>().IsActive();
		if (!allowed)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "Usage of Pixels not allowed, either sb_src is null or it's the wrong platform");
		}
		return allowed;
	}

	private void SendPixel(PixelEvent pixel)
	{
		if (pixel == null)
		{
			return;
		}
		if (!IsActive())
		{
			Close();
		}
		pixel.Send();
	}

	/// <summary>
	/// Sends only when the user config's TrackEventOnce accepts the key "Pixels-" plus the pixel
	/// name, and saves that config before sending.
	/// </summary>
	private void SendPixelOnce(PixelEvent pixel)
	{
		if (pixel == null)
		{
			return;
		}
		if (!IsActive())
		{
			Close();
		}
		string arg = "Pixels-" + pixel.Name;
		Magic.Game.Common.User.XmlUserConfig config = Get<UserConfigManager>().Config;
		if (config.TrackEventOnce(arg))
		{
			Get<UserConfigManager>().SaveConfig();
			pixel.Send();
		}
	}

	/// <summary>
	/// One pixel: a numeric id sent as l, plus query parameters that always include sb_src from
	/// construction.
	/// </summary>
	public class PixelEvent
	{
		public int PixelId;

		public string Name;

		public Dictionary<string, string> Parameters;

		public PixelEvent(int pixelId, string name, string campaignId)
		{
			Name = name;
			PixelId = pixelId;
			Parameters = new Dictionary<string, string>();
			SetParameter("sb_src", campaignId);
		}

		/// <summary>
		/// For id 2 with sb_src=abc and sb_v=50 this gives "&amp;l=2&amp;sb_src=abc&amp;sb_v=50",
		/// in the dictionary's key order.
		/// </summary>
		public string BuildQuery()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("&l=" + PixelId);
			if (Parameters == null)
			{
				return stringBuilder.ToString();
			}
			foreach (string item in Parameters.Keys)
			{
				stringBuilder.Append("&" + item + "=" + Parameters[item]);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Appends the query to the fixed base address and starts a WWW request whose response is
		/// never read.
		/// </summary>
		public void Send()
		{
			StringBuilder stringBuilder = new StringBuilder("http://track.pixels.example/b?p=PIXEL_ACCOUNT_ID");
			stringBuilder.Append(BuildQuery());
			string text = stringBuilder.ToString();
			Global.LogCategoryMessage(LogCat.TRACKING, "sending pixel " + Name + ": " + text);
			new WWW(text);
		}

		public void SetParameter(string key, string value)
		{
			if (Parameters.ContainsKey(key))
			{
				Parameters[key] = value;
			}
			else
			{
				Parameters.Add(key, value);
			}
		}
	}
}
