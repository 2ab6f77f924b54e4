/*
 * Controls the native ad plugin through PluginManager. Outgoing calls pass a private SendCommand
 * that drops everything unless Initialize has run and Release has not. Replies arrive in Callback
 * as ';'-separated text. Visibility is counted, so several callers can show the banner, and it
 * hides only when all of them have let go.
 */
using System;
using App.Core;
using UnityEngine;

public class AdMobPluginManager : PluginManager
{
    public enum AdAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2,
    }

    public enum AdToggle
    {
        On = 0,
        Off = 1
    }

	public int AdHeight;
	private bool enabled;
    private int visibleCount;

	public bool Enabled
	{
		get
		{
			return this.enabled;
		}
	}

	protected override string PluginClassName()
	{
		{
			return "AdMobPlugin";
		}
	}

	protected override void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			base.ReturnParams = message.Split(new char[]
			{
				';'
			});
		}
		// A null or empty message leaves ReturnParams as it was. For "height;90" AdHeight becomes
		// 90, and a value TryParse rejects sets it to 0.
		if (base.ReturnParams.Length > 1)
		{
            if (base.ReturnParams[0] == "height")
            {
                int.TryParse(base.ReturnParams[1], out this.AdHeight);
            }
		}
		else
		{
			Global.LogInfo("empty callback", null);
		}
	}

    public void Release()
    {
        // DestroyAd must go out before enabled is cleared, or the private SendCommand would drop
        // it.
        this.DestroyAd();
        this.enabled = false;
        this.visibleCount = 0;
    }
	public void DestroyAd()
	{
		this.SendCommand("DestroyAd", new string[0]);
	}

    public void Initialize(string appId, bool testing)
    {
        this.enabled = true;
        this.visibleCount = 0;
        this.SendCommand("Init", new string[]
        {
            appId,
            testing ? "true" : "false"
        });
    }
    public bool IsVisible()
	{
		return this.visibleCount > 0;
	}
	public void RequestNewAd()
	{
		this.SendCommand("RequestNewAd", new string[0]);
	}

    public void SetPosition(AdMobPluginManager.AdToggle verticalBannerPosition, AdMobPluginManager.AdAlignment horizontalBannerPosition)
    {
        string top = verticalBannerPosition == AdMobPluginManager.AdToggle.On ? "true" : "false";
        string horizontal = "right";
        AdMobPluginManager.AdAlignment alignment = horizontalBannerPosition;
        if (alignment != AdMobPluginManager.AdAlignment.Left) {
            if (alignment != AdMobPluginManager.AdAlignment.Right) {
                if (alignment != AdMobPluginManager.AdAlignment.Center) {
                    // An unknown value is logged and still sent with the default "right".
                    Global.LogError("AdMobPluginManager.SetPosition: Error: alignmentH is wrong: " + horizontalBannerPosition, null);
                } else {
                    horizontal = "center";
                }
            }
            else {
                horizontal = "right";
            }
        }
        else {
            horizontal = "left";
        }
        this.SendCommand("SetPosition", new string[]
        {
            top,
            horizontal
        });
    }

    public void SetVisible(bool visible)
	{
		int previousCount = this.visibleCount;
		if (visible)
		{
			this.visibleCount++;
		}
		else
		{
			this.visibleCount--;
		}
		this.visibleCount = Mathf.Max(0, this.visibleCount);
		// Sends only when the count crosses zero. With calls true, true, false, false the count
		// goes 1, 2, 1, 0, and only the first and last calls reach the plugin; a further false
		// stays at 0 and sends nothing.
		if ((previousCount == 0 && this.visibleCount > 0) || (this.visibleCount == 0 && previousCount > 0))
		{
			this.SendCommand("SetVisible", new string[]
			{
				visible ? "true" : "false"
			});
		}
	}
	private void SendCommand(string command, params string[] args)
	{
		if (!this.Enabled)
		{
			return;
		}
		base.SendCommand(command, args);
	}
}
