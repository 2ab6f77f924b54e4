/*
 * Shows the same frame-rate readout as the GUIText version, drawn through a TextMesh whose
 * renderer is switched on or off by the ShowStats runtime flag. Each Update adds one per-frame
 * rate sample. After UpdateInterval seconds the text and colour are rebuilt and the samples are
 * reset.
 */
using UnityEngine;
using App.Core;
using AppConfig;

[RequireComponent(typeof(TextMesh))]
[ObfuscatorSkipMonoBehaviour]
public class HUDFPSTextMesh : MonoBehaviour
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

	private TextMesh mTextMesh;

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
		
		mTextMesh = gameObject.GetComponent<TextMesh>();
		
		if( !Global.IsRuntimeFlagEnabled(FeatureFlags.ShowStats ))
		{
			mTextMesh.renderer.enabled = false;
			enabled = false;
			return;
		}
		else
		{
			mTextMesh.renderer.enabled = true;
		}
		
		if(Application.platform == RuntimePlatform.Android)
		{
			string info = DeviceInfo.GetCurrentCpuFrequency();
			// The CPU frequency is checked only on Android and only once; an empty frequency
			// string removes the MHz line for the life of the component.
			hasCpu =  !string.IsNullOrEmpty(info);
		}
	}
	

	public void Update()
	{
		float delta = (float)(Global.RealtimeSeconds() - lastInterval);
		if (delta <= 0)
		{
			return;
		}

		lastInterval += delta;
		
		curTime -= delta;
	
		float fps = 1/delta;
		accum += fps;
		frames += 1;
		bestFps = Mathf.Min(bestFps, fps);
		worstFps = Mathf.Max(worstFps, fps);
		
		if (curTime <= 0)
		{
			float avsFPS = accum / frames;
			string text;
			if(hasCpu)
			{
				string cpu = DeviceInfo.GetCurrentCpuFrequency();
				// Drops the last four characters of the frequency string before it is shown as
				// MHz.
				cpu = cpu.Substring(0, cpu.Length-4);
				text = string.Format("{0:F2} FPS\n{1:F2} Best\n{2:F2} Worst\n{3} MHz\n{4}", avsFPS, worstFps, bestFps, cpu, hudData);
			}
			else
			{
				text = string.Format("{0:F2} FPS\n{1:F2} Best\n{2:F2} Worst\n{3}", avsFPS, worstFps, bestFps, hudData);
			}
			
			mTextMesh.text = text;
			// An average below 20 is red, 20 up to 25 is yellow (magenta in DarkMode), and 25 or
			// more is green (black in DarkMode).
			if (avsFPS < 20)
			{
				mTextMesh.color = Color.red;
			}
			else if (avsFPS < 25)
			{
				mTextMesh.color = DarkMode ? Color.magenta : Color.yellow;
			}
			else
			{
				mTextMesh.color = DarkMode ? Color.black : Color.green;
			}
			
			curTime = UpdateInterval;
			accum = 0;
			frames = 0;
			worstFps = 0;
			bestFps = 1000;
		}
	}
}
