/*
 * Asset holding an ad group's UV rectangle and two parallel lists, Editions and Textures; index i
 * of one belongs to index i of the other. Every editing method first checks that the two lists
 * have equal length and only logs when they do not. Otherwise it changes both lists together, so
 * they stay aligned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AdGroup : ScriptableObject
{
	public int Id = -1;
	public string Name = null;
	
	public Vector2 AdrectUv0 = new Vector2 (0, 0);
	public Vector2 AdrectUv1 = new Vector2 (1, 1);
	public bool Removeable = false;

	public List<string> Editions = new List<string> ();
	public List<string> Textures = new List<string> ();

	public int AdRefCount { get; set; }

	public int BannerId { get; set; }

	public void AddEdition (string key)
	{
		if (Editions.Count != Textures.Count) {
			// name is the Unity object name of the asset, not the Name field.
			App.Core.Global.LogError ("Ad Group '" + name + "' Editions and Textures do not match.");
			return;
		}
		
		Editions.Add (key);
		Textures.Add (string.Empty);
	}

	/// <summary>
	/// Only the first matching edition is removed; an unknown key leaves both lists unchanged.
	/// </summary>
	public void RemoveEdition (string key)
	{
		if (Editions.Count != Textures.Count) {
			App.Core.Global.LogError ("Ad Group '" + name + "' Editions and Textures do not match.");
			return;
		}
		
		int del = -1;
		for (int i = 0; i < Editions.Count; i++) {
			if (Editions [i] == key) {
				del = i;
				break;
			}
		}

		if (del >= 0 && del < Editions.Count) {
			Editions.RemoveAt (del);
			Textures.RemoveAt (del);			
		}
	}

	/// <summary>
	/// Pairs each edition with its texture, orders the pairs by edition key and writes them back by
	/// index. A duplicate edition makes dict.Add throw.
	/// </summary>
	public void SortEditions ()
	{
		if (Editions.Count != Textures.Count) {
			App.Core.Global.LogError ("Ad Group '" + name + "' Editions and Textures do not match.");
			return;
		}
		
		Dictionary<string, string> dict = new Dictionary<string, string> ();

		for (int i = 0; i < Editions.Count; i++) {
			dict.Add (Editions [i], Textures [i]);
		}
		
		dict = dict.OrderBy (e => e.Key).ToDictionary (e => e.Key, e => e.Value);
		
		int n = 0;
		foreach (KeyValuePair<string, string> kvp in dict) {
			Editions [n] = kvp.Key;
			Textures [n] = kvp.Value;
		
			n++;
		}
	}	
}
