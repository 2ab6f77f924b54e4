/*
 * Copies this object's renderer lightmap index and tiling offset onto every renderer under the
 * Targets transforms. CaptureTargets records and disables those renderers and shows this one.
 * RestoreRenderers puts both back, optionally transfers the lightmap data, then drops the captured
 * state. ShowSource toggles that captured preview, and TargetsBackup keeps the targets as
 * hierarchy path strings so lost references can be found again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using App.Core;

public class LightmapTransporter : MonoBehaviour 
{
	public bool Enabled = true;

	private Dictionary<Transform, List<Renderer>> mTargetRenderers = new Dictionary<Transform, List<Renderer>>();
	/// <summary>
	/// Holds the saved enabled flags for each target, index-parallel to the renderer lists in
	/// mTargetRenderers.
	/// </summary>
	private Dictionary<Transform, List<bool>> mSourceRendererStatesBak = new Dictionary<Transform, List<bool>>();
	public List<Transform> Targets = new List<Transform>();
	public List<string> TargetsBackup = new List<string>();
	
	bool mShowSource;
	public bool ShowSource
	{
		set
		{
			// Acts only on a real change, so setting the same value twice neither recaptures nor
			// restores.
			if(value != mShowSource)
			{
				mShowSource = value;
				if(mShowSource) CaptureTargets();
				else RestoreRenderers(false);
			}			
		}
		get { return mShowSource; }
	}
	bool mOriginallyEnabled; 
	
	public void OnValidate()
	{
		if(transform == null || transform.gameObject == null || !transform.gameObject.activeInHierarchy)
		{
			return;
		}
		// With more live targets than paths, the paths are rewritten; with fewer, or a null first
		// entry, the targets are rebuilt by looking the paths up.
		if(Targets.Count > TargetsBackup.Count)
		{
			TargetsBackup.Clear();
			foreach (Transform tt in Targets)
			{
				TargetsBackup.Add(GetHashString(tt));
			}
		}
		else if(TargetsBackup.Count > 0)
		{
			if( TargetsBackup.Count > Targets.Count ||	(Targets.Count > 0 && Targets[0]==null) )
			{
				Targets.Clear();
				foreach (string tt in TargetsBackup)
				{
					Targets.Add(GetHashObj(tt));
				}
			}
		}
	}
	public void RestoreRenderers(bool trans = true)
	{
		Renderer r = renderer;
		if(!Enabled || r == null)
		{
			mTargetRenderers.Clear();
			mSourceRendererStatesBak.Clear();
			return;
		}
		foreach(KeyValuePair<Transform, List<Renderer>> x in mTargetRenderers)
		{
			Transform t = x.Key;
			List<Renderer> rendlist = x.Value;
			for(int i = 0; i < rendlist.Count; i++)
			{
				if(rendlist[i] != null) 
				{
					// Index i lines up because both lists were filled in the same loop in
					// CaptureTargets.
					rendlist[i].enabled = mSourceRendererStatesBak[t][i];
					if(trans)
					{
						Global.LogInfo
						(
							"Transfer lightmap from "+name+" -> "+rendlist[i].name,this
						);
						rendlist[i].lightmapIndex = r.lightmapIndex;
						rendlist[i].lightmapTilingOffset = r.lightmapTilingOffset;
					}
				}
			}
		}
		mTargetRenderers.Clear();
		mSourceRendererStatesBak.Clear();
		r.enabled = mOriginallyEnabled;
		mShowSource = false;
	}

	public void Refresh()
	{
		// The net effect is that lightmap data is copied to the targets and their enabled states
		// end as they were before.
		if(mShowSource)
		{
			RestoreRenderers(false);
		}
		CaptureTargets();
		RestoreRenderers(true);
	}

	public void Reapply()
	{
		if(mShowSource)
		{
			RestoreRenderers(true);
		}
		CaptureTargets();
	}

	private Transform GetHashObj(string hash)
	{
		GameObject result = GameObject.Find( hash );
		if(result == null)
		{
			// The fallback searches by the last path segment alone, so /Root/Rock is retried as
			// Rock.
			int lastSlash = hash.LastIndexOf("/");
			if( lastSlash >= 0 && hash.Length > 1)
			{
				result = GameObject.Find( hash.Substring(lastSlash+1) );
				if(result != null)
				{
					Global.LogWarning("Could not find "+hash+". Using fallback obj: "+GetHashString( result.transform ), null);
				}
			}
		}
		return result != null ? result.transform : null;
	}
	private string GetHashString(Transform hash)
	{
		// Builds a slash-led path from the root, for example /Root/Child for Child under Root.
		if(hash.parent == null)
		{
			return "/"+hash.name;
		}
		else
		{
			return GetHashString( hash.parent )+"/"+hash.name;
		}
	}
	
	private void CaptureTargets()
	{
		mTargetRenderers.Clear();
		mSourceRendererStatesBak.Clear();
		if(!Enabled || renderer==null)
		{
			return;
		}
		mOriginallyEnabled = renderer.enabled;
		renderer.enabled = true;
		foreach(Transform t in Targets)
		{
			List<Renderer> rendererList = t.GetComponentsInChildren<Renderer>().ToList();
			List<bool> wasEnabledList = new List<bool>();
			foreach(Renderer r in rendererList)
			{
				wasEnabledList.Add(r.enabled);
				r.enabled = false;
			}
			mTargetRenderers.Add(t, rendererList);
			mSourceRendererStatesBak.Add(t, wasEnabledList);
		}
	}
}
