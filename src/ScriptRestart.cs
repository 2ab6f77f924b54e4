/*
 * On its first Update, tears down the string table and every ControlNode except the root, keeps
 * this component across the load, loads the Init scene (a precached one outside the editor), then
 * destroys its game object.
 */
using UnityEngine;
using App.Core;

public class ScriptRestart : MagicBehaviour 
{
	public void Update ()
	{
		ControlNode.GetRoot().DeparentUnlessSelected();
		StringTable.Destroy();
		foreach( ControlNode nc in FindObjectsOfType(typeof(ControlNode)))
		{
			if(nc != ControlNode.GetRoot())
			{
				DestroyImmediate(nc.gameObject);
			}
		}
		Object.DontDestroyOnLoad(this);
		
		if(Application.isEditor)
		{
			Application.LoadLevel("Init");
		}
		else
		{
			Application.LoadLevel("Init__PRECACHED__");
		}
		Destroy(gameObject);
	}
}
