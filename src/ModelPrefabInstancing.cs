/*
 * Tracks which prefab belongs at which Transform and reconciles the instances created for them.
 * AddLocation appends to the parallel lists LocationPrefabs and Locations, and RegisterInstance
 * records the object placed at a location in the parallel lists InstancedPrefabsGo and
 * InstancedPrefabsT. Reading PrefabLocations rebuilds the prefab-to-locations map and destroys
 * instances with no matching free slot. Changing Id through SetId makes the next read of Done
 * reset DoneInternal and clear the cached map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelPrefabInstancing : MagicBehaviour
{
  /// <summary>
  /// Getter with side effects: the first read after Id changes sets DoneInternal to false, clears
  /// the map and records the new Id as LastId.
  /// </summary>
  public bool Done
  {
    get
    {
      if (Id != LastId)
      {
        DoneInternal = false;
        prefabLocations.Clear();
        LastId = Id;
      }

      return DoneInternal;
    }
  }

  public Dictionary<string, List<Transform>> PrefabLocations
  {
    get
    {
      RebuildPrefabLocations();
      return prefabLocations;
    }
  }

  /// <summary>
  /// Clears the cached map so the next PrefabLocations read rebuilds it; a new prefab name starts
  /// with PrefabFound false at the same index.
  /// </summary>
  public void AddLocation(string prefab, Transform location)
  {
    prefabLocations.Clear();
    if (!Prefabs.Contains(prefab))
    {
      Prefabs.Add(prefab);
      PrefabFound.Add(false);
    }

    LocationPrefabs.Add(prefab);
    Locations.Add(location);
  }

  /// <summary>
  /// An object already registered is moved to the new location instead of being added twice.
  /// </summary>
  public void RegisterInstance(Transform location, GameObject instance)
  {
    int index = InstancedPrefabsGo.IndexOf(instance);
    if (index >= 0)
    {
      InstancedPrefabsT[index] = location;
    }
    else
    {
      InstancedPrefabsGo.Add(instance);
      InstancedPrefabsT.Add(location);
    }
  }

  public void SetId(string id)
  {
    Id = id;
  }

  /// <summary>
  /// Updates every index holding that name; unknown names change nothing.
  /// </summary>
  public void SetPrefabFound(string prefab, bool found)
  {
    for (int i = 0; i < Prefabs.Count; i++)
    {
      if (Prefabs[i] == prefab)
      {
        PrefabFound[i] = found;
      }
    }
  }

  /// <summary>
  /// The cache counts as valid when it has one key per known prefab name; with no prefabs both
  /// counts are zero, so the method returns at once.
  /// </summary>
  void RebuildPrefabLocations()
  {
    if (prefabLocations.Count == Prefabs.Count)
      return;
    prefabLocations.Clear();
    for (int i = 0; i < Locations.Count && i < LocationPrefabs.Count; i++)
    {
      string prefab = LocationPrefabs[i];
      if (!prefabLocations.ContainsKey(prefab))
        prefabLocations.Add(prefab, new List<Transform>());
      prefabLocations[prefab].Add(Locations[i]);
    }

    // Working copies of the location slots; a slot is removed once an instance claims it, so each
    // slot accepts at most one instance.
    var openLocations = new List<Transform>(Locations);
    var openPrefabs = new List<string>(LocationPrefabs);
    for (int n = 0; n < InstancedPrefabsT.Count; n++)
    {
      if (InstancedPrefabsT[n] == null || InstancedPrefabsGo[n] == null)
      {
        DestroyImmediate(InstancedPrefabsGo[n]);
        InstancedPrefabsT.RemoveAt(n);
        InstancedPrefabsGo.RemoveAt(n);
        // Steps back so the entry that moved into this index is checked next.
        n--;
      }
      else
      {
        int locationIndex = openLocations.IndexOf(InstancedPrefabsT[n]);
        if (locationIndex < 0)
        {
          DestroyImmediate(InstancedPrefabsGo[n]);
          InstancedPrefabsT.RemoveAt(n);
          InstancedPrefabsGo.RemoveAt(n);
          n--;
        }
        else
        {
          // Turns an instance name into a prefab file name: "Tree_PREFAB" becomes "Tree.prefab". A
          // name starting with "_PREFAB" keeps its full name.
          string prefabName = InstancedPrefabsGo[n].name;
          int suffixIndex = prefabName.LastIndexOf("_PREFAB");
          if (suffixIndex > 0)
            prefabName = prefabName.Substring(0, suffixIndex);
          prefabName = prefabName + ".prefab";
          bool matched = false;
          // Searches the later slots at the same Transform for one expecting this prefab. Example:
          // slots L:"Rock.prefab" and L:"Tree.prefab" match "Tree_PREFAB" at L on the second slot;
          // a second such instance at L finds no slot left and is destroyed.
          while (locationIndex >= 0 && locationIndex < openLocations.Count && !matched)
          {
            if (openPrefabs[locationIndex] == prefabName)
            {
              matched = true;
              openLocations.RemoveAt(locationIndex);
              openPrefabs.RemoveAt(locationIndex);
            }
            else
            {
              locationIndex++;
              if (locationIndex < openLocations.Count)
                locationIndex = openLocations.IndexOf(InstancedPrefabsT[n], locationIndex);
            }
          }

          if (!matched)
          {
            DestroyImmediate(InstancedPrefabsGo[n]);
            InstancedPrefabsT.RemoveAt(n);
            InstancedPrefabsGo.RemoveAt(n);
            n--;
          }
        }
      }
    }
  }

  public bool DoneInternal;
  public string Id;
  public string LastId;
  public List<GameObject> InstancedPrefabsGo = new List<GameObject>();
  public List<Transform> InstancedPrefabsT = new List<Transform>();
  public List<string> LocationPrefabs = new List<string>();
  public List<Transform> Locations = new List<Transform>();
  public List<bool> PrefabFound = new List<bool>();
  public List<string> Prefabs = new List<string>();
  Dictionary<string, List<Transform>> prefabLocations = new Dictionary<string, List<Transform>>();
}
