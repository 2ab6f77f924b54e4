/*
 * Shows a frame-rate readout in a GUIText when the ShowStats runtime flag is on. Update takes one
 * per-frame rate sample from real time on each call. Every UpdateInterval seconds it writes the
 * average, the extremes, the Android CPU frequency if one is available and the SetExtraInfo text,
 * colours the text by the average, and resets the samples.
 */
using UnityEngine;
using App.Core;
using AppConfig;

[RequireComponent(typeof(GUIText))]
public class HUDFPS : MonoBehaviour
{
	public float UpdateInterval = 0.5F;

	private double lastInterval;
	private float accum = 0;
	private float worstFps = 0;
	private float bestFps = 1000;

	private string hudData="";

	private int frames = 0;
	public bool DarkMode = false;

	private bool hasCpu=false;

	float curTime = 0;

	public void SetExtraInfo(string info)
	{
		hudData = info;
	}

	public void Start()
	{
		curTime = UpdateInterval;
		lastInterval = Global.RealtimeSeconds();
		bestFps = 1000;
		worstFps = 0;
		
		// With the flag off, the text is hidden and the component is disabled, so Update never
		// runs.
		if( !Global.IsRuntimeFlagEnabled(FeatureFlags.ShowStats ))
		{
			guiText.enabled = false;
			enabled = false;
			return;
		}
		
		if(Application.platform == RuntimePlatform.Android)
		{
			string info = DeviceInfo.GetCurrentCpuFrequency();
			hasCpu =  !string.IsNullOrEmpty(info);
		}
	}
	

	public void Update()
	{
		float delta = (float)(Global.RealtimeSeconds() - lastInterval);
		// Skips frames with no elapsed real time so that 1/delta below never divides by zero.
		if (delta <= 0)
		{
			return;
		}

		lastInterval += delta;
		
		curTime -= delta;
	
		float fps = 1/delta;
		accum += fps;
		frames += 1;
		// bestFps keeps the lowest per-frame rate and worstFps the highest, so the Best line
		// prints worstFps and the Worst line prints bestFps.
		bestFps = Mathf.Min(bestFps, fps);
		worstFps = Mathf.Max(worstFps, fps);
		
		if (curTime <= 0)
		{
			// This is the mean of per-frame rates, not frames over elapsed time: deltas of 0.02
			// and 0.04 give (50+25)/2 = 37.5.
			float avsFPS = accum / frames;
			string text;
			if(hasCpu)
			{
				string cpu = DeviceInfo.GetCurrentCpuFrequency();
				cpu = cpu.Substring(0, cpu.Length-4);
				text = string.Format("{0:F2} FPS\n{1:F2} Best\n{2:F2} Worst\n{3} MHz\n{4}", avsFPS, worstFps, bestFps, cpu, hudData);
			}
			else
			{
				text = string.Format("{0:F2} FPS\n{1:F2} Best\n{2:F2} Worst\n{3}", avsFPS, worstFps, bestFps, hudData);
			}
			
			((GUIText)guiText).text = text;
			if (avsFPS < 20)
			{
				((GUIText)guiText).material.color = Color.red;
			}
			else if (avsFPS < 25)
			{
				((GUIText)guiText).material.color = DarkMode ? Color.magenta : Color.yellow;
			}
			else
			{
				((GUIText)guiText).material.color = DarkMode ? Color.black : Color.green;
			}
			
			curTime = UpdateInterval;
			accum = 0;
			frames = 0;
			worstFps = 0;
			bestFps = 1000;
		}
	}
}
