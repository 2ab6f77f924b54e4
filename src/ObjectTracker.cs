/*
 * Logs the Unity objects that appeared since a snapshot, to help track what gets created between
 * two points. TakeSnapshot forces a garbage collection and stores the instance ID and hierarchy
 * name of every loaded object that the filter keeps. LogObjectsSinceSnapshot reports objects whose
 * IDs are new, and LogNamesSinceSnapshot compares hierarchy names as counted lists. Both log
 * methods do nothing until a snapshot has been taken, and they reuse the filter stored by
 * TakeSnapshot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using App.Core;

public class ObjectTracker : State
{
  /// <summary>
  /// Returns true for objects that should be left out of the results.
  /// </summary>
  public delegate bool ObjectFilter(UnityEngine.Object p0);

  ObjectFilter objectFilter;

  List<int> snapshotIds;

  List<string> snapshotNames;

  public List<UnityEngine.Object> FindAllObjects()
  {
    List<UnityEngine.Object> result = new List<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object)));
    if (this.objectFilter == null)
      return result;

    // Removes entries the filter rejects; the index steps back after each removal so the next item
    // is not skipped.
    for (int j = 0; j < result.Count; j++)
    {
      if (this.objectFilter(result[j]))
        result.RemoveAt(j--);
    }

    return result;
  }

  public void LogObjectsSinceSnapshot()
  {
    GC.Collect();
    if (this.snapshotIds == null)
      return;

    List<UnityEngine.Object> list = this.FindAllObjects();
    int i;
    for (i = 0; i < list.Count; i++)
    {
      // Keeps only objects whose instance ID was not recorded in the snapshot.
      if (Enumerable.Any(this.snapshotIds, delegate(int j)
        {
          return j == list[i].GetInstanceID();
        }))
      {
        list.RemoveAt(i--);
      }
    }

    List<string> list2 = new List<string>(list.Count);
    list2.AddRange(list.Select(delegate(UnityEngine.Object n)
      {
        return n.name + " (" + n.GetType() + ") ID: " + n.GetInstanceID();
      }));

    // Sorts the log lines alphabetically before writing them out through Global.LogError.
    list2.Sort(delegate(string n, string o)
      {
        return n.CompareTo(o);
      });
      
    foreach (string text in list2)
      Global.LogError(text);
  }

  public void LogNamesSinceSnapshot()
  {
    GC.Collect();
    if (this.snapshotNames == null)
    {
      return;
    }

    List<UnityEngine.Object> list = this.FindAllObjects();
    List<string> list2 = new List<string>(list.Count);
    List<string> list3 = new List<string>(this.snapshotNames);
    list2.AddRange(list.Select((n) => GetHierarchyName(n)));
    list2.Sort((n, o) => n.CompareTo(o));
    // Each current name cancels one matching snapshot name, so duplicates count. Example: a
    // snapshot with "A" twice and a current list with "A" three times logs one "A".
    for (int i = 0; i < list2.Count; i++)
    {
      for (int j = 0; j < list3.Count; j++)
      {
        int num = list3.FindIndex((n) => n.Equals(list2[i]));
        if (num >= 0)
        {
          list2.RemoveAt(i--);
          list3.RemoveAt(num);
          break;
        }
      }
    }

    foreach (string text in list2)
      Global.LogError(text);
  }

  /// <summary>
  /// Passing no filter clears any earlier filter, so later FindAllObjects calls return every
  /// object.
  /// </summary>
  public void TakeSnapshot(ObjectFilter filter = null)
  {
    this.objectFilter = filter;
    GC.Collect();
    List<UnityEngine.Object> list = this.FindAllObjects();
    this.snapshotIds = new List<int>(list.Count);
    this.snapshotNames = new List<string>(list.Count);
    foreach (UnityEngine.Object obj in list)
    {
      this.snapshotIds.Add(obj.GetInstanceID());
      this.snapshotNames.Add(this.GetHierarchyName(obj));
    }

    this.snapshotNames.Sort((x, y) => x.CompareTo(y));
  }

  /// <summary>
  /// GameObjects get their parent chain, as "Root|Child|Name"; components get "name(Type) on
  /// 'owner'"; other objects get "name (Type)".
  /// </summary>
  string GetHierarchyName(UnityEngine.Object n)
  {
    string text = n.name;
    GameObject gameObject = n as GameObject;
    // Uses Unity's bool conversion, so a destroyed GameObject takes the non-GameObject path.
    if (gameObject)
    {
      for (Transform parent = gameObject.transform.parent; parent; parent = parent.gameObject.transform.parent)
      {
        text = parent.gameObject.name + "|" + text;
      }
    }
    else
    {
      Component component = n as Component;
      if (component && component.gameObject)
      {
        string text2 = text;
        text = string.Concat(new object[]
          {
            text2,
            "(",
            n.GetType(),
            ") on '",
            component.gameObject.name,
            "'"
          });
      }
      else
      {
        string text2 = text;
        text = text2 + " (" + n.GetType() + ")";
      }
    }

    return text;
  }
}
