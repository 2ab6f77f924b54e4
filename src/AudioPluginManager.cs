/*
 * Sends Init with the loop value to the native audio plugin. It tracks device mute from
 * "sound;muted" and "sound;unmuted" callbacks and copies it into SoundGroupManager when
 * SetSoundGroupManagerMute is set.
 */
using System;
using App.Core;
using UnityEngine;

public class AudioPluginManager : PluginManager
{
	public bool SetSoundGroupManagerMute = true;
	private bool deviceIsMuted;
	public bool DeviceIsMuted
	{
		get
		{
			return this.deviceIsMuted;
		}
		private set
		{
			this.deviceIsMuted = value;
		}
	}
	protected override string PluginClassName()
	{
		{
			return "AudioPlugin";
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
		if (base.ReturnParams.Length > 0)
		{
			switch (base.ReturnParams[0])
			{
			case "sound":
				if (base.ReturnParams[1].Equals("muted") || base.ReturnParams[1].Equals("unmuted"))
				{
					this.DeviceIsMuted = base.ReturnParams[1].Equals("muted");
				}
				// Runs for every "sound" message, so one with another value re-sends the last
				// known mute state.
				if (this.SetSoundGroupManagerMute && State.Get<SoundGroupManager>() != null)
				{
					State.Get<SoundGroupManager>().SetMuted(this.DeviceIsMuted);
				}
				break;
			}
		}
		else
		{
			Global.LogInfo("empty callback", null);
		}
	}

	public bool Initialize(int loopWms)
	{
		this.SendCommand("Init", new string[]
		{
			loopWms.ToString()
		});
		// Returns false whatever the plugin does.
		bool result = false;
		return result;
	}
}
