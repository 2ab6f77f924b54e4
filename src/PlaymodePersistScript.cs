/*
 * On Awake, records the currently loaded scene's resource path and this object's hierarchy path,
 * written Root/Child/Self without a leading slash. With no loaded scene, it logs an error and
 * leaves both fields unchanged.
 */
using UnityEngine;
using App.Core;

public class PlaymodePersistScript : MonoBehaviour 
{
	public string ObjectIdentifier;
	public string ScenePath;
	// Use this for initialization
	public void Awake () 
	{
		XmlAppSceneImport csc = State.Get<AssetBundleManager>().CurrentlyLoadedScene;
		if(csc == null)
		{
			Global.LogError("AssetBundleManager.CurrentlyLoadedScene is NULL", null);
			return;
		}
		ScenePath = csc.ResourcePath;
		
		Transform transform = this.transform;
		string identifier = transform.name;
		while(transform.parent != null)
		{
			transform = transform.parent;
			identifier = transform.name+"/"+identifier;
		}
		ObjectIdentifier = identifier;
	}
}
